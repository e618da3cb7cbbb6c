using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;

namespace Plugin.App.Interfaces
{
    /// <summary>
    /// ShowSelectWaiter receives the order, the item and the operation service of the edit in
    /// progress.
    /// </summary>
    public interface IViewService
    {
        /// <summary>
        /// Показать выбор официанта
        /// </summary>
        void ShowSelectWaiter(IOrder order, IOrderRootItem item, IOperationService operationService);

        /// <summary>
        /// Показать настройки работы плагина
        /// </summary>
        void ShowConfiguration(IViewManager viewManager);
    }
}
