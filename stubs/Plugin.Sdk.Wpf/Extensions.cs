// Stand-in for the maker's WPF SDK (Plugin.Sdk.Wpf): the screens' registrations and what ReactiveUI.WPF would set up.
using System;
using System.Reactive.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Autofac;
using Plugin.Sdk.Extensions;
using ReactiveUI;
using Splat;

namespace Plugin.Sdk.Wpf.Extensions
{
    public static class ContainerBuilderExtensions
    {
        /// <summary>The assembly's view models, its views as IViewFor of their view model, and the dialog service.</summary>
        public static ContainerBuilder RegisterScreens(this ContainerBuilder builder, Assembly assembly)
        {
            builder.RegisterTypes(assembly.GetLoadableTypes()).Where(t => typeof(IRoutableViewModel).IsAssignableFrom(t)).AsSelf();
            builder.RegisterTypes(assembly.GetLoadableTypes()).AsClosedTypesOf(typeof(IViewFor<>));
            builder.RegisterType<DialogService>().As<Interfaces.IDialogService>().SingleInstance();
            return builder;
        }
    }

    public static class ContainerExtensions
    {
        /// <summary>Lets ReactiveUI activate WPF views and bind the logo's path to an image.</summary>
        public static IContainer SetReactiveLifetimeScope(this IContainer container)
        {
            Locator.CurrentMutable.RegisterConstant(new ActivationForViewFetcher(), typeof(IActivationForViewFetcher));
            Locator.CurrentMutable.RegisterConstant(new ImagePathConverter(), typeof(IBindingTypeConverter));
            return container;
        }

        /// <summary>A view is active while it is loaded.</summary>
        private sealed class ActivationForViewFetcher : IActivationForViewFetcher
        {
            public int GetAffinityForView(Type view) => typeof(FrameworkElement).IsAssignableFrom(view) ? 10 : 0;

            public IObservable<bool> GetActivationForView(IActivatableView view)
            {
                var element = (FrameworkElement)view;
                return Observable.Merge(
                    Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(h => element.Loaded += h, h => element.Loaded -= h).Select(_ => true),
                    Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(h => element.Unloaded += h, h => element.Unloaded -= h).Select(_ => false));
            }
        }

        /// <summary>A file's path to its image, and back.</summary>
        private sealed class ImagePathConverter : IBindingTypeConverter
        {
            public int GetAffinityForObjects(Type fromType, Type toType) =>
                fromType == typeof(string) && typeof(ImageSource).IsAssignableFrom(toType) ||
                typeof(ImageSource).IsAssignableFrom(fromType) && toType == typeof(string) ? 10 : 0;

            public bool TryConvert(object from, Type toType, object conversionHint, out object result)
            {
                result = from is string path ? new BitmapImage(new Uri(path)) : (object)(from as BitmapImage)?.UriSource?.LocalPath;
                return true;
            }
        }
    }
}
