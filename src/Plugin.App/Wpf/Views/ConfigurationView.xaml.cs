/*
 * WPF view for ConfigurationViewModel. The ViewModel lives in a dependency property, and while the
 * view is active it binds the logo, the category text and the view manager, and wires the save
 * button to SaveCommand.
 */
using ReactiveUI;
using System.Reactive.Disposables;

namespace Plugin.App.Wpf.Views
{
    public partial class ConfigurationView : System.Windows.Controls.UserControl, ReactiveUI.IViewFor<Plugin.App.Wpf.ViewModels.ConfigurationViewModel>
    {
        public static readonly System.Windows.DependencyProperty ViewModelProperty =
            System.Windows.DependencyProperty.Register(nameof(ViewModel), typeof(Plugin.App.Wpf.ViewModels.ConfigurationViewModel), typeof(ConfigurationView));
        
        public ConfigurationView()
        {
            InitializeComponent();

            // Bindings are added to the activation disposable so they are released when the view
            // deactivates.
            this.WhenActivated(d =>
            {
                this
                    .Bind(ViewModel, vm => vm.LogoUri, v => v.Logo.Source)
                    .DisposeWith(d);
                this
                    .Bind(ViewModel, vm => vm.CategoryList, v => v.CategoryList.Text)
                    .DisposeWith(d);
                // One-way, because the view manager only flows from the view model into the
                // category control.
                this
                    .OneWayBind(ViewModel, vm => vm.ViewManager, v => v.CategoryList.ViewManager)
                    .DisposeWith(d);
                this
                    .BindCommand(ViewModel, vm => vm.SaveCommand, v => v.SaveButton)
                    .DisposeWith(d);
            });
        }

        public Plugin.App.Wpf.ViewModels.ConfigurationViewModel ViewModel
        {
            get => (Plugin.App.Wpf.ViewModels.ConfigurationViewModel) GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        /// <summary>
        /// The non-generic ViewModel used by ReactiveUI casts to the concrete type, so assigning
        /// any other type throws InvalidCastException.
        /// </summary>
        object IViewFor.ViewModel { get => ViewModel; set => ViewModel = (Plugin.App.Wpf.ViewModels.ConfigurationViewModel) value; }
    }
}
