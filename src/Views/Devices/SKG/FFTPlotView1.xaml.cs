/*
 * Plots two test traces from a device: the signal carried by DebugInfo packets and the noise
 * carried by DebugInfo1 packets, each packet replacing its own trace. In normal mode each packet
 * is turned into a spectrum with the selected window function, and the Y axis uses a range saved
 * in settings. In raw mode the samples are drawn against their index with an automatic Y range.
 * Packets arrive through the base view's async packet hook.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using HUDP.Common.Packets;
using HUDP.Common.Packets.Devices.SKG_1;
using HUDP.IO.Streams;
using HUDP.Processing.FFT;
using HUDPClient.Properties;
using HUDPClient.ViewModels.Plots;
using OxyPlot.Axes;
using OxyPlot.Series;

namespace HUDPClient.Views.Devices.SKG
{
    /// <summary>
    /// Interaction logic for FFTPlotView1.xaml
    /// </summary>
    public partial class FFTPlotView1
    {
        private WindowFunctions _windowFunc = WindowFunctions.None;
        private bool _rawDataMode = false;
        /// <summary>
        /// These names serve both as series titles and as the keys of the plot's data sources.
        /// </summary>
        private const string NoiseDataSourceName = "Тест - шум";
        private const string SignalDataSourceName = "Тест - сигнал";

        public WindowFunctions WindowFunc {
            get { return _windowFunc; }
            set {
                _windowFunc = value;
                RaisePropertyChanged("WindowFunc");
            }
        }

        /// <summary>
        /// Every WindowFunctions value, offered as the choices for WindowFunc.
        /// </summary>
        public Array AllWindowFunctions {
            get { return Enum.GetValues(typeof(WindowFunctions)); }
        }

        /// <summary>
        /// YMin and YMax store into slots 0 and 1 of the saved range and apply the value to the
        /// axis at once.
        /// </summary>
        public double YMin {
            get { return Settings.Default.SKG_FFTPlot1YRange[0]; }
            set {
                Settings.Default.SKG_FFTPlot1YRange[0] = value;
                Plot.YAxis.Minimum = value;
                Plot.InvalidatePlot(true);
                RaisePropertyChanged("YMin");
            }
        }

        public double YMax {
            get { return Settings.Default.SKG_FFTPlot1YRange[1]; }
            set {
                Settings.Default.SKG_FFTPlot1YRange[1] = value;
                Plot.YAxis.Maximum = value;
                Plot.InvalidatePlot(true);
                RaisePropertyChanged("YMax");
            }
        }

        public bool RawDataMode {
            get { return _rawDataMode; }
            set
            {
                _rawDataMode = value;
                // NaN limits let the OxyPlot axis pick its range from the data. Leaving raw mode
                // restores the saved range.
                if (RawDataMode) {
                    Plot.YAxis.Minimum = Double.NaN;
                    Plot.YAxis.Maximum = Double.NaN;
                } else {
                    Plot.YAxis.Minimum = Settings.Default.SKG_FFTPlot1YRange[0];
                    Plot.YAxis.Maximum = Settings.Default.SKG_FFTPlot1YRange[1];
                }
                RaisePropertyChanged("RawDataMode");
            }
        }

        public CommonPlotViewModel Plot { get; } = new CommonPlotViewModel();

        public FFTPlotView1() {
            InitializeComponent();

            Plot.IsLegendVisible = false;
            Plot.XAxis.Title = "Частота";
            Plot.XAxis.Unit = "кГц";
            // Tick labels are divided by 1000 to match the kHz unit, so a tick at 2500 reads 2.5.
            Plot.XAxis.LabelFormatter += 
                d => (d / 1000).ToString(CultureInfo.InvariantCulture);
            Plot.YAxis.Minimum = Settings.Default.SKG_FFTPlot1YRange[0];
            Plot.YAxis.Maximum = Settings.Default.SKG_FFTPlot1YRange[1];
            Plot.AddDataSource(new PointSeries(SignalDataSourceName, Plot, new LineSeries {
                Title = SignalDataSourceName, 
                StrokeThickness = 1.3, 
                Color = Plot.Colors[0]
            }));
            Plot.AddDataSource(new PointSeries(NoiseDataSourceName, Plot, new LineSeries {
                Title = NoiseDataSourceName,
                StrokeThickness = 1.3,
                Color = Plot.Colors[1]
            }));
        }

        /// <summary>
        /// Each series is cleared before it is filled, so every packet fully replaces its trace
        /// instead of appending to it.
        /// </summary>
        protected override void Device_AsyncPacketReceived(object sender, Packet packet) {
            if (RawDataMode) {
                var debugInfo = packet as DebugInfo;
                if (debugInfo != null) {
                    // Samples are plotted against their index, so X here is a sample number, not a
                    // frequency.
                    Plot._DataSources[SignalDataSourceName].Clear();
                    for (var i = 0; i < debugInfo.Signal.Length; i++)
                        Plot.AddPoint(SignalDataSourceName, i, debugInfo.Signal[i]);
                    Plot.Update();
                }
                var debugInfo1 = packet as DebugInfo1;
                if (debugInfo1 != null) {
                    Plot._DataSources[NoiseDataSourceName].Clear();
                    for (var i = 0; i < debugInfo1.Signal.Length; i++)
                        Plot.AddPoint(NoiseDataSourceName, i, debugInfo1.Signal[i]);
                    Plot.Update();
                }
            }
            else {
                // Both spectra use a linear scale and the fixed mode value 255.
                SpectrumScales type = SpectrumScales.Linear;
                const byte mode = 255;
                var debugInfo = packet as DebugInfo;
                if (debugInfo != null) {
                    Plot._DataSources[SignalDataSourceName].Clear();
                    // Each point from GetFft goes straight into the signal trace, and the plot is
                    // refreshed once after the whole spectrum has been added.
                    foreach (Point<double, double> point in debugInfo.GetFft(
                        WindowFunc, mode, type)) {
                        Plot.AddPoint(SignalDataSourceName, point.X, point.Y);
                    }
                    Plot.Update();
                }
                var debugInfo1 = packet as DebugInfo1;
                if (debugInfo1 != null) {
                    Plot._DataSources[NoiseDataSourceName].Clear();
                    foreach (Point<double, double> point in debugInfo1.GetFft(
                        WindowFunc, mode, type)) {
                        Plot.AddPoint(NoiseDataSourceName, point.X, point.Y);
                    }
                    Plot.Update();
                }
            }
        }
    }
}
