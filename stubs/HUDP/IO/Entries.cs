// Part of the plain replacement for the HUDP library (outside code that no registry serves).
using System;
using System.Collections.Generic;
using System.Linq;
using HUDP.IO.Streams;
using HUDP.IO.Streams.Processing;

namespace HUDP.IO.Files.Proj.Entries
{
    /// <summary>
    /// A named entry of a project file.
    /// </summary>
    public abstract class ProjectEntry
    {
        protected ProjectEntry(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    /// <summary>
    /// A point stream made of sections: points are counted through all sections in order, and
    /// the stream finds them by X with a binary search over that count.
    /// </summary>
    public abstract class PointStreamEntry : ProjectEntry, IPointStream
    {
        // Number of points before each section, then the total.
        private long[] _firsts;

        protected PointStreamEntry(string name) : base(name)
        {
        }

        public abstract bool IsValueStream { get; }
        protected abstract int SectionsCount { get; }
        protected abstract int GetCount(int section);
        protected abstract decimal GetX(int section, int index);
        protected abstract object GetY(int section, int index);

        private long PointsCount => Firsts[SectionsCount];
        public decimal XMin => PointsCount == 0 ? 0 : X(0);
        public decimal XMax => PointsCount == 0 ? 0 : X(PointsCount - 1);
        public long Length => PointsCount + GapsCount;
        public long GapsCount => Math.Max(SectionsCount - 1, 0);

        private long[] Firsts
        {
            get
            {
                if (_firsts == null)
                {
                    _firsts = new long[SectionsCount + 1];
                    for (var s = 0; s < SectionsCount; s++)
                        _firsts[s + 1] = _firsts[s] + GetCount(s);
                }
                return _firsts;
            }
        }

        /// <summary>
        /// Call after the points change.
        /// </summary>
        protected void Invalidate()
        {
            _firsts = null;
        }

        public IPointStreamSection[] GetSections()
        {
            return Enumerable.Range(0, SectionsCount)
                .Select(s => (IPointStreamSection)new Section(GetX(s, 0), GetX(s, GetCount(s) - 1))).ToArray();
        }

        public Point<decimal, object>[] Read(decimal xMin, Rounding xMinRounding, decimal xMax, Rounding xMaxRounding)
        {
            var points = new List<Point<decimal, object>>();
            var to = Math.Min(Find(xMax, xMaxRounding), PointsCount - 1);
            for (var k = Math.Max(Find(xMin, xMinRounding), 0); k <= to; k++)
            {
                var s = Locate(k, out var i);
                if (i == 0 && points.Count > 0)
                    points.Add(default(Point<decimal, object>));
                points.Add(new Point<decimal, object>(GetX(s, i), GetY(s, i)));
            }
            return points.ToArray();
        }

        /// <summary>
        /// Number of the point x snaps to: -1 or PointsCount when there is none on that side.
        /// </summary>
        private long Find(decimal x, Rounding rounding)
        {
            // The first point at or after x.
            long lo = 0, hi = PointsCount;
            while (lo < hi)
            {
                var mid = (lo + hi) / 2;
                if (X(mid) < x) lo = mid + 1;
                else hi = mid;
            }
            switch (rounding)
            {
                case Rounding.Forward:
                    return lo;
                case Rounding.Backward:
                    return lo < PointsCount && X(lo) == x ? lo : lo - 1;
                default:
                    return lo == PointsCount || lo > 0 && x - X(lo - 1) < X(lo) - x ? lo - 1 : lo;
            }
        }

        private decimal X(long k)
        {
            var s = Locate(k, out var i);
            return GetX(s, i);
        }

        private int Locate(long k, out int index)
        {
            var s = Array.BinarySearch(Firsts, k);
            // Sections are never empty, so a hit is the section that starts at k.
            s = s >= 0 ? s : ~s - 1;
            index = (int)(k - Firsts[s]);
            return s;
        }

        private class Section : IPointStreamSection
        {
            public Section(decimal xMin, decimal xMax)
            {
                XMin = xMin;
                XMax = xMax;
            }

            public decimal XMin { get; }
            public decimal XMax { get; }
        }
    }

    /// <summary>
    /// Values XStep apart in each section, a section beginning at its own X.
    /// </summary>
    public class RegularValueStream : PointStreamEntry, IRegularPointStream
    {
        internal readonly List<decimal> Starts = new List<decimal>();
        internal readonly List<List<double>> Values = new List<List<double>>();

        public RegularValueStream(string name, double xStep) : base(name)
        {
            XStep = xStep;
        }

        public double XStep { get; }
        public override bool IsValueStream => true;
        protected override int SectionsCount => Starts.Count;

        /// <summary>
        /// Adds values after the last ones or, given newSectionStart, as a new section from that X
        /// (which must lie after the last value).
        /// </summary>
        public void Add(IEnumerable<double> values, decimal? newSectionStart = null)
        {
            if (newSectionStart.HasValue)
            {
                Starts.Add(newSectionStart.Value);
                Values.Add(new List<double>());
            }
            Values[Values.Count - 1].AddRange(values);
            Invalidate();
        }

        protected override int GetCount(int section) => Values[section].Count;
        protected override decimal GetX(int section, int index) => Starts[section] + index * (decimal)XStep;
        protected override object GetY(int section, int index) => Values[section][index];
    }

    /// <summary>
    /// Markers at their X, in one section; TMarker tells what the markers can do (a table, a
    /// filter).
    /// </summary>
    public class ObjectStream<TMarker> : PointStreamEntry where TMarker : class
    {
        internal readonly List<Point<decimal, TMarker>> Points;

        public ObjectStream(string name, IEnumerable<Point<decimal, TMarker>> points) : base(name)
        {
            Points = points.OrderBy(p => p.X).ToList();
        }

        public override bool IsValueStream => false;
        protected override int SectionsCount => Points.Count == 0 ? 0 : 1;
        protected override int GetCount(int section) => Points.Count;
        protected override decimal GetX(int section, int index) => Points[index].X;
        protected override object GetY(int section, int index) => Points[index].Y;
    }
}
