/*
 * In debug mode, logs the order behind each printed service cheque and each cash cheque being
 * printed, with its details as indented JSON. The debug flag is read from configuration once, in
 * the constructor, so a later change affects only handlers created afterwards.
 */
using Newtonsoft.Json;
using Plugin.App.Extensions;
using Plugin.App.Models;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Extensions;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Services;
using Resto.Front.Api;
using Serilog;
using System;
using System.Reactive.Disposables;

namespace Plugin.App.EventHandler
{
    /// <summary>
    /// Обработчик событий печати
    /// </summary>
    [PrecreationAttribute]
    public class PrintEventHandler : IEventsHandler
    {
        #region - Поля -

        /// <summary>
        /// Both fields are used only by the print subscriptions set up in the constructor.
        /// </summary>
        private readonly ILogger _logger;
        private readonly IOperationService _operationService;

        // Список подписок
        private readonly CompositeDisposable _disposable = new CompositeDisposable();

        #endregion

        #region - Конструктор - 

        public PrintEventHandler(ILogger logger, IOperationService operationService,
            INotificationService notificationService, BaseConfigurationService<PluginConfiguration> configurationService)
        {
            _logger = logger;
            _operationService = operationService;

            // When IsDebug is false, no print subscriptions are made and the handler does nothing.
            if (configurationService.Get().IsDebug)
            {
                /// Событие выполняется при печати сервисного чека
                notificationService.ServiceChequePrinted.Subscribe(args =>
                {
                    // Item1 of the event arguments is the printed order; its id is used to read
                    // the details logged next.
                    _logger?.Information("[{Event}] print order {Number}:", nameof(notificationService.ServiceChequePrinted), args.Item1.Number);
                    _logger?.Information(_operationService.GetOrderDetail(args.Item1.Id).ToJson(Formatting.Indented));
                });

                /// Событие выполняется при печати кассового чека
                notificationService.CashChequePrinting.Subscribe(args =>
                {
                    // This event supplies only the order id, so the order is fetched by that id to
                    // get its number for the log.
                    var order = _operationService.GetOrderById(args);
                    _logger?.Information("[{Event}] print order {Number}:", nameof(notificationService.CashChequePrinting), order.Number);
                    _logger?.Information(_operationService.GetOrderDetail(args).ToJson(Formatting.Indented));

                    // The handler is a function whose result goes back to the event source; after
                    // logging, it returns null.
                    return null;
                });
            }
        }

        #endregion

        #region - Публичные методы -

        /// <summary>
        /// Выгрузка плагина
        /// </summary>
        public void Dispose() => _disposable?.Dispose();

        #endregion
    }
}
