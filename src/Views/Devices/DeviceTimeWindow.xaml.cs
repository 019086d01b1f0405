/*
 * Window that polls a device for its clock and lets the user set that clock to the PC's current
 * UTC time. A System.Timers timer asks for the time every five seconds from construction until the
 * window closes. The sync button sends the time on a background task and then forces an immediate
 * re-read.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using HUDP.Common.Packets.Common;
using HUDP.Common.Packets.DateTime;
using HUDPClient.Helpers;
using HUDPClient.ViewModels.Clients.Devices;
using Timer = System.Timers.Timer;

namespace HUDPClient.Views.Devices {
    /// <summary>
    /// Interaction logic for DeviceTimeWindow.xaml
    /// </summary>
    public partial class DeviceTimeWindow : INotifyPropertyChanged {
        private string _timeString;
        public string TimeString {
            get => _timeString;
            set {
                _timeString = value;
                OnPropertyChanged("TimeString");
            }
        }

        public DeviceViewModel Device { get; }

        private readonly Timer _updateTimeTimer;
        private Time _deviceTime;

        public Time DeviceTime {
            get => _deviceTime;
            set {
                _deviceTime = value;
                OnPropertyChanged("DeviceTime");
            }
        }

        private bool _canSynchronize = true;

        public bool CanSynchronize {
            get => _canSynchronize;
            set {
                _canSynchronize = value;
                OnPropertyChanged("CanSynchronize");
            }
        }

        public DeviceTimeWindow(DeviceViewModel device) {
            Device = device;
            InitializeComponent();

            // The interval is in milliseconds. The direct call below shows a value at once instead
            // of after the first 5 s tick.
            _updateTimeTimer = new Timer(5000);
            _updateTimeTimer.Elapsed += UpdateTimeTimerElapsed;
            _updateTimeTimer.Start();
            UpdateTimeTimerElapsed(null, null);
        }

        /// <summary>
        /// Any failure, or a reply that is not a Time, is swallowed, so DeviceTime keeps its last
        /// value.
        /// </summary>
        private void UpdateTimeTimerElapsed(object sender, System.Timers.ElapsedEventArgs e) {
            try {
                if (Device.Send<GetTime>() is Time time) {
                    DeviceTime = time;
                }
            } catch { }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            _updateTimeTimer.Stop();
        }

        private void Button_Click(object sender, RoutedEventArgs e) {
            // Stays false while a synchronisation runs and is set back to true after the attempt,
            // whether it succeeded or failed.
            CanSynchronize = false;

            Task.Factory.StartNew(() => {
                try {
                    var ack = Device.Send(new SetTime(System.DateTime.UtcNow)) as Acknowledge;
                    // A missing reply, a reply that is not an Acknowledge, or any result other
                    // than TimeIsSet becomes an exception, so the single catch reports every
                    // failure the same way.
                    if (ack == null || ack.Result != AcknowledgeResults.TimeIsSet) throw new Exception();
                } catch {
                    MessageBoxHelper.ShowError("Ошибка синхронизации времени.", "Ошибка");
                }

                CanSynchronize = true;
                UpdateTimeTimerElapsed(null, null);
            });
        }
    }
}
