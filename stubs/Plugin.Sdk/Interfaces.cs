// Stand-in for the maker's SDK (Plugin.Sdk): only the members this plug-in calls.
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using Autofac;

namespace Plugin.Sdk.Attributes
{
    /// <summary>The class is created as soon as the container is built.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PrecreationAttribute : Attribute
    {
    }
}

namespace Plugin.Sdk.Interfaces
{
    /// <summary>Subscribes to the host's events and lets them go when disposed.</summary>
    public interface IEventsHandler : IDisposable
    {
    }

    public interface IFrontPlugin
    {
        Dictionary<string, string> GetTags(IComponentContext context);
        void Configuration(ContainerBuilder builder);
        void Run(IContainer container, CompositeDisposable subscription);
        void Stop(IContainer container);
    }

    public interface IGeneralConstantsService
    {
        int PluginLicenseModuleId { get; }
        string IikoUserPin { get; }
        string ReleaseVersion { get; }
        string SentryDsn { get; }
        string ElkUrl { get; }
        string ProjectName { get; }
        string ReleaseType { get; }
    }
}
