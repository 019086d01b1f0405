/*
 * Shows event markers as scatter points pinned near the top of the default Y axis, each carrying
 * an arbitrary tag object. markerIndex, from 0 to 5, picks a lane, each 2% of the axis height
 * below the previous one.
 */
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Wpf;
using System;
using System.Windows.Media;

namespace HUDPClient.ViewModels.Plots
{
    public class MarkerSeries : SeriesViewModel
    {
        int _markerIndex;

        ScatterSeries _scatterSeries => (ScatterSeries)Line;

        public override Brush Brush { get => _scatterSeries.ActualMarkerFillColor.ToBrush(); }

        public MarkerSeries(string id, PlotModel plot, XYAxisSeries line, int markerIndex) : base(id, plot, line)
        {
            if (markerIndex < 0 || markerIndex > 5)
                throw new ArgumentException();

            _markerIndex = markerIndex;
        }

        public void Add(double x, object value)
        {
            // Uses the Y range at the time of adding: range 0..100 puts index 0 at 98 and index 5
            // at 88; points keep their Y if the axis later rescales.
            var offsetY = Plot.DefaultYAxis.ActualMinimum + (Plot.DefaultYAxis.ActualMaximum - Plot.DefaultYAxis.ActualMinimum) * (1 - 0.02 * (_markerIndex + 1));
            lock (Plot.SyncRoot)
            {
                // Size 4, no colour value, and the caller's object as tag.
                _scatterSeries.Points.Add(new ScatterPoint(x, offsetY, 4, double.NaN, value));
            }
        }

        /// <summary>
        /// Points go straight into the scatter series, so there is nothing to rebuild.
        /// </summary>
        public override void PrepareToRender()
        {
        }

        public override void Clear()
        {
            lock (Plot.SyncRoot)
            {
                _scatterSeries.Points.Clear();
            }
        }
    }
}
