/*
 * Ties one network client to a chart and a recorder. The constructor subscribes to the client's
 * packet and state events and to a shared render timer. State changes open or close the recorder.
 * Each received packet is recorded and, if it is DeviceData, passed to the DataSource of its
 * channel. Each timer tick prepares every DataSource and redraws the plot. _recordingLock guards
 * the recorder, and Plot.SyncRoot guards the channel sources and series, so the packet, state and
 * timer handlers never touch either at the same time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Timers;
using System.Windows.Controls;
using System.Windows.Input;
using HUDP.Common.Clients;
using HUDP.Common.Packets;
using HUDP.Common.Packets.Signals;
using HUDP.IO.Files.Store;
using HUDPClient.Helpers;
using HUDPClient.Helpers.Charts;
using HUDPClient.Properties;
using HUDPClient.ViewModels.Clients;
using HUDPClient.ViewModels.Plots;
using OxyPlot.Series;

namespace HUDPClient.Views.Tabs
{
    /// <summary>
    /// One network client of the data recording tab: charts each channel of the DeviceData that
    /// arrives over the last XRange seconds, and while connected records all that arrives, with
    /// the notes between, into a .stor file under the recording path.
    /// </summary>
    public partial class ClientChartView : UserControl, INotifyPropertyChanged
    {
        private const int PointsInGroup = 4;

        private readonly string _host;
        private readonly int _port;
        /// <summary>
        /// Keyed by channel number. A source and its line are created on that channel's first
        /// packet after the last change of XRange.
        /// </summary>
        private readonly Dictionary<byte, DataSource> _dataSources = new Dictionary<byte, DataSource>();
        private readonly object _recordingLock = new object();
        private double _xRange = 10;
        private StorRecorder _recorder;
        private string _recordingFile;
        private RelayCommand _connectCommand;
        private RelayCommand _disconnectCommand;

        public NetworkClientViewModel Client { get; }
        public int Index { get; }
        public CommonPlotViewModel Plot { get; } = new CommonPlotViewModel();

        public string RecordingFile
        {
            get => _recordingFile;
            private set
            {
                _recordingFile = value;
                RaisePropertyChanged(nameof(RecordingFile));
            }
        }

        /// <summary>
        /// Seconds shown; a new range starts the lines anew.
        /// </summary>
        public double XRange
        {
            get => _xRange;
            set
            {
                // Sources and series are cleared together under the plot lock, so the next packet
                // of each channel builds a new line with the new range. The axis runs from -XRange
                // to 0; with an XRange of 10 it spans -10 to 0.
                lock (Plot.SyncRoot)
                {
                    _xRange = value;
                    _dataSources.Clear();
                    Plot.Series.Clear();
                    Plot.XAxis.Minimum = -value;
                    Plot.XAxis.Maximum = 0;
                }
                Plot.InvalidatePlot(true);
                RaisePropertyChanged(nameof(XRange));
            }
        }

        public ICommand ConnectCommand => _connectCommand ?? (_connectCommand = new RelayCommand(Connect));
        public ICommand DisconnectCommand => _disconnectCommand ?? (_disconnectCommand = new RelayCommand(Disconnect));

        public event PropertyChangedEventHandler PropertyChanged;

        public ClientChartView(NetworkClientViewModel client, string host, int port, int index, Timer renderTimer)
        {
            Client = client;
            Index = index;
            _host = host;
            _port = port;
            InitializeComponent();

            Plot.IsLegendVisible = true;
            Plot.XAxis.Title = "Время (с)";
            // Runs the setter once with the default of 10, which sets the axis to -10..0.
            XRange = _xRange;

            Client.UdpDataReceived += Client_UdpDataReceived;
            Client.StateChanged += Client_StateChanged;
            renderTimer.Elapsed += RenderTimer_Elapsed;
        }

        private void Connect(object parameter)
        {
            try
            {
                Client.Connect(_host, _port);
            }
            catch (Exception e)
            {
                // Connection errors are shown in an error box instead of escaping the command.
                MessageBoxHelper.ShowErrorAsync(e, "Ошибка подключения");
            }
        }

        private void Disconnect(object parameter)
        {
            Client.Disconnect();
        }

        private void Client_StateChanged(object sender, ClientStates state)
        {
            RaisePropertyChanged(nameof(Client));
            lock (_recordingLock)
            {
                // A file is started only on Connected with no recorder open, so a repeated
                // Connected keeps the same file. Only Disconnected closes it, and other states
                // leave it as it is.
                if (state == ClientStates.Connected && _recorder == null)
                {
                    Directory.CreateDirectory(Settings.Default.DataRecordingTab_RecordingPath);
                    // With the default settings and an Index of 2, the name is <time stamp>_2.stor
                    // in the recording folder, so clients started in the same second still get
                    // different files.
                    var fileName = Path.Combine(Settings.Default.DataRecordingTab_RecordingPath,
                        $"{DateTime.Now.ToString(Settings.Default.DefaultDateTimeFormat)}_{Index}{Settings.Default.StorageFileExtension}");
                    _recorder = new StorRecorder(fileName, DeviceTypes.StorageDevice, 0, (byte)Index);
                    RecordingFile = fileName;
                }
                else if (state == ClientStates.Disconnected && _recorder != null)
                {
                    _recorder.Close();
                    _recorder = null;
                }
            }
        }

        /// <summary>
        /// Records the packet, data or a note, in the order it comes.
        /// </summary>
        public void Write(Packet packet)
        {
            // While no recorder is open, the packet is not recorded.
            lock (_recordingLock)
                _recorder?.Write(packet);
        }

        private void Client_UdpDataReceived(object sender, Packet packet)
        {
            // The packet is written before the type check, so packets that are not DeviceData
            // still reach the record even though they are not charted.
            Write(packet);
            if (!(packet is DeviceData data))
                return;

            lock (Plot.SyncRoot)
            {
                if (!_dataSources.TryGetValue(data.Channel, out var dataSource))
                {
                    // Channel numbers start at 0, but the legend counts from 1, so channel 0 is
                    // titled Канал 1. The colour is chosen from the channel number.
                    var series = new LineSeries { Title = $"Канал {data.Channel + 1}", Color = Plot.GetColor(data.Channel) };
                    Plot.Series.Add(series);
                    // The new source starts from this packet's Index and ValueStep.
                    dataSource = new DataSource(data.Index, data.ValueStep, PointsInGroup, XRange, Plot, series);
                    _dataSources.Add(data.Channel, dataSource);
                }
                dataSource.HandlePacket(data);
            }
        }

        private void RenderTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            lock (Plot.SyncRoot)
            {
                // Sources are prepared under the plot lock, so no incoming packet changes them
                // meanwhile. The redraw is requested after the lock is released.
                foreach (var dataSource in _dataSources.Values)
                    dataSource.PrepareToRender();
            }
            Plot.InvalidatePlot(true);
        }

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
