/*
 * Shows a viewer tab that opens one project file, or converts another format into project files in
 * a temporary folder, and plots the point streams of every opened file on a shared plot. Opening
 * runs on a background task, which creates a ProjFileViewModel per file through the dispatcher and
 * picks the X-axis label format from the first file's X type. It then applies the selected X
 * mapper to set the absolute X range and fills the series. After that, viewport changes, mapper
 * changes and a stream's visibility toggle re-read points only for the visible X window through
 * UpdatePointStream. The X window width and the Y bounds are read from and written to the
 * application settings, and opening new files or unloading the tab first closes all earlier files.
 */
using Helpers;
using Microsoft.Win32;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using HUDP.IO.Files.Proj;
using HUDP.Common.IO;
using HUDP.IO.Streams;
using HUDPClient.Helpers;
using HUDPClient.ViewModels.IO;
using HUDPClient.ViewModels.Plots;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using UnitsNet;
using HUDP.IO.Files.Store;
using System.Windows;
using XMapper = HUDPClient.ViewModels.IO.XMapper;

namespace HUDPClient.Views.Tabs.Viewer
{
    ///<summary>
    /// Interaction logic for ViewerTabView.xaml
    ///</summary>
    public partial class ViewerTabView : UserControl, ITab, INotifyPropertyChanged
    {
        public ViewerTabView()
        {
            InitializeComponent();
            Plot.XAxis.IntervalLength = 120;
            Plot.IsLegendVisible = false;
            Plot.ViewportChanged += Plot_ViewportChanged;

            // XMaxRange is assigned the same setting it reads, which pushes the window width into
            // Plot. Files is still empty here, so IsXTimeMode is false and the raw number is used.
            XMaxRange = Properties.Settings.Default.ViewerTab_XRangeNew;
            Plot.SetAbsoluteXRange(0, Properties.Settings.Default.ViewerTab_XRangeNew, true);
            Plot.SetAbsoluteYRange(YAbsoluteMin, YAbsoluteMax);

            // Plot1 gets a fixed black series of 100 points, X 0 to 99 with Y = X mod 10 (X 23
            // gives Y 3); nothing else in this class writes to Plot1.
            var s = new LineSeries() { Title = "123", Color = OxyColors.Black };
            for (int i = 0; i < 100; i++)
            {
                s.Points.Add(new DataPoint(i, i % 10));
            }
            Plot1.Series.Add(s);

            // Each converter progress report is copied into Progress, so bindings on Progress see
            // it.
            ProjFileHelper.ConverterProgressChanged += (sender, progress) => Progress = progress;
        }

        private bool _canAddFiles = true;

        /// <summary>
        /// Cleared while a file is being opened and set again when the background task ends,
        /// whether it succeeded, threw or found no files.
        /// </summary>
        public bool CanAddFiles
        {
            get => _canAddFiles;
            set
            {
                _canAddFiles = value;
                RaisePropertyChanged("CanAddFiles");
            }
        }

        public ObservableCollection<ProjFileViewModel> Files { get; } = new ObservableCollection<ProjFileViewModel>();
        public CommonPlotViewModel Plot { get; } = new CommonPlotViewModel();
        public CommonPlotViewModel Plot1 { get; } = new CommonPlotViewModel();

        private double _progress;

        public double Progress
        {
            get => _progress;
            set
            {
                _progress = value;
                RaisePropertyChanged("Progress");
            }
        }

        public string Header
        {
            get => "Просмотр";
        }

        /// <summary>
        /// Only the first opened file decides the mode, and with no files it is false. In time mode
        /// X values are tick counts, which is why XMaxRange and SetXMapper convert seconds to
        /// ticks.
        /// </summary>
        private bool IsXTimeMode => Files.Any() && (Files.First().XType == typeof(DateTime) || Files.First().XType == typeof(TimeSpan));

        /// <summary>
        /// The setting holds the window width in seconds for time mode; Plot then receives ticks,
        /// so 60 becomes 600,000,000, while in number mode 60 is passed unchanged.
        /// </summary>
        public double XMaxRange
        {
            get => Properties.Settings.Default.ViewerTab_XRangeNew;
            set
            {
                Properties.Settings.Default.ViewerTab_XRangeNew = value;
                Plot.XMaxRange = IsXTimeMode ? TimeSpan.FromSeconds(value).Ticks : value;
                RaisePropertyChanged("XMaxRange");
            }
        }

