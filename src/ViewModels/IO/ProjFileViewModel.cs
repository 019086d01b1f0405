/*
 * Presents one project file. For each point-stream entry it builds a stream view model and a plot
 * series and registers the series on the shared plot. Value streams become line series and other
 * streams become scatter series. One of two prebuilt X mappers is pushed into every stream, and
 * the file's X range is recomputed from them. The file's IsVisible is a tri-state summary of its
 * streams and can also set all of them at once. The nested detailed-info dictionary is flattened
 * into grouped rows.
 */
using HUDP.IO.Files.Proj;
using HUDP.IO.Files.Proj.Entries;
using HUDP.IO.Streams;
using HUDPClient.Extensions;
using HUDPClient.Helpers;
using HUDPClient.ViewModels.IO.DetailedInfo;
using HUDPClient.ViewModels.IO.XMapper;
using HUDPClient.ViewModels.Plots;
using OxyPlot.Series;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Data;

namespace HUDPClient.ViewModels.IO
{
    public partial class ProjFileViewModel : NotifyPropertyChanged, IDetailedInfoViewModel
    {
        private ProjFile _model;
        /// <summary>
        /// Starts as true. Null means the streams are mixed, some visible and some hidden.
        /// </summary>
        private bool? _isVisible = true;
        /// <summary>
        /// Re-entrancy flag, set while SetIsVisible pushes a value into every series. It keeps the
        /// series' own change events from recomputing the summary partway through that loop.
        /// </summary>
        private bool _validatingPointStreams;
        /// <summary>
        /// Decides in Close whether the file is deleted or only closed.
        /// </summary>
        private readonly bool _isTemporary;
        private readonly CommonPlotViewModel _plot;
        /// <summary>
        /// Both mapper kinds are built in the constructor, so switching mappers is only a
        /// dictionary lookup.
        /// </summary>
        private readonly Dictionary<XMapperType, IXMapper> _mappers =
            new Dictionary<XMapperType, IXMapper>();
        private XMapperType _xMapperType;
        private decimal _xMin;
        private decimal _xMax;

        public ProjFile Model { get { return _model; } }

        /// <summary>
        /// The file's name, which starts the ids of its series.
        /// </summary>
        public string Name { get { return System.IO.Path.GetFileNameWithoutExtension(_model.FilePath); } }
        public ObservableCollection<PointStreamViewModel> PointStreams { get; } =
            new ObservableCollection<PointStreamViewModel>();
        public bool? IsVisible
        {
            get { return _isVisible; }
            // A value set from the UI is applied to every stream; a null assignment is ignored.
            set { SetIsVisible(value, true); }
        }
        public Type XType { get { return _model.XType; } }
        public ListCollectionView DetailedInfo { get; }
        public decimal XMin
        {
            get { return _xMin; }
            set
            {
                _xMin = value;
                RaisePropertyChanged("XMin");
            }
        }
        public decimal XMax
        {
            get { return _xMax; }
            set
            {
                _xMax = value;
                RaisePropertyChanged("XMax");
            }
        }

        public ProjFileViewModel(ProjFile model, CommonPlotViewModel plot, bool isTemporary, XMapperType xMapperType)
        {
            _model = model;
            _isTemporary = isTemporary;
            _plot = plot;
            _xMapperType = xMapperType;
            _mappers.Add(XMapperType.DummyMapper, new DummyMapper());
            _mappers.Add(XMapperType.SectionsMapper, new SectionsMapper(model));

            // Separate counters, so line colors and scatter colors each start from palette index 0
            // within this file.
            Int32 valueStreamsCount = 0;
            Int32 objectStreamsCount = 0;

            foreach (ProjectEntry e in _model.Entries.Values)
            {
                IPointStream stream = e as IPointStream;
                if (stream is null) continue;

                // For example, a file named run1 with an entry Temp gives the series id "run1
                // Temp".
                String fullStreamName = this.Name + " " + e.Name;

                if (stream.IsValueStream)
                {
                    ValueStreamViewModel vm = new ValueStreamViewModel(
                        stream,
                        e.Name,
                        new PointSeries(
                            fullStreamName,
                            plot,
                            new LineSeries
                            {
                                Title = e.Name,
                                Color = plot.GetColor(valueStreamsCount++)
                            }),
                        _mappers[_xMapperType]);
                    plot.AddDataSource(vm.Series);
                    PointStreams.Add(vm);
                }
                else
                {
                    ObjectStreamViewModel vm = new ObjectStreamViewModel(
                        stream,
                        e.Name,
                        new MarkerSeries(
                            fullStreamName,
                            plot,
                            new ScatterSeries
                            {
                                TrackerFormatString = "{Tag}",
                                MarkerFill = plot.GetColor(objectStreamsCount++)
                            },
                            plot._DataSources.Count(dataSource => dataSource.Value is MarkerSeries)),
                        _model.XType,
                        _mappers[_xMapperType]);
                    plot.AddDataSource(vm.Series);
                    PointStreams.Add(vm);
                }
            }

            // Any stream's visibility change re-derives the file's tri-state IsVisible.
            foreach (var pointStream in PointStreams)
                pointStream.Series.PropertyChanged += Series_PropertyChanged;

            // forceUpdate applies the mapper and computes the range even though _xMapperType
            // already equals xMapperType.
            this.SetMapper(xMapperType, true);

            var detailedInfo = new List<GroupItem>();
            // The top level and each of its values are cast to string-keyed dictionaries, and each
            // top-level key seeds the group name. Any other shape throws here.
            foreach (var kvp in (Dictionary<String, Object>)model.DetailedInfo)
            {
                detailedInfo.AddRange(GetItems(kvp.Key, (Dictionary<String, Object>)kvp.Value));
            }
            var lcv = new ListCollectionView(detailedInfo);
            lcv.GroupDescriptions.Add(new PropertyGroupDescription("GroupName"));
            this.DetailedInfo = lcv;
        }

