/*
 * Scrolling 30-second plot of two filtered bands for one device channel, with markers on values
 * flagged as out of bounds. Setting Channel builds the axes and two fixed-step data sources once.
 * After that, each 4-channel S32 DeviceData packet appends its two matching channels and redraws
 * the plot. Packets that arrive before initialisation are dropped.
 */
using System;
using System.Windows;
using HUDP.Common.Packets;
using HUDP.Common.Packets.Devices.SKG_1;
using HUDP.Common.Packets.Signals;
using HUDPClient.Properties;
using HUDPClient.ViewModels.Plots;
using OxyPlot.Axes;
using OxyPlot.Series;

namespace HUDPClient.Views.Devices.SKG
{
    /// <summary>
    /// Interaction logic for FilteredSignalPlotView.xaml
    /// </summary>
    public partial class FilteredSignalPlotView
    {
        /// <summary>
        /// X spans from -30 to 0, which the label formatter reads as seconds.
        /// </summary>
        private const double SecondsRange = 30;
        private const double XMin = -SecondsRange;
        private const double XMax = 0;

        private volatile bool _isInitialized;
        private byte _channel;

        /// <summary>
        /// The default of -1 does not raise the callback. Only an assigned value triggers
        /// Initialize, and that value is cast to byte there.
        /// </summary>
        public static readonly DependencyProperty ChannelProperty =
            DependencyProperty.Register("Channel", typeof (int), typeof (FilteredSignalPlotView),
                new UIPropertyMetadata(-1, ChannelPropertyChangedCallback));

        public int Channel {
            get { return (int) GetValue(ChannelProperty); }
            set { SetValue(ChannelProperty, value); }
        }

        private static void ChannelPropertyChangedCallback(
            DependencyObject obj, DependencyPropertyChangedEventArgs args) {
            var view = (FilteredSignalPlotView) obj;
            view.Initialize((byte)view.Channel);
        }

        public double YRange {
            get { return Plot.YAxis.Maximum; }
            set {
                Plot.YAxis.Maximum = value;
                // The new maximum is saved under this channel's index, so each channel keeps its
                // own Y range.
                Settings.Default.SKG_SignalPlotYRanges[_channel] = value;
                Plot.InvalidatePlot(true);
                RaisePropertyChanged("YRange");
            }
        }

        private bool _limitFrameRate;
        private int _signalPacketIdx;

        public FilteredSignalPlotView() {
            InitializeComponent();
        }

        public void Initialize(byte channel) {
            // Runs only once, so later Channel changes are ignored after the first initialisation.
            if (_isInitialized) return;
            _channel = channel;

            Plot.IsLegendVisible = false;
            Plot.XAxis.Minimum = XMin;
            Plot.XAxis.Maximum = XMax;
            Plot.YAxis.Minimum = 0;
            YRange = Settings.Default.SKG_SignalPlotYRanges[_channel];
            // The sign is added by hand because custom TimeSpan formats do not print it. For
            // example, -45 becomes "-45с" and -90 becomes "-1м 30с".
            Plot.XAxis.LabelFormatter = d => {
                var ts = TimeSpan.FromSeconds(d);
                var f = Math.Abs(d) < 60 ? @"s\c" : @"m\м\ s\c";
                if (d < 0) f = @"\-" + f;
                return ts.ToString(f);
            };

            for (byte i = 0; i < 2; i++) {
                var dataSourceId = GetDataSourceId(typeof(DeviceData), _channel, i);

                // BAND
                var bandSeries = new LineSeries {
                    Title = SKGFilteredSignal.GetBandName(_channel, i),
                    StrokeThickness = 1.3,
                    Color = Plot.Colors[i]
                };

                // MARKER
                var overLimSeries = new ScatterSeries {
                    Title = "зашкал (" + SKGFilteredSignal.GetBandName(_channel, i) + ")",
                    MarkerStrokeThickness = 0,
                    MarkerType = OxyPlot.MarkerType.Circle,
                    MarkerFill = Plot.Colors[i] };

                // Each band gets a source with a 0.125 step over the X range, plus a scatter
                // series for over-limit markers, both in the band's colour.
                var dataSource = new FixedStepPointDataSourceWithMarker(
                    dataSourceId, Plot, bandSeries, .125, XMin, XMax,
                    overLimSeries);
                Plot.AddDataSource(dataSource);
            }

            _isInitialized = true;
        }

        protected override void Device_AsyncPacketReceived(object sender, Packet packet) {
            if (!_isInitialized)
                return;

            var signalsPacket = packet as DeviceData;
            if (signalsPacket != null && signalsPacket.DataType == HUDP.Common.Packets.Signals.DeviceDataTypes.S32 &&
                signalsPacket.ChannelCount == 4) {
                for (byte i = 0; i < 2; i++)
                {
                    // The bands of channel N sit at packet channels 2N and 2N+1. For channel 1
                    // that means channels 2 and 3.
                    var newValues = signalsPacket.GetChannel((byte) (_channel*2 + i));
                    foreach (var d in newValues) {
                        Plot.AddValue(
                            GetDataSourceId(signalsPacket.Unit, signalsPacket.Command, _channel, i),
                            d,
                            SKGFilteredSignal.IsValueOutOfBounds((ushort) d));
                    }
                }

                Plot.Update();
            }
        }
    }
}
