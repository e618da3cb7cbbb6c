/*
 * Supplies the plugin-specific hooks that EntryPoint calls: empty logger tags, the Autofac
 * registrations for configuration and services, and starting and stopping the product service.
 */
using Autofac;

namespace Plugin
{
    public class FrontPlugin : Plugin.Sdk.Interfaces.IFrontPlugin
    {
        public System.Collections.Generic.Dictionary<string, string> GetTags(Autofac.IComponentContext context)
        {
            return new System.Collections.Generic.Dictionary<string, string>();
        }
        
        public void Configuration(Autofac.ContainerBuilder builder)
        {
#region PLUGIN_CONFIGURATION

            // This is not registered as a single instance, so each resolution calls Get on the
            // configuration service again.
            builder.Register(context => context.Resolve<Plugin.Sdk.Services.BaseConfigurationService<Plugin.App.Models.PluginConfiguration>>()?.Get()).AsSelf();

#endregion
            #region SERVICE_REGISTER
            {
                // A single instance, so Run and Stop act on the same product service object.
                builder.RegisterType<Plugin.App.Services.ProductService>().As<Plugin.App.Interfaces.IProductService>().SingleInstance();
                
                builder.Register(context => new LazyCache.CachingService()).As<LazyCache.IAppCache>().SingleInstance();
                builder.RegisterType<Plugin.App.Services.ViewService>().As<Plugin.App.Interfaces.IViewService>().SingleInstance();
                // No lifetime is set, so Autofac's default gives a new UserService on each
                // resolution.
                builder.RegisterType<Plugin.App.Services.UserService>().As<Plugin.App.Interfaces.IUserService>();
            }
            #endregion
        }

        public void Run(Autofac.IContainer container, System.Reactive.Disposables.CompositeDisposable subscription)
        {
            container.Resolve<Plugin.App.Interfaces.IProductService>().Start();
        }
        
        public void Stop(Autofac.IContainer container)
        {
            container.Resolve<Plugin.App.Interfaces.IProductService>().Stop();
        }
    }
}
