/*
 * Turns queued fixed-step samples into line points at evenly spaced X positions, right-aligned to
 * the end of the window, rebuilding the bound point list before each render.
 */
using OxyPlot;
using OxyPlot.Series;
using System.Collections.Generic;

namespace HUDPClient.ViewModels.Plots
{
    public class FixedStepPointDataSource : IndexedDataSource
    {
        protected readonly List<DataPoint> _points = new List<DataPoint>();

        public FixedStepPointDataSource(string id, PlotModel plot, XYAxisSeries line, double xStep, double xMin, double xMax) :
            base(id, plot, line, xStep, xMin, xMax)
        {
            Line.ItemsSource = _points;
        }

        public override void PrepareToRender()
        {
            lock (Plot.SyncRoot)
            {
                _points.Clear();

                // Drops the oldest values beyond capacity; fewer values start further right, so
                // xMin 0, step 1, capacity 10 and 4 values give X 6 to 9.
                while (_values.Count > _capacity)
                    _values.Dequeue();

                var xStart = _capacity - _values.Count;

                var x = _xMin + _xStep * xStart;

                foreach (var item in _values)
                {
                    _points.Add(new DataPoint(x, item));
                    x += _xStep;
                }
            }
        }
    }
}
