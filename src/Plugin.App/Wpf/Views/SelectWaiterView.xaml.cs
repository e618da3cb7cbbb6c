/*
 * WPF view for SelectWaiterViewModel. While active, it binds the user and role lists, the logo,
 * and a status panel's text and state, and wires the continue and close buttons to the view model.
 * The ViewModel is held in a dependency property and is also copied into DataContext.
 */
using ReactiveUI;
using System.Reactive.Disposables;

namespace Plugin.App.Wpf.Views
{
    public partial class SelectWaiterView : System.Windows.Controls.UserControl, ReactiveUI.IViewFor<Plugin.App.Wpf.ViewModels.SelectWaiterViewModel>
    {        
        public static readonly System.Windows.DependencyProperty ViewModelProperty =
            System.Windows.DependencyProperty.Register(nameof(ViewModel), typeof(Plugin.App.Wpf.ViewModels.SelectWaiterViewModel), typeof(SelectWaiterView));
        
        public SelectWaiterView()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                // Copying the view model into DataContext lets bindings declared in XAML resolve
                // against it, alongside the code bindings below; it follows every later ViewModel
                // change.
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(d);
                // The lists are bound one-way: the view model supplies the items and the view
                // never writes them back.
                this.OneWayBind(ViewModel, vm => vm.Users, v => v.WaiterList.ItemsSource)
                    .DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.Roles, v => v.RoleList.ItemsSource)
                    .DisposeWith(d);
                this
                    .Bind(ViewModel, vm => vm.LogoUri, v => v.Logo.Source)
                    .DisposeWith(d);
                this
                    .Bind(ViewModel, vm => vm.StatusText, v => v.StatusPanel.Text)
                    .DisposeWith(d);
                this
                    .Bind(ViewModel, vm => vm.StatusState, v => v.StatusPanel.State)
                    .DisposeWith(d);
                this
                    .BindCommand(ViewModel, vm => vm.ContinueCommand, v => v.ContinueButton)
                    .DisposeWith(d);
                this
                    .BindCommand(ViewModel, vm => vm.CloseCommand, v => v.CloseButton)
                    .DisposeWith(d);
            });
        }

        public Plugin.App.Wpf.ViewModels.SelectWaiterViewModel ViewModel
        {
            get => (Plugin.App.Wpf.ViewModels.SelectWaiterViewModel) GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        /// <summary>
        /// As in the property above, the non-generic setter casts, so assigning any other type
        /// throws InvalidCastException.
        /// </summary>
        object IViewFor.ViewModel { get => ViewModel; set => ViewModel = (Plugin.App.Wpf.ViewModels.SelectWaiterViewModel) value; }
    }
}
