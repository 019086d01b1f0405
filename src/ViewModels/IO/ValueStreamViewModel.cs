/*
 * A value-stream view model that adds point and gap counts and, for regular streams, the X step
 * and sample rate. It fills a two-column table of these facts with Russian captions.
 */
using HUDP.IO.Streams;
using HUDPClient.Extensions;
using HUDPClient.ViewModels.IO.XMapper;
using HUDPClient.ViewModels.Plots;
using System;
using System.Data;

namespace HUDPClient.ViewModels.IO
{
    public class ValueStreamViewModel : PointStreamViewModel
    {
        public Boolean IsRegular { get { return Model is IRegularPointStream; } }
        /// <summary>
        /// Length counts gaps as well, so the real points are Length minus GapsCount; for example,
        /// 1000 slots with 10 gaps give 990.
        /// </summary>
        public Int64 PointsCount { get { return Model.Length - Model.GapsCount; } }
        public Int64 GapsCount { get { return Model.GapsCount; } }
        public Double XStep
        {
            get { return IsRegular ? ((IRegularPointStream)Model).XStep : Double.NaN; }
        }
        public Double SampleRate
        {
            // XStep is read as a tick count of 100 ns units and truncated to an integer. A step of
            // 10000 ticks is 1 ms, which gives 1000 Hz.
            get { return IsRegular ? 1.0 / TimeSpan.FromTicks((Int64)XStep).TotalSeconds : Double.NaN; }
        }
        public DataTable Table { get; }

        public ValueStreamViewModel(IPointStream model, String name, PointSeries series, IXMapper mapper)
            : base(model, name, series, mapper)
        {
            Table = new DataTable();
            Table.Columns.Add("Параметр");
            Table.Columns.Add("Значение");

            Table.AddRow("Имя", Name);

            if (IsRegular)
            {
                // The sample-rate row is added only for regular streams; for other streams
                // SampleRate is NaN.
                Table.AddRow("Частота дискретизации (Гц)", SampleRate);
            }

            Table.AddRow("Количество точек", PointsCount);
            Table.AddRow("Количество разрывов", GapsCount);
        }
    }
}
