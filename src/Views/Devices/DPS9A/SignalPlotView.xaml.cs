/*
 * Shows a DPS-9A signal from the device in the DataContext as two channel traces, and feeds each
 * full frame to a spectrum provider shared by the spectrum and slice views. DeviceData packets are
 * gathered by sample index into one buffer. When a packet starts below the expected index, the
 * buffer is plotted and handed to the provider, then refilled. FFT settings are mirrored between
 * the provider and Settings.Default. A button sends the device a sample window, computed from
 * start and end times in microseconds, on a background task.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using HUDPClient.Properties;
using HUDPClient.ViewModels;
using HUDPClient.ViewModels.Clients.Devices;
using HUDPClient.ViewModels.Clients.Devices.Dps9A;
using HUDPClient.ViewModels.Plots;
using HUDP.Common.Clients;
using HUDP.Common.Packets;
using HUDP.Common.Packets.Common;
using HUDP.Common.Packets.Devices.DPS_9A;
using HUDP.Common.Packets.Signals;
using HUDP.Processing.FFT;
using OxyPlot;
using OxyPlot.Series;

namespace HUDPClient.Views.Devices.DPS9A
{
    /// <summary>
    /// Interaction logic for SignalPlotView.xaml
    /// </summary>
    public partial class SignalPlotView : UserControl, INotifyPropertyChanged
    {
        public SpecViewModel Spectrum { get; }

        public HSpecSliceViewModel HSpecSlice { get; }

        public SignalPlotView()
        {
            DataContextChanged += SignalPlotView_DataContextChanged;
            // The provider is built from saved settings before Spectrum and HSpecSlice are
            // created, because both take it in their constructors.
            FrameProvider = new SpecProviderViewModel { WindowFunction = Settings.Default.DPS9A_FFT_WindowFunction, Divider = Settings.Default.DPS9A_FFT_Divider, FFTSize = Settings.Default.DPS9A_FFT_Size,FFTStep = Settings.Default.DPS9A_FFT_Step, Offset = Settings.Default.DPS9A_FFT_Offset, IsAutoOffset = Settings.Default.DPS9A_FFT_IsAutoOffset, Scale = SpectrumScales.Logarithmic };
            FrameProvider.PropertyChanged += FrameProvider_PropertyChanged;

            Spectrum = new SpecViewModel(FrameProvider);
            HSpecSlice = new HSpecSliceViewModel(FrameProvider);

            InitializeComponent();

            Plot.YAxis.Minimum = 0;
            Plot.YAxis.Maximum = 4098;
            Plot.XAxis.Title = "Время (мкс)";
            Plot.IsLegendVisible = false;

            Plot.XAxis.IsZoomEnabled = false;
            Plot.XAxis.MinimumPadding = 0;
            Plot.XAxis.MaximumPadding = 0;

            // The series are keyed "0" and "1", the same strings that Device_AsyncPacketReceived
            // looks up with Channel.ToString().
            for (byte i = 0; i < 2; ++i)
            {
                var series = new LineSeries
                {
                    Title = $"Канал {i + 1}",
                    StrokeThickness = 1.3,
                    Color = Plot.Colors[i],
                };

                Plot.AddDataSource(new PointSeries(i.ToString(), Plot, series));
            }

            RibbonViewModel.Instance.Attach(this);
        }

        private void FrameProvider_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Offset is forwarded, so controls bound to this view's Offset refresh when the
            // provider changes that value itself.
            if (e.PropertyName == "Offset")
            {
                RaisePropertyChanged("Offset");
            }
        }

        private void SignalPlotView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A DataContext that is not a DeviceViewModel is ignored and the current device stays
            // attached. Otherwise the old device's handlers are detached before the new device is
            // taken.
            var deviceViewModel = DataContext as DeviceViewModel;
            if (deviceViewModel != null)
            {
                if (Device != null)
                {
                    Device.UnderlyingClient.StateChanged -= UnderlyingClient_StateChanged;
                    Device.AsyncPacketReceived -= Device_AsyncPacketReceived;
                }
                Device = deviceViewModel;
                OnDeviceAttached();
            }
        }

        #region settings

        
        public SpecProviderViewModel FrameProvider
        {
            get { return _frameProvider; }
            set
            {
                _frameProvider = value;
                RaisePropertyChanged("FrameProvider");
            }
        }

        public DeviceData LastPacket
        {
            get { return _lastPacket; }
            set
            {
                _lastPacket = value;
                RaisePropertyChanged("LastPacket");
            }
        }


        /// <summary>
        /// Each setting here writes to both the provider and Settings.Default, so a view created
        /// later starts from the value last set.
        /// </summary>
        public WindowFunctions WindowFunction
        {
            get { return FrameProvider.WindowFunction; }
            set
            {
                FrameProvider.WindowFunction = value;
                Settings.Default.DPS9A_FFT_WindowFunction = value;
            }
        }

        public double Divider
        {
            get { return FrameProvider.Divider; }
            set
            {
                FrameProvider.Divider = value;
                Settings.Default.DPS9A_FFT_Divider = value;
            }
        }

        public int FFTSize
        {
            get { return FrameProvider.FFTSize; }
            set
            {

                FrameProvider.FFTSize = value;
                Settings.Default.DPS9A_FFT_Size = value;
            }
        }

        public int FFTStep
        {
            get { return FrameProvider.FFTStep; }
            set
            {

                FrameProvider.FFTStep = value;
                Settings.Default.DPS9A_FFT_Step = value;
            }
        }

        public bool IsAutoOffset
        {
            get { return FrameProvider.IsAutoOffset; }
            set
            {
                FrameProvider.IsAutoOffset = value;
                Settings.Default.DPS9A_FFT_IsAutoOffset = value;
            }
        }

        public double Offset
        {
            get { return FrameProvider.Offset; }
            set
            {
                FrameProvider.Offset = value;
                Settings.Default.DPS9A_FFT_Offset = value;
            }
        }

        #endregion settings


        protected DeviceViewModel Device;

        #region data         

        private SpecProviderViewModel _frameProvider;
        private DeviceData _lastPacket;

        #endregion data

        #region on device attached

        private int _expectedIdx = 0;
        private readonly List<double> _values = new List<double>();
        private double _xAxisOffset = 50;

        public CommonPlotViewModel Plot { get; } =
            new CommonPlotViewModel();

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                var newPropertyChangedEventArgs = new PropertyChangedEventArgs(propertyName);
                handler(this, newPropertyChangedEventArgs);
            }
        }

        private void OnDeviceAttached()
        {
            // The handlers of a device attached before were removed when the DataContext changed;
            // the packet handler is also removed first so it is never registered twice.
            Device.UnderlyingClient.StateChanged += UnderlyingClient_StateChanged;

            Device.AsyncPacketReceived -= Device_AsyncPacketReceived;
            Device.AsyncPacketReceived += Device_AsyncPacketReceived;
        }

        private void UnderlyingClient_StateChanged(object sender, ClientStates state)
        {
            // On disconnect, the provider's current values are copied back to settings, which also
            // covers changes made on the provider directly rather than through these properties.
            if (state == ClientStates.Disconnected)
            {
                Settings.Default.DPS9A_FFT_WindowFunction = FrameProvider.WindowFunction;
                Settings.Default.DPS9A_FFT_Divider = FrameProvider.Divider;
                Settings.Default.DPS9A_FFT_Size = FrameProvider.FFTSize;
                Settings.Default.DPS9A_FFT_Step = FrameProvider.FFTStep;
                Settings.Default.DPS9A_FFT_Offset = FrameProvider.Offset;
                Settings.Default.DPS9A_FFT_IsAutoOffset = FrameProvider.IsAutoOffset;

            }
        }


        private void Device_AsyncPacketReceived(object sender, Packet packet)
        {
            var devicedata = packet as DeviceData;

            if (devicedata == null)
                return;

            // The first packet received sends the saved sample window to the device at once.
            if (LastPacket == null)
            {
                LastPacket = devicedata;
                Button_Click(null, null);
            }
            else
            {
                LastPacket = devicedata;
            }

            // One buffer and one expected index serve packets from both channels. A full frame is
            // drawn on the series of the packet that starts the next frame.
            var series = (PointSeries)Plot._DataSources[devicedata.Channel.ToString()];

            // A packet that starts below the next expected index begins a new frame, so the
            // buffered samples form a complete one. startIdx recovers the index of the first
            // buffered sample: an expected index of 1000 with 1000 buffered values gives 0.
            if (_expectedIdx > devicedata.FirstValueIndex)
            {
                var startIdx = _expectedIdx - _values.Count;

                var dataPoints = new List<DataPoint>();

                // X is in microseconds: with XAxisOffset 50 and a ValueStep of 1e-6 s, sample 10
                // lands at 50 + 10 * 1e-6 * 1e6 = 60.
                foreach (var value in _values)
                    dataPoints.Add(new DataPoint(
                        Settings.Default.DPS9A_Signal_XAxisOffset + startIdx++ * devicedata.ValueStep * 1e6,
                        value));

                // MaxY is half the sample rate, the highest frequency a sampled signal can
                // represent. MinX and MaxX give the provider the time span of the frame.
                FrameProvider.MaxY = devicedata.SampleRate / 2.0;
                FrameProvider.MinX = dataPoints[0].X;
                FrameProvider.MaxX = dataPoints[dataPoints.Count - 1].X;

                series.Clear();
                series.Add(dataPoints);
                Plot.Update();

                // The provider gets the frame before the buffer is cleared for the next one.
                FrameProvider.Handle(_values);
                _values.Clear();
            }
            else
                // Each lost sample gets a NaN, so the gathered samples keep their indices.
                for (var i = _expectedIdx; i < devicedata.FirstValueIndex; i++)
                    _values.Add(Double.NaN);


            // Afterwards _expectedIdx points one past the packet's last sample: a start index of
            // 200 with 50 values leaves 250. A packet that starts exactly there is appended with
            // no gap and no NaNs.
            _expectedIdx = devicedata.FirstValueIndex;
            foreach (var item in devicedata.DoubleData)
            {
                _values.Add(item);
                _expectedIdx++;
            }
        }

        #endregion

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (LastPacket == null)
                return;

            var start = Settings.Default.DPS9A_Signal_Start;
            var end =  Settings.Default.DPS9A_Signal_End;
            var xaxisOffset =  Settings.Default.DPS9A_Signal_XAxisOffset;

            if (start < xaxisOffset || end < start)
            {
                MessageBoxWindow.ShowError("Параметр команды задан неверно.");
                return;
            }

            // Times in microseconds become sample counts. With start 150, offset 50 and ValueStep
            // 1e-6, the first index is 100; an end of 350 gives 200 samples. The cast to uint
            // drops any partial sample.
            var firstSampleIdx = (uint)((start - xaxisOffset) / 1e6 / LastPacket.ValueStep);
            var samplesCount = (uint)((end - start) / 1e6 / LastPacket.ValueStep);

            // Send runs off the UI thread. Any reply other than a successful Acknowledge is shown
            // as an error; a missing or non-Acknowledge reply gets the generic message.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    var ack =
                        Device.Send(
                            new Dps9ASetPulseViewWindow()
                            {
                                FirstSampleIdx = firstSampleIdx,
                                SamplesCount = samplesCount,
                                Average = Settings.Default.DPS9A_Signal_Averaging,
                                Filter = Settings.Default.DPS9A_Signal_Filter,
                            }) as Acknowledge;

                    if (ack == null)
                        MessageBoxWindow.ShowError("Ошибка");
                    else if (ack.Result != AcknowledgeResults.Success)
                        MessageBoxWindow.ShowError(ack.ToString());
                }
                catch (Exception exc)
                {
                    MessageBoxWindow.ShowError(exc.Message);
                }
            });
        }

        private void userControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Stops plotting while the view is unloaded. OnDeviceAttached adds the handler back
            // the next time the DataContext changes to a device.
            Device.AsyncPacketReceived -= Device_AsyncPacketReceived;
        }

        private void PlotView_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            Spectrum.OnMouseWheel(sender, e);
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // Start and end both equal the offset, so the command asks for first index 0 and 0
            // samples.
            Settings.Default.DPS9A_Signal_Start = Settings.Default.DPS9A_Signal_XAxisOffset;
            Settings.Default.DPS9A_Signal_End = Settings.Default.DPS9A_Signal_XAxisOffset;
            Button_Click(null, null);
        }
    }
}
