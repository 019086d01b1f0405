/*
 * Line series with explicit X,Y points; added points go, under the plot's SyncRoot, into the list
 * used as the series' ItemsSource, so no rebuild step is needed.
 */
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Wpf;
using System.Collections.Generic;
using System.Windows.Media;

namespace HUDPClient.ViewModels.Plots
{
    public class PointSeries : SeriesViewModel
    {
        protected readonly List<DataPoint> _points = new List<DataPoint>();

        /// <summary>
        /// Casts Line to LineSeries, so a different series type throws here instead of falling back
        /// to black as the base does.
        /// </summary>
        public override Brush Brush { get => ((LineSeries)Line).Color.ToBrush(); }

        public PointSeries(string id, PlotModel plot, XYAxisSeries line) : base(id, plot, line)
        {
            // The series reads this same list, so later Adds show up at the next redraw.
            Line.ItemsSource = _points;
        }

        public void Add(double x, double y)
        {
            Add(new DataPoint(x, y));
        }

        public void Add(DataPoint point)
        {
            lock (Plot.SyncRoot)
            {
                _points.Add(point);
            }
        }

        /// <summary>
        /// The whole batch goes in under one lock, so a render sees all of it or none.
        /// </summary>
        public void Add(IEnumerable<DataPoint> points)
        {
            lock (Plot.SyncRoot)
            {
                foreach (var point in points)
                {
                    _points.Add(point);
                }
            }
        }

        public override void PrepareToRender()
        {
        }

        public override void Clear()
        {
            lock (Plot.SyncRoot)
            {
                _points.Clear();
            }
        }
    }
}
