/*
 * Base for series fed with Y values only: values are queued under the plot's SyncRoot, and derived
 * classes place them at fixed X steps. Capacity is the number of whole steps in the X window.
 */
using OxyPlot.Series;
using System;
using System.Collections.Generic;
using OxyPlot;

namespace HUDPClient.ViewModels.Plots
{
    public abstract class IndexedDataSource : SeriesViewModel
    {
        protected readonly int _capacity;
        protected readonly double _xStep;
        protected readonly double _xMin;
        protected readonly Queue<double> _values;

        protected IndexedDataSource(string id, PlotModel plot, XYAxisSeries line, double xStep, double xMin, double xMax) :
            base(id, plot, line)
        {
            _xStep = xStep;
            _xMin = xMin;
            // Truncates, so xMin 0, xMax 10, step 3 gives 3; a window narrower than one step, or
            // reversed, throws.
            _capacity = (int)((xMax - xMin) / _xStep);
            if (_capacity <= 0)
                throw new ArgumentException();

            _values = new Queue<double>(_capacity);
        }

        public virtual void Add(double value)
        {
            lock (Plot.SyncRoot)
            {
                // No trimming here; the queue may exceed capacity until PrepareToRender drops the
                // oldest values.
                _values.Enqueue(value);
            }
        }

        /// <summary>
        /// Calls the virtual Add per value, so an override such as the marker variant sees every
        /// item.
        /// </summary>
        public void Add(IEnumerable<double> values)
        {
            lock (Plot.SyncRoot)
            {
                foreach (var value in values)
                {
                    Add(value);
                }
            }
        }

        public override void Clear()
        {
            lock (Plot.SyncRoot)
            {
                _values.Clear();
            }
        }
    }
}
