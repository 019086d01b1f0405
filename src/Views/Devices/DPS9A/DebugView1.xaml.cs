/*
 * Shows live echo diagnostics for the device in its DataContext. When a device view model arrives,
 * the view subscribes to its asynchronous packets and copies the signal, noise and diameter of
 * each DebugData packet into properties that raise PropertyChanged. The subscription moves on a
 * DataContext change, is dropped on Unloaded and is restored on Loaded. OnDeviceAttached removes
 * the handler before adding it, so one device never holds it twice.
 */
using System.ComponentModel;
using System.Windows;
using HUDP.Common.Packets;
using HUDP.Common.Packets.Devices.DPS_9A;
using HUDPClient.ViewModels.Clients.Devices;

namespace HUDPClient.Views.Devices.DPS9A
{
    public partial class DebugView1 : INotifyPropertyChanged
    {
        /// <summary>
        /// Device whose packets are currently followed; null until a DeviceViewModel DataContext
        /// arrives, and the Loaded and Unloaded handlers do nothing while it is null.
        /// </summary>
        private DeviceViewModel _device;
        private int _signal;
        private int _noise;
        private int _diameter;

        /// <summary>
        /// Амплитуда ЭХО-сигнала.
        /// </summary>
        public int Signal
        {
            get { return _signal; }
            set
            {
                _signal = value;
                RaisePropertyChanged("Signal");
            }
        }

        /// <summary>
        /// Амплитуда шумов.
        /// </summary>
        public int Noise
        {
            get { return _noise; }
            set
            {
                _noise = value;
                RaisePropertyChanged("Noise");
            }
        }

        /// <summary>
        /// Скользящее среднее диаметра скважины.
        /// </summary>
        public int Diameter
        {
            get { return _diameter; }
            set
            {
                _diameter = value;
                RaisePropertyChanged("Diameter");
            }
        }

        /// <summary>
        /// The handler is attached before InitializeComponent so a DataContext set during loading
        /// is not missed. The view leaves the device's packets while it is unloaded.
        /// </summary>
        public DebugView1()
        {
            DataContextChanged += DebugView1_DataContextChanged;
            // Re-subscribes after an unload, because Unloaded detaches the handler but keeps
            // _device.
            Loaded += (sender, e) => { if (_device != null) OnDeviceAttached(); };
            Unloaded += (sender, e) => { if (_device != null) _device.AsyncPacketReceived -= Device_AsyncPacketReceived; };
            InitializeComponent();
        }
        private void DebugView1_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A DataContext that is not a DeviceViewModel, including null, is ignored, and the
            // current subscription stays as it is.
            var deviceModel = DataContext as DeviceViewModel;
            if (deviceModel != null)
            {
                // Detaches from the previous device first, so its packets stop updating this view.
                if (_device != null)
                    _device.AsyncPacketReceived -= Device_AsyncPacketReceived;
                _device = deviceModel;
                OnDeviceAttached();
            }
        }

        void OnDeviceAttached()
        {
            // Если возникает экземпляр представления, то открывается окно,
            // а это окно может открыть только одно представление.
            _device.AsyncPacketReceived -= Device_AsyncPacketReceived;
            _device.AsyncPacketReceived += Device_AsyncPacketReceived;
        }

        /// <summary>
        /// Packets of any other type are ignored; each setter raises its own notification even when
        /// the value is unchanged.
        /// </summary>
        private void Device_AsyncPacketReceived(object sender, Packet packet)
        {
            var debugData = packet as DebugData;
            if (debugData != null)
            {
                Signal = debugData.Signal;
                Noise = debugData.Noise;
                Diameter = debugData.Diameter;
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
