/*
 * Opens the plugin's windows on the primary screen through the dialog service: the waiter picker
 * for an order item and the settings window. Errors while opening either one are logged and not
 * rethrown, so the caller carries on.
 */
using System;
using Autofac;
using Plugin.App.Interfaces;
using Plugin.App.Wpf.ViewModels;
using Plugin.Sdk.Wpf.Enums;
using Plugin.Sdk.Wpf.Helpers;
using Plugin.Sdk.Wpf.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;
using Serilog;

namespace Plugin.App.Services
{
    public class ViewService : IViewService
    {
        private readonly IDialogService _dialogService;
        private readonly ILogger _logger;
        public ViewService(IDialogService dialogService, ILogger logger)
        {
            _dialogService = dialogService;
            _logger = logger;
        }
        public void ShowSelectWaiter(IOrder order, IOrderRootItem item, IOperationService operationService)
        {
            try
            {
                // The named parameters hand the order, item and operation service to the view
                // model's constructor by parameter name, so these names must match that
                // constructor.
                _dialogService.ShowDialog<SelectWaiterViewModel>(
                    ProcessAttachingType.New,
                    ScreenHelper.GetPrimaryScreen(), 
                    new NamedParameter("order", order),
                    new NamedParameter("item", item),
                    new NamedParameter("operationService", operationService));
            }
            catch (Exception e)
            {
                // A failure to open the waiter picker is logged only as a warning, while a
                // settings-window failure is logged as an error.
                _logger.Warning(e, "{e}",e.Message);
            }
        }
        public void ShowConfiguration(IViewManager viewManager)
        {
            try
            {
                _dialogService.ShowDialog<ConfigurationViewModel>(
                    ProcessAttachingType.New,
                    ScreenHelper.GetPrimaryScreen(), new NamedParameter("viewManager", viewManager));
            }
            catch (Exception e)
            {
                _logger.Error(e, "There was a crash when opening the plugin settings window: {exMessage}", e.Message);
            }
        }
    }
}
