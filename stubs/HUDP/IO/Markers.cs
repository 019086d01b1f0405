// Part of the plain replacement for the HUDP library (outside code that no registry serves).
using System.Collections.Generic;
using System.Linq;
using HUDP.Common.Packets.Internal;
using HUDP.IO.Streams;
using HUDP.Packets;

namespace HUDP.IO.Files.Proj.Markers
{
    /// <summary>
    /// A marker shown as a table row; the markers of one stream share the header.
    /// </summary>
    public interface ITableMarker
    {
        IList<string> GetTableHeader();
        IList<object> GetTableValues();
    }

    /// <summary>
    /// A marker that can thin out a run of markers of its kind.
    /// </summary>
    public interface IFilterableMarker
    {
        IEnumerable<Point<decimal, object>> Filter(IEnumerable<Point<decimal, object>> points);
    }

    /// <summary>
    /// A table row: column names and values.
    /// </summary>
    public class TableMarker : ITableMarker, IFilterableMarker
    {
        private readonly IList<string> _header;
        private readonly IList<object> _values;

        public TableMarker(IList<string> header, IList<object> values)
        {
            _header = header;
            _values = values;
        }

        public IList<string> GetTableHeader() => _header;

        public IList<object> GetTableValues() => _values;

        /// <summary>
        /// Drops empty points and every point whose values equal those of the last point kept,
        /// so a repeated status shows only its changes; notes are all kept.
        /// </summary>
        public IEnumerable<Point<decimal, object>> Filter(IEnumerable<Point<decimal, object>> points)
        {
            IList<object> last = null;
            var isNote = _header.SequenceEqual(HUDPHelper.GetFields(typeof(Note)).Select(f => f.Name));
            foreach (var point in points)
            {
                var values = (point.Y as ITableMarker)?.GetTableValues();
                if (values == null || !isNote && last != null && values.SequenceEqual(last))
                    continue;
                last = values;
                yield return point;
            }
        }

        public override string ToString() => string.Join("\n", _header.Zip(_values, (h, v) => $"{h}: {v}"));
    }
}
