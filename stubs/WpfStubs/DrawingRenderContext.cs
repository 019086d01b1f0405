// Plain stand-in for OxyPlot.Wpf, which the registry does not serve.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace OxyPlot.Wpf
{
    /// <summary>
    /// Draws OxyPlot's primitives onto a WPF DrawingContext. Ellipse and rectangle lists and line
    /// segments are left to RenderContextBase.
    /// </summary>
    internal class DrawingRenderContext : RenderContextBase
    {
        private readonly DrawingContext _dc;
        private readonly double _pixelsPerDip;
        private bool _clipped;

        public DrawingRenderContext(DrawingContext dc, double pixelsPerDip)
        {
            _dc = dc;
            _pixelsPerDip = pixelsPerDip;
            RendersToScreen = true;
        }

        /// <summary>
        /// The aliased flag is ignored here, so lines and polygons always come out anti-aliased
        /// (the WPF default), unlike OxyPlot's own WPF render contexts, which draw a shape without
        /// anti-aliasing when that flag is set.
        /// </summary>
        public override void DrawLine(IList<ScreenPoint> points, OxyColor stroke, double thickness, double[] dashArray, LineJoin lineJoin, bool aliased)
        {
            DrawFigure(points, false, OxyColors.Undefined, stroke, thickness, dashArray, lineJoin);
        }

        public override void DrawPolygon(IList<ScreenPoint> points, OxyColor fill, OxyColor stroke, double thickness, double[] dashArray, LineJoin lineJoin, bool aliased)
        {
            DrawFigure(points, true, fill, stroke, thickness, dashArray, lineJoin);
        }

        public override void DrawEllipse(OxyRect rect, OxyColor fill, OxyColor stroke, double thickness)
        {
            _dc.DrawEllipse(GetBrush(fill), GetPen(stroke, thickness, null, LineJoin.Miter), ToPoint(rect.Center), rect.Width / 2, rect.Height / 2);
        }

        public override void DrawRectangle(OxyRect rect, OxyColor fill, OxyColor stroke, double thickness)
        {
            _dc.DrawRectangle(GetBrush(fill), GetPen(stroke, thickness, null, LineJoin.Miter), ToRect(rect));
        }

        public override void DrawText(ScreenPoint p, string text, OxyColor fill, string fontFamily, double fontSize, double fontWeight, double rotate, HorizontalAlignment halign, VerticalAlignment valign, OxySize? maxSize)
        {
            if (string.IsNullOrEmpty(text) || !fill.IsVisible())
            {
                return;
            }
            var ft = Format(text, fontFamily, fontSize, fontWeight, fill);
            if (maxSize.HasValue)
            {
                ft.MaxTextWidth = Math.Max(1, maxSize.Value.Width);
                ft.MaxTextHeight = Math.Max(1, maxSize.Value.Height);
            }
            var dx = halign == HorizontalAlignment.Center ? -ft.Width / 2 : halign == HorizontalAlignment.Right ? -ft.Width : 0;
            var dy = valign == VerticalAlignment.Middle ? -ft.Height / 2 : valign == VerticalAlignment.Bottom ? -ft.Height : 0;
            _dc.PushTransform(new RotateTransform(rotate, p.X, p.Y));
            _dc.DrawText(ft, new Point(p.X + dx, p.Y + dy));
            _dc.Pop();
        }

        public override OxySize MeasureText(string text, string fontFamily, double fontSize, double fontWeight)
        {
            if (string.IsNullOrEmpty(text))
            {
                return OxySize.Empty;
            }
            var ft = Format(text, fontFamily, fontSize, fontWeight, OxyColors.Black);
            return new OxySize(ft.WidthIncludingTrailingWhitespace, ft.Height);
        }

        /// <summary>
        /// The interpolate flag is ignored here, so the image is always scaled with WPF's default
        /// bitmap scaling, unlike OxyPlot's own WPF render contexts, which switch interpolation off
        /// when that flag is false.
        /// </summary>
        public override void DrawImage(OxyImage source, double srcX, double srcY, double srcWidth, double srcHeight, double destX, double destY, double destWidth, double destHeight, double opacity, bool interpolate)
        {
            var bitmap = BitmapFrame.Create(new MemoryStream(source.GetData()), BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            var cropped = new CroppedBitmap(bitmap, new Int32Rect((int)srcX, (int)srcY, (int)srcWidth, (int)srcHeight));
            _dc.PushOpacity(opacity);
            _dc.DrawImage(cropped, new Rect(destX, destY, destWidth, destHeight));
            _dc.Pop();
        }

        public override bool SetClip(OxyRect rect)
        {
            ResetClip();
            _dc.PushClip(new RectangleGeometry(ToRect(rect)));
            _clipped = true;
            return true;
        }

        public override void ResetClip()
        {
            if (_clipped)
            {
                _dc.Pop();
                _clipped = false;
            }
        }

        private void DrawFigure(IList<ScreenPoint> points, bool closed, OxyColor fill, OxyColor stroke, double thickness, double[] dashArray, LineJoin lineJoin)
        {
            if (points.Count < 2)
            {
                return;
            }
            var geometry = new StreamGeometry();
            using (var ctx = geometry.Open())
            {
                ctx.BeginFigure(ToPoint(points[0]), closed, closed);
                ctx.PolyLineTo(points.Skip(1).Select(ToPoint).ToList(), true, true);
            }
            geometry.Freeze();
            _dc.DrawGeometry(GetBrush(fill), GetPen(stroke, thickness, dashArray, lineJoin), geometry);
        }

        private FormattedText Format(string text, string fontFamily, double fontSize, double fontWeight, OxyColor color)
        {
            var typeface = new Typeface(new FontFamily(fontFamily ?? "Segoe UI"), FontStyles.Normal, FontWeight.FromOpenTypeWeight((int)fontWeight), FontStretches.Normal);
            return new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fontSize, color.ToBrush(), _pixelsPerDip);
        }

        private static Brush GetBrush(OxyColor fill)
        {
            return fill.IsVisible() ? fill.ToBrush() : null;
        }

        private static Pen GetPen(OxyColor stroke, double thickness, double[] dashArray, LineJoin lineJoin)
        {
            if (!stroke.IsVisible() || thickness <= 0)
            {
                return null;
            }
            var pen = new Pen(stroke.ToBrush(), thickness);
            pen.LineJoin = lineJoin == LineJoin.Round ? PenLineJoin.Round : lineJoin == LineJoin.Bevel ? PenLineJoin.Bevel : PenLineJoin.Miter;
            if (dashArray != null)
            {
                // OxyPlot gives dashes in device units, WPF in multiples of the pen's thickness.
                pen.DashStyle = new DashStyle(dashArray.Select(d => d / thickness), 0);
            }
            return pen;
        }

        private static Point ToPoint(ScreenPoint p) => new Point(p.X, p.Y);

        private static Rect ToRect(OxyRect r) => new Rect(r.Left, r.Top, r.Width, r.Height);
    }
}
