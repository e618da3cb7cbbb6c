// Stand-in for the maker's WPF SDK (Plugin.Sdk.Wpf): dialogs of view models shown in their own window.
// WPF types are touched only inside the code that shows a window, so that the rest loads where WPF does not run.
using System;
using System.Linq;
using System.Reactive.Concurrency;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows;
using Autofac;
using Autofac.Core;
using Plugin.Sdk.Wpf.Enums;
using ReactiveUI;

namespace Plugin.Sdk.Wpf.Enums
{
    public enum ProcessAttachingType
    {
        /// <summary>The window runs on a new thread of its own.</summary>
        New
    }
}

namespace Plugin.Sdk.Wpf.Helpers
{
    public static class ScreenHelper
    {
        /// <summary>The work area of the primary screen.</summary>
        public static Rect GetPrimaryScreen() => SystemParameters.WorkArea;
    }
}

namespace Plugin.Sdk.Wpf.ViewModels
{
    /// <summary>The screen that hosts a dialog's view model: its View is the dialog's window.</summary>
    public class AppRouterScreen : IScreen
    {
        public AppRouterScreen(Window view) => View = view;

        public RoutingState Router { get; } = new RoutingState();

        public Window View { get; }
    }
}

namespace Plugin.Sdk.Wpf.Interfaces
{
    public interface IDialogService
    {
        /// <summary>Shows the view model's view in a window on the screen and returns when it is closed.</summary>
        void ShowDialog<TViewModel>(ProcessAttachingType attachingType, Rect screen, params Parameter[] parameters) where TViewModel : class;
    }
}

namespace Plugin.Sdk.Wpf
{
    using Plugin.Sdk.Wpf.Interfaces;
    using Plugin.Sdk.Wpf.ViewModels;

    internal sealed class DialogService : IDialogService
    {
        private readonly ILifetimeScope _scope;

        public DialogService(ILifetimeScope scope) => _scope = scope;

        public void ShowDialog<TViewModel>(ProcessAttachingType attachingType, Rect screen, params Parameter[] parameters) where TViewModel : class
        {
            ExceptionDispatchInfo error = null;
            var thread = new Thread(() =>
            {
                try
                {
                    Show<TViewModel>(screen, parameters);
                }
                catch (Exception e)
                {
                    error = ExceptionDispatchInfo.Capture(e);
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            error?.Throw();
        }

        private void Show<TViewModel>(Rect screen, Parameter[] parameters) where TViewModel : class
        {
            var window = new Window { Left = screen.Left, Top = screen.Top, Width = screen.Width, Height = screen.Height, WindowStyle = WindowStyle.None };
            RxApp.MainThreadScheduler = new DispatcherScheduler(window.Dispatcher);
            using (var scope = _scope.BeginLifetimeScope())
            {
                var viewModel = scope.Resolve<TViewModel>(parameters.Append(new TypedParameter(typeof(IScreen), new AppRouterScreen(window))));
                var view = scope.Resolve<IViewFor<TViewModel>>();
                view.ViewModel = viewModel;
                window.Content = view;
                window.ShowDialog();
            }
        }
    }

    public static class PluginContext
    {
        public static IContainer Container { get; private set; }

        public static void SetContainer(IContainer container) => Container = container;
    }
}
