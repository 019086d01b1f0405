/*
 * Builds a DataTable from the markers a point stream holds between XMin and XMax, for a details
 * view. It runs at construction and again on every SetMapper, because the mapper turns chart X
 * back into file X for the time column. Only streams whose element type is a table marker produce
 * a table, and filterable markers are filtered first. Each row holds a running number, formatted
 * time, the marker's own values and the unconverted chart X.
 */
using OxyPlot;
using System;
using HUDP.IO.Streams;
using HUDP.IO.Files.FileInfo;
using HUDPClient.ViewModels.Plots;
using System.Windows.Data;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using HUDP.IO.Files.Proj.Markers;
using HUDPClient.ViewModels.IO.XMapper;

namespace HUDPClient.ViewModels.IO
{
    public class ObjectStreamViewModel : PointStreamViewModel, IDetailedInfoViewModel
    {
        DataTable _table;
        public DataTable Table { get => _table; set { _table = value;RaisePropertyChanged("Table"); } }
        public ListCollectionView DetailedInfo { get; }
        
        public Type XType { get; }
        public ObjectStreamViewModel(IPointStream model, string name, SeriesViewModel series, Type xType, IXMapper mapper) : base(model, name, series, mapper)
        {
            XType = xType;
            UpdateDetailedInfo();
        }

        public override void SetMapper(IXMapper mapper)
        {
            base.SetMapper(mapper);
            UpdateDetailedInfo();
        }

        private void UpdateDetailedInfo()
        {
            // The model's first generic argument is the stream's element type; non-table element
            // types leave Table as it was.
            if (!typeof(ITableMarker).IsAssignableFrom(Model.GetType().GetGenericArguments()[0]))
                return;

            var p = Read(XMin, Rounding.Forward, XMax);

            // Filter is called on the first marker with the whole read array, so the marker type
            // decides which points stay; the Any check avoids p[0] on an empty read.
            if (typeof(IFilterableMarker).IsAssignableFrom(Model.GetType().GetGenericArguments()[0]) && p.Any())
            {
                p = ((IFilterableMarker)p[0].Y).Filter(p).ToArray();
            }

            var rows = p.Select(p1 => new Point<decimal, IList<object>>(p1.X, ((ITableMarker)p1.Y).GetTableValues())).ToList();
            // With no rows the previous Table is kept rather than emptied.
            if (rows == null || !rows.Any())
                return;

            // The first marker's header is used for every row.
            var ptm = (ITableMarker)p.First().Y;

            var newtable = new System.Data.DataTable();

            newtable.Columns.Add("№", typeof(Int32));
            newtable.Columns.Add("X");
            foreach (var c in ptm.GetTableHeader())
            {
                newtable.Columns.Add(c);
            }

            newtable.Columns.Add(new DataColumn("Point X", typeof(decimal)));

            for (var i = 0; i < rows.Count; i++)
            {
                var r = rows[i];
                var dataRow = newtable.NewRow();
                // Column layout is 0 running number, 1 formatted X, 2 onward the marker values,
                // then Point X last.
                dataRow[0] = i + 1;
                // The file's X, mapped back from the chart, holds ticks for TimeSpan streams and a
                // DateTime.FromBinary value otherwise; both are cast to Int64 first.
                var x = (Int64)Mapper.ConvertBack(r.X);
                dataRow[1] = XType == typeof(TimeSpan) ? TimeSpan.FromTicks(x).ToString("d\\.hh\\:mm\\:ss") : DateTime.FromBinary(x).ToString("yyyy.MM.dd HH:mm:ss");
                for (int j = 0; j < r.Y.Count; j++)
                    dataRow[j + 2] = FriendlyInfoHelper.GetFriendlyInfo(r.Y[j]);
                newtable.Rows.Add(dataRow);
                // Point X is filled by name after the row is added and keeps the chart-side X
                // before mapping back.
                dataRow["Point X"] = r.X;
            }


            Table = newtable;
        }
    }
}