        /// <summary>
        /// Each Y setter writes its setting first, because SetAbsoluteYRange reads both bounds back
        /// through the getters.
        /// </summary>
        public double YAbsoluteMax
        {
            get => Properties.Settings.Default.ViewerTab_YMax;
            set
            {
                Properties.Settings.Default.ViewerTab_YMax = value;
                Plot.SetAbsoluteYRange(YAbsoluteMin, YAbsoluteMax);
                RaisePropertyChanged("YAbsoluteMax");
            }
        }

        public double YAbsoluteMin
        {
            get => Properties.Settings.Default.ViewerTab_YMin;
            set
            {
                Properties.Settings.Default.ViewerTab_YMin = value;
                Plot.SetAbsoluteYRange(YAbsoluteMin, YAbsoluteMax);
                RaisePropertyChanged("YAbsoluteMin");
            }
        }

        /// <summary>
        /// Lists every XMapperType value for the view to choose from.
        /// </summary>
        public Array XMapperTypes => Enum.GetValues(typeof(XMapper.XMapperType));

        private XMapper.XMapperType _xMapperType = XMapper.XMapperType.DummyMapper;

        /// <summary>
        /// Changing the mapper reapplies it to all files, resets the absolute X range and re-reads
        /// every stream for both axes.
        /// </summary>
        public XMapper.XMapperType XMapperType
        {
            get => _xMapperType;
            set
            {
                _xMapperType = value;
                SetXMapper(_xMapperType);
                UpdateData(true, true);
                RaisePropertyChanged("XMapperType");
            }
        }

        private void Plot_ViewportChanged(object sender, ViewportChangedEventArgs e)
        {
            // обновление данных на графике, но только по той оси, что изменилась
            UpdateData(e.XAxisChanged, e.YAxisChanged);
        }

        /// <summary>
        /// обновление данных на текущем графике
        /// </summary>
        private void UpdateData(bool xAxisChanged = true, bool yAxisChanged = true)
        {
            // Nothing is redrawn when neither axis changed. Otherwise every stream is refilled
            // without a redraw, and Plot is redrawn once at the end.
            if (!xAxisChanged && !yAxisChanged) return;
            foreach (var file in Files)
            {
                foreach (var pointStream in file.PointStreams)
                {
                    UpdatePointStream(pointStream, false);
                }
            }
            Plot.Update();
        }

        private void UpdatePointStream(PointStreamViewModel pointStream, bool updatePlot)
        {
            // The series is emptied before the visibility check, so a hidden stream is left with
            // no points on the plot.
            pointStream.Series.Clear();
            if (!pointStream.IsVisible) return;
            // The read window is the plot's [XMin, XMax] moved by _plotOffset: with offset 0, XMin
            // 10 and XMax 40, data X from 10 to 40 is read.
            decimal start = _plotOffset + (decimal)Plot.XMin;
            decimal end = start + (decimal)Plot.XMax - (decimal)Plot.XMin;
            var points = pointStream.Read(start, Rounding.Nearest, end, Rounding.Backward);
            Point<decimal, object> prevPoint = new Point<decimal, object>();
            foreach (var point in points)
            {
                // Empty points mark gaps. One NaN pair is added at the first empty point after a
                // non-empty one, so the line breaks there, and further empty points in a row add
                // nothing.
                if (!point.IsEmpty) Plot.AddPoint(pointStream.Series.Id, (double)(point.X - _plotOffset), point.Y);
                else if (!prevPoint.IsEmpty) Plot.AddPoint(pointStream.Series.Id, double.NaN, double.NaN);
                prevPoint = point;
            }

            // UpdateData passes false and redraws once for all streams; a single visibility change
            // passes true.
            if (updatePlot) Plot.Update();
        }

        /// <summary>
        /// Closes and removes every opened file when the tab is unloaded.
        /// </summary>
        public void Unload()
        {
            CloseAllFiles();
        }

        #region AddFilesCommand

        private RelayCommand _addFilesCommand;

