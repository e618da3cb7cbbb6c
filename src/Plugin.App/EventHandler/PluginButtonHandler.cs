/*
 * Adds a settings entry to the plugins menu; clicking it opens the configuration window through
 * the view manager passed with the click. The registration handle is kept in _disposable, so
 * Dispose undoes the registration.
 */
using Plugin.App.Interfaces;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Interfaces;
using Resto.Front.Api;
using Serilog;
using System;
using System.Reactive.Disposables;

namespace Plugin.App.EventHandler
{
    /// <summary>
    /// Обработчик кнопки плагина
    /// </summary>
    [Precreation]
    public class PluginButtonHandler : IEventsHandler
    {
        #region - Поля - 

        // Список подписок
        private readonly CompositeDisposable _disposable = new CompositeDisposable();

        #endregion

        #region - Конструктор - 

        public PluginButtonHandler(IViewService viewService, IOperationService operationService)
        {
            operationService
            .AddButtonToPluginsMenu("Bravinix: Настройка", (args) =>
            {
                // The view manager comes from the click arguments, so the window is opened in the
                // context supplied by that click.
                viewService.ShowConfiguration(args.viewManager);
            })
            .DisposeWith(_disposable);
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
