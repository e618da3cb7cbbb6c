// Stand-in for iikoFront, the host: a plain in-memory POS that lets the plug-in run. Not the real iikoFront.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Cheques;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Screens;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.InMemory
{
    public sealed class InMemoryFront : IOperationService, INotificationService, IPluginIntegrationService, ILog, IObservableWithResult<Guid, CashCheque>
    {
        private readonly string _configsDirectory;
        private readonly List<User> _users = new List<User>();
        private readonly List<Role> _roles = new List<Role>();
        private readonly List<ProductGroup> _groups = new List<ProductGroup>();
        private readonly List<Order> _orders = new List<Order>();
        private readonly List<KeyValuePair<string, Action<(IViewManager, IOperationService)>>> _pluginsMenu = new List<KeyValuePair<string, Action<(IViewManager, IOperationService)>>>();
        private readonly List<Func<Guid, CashCheque>> _cashChequePrinting = new List<Func<Guid, CashCheque>>();
        private readonly List<string> _log = new List<string>();
        private readonly ISubject<IScreen> _screenChanged = Subject.Synchronize(new Subject<IScreen>());
        private readonly ISubject<EntityChangedEventArgs<IOrder>> _orderChanged = Subject.Synchronize(new Subject<EntityChangedEventArgs<IOrder>>());
        private readonly ISubject<ValueTuple<IOrder>> _serviceChequePrinted = Subject.Synchronize(new Subject<ValueTuple<IOrder>>());
        private readonly IViewManager _viewManager = new ViewManager();
        private IScreen _screen = new Screen();

        /// <summary>Starts the host and hands its services to the plug-ins through PluginContext.</summary>
        public InMemoryFront(string configsDirectory)
        {
            _configsDirectory = configsDirectory;
            PluginContext.Log = this;
            PluginContext.Operations = this;
            PluginContext.Notifications = this;
            PluginContext.Integration = this;
        }

        public User CurrentUser { get; set; }

        public IReadOnlyList<string> LogLines { get { lock (_log) return _log.ToArray(); } }

        public IReadOnlyList<string> PluginsMenu { get { lock (_pluginsMenu) return _pluginsMenu.Select(b => b.Key).ToArray(); } }

        #region restaurant

        public User AddUser(string name, string pin, bool isSessionOpen, params string[] roles)
        {
            var user = new User(name, pin, isSessionOpen, roles.Select(GetOrAddRole).ToArray());
            _users.Add(user);
            return user;
        }

        private Role GetOrAddRole(string name)
        {
            var role = _roles.FirstOrDefault(r => r.Name == name);
            if (role == null)
                _roles.Add(role = new Role(name));
            return role;
        }

        public void AddProductGroup(string name, params string[] products) =>
            _groups.Add(new ProductGroup(name, products.Select(p => new Product(p)).ToArray()));

        #endregion

        #region what a cashier does

        /// <summary>A new order of the current user, shown on the order edit screen.</summary>
        public Order OpenNewOrder()
        {
            Order order;
            lock (_orders)
                _orders.Add(order = new Order(_orders.Count + 1, CurrentUser));
            ShowOrderScreen(order);
            return order;
        }

        public void ShowOrderScreen(Order order) => ShowScreen(new OrderEditScreen(order));

        public void LeaveOrderScreen() => ShowScreen(new Screen());

        /// <summary>Adds an unconfirmed item of the named product; null when there is no such product.</summary>
        public IOrderProductItem AddItem(Order order, string productName)
        {
            var product = _groups.SelectMany(g => g.Products).FirstOrDefault(p => string.Equals(p.Name, productName, StringComparison.CurrentCultureIgnoreCase));
            if (product == null)
                return null;
            var item = new OrderProductItem(product, order.Waiter);
            lock (order.ItemList)
                order.ItemList.Add(item);
            RaiseOrderChanged(order);
            return item;
        }

        public void ChangeItemWaiter(Order order, IOrderRootItem item, IUser waiter)
        {
            var session = CreateEditSession();
            session.ChangeOrderItemWaiter(order, item, waiter);
            SubmitChanges(null, session);
        }

        /// <summary>Prints the service cheque: the order's new items are confirmed.</summary>
        public void PrintServiceCheque(Order order)
        {
            lock (order.ItemList)
                order.ItemList.ForEach(i => i.Status = OrderItemStatus.Printed);
            _serviceChequePrinted.OnNext(ValueTuple.Create<IOrder>(order));
            RaiseOrderChanged(order);
        }

        /// <summary>Prints the cash cheque and closes the order.</summary>
        public void PayAndClose(Order order)
        {
            Func<Guid, CashCheque>[] subscribers;
            lock (_cashChequePrinting)
                subscribers = _cashChequePrinting.ToArray();
            foreach (var subscriber in subscribers)
                subscriber(order.Id);
            order.Status = OrderStatus.Closed;
            RaiseOrderChanged(order);
        }

        public bool PressPluginsMenuButton(string caption)
        {
            Action<(IViewManager, IOperationService)> callback;
            lock (_pluginsMenu)
                callback = _pluginsMenu.FirstOrDefault(b => b.Key == caption).Value;
            callback?.Invoke((_viewManager, this));
            return callback != null;
        }

        private void ShowScreen(IScreen screen)
        {
            _screen = screen;
            _screenChanged.OnNext(screen);
        }

        private void RaiseOrderChanged(Order order) =>
            _orderChanged.OnNext(new EntityChangedEventArgs<IOrder>(EntityEventType.Update, order));

        #endregion

        #region IOperationService

        public IOrder GetOrderById(Guid id) => TryGetOrderById(id) ?? throw new KeyNotFoundException($"Order {id} not found");

        public IOrder TryGetOrderById(Guid id)
        {
            lock (_orders)
                return _orders.FirstOrDefault(o => o.Id == id);
        }

        public IReadOnlyList<IProductGroup> GetProductGroups() => _groups.ToArray();

        public IReadOnlyList<IProduct> GetChildProductsByProductGroup(IProductGroup group) =>
            ((ProductGroup)group).Products;

        public IReadOnlyList<IUser> GetUsers() => _users.ToArray();

        public IUser GetCurrentUser() => CurrentUser;

        public IUser GetUserById(Guid id) => _users.First(u => u.Id == id);

        public IReadOnlyList<IRole> GetUserRoles(IUser user) => _users.First(u => u.Id == user.Id).Roles;

        /// <summary>
        /// Any user's PIN gives the same empty credentials, not tied to that user as the host's
        /// are, so nothing after this can tell who made a change.
        /// </summary>
        public ICredentials AuthenticateByPin(string pin) =>
            _users.Any(u => u.Pin == pin) ? new Credentials() : throw new InvalidOperationException("No user has this PIN");

        public IEditSession CreateEditSession() => new EditSession();

        /// <summary>Applies the session's changes, then tells of each changed order.</summary>
        public void SubmitChanges(ICredentials credentials, IEditSession session)
        {
            // The credentials are never read here, so the null that ChangeItemWaiter passes is
            // accepted, unlike the host, which applies the changes as the user those credentials
            // belong to.
            var changes = ((EditSession)session).Changes;
            foreach (var change in changes)
                change.Value(FindItem(change.Key));
            foreach (var order in changes.Select(c => (Order)GetOrderById(c.Key.order.Id)).Distinct())
                RaiseOrderChanged(order);
        }

        private OrderProductItem FindItem((IOrder order, IOrderRootItem item) key)
        {
            var order = (Order)GetOrderById(key.order.Id);
            lock (order.ItemList)
                return order.ItemList.First(i => i.Id == key.item.Id);
        }

        public IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager viewManager, IOperationService operationService)> callback)
        {
            var button = new KeyValuePair<string, Action<(IViewManager, IOperationService)>>(caption, callback);
            lock (_pluginsMenu)
                _pluginsMenu.Add(button);
            return Disposable.Create(() => { lock (_pluginsMenu) _pluginsMenu.Remove(button); });
        }

        /// <summary>
        /// The duration is ignored and the message only becomes a log line, where the host shows it
        /// to the cashier for that long.
        /// </summary>
        public void AddWarningMessage(string message, string source, TimeSpan duration) => Write("MESSAGE", $"{source}: {message}");

        public bool TryEditCurrentOrder(Action<(IOrder order, IOperationService operationService, IViewManager viewManager)> action)
        {
            if (!(_screen is OrderEditScreen screen))
                return false;
            action((GetOrderById(screen.Order.Id), this, _viewManager));
            return true;
        }

        #endregion

        #region INotificationService, IPluginIntegrationService, ILog

        public IObservable<IScreen> ScreenChanged => _screenChanged;
        public IObservable<EntityChangedEventArgs<IOrder>> OrderChanged => _orderChanged;
        public IObservable<ValueTuple<IOrder>> ServiceChequePrinted => _serviceChequePrinted;
        public IObservableWithResult<Guid, CashCheque> CashChequePrinting => this;

        IDisposable IObservableWithResult<Guid, CashCheque>.Subscribe(Func<Guid, CashCheque> handler)
        {
            lock (_cashChequePrinting)
                _cashChequePrinting.Add(handler);
            return Disposable.Create(() => { lock (_cashChequePrinting) _cashChequePrinting.Remove(handler); });
        }

        public string GetConfigsDirectoryPath() => _configsDirectory;

        public void Info(string message) => Write("INFO", message);
        public void Warn(string message) => Write("WARN", message);
        public void Error(string message, Exception exception) => Write("ERROR", $"{message}{Environment.NewLine}{exception}");

        private void Write(string level, string message)
        {
            var line = $"{level} {message}";
            lock (_log)
                _log.Add(line);
            Console.WriteLine(line);
        }

        #endregion

        #region entities

        private sealed class EditSession : IEditSession
        {
            public readonly List<KeyValuePair<(IOrder order, IOrderRootItem item), Action<OrderProductItem>>> Changes =
                new List<KeyValuePair<(IOrder order, IOrderRootItem item), Action<OrderProductItem>>>();

            public void ChangeOrderItemWaiter(IOrder order, IOrderRootItem item, IUser waiter) => Change(order, item, i => i.Waiter = waiter);

            public void ChangeOrderItemComment(string comment, IOrder order, IOrderCookingItem item) => Change(order, item, i => i.Comment = new ItemComment(comment));

            private void Change(IOrder order, IOrderRootItem item, Action<OrderProductItem> change) =>
                Changes.Add(new KeyValuePair<(IOrder, IOrderRootItem), Action<OrderProductItem>>((order, item), change));
        }

        private sealed class Credentials : ICredentials
        {
        }

        private sealed class ViewManager : IViewManager
        {
        }

        private class Screen : IScreen
        {
        }

        private sealed class OrderEditScreen : Screen, IOrderEditScreen
        {
            public OrderEditScreen(IOrder order) => Order = order;
            public IOrder Order { get; }
        }

        private sealed class ItemComment : IComment
        {
            public ItemComment(string comment) => Comment = comment;
            public string Comment { get; }
        }

        public sealed class User : IUser
        {
            internal User(string name, string pin, bool isSessionOpen, IReadOnlyList<IRole> roles)
            {
                Name = name;
                Pin = pin;
                IsSessionOpen = isSessionOpen;
                Roles = roles;
            }

            public Guid Id { get; } = Guid.NewGuid();
            public string Name { get; }
            public bool IsSessionOpen { get; }
            internal string Pin { get; }
            internal IReadOnlyList<IRole> Roles { get; }
        }

        private sealed class Role : IRole
        {
            public Role(string name) => Name = name;
            public Guid Id { get; } = Guid.NewGuid();
            public string Name { get; }
        }

        private sealed class Product : IProduct
        {
            public Product(string name) => Name = name;
            public Guid Id { get; } = Guid.NewGuid();
            public string Name { get; }
        }

        private sealed class ProductGroup : IProductGroup
        {
            public ProductGroup(string name, IReadOnlyList<IProduct> products)
            {
                Name = name;
                Products = products;
            }

            public string Name { get; }
            public IReadOnlyList<IProduct> Products { get; }
        }

        public sealed class Order : IOrder
        {
            internal readonly List<OrderProductItem> ItemList = new List<OrderProductItem>();

            internal Order(int number, IUser waiter)
            {
                Number = number;
                Waiter = waiter;
            }

            public Guid Id { get; } = Guid.NewGuid();
            public int Number { get; }
            public OrderStatus Status { get; internal set; }
            public IUser Waiter { get; }
            public IReadOnlyList<IOrderRootItem> Items { get { lock (ItemList) return ItemList.ToArray(); } }
        }

        internal sealed class OrderProductItem : IOrderProductItem
        {
            public OrderProductItem(IProduct product, IUser waiter)
            {
                Product = product;
                Waiter = waiter;
            }

            public Guid Id { get; } = Guid.NewGuid();
            /// <summary>
            /// These are fixed values: an item here is never deleted and always has an amount of
            /// one, where the host's items can be removed and can hold any amount.
            /// </summary>
            public bool Deleted => false;
            public OrderItemStatus Status { get; set; }
            public IUser Waiter { get; set; }
            public decimal Amount => 1;
            public IComment Comment { get; set; }
            public IProduct Product { get; }
        }

        #endregion
    }
}
