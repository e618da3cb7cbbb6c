/*
 * Keeps a cache of the products in the configured product groups and answers whether a product id
 * is among them. Group names are read at construction and again on every non-null configuration
 * change, and each change also reloads the cache through Start. Stop clears the cache and ends
 * that subscription, after which new configurations are no longer applied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LazyCache;
using Plugin.App.Interfaces;
using Plugin.App.Models;
using Plugin.Sdk.Services;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;
using DynamicData;
using DynamicData.Binding;
using Plugin.Sdk.Wpf.Interfaces;
using Serilog;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using Resto.Front.Api.Data.Common;

namespace Plugin.App.Services
{
    public class ProductService : IProductService, IDisposable
    {
        private readonly IOperationService _operationService;
        private readonly ILogger _logger;
        private readonly CompositeDisposable _disposable = new CompositeDisposable();
        private List<string> _acceptGroupNames;

        /// <summary>
        /// The cache is keyed by product id, so a product reached through more than one accepted
        /// group is stored once.
        /// </summary>
        private readonly SourceCache<IProduct, Guid> _products = new SourceCache<IProduct, Guid>(q => q.Id);
        public ProductService(ILogger logger, IOperationService operationService, BaseConfigurationService<PluginConfiguration> configurationService)
        {
            _logger = logger;
            _operationService = operationService;
            // Only the names are read here; products are loaded when Start runs.
            _acceptGroupNames = configurationService.Get().CategoryList;
            configurationService
                .Changed
                .Where(q => q != null)
                .Subscribe(conf =>
                {
                    _acceptGroupNames = conf.CategoryList;
                    Start();
                })
                .DisposeWith(_disposable);
        }
        
        public void Start()
        {
            try
            {
                if (_products.Count!= 0)
                    _products.Clear();

                var groupsItems = _operationService.GetProductGroups();
                _logger?.Information("get {0} products group", groupsItems.Count);
                // Group names match regardless of case under the current culture, so a configured
                // "drinks" accepts a group named "Drinks".
                var groups = groupsItems.Where(q => _acceptGroupNames.Contains(q.Name, StringComparer.CurrentCultureIgnoreCase));
                foreach (var group in groups)
                {
                    var products = _operationService.GetChildProductsByProductGroup(group);
                    _products.AddOrUpdate(products);
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and swallowed, and groups added before it stay in the
                // cache.
                _logger?.Error(ex,ex.Message);
            }
        }

        

        public bool IsAcceptProduct(Guid productId)
        {
            try
            {
                // An empty cache accepts every product, so when no group matched or nothing has
                // been loaded yet, no product is filtered out.
                if (_products.Count==0)
                    return true;
                return _products.Items.Any(product => product.Id.Equals(productId));
            }
            catch (Exception ex)
            {
                _logger?.Error(ex, ex.Message);
                // On error the product is rejected.
                return false;
            }
        }
        public void Stop()
        {
            _products.Clear();
            Dispose();
        }
        public void Dispose()
        {
            _disposable?.Dispose();
        }
    }
}
