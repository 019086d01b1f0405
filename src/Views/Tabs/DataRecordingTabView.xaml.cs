/*
 * Hosts one live chart client in a tab and drives it through bound commands: connect, disconnect,
 * set the chart's x-range, pick the recording folder and write a text note into the recording. The
 * constructor builds the client view and its network view model around one shared timer, places
 * the view in the grid, fills in a default recording folder and then starts the timer. Every
 * command loops over ClientViews, so each one acts on every hosted client. The recording folder is
 * kept in the application settings rather than in a field.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using HUDP.Common.Clients;
using HUDP.Common.Packets;
using HUDP.Common.Packets.Internal;
using HUDPClient.Helpers;
using HUDPClient.ViewModels.Clients;
using Path = System.IO.Path;
using MessageBox = System.Windows.MessageBox;

namespace HUDPClient.Views.Tabs
{
    /// <summary>
    /// Interaction logic for DataRecordingTabView.xaml
    /// </summary>
    public partial class DataRecordingTabView : UserControl, ITab, INotifyPropertyChanged
    {
        public string Header => "Запись данных";

        /// <summary>
        /// Each command is created on first read of its property and then cached, so every binding
        /// gets the same instance.
        /// </summary>
        private RelayCommand _connectAllCommand;
        private RelayCommand _disconnectAllCommand;
        private RelayCommand _setXRangeCommand;
        private RelayCommand _setRecordingPathCommand;

        /// <summary>
        /// Text of the next note, cleared by RecordNote once the note has been sent to the clients.
        /// </summary>
        private string _noteToRecord;
        public string NoteToRecord
        {
            get => _noteToRecord;
            set
            {
                _noteToRecord = value;
                RaisePropertyChanged(nameof(NoteToRecord));
            }
        }

        /// <summary>
        /// Reads and writes the application settings directly, so the value is shared with anything
        /// else using that setting.
        /// </summary>
        public string RecordingPath
        {
            get => Properties.Settings.Default.DataRecordingTab_RecordingPath;
            set
            {
                Properties.Settings.Default.DataRecordingTab_RecordingPath = value;
                RaisePropertyChanged(nameof(RecordingPath));
            }
        }

        private RelayCommand _recordNoteCommand;

        /// <summary>
        /// Milliseconds, so the shared timer ticks once per second.
        /// </summary>
        private const int RenderTimerInterval = 1000;

        /// <summary>
        /// Holds one element. The "All" commands, SetXRange and RecordNote all iterate this array.
        /// </summary>
        public ClientChartView[] ClientViews = new ClientChartView[1];

        public DataRecordingTabView()
        {
            InitializeComponent();

            // One timer is shared by the view model and the chart view. It is started only at the
            // end of the constructor, after the view has been added to the grid.
            var timer = new Timer()
            {
                Interval = RenderTimerInterval
            };
            // The host comes from the settings, the port and index are fixed here; the connection itself is opened only by
            // ConnectAllCommand.
            ClientViews[0] = new ClientChartView(
                new NetworkClientViewModel( new NetworkClient(true), timer),
                Properties.Settings.Default.DataRecordingTab_Host, 49040, 0, timer);
            
            // Puts the chart in row 0, column 0 of MainGrid.
            Grid.SetRow(ClientViews[0], 0);
            Grid.SetColumn(ClientViews[0], 0);
            MainGrid.Children.Add(ClientViews[0]);

            // When the setting is empty, it defaults to a "Sensors data" folder on the desktop.
            // The folder is not created here; SetRecordingPath creates it.
            if (string.IsNullOrEmpty(RecordingPath))
            {
                RecordingPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop), "Sensors data");
            }

            timer.Start();
        }
        
        public ICommand ConnectAllCommand => _connectAllCommand ?? (_connectAllCommand = new RelayCommand(ConnectAll));

        private void ConnectAll(object parameter)
        {
            foreach (var d in ClientViews)
            {
                d.ConnectCommand.Execute(null);
            }
        }

        public ICommand DisconnectAllCommand => _disconnectAllCommand ?? (_disconnectAllCommand = new RelayCommand(DisconnectAll));

        private void DisconnectAll(object parameter)
        {
            foreach (var d in ClientViews)
            {
                d.DisconnectCommand.Execute(null);
            }
        }

        public ICommand SetXRangeCommand => _setXRangeCommand ?? (_setXRangeCommand = new RelayCommand(SetXRange));

        /// <summary>
        /// The conversion runs before the loop, so a value that cannot be converted throws, is
        /// swallowed, and leaves every range unchanged. A null parameter converts to 0.
        /// </summary>
        private void SetXRange(object parameter)
        {
            try
            {
                var newRange = Convert.ToDouble(parameter);
                foreach (var d in ClientViews)
                {
                    d.XRange = newRange;
                }
            }
            catch
            {
                // ignored
            }
        }
        
        public ICommand SetRecordingPathCommand => _setRecordingPathCommand ?? (_setRecordingPathCommand = new RelayCommand(SetRecordingPath));

        private void SetRecordingPath(object parameter)
        {
            // Creates the stored folder first, so the dialog can start inside it even if it did
            // not exist yet. Creating a folder that already exists has no effect.
            Directory.CreateDirectory(RecordingPath);
            
            var fbd = new System.Windows.Forms.FolderBrowserDialog();
            fbd.SelectedPath = RecordingPath; 
            var result = fbd.ShowDialog();
 
            // Cancelling the dialog keeps the previous path.
            if (result == System.Windows.Forms.DialogResult.OK)
                RecordingPath = fbd.SelectedPath;
        }
        
        public ICommand RecordNoteCommand => _recordNoteCommand ?? (_recordNoteCommand = new RelayCommand(RecordNote));

        private void RecordNote(object parameter)
        {
            // The timestamp is local time in 100-nanosecond ticks. The same Note instance goes to
            // every client, and an empty note is still written.
            var n = new Note()
            {
                TimeStamp = DateTime.Now.Ticks,
                Tag = NoteTags.Date,
                Data = NoteToRecord
            };
            foreach (var d in ClientViews)
            {
                d.Write(n);
            }
            NoteToRecord = string.Empty;
        }

        /// <summary>
        /// Called when the tab unloads; it closes every client connection.
        /// </summary>
        public void Unload()
        {
            DisconnectAll(null);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
