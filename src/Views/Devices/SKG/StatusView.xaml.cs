/*
 * Shows SKG device status from DebugInfo and DebugInfo2 packets and lets the user set the device
 * clock. Each status packet replaces the bound Info or Info2 object and recolours a warning brush:
 * red for a low self-control signal, or for a device clock more than five minutes off. The
 * synchronize action sends the current UTC time inside a task and clears CanSynchronize until the
 * reply has been handled.
 */
using System;
using System.Windows.Media;
using System.Threading.Tasks;
using HUDP.Common.Packets.Common;
using HUDP.Common.Packets.Devices.SKG_1;
using HUDPClient.Helpers;
using Packet = HUDP.Common.Packets.Packet;
using Acknowledge = HUDP.Common.Packets.Common.Acknowledge;
using SetTime = HUDP.Common.Packets.DateTime.SetTime;

namespace HUDPClient.Views.Devices.SKG
{
    public partial class StatusView
    {
        private DebugInfo _info;
        private Brush _dateTimeBrush = Brushes.Black;
        private Brush _signalSelfControlBrush = Brushes.Black;
        private string _isStorageOk;
        private bool _canSynchronize = true;
        private DebugInfo2 _info2;

        public DebugInfo Info
        {
            get { return _info; }
            set
            {
                _info = value;
                RaisePropertyChanged("Info");
            }
        }

        public DebugInfo2 Info2
        {
            get { return _info2; }
            set
            {
                _info2 = value;
                RaisePropertyChanged("Info2");
            }
        }

        public Brush DateTimeBrush
        {
            get { return _dateTimeBrush; }
            set
            {
                _dateTimeBrush = value;
                RaisePropertyChanged("DateTimeBrush");
            }
        }

        public Brush SignalSelfControlBrush
        {
            get { return _signalSelfControlBrush; }
            set
            {
                _signalSelfControlBrush = value;
                RaisePropertyChanged("SignalSelfControlBrush");
            }
        }
        
        /// <summary>
        /// Derived from Info and read-only, so there is no setter to notify; the packet handler
        /// raises its change after it replaces Info.
        /// </summary>
        public string IsStorageOk => Info != null && Info.IsStorageOk ? "ОК" : "Ошибка";

        public bool CanSynchronize
        {
            get { return _canSynchronize; }
            set
            {
                _canSynchronize = value;
                RaisePropertyChanged("CanSynchronize");
            }
        }

        public StatusView()
        {
            InitializeComponent();
        }

        protected override void Device_AsyncPacketReceived(object sender, Packet packet)
        {
            {
                // Two separate blocks let both type checks reuse the name info, and each packet is
                // tested against both types.
                var info = packet as DebugInfo;
                if (info != null)
                {
                    Info = info;
                    RaisePropertyChanged("IsStorageOk");

                    // Example: a SignalSelfControl of 299 turns the brush red, while 300 keeps it
                    // black.
                    SignalSelfControlBrush = Info.SignalSelfControl < 300 ? Brushes.Red : Brushes.Black;
                }
            }

            {
                var info = packet as DebugInfo2;
                if (info != null)
                {
                    Info2 = info;
                    // The gap counts in either direction: a device clock 5.5 minutes ahead or
                    // behind turns red, while exactly 5 minutes stays black.
                    DateTimeBrush = Math.Abs((info.DeviceUTCDateTime - DateTime.UtcNow).TotalMinutes) > 5
                        ? Brushes.Red
                        : Brushes.Black;
                }
            }
        }

        void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            CanSynchronize = false;
            // Send runs inside the started task; an exception from it and any reply other than an
            // Ok Acknowledge both end in the same error message.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    var response = Device.Send(new SetTime(DateTime.UtcNow));
                    var acknowledge = response as Acknowledge;
                    if (acknowledge == null || acknowledge.Result != AcknowledgeResults.Ok)
                        throw new Exception();
                }
                catch
                {
                    MessageBoxHelper.ShowError("Ошибка синхронизации времени.", "Ошибка");
                }
                // Reached after success or after the error message, so CanSynchronize is restored
                // either way.
                CanSynchronize = true;
            });
        }
    }
}
