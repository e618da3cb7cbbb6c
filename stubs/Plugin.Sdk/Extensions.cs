// Stand-in for the maker's SDK (Plugin.Sdk): how the plug-in's container is built, started and logged.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reflection;
using Autofac;
using Newtonsoft.Json;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Services;
using Resto.Front.Api;
using Resto.Front.Api.Data.Security;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using IFrontPlugin = Plugin.Sdk.Interfaces.IFrontPlugin;

namespace Plugin.Sdk.Extensions
{
    public static class JsonExtensions
    {
        public static string ToJson(this object value, Formatting formatting) => JsonConvert.SerializeObject(value, formatting);
    }

    public static class AssemblyExtensions
    {
        /// <summary>The assembly's types that load here: where WPF does not run, its views don't.</summary>
        public static Type[] GetLoadableTypes(this Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null).ToArray();
            }
        }
    }
}

namespace Plugin.Sdk.Extensions.Builder
{
    public static class IikoContext
    {
        /// <summary>The host's services, and the plug-in's credentials got with its PIN.</summary>
        public static ContainerBuilder AddIiko(this ContainerBuilder builder)
        {
            builder.RegisterInstance(PluginContext.Operations).As<IOperationService>().ExternallyOwned();
            builder.RegisterInstance(PluginContext.Notifications).As<INotificationService>().ExternallyOwned();
            builder.RegisterInstance(PluginContext.Integration).As<IPluginIntegrationService>().ExternallyOwned();
            builder.Register(c => c.Resolve<IOperationService>().AuthenticateByPin(c.Resolve<IGeneralConstantsService>().IikoUserPin))
                .As<ICredentials>().SingleInstance();
            return builder;
        }

        /// <summary>The plug-in has no background workers: there is nothing to register.</summary>
        public static ContainerBuilder AddAndRegisterWorkers(this ContainerBuilder builder, Assembly assembly, CompositeDisposable subscription) => builder;

        /// <summary>Each event handler of the assembly, one instance, disposed with the subscription.</summary>
        public static ContainerBuilder AddAndRegisterHandlers(this ContainerBuilder builder, Assembly assembly, CompositeDisposable subscription)
        {
            builder.RegisterTypes(assembly.GetLoadableTypes())
                .Where(t => typeof(IEventsHandler).IsAssignableFrom(t))
                .AsSelf()
                .As<IEventsHandler>()
                .SingleInstance()
                .OnActivated(e => subscription.Add((IDisposable)e.Instance));
            return builder;
        }

        public static ContainerBuilder AddGeneralConstantsService<T>(this ContainerBuilder builder) where T : IGeneralConstantsService
        {
            builder.RegisterType<T>().As<IGeneralConstantsService>().SingleInstance();
            return builder;
        }

        public static ContainerBuilder AddPluginConfigurations(this ContainerBuilder builder, IFrontPlugin plugin)
        {
            plugin.Configuration(builder);
            return builder;
        }
    }

    public static class LoggerContext
    {
        /// <summary>A Serilog logger, tagged by the plug-in, that writes to the host's log; it is also Serilog's Log.Logger.</summary>
        public static ContainerBuilder AddLogger(this ContainerBuilder builder, Func<LoggerConfiguration> configuration,
            Func<IComponentContext, Dictionary<string, string>> getTags)
        {
            builder.Register(context =>
            {
                var loggerConfiguration = configuration().WriteTo.Sink(new HostLogSink());
                foreach (var tag in getTags(context))
                    loggerConfiguration.Enrich.WithProperty(tag.Key, tag.Value);
                return Log.Logger = loggerConfiguration.CreateLogger();
            }).As<ILogger>().SingleInstance();
            return builder;
        }

        private sealed class HostLogSink : ILogEventSink
        {
            public void Emit(LogEvent logEvent)
            {
                var message = logEvent.RenderMessage();
                if (logEvent.Level >= LogEventLevel.Error)
                    PluginContext.Log.Error(message, logEvent.Exception);
                else if (logEvent.Level == LogEventLevel.Warning)
                    PluginContext.Log.Warn(message);
                else
                    PluginContext.Log.Info(message);
            }
        }
    }

    public static class ContainerBuilderExtensions
    {
        /// <summary>The assembly's configuration services, as their base type, one instance each.</summary>
        public static ContainerBuilder RegisterServices(this ContainerBuilder builder, Assembly assembly)
        {
            builder.RegisterTypes(assembly.GetLoadableTypes())
                .Where(t => t.BaseType != null && t.BaseType.IsGenericType && t.BaseType.GetGenericTypeDefinition() == typeof(BaseConfigurationService<>))
                .As(t => t.BaseType)
                .SingleInstance();
            return builder;
        }
    }
}

namespace Plugin.Sdk.Extensions.Container
{
    public static class ContainerExtensions
    {
        public static IContainer SetContainerToLocator(this IContainer container, Action<IContainer> setter)
        {
            setter(container);
            return container;
        }

        /// <summary>Creates every registered class marked [Precreation].</summary>
        public static IContainer CreateAllWithPrecreationAttribute(this IContainer container)
        {
            var types = container.ComponentRegistry.Registrations
                .Select(r => r.Activator.LimitType)
                .Where(t => t.GetCustomAttribute<PrecreationAttribute>() != null)
                .Distinct();
            foreach (var type in types)
                container.Resolve(type);
            return container;
        }

        public static IContainer RunPlugin(this IContainer container, IFrontPlugin plugin, CompositeDisposable subscription)
        {
            plugin.Run(container, subscription);
            return container;
        }
    }
}
