/*
 * Hosts the plugin inside the front application: the constructor builds an Autofac container
 * through a chain of SDK extension calls and starts the plugin, and Dispose tears it all down. One
 * FrontPlugin instance and one CompositeDisposable are created first and shared. The plugin object
 * supplies logger tags, configuration and the Run/Stop hooks, while the disposable collects the
 * subscriptions handed to the worker and handler registrations and to RunPlugin. Dispose undoes
 * the setup in order: stop the plugin while the container can still resolve services, dispose the
 * container, dispose the shared subscriptions, then flush Serilog.
 */
using System;

namespace Plugin
{
    [Resto.Front.Api.Attributes.PluginLicenseModuleId(21016318)]
    public sealed class EntryPoint : Resto.Front.Api.IFrontPlugin, IDisposable
    {
        private readonly Autofac.IContainer _container;
        private readonly Plugin.Sdk.Interfaces.IFrontPlugin _frontPlugin;
        private readonly System.Reactive.Disposables.CompositeDisposable _subscription;
        public EntryPoint()
        {
            try
            {
                // The executing assembly is passed to the worker, handler, general constants,
                // screen and service registration steps below.
                var asm = System.Reflection.Assembly.GetExecutingAssembly();
                _subscription = new System.Reactive.Disposables.CompositeDisposable();
                _frontPlugin = new Plugin.FrontPlugin();

                // Nested calls run from the innermost outward: AddIiko on a fresh
                // ContainerBuilder, then the logger, workers, handlers, general constants service,
                // screens, services and plugin configurations. The builder is then built, and the
                // container passes through the locator, reactive lifetime scope and precreation
                // steps before RunPlugin receives it. Changing the nesting changes the
                // registration order.
                _container = Plugin.Sdk.Extensions.Container.ContainerExtensions.RunPlugin(
                    Plugin.Sdk.Extensions.Container.ContainerExtensions.CreateAllWithPrecreationAttribute(
                        Plugin.Sdk.Wpf.Extensions.ContainerExtensions.SetReactiveLifetimeScope(
                            Plugin.Sdk.Extensions.Container.ContainerExtensions.SetContainerToLocator(
#region CONTAINER_BUILDER

                                Plugin.Sdk.Extensions.Builder.IikoContext.AddPluginConfigurations(
                                    Plugin.Sdk.Extensions.Builder.ContainerBuilderExtensions.RegisterServices(
                                        Plugin.Sdk.Wpf.Extensions.ContainerBuilderExtensions.RegisterScreens(
                                            Plugin.Sdk.Extensions.Builder.IikoContext.AddGeneralConstantsService<Plugin.App.Services.GeneralConstantsService>(
                                                Plugin.Sdk.Extensions.Builder.IikoContext.AddAndRegisterHandlers(
                                                    Plugin.Sdk.Extensions.Builder.IikoContext.AddAndRegisterWorkers(
                                                        Plugin.Sdk.Extensions.Builder.LoggerContext.AddLogger(
                                                            Plugin.Sdk.Extensions.Builder.IikoContext.AddIiko(new Autofac.ContainerBuilder()),
                                                            () => new Serilog.LoggerConfiguration(),
                                                            _frontPlugin.GetTags),
                                                        asm, _subscription),
                                                    asm, _subscription)),
                                            asm),
                                        asm),
                                    _frontPlugin)

#endregion
                                    .Build(Autofac.Builder.ContainerBuildOptions.None),
                                Plugin.Sdk.Wpf.PluginContext.SetContainer))),
                    _frontPlugin, _subscription);
            }
            catch (Exception e)
            {
                // Any exception during setup is logged here with its message instead of
                // propagating out of the constructor.
                Resto.Front.Api.PluginContext.Log.Error(e.Message, e);
            }
        }
        /// <summary>
        /// Each teardown step has its own try block, so one failure does not skip the others. An
        /// InvalidComObjectException is logged only as a warning; any other exception is logged as
        /// an error.
        /// </summary>
        public void Dispose()
        {
            try
            {
                _frontPlugin.Stop(_container);
            }
            catch (System.Runtime.InteropServices.InvalidComObjectException exception)
            {
                Resto.Front.Api.PluginContext.Log.Warn(exception.Message);
            }
            catch (Exception exception)
            {
                Resto.Front.Api.PluginContext.Log.Error(exception.Message, exception);
            }

            try
            {
                _container.Dispose();
            }
            catch (System.Runtime.InteropServices.InvalidComObjectException exception)
            {
                Resto.Front.Api.PluginContext.Log.Warn(exception.Message);
            }
            catch (Exception exception)
            {
                Resto.Front.Api.PluginContext.Log.Error(exception.Message, exception);
            }

            try
            {
                _subscription.Dispose();
            }
            catch (System.Runtime.InteropServices.InvalidComObjectException exception)
            {
                Resto.Front.Api.PluginContext.Log.Warn(exception.Message);
            }
            catch (Exception exception)
            {
                Resto.Front.Api.PluginContext.Log.Error(exception.Message, exception);
            }

            // Serilog is flushed last so that messages written during stop and disposal reach
            // their sinks; the final message goes through the host log instead.
            Serilog.Log.CloseAndFlush();
            Resto.Front.Api.PluginContext.Log.Info("Plugin stopped.");
        }
    }
}
