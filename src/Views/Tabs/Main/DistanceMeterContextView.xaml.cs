/*
 * Plots the distance meter's Dist0 readings and appends snapshots of its channels to a daily CSV
 * file. Setting Client re-hooks ChannelsUpdatedEvent on the client's main device, and each update
 * adds the current Dist0 to one line series on a fixed 0..100 X axis and redraws. A folder picked
 * in a dialog becomes Path1, and each write click appends one block of current values to today's
 * file in that folder.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using HUDPClient.ViewModels.Clients.Devices.DistanceMeter;
using HUDPClient.ViewModels.Plots;
using OxyPlot;
using OxyPlot.Series;

namespace HUDPClient.Views.Tabs.Main
{   
    /// <summary>
    /// Логика взаимодействия для DistanceMeterView.xaml
    /// </summary>
    public partial class DistanceMeterContextView
    {
        #region Fields
        /// <summary>
        /// Right edge of the X axis; the data source is built with XMax + 1, i.e. 101, as its last
        /// argument.
        /// </summary>
        const double XMax = 100.0;

        /// <summary>
        /// Null until a client with a main device is set; a write click before that fails inside
        /// the try and shows the error box.
        /// </summary>
        private DistanceMeterViewModel _distanceMeter;
        #endregion

        #region Properties

       
        /// <summary>
        /// Starts empty, and Path.Combine with an empty folder returns just the file name, so
        /// without a chosen folder the CSV lands in the current working directory.
        /// </summary>
        private string _path1="";

        public string Path1
        {
            get { return _path1; }
            set { _path1 = value; RaisePropertyChanged(nameof(Path1)); }
        }
        public CommonPlotViewModel Plot { get; } = new CommonPlotViewModel();
        #endregion

        #region Constructors

        public DistanceMeterContextView()
        {
            InitializeComponent();
            Plot.IsLegendVisible = false;

            Plot.AddDataSource(new FixedStepPointDataSource("Dist0", Plot, new LineSeries { Title = "Dist0", Color = Plot.Colors[1] }, 1.0, 0.0, XMax + 1));

            // The X range is pinned to 0..XMax with zoom and pan off, while the Y axis only gets
            // its lower bound fixed at 0.
            Plot.XAxis.Minimum = 0;
            Plot.XAxis.Maximum = XMax;
            Plot.XAxis.IsZoomEnabled = false;
            Plot.XAxis.IsPanEnabled = false;

            Plot.YAxis.Minimum = 0;
        }

        #endregion

        /// <summary>
        /// channel is zero-based and the label one-based: channel 0 gives "К1: фаза (отн.)".
        /// </summary>
        private string GetPhaseName(int channel)
        {
            return string.Format("К{0}: фаза (отн.)", channel + 1);
        }

        protected override void OnClientPropertyChanged()
        {
            // Assumes the main device is a DistanceMeterViewModel; the cast throws otherwise. The
            // previous device's subscription is removed; a null client leaves none.
            if (_distanceMeter != null)
                _distanceMeter.ChannelsUpdatedEvent -= _distanceMeter_ChannelsUpdatedEvent;
            _distanceMeter = (DistanceMeterViewModel)Client?.MainDevice;
            if (_distanceMeter != null)
                _distanceMeter.ChannelsUpdatedEvent += _distanceMeter_ChannelsUpdatedEvent;
        }

        private void _distanceMeter_ChannelsUpdatedEvent(object sender, EventArgs e)
        {
            // Dist0 is read from the device when the event fires, not from the event arguments.
            Plot.AddValue("Dist0", _distanceMeter.Dist0, false);           
            Plot.Update();
        }

       
        public void ButtonDialogClick(object Sender, RoutedEventArgs e)
        {
            // Uses the Windows Forms folder dialog; Path1 changes only on OK, so Cancel keeps the
            // previous folder.
            System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
            dlg.ShowNewFolderButton = true;

            System.Windows.Forms.DialogResult result = dlg.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                Path1 = dlg.SelectedPath;
            }

        }


        /// <summary>
        /// Appends to a CSV named by today's date in Path1, in code page 1251. Each click adds a
        /// header row named after TextBox1 (or the date when empty), six channel rows (indices
        /// 0..5, so at least six channels must exist), U1res, U2res and Dist0. The append-mode
        /// writer creates the file if it is missing, so both branches write the same content. A
        /// failure is shown instead of the success message.
        /// </summary>
        public void ButtonWriteClick(object Sender, RoutedEventArgs e)
        {
            
            string fullPath = "";
            string name = "";
            // The file name carries only the day, so every click on the same day appends to one
            // file.
            string filename = DateTime.Now.ToString("dd_MM_yyyy") + ".csv";
            fullPath = Path.Combine(Path1, filename);
            // An empty TextBox1 falls back to the date string, which then heads the block in place
            // of a name.
            if (TextBox1.Text != "") 
                 name = TextBox1.Text; 
            else
                 name = DateTime.Now.ToString("dd_MM_yyyy");
           

            // Shown before the write, so the target path is visible even when the write fails.
            FullpathText.Text = fullPath;  
         
            try
            {
               
                if (!File.Exists(fullPath))
                {
                    
                    using StreamWriter sw = new StreamWriter(fullPath, true, Encoding.GetEncoding(1251));

                    sw.WriteLine("{0};Амплитуда;Фаза;Фаза(отн)", name);
                    for (int i = 0; i <= 5; i++)
                    {
                        // N0 rounds phases to whole numbers with the current culture's group
                        // separator, while amplitude uses default formatting; e.g. a phase of
                        // 1234.6 becomes 1,235 where the separator is a comma.
                        sw.WriteLine("{0};{1};{2:N0};{3:N0}", (_distanceMeter.Channels[i].Index), (_distanceMeter.Channels[i].Amplitude), (_distanceMeter.Channels[i].Phase), (_distanceMeter.Channels[i].RelativePhase));
                    }
                    
                    sw.WriteLine("U1res;{0};;", (_distanceMeter.U1Res));
                    sw.WriteLine("U2res;{0};;", (_distanceMeter.U2Res));
                    // N2 keeps two decimals, e.g. 12.346 becomes 12.35.
                    sw.WriteLine("Dist0;{0:N2};;", (_distanceMeter.Dist0));          
                    sw.Close();
                }
                else
                {
                    

                    using StreamWriter sw = new StreamWriter(fullPath, true, Encoding.GetEncoding(1251));
                    sw.WriteLine("{0};Амплитуда;Фаза;Фаза(отн)", name);
                    for (int i = 0; i <= 5; i++)
                    {
                        sw.WriteLine("{0};{1};{2:N0};{3:N0}", (_distanceMeter.Channels[i].Index), (_distanceMeter.Channels[i].Amplitude), (_distanceMeter.Channels[i].Phase), (_distanceMeter.Channels[i].RelativePhase));
                    }
                    sw.WriteLine("U1res;{0};;", (_distanceMeter.U1Res));
                    sw.WriteLine("U2res;{0};;", (_distanceMeter.U2Res));
                    sw.WriteLine("Dist0;{0:N2};;", (_distanceMeter.Dist0));      
                    sw.Close();

                   

                }
            }

            catch (Exception ex)
            {
                // The full exception text goes to the console while the box shows only its
                // message.
                Console.WriteLine(ex.ToString());
                System.Windows.MessageBox.Show(ex.Message, "Ошибка");
                return;
            }

           
            System.Windows.MessageBox.Show("Действие выполнено");

        }

    }
}