        /// <summary>
        /// Applies the mapper to every stream and recomputes the file range from non-empty streams
        /// only; if every stream is empty, the range is 0..0.
        /// </summary>
        public void SetMapper(XMapperType mapperType, Boolean forceUpdate)
        {
            // Without forceUpdate, choosing the mapper that is already current does nothing.
            if (_xMapperType == mapperType && !forceUpdate) return;
            _xMapperType = mapperType;

            foreach (PointStreamViewModel stream in PointStreams)
                stream.SetMapper(_mappers[_xMapperType]);
            // DefaultIfEmpty keeps Min and Max from throwing on an empty sequence. For example,
            // non-empty streams spanning 2..5 and 1..3 give 1..5.
            XMin = PointStreams.Where(s => s.Length > 0).Select(s => s.XMin).DefaultIfEmpty().Min();
            XMax = PointStreams.Where(s => s.Length > 0).Select(s => s.XMax).DefaultIfEmpty().Max();
        }

        public void Close()
        {
            // Each series is taken off the shared plot before the file itself is released.
            foreach (PointStreamViewModel pointStreamViewModel in PointStreams)
                _plot.RemoveDataSource(pointStreamViewModel.Series);

            if (_isTemporary) _model.Delete();
            else _model.Close();
        }

        /// <summary>
        /// Flattens the dictionary recursively. A leaf takes the key of its nearest enclosing
        /// dictionary as its group, so {A:{B:{x:1}}} yields row x in group B, not A. Values are
        /// turned into display text by FriendlyInfoHelper.
        /// </summary>
        private IEnumerable<GroupItem> GetItems(String groupName, Dictionary<String, Object> dict)
        {
            foreach (var kvp in dict)
            {
                if (kvp.Value is Dictionary<String, Object> innerDict)
                {
                    foreach (var item in GetItems(kvp.Key, innerDict))
                    {
                        yield return item;
                    }
                }
                else
                {
                    yield return new GroupItem(groupName, kvp.Key, FriendlyInfoHelper.GetFriendlyInfo(kvp.Value));
                }
            }
        }

        private void WriteToTable(DataTable table, Dictionary<String, Object> dict)
        {
            foreach (KeyValuePair<String, Object> kvp in dict)
            {
                if (kvp.Value is Dictionary<String, Object> innerDict)
                {
                    WriteToTable(table, innerDict);
                    continue;
                }

                table.AddRow(kvp.Key, kvp.Value);
            }
        }

        private void Series_PropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsVisible")
            {
                ValidateIsVisible();
            }
        }

        /// <summary>
        /// All streams visible gives true, none visible gives false, and a mix gives null. With no
        /// streams both flags are false, so the result is null.
        /// </summary>
        private void ValidateIsVisible()
        {
            // Skipped during a bulk set, whose own value already is the summary.
            if (_validatingPointStreams) return;

            var anyVisible = PointStreams.Any(s => s.Series.IsVisible);
            var anyNotVisible = PointStreams.Any(s => !s.Series.IsVisible);
            var isVisible = anyVisible && !anyNotVisible ? true :
                            !anyVisible && anyNotVisible ? false :
                            (bool?)null;

            SetIsVisible(isVisible, false);
        }

        private void SetIsVisible(bool? isVisible, bool validatePointStreams)
        {
            if (_validatingPointStreams) return;

            if (validatePointStreams)
            {
                // A null request is dropped, because there is no single value to push to the
                // streams.
                if (!isVisible.HasValue) return;
                _validatingPointStreams = true;

                _isVisible = isVisible;
                RaisePropertyChanged("IsVisible");

                foreach (PointStreamViewModel stream in PointStreams)
                    stream.Series.IsVisible = isVisible.Value;

                _validatingPointStreams = false;
            }
            else
            {
                // This branch handles a summary coming from stream events, so it only stores and
                // announces the value without touching the streams.
                _isVisible = isVisible;
                RaisePropertyChanged("IsVisible");
            }
        }
    }
}