        public ICommand AddFilesCommand
        {
            get
            {
                // The command is created on first read and reused afterwards.
                if (_addFilesCommand == null)
                {
                    _addFilesCommand = new RelayCommand(AddFiles);
                }

                return _addFilesCommand;
            }
        }

        private void AddFiles(object parameter)
        {
            var openFileDialog = new OpenFileDialog()
            {
                DefaultExt = "*.proj;*.stor;*.storold",
                Filter = "Все файлы|*.proj;*.stor;*.storold|Файл проекта|*.proj|Конвертируемые файлы|*.stor;*.storold"
            };

            if (openFileDialog.ShowDialog() != true) return;
            var filePath = openFileDialog.FileName;
            // Adding is disabled and earlier files are closed before the task starts, so files
            // from a previous pick are not shown alongside the new ones.
            CanAddFiles = false;
            CloseAllFiles();
            Task.Factory.StartNew(() =>
            {
                try
                {
                    HUDP.IO.Files.Proj.ProjFile[] files;
                    // A .proj file is opened directly for reading and writing. Any other extension
                    // goes through the converter, which returns project files in a temporary
                    // folder plus a conversion summary that is shown when not empty.
                    if (Path.GetExtension(filePath) == ".proj")
                    {
                        files = new[] { ProjFile.Open(filePath, OpenMode.ReadWrite) };
                        _isProjTemporary = false;
                    }
                    else
                    {
                        string errorString;
                        files = ProjFileHelper.ConvertAndOpenInTemporaryFolder(filePath, out errorString);
                        if (!string.IsNullOrEmpty(errorString))
                            MessageBoxHelper.Show(errorString, "Статистика конвертации", MessageBoxButton.OK,
                                MessageBoxImage.Asterisk);
                        _isProjTemporary = true;
                    }

                    // With no files there is nothing to show, so the task re-enables adding and
                    // stops.
                    if (!files.Any())
                    {
                        CanAddFiles = true;
                        return;
                    }
                    // Files is changed only through the dispatcher, while the label format below
                    // is chosen on the background thread from the returned files.
                    Dispatcher.Invoke(new Action(() =>
                    {
                        foreach (var file in files)
                        {
                            Files.Add(new ProjFileViewModel(file, Plot, _isProjTemporary, _xMapperType));
                        }
                    }));

                    //данные по оси x
                    var xType = files.First().XType;
                    // A DateTime X is read back from its binary form and a TimeSpan X from ticks;
                    // negative axis values are shown as 0.
                    if (xType == typeof(DateTime))
                    {
                        Plot.XAxis.LabelFormatter = d =>
                        {
                            if (d < 0) d = 0;
                            return DateTime.FromBinary((long)d).ToString("yyyy.MM.dd HH:mm:ss");
                        };
                    }
                    else if (xType == typeof(TimeSpan))
                    {
                        Plot.XAxis.LabelFormatter = d =>
                        {
                            if (d < 0) d = 0;
                            return TimeSpan.FromTicks((long)d).ToString();
                        };
                    }
                    else
                    {
                        // Other X types are shown as plain numbers in invariant culture, so 1234.5
                        // always uses a dot.
                        Plot.XAxis.LabelFormatter = d => d.ToString(CultureInfo.InvariantCulture);
                    }

                    // The rest runs on the UI thread, where panning, zooming and unloading also
                    // read Files and refill the series.
                    Dispatcher.Invoke(new Action(() =>
                    {
                        // Reassigning XMaxRange now that Files is filled lets IsXTimeMode choose
                        // the seconds-to-ticks conversion for the first file's X type.
                        XMaxRange = Properties.Settings.Default.ViewerTab_XRangeNew;
                        //подписка на события
                        foreach (var file in Files)
                        {
                            foreach (var pointStream in file.PointStreams)
                            {
                                // Hooking each stream lets an IsVisible toggle refill just that
                                // stream.
                                pointStream.PropertyChanged += PointStream_PropertyChanged;
                            }
                        }
                        // The mapper and X range are set before UpdateData, so the first read uses
                        // the mapped range.
                        SetXMapper(_xMapperType);

                        UpdateData(true, true);
                    }));
                }
                catch (Exception e)
                {
                    // Errors from opening or converting are logged and shown; adding is re-enabled
                    // below in either case.
                    App.Log.Info("Во время открытия файла произошла ошибка.", e);
                    MessageBoxHelper.ShowError(e.Message, "Ошибка");
                }

                CanAddFiles = true;
            });
        }

