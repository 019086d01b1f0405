/*
 * Base user control for device context views: it exposes Client and SelectedViewModel dependency
 * properties, both two-way by default, plus a PropertyChanged event for plain properties of
 * derived views. When Client changes, the static callback calls the virtual
 * OnClientPropertyChanged hook, which derived views override to re-subscribe to the new client's
 * device.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using HUDPClient.ViewModels.Clients;
using HUDPClient.ViewModels.Plots;
using OxyPlot.Wpf;

namespace HUDPClient.Views.Tabs.Main
{
    public class ContextView : UserControl, INotifyPropertyChanged
    {
        public static readonly DependencyProperty ClientProperty = DependencyProperty.Register(
            "Client", typeof(ClientViewModel), typeof(ContextView), 
            new FrameworkPropertyMetadata(default(ClientViewModel), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                OnClientPropertyChanged));

        public ClientViewModel Client
        {
            get => (ClientViewModel)GetValue(ClientProperty);
            set => SetValue(ClientProperty, value);
        }

        /// <summary>
        /// Runs after each change of Client, including a change to null, and passes control to the
        /// instance hook.
        /// </summary>
        private static void OnClientPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ContextView)d).Client = (ClientViewModel)e.NewValue;
            ((ContextView)d).OnClientPropertyChanged();
        }


        public static readonly DependencyProperty SelectedViewModelProperty = DependencyProperty.Register(
            "SelectedViewModel", typeof(object), typeof(ContextView), 
            new FrameworkPropertyMetadata(default(object), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                OnSelectedViewModelChanged));

        public object SelectedViewModel
        {
            get => GetValue(SelectedViewModelProperty);
            set => SetValue(SelectedViewModelProperty, value);
        }

        private static void OnSelectedViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ContextView)d).SelectedViewModel = e.NewValue;
        }

        /// <summary>
        /// Does nothing here; overrides run with Client already holding the new value.
        /// </summary>
        protected virtual void OnClientPropertyChanged()
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Derived views call this from property setters so bindings to those plain properties
        /// refresh.
        /// </summary>
        protected virtual void RaisePropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    }
}
