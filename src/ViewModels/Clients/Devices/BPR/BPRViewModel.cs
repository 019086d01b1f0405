/*
 * Shows one BPR device. Each Status packet arriving through AsyncPacketReceived is copied into
 * bindable properties and two LED panels, and commands send configuration and current-loop
 * settings back. The constructor builds both panels, subscribes to packet and client-state events,
 * and queues a storage component onto the dispatcher. Property setters raise PropertyChanged, most
 * only on change, and also raise the names of derived text and brush properties that depend on
 * them. A client state change resets the main LED panel until the next status refills it.
 */
using HUDP.Common.Clients;
using HUDP.Common.Clients.Devices;
using HUDP.Common.Clients.Devices.Common;
using HUDP.Common.Packets;
using HUDP.Common.Packets.Common;
using HUDP.Common.Packets.Devices.BPR_2T;
using HUDP.Common.Packets.Statuses;
using HUDPClient.Helpers;
using HUDPClient.ViewModels.Clients.Devices.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Media;

namespace HUDPClient.ViewModels.Clients.Devices.BPR
{
    public class BPRViewModel : DeviceViewModel
    {
        private double _supplyVoltage15V;
        /// <summary>
        /// The ADC readings below raise PropertyChanged only when the new value differs; doubles
        /// are compared exactly, so any change in a reading notifies.
        /// </summary>
        public double SupplyVoltage15V
        {
            get { return _supplyVoltage15V; }
            set
            {
                if (_supplyVoltage15V != value)
                {
                    _supplyVoltage15V = value;
                    RaisePropertyChanged("SupplyVoltage15V");
                }
            }
        }

        private double _sensorLine;
        public double SensorLine
        {
            get { return _sensorLine; }
            set
            {
                if (_sensorLine != value)
                {
                    _sensorLine = value;
                    RaisePropertyChanged("SensorLine");
                }
            }
        }

        private double _currentLoopVoltage;
        public double CurrentLoopVoltage
        {
            get { return _currentLoopVoltage; }
            set
            {
                if (_currentLoopVoltage != value)
                {
                    _currentLoopVoltage = value;
                    RaisePropertyChanged("CurrentLoopVoltage");
                }
            }
        }

        private double _currentLoopCurrent;
        public double CurrentLoopCurrent
        {
            get { return _currentLoopCurrent; }
            set
            {
                if (_currentLoopCurrent != value)
                {
                    _currentLoopCurrent = value;
                    RaisePropertyChanged("CurrentLoopCurrent");
                }
            }
        }

        private double _mcuTemperature;
        public double MCUTemperature
        {
            get { return _mcuTemperature; }
            set
            {
                if (_mcuTemperature != value)
                {
                    _mcuTemperature = value;
                    RaisePropertyChanged("MCUTemperature");
                }
            }
        }

        private double _mcuReferenceVoltage;
        public double MCUReferenceVoltage
        {
            get { return _mcuReferenceVoltage; }
            set
            {
                if (_mcuReferenceVoltage != value)
                {
                    _mcuReferenceVoltage = value;
                    RaisePropertyChanged("MCUReferenceVoltage");
                }
            }
        }

        private double _mcuSupplyVoltage;
        public double MCUSupplyVoltage
        {
            get { return _mcuSupplyVoltage; }
            set
            {
                if (_mcuSupplyVoltage != value)
                {
                    _mcuSupplyVoltage = value;
                    RaisePropertyChanged("MCUSupplyVoltage");
                }
            }
        }

        /// <summary>
        /// Main device LED panel; its layout is fixed in the constructor, and afterwards only LED
        /// states and descriptions change.
        /// </summary>
        public LedPanelViewModel LedPanel { get; private set; }

        /// <summary>
        /// Shows the slave device's power, error and polarity LEDs; it is not reset on client state
        /// changes.
        /// </summary>
        public LedPanelViewModel SlaveDeviceLedPanel { get; private set; }

