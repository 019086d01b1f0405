/*
 * Turns a sample stream into a two-dimensional spectrum for display and reads single lines out of
 * it. Handle cuts the samples into overlapping windows of FFTSize points spaced FFTStep apart and
 * applies Offset. It passes the windows to FFTHelper.Calculate with WindowFunction, Divider and
 * Scale, then stores the result in Data. XStep and YStep map the MinX/MaxX and MinY/MaxY bounds
 * onto Data's first and second dimension, and the slice methods use them to convert between axis
 * values and indices. Until Handle succeeds, Data is the constructor's 10 by 10 array of zeros.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using HUDP.Processing.FFT;
using HUDPClient.Helpers;
using OxyPlot;
using WindowFunctions = HUDP.Processing.FFT.WindowFunctions;

namespace HUDPClient.ViewModels.Clients.Devices.Dps9A
{
    /// <summary>
    /// Spectrum provider view-model
    /// </summary>
    public class SpecProviderViewModel : NotifyPropertyChanged
    {
        #region defaults

        /// <summary>
        /// Window function
        /// </summary>
        private WindowFunctions _windowFunction = WindowFunctions.None;

        /// <summary>
        /// output divider
        /// </summary>
        private double _divider = 1;

        /// <summary>
        /// Amplitude scale
        /// </summary>
        private SpectrumScales _scale = SpectrumScales.Linear;

        /// <summary>
        /// FFT buffer size
        /// </summary>
        private int _fftSize = 512;

        /// <summary>
        /// Step for timeFFT calculations
        /// </summary>
        private int _fftStep = 1;

        /// <summary>
        /// Max X axis value
        /// </summary>
        private double _maxX = 1;
        /// <summary>
        /// Max Y axis value
        /// </summary>
        private double _maxY = 1;

        #endregion


        /// <summary>
        /// Power-of-two sizes offered for selection; the FFTSize setter does not restrict itself to
        /// this list.
        /// </summary>
        public int[] FFTSizes { get; } =
        {
            32, 64, 128, 256, 512, 1024, 2048, 4096, 8192
        };

        /// <summary>
        /// Window function
        /// </summary>
        public WindowFunctions WindowFunction
        {
            get { return _windowFunction; }
            set
            {
                _windowFunction = value;
                RaisePropertyChanged("WindowFunction");
            }
        }

        /// <summary>
        /// All possible window functions
        /// </summary>
        public WindowFunctions[] AllWindowFunctions
        {
            // Each read builds a new array holding every value of the enum.
            get { return (WindowFunctions[])Enum.GetValues(typeof(WindowFunctions)); }
        }

        /// <summary>
        /// Output divider
        /// </summary>
        public double Divider
        {
            get { return _divider; }
            set
            {
                _divider = value;

                RaisePropertyChanged("Divider");
            }
        }

        /// <summary>
        /// amplitude scale
        /// </summary>
        public SpectrumScales Scale
        {
            get { return _scale; }
            set
            {
                _scale = value;

                RaisePropertyChanged("Scale");
            }
        }

        /// <summary>
        /// FFT buffer size
        /// </summary>
        public int FFTSize
        {
            get { return _fftSize; }
            set
            {
                _fftSize = value;

                RaisePropertyChanged("FFTSize");
            }
        }

        /// <summary>
        /// Step for timeFFT calculations
        /// </summary>
        public int FFTStep
        {
            get { return _fftStep; }
            set
            {
                _fftStep = value;

                RaisePropertyChanged("FFTStep");
            }
        }

        private double _offset;

        /// <summary>
        /// When true, Handle overwrites Offset from each non-empty input before windowing.
        /// </summary>
        private bool _isAutoOffset;

        public bool IsAutoOffset
        {
            get { return _isAutoOffset; }
            set
            {
                _isAutoOffset = value;
                RaisePropertyChanged("IsAutoOffset");
            }
        }

        public double Offset
        {
            get { return _offset;}
            set
            {
                _offset = value;
                RaisePropertyChanged("Offset");
            }
        }

        public double MinX
        {
            get { return _minX; }
            set
            {
                // Equal values return early, so assigning the current bound raises no
                // PropertyChanged; the non-axis setters above raise it on every assignment.
                if (_minX == value)
                    return;

                _minX = value;
                RaisePropertyChanged("MinX");
            }
        }

        public double MaxX
        {
            get { return _maxX; }
            set
            {
                if (_maxX == value)
                    return;

                _maxX = value;
                RaisePropertyChanged("MaxX");
            }
        }

        public double MinY
        {
            get { return _minY; }
            set
            {
                if (_minY == value)
                    return;

                _minY = value;
                RaisePropertyChanged("MinY");
            }
        }

        public double MaxY
        {
            get { return _maxY; }
            set
            {
                if (_maxY == value)
                    return;

                _maxY = value;
                RaisePropertyChanged("MaxY");
            }
        }

        private double _minX;
        private double _minY;

        public double[,] Data
        {
            get { return _data; }

            private set
            {
                _data = value;
                RaisePropertyChanged("Data");
            }
        }

        private double[,] _data;

        public double CurrentHSpecSliceY
        {
            get { return _currentHSpecSliceY; }
            set {
                // Snaps the value to the nearest whole multiple of YStep, counted from zero, and
                // clamps that index to Data's second dimension. With YStep 1/9 and upper bound 9,
                // an input of 0.5 gives index 4.5, which rounds to 4 (banker's rounding) and
                // stores 4/9.
                double idx = Math.Round(value/YStep);
                if(idx<0)
                    idx = 0;
                if (idx > Data.GetUpperBound(1))
                    idx = Data.GetUpperBound(1);

                _currentHSpecSliceY = idx*YStep;
                RaisePropertyChanged("CurrentHSpecSliceY");
            }
        }

        private double _currentHSpecSliceY;

        /// <summary>
        /// Divides the Y range by the last index, so index 0 maps to MinY's offset and the last
        /// index spans the full range; with 0..1 and a 10-column Data, YStep is 1/9.
        /// </summary>
        public double YStep => (MaxY - MinY) / Data.GetUpperBound(1);

        /// <summary>
        /// Same scheme along Data's first dimension; GetHorizontalSpectrumLine relies on it so the
        /// last point lands on MaxX.
        /// </summary>
        public double XStep => (MaxX-MinX) / Data.GetUpperBound(0);

        public SpecProviderViewModel()
        {
            _data = new double[10, 10];

            PropertyChanged += SpecProviderViewModel_PropertyChanged;
        }

        private void SpecProviderViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
           
        }

        public double[,] Handle(List<double> data)
        {
            // The offset becomes the negated mean of all samples, with NaN counted as zero but
            // still included in the count. An empty list leaves the offset as it is.
            if (IsAutoOffset && data.Count > 0)
                Offset = - data.Average(d => double.IsNaN(d) ? 0 : d);

            //process
            var arrays = new List<double[]>();
            // Windows start at every FFTStep-th sample while a full FFTSize block still fits, so
            // FFTStep must be at least 1 for the loop to advance. With 1000 samples, size 512 and
            // step 256, starts are 0 and 256 only; with step 1 there are 489 windows.
            for (int i = 0; i <= data.Count - FFTSize; i += FFTStep)
            {
                var buf = new double[FFTSize];
                for (int j = 0; j < buf.Length; j++)
                {
                    // NaN samples become zero and skip the offset, so gaps add no DC shift.
                    if (double.IsNaN(data[i + j]))
                        buf[j] = 0;
                    else
                        buf[j] = data[i + j]+Offset;
                }
                arrays.Add(buf);
            }

            Debug.WriteLine(arrays.Count);

            // Input shorter than FFTSize yields no windows; null is returned and Data keeps its
            // previous spectrum.
            if (arrays.Count == 0)
                return null;


            var res = FFTHelper.Calculate(arrays.ToArray(), WindowFunction, Divider, Scale);


            // The column count is taken from the first result row, so every row is assumed to be
            // at least that long.
            var spectrum = new double[res.Length, res[0].Length];
            for (int i = 0; i <= spectrum.GetUpperBound(0); i++)
            {
                for (int j = 0; j <= spectrum.GetUpperBound(1); j++)
                    spectrum[i, j] = res[i][j];
            }

            Data = spectrum;
            // Re-assigning the slice position re-runs the setter so it is clamped to the new
            // Data's second dimension and views are notified.
            CurrentHSpecSliceY = _currentHSpecSliceY;

            return Data;
        }

        public List<DataPoint> GetCurrentHSpecSlice()
        {
            return GetHSpecSlice(CurrentHSpecSliceY);
        }

        public List<DataPoint> GetHSpecSlice(double y)
        {
            // Converts an axis value to a column index; out-of-range results are clamped in
            // InternalGetHorizontalSpectrumLine.
            int idx =(int) Math.Round(y / YStep);
            return GetHorizontalSpectrumLine(idx);
        } 

        private List<DataPoint> GetHorizontalSpectrumLine(int idx)
        {
            var pts = new List<DataPoint>();

            var spec = InternalGetHorizontalSpectrumLine(idx);
            var step = XStep;

            for (int i = 0; i < spec.Length; i++)
            {
                // X positions run from MinX in XStep increments; with 489 rows the step is (MaxX -
                // MinX) / 488.
                pts.Add(new DataPoint(MinX + i * step, spec[i]));
            }
            return pts;
        }

        private double[] InternalGetHorizontalSpectrumLine(int idx)
        {
            // A Data with fewer than two entries in either dimension gives an empty line, which
            // also keeps XStep and YStep from dividing by zero here.
            if (Data == null || !(Data.GetUpperBound(0) > 0) || !(Data.GetUpperBound(1) > 0))
                return new double[0];


            if (idx < 0) idx = 0;
            if (idx > Data.GetUpperBound(1)) idx = Data.GetUpperBound(1);

            // One value per entry of the first dimension, taken from the chosen column of the
            // second.
            var arr = new double[Data.GetUpperBound(0) + 1];

            for (int i = 0; i < arr.Length; i++)
                arr[i] = Data[i, idx];

            return arr;
        }
    }
}
