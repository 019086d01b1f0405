/*
 * Base view for device panels that tracks its DataContext and keeps exactly one subscription to
 * the current DeviceViewModel's AsyncPacketReceived event. Derived views override
 * Device_AsyncPacketReceived to react to packets and call RaisePropertyChanged for their own
 * bindable properties.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using HUDP.Common.Clients;
using HUDP.Common.Packets;
using HUDPClient.ViewModels.Clients.Devices;

namespace HUDPClient.Views.Devices {
    /// <summary>
    /// Base for device views: whenever the DataContext becomes a DeviceViewModel, it subscribes the
    /// view to that device's async packets instead of the previous device's.
    /// </summary>
    public class DeviceControl : UserControl, INotifyPropertyChanged {
        /// <summary>
        /// The device attached last. It is kept so its handler can be removed when another device
        /// arrives, and subclasses can read it.
        /// </summary>
        protected DeviceViewModel Device;

        public DeviceControl() {
            DataContextChanged += DeviceControl_DataContextChanged;
        }

        private void DeviceControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
            // A DataContext that is null or not a DeviceViewModel is ignored, so the current
            // device and its subscription stay in place.
            var device = DataContext as DeviceViewModel;
            if (device == null) {
                return;
            }

            if (Device != null) {
                Device.AsyncPacketReceived -= Device_AsyncPacketReceived;
            }

            Device = device;
            OnDeviceAttached();
        }

        /// <summary>
        /// Removing the handler before adding it keeps it attached only once, even if the same
        /// device is assigned again.
        /// </summary>
        private void OnDeviceAttached() {
            Device.AsyncPacketReceived -= Device_AsyncPacketReceived;
            Device.AsyncPacketReceived += Device_AsyncPacketReceived;
        }

        protected virtual void Device_AsyncPacketReceived(object sender, Packet packet) { }

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void RaisePropertyChanged(string propertyName) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion Events
    }
}
