// Stand-in for the maker's WPF SDK (Plugin.Sdk.Wpf): plain WPF controls with the members the views bind.
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Resto.Front.Api.UI;

namespace Plugin.Sdk.Wpf.Controls
{
    public enum StatusPanelState
    {
        None,
        Success
    }

    /// <summary>A text line coloured by its state.</summary>
    public class StatusPanel : TextBlock
    {
        public static readonly DependencyProperty StateProperty = DependencyProperty.Register(nameof(State), typeof(StatusPanelState), typeof(StatusPanel),
            new PropertyMetadata(StatusPanelState.None, (panel, e) =>
                ((StatusPanel)panel).Background = (StatusPanelState)e.NewValue == StatusPanelState.Success ? Brushes.LightGreen : Brushes.Transparent));

        public StatusPanelState State
        {
            get => (StatusPanelState)GetValue(StateProperty);
            set => SetValue(StateProperty, value);
        }
    }

    /// <summary>A text box that tells when its text changes, so that a two-way binding reads what is typed.</summary>
    public class TouchInputWithDescription : TextBox, INotifyPropertyChanged
    {
        public static readonly DependencyProperty ViewManagerProperty =
            DependencyProperty.Register(nameof(ViewManager), typeof(IViewManager), typeof(TouchInputWithDescription));

        public event PropertyChangedEventHandler PropertyChanged;

        public IViewManager ViewManager
        {
            get => (IViewManager)GetValue(ViewManagerProperty);
            set => SetValue(ViewManagerProperty, value);
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Text)));
        }
    }
}
