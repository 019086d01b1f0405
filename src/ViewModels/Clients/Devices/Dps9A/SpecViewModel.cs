/*
 * Draws the provider's spectrum Data as a heat map, with a dark red horizontal line at
 * CurrentHSpecSliceY. The provider drives everything through PropertyChanged: bound changes
 * rescale the axes and the heat map, new Data replaces the grid, and slice changes move the line.
 * Mouse clicks and the mouse wheel change the slice on the provider, and the view updates only
 * through that notification.
 */
using HUDP.Processing.FFT;
using HUDPClient.Helpers;
using HUDPClient.ViewModels.Plots;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Input;

namespace HUDPClient.ViewModels.Clients.Devices.Dps9A
{
	public class SpecViewModel : NotifyPropertyChanged
	{
		public CommonPlotViewModel Plot { get; } = new CommonPlotViewModel();
		private readonly SpecProviderViewModel _specProvider;
		private readonly HeatMapSeries _fftSeries;
		private readonly LineSeries _fftHorizontalLine;
		private LinearColorAxis _specColorAxis;

		public SpecViewModel(SpecProviderViewModel specProvider)
		{
			_specProvider = specProvider;
			_specProvider.PropertyChanged += SpecProviderPropertyChanged;
			Plot.XAxis.IsZoomEnabled = false;
			Plot.YAxis.IsZoomEnabled = false;
			// Shows Y values in millions, rounded to one decimal place. For example, 145,230,000
			// is shown as "145.2".
			Plot.YAxis.LabelFormatter += d => Math.Round(d / 1000000.0, 1).ToString(CultureInfo.InvariantCulture);
			Plot.Axes.Add(_specColorAxis = new LinearColorAxis
			{
				Position = AxisPosition.Right,
				Palette = OxyPalettes.HueDistinct(1000)
			});
			Plot.YAxis.Title = "Частота (МГц)";
			// Starts with a 10 by 10 zero grid until the provider supplies Data.
			_fftSeries = new HeatMapSeries
			{
				Interpolate = false,
				Data = new double[10, 10]
			};
			_fftSeries.MouseDown += _fftSeries_MouseDown;
			Plot.Series.Add(_fftSeries);
			_fftHorizontalLine = new LineSeries
			{
				Color = OxyColors.DarkRed,
				StrokeThickness = 2
			};
			// Marks clicks on the line as handled, so they stop at the line.
			_fftHorizontalLine.MouseDown += (sender, args) => args.Handled = true;
			Plot.Series.Add(_fftHorizontalLine);
			// Must run after the color axis and heat map exist, because it writes their bounds.
			InitializePlotArea();
		}

		private void InitializePlotArea()
		{
			_specColorAxis.Minimum = _specProvider.Scale.Min();
			_specColorAxis.Maximum = _specProvider.Scale.Max();
			_fftSeries.X0 = _specProvider.MinX;
			_fftSeries.Y0 = _specProvider.MinY;
			_fftSeries.X1 = _specProvider.MaxX;
			_fftSeries.Y1 = _specProvider.MaxY;
			Plot.XAxis.Minimum = _specProvider.MinX;
			Plot.XAxis.Maximum = _specProvider.MaxX;
			Plot.YAxis.Minimum = _specProvider.MinY;
			Plot.YAxis.Maximum = _specProvider.MaxY;
			Plot.Update();
		}

		private void SpecProviderPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case nameof(SpecProviderViewModel.MinX):
				case nameof(SpecProviderViewModel.MinY):
				case nameof(SpecProviderViewModel.MaxX):
				case nameof(SpecProviderViewModel.MaxY):
					InitializePlotArea();
					break;

				case nameof(SpecProviderViewModel.Data):
					// GetUpperBound(0) > 0 means the first dimension has at least two entries.
					// Smaller or null data leaves the previous grid on screen.
					if ((_specProvider.Data != null) && (_specProvider.Data.GetUpperBound(0) > 0))
					{
						_fftSeries.Data = _specProvider.Data;
						Plot.Update();
					}
					break;

				case nameof(SpecProviderViewModel.CurrentHSpecSliceY):
					SetHorizontalLine(_specProvider.CurrentHSpecSliceY);
					break;
			}
		}

		private void _fftSeries_MouseDown(object sender, OxyMouseDownEventArgs e)
		{
			// Converts the click's screen position into data coordinates. Only Y is passed on to
			// the provider.
			var position = (sender as HeatMapSeries).InverseTransform(e.Position);
			_specProvider.CurrentHSpecSliceY = position.Y;
			e.Handled = true;
		}

		private void SetHorizontalLine(double y)
		{
			_fftHorizontalLine.Points.Clear();
			// The endpoints come from the heat map's current X0 and X1. If the bounds change
			// later, the line keeps its old width until the slice changes again.
			_fftHorizontalLine.Points.Add(new DataPoint(_fftSeries.X0, y));
			_fftHorizontalLine.Points.Add(new DataPoint(_fftSeries.X1, y));
			Plot.Update();
		}

		public void OnMouseWheel(object sender, MouseWheelEventArgs e)
		{
			// Each wheel notch direction moves the slice one YStep up or down. A zero delta
			// changes nothing.
			if (e.Delta > 0)
				_specProvider.CurrentHSpecSliceY += _specProvider.YStep;
			else if (e.Delta < 0)
				_specProvider.CurrentHSpecSliceY -= _specProvider.YStep;
		}


	}
}
