/*
 * Base wrapper that ties an OxyPlot series to its plot and exposes its title, visibility and
 * colour for binding. Derived classes own the data: PrepareToRender rebuilds what Line draws,
 * Clear drops the data, and Close detaches from the plot.
 */
using HUDPClient.Helpers;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Wpf;
using System.Collections.Generic;
using System.Windows.Media;

namespace HUDPClient.ViewModels.Plots
{
    public abstract class SeriesViewModel: NotifyPropertyChanged
    {
        protected PlotModel Plot;

        public XYAxisSeries Line { get; }
        public string Id { get; }
        /// <summary>
        /// Redraws only when the title really changes, but raises Name on every set.
        /// </summary>
        public string Name { get { return Line.Title; } set { if (Line.Title != value) { Line.Title = value; Plot.InvalidatePlot(true); } RaisePropertyChanged("Name"); } }
        public virtual bool IsVisible { get { return Line.IsVisible; } set { Line.IsVisible = value; Plot.InvalidatePlot(true); RaisePropertyChanged("IsVisible"); } }
        /// <summary>
        /// Brush and Thickness fall back to black and 1 for series that are not LineSeries.
        /// </summary>
        public virtual Brush Brush { get { if (Line is LineSeries asLine) return asLine.Color.ToBrush(); return Brushes.Black; } }
        public double Thickness { get { if (Line is LineSeries asLine) return asLine.StrokeThickness; return 1; } }

        protected SeriesViewModel(string id, PlotModel plot, XYAxisSeries line)
        {
            Plot = plot;
            Line = line;
            
            Id = id;
        }

        public abstract void PrepareToRender();
        public abstract void Clear();
        
        public virtual void Close()
        {
            // Only Line is removed; subclasses that add further series to the plot override this.
            Plot.Series.Remove(Line);
        }
    }
}