        /// <summary>
        /// Applies the mapper to every file, then spans the absolute X range from the smallest XMin
        /// to the largest XMax across all files, starting one unit early: one second in ticks in
        /// time mode, else 1. Files spanning 5..20 and 8..30 give the range 4..30.
        /// </summary>
        private void SetXMapper(XMapper.XMapperType xMapperType)
        {
            foreach (var file in Files)
            {
                file.SetMapper(xMapperType, false);
            }

            if (!Files.Any()) return;
            var minX = Files.Min(file => file.XMin);
            var maxX = Files.Max(file => file.XMax);
            minX -= IsXTimeMode ? TimeSpan.FromSeconds(1).Ticks : 1;
            // With _plotOffset at 0, plot X and data X coincide, although UpdatePointStream still
            // subtracts it when reading and plotting.
            _plotOffset = 0;
            Plot.SetAbsoluteXRange((double)(minX - _plotOffset), (double)(maxX - _plotOffset), true);
        }

        /// <summary>
        /// Each file is closed before the collection is cleared.
        /// </summary>
        private void CloseAllFiles()
        {
            foreach (var file in Files)
                file.Close();
            Files.Clear();
        }

        #endregion AddFilesCommand

        private bool _isProjTemporary;
        private decimal _plotOffset;

        #region PlotMouseEvents

        private void Plot_MouseUp(object sender, OxyMouseEventArgs e)
        {

        }

        private void Series_MouseDown(object sender, OxyMouseDownEventArgs e)
        {
        }

        #endregion PlotMouseEvents

        /// <summary>
        /// Only the IsVisible property triggers a refill; other property changes of a stream are
        /// ignored here.
        /// </summary>
        private void PointStream_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsVisible") UpdatePointStream((PointStreamViewModel)sender, true);
        }

        #region ConvertCommand

        private RelayCommand _convertCommand;

        public ICommand ConvertCommand
        {
            get
            {
                if (_convertCommand == null)
                {
                    _convertCommand = new RelayCommand(Convert);
                }

                return _convertCommand;
            }
        }

        private void Convert(object parameter)
        {
            var openFileDialog = new OpenFileDialog
            {
                DefaultExt = ".stor",
                Filter = "Файл \"STOR\" (.stor)|*.stor"
            };
            if (openFileDialog.ShowDialog() != true) return;
            try
            {
            }
            catch (Exception e)
            {
                MessageBoxHelper.ShowError(e.Message, "Ошибка");
            }
        }

        #endregion ConvertCommand

        #region SetYAxisScaleCommand

        private RelayCommand _setYAxisScaleCommand;

        public ICommand SetYAxisScaleCommand
        {
            get
            {
                if (_setYAxisScaleCommand == null)
                {
                    _setYAxisScaleCommand = new RelayCommand(SetYAxisScale);
                }

                return _setYAxisScaleCommand;
            }
        }

        /// <summary>
        /// Expects a string with two comma-separated numbers, min then max, such as "-10,50",
        /// parsed in the current culture. Min is set first, so SetAbsoluteYRange runs once with the
        /// new min and the old max. A null parameter changes nothing.
        /// </summary>
        private void SetYAxisScale(object parameter)
        {
            if (parameter != null)
            {
                var values = ((string)parameter).Split(',');
                YAbsoluteMin = double.Parse(values[0]);
                YAbsoluteMax = double.Parse(values[1]);
            }
        }

        #endregion SetYAxisScaleCommand

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion INotifyPropertyChanged

        private void FileTreeView_OnSelectedItemChanged(object sender, object item)
        {
        }

        /// <summary>
        /// Moves the plot marker to the X picked in the detailed view. The value is used as a plot
        /// coordinate directly, which matches data X while _plotOffset is 0.
        /// </summary>
        private void ProjEntryDetailedView_OnSelectedPointXChanged(object sender, decimal x)
        {
            Plot.SetMarker((double)x);
        }
    }
}
