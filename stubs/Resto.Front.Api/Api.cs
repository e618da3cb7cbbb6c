// Stand-in for iikoFront's plug-in API (Resto.Front.Api): only the members this plug-in calls.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Cheques;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Screens;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    public interface IFrontPlugin : IDisposable
    {
    }

    public interface ILog
    {
        void Info(string message);
        void Warn(string message);
        void Error(string message, Exception exception);
    }

    /// <summary>What the host hands to the plug-in it loads.</summary>
    public static class PluginContext
    {
        public static ILog Log { get; internal set; }
        public static IOperationService Operations { get; internal set; }
        public static INotificationService Notifications { get; internal set; }
        public static IPluginIntegrationService Integration { get; internal set; }
    }

    public interface IOperationService
    {
        IOrder GetOrderById(Guid id);
        IOrder TryGetOrderById(Guid id);
        IReadOnlyList<IProductGroup> GetProductGroups();
        IReadOnlyList<IProduct> GetChildProductsByProductGroup(IProductGroup group);
        IReadOnlyList<IUser> GetUsers();
        IUser GetCurrentUser();
        IUser GetUserById(Guid id);
        IReadOnlyList<IRole> GetUserRoles(IUser user);
        ICredentials AuthenticateByPin(string pin);
        IEditSession CreateEditSession();
        void SubmitChanges(ICredentials credentials, IEditSession session);
        IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager viewManager, IOperationService operationService)> callback);
        void AddWarningMessage(string message, string source, TimeSpan duration);
        bool TryEditCurrentOrder(Action<(IOrder order, IOperationService operationService, IViewManager viewManager)> action);
    }

    public interface IEditSession
    {
        void ChangeOrderItemWaiter(IOrder order, IOrderRootItem item, IUser waiter);
        void ChangeOrderItemComment(string comment, IOrder order, IOrderCookingItem item);
    }

    /// <summary>An event whose subscribers answer it.</summary>
    public interface IObservableWithResult<TArg, TResult>
    {
        IDisposable Subscribe(Func<TArg, TResult> handler);
    }

    public interface INotificationService
    {
        IObservable<IScreen> ScreenChanged { get; }
        IObservable<EntityChangedEventArgs<IOrder>> OrderChanged { get; }
        IObservable<ValueTuple<IOrder>> ServiceChequePrinted { get; }
        IObservableWithResult<Guid, CashCheque> CashChequePrinting { get; }
    }

    public interface IPluginIntegrationService
    {
        string GetConfigsDirectoryPath();
    }
}

namespace Resto.Front.Api.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginLicenseModuleIdAttribute : Attribute
    {
        /// <summary>
        /// This stub drops the module id; the real attribute keeps it, and the host checks the
        /// plug-in's licence against it.
        /// </summary>
        public PluginLicenseModuleIdAttribute(int moduleId)
        {
        }
    }
}

namespace Resto.Front.Api.Exceptions
{
    public class ConstraintViolationException : Exception
    {
    }
}

namespace Resto.Front.Api.UI
{
    public interface IViewManager
    {
    }
}

namespace Resto.Front.Api.Data.Cheques
{
    public class CashCheque
    {
    }
}

namespace Resto.Front.Api.Data.Common
{
    public interface IEntity
    {
        Guid Id { get; }
    }

    public enum EntityEventType
    {
        Update
    }

    public class EntityChangedEventArgs<T>
    {
        public EntityChangedEventArgs(EntityEventType eventType, T entity)
        {
            EventType = eventType;
            Entity = entity;
        }

        public EntityEventType EventType { get; }
        public T Entity { get; }
    }
}

namespace Resto.Front.Api.Data.Security
{
    public interface IUser : IEntity
    {
        string Name { get; }
        bool IsSessionOpen { get; }
    }

    public interface IRole : IEntity
    {
        string Name { get; }
    }

    public interface ICredentials
    {
    }
}

namespace Resto.Front.Api.Data.Assortment
{
    public interface IProduct : IEntity
    {
        string Name { get; }
    }

    public interface IProductGroup
    {
        string Name { get; }
    }
}

namespace Resto.Front.Api.Data.Screens
{
    public interface IScreen
    {
    }

    public interface IOrderEditScreen : IScreen
    {
        IOrder Order { get; }
    }
}

namespace Resto.Front.Api.Data.Orders
{
    public enum OrderStatus
    {
        New,
        Closed
    }

    public enum OrderItemStatus
    {
        Unconfirm,
        Printed
    }

    public interface IOrder : IEntity
    {
        int Number { get; }
        OrderStatus Status { get; }
        IUser Waiter { get; }
        IReadOnlyList<IOrderRootItem> Items { get; }
    }

    public interface IOrderRootItem : IEntity
    {
        bool Deleted { get; }
        OrderItemStatus Status { get; }
        IUser Waiter { get; }
    }

    public interface IComment
    {
        string Comment { get; }
    }

    public interface IOrderCookingItem : IOrderRootItem
    {
        decimal Amount { get; }
        IComment Comment { get; }
    }

    public interface IOrderProductItem : IOrderCookingItem
    {
        IProduct Product { get; }
    }

    public interface IOrderCompoundItemComponent
    {
        IProduct Product { get; }
    }

    public interface IOrderCompoundItem : IOrderCookingItem
    {
        IOrderCompoundItemComponent PrimaryComponent { get; }
        IOrderCompoundItemComponent SecondaryComponent { get; }
    }
}
