/*
 * Extends the fixed-step line with a scatter series that highlights chosen samples. Every Add puts
 * one entry into a parallel queue, the value itself for a marked sample and NaN otherwise, so the
 * two queues stay the same length and index-aligned. PrepareToRender trims the marker queue and
 * lays it out with the same right-aligned X positions as the line, skipping NaN entries.
 */
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Wpf;
using System;

namespace HUDPClient.ViewModels.Plots
{
    public class FixedStepPointDataSourceWithMarker : FixedStepPointDataSource
    {
        private readonly ScatterSeries _scatterSeries;
        private readonly System.Collections.Generic.Queue<double> _scatterSeriesValues;

        /// <summary>
        /// Toggles the line and the markers together and redraws; unlike the base setter it raises
        /// no property change.
        /// </summary>
        public override bool IsVisible {
            get => base.IsVisible;
            set {
                Line.IsVisible = value;
                _scatterSeries.IsVisible = value;
                Plot.InvalidatePlot(true);
            }
        }

        public FixedStepPointDataSourceWithMarker(string id, PlotModel plot, XYAxisSeries line, double xStep, double xMin, double xMax, ScatterSeries scatterSeries):
            base(id, plot, line, xStep, xMin, xMax)
        {
            _scatterSeries = scatterSeries;
            _scatterSeriesValues = new System.Collections.Generic.Queue<double>(_capacity);
            Plot.Series.Add(_scatterSeries);
        }

        public void Add(double value, bool addMarker)
        {
            // base.Add targets the base queue directly; a plain Add(value) here would dispatch
            // back into the override and recurse.
            base.Add(value);
            if (addMarker)
            {
                lock (Plot.SyncRoot)
                {
                    _scatterSeriesValues.Enqueue(value);
                }
            }
            else
            {
                lock (Plot.SyncRoot)
                {
                    _scatterSeriesValues.Enqueue(Double.NaN);
                }
            }
        }

        /// <summary>
        /// Plain adds go through the marker overload, so the marker queue gains a NaN placeholder
        /// and stays aligned.
        /// </summary>
        public override void Add(double value)
        {
            Add(value, false);
        }

        public override void Clear()
        {
            base.Clear();
            lock (Plot.SyncRoot)
            {
                _scatterSeriesValues.Clear();
            }
        }

        public override void PrepareToRender()
        {
            lock (Plot.SyncRoot)
            {
                base.PrepareToRender();

                _scatterSeries.Points.Clear();

                while (_scatterSeriesValues.Count > _capacity)
                    _scatterSeriesValues.Dequeue();

                var xStart = _capacity - _scatterSeriesValues.Count;

                var x = _xMin + _xStep * xStart;

                foreach (var item in _scatterSeriesValues)
                {
                    if(!Double.IsNaN(item))
                        _scatterSeries.Points.Add(new ScatterPoint(x, item));
                    x += _xStep;
                }
            }
        }

        /// <summary>
        /// Removes both series itself, because base.Close would remove only Line.
        /// </summary>
        public override void Close()
        {
            Plot.Series.Remove(Line);
            Plot.Series.Remove(_scatterSeries);
        }
    }
}
