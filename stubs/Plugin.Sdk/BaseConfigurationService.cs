// Stand-in for the maker's SDK (Plugin.Sdk): the plug-in's configuration kept as XML in the host's configs folder.
using System;
using System.IO;
using System.Linq;
using System.Reactive.Subjects;
using System.Xml.Serialization;
using LazyCache;
using Resto.Front.Api;
using Serilog;

namespace Plugin.Sdk.Services
{
    public abstract class BaseConfigurationService<T> where T : class
    {
        private readonly IPluginIntegrationService _integrationService;
        private readonly IAppCache _appCache;
        private readonly ILogger _logger;
        private readonly XmlSerializer _serializer = new XmlSerializer(typeof(T));
        private readonly Subject<T> _changed = new Subject<T>();

        protected BaseConfigurationService(IPluginIntegrationService integrationService, IAppCache appCache, ILogger logger)
        {
            _integrationService = integrationService;
            _appCache = appCache;
            _logger = logger;
        }

        protected abstract T GetDefaultConfig();
        protected abstract string BaseConfigFileName { get; }
        protected abstract string ConfigFileName { get; }

        /// <summary>Each saved configuration.</summary>
        public IObservable<T> Changed => _changed;

        private string CacheKey => GetPath(ConfigFileName);

        private string GetPath(string fileName) => Path.Combine(_integrationService.GetConfigsDirectoryPath(), fileName);

        /// <summary>Reads the configuration file, else the base one, else gives the default.</summary>
        public T Load()
        {
            var path = new[] { ConfigFileName, BaseConfigFileName }.Select(GetPath).FirstOrDefault(File.Exists);
            if (path == null)
                return GetDefaultConfig();

            _logger?.Information("Configuration is read from {Path}", path);
            using (var stream = File.OpenRead(path))
                return (T)_serializer.Deserialize(stream);
        }

        public T Get() => _appCache.GetOrAdd(CacheKey, Load);

        public void Save(T config)
        {
            var path = GetPath(ConfigFileName);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var stream = File.Create(path))
                _serializer.Serialize(stream, config);
            _logger?.Information("Configuration is saved to {Path}", path);

            _appCache.Add(CacheKey, config);
            _changed.OnNext(config);
        }
    }
}
