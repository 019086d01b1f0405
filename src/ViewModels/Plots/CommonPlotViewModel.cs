/*
 * A PlotModel with one linear X axis and one linear Y axis that hosts series view models keyed by
 * string id, and exposes the X view as bindable scrollbar properties. Series are kept in a sorted
 * dictionary and inserted into Series at the matching sorted position under SyncRoot, while the
 * observable DataSources list mirrors them on the UI dispatcher. Data is pushed in through
 * AddValue and AddPoint, and Update asks every source to rebuild its points before redrawing.
 * After each render the Updated handler compares the axis ranges with the last seen ones and, when
 * they moved, raises the scrollbar notifications and ViewportChanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;

namespace HUDPClient.ViewModels.Plots
{
    public class CommonPlotViewModel : PlotModel, INotifyPropertyChanged
    {
        public LinearAxis XAxis { get; }
        public LinearAxis YAxis { get; }
        /// <summary>
        /// Setting XMaxRange caps how wide the X view may be and immediately re-clamps the view
        /// from the current left edge to that width.
        /// </summary>
        public double XMaxRange { get { return XAxis.MaximumRange; } set { XAxis.MaximumRange = value; SetAxisViewRange(XAxis, XAxis.ActualMinimum, XAxis.MaximumRange); RaisePropertyChanged("XMaxRange"); } }

        public double YMin { get { return YAxis.ActualMinimum; } }
        public double YMax { get { return YAxis.ActualMaximum; } }
        public double XMin { get { return XAxis.ActualMinimum; } }
        public double XMax { get { return XAxis.ActualMaximum; } }

        public double ScrollBarMin { get { return XAxis.AbsoluteMinimum; } }
        /// <summary>
        /// Largest left edge that still fits the view: absolute range 0..100 with a 20-wide view
        /// gives 80.
        /// </summary>
        public double ScrollBarMax { get { return XAxis.AbsoluteMaximum - (XMax - XMin); } }
        /// <summary>
        /// Adding Offset before Transform cancels the axis offset, so step is |delta| in screen
        /// units, which Pan expects; positive delta pans by -step to move the left edge up by
        /// delta.
        /// </summary>
        public double ScrollBarValue { get { return XMin; } set { var delta = value - XMin; var step = XAxis.Offset + Math.Abs(delta); step = XAxis.Transform(step); if (delta > 0) XAxis.Pan(-step); if (delta < 0) XAxis.Pan(step); InvalidatePlot(true); RaisePropertyChanged("ScrollBarValue"); } }
        public double ScrollBarViewportSize { get { return XMax - XMin; } }
        public double ScrollBarSmallChange { get { return ScrollBarViewportSize * 0.1; } }
        public double ScrollBarLargeChange { get { return ScrollBarViewportSize * 0.5; } }

        /// <summary>
        /// Series palette; GetColor wraps indexes past the end, so with these 25 entries index 25
        /// reuses Blue.
        /// </summary>
        public readonly List<OxyColor> Colors = new List<OxyColor>
        {
            OxyColors.Blue,
            OxyColors.Red,
            OxyColors.Green,
            OxyColors.Black,
            OxyColors.Purple,
            OxyColors.Brown,
            OxyColors.DarkRed,
            OxyColors.DeepPink,
            OxyColors.Aqua,
            OxyColors.Chocolate,
            OxyColors.DarkBlue,
            OxyColors.Coral,
            OxyColors.Crimson,
            OxyColors.Chartreuse,
            OxyColors.DarkGoldenrod,
            OxyColors.DarkGreen,
            OxyColors.DarkKhaki,
            OxyColors.Tomato,
            OxyColors.BlueViolet,
            OxyColors.Aquamarine,
            OxyColors.BurlyWood,
            OxyColors.CornflowerBlue,
            OxyColors.Cyan,
            OxyColors.DarkCyan,
            OxyColors.Magenta
        };

        /// <summary>
        /// UI-bound mirror of _DataSources; it is changed only on the dispatcher thread.
        /// </summary>
        public ObservableCollection<SeriesViewModel> DataSources { get; } = new ObservableCollection<SeriesViewModel>();
        /// <summary>
        /// Id-to-series map that decides lookups and, through its sorted key order, where each
        /// series goes in Series.
        /// </summary>
        public SortedDictionary<string, SeriesViewModel> _DataSources { get; } = new SortedDictionary<string, SeriesViewModel>();
        
        public CommonPlotViewModel()
        {
            LegendPosition = LegendPosition.TopLeft;
            LegendBackground = OxyColor.FromArgb(200, 255, 255, 255);
            LegendFontSize = 11;

            XAxis = new LinearAxis
            {
                Position = AxisPosition.Bottom,
                MajorGridlineColor = OxyColor.FromArgb(40, 0, 0, 139),
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineColor = OxyColor.FromArgb(10, 0, 0, 139),
                MinorGridlineStyle = LineStyle.Solid
            };
            Axes.Add(XAxis);
            YAxis = new LinearAxis
            {
                Position = AxisPosition.Left,
                MajorGridlineColor = OxyColor.FromArgb(40, 0, 0, 139),
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineColor = OxyColor.FromArgb(10, 0, 0, 139),
                MinorGridlineStyle = LineStyle.Solid
            };
            Axes.Add(YAxis);

            Updated += CommonPlotViewModel_Updated;
        }

        #region Right-button zoom hack
        /// <summary>
        /// Left and right presses are swapped before OxyPlot handles them, so each button gets the
        /// other's default action.
        /// </summary>
        protected override void OnMouseDown(object sender, OxyMouseDownEventArgs e)
        {
            if (e.ChangedButton == OxyMouseButton.Left)
                e.ChangedButton = OxyMouseButton.Right;
            else if (e.ChangedButton == OxyMouseButton.Right)
                e.ChangedButton = OxyMouseButton.Left;

            base.OnMouseDown(sender, e);
        }
        #endregion

        public event EventHandler<ViewportChangedEventArgs> ViewportChanged;
        void OnViewportChanged(ViewportChangedEventArgs e) => ViewportChanged?.Invoke(this, e);

        /// <summary>
        /// Axis ranges seen at the previous Updated event; they start at 0, so the first render
        /// with a nonzero range counts as a change.
        /// </summary>
        double _xMin, _xMax;
        double _yMin, _yMax;

        int _idx;
        /// <summary>
        /// Runs after each plot update; the stored ranges are refreshed before the early return, so
        /// ViewportChanged fires only when a range actually moved.
        /// </summary>
        private void CommonPlotViewModel_Updated(object sender, EventArgs e)
        {
            var args = new ViewportChangedEventArgs();

            if (_xMin != XMin || _xMax != XMax)
                args.XAxisChanged = true;

            if (_yMin != YMin || _yMax != YMax)
                args.YAxisChanged = true;

            _xMin = XMin;
            _xMax = XMax;
            _yMin = YMin;
            _yMax = YMax;


            if (!args.XAxisChanged && !args.YAxisChanged)
                return;

            Debug.WriteLine("UPDATED " + _idx++);

            // Only X changes raise these, since every scrollbar property is derived from the X
            // axis.
            if (args.XAxisChanged)
            {
                RaisePropertyChanged("ScrollBarMin");
                RaisePropertyChanged("ScrollBarMax");
                RaisePropertyChanged("ScrollBarViewportSize");
                RaisePropertyChanged("ScrollBarValue");
                RaisePropertyChanged("ScrollBarSmallChange");
                RaisePropertyChanged("ScrollBarLargeChange");
            }

            OnViewportChanged(args);
        }

        /// <summary>
        /// With addMarker the series must be FixedStepPointDataSourceWithMarker, otherwise any
        /// IndexedDataSource; other types throw InvalidCastException and unknown ids throw
        /// InvalidOperationException.
        /// </summary>
        public void AddValue(string id, double value, bool addMarker)
        {
            SeriesViewModel series;
            if (_DataSources.TryGetValue(id, out series))
            {
                if (addMarker)
                ((FixedStepPointDataSourceWithMarker)series).Add(value, addMarker);
                else
                ((IndexedDataSource)series).Add(value);
            }
            else
                throw new InvalidOperationException();
        }

        public void AddPoint(string id, double x, double y)
        {
            SeriesViewModel series;
            if (_DataSources.TryGetValue(id, out series))
            {
                ((PointSeries)series).Add(x, y);
            }
            else
                throw new InvalidOperationException();
        }

        /// <summary>
        /// y is converted to double for a PointSeries and passed unchanged to a MarkerSeries; any
        /// other series type ignores the call.
        /// </summary>
        public void AddPoint(string id, double x, object y)
        {
            SeriesViewModel series;
            if (_DataSources.TryGetValue(id, out series))
            {
                if (series is PointSeries asPointSeries)
                    asPointSeries.Add(x, (double)Convert.ChangeType(y, typeof(double)));

                if (series is MarkerSeries asMarkerSeries)
                    asMarkerSeries.Add(x, y);
            }
            else
                throw new InvalidOperationException();
        }

        public OxyColor GetColor(int colorIndex)
        {
            return Colors[colorIndex % Colors.Count];
        }

        /// <summary>
        /// resetView jumps to the absolute minimum at the widest allowed view; otherwise the
        /// current view is kept but clamped into the new limits.
        /// </summary>
        public void SetAbsoluteXRange(double xMin, double xMax, bool resetView)
        {
            XAxis.AbsoluteMinimum = xMin;
            XAxis.AbsoluteMaximum = xMax;

            if (resetView)
                SetAxisViewRange(XAxis, XAxis.AbsoluteMinimum, XAxis.MaximumRange);
            else
                SetAxisViewRange(XAxis, XAxis.ActualMinimum, XAxis.ActualMaximum - XAxis.ActualMinimum);
        }

        public void SetAbsoluteYRange(double yMin, double yMax)
        {
            YAxis.AbsoluteMinimum = yMin;
            YAxis.AbsoluteMaximum = yMax;

            // The Y view always shows the full absolute range.
            SetAxisViewRange(YAxis, YAxis.AbsoluteMinimum, YAxis.AbsoluteMaximum - YAxis.AbsoluteMinimum);
        }

        /// <summary>
        /// Reset clears any user zoom or pan first so the explicit Minimum and Maximum take effect.
        /// The width is capped at the absolute span and min is shifted to keep min+range inside:
        /// absolute 0..100, min 90, range 30 gives 70..100.
        /// </summary>
        private void SetAxisViewRange(LinearAxis axis, double min, double range)
        {
            axis.Reset();
            range = Math.Min(range, axis.AbsoluteMaximum - axis.AbsoluteMinimum);

            if (min < axis.AbsoluteMinimum)
                min = axis.AbsoluteMinimum;
            else if (min > axis.AbsoluteMaximum - range)
                min = axis.AbsoluteMaximum - range;
            
            axis.Minimum = min;
            axis.Maximum = min + range;
            InvalidatePlot(true);
        }

        /// <summary>
        /// Sets the view directly, without the clamping SetAxisViewRange applies.
        /// </summary>
        public void SetXRange(double xMin, double xMax)
        {
            XAxis.Minimum = xMin;
            XAxis.Maximum = xMax;

            InvalidatePlot(true);
        }

        /// <summary>
        /// Duplicate ids throw before anything changes. Counting keys below the new id gives its
        /// sorted position, so existing ids "a" and "c" put a new "b" at index 1.
        /// </summary>
        public void AddDataSource(SeriesViewModel newDs)
        {
            if (_DataSources.ContainsKey(newDs.Id))
                throw new InvalidOperationException();

            lock (SyncRoot)
            {
                var index = 0;

                foreach (var item in _DataSources)
                {
                    if (item.Key.CompareTo(newDs.Id) < 0) index++;
                    else break;
                }

                Series.Insert(index, newDs.Line);
                _DataSources.Add(newDs.Id, newDs);
            }

            // DataSources is UI-bound, so calls from other threads are marshalled to the
            // dispatcher synchronously.
            if (!Application.Current.Dispatcher.CheckAccess())
                Application.Current.Dispatcher.Invoke(new Action(() => DataSources.Add(newDs)));
            else
                DataSources.Add(newDs);
        }

        /// <summary>
        /// Rebuilding and redrawing happen under SyncRoot, the same lock the Add methods take.
        /// </summary>
        public void Update()
        {
            lock (SyncRoot)
            {
                foreach (var dataSource in _DataSources.Values)
                {
                    dataSource.PrepareToRender();
                }
                InvalidatePlot(true);
            }
        }

        LineAnnotation _marker;
        /// <summary>
        /// Creates the red vertical line on first use, clamps position into the absolute X range,
        /// then scrolls so the marker sits mid-view, stopping at the left limit: view width 20,
        /// position 5 and absolute minimum 0 give left edge 0.
        /// </summary>
        public void SetMarker(double position)
        {
            if (_marker == null)
            {
                _marker = new LineAnnotation { Type = LineAnnotationType.Vertical, Color = OxyColors.Red, StrokeThickness = 2 };
                Annotations.Add(_marker);
            }
            
            double diff = XMax - XMin;
            position = Math.Max(XAxis.AbsoluteMinimum, position);
            position = Math.Min(XAxis.AbsoluteMaximum, position);
            
            double newMin = Math.Max(XAxis.AbsoluteMinimum, position - diff / 2);
            _marker.X = position;

            ScrollBarValue = newMin;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Close detaches the series from the plot; the map entry goes at once, but DataSources is
        /// updated asynchronously on the dispatcher.
        /// </summary>
        public void RemoveDataSource(SeriesViewModel dataSource)
        {
            dataSource.Close();
            _DataSources.Remove(dataSource.Id);
            Application.Current.Dispatcher.BeginInvoke(
                new Action(() => DataSources.Remove(dataSource)));
        }

        /// <summary>
        /// Removes the first entry repeatedly, since each RemoveDataSource call shrinks
        /// _DataSources.
        /// </summary>
        public void Clear()
        {
            while (_DataSources.Count > 0)
            {
                RemoveDataSource(_DataSources.ElementAt(0).Value);
            }
        }
    }
}
