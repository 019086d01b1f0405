/*
 * Shows the most recent SKGDebugBuffer packet from the device in its DataContext. The view
 * subscribes to that device's async packets itself. When the DataContext changes, it moves the
 * subscription from the old device, taken from the event arguments, to the new one.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using HUDP.Common.Packets;
using HUDP.Common.Packets.Devices.SKG_1;
using HUDPClient.ViewModels.Clients.Devices;

namespace HUDPClient.Views.Devices.SKG
{
    /// <summary>
    /// Interaction logic for DebugBufferView.xaml
    /// </summary>
    public partial class DebugBufferView : INotifyPropertyChanged
    {
        public DebugBufferView() {
            // Hooked before InitializeComponent so that a DataContext assigned while the XAML
            // loads is also caught.
            DataContextChanged += DebugBufferView_DataContextChanged;
            InitializeComponent();
        }

        private SKGDebugBuffer _buff;

        public SKGDebugBuffer Buff
        {
            get { return _buff; }
            set
            {
                _buff = value;
                RaisePropertyChanged("Buff");
            }
        }

        private void DebugBufferView_DataContextChanged(
            object sender,
            DependencyPropertyChangedEventArgs e) {
            var device = DataContext as DeviceViewModel;
            if (device == null) {
                return;
            }

            if (e.OldValue is DeviceViewModel oldDevice) {
                oldDevice.AsyncPacketReceived -= Device_AsyncPacketReceived;
            }

            // Removing before adding keeps a single subscription if the same device is set twice.
            device.AsyncPacketReceived -= Device_AsyncPacketReceived;
            device.AsyncPacketReceived += Device_AsyncPacketReceived;
        }

        private void Device_AsyncPacketReceived(object sender, Packet packet) {
            // Other packet types are ignored. Each debug buffer replaces the previous one.
            var debugBuffer = packet as SKGDebugBuffer;
            if (debugBuffer != null) Buff = debugBuffer;
        }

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
