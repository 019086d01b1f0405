/*
 * Draws a single horizontal slice of a spectrum held by a SpecProviderViewModel as one line on a
 * plot with no legend. It reacts to the provider's PropertyChanged events: a Scale change resets
 * the Y range, and a Data or CurrentHSpecSliceY change redraws the slice. A CurrentHSpecSliceY
 * change also renames the series to show the slice's frequency.
 */
using System;
using System.Globalization;
using HUDP.Processing.FFT;
using HUDPClient.Helpers;
using HUDPClient.ViewModels.Plots;
using OxyPlot.Series;

namespace HUDPClient.ViewModels.Clients.Devices.Dps9A
{
    public class HSpecSliceViewModel : NotifyPropertyChanged
    {
        private readonly SpecProviderViewModel _specProvider;
        private readonly PointSeries _currentSlice;

        public CommonPlotViewModel Plot { get; } = new CommonPlotViewModel();

        public HSpecSliceViewModel(SpecProviderViewModel specProvider)
        {
            _specProvider = specProvider;

            _specProvider.PropertyChanged += SpecProviderPropertyChanged;

            Plot.IsLegendVisible = false;

            Plot.YAxis.Title = "Амплитуда (Дб)";

            Plot.XAxis.MinimumPadding = 0;
            Plot.XAxis.MaximumPadding = 0;

            // The series starts named "0" and is renamed on the first CurrentHSpecSliceY change.
            _currentSlice = new PointSeries("0", Plot, new LineSeries { Title = "", StrokeThickness = 1.3, Color = Plot.Colors[0] });
            Plot.AddDataSource(_currentSlice);

            InitializePlotArea();
        }

        private void InitializePlotArea()
        {
            // The Y range is pinned to the smallest and largest values of the provider's Scale, so
            // slice values do not rescale the axis.
            Plot.YAxis.Minimum = _specProvider.Scale.Min();
            Plot.YAxis.Maximum = _specProvider.Scale.Max();
            Plot.Update();
        }

        private void UpdateCurrentSlice()
        {
            _currentSlice.Clear();
            _currentSlice.Add(_specProvider.GetCurrentHSpecSlice());
            Plot.Update();
        }

        private void SpecProviderPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Scale":
                    {
                        InitializePlotArea();
                        break;
                    }

                case "Data":
                    {
                        UpdateCurrentSlice();
                        break;
                    }

                case "CurrentHSpecSliceY":
                    {
                        UpdateCurrentSlice();
                        // Math.Round rounds halves to even, and "N0" under ru-RU groups thousands
                        // with a space; for example, 12345.6 becomes 12346 and displays as "12
                        // 346" followed by the unit.
                        _currentSlice.Name = Math.Round(_specProvider.CurrentHSpecSliceY).ToString("N0", CultureInfo.GetCultureInfo("ru-RU")) + " Гц";
                        break;
                    }
            }
        }
    }
}
