/*
 * Binds the shared configuration base to PluginConfiguration by supplying its default value and
 * the names of the two XML files it works with. Loading, caching and saving come from
 * BaseConfigurationService, which receives the integration service, cache and logger through this
 * constructor.
 */
using System.Collections.Generic;
using LazyCache;
using Plugin.App.Models;
using Plugin.Sdk.Services;
using Resto.Front.Api;
using Serilog;

namespace Plugin.App.Services {
    public class PluginConfigurationService : BaseConfigurationService<PluginConfiguration>
    {
        public PluginConfigurationService(IPluginIntegrationService integrationService, IAppCache appCache, ILogger logger)
            : base(integrationService, appCache, logger) {
        }

        /// <summary>
        /// Builds a new instance on each call, with an empty rather than null CategoryList and
        /// debug mode off.
        /// </summary>
        protected override PluginConfiguration GetDefaultConfig()
        {
            return new PluginConfiguration() { CategoryList = new List<string>(), IsDebug = false };
        }

        protected override string BaseConfigFileName => "base.zanoza_config.xml";
        protected override string ConfigFileName => "zanoza_config.xml";
    }
}
