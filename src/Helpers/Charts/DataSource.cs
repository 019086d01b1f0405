using HUDP.Common.Packets.Signals;
using OxyPlot;
using OxyPlot.Series;
using System.Collections.Generic;

namespace HUDPClient.Helpers.Charts
{
    /// <summary>
    /// Feeds one chart line. Samples are packed into groups, each drawn as its minimum and maximum,
    /// and are plotted relative to the newest point.
    /// </summary>
    public class DataSource : NotifyPropertyChanged
    {
        private PlotModel _plotModel;
        private LineSeries _lineSeries;
        private ushort _prevPacketIdx;
        private double _currentPointX = 0; //точка от которой отрисовывать новые точки
        //настройки:
        private int _pointsInGroup;//количество точек в группе (больше - качественней отрисовка)
        private double _pointXStep;//расстояние между точками
        private double _xRange;//видимый диапазон графика
        private string _name;
        private List<double> _group = new List<double>(); //группа точек для нахождения минимума и максимума
        private List<DataPoint> _points = new List<DataPoint>(); //точки для прорисовки

        public DataSource(ushort firstPacketIdx, double pointXStep,
            int pointsInGroup, double xRange, PlotModel plotModel, LineSeries lineSeries)
        {
            _plotModel = plotModel;
            _lineSeries = lineSeries;
            _lineSeries.StrokeThickness = 1;
            // The group size is at least 1, so a zero or negative setting plots every sample on
            // its own.
            _pointsInGroup = (pointsInGroup >= 1) ? pointsInGroup : 1;
            _pointXStep = pointXStep;
            // The ushort cast wraps, so firstPacketIdx 0 gives 65535. The first packet is then not
            // counted as a gap.
            _prevPacketIdx = (ushort)(firstPacketIdx - 1);
            _xRange = xRange;
        }

        /// <summary>
        /// Имя источника
        /// </summary>
        public string Name
        {
            get { return _lineSeries.Title; }
            set
            {
                if (_lineSeries.Title != value)
                {
                    _lineSeries.Title = value;
                    _plotModel.InvalidatePlot(true);
                }
            }
        }

        /// <summary>
        /// Обработка пакета
        /// </summary>
        /// <param name="dd">Пакет</param>
        public void HandlePacket(DeviceData dd)
        {
            // The index comparison is cast to ushort, so a step from 65535 to 0 counts as
            // contiguous.
            if (!((ushort)(_prevPacketIdx + 1) == dd.Index))
            {//если пропуск в индексах пакетов
                // The gap width is the samples of the lost packets, each taken to be as long as
                // the arriving one.
                HandleGap(dd.DoubleData.Length * (ushort)(dd.Index - _prevPacketIdx - 1));
            }
            _prevPacketIdx = dd.Index;
            //Обработка точек
            foreach (var val in dd.DoubleData)
            {
                HandleValue(val);
            }
        }

        /// <summary>
        /// Обработка точки
        /// </summary>
        /// <param name="val">Значение точки</param>
        internal void HandleValue(double val)
        {
            _group.Add(val);
            if (_group.Count >= _pointsInGroup)
            {//если собралась полная группа
                HandleGroup();
            }
        }

        /// <summary>
        /// Обработка пропуска точек
        /// </summary>
        /// <param name="pointsCount">Количество пропущенных точек</param>
        internal void HandleGap(int pointsCount)
        {
            HandleGroup();
            // The NaN point breaks the line so that it is not drawn across the gap.
            Add(_currentPointX, double.NaN);
            _currentPointX += _pointXStep * pointsCount;
        }

        /// <summary>
        /// Обработка группы точек (поиск минимума и максимума, добавление к графику)
        /// </summary>
        private void HandleGroup()
        {
            if (_group.Count >= 2)
            {//если в группе больше 1 точки
                var minY = double.MaxValue;
                var maxY = double.MinValue;
                //найдём минимум и максимум
                foreach (var val in _group)
                {
                    if (minY > val)
                        minY = val;
                    if (maxY < val)
                        maxY = val;
                }
                //и добавляем их в точки для отображения
                Add(_currentPointX, minY);
                // With pointsInGroup 4 and step 0.5, the min is drawn at x and the max at x + 2.
                // The min/max order in time is not kept.
                Add(_currentPointX + _pointXStep * _group.Count, maxY);
            }
            else if (_group.Count == 1)
            {//если в группе 1 точка, добавляем её
                Add(_currentPointX, _group[0]);
            }
            // X moves on by the real number of samples, so a short partial group flushed at a gap
            // still takes its true width.
            _currentPointX += _pointXStep * _group.Count;
            _group.Clear();
        }

        /// <summary>
        /// Добавление точки к графику
        /// </summary>
        /// <param name="x">x координата точки</param>
        /// <param name="y">y координата точки</param>
        public void Add(double x, double y)
        {
            lock (_plotModel.SyncRoot)
            {
                _points.Add(new DataPoint(x, y));
            }
        }

        /// <summary>
        /// Подготовка данных к отрисовке
        /// </summary>
        public void PrepareToRender()
        {
            lock (_plotModel.SyncRoot)
            {
                //Найдём сколько старых точек нужно удалить
                var pointsToRemoveCount = 0;
                _lineSeries.Points.Clear();
                foreach (var point in _points)
                {
                    // X is moved so that the newest point sits at 0. With xRange 10, points with
                    // shifted x below -10 are dropped.
                    var x = point.X - _points[_points.Count - 1].X;
                    if (x >= -_xRange)
                        _lineSeries.Points.Add(new DataPoint(x, point.Y));
                    else
                        pointsToRemoveCount++;
                }
                if (pointsToRemoveCount > 0)
                    _points.RemoveRange(0, pointsToRemoveCount);
            }
        }
    }
}
