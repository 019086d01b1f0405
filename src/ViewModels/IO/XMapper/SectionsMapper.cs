/*
 * Maps X values onto a continuous axis by placing the sections of the project's first value stream
 * end to end. Each section gets an offset so that it starts one maximum regular step after the
 * previous section's shifted end. Convert adds that offset and ConvertBack subtracts it. Both
 * directions find the section with a cursor that is kept between calls and walks from the last
 * section found. Values falling in a gap map to a midpoint between neighbouring sections, or to
 * one unit outside either end.
 */
using HUDP.IO.Files.Proj;
using HUDP.IO.Streams;
using HUDP.IO.Streams.Processing;
using System;
using System.Collections.Generic;
using System.Linq;

namespace HUDPClient.ViewModels.IO.XMapper
{
	public class SectionsMapper : IXMapper
	{
		/// <summary>
		/// A cursor kept between calls. A search can leave it at -1 or at Count-1, and the next
		/// search clamps it back to at least 0.
		/// </summary>
		private Int32 _idx;
		private readonly List<Section> _sections = new List<Section>();

		public SectionsMapper(ProjFile proj)
		{
			var valueStreams = proj.Entries.Values.OfType<IPointStream>().Where(s => s.IsValueStream).ToList();
			var regularStreams = valueStreams.OfType<IRegularPointStream>().ToList();

			IPointStreamSection[] sections = valueStreams.First().GetSections();
			// Without regular streams the spacing between sections is 1.
			Decimal maxStep = regularStreams.Any() ? (Decimal)regularStreams.Max(s => s.XStep) : Decimal.One;

			Int32 i = 0;
			foreach (IPointStreamSection section in sections)
			{
				// For example, with a step of 2 and sections 0..10 and 50..60, the second section
				// gets offset 10+2-50 = -38 and becomes 12..22.
				Decimal offset = _sections.Any() ? _sections.Last().GetXMax(true) + maxStep - section.XMin : Decimal.Zero;
				_sections.Add(new Section(i++, section, offset));
			}
		}

		public Decimal Convert(Decimal x)
		{
			Int32 idx = FindSection(x, false, out Boolean isGap);
			if (isGap)
			{
				// An index of -1 means x lies before the first section, so the result is one unit
				// before that section's shifted start.
				if (idx == -1)
					return _sections.First().GetXMin(true) - Decimal.One;
				else if (idx == _sections.Count - 1)
					return _sections.Last().GetXMax(true) + Decimal.One;
				else
					return (_sections[idx].GetXMax(true) + _sections[idx + 1].GetXMin(true)) / 2;
			}
			else
			{
				return _sections[idx].Convert(x);
			}
		}

		public Decimal ConvertBack(Decimal x)
		{
			Int32 idx = FindSection(x, true, out Boolean isGap);
			if (isGap)
			{
				// Same gap rules as Convert, but measured against the unshifted stream bounds.
				if (idx == -1)
					return _sections.First().GetXMin(false) - Decimal.One;
				else if (idx == _sections.Count - 1)
					return _sections.Last().GetXMax(false) + Decimal.One;
				else
					return (_sections[idx].GetXMax(false) + _sections[idx + 1].GetXMin(false)) / 2;
			}
			else
			{
				return _sections[idx].ConvertBack(x);
			}
		}

		/// <summary>
		/// Returns the index of the section containing x with isGap false. For a gap it returns the
		/// section just before x, where -1 means before the first section and Count-1 means past
		/// the last. isXConverted picks shifted or stream bounds.
		/// </summary>
		private Int32 FindSection(Decimal x, Boolean isXConverted, out Boolean isGap)
		{
			_idx = Math.Max(_idx, 0);

			Section section = _sections[_idx];

			// Searches forward from the cursor when x is not before the current section, and
			// backward otherwise.
			if (x >= section.GetXMin(isXConverted))
			{
				while (_idx < _sections.Count)
				{
					section = _sections[_idx];

					if (section.MoreThan(x, isXConverted))
					{
						isGap = true;
						// x lies before this section but after the previous one, so the gap
						// follows the previous section.
						return --_idx;
					}
					if (section.Contains(x, isXConverted))
					{
						isGap = false;
						return _idx;
					}

					_idx++;
				}

				isGap = true;
				// The walk ran past every section, so the cursor steps back to the last section,
				// which x follows.
				return --_idx;
			}
			else
			{
				while (true)
				{
					if (_idx < 0)
						break;

					section = _sections[_idx];

					// Walking back, the first section that ends below x is the one with the gap
					// after it.
					if (section.LessThan(x, isXConverted))
					{
						isGap = true;
						return _idx;
					}
					if (section.Contains(x, isXConverted))
					{
						isGap = false;
						return _idx;
					}

					_idx--;
				}
			}

			// Reached only when the backward walk passes the first section, so this returns -1.
			isGap = true;
			return _idx;
		}

		/// <summary>
		/// One stream section, holding its bounds in stream coordinates and the offset that moves
		/// it onto the shifted axis.
		/// </summary>
		private class Section
		{
			private Decimal _offset;

			public Section(Int32 index, IPointStreamSection section, Decimal offset)
			{
				Index = index;
				XMin = section.XMin;
				XMax = section.XMax;
				_offset = offset;
			}

			private Int32 Index { get; }
			private Decimal XMin { get; }
			private Decimal XMax { get; }
			private Decimal XMinConverted { get { return XMin + _offset; } }
			private Decimal XMaxConverted { get { return XMax + _offset; } }

			public Decimal GetXMin(Boolean isConverted) { return isConverted ? XMinConverted : XMin; }
			public Decimal GetXMax(Boolean isConverted) { return isConverted ? XMaxConverted : XMax; }

			public Decimal Convert(Decimal x) { return x + _offset; }
			public Decimal ConvertBack(Decimal x) { return x - _offset; }

			public Boolean Contains(Decimal x, Boolean isConverted) { return this.GetXMin(isConverted) <= x && x <= this.GetXMax(isConverted); }

			/// <summary>
			/// MoreThan means the section lies entirely after x; LessThan means it lies entirely
			/// before x.
			/// </summary>
			public Boolean MoreThan(Decimal x, Boolean isConverted) { return x < this.GetXMin(isConverted); }
			public Boolean LessThan(Decimal x, Boolean isConverted) { return this.GetXMax(isConverted) < x; }
		}
	}
}
