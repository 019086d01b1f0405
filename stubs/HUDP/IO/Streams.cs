// Part of the plain replacement for the HUDP library (outside code that no registry serves).
using HUDP.IO.Streams.Processing;

namespace HUDP.IO.Streams
{
    /// <summary>
    /// How an X that falls between two points snaps to a point: Forward to the next one, Backward
    /// to the previous one, Nearest to the closer one.
    /// </summary>
    public enum Rounding
    {
        Forward,
        Backward,
        Nearest
    }

    /// <summary>
    /// A point of a stream; default(Point) is the empty point that marks a gap.
    /// </summary>
    public struct Point<TX, TY>
    {
        private readonly bool _isSet;

        public TX X { get; }
        public TY Y { get; }
        public bool IsEmpty => !_isSet;

        public Point(TX x, TY y)
        {
            X = x;
            Y = y;
            _isSet = true;
        }
    }

    /// <summary>
    /// Points in ascending X, in sections; between two sections lies a gap.
    /// </summary>
    public interface IPointStream
    {
        bool IsValueStream { get; }
        decimal XMin { get; }
        decimal XMax { get; }

        /// <summary>
        /// Points plus one empty point per gap.
        /// </summary>
        long Length { get; }
        long GapsCount { get; }

        IPointStreamSection[] GetSections();

        /// <summary>
        /// Points from xMin to xMax as snapped by the roundings, in order, with an empty point
        /// between two sections.
        /// </summary>
        Point<decimal, object>[] Read(decimal xMin, Rounding xMinRounding, decimal xMax, Rounding xMaxRounding);
    }

    /// <summary>
    /// A stream whose points in a section lie XStep apart (for DateTime X, in ticks).
    /// </summary>
    public interface IRegularPointStream : IPointStream
    {
        double XStep { get; }
    }
}

namespace HUDP.IO.Streams.Processing
{
    /// <summary>
    /// X of the first and the last point of a section.
    /// </summary>
    public interface IPointStreamSection
    {
        decimal XMin { get; }
        decimal XMax { get; }
    }
}
