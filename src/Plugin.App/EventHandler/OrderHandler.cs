/*
 * Enforces waiter assignment on the unconfirmed items of the order open in the edit screen, and
 * logs order details. Screen changes drive this: when an order edit screen appears,
 * ScreenChangeHandler stores a snapshot of that order's positions in _order and subscribes to that
 * order's updates. Any other screen drops the subscription and clears the snapshot. Each throttled
 * update reaches OrderChangedHandler, which checks unconfirmed items of accepted products against
 * the snapshot. It asks for a waiter on new items, sets changed waiters back to the snapshot's,
 * then rebuilds the snapshot. Closed orders are written to the log with their details.
 */
using Newtonsoft.Json;
using Plugin.App.Extensions;
using Plugin.App.Interfaces;
using Plugin.App.Models;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Extensions;
using Plugin.Sdk.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Screens;
using Serilog;
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Plugin.App.EventHandler
{
    /// <summary>
    /// Обработчик событий заказа
    /// </summary>
    [PrecreationAttribute]
    public class OrderHandler : IEventsHandler
    {
        #region - Поля -

        // Логгер
        private readonly ILogger _logger;

        // Сервис уведомлений
        private readonly INotificationService _notificationService;

        // Сервис операций 
        private readonly IOperationService _operationService;

        // Сервис окон
        private readonly IViewService _viewService;

        // Сессия
        private readonly Resto.Front.Api.Data.Security.ICredentials _credentials;

        // Сервис сотрудников
        private readonly IUserService _userService;

        // Сервис товаров
        private readonly IProductService _productService;

        // Список подписок
        private readonly CompositeDisposable _disposable = new CompositeDisposable();

        // Подписчик на изменения заказа
        private IDisposable _orderChangeSubscribe;

        // Редактируемый заказ
        private OrderDto _order = new OrderDto();

        #endregion

        #region - Конструктор - 

        /// <summary>
        /// Subscribes at construction, so screens and closed orders are handled from the moment the
        /// handler exists; the screen subscription is released by Dispose through _disposable.
        /// </summary>
        public OrderHandler(ILogger logger, INotificationService notificationService, IOperationService operationService, IViewService viewService, Resto.Front.Api.Data.Security.ICredentials credentials, IUserService userService, IProductService productService)
        {
            _logger = logger;
            _credentials = credentials;
            _userService = userService;
            _notificationService = notificationService;
            _operationService = operationService;
            _viewService = viewService;
            _productService = productService;


            // Отображение окна заказа
            _notificationService.ScreenChanged
            .Subscribe(ScreenChangeHandler)
            .DisposeWith(_disposable);

            // При закрытии заказа записываем его в лог
            _notificationService.OrderChanged
            .Where(q => q.Entity.Status == OrderStatus.Closed)
            .Subscribe(e =>
            {
                // The details are read again through the operation service by the order's id and
                // serialized as indented JSON, rather than taken from the event entity.
                _logger?.Information($"[OrderChanged] Order [{e.Entity.Number}:{e.Entity.Id}] closed\r\n{_operationService.GetOrderDetail(e.Entity.Id).ToJson(Formatting.Indented) }");
            });
        }

        #endregion

        #region - Закрытые методы -

        /// <summary>
        /// Получить детали позиции
        /// </summary>
        private PositionDto GetPositionDto(IOrderRootItem item)
        {
            // Plain product items give their product id directly; the waiter is read from the item
            // itself.
            if (item is IOrderProductItem orderProductItem)
            {
                return new PositionDto
                {
                    ProductId = orderProductItem.Product.Id,
                    PositionId = orderProductItem.Id,
                    Amount = orderProductItem.Amount,
                    WaiterId = orderProductItem.Waiter.Id
                };
            }

            // Compound items are keyed by the product of their primary component, so
            // IsAcceptProduct is checked against that product.
            if (item is IOrderCompoundItem orderCompoundItem)
            {
                return new PositionDto
                {
                    ProductId = orderCompoundItem.PrimaryComponent.Product.Id,
                    PositionId = orderCompoundItem.Id,
                    Amount = orderCompoundItem.Amount,
                    WaiterId = orderCompoundItem.Waiter.Id
                };
            }

            // Any other kind of root item yields null.
            return null;
        }

        /// <summary>
        /// Получить данные о заказе 
        /// </summary>
        private OrderDto GetOrderDetail(IOrder order) => new OrderDto
        {
            Id = order.Id,
            Number = order.Number,
            Positions = order.Items
            .Where(q => q.Deleted == false)
            .Select(GetPositionDto)
            .ToList()
        };

        /// <summary>
        /// Обработчик смены заказа
        /// </summary>
        private void ScreenChangeHandler(IScreen screen)
        {
            try
            {
                // Only the order edit screen starts tracking; any other screen stops it.
                if (screen is IOrderEditScreen orderScreen)
                {
                    // Подписка на изменения заказа
                    _orderChangeSubscribe?.Dispose();
                    // The previous subscription is disposed first, so only one order is tracked at
                    // a time. Only Update events for this screen's order id pass. Throttle
                    // forwards an event only after one second with no further update, so three
                    // quick quantity changes reach OrderChangedHandler once, carrying the last
                    // event.
                    _orderChangeSubscribe = _notificationService
                    .OrderChanged
                    .Where(q => q.EventType == EntityEventType.Update && q.Entity.Id == orderScreen.Order.Id)
                    .Throttle(TimeSpan.FromSeconds(1))
                    .Subscribe(OrderChangedHandler);

                    // This snapshot is the baseline: items already in it count as existing, so
                    // opening an order does not ask for waiters on items it already has.
                    _order = GetOrderDetail(orderScreen.Order);

                    _logger?.Information("Subscribe changed order [{0}:{1}]", orderScreen.Order.Number, orderScreen.Order.Id);
                }
                else
                {
                    // With _order null, a later OrderChangedHandler run skips the waiter checks.
                    _orderChangeSubscribe?.Dispose();
                    _order = null;
                }
            }
            catch (Exception e)
            {
                // A failure here leaves the previous subscription and snapshot state as far as it
                // got, and is only logged as a warning.
                _logger?.Warning(e, "Subscribe change order is fail: {0}", e.Message);
            }
        }

        /// <summary>
        /// Обработчик изменения заказа
        /// </summary>
        private void OrderChangedHandler(EntityChangedEventArgs<IOrder> args)
        {
            // The work runs as a fire-and-forget observable whose result is discarded, so the
            // throttle callback does not wait for the waiter window or order edits; failures are
            // logged inside.
            _ = Observable.StartAsync(async () =>
            {
                try
                {
                    // Without a snapshot the item checks are skipped, but the snapshot is still
                    // rebuilt from the current order further down.
                    if (_order != null)
                    {
                        try
                        {
                            // Only items still in Unconfirm status are examined; confirmed items
                            // keep whatever waiter they have.
                            var unconfirmedItems = args.Entity.Items.Where(q => q.Status == OrderItemStatus.Unconfirm);
                            foreach (var item in unconfirmedItems)
                            {
                                var position = GetPositionDto(item);

                                // Если товар является позицией для добавления в статистику
                                if (_productService.IsAcceptProduct(position.ProductId))
                                {
                                    // An accepted item whose id is absent from the snapshot was
                                    // added since the last update, so a waiter has to be chosen
                                    // for it.
                                    if (!_order.Positions.Any(q => q.PositionId == item.Id))
                                    {
                                        // Если это новая позиция в заказе (была добавлена недавно)
                                        // Открываем окно выбора официанта
                                        try
                                        {
                                            // Inside an edit of the current order the waiter
                                            // window is shown. Afterwards the order is read back
                                            // by id, and the waiter now on the item is stored in
                                            // the position. The position is then added to the
                                            // snapshot, so the item is not treated as new on the
                                            // next update.
                                            _operationService.TryEditCurrentOrder(data =>
                                            {
                                                _viewService.ShowSelectWaiter(data.order, item, data.operationService);

                                                // Запоминаем выбранного официанта для позиции
                                                var editedOrder = data.operationService.TryGetOrderById(data.order.Id);
                                                position.WaiterId = editedOrder.Items.FirstOrDefault(q => q.Id == item.Id).Waiter.Id;
                                                _order.Positions?.Add(position);
                                            });
                                            // Once a new item is handled, the waiter comparison
                                            // below is skipped for it, whether the window
                                            // succeeded or failed.
                                            continue;
                                        }
                                        catch (Exception e)
                                        {
                                            // Ошибка
                                            _logger?.Error(e, "Executing waiter window is failed: {exMessage}", e.Message);
                                            continue;
                                        }

                                    }

                                    // For an item already in the snapshot, a waiter that differs
                                    // from the recorded one is changed back. Example: the snapshot
                                    // holds waiter A for the item, the update shows B, so the item
                                    // is reassigned to A.
                                    try
                                    {
                                        // Ищем позицию в заказе
                                        position = _order.Positions.FirstOrDefault(q => q.PositionId == item.Id);

                                        // Если у позиции заказа и элемента заказа разные официанты
                                        if (position != null && item.Waiter.Id != position.WaiterId)
                                        {
                                            // Меняем официанта 
                                            _operationService.TryEditCurrentOrder(data =>
                                            {
                                                // The user is looked up by the snapshot's waiter id,
                                                // and the change goes through a new edit session
                                                // that is submitted with the handler's credentials.
                                                var user = _userService.GetUser(position.WaiterId);
                                                var session = _operationService.CreateEditSession();
                                                session.ChangeOrderItemWaiter(data.order, item, user);
                                                data.operationService.SubmitChanges(_credentials, session);
                                            });
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        _logger?.Error(e, "Во время обработки заказа [{0}] произошел сбой: {1}", _order.Number, e.Message);
                                    }

                                }
                            }
                        }
                        catch (Exception e)
                        {
                            _logger?.Error(e, "При обработке изменения заказа [{Number}] произошел сбой: {exMessage}", args.Entity.Number, e.Message);
                        }
                    }

                    // Обновляем контекст меняющегося заказа
                    _order = GetOrderDetail(_operationService.TryGetOrderById(args.Entity.Id));

                    // Логирем обновленные позиции заказа
                    _logger?.Information("[{Event}] Детали заказа [{Number}] после внесения изменений:", nameof(OrderChangedHandler), args.Entity.Number);
                    // The order is logged after each processed update, once the new snapshot is
                    // already in place.
                    _logger?.Information(_operationService.GetOrderDetail(args.Entity.Id).ToJson(Formatting.Indented));
                }
                catch (Exception e)
                {
                    _logger?.Error(e, "На этапе подготовки к обработке заказа произошел сбой: {exMessage}", e.Message);
                }
            });
        }

        #endregion

        #region - Публичные методы -

        /// <summary>
        /// Выгрузка плагина
        /// </summary>
        public void Dispose()
        {
            // The per-order subscription is not part of _disposable, so it is disposed separately.
            _orderChangeSubscribe?.Dispose();
            _disposable?.Dispose();
        }

        #endregion
    }
}
