/*
 * Backs the settings screen. On construction it loads the stored plugin configuration into a
 * semicolon-separated CategoryList string, and SaveCommand turns that string back into a list,
 * saves it and closes the hosting window. Both operations run as ReactiveCommands whose thrown
 * exceptions are routed to the logger. All commands and subscriptions live in one
 * CompositeDisposable released by Dispose.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Plugin.App.Wpf.ViewModels
{
    public class ConfigurationViewModel : ReactiveUI.ReactiveObject, ReactiveUI.IRoutableViewModel, System.IDisposable
    {
        private readonly Serilog.ILogger _logger;
        private readonly Plugin.Sdk.Services.BaseConfigurationService<Plugin.App.Models.PluginConfiguration> _configurationService;
        private readonly System.Reactive.Disposables.CompositeDisposable _disposable = new System.Reactive.Disposables.CompositeDisposable();
        private readonly System.Threading.CancellationTokenSource _tokenSource = new System.Threading.CancellationTokenSource();
        private readonly ReactiveUI.ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> _loadCommand;

        [ReactiveUI.Fody.Helpers.Reactive]
        public string LogoUri { get; set; }
        
        [ReactiveUI.Fody.Helpers.Reactive]
        public Resto.Front.Api.UI.IViewManager ViewManager { get; set; }

        [ReactiveUI.Fody.Helpers.Reactive]
        public string CategoryList { get; set; }

        [ReactiveUI.Fody.Helpers.Reactive]
        public ReactiveUI.ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> SaveCommand { get; set; }

        /// <summary>
        /// Resolved on each use from the view of the hosting AppRouterScreen, so the close runs on
        /// that window's dispatcher.
        /// </summary>
        private System.Windows.Threading.Dispatcher _dispatcher =>
            (HostScreen as Plugin.Sdk.Wpf.ViewModels.AppRouterScreen).View.Dispatcher;

        public ConfigurationViewModel(Serilog.ILogger logger,
            ReactiveUI.IScreen screen,
            Resto.Front.Api.UI.IViewManager viewManager,
            Plugin.Sdk.Services.BaseConfigurationService<Plugin.App.Models.PluginConfiguration> configurationService)
        {
            HostScreen = screen;
            ViewManager = viewManager;
            // If the assembly location has no directory, the empty fallback leaves a path relative
            // to the working directory.
            LogoUri = System.IO.Path.Combine(
                System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) ?? System.String.Empty,
                "App\\Wpf\\Resources\\logo.png");

            _logger = logger;
            _configurationService = configurationService;

            _loadCommand = ReactiveUI.ReactiveCommand.CreateFromObservable(Load).DisposeWith(_disposable);
            SaveCommand = ReactiveUI.ReactiveCommand.CreateFromObservable(Save).DisposeWith(_disposable);

            _disposable.Add(_loadCommand.ThrownExceptions.Subscribe(ExceptionLogging));
            _disposable.Add(SaveCommand.ThrownExceptions.Subscribe(ExceptionLogging));

            // Load runs once at construction and is not awaited; its errors reach ExceptionLogging
            // through ThrownExceptions.
            _loadCommand.Execute().RunAsync(_tokenSource.Token);
        }

        private void ExceptionLogging(System.Exception ex)
        {
            _logger?.Error(ex, ex.Message);
        }

        private System.IObservable<System.Reactive.Unit> Save() =>
            System.Reactive.Linq.Observable.StartAsync(async () =>
            {
                // Split reverses Load's Join: "A;B" becomes ["A", "B"], and an empty string
                // becomes a list holding one empty entry.
                var configuration = new Plugin.App.Models.PluginConfiguration
                {
                    CategoryList = CategoryList.Split(';').ToList()
                };
                _configurationService.Save(configuration);
                // Invoke moves the close onto the view's UI thread.
                _dispatcher?.Invoke(() =>
                    (HostScreen as Plugin.Sdk.Wpf.ViewModels.AppRouterScreen)?.View.Close());
            });

        private System.IObservable<System.Reactive.Unit> Load() =>
            System.Reactive.Linq.Observable.StartAsync(async () =>
            {
                // Categories are joined with ';' so the view can edit them as one text field; Save
                // splits on the same separator.
                CategoryList = string.Join(";",
                    _configurationService.Load().CategoryList);
            });
        public System.String UrlPathSegment { get; }
        public ReactiveUI.IScreen HostScreen { get; }
        public void Dispose()
        {
            _disposable?.Dispose();
        }
    }
}