        private Config _configuration;
        /// <summary>
        /// Device configuration reported by status packets; unlike the numeric readings, it raises
        /// on every assignment, so each status notifies. It is distinct from the ushort Config that
        /// SetConfig sends.
        /// </summary>
        public Config Configuration
        {
            get { return _configuration; }
            set
            {
                _configuration = value;
                RaisePropertyChanged("Configuration");
            }
        }

        private Amperages _sensorLineStatus;
        /// <summary>
        /// SensorLineStatusString and SensorLineStatusStringBrush are computed from this value, so
        /// their names are raised together with it whenever it changes.
        /// </summary>
        public Amperages SensorLineStatus
        {
            get { return _sensorLineStatus; }
            set
            {
                if (_sensorLineStatus != value)
                {
                    _sensorLineStatus = value;
                    RaisePropertyChanged("SensorLineStatus");
                    RaisePropertyChanged("SensorLineStatusString");
                    RaisePropertyChanged("SensorLineStatusStringBrush");
                }
            }
        }

        private Links _link;
        /// <summary>
        /// Assigned from each status without a change check, so bindings are notified on every
        /// packet.
        /// </summary>
        public Links Link
        {
            get { return _link; }
            set
            {
                _link = value;
                RaisePropertyChanged("Link");
            }
        }

        /// <summary>
        /// Waiting and SelfcheckMode always have text. The four Sem codes get text only when the
        /// slave device is known and its type is Bpla, and every other case yields an empty string.
        /// Example: SemOk with a slave of another type shows nothing.
        /// </summary>
        public string SensorLineStatusString
        {
            get
            {
                switch (SensorLineStatus)
                {
                    case Amperages.Waiting:
                        return "ОЖИДАНИЕ";
                    case Amperages.SelfcheckMode:
                        return "САМОКОНТРОЛЬ";
                    default:
                        if (SlaveDeviceInfo != null && SlaveDeviceInfo.DeviceType == DeviceTypes.Bpla)
                            switch (SensorLineStatus)
                            {
                                case Amperages.SemFail:
                                    return "КУ";
                                case Amperages.SemOk:
                                    return "ДУ";
                                case Amperages.BplaSemFail:
                                    return "КУА";
                                case Amperages.BplaSemOk:
                                    return "ДУА";
                            }
                        // Reached for codes the inner switch does not match, or when the slave is
                        // absent or not Bpla; it falls through to the empty string.
                        break;
                }
                return "";
            }
        }

        /// <summary>
        /// Unlike the text, the colour ignores the slave device type, so SemOk from a non-Bpla
        /// slave gives DarkRed with empty text. This is why SlaveDeviceInfo re-raises only the
        /// string.
        /// </summary>
        public Brush SensorLineStatusStringBrush
        {
            get
            {
                switch (SensorLineStatus)
                {
                    case Amperages.Waiting:
                        return Brushes.Gray;
                    case Amperages.SemFail:
                    case Amperages.SemOk:
                    case Amperages.BplaSemFail:
                    case Amperages.BplaSemOk:
                        return Brushes.DarkRed;
                    case Amperages.SelfcheckMode:
                        return Brushes.DarkGreen;
                    default:
                        return Brushes.Black;
                }
            }
        }

        private byte _mode;
        /// <summary>
        /// ModeString is derived from Mode, so both names are raised on every assignment.
        /// </summary>
        public byte Mode
        {
            get { return _mode; }
            set
            {
                _mode = value;
                RaisePropertyChanged("Mode");
                RaisePropertyChanged("ModeString");
            }
        }

        public string ModeString
        {
            // The text comes from BPR_2T_Status.GetModeDefaultString for the current Mode byte.
            get { return BPR_2T_Status.GetModeDefaultString(Mode); }
        }

        private Info _slaveDeviceInfo;
        public Info SlaveDeviceInfo
        {
            get { return _slaveDeviceInfo; }
            set
            {
                // While nothing is stored, any assignment, even null, is accepted and raised;
                // otherwise the stored object's Equals decides. SensorLineStatusString is raised
                // too because its Sem texts depend on the slave type.
                if (_slaveDeviceInfo == null || !_slaveDeviceInfo.Equals(value))
                {
                    _slaveDeviceInfo = value;
                    RaisePropertyChanged("SlaveDeviceInfo");
                    RaisePropertyChanged("SensorLineStatusString");
                }
            }
        }

