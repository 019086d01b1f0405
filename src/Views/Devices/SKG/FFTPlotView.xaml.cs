/*
 * Draws a two-series stem spectrum of device data on a logarithmic Y axis. Once both Channel and
 * DataSet are set, the view builds its axes and one stem series per channel, each fed by a point
 * source keyed through GetDataSourceId. Each later two-channel Int16 DeviceData packet clears
 * those sources and refills them with one stem per sample at evenly spaced frequencies. The Y
 * range is read from application settings, and edits to it are written back there.
 */
using System.Linq;
using System.Windows;
using HUDP.Common.Packets.Signals;
using HUDPClient.Properties;
using HUDPClient.ViewModels.Plots;
using OxyPlot.Axes;
using OxyPlot.Series;

namespace HUDPClient.Views.Devices.SKG
{
    public partial class FFTPlotView
    {
        /// <summary>
        /// Both properties default to int.MinValue as an unset marker; the shared callback waits
        /// until neither of them holds it.
        /// </summary>
        public static readonly DependencyProperty ChannelProperty = DependencyProperty.Register(
            "Channel", typeof(int), typeof(FFTPlotView), new UIPropertyMetadata(int.MinValue, PropertyChangedCallback));

        public static readonly DependencyProperty DataSetProperty = DependencyProperty.Register(
            "DataSet", typeof(int), typeof(FFTPlotView), new UIPropertyMetadata(int.MinValue, PropertyChangedCallback));

        /// <summary>
        /// Set only at the end of Initialize, so packets that arrive before the data sources exist
        /// are dropped; volatile, so a read on another thread sees that write.
        /// </summary>
        private volatile bool _isInitialized;
        private byte _channel;
        private int _dataSet;

        private const int ChannelsCount = 2;
        /// <summary>
        /// Frequency gap between neighbouring samples, also used as the X axis major step.
        /// </summary>
        private double _xStep = 3.125;

        public int Channel
        {
            get { return (int) GetValue(ChannelProperty); }
            set { SetValue(ChannelProperty, value); }
        }

        public int DataSet
        {
            get { return (int) GetValue(DataSetProperty); }
            set { SetValue(DataSetProperty, value); }
        }

        private static void PropertyChangedCallback(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var view = (FFTPlotView) obj;
            // Example: setting Channel to 0 first leaves DataSet at int.MinValue, so nothing
            // happens; setting DataSet to 1 afterwards calls Initialize(0, 1). Later changes reach
            // Initialize but return at its guard.
            if (view.Channel != int.MinValue &&
                view.DataSet != int.MinValue)
                view.Initialize(view.Channel, view.DataSet);
        }

        public double YMin
        {
            get { return Settings.Default.SKG_FFTPlotYRange[0]; }
            set
            {
                Settings.Default.SKG_FFTPlotYRange[0] = value;
                // Assumes the last axis is the logarithmic Y axis that Initialize adds.
                Plot.Axes.Last().Minimum = value;
                Plot.InvalidatePlot(true);
                RaisePropertyChanged("YMin");
            }
        }

        public double YMax
        {
            get { return Settings.Default.SKG_FFTPlotYRange[1]; }
            set
            {
                Settings.Default.SKG_FFTPlotYRange[1] = value;
                Plot.Axes.Last().Maximum = value;
                Plot.InvalidatePlot(true);
                RaisePropertyChanged("YMax");
            }
        }

        public FFTPlotView()
        {
            InitializeComponent();
        }

        public void Initialize(int channel, int dataSet)
        {
            if (_isInitialized)
                return;

            _channel = (byte) channel;
            _dataSet = dataSet;

            Plot.IsLegendVisible = false;

            // Инициализация осей.
            //Y
            Plot.Axes.Remove(Plot.YAxis);
            Plot.Axes.Add(new LogarithmicAxis
            {
                Position = AxisPosition.Left,
                MajorGridlineColor = OxyPlot.OxyColor.FromArgb(40, 0, 0, 139),
                MajorGridlineStyle = OxyPlot.LineStyle.Solid,
                MinorGridlineColor = OxyPlot.OxyColor.FromArgb(10, 0, 0, 139),
                MinorGridlineStyle = OxyPlot.LineStyle.Solid,
            });
            Plot.Axes.Last().Minimum = 1;
            // Assigning the stored range through the properties writes the same values back, and
            // also applies them to the new axis and notifies bindings.
            YMin = Settings.Default.SKG_FFTPlotYRange[0];
            YMax = Settings.Default.SKG_FFTPlotYRange[1];

            //X
            Plot.XAxis.MinorGridlineStyle = OxyPlot.LineStyle.None;
            Plot.XAxis.MinorTickSize = 0;
            Plot.XAxis.Title = "Частота";
            Plot.XAxis.Unit = "кГц";
            Plot.XAxis.MajorStep = _xStep;

            // Инициализация серии.
            var names = new[] {"Канал 1 - Сигнал", //0
                               "Канал 1 - Шум" //1
            };

            // Source IDs are built from the unit and command of DeviceData plus the index i,
            // matching the IDs that the packet handler builds again for each channel.
            for (byte i = 0; i < ChannelsCount; i++)
            {
                var series = new StemSeries
                {
                    Title = names[i],
                    StrokeThickness = 15,
                    Color = Plot.Colors[i],
                    Base = 1
                };

                Plot.AddDataSource(new PointSeries(GetDataSourceId(typeof (DeviceData), i),
                    Plot, series));
            }

            _isInitialized = true;
        }

        protected override void Device_AsyncPacketReceived(object sender, HUDP.Common.Packets.Packet packet)
        {
            if (!_isInitialized)
                return;

            var deviceData = packet as DeviceData;
            // Only packets with exactly two channels of Int16 samples are drawn; any other shape
            // is ignored and the previous spectrum stays on screen.
            if (deviceData != null && deviceData.ChannelCount == ChannelsCount &&
                deviceData.DataType == DeviceDataTypes.Int16)
            {
                for (byte channel = 0; channel < ChannelsCount; channel++)
                {
                    var dataSourceId = GetDataSourceId(typeof (DeviceData), channel);

                    // Each packet replaces the channel's points instead of adding to them.
                    Plot._DataSources[dataSourceId].Clear();

                    var frequency = 28.125;

                    // Для смещения линий.
                    {
                        var offset = 0.2;
                        // Channel 0 starts at 27.925 and channel 1 at 28.325, so their stems for
                        // the same frequency sit side by side instead of overlapping.
                        if (channel == 0)
                            frequency -= offset;
                        if (channel == 1 )
                            frequency += offset;
                    }

                    foreach (var value in deviceData.GetChannel(channel))
                    {
                        // A logarithmic axis cannot show zero, so one is added to each sample and
                        // a zero sample plots at 1, the stem base; the next point of channel 0
                        // sits at 27.925 + 3.125 = 31.05.
                        Plot.AddPoint(dataSourceId, frequency, value + 1);
                        frequency += _xStep;
                    }

                    Plot.Update();
                }
            }
        }
    }
}
