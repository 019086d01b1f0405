/*
 * Runs the main tab: it owns a serial-port client view model, connects it by serial port or TCP,
 * and mirrors its traffic into an on-screen list of text entries and a raw binary log file. Client
 * events drive the flow: on Connected a scan of addresses 1 to 4 starts and a new binary file
 * opens, received byte chunks are appended to it, and sent and received packets become hex lines
 * through Log. The device list and main content selection follow Client.Devices, with the selected
 * device's type name kept in settings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using HUDPClient.Helpers;
using HUDPClient.Helpers.TextViewing;
using HUDPClient.Properties;
using HUDPClient.ViewModels.Clients;
using HUDPClient.ViewModels.Clients.Devices;
using HUDPClient.ViewModels.Clients.Devices.BPR;
using HUDP.Common.Clients;
using HUDP.Common.Packets.Common;
using System.Windows.Controls;
using System.Diagnostics;
using System.IO.Ports;
using HUDP.Packets;
using HUDP.Common.Packets;
using WPFHelpers;

namespace HUDPClient.Views.Tabs.Main
{


    public partial class MainTabView : UserControl, ITab, INotifyPropertyChanged
    {
        private ObservableCollection<DeviceViewModel> _devices;

        /// <summary>
        /// Inclusive address range handed to ScanAsync, so a scan covers addresses 1, 2, 3 and 4.
        /// </summary>
        private const byte MinScanAddress = 1;
        private const byte MaxScanAddress = 4;

        /// <summary>
        /// Raw received bytes go here while connected; it is opened on Connected, closed on
        /// Disconnected or Unload, and null otherwise.
        /// </summary>
        private FileStream _logFileStream;
        private string _selectedSerialPort;
        private object _mainContentViewModel;
        private RelayCommand _connectCommand;
        private RelayCommand _connectTcpCommand;
        private RelayCommand _disconnectCommand;
        private RelayCommand _dropDownOpenedCommand;
        private RelayCommand _scanCommand;
        private RelayCommand _clearLogCommand;
        private BPRViewModel _bprDevice;
        /// <summary>
        /// Shown in the UI and used by ConnectTcp; it starts from the settings.
        /// </summary>
        private string _tcpHost = Settings.Default.RemoteTcpHost;
        private readonly ObservableCollection<string> _serialPorts = new ObservableCollection<string>();

        public string Header { get => "Главная"; }
        public Logger Logger { get; } = new Logger();

        public ObservableCollection<DeviceViewModel> Devices
        {
            get { return _devices; }
            private set
            {
                _devices = value;
                RaisePropertyChanged(nameof(Devices));
            }
        }

        public ObservableCollection<TextEntry> TextEntries { get; } = new ObservableCollection<TextEntry>();

        public SerialPortClientViewModel Client { get; } = new SerialPortClientViewModel(new SerialPortClient(true, 2000, 8192));

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void RaisePropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        /// <summary>
        /// The setter saves the value's type name, and the sync that follows may swap the stored
        /// value for the device in Client.Devices whose type name matches it.
        /// </summary>
        public object MainContentViewModel
        {
            get => _mainContentViewModel;
            set
            {
                _mainContentViewModel = value;

                SyncMainContentViewModelWithSettings(MainContentViewModel);

                RaisePropertyChanged(nameof(MainContentViewModel));
            }
        }

        /// <summary>
        /// Each read rebuilds the same collection instance from the ports present now, skipping
        /// duplicate names; DropDownOpened raises a change for this property so the drop-down reads
        /// it again.
        /// </summary>
        public ObservableCollection<string> SerialPorts
        {
            get
            {
                _serialPorts.Clear();

                foreach (var serialPort in SerialPort.GetPortNames())
                    if (!_serialPorts.Contains(serialPort))
                        _serialPorts.Add(serialPort);

                return _serialPorts;
            }
        }

        public string SelectedSerialPort
        {
            get => _selectedSerialPort;
            set
            {
                _selectedSerialPort = value;
                RaisePropertyChanged(nameof(SelectedSerialPort));
            }
        }

        public string TcpHost
        {
            get => _tcpHost;
            set
            {
                _tcpHost = value;
                RaisePropertyChanged(nameof(TcpHost));
            }
        }

        /// <summary>
        /// Re-announced from Client_PropertyChanged whenever the client's State or IsScanning
        /// changes, since it has no backing field of its own.
        /// </summary>
        public bool CanScan { get => Client.State == ClientStates.Connected && !Client.IsScanning; }

        private readonly Stopwatch _stopWatch = new Stopwatch();

        private List<Tuple<string, Brush>> _messages = new List<Tuple<string, Brush>>();

        /// <summary>
        /// The saved port is restored only if it is still among the ports present now; otherwise no
        /// port is selected and Connect stays disabled.
        /// </summary>
        public MainTabView()
        {
            Client.StateChanged += Client_StateChanged;
            Client.PropertyChanged += Client_PropertyChanged;
            Client.UnhandledPacketReceived += Client_UnhandledPacketReceived;
            Client.InvalidPacketDecoded += Client_InvalidPacketDecoded;
            Client.PacketSended += ClientPacketSended;
            Client.PacketReceived += ClientPacketReceived;
            Client.BytesReceived += Client_BytesReceived;
            Client.DeviceViewModelConnected += Client_DeviceViewModelConnected;

            SyncMainContentViewModelWithSettings();

            var lastSelectedPort = SerialPorts.FirstOrDefault(s => s == Settings.Default.LastSelectedSerialPort);

            if (!string.IsNullOrEmpty(lastSelectedPort))
                SelectedSerialPort = lastSelectedPort;

            InitializeComponent();
        }

        /// <summary>
        /// A given viewModel has its type name saved first. Nothing changes while Client.Devices is
        /// empty; with no selection the first device is taken, otherwise the device whose type name
        /// equals the saved one, and no match keeps the current selection. The field is written
        /// directly because the property setter calls this method again. E.g. with the BPRViewModel
        /// type name saved and devices [A, BPRViewModel], the second is selected.
        /// </summary>
        private void SyncMainContentViewModelWithSettings(object viewModel = null)
        {
            if (viewModel != null)
                Settings.Default.LastSelectedMainContentViewModel = viewModel.GetType().ToString();

            if (Client.Devices.Any())
            {
                if (MainContentViewModel == null)
                {
                    var device = Client.Devices[0];
                    _mainContentViewModel = device;
                    RaisePropertyChanged("MainContentViewModel");
                }
                else
                {
                    var device = Client.Devices.FirstOrDefault(d => d.GetType().ToString() == Settings.Default.LastSelectedMainContentViewModel);

                    if (device != null)
                    {
                        _mainContentViewModel = device;
                        RaisePropertyChanged("MainContentViewModel");
                    }
                }
            }
        }

        private void Client_UnhandledPacketReceived(object sender, Packet p)
        {
        }

        /// <summary>
        /// Writes exactly length bytes, which may be fewer than the buffer holds; nothing is
        /// written while no log file is open.
        /// </summary>
        private void Client_BytesReceived(object sender, byte[] buffer, int length)
        {
            _logFileStream?.Write(buffer, 0, length);
        }

        private void Client_DeviceViewModelConnected(object sender, DeviceViewModel device)
        {
            SyncMainContentViewModelWithSettings();
        }

        private void ClientPacketSended(object sender, Packet packet)
        {
            if (packet is Ping)
                return;

            LogPacket("TX> ", packet);
        }

        private void ClientPacketReceived(object sender, Packet packet)
        {
            var acknowledge = packet as Acknowledge;

            // A non-OK acknowledge is logged in gray and then still goes through the filter below.
            if (acknowledge != null && acknowledge.Result != AcknowledgeResults.AcknowledgeOK)
                Log(acknowledge.ToString(), Brushes.Gray);

            // Packets with a zero TimeStamp, pings and those with Unit 5 are not shown as RX
            // lines.
            if (packet.TimeStamp == 0x00 || packet is Ping || packet.Unit == 5)
                return;

            LogPacket("RX< ", packet);
        }

        private void Client_InvalidPacketDecoded(object sender, byte[] buffer, Exception exception)
        {
            LogInvalidPacket(buffer, exception);
        }

        private void Client_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ClientViewModel.State) ||
                e.PropertyName == nameof(ClientViewModel.IsScanning))
            {
                RaisePropertyChanged(nameof(CanScan));
            }
        }

        private void Client_StateChanged(object sender, ClientStates state)
        {
            switch (state)
            {
                // On connect a scan starts at once, and a new binary log is opened under Logs
                // relative to the working directory, named by the current time in the settings
                // format plus the settings extension; any open log is closed first.
                case ClientStates.Connected:
                    ScanCommand.Execute(null);
                    Log("Подключен", Brushes.DarkGreen);

                    Directory.CreateDirectory("Logs");
                    _logFileStream?.Close();
                    _logFileStream = File.Create($"Logs/{DateTime.Now.ToString(Settings.Default.DefaultDateTimeFormat)}" +
                                                 $"{Settings.Default.BinaryFileExtension}");
                    break;

                case ClientStates.Connecting:
                    Log("Подключение", Brushes.Orange);
                    break;

                case ClientStates.Disconnected:
                    Log("Отключен", Brushes.DarkRed);

                    _logFileStream?.Close();
                    _logFileStream = null;
                    break;
            }
        }

        /// <summary>
        /// Persists the port only; Settings.Save is not called here. An open binary log is closed.
        /// </summary>
        public void Unload()
        {
            Settings.Default.LastSelectedSerialPort = SelectedSerialPort;
            _logFileStream?.Close();
            _logFileStream = null;
        }

        #region ConnectCommand
        public ICommand ConnectCommand => _connectCommand ?? (_connectCommand = new RelayCommand(Connect, CanConnect));

        private void Connect(object parameter)
        {
            // Devices is set to the client's own collection, so devices the client adds to it
            // appear as they are added.
            Devices = Client.Devices;

            try
            {
                // The state goes through StateChanged; a connection error is added to the log.
                Client.Connect(SelectedSerialPort);
            }
            catch (Exception e)
            {
                Log(e.Message, Brushes.DarkRed);
            }
        }

        private bool CanConnect(object parameter)
        {
            return !string.IsNullOrEmpty(SelectedSerialPort);
        }
        #endregion

        #region ConnectTcpCommand

        /// <summary>
        /// No CanExecute is given, so this command is always enabled, and the port comes from the
        /// settings.
        /// </summary>
        public ICommand ConnectTcpCommand => _connectTcpCommand ?? (_connectTcpCommand = new RelayCommand(ConnectTcp));

        private void ConnectTcp(object parameter)
        {
            Devices = Client.Devices;

            try
            {
                Client.ConnectTcp(TcpHost, Settings.Default.RemoteTcpPort);
            }
            catch (Exception e)
            {
                Log(e.Message, Brushes.DarkRed);
            }
        }

        #endregion

        #region DisconnectCommand
        public ICommand DisconnectCommand => _disconnectCommand ?? (_disconnectCommand = new RelayCommand(Disconnect));

        private void Disconnect(object parameter)
        {
            // A copy taken before disconnecting keeps the current device list on screen,
            // unaffected by later changes to the client's collection.
            Devices = new ObservableCollection<DeviceViewModel>(Client.Devices);
            Client.Disconnect();
        }
        #endregion

        #region DropDownOpenedCommand
        public ICommand DropDownOpenedCommand => _dropDownOpenedCommand ?? (_dropDownOpenedCommand = new RelayCommand(DropDownOpened));

        private void DropDownOpened(object parameter)
        {
            RaisePropertyChanged("SerialPorts");
        }
        #endregion

        #region ScanCommand
        public ICommand ScanCommand => _scanCommand ?? (_scanCommand = new RelayCommand(Scan));

        private void Scan(object parameter)
        {
            // The call is not awaited, so the command returns at once; scanning state reaches the
            // UI through IsScanning and CanScan.
            Client.ScanAsync(MinScanAddress, MaxScanAddress, 3, 5000);
        }
        #endregion

        #region ClearLogCommand
        public ICommand ClearLogCommand => _clearLogCommand ?? (_clearLogCommand = new RelayCommand(ClearLog));

        private void ClearLog(object parameter)
        {
            // Cleared through the dispatcher so the clear runs on the thread that owns the bound
            // list.
            Dispatcher.BeginInvoke(new Action(() =>
                TextEntries.Clear()));
        }
        #endregion

        private void StartStopwatch()
        {
            _stopWatch.Reset();
            _stopWatch.Start();
        }

        private void StopStopwatch(string header = null)
        {
            var elapsed = _stopWatch.Elapsed;

            // Formats as hh:mm:ss plus hundredths, e.g. 1234 ms elapsed gives 00:00:01.23; whole
            // days are not shown since only the Hours component is used.
            var text = $"{ elapsed.Hours:00}:{elapsed.Minutes:00}:{elapsed.Seconds:00}.{elapsed.Milliseconds / 10:00}";

            if (header != null)
                Log(header + text);

            Debug.WriteLine($"Статистика: " + text);
        }

        private void LogInvalidPacket(byte[] buffer, Exception exception)
        {
            var text = "RX< ";

            // The first 8 bytes (all of a shorter buffer) are shown byte-reversed as the id, the
            // rest as spaced hex.
            var idArr = new byte[Math.Min(8, buffer.Length)];
            Buffer.BlockCopy(buffer, 0, idArr, 0, idArr.Length);

            // E.g. a 10-byte buffer 01..0A gives "RX< 0807060504030201 09 0A " before any
            // exception text; a buffer of 8 bytes or fewer leaves the second part empty.
            text += ByteArrayToString(idArr.Reverse().ToArray(), null, 0, idArr.Length) + " ";
            text += ByteArrayToString(buffer, " ", idArr.Length);

            if (exception != null)
                text += $"({exception})";

            Log(text, Brushes.DarkRed);
        }

        private void LogPacket(string header, Packet p)
        {
            var text = header;
            var brush = Brushes.Black;

            if (p == null)
                return;

            // The id is the absolute TimeStamp turned into bytes by HUDPHelper and printed
            // reversed with no delimiter, ahead of the packet's binary form as spaced hex.
            var id = ByteArrayToString(HUDPHelper.ToByteArray(Math.Abs(p.TimeStamp), null).Reverse().ToArray());

            var bin = ByteArrayToString(HUDP.Common.Packets.Helper.Instance.ToBinary(p), " ");

            text = $"{text}{id} {bin}";

            Log(text);
        }

        private void Log(string text, Brush brush = null)
        {
            Logger.Write(text, brush);

            #region Log TextEntries

            // Oldest entries are dropped until at most 200 remain and the new one is then added,
            // so the list peaks at 201 entries.
            while (TextEntries.Count > 200)
                TextEntries.RemoveAt(0);

            // Only leading and trailing newlines are trimmed; a null brush is stored as is.
            TextEntries.Add(new TextEntry { Message = text.Trim('\n'), TextBrush = brush });

            #endregion
        }

        /// <summary>
        /// offset and length of -1 mean "from 0" and "to end". Out-of-range values throw from the
        /// indexer. With reverse, bytes are emitted from the last to the first, e.g. {0x01,0x02}
        /// gives "0201". A non-empty delimiter is also appended after the last byte. colNum of -1, the
        /// only value callers pass, keeps all bytes on one row.
        /// </summary>
        public static string ByteArrayToString(byte[] ba, string delimiter = null, int offset = -1, int length = -1, bool reverse = false, int colNum = -1)
        {
            if (offset == -1)
                offset = 0;

            // E.g. a 10-byte array with offset 8 gives length 2.
            if (length == -1)
                length = ba.Length - offset;

            // Capacity assumes two hex digits per byte of the whole array; it only sizes the
            // buffer and does not limit the output.
            var hex = new System.Text.StringBuilder(ba.Length * 2);

            if (!reverse)
            {
                for (var i = offset; i < offset + length; i++)
                {
                    hex.AppendFormat("{0:X2}", ba[i]);

                    if (!string.IsNullOrEmpty(delimiter))
                        hex.Append(delimiter);
                }
            }
            else
            {
                for (var i = offset + length - 1; i >= offset; i--)
                {
                    hex.AppendFormat("{0:X2}", ba[i]);

                    if (!string.IsNullOrEmpty(delimiter))
                        hex.Append(delimiter);
                }
            }

            return hex.ToString();
        }
    }
}