        private uint _slaveDeviceStatus;

        private ObservableCollection<LedViewModel> _ledsWithDescription;

        public BPRViewModel(ClientViewModel underlyingClient, Device model)
            : base(underlyingClient, model)
        {
            // Main panel: two halves of nine LEDs each, plus a separate list of five further LEDs
            // passed as the second argument; each LED pairs a colour brush with the default gray
            // brush.
            LedPanel = new LedPanelViewModel(
                new[]
                {
                    // левая половина панели
                    new[]
                    {
                        new LedViewModel(Bpr2TLeds.Cmd, LedViewModel.DefaultGreenBrush, LedViewModel.DefaultGrayBrush),
                        new LedViewModel(Bpr2TLeds.Power, LedViewModel.DefaultOrangeBrush, LedViewModel.DefaultGrayBrush),
                        new LedViewModel(Bpr2TLeds.Error, LedViewModel.DefaultRedBrush, LedViewModel.DefaultGrayBrush),
                        new LedViewModel(Bpr2TLeds.SemMode, LedViewModel.DefaultGreenBrush, LedViewModel.DefaultGrayBrush),
                        new LedViewModel(Bpr2TLeds.PolarityIsEquivalent, LedViewModel.DefaultGreenBrush, LedViewModel.DefaultGrayBrush),
                        new LedViewModel(Bpr2TLeds.In, LedViewModel.DefaultGreenBrush, LedViewModel.DefaultGrayBrush),
                        new LedViewModel(Bpr2TLeds.RxData, LedViewModel.DefaultGreenBrush, LedViewModel.DefaultGrayBrush),
                        new LedViewModel(Bpr2TLeds.TxData, LedViewModel.DefaultGreenBrush, LedViewModel.DefaultGrayBrush),
                        new LedViewModel(Bpr2TLeds.Crc, LedViewModel.DefaultGreenBrush, LedViewModel.DefaultGrayBrush),
                    },
                    // правая половина панели
                    new[]
                    {
                        new LedViewModel(Bpr2TLeds.Line, LedViewModel.DefaultGreenBrush, LedViewModel.DefaultGrayBrush),
                        new LedViewModel(Bpr2TLeds.CurrentLoopPolarityPositive, LedViewModel.DefaultRedBrush, LedViewModel.DefaultGrayBrush),
                        new LedViewModel(Bpr2TLeds.CurrentLoopPolarityNegative, LedViewModel.DefaultRedBrush, LedViewModel.DefaultGrayBrush),
                        new LedViewModel(Bpr2TLeds.UsartFramingErrorFlag, LedViewModel.DefaultGreenBrush, LedViewModel.DefaultGrayBrush),
                        new LedViewModel(Bpr2TLeds.UsartOverrunErrorFlag, LedViewModel.DefaultGreenBrush, LedViewModel.DefaultGrayBrush),
                        new LedViewModel(Bpr2TLeds.UsartParityErrorFlag, LedViewModel.DefaultGreenBrush, LedViewModel.DefaultGrayBrush),
                        new LedViewModel(Bpr2TLeds.FlashCrcState, LedViewModel.DefaultGreenBrush, LedViewModel.DefaultGrayBrush),
                        new LedViewModel(Bpr2TLeds.DacOverload, LedViewModel.DefaultGreenBrush, LedViewModel.DefaultGrayBrush),
                        new LedViewModel(Bpr2TLeds.CpuOverload, LedViewModel.DefaultGreenBrush, LedViewModel.DefaultGrayBrush)
                    }}, new List<LedViewModel>
                    {
                        new LedViewModel(Bpr2TLeds.Normal, LedViewModel.DefaultGreenBrush, LedViewModel.DefaultGrayBrush),
                        new LedViewModel(Bpr2TLeds.Sensor, LedViewModel.DefaultGreenBrush, LedViewModel.DefaultGrayBrush),
                        new LedViewModel(Bpr2TLeds.ShortCircuit, LedViewModel.DefaultGreenBrush, LedViewModel.DefaultGrayBrush),
                        new LedViewModel(Bpr2TLeds.PitLedGlow, LedViewModel.DefaultGreenBrush, LedViewModel.DefaultGrayBrush),
                        new LedViewModel(Bpr2TLeds.Mode, LedViewModel.DefaultGreenBrush, LedViewModel.DefaultGrayBrush)
                    });

            // Slave device panel: two LEDs per half and no extra list, fed from
            // status.LineAndSensor.Leds without descriptions.
            SlaveDeviceLedPanel = new LedPanelViewModel(new[]
            {
                // левая половина панели
                new[]
                {
                    new LedViewModel(Bpr2TLeds.Power, LedViewModel.DefaultOrangeBrush, LedViewModel.DefaultGrayBrush),
                    new LedViewModel(Bpr2TLeds.Error, LedViewModel.DefaultRedBrush, LedViewModel.DefaultGrayBrush),
                },
                // правая половина панели
                new[]
                {
                    new LedViewModel(Bpr2TLeds.CurrentLoopPolarityPositive, LedViewModel.DefaultRedBrush, LedViewModel.DefaultGrayBrush),
                    new LedViewModel(Bpr2TLeds.CurrentLoopPolarityNegative, LedViewModel.DefaultRedBrush, LedViewModel.DefaultGrayBrush)
                }
            }, null);

            // From here on, every received packet goes to BPRViewModel_AsyncPacketReceived, and
            // every client state change resets LedPanel.
            AsyncPacketReceived += BPRViewModel_AsyncPacketReceived;
            UnderlyingClient.StateChanged += UnderlyingClient_StateChanged;

            // BeginInvoke queues the addition on the dispatcher, so the storage component appears
            // in Components only after the constructor has returned.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                Components.Add(new StorageViewModel(this, new StorageComponent(DeviceModel)));
            }));
        }

        public ICommand SetCurrentLoopAmperageCommand
        {
            // The command is created on first read and cached in the backing field, so every
            // binding shares one instance.
            get { return _setCurrentLoopAmperageCommand ?? (_setCurrentLoopAmperageCommand = new RelayCommand(SetCurrentLoopAmperage)); }
        }

        private ushort _current6Ma;
        /// <summary>
        /// Current6Ma and Current18Ma are filled by UpdateCurrentLoopAmperage and sent by
        /// SetCurrentLoopAmperage; their setters always raise.
        /// </summary>
        public ushort Current6Ma
        {
            get { return _current6Ma; }
            set
            {
                _current6Ma = value;
                RaisePropertyChanged("Current6Ma");
            }
        }

        private ushort _current18Ma;
        public ushort Current18Ma
        {
            get { return _current18Ma; }
            set
            {
                _current18Ma = value;
                RaisePropertyChanged("Current18Ma");
            }
        }

        private double _currentLoopAmperage;
        /// <summary>
        /// Measured loop amperage from status packets; it is separate from the Current6Ma and
        /// Current18Ma values that the commands read and write.
        /// </summary>
        public double CurrentLoopAmperage
        {
            get { return _currentLoopAmperage; }
            set
            {
                _currentLoopAmperage = value;
                RaisePropertyChanged("CurrentLoopAmperage");
            }
        }

        private RelayCommand _setCurrentLoopAmperageCommand;

        private void SetCurrentLoopAmperage(object parameter)
        {
            // Sends the current Current6Ma and Current18Ma through SendOneWay; this method reads
            // no reply.
            SendOneWay(new SetCurrentLoopAmperage(Current6Ma, Current18Ma));
        }

        public ICommand UpdateCurrentLoopAmperageCommand
        {
            get { return _updateCurrentLoopAmperageCommand ?? (_updateCurrentLoopAmperageCommand = new RelayCommand(UpdateCurrentLoopAmperage)); }
        }

        private RelayCommand _updateCurrentLoopAmperageCommand;

        private void UpdateCurrentLoopAmperage(object parameter)
        {
            try
            {
                // Send returns a reply packet; anything other than a CurrentLoopAmperage,
                // including null, becomes an exception so the shared catch reports it.
                var currentLoopAmperage = Send(new GetCurrentLoopAmperage()) as CurrentLoopAmperage;
                if (currentLoopAmperage == null)
                    throw new Exception("Получен неверный ответ.");
                // Both values are cast to ushort before assignment, and they change only when the
                // reply is valid.
                Current6Ma = (ushort)currentLoopAmperage.Current6Ma;
                Current18Ma = (ushort)currentLoopAmperage.Current18Ma;
            }
            catch (Exception ex)
            {
                // Any failure from Send or from the reply check is shown in a blocking error box
                // with the default caption, and the current values stay as they were.
                MessageBoxHelper.ShowError(ex.Message);
            }
        }

        public ICommand SetConfigCommand
        {
            get { return _setConfigCommand ?? (_setConfigCommand = new RelayCommand(SetConfig)); }
        }

        private ushort _config;
        /// <summary>
        /// Value sent by SetConfig; no shown code updates it from status packets.
        /// </summary>
        public ushort Config
        {
            get { return _config; }
            set
            {
                _config = value;
                RaisePropertyChanged("Config");
            }
        }

        private RelayCommand _setConfigCommand;

        private void SetConfig(object parameter)
        {
            // Sends the current Config through SendOneWay; Configuration is refreshed only by
            // later status packets.
            SendOneWay(new SetConfig(Config));
        }

        private bool _isSlaveDeviceInfoEnabled;
        public bool IsSlaveDeviceInfoEnabled
        {
            get { return _isSlaveDeviceInfoEnabled; }
            set
            {
                // Compared through the property getter, which returns the same field, so only real
                // changes raise.
                if (IsSlaveDeviceInfoEnabled != value)
                {
                    _isSlaveDeviceInfoEnabled = value;
                    RaisePropertyChanged("IsSlaveDeviceInfoEnabled");
                }
            }
        }

        private void UnderlyingClient_StateChanged(object sender, ClientStates state)
        {
            // Any new state resets the main panel; the slave panel and the readings keep their
            // last values.
            LedPanel.Reset();
        }

        private void BPRViewModel_AsyncPacketReceived(object sender, Packet packet)
        {
            // Only Status packets are handled; every other packet type returns immediately.
            var status = packet as Status;
            if (status == null)
                return;

            // The LED panels are updated first: the main panel gets statuses and descriptions, and
            // the slave panel gets statuses alone.
            LedPanel.UpdateStatuses(status.Led.LedsDictionary);
            LedPanel.UpdateDescriptions(status.LedDescriptions);

            SlaveDeviceLedPanel.UpdateStatuses(status.LineAndSensor.Leds);

            Configuration = status.Config;

            // Each ADC reading is copied from the status; the setters raise only for values that
            // actually changed.
            SupplyVoltage15V = status.Adc.SupplyVoltage15v;
            SensorLine = status.Adc.SensorLine;
            CurrentLoopVoltage = status.Adc.CurrentLoopVoltage;
            CurrentLoopCurrent = status.Adc.CurrentLoopCurrent;
            MCUTemperature = status.Adc.MCUTemperature;
            MCUReferenceVoltage = status.Adc.MCUReferenceVoltage;
            MCUSupplyVoltage = status.Adc.MCUSupplyVoltage;

            // SensorLineStatus is set before SlaveDeviceInfo, so when both change,
            // SensorLineStatusString is raised twice and the final text uses the new slave type.
            SensorLineStatus = status.LineAndSensor.Amperage;
            Link = status.LineAndSensor.Link;
            Mode = status.LineAndSensor.Mode;
            SlaveDeviceInfo = status.LineAndSensor.SlaveDeviceInfo;

            CurrentLoopAmperage = status.LineAndSensor.CurrentLoopAmperage;
            IsSlaveDeviceInfoEnabled = status.IsSlaveDeviceInfoEnabled;
        }
    }
}
