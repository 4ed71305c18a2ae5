// Stand-in for Eto.Drawing (Rhino's UI toolkit, not served by any registry here): colours, geometry structs,
// fonts, pens, paths, bitmaps and a Graphics that draws with Mono's System.Drawing.
using System;
using System.IO;
using sd = System.Drawing;

namespace Eto.Drawing
{
    public struct Color
    {
        private Color(int r, int g, int b, int a)
        {
            Rb = Clamp(r);
            Gb = Clamp(g);
            Bb = Clamp(b);
            Ab = Clamp(a);
        }

        public int Rb { get; }
        public int Gb { get; }
        public int Bb { get; }
        /// <summary>
        /// Channels are stored as 0–255 integers with alpha internal, whereas Eto's Color holds
        /// float R, G, B and A and exposes A and Ab publicly.
        /// </summary>
        internal int Ab { get; }

        // Eto's argument order: red, green, blue, alpha.
        public static Color FromArgb(int red, int green, int blue, int alpha = 255) => new Color(red, green, blue, alpha);

        internal sd.Color ToSD() => sd.Color.FromArgb(Ab, Rb, Gb, Bb);

        private static int Clamp(int v) => Math.Max(0, Math.Min(255, v));
    }

    public static class Colors
    {
        public static Color Transparent => Color.FromArgb(0, 0, 0, 0);
    }

    /// <summary>
    /// These geometry structs are read-only here, while Eto lets X, Y, Width and Height be set
    /// after construction.
    /// </summary>
    public struct Point
    {
        public Point(int x, int y)
        {
            X = x;
            Y = y;
        }

        public int X { get; }
        public int Y { get; }
    }

    public struct PointF
    {
        public PointF(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float X { get; }
        public float Y { get; }

        public static PointF operator -(PointF a, PointF b) => new PointF(a.X - b.X, a.Y - b.Y);
    }

    public struct Size
    {
        public Size(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }
        public int Height { get; }
    }

    public struct SizeF
    {
        public SizeF(float width, float height)
        {
            Width = width;
            Height = height;
        }

        public static readonly SizeF Empty = new SizeF(0, 0);

        public float Width { get; }
        public float Height { get; }
    }

    public struct Rectangle
    {
        public Rectangle(Point location, Size size)
        {
            X = location.X;
            Y = location.Y;
            Width = size.Width;
            Height = size.Height;
        }

        public int X { get; }
        public int Y { get; }
        public int Width { get; }
        public int Height { get; }

        public static implicit operator RectangleF(Rectangle r) => new RectangleF(r.X, r.Y, r.Width, r.Height);
    }

    public struct RectangleF : IEquatable<RectangleF>
    {
        public RectangleF(float x, float y, float width, float height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public static readonly RectangleF Empty = new RectangleF(0, 0, 0, 0);

        public float X { get; }
        public float Y { get; }
        public float Width { get; }
        public float Height { get; }
        public float Left => X;
        public float Top => Y;
        public float Right => X + Width;
        public float Bottom => Y + Height;

        public bool Contains(PointF p) => p.X >= X && p.Y >= Y && p.X < Right && p.Y < Bottom;

        public bool Equals(RectangleF o) => X == o.X && Y == o.Y && Width == o.Width && Height == o.Height;
        public override bool Equals(object obj) => obj is RectangleF r && Equals(r);
        public override int GetHashCode() => (X, Y, Width, Height).GetHashCode();
        public static bool operator ==(RectangleF a, RectangleF b) => a.Equals(b);
        public static bool operator !=(RectangleF a, RectangleF b) => !a.Equals(b);

        internal static RectangleF From(sd.Rectangle r) => new RectangleF(r.X, r.Y, r.Width, r.Height);
    }

    public struct Padding
    {
        public Padding(int all)
        {
            Left = Top = Right = Bottom = all;
        }

        public int Left { get; }
        public int Top { get; }
        public int Right { get; }
        public int Bottom { get; }
    }

    public enum FontStyle
    {
        None = 0, Bold = 1, Italic = 2
    }

    public enum FontDecoration
    {
        None = 0, Underline = 4, Strikethrough = 8
    }

    public enum SystemFont
    {
        Default
    }

    public class Font : IDisposable
    {
        public Font(string family, float size, FontStyle style = FontStyle.None, FontDecoration decoration = FontDecoration.None)
        {
            Native = new sd.Font(family, size, (sd.FontStyle)((int)style | (int)decoration));
        }

        public Font(SystemFont systemFont, float size, FontDecoration decoration = FontDecoration.None)
        {
            // The family is always that of SystemFonts.DefaultFont, whatever systemFont says, and
            // the style carries only the decoration.
            Native = new sd.Font(sd.SystemFonts.DefaultFont.FontFamily, size, (sd.FontStyle)decoration);
        }

        internal sd.Font Native { get; }

        public void Dispose() => Native.Dispose();
    }

    public class Pen : IDisposable
    {
        public Pen(Color color, float thickness = 1f)
        {
            Native = new sd.Pen(color.ToSD(), thickness);
        }

        internal sd.Pen Native { get; }

        public void Dispose() => Native.Dispose();
    }

    public class GraphicsPath : IDisposable
    {
        internal sd.Drawing2D.GraphicsPath Native { get; } = new sd.Drawing2D.GraphicsPath();

        public void AddArc(float x, float y, float width, float height, float startAngle, float sweepAngle) =>
            Native.AddArc(x, y, width, height, startAngle, sweepAngle);

        public void AddLine(float startX, float startY, float endX, float endY) => Native.AddLine(startX, startY, endX, endY);

        public void CloseFigure() => Native.CloseFigure();

        public void Dispose() => Native.Dispose();
    }

    public enum PixelFormat
    {
        Format32bppRgba
    }

    public abstract class Image : IDisposable
    {
        internal Image(sd.Image native)
        {
            Native = native;
        }

        internal sd.Image Native { get; }

        public void Dispose() => Native.Dispose();
    }

    public class Bitmap : Image
    {
        public Bitmap(Stream stream) : base(new sd.Bitmap(stream))
        {
        }

        public Bitmap(int width, int height, PixelFormat pixelFormat)
            : base(new sd.Bitmap(width, height, sd.Imaging.PixelFormat.Format32bppArgb))
        {
        }
    }

    /// <summary>Draws with System.Drawing, antialiased like Eto; text is laid out typographically so that
    /// MeasureString and DrawText agree.</summary>
    public class Graphics : IDisposable
    {
        private static readonly sd.StringFormat TextFormat = CreateTextFormat();
        private readonly bool _owned;

        public Graphics(Bitmap image) : this(sd.Graphics.FromImage(image.Native), true)
        {
        }

        internal Graphics(sd.Graphics native, bool owned)
        {
            Native = native;
            _owned = owned;
            native.SmoothingMode = sd.Drawing2D.SmoothingMode.AntiAlias;
            native.TextRenderingHint = sd.Text.TextRenderingHint.AntiAlias;
        }

        internal sd.Graphics Native { get; }

        public void FillRectangle(Color color, float x, float y, float width, float height)
        {
            using (var brush = new sd.SolidBrush(color.ToSD()))
                Native.FillRectangle(brush, x, y, width, height);
        }

        public void FillRectangle(Color color, RectangleF rect) => FillRectangle(color, rect.X, rect.Y, rect.Width, rect.Height);

        public void DrawRectangle(Pen pen, float x, float y, float width, float height) =>
            Native.DrawRectangle(pen.Native, x, y, width, height);

        public void DrawRectangle(Color color, float x, float y, float width, float height)
        {
            using (var pen = new Pen(color))
                DrawRectangle(pen, x, y, width, height);
        }

        public void DrawLine(Pen pen, float startX, float startY, float endX, float endY) =>
            Native.DrawLine(pen.Native, startX, startY, endX, endY);

        public void DrawEllipse(Pen pen, float x, float y, float width, float height) =>
            Native.DrawEllipse(pen.Native, x, y, width, height);

        public void FillPath(Color color, GraphicsPath path)
        {
            using (var brush = new sd.SolidBrush(color.ToSD()))
                Native.FillPath(brush, path.Native);
        }

        public void DrawPath(Pen pen, GraphicsPath path) => Native.DrawPath(pen.Native, path.Native);

        public void FillPolygon(Color color, params PointF[] points)
        {
            using (var brush = new sd.SolidBrush(color.ToSD()))
                Native.FillPolygon(brush, Array.ConvertAll(points, p => new sd.PointF(p.X, p.Y)));
        }

        public void DrawImage(Image image, float x, float y, float width, float height) =>
            Native.DrawImage(image.Native, x, y, width, height);

        public void DrawText(Font font, Color color, float x, float y, string text)
        {
            using (var brush = new sd.SolidBrush(color.ToSD()))
                Native.DrawString(text, font.Native, brush, x, y, TextFormat);
        }

        public SizeF MeasureString(Font font, string text)
        {
            var size = Native.MeasureString(text, font.Native, sd.PointF.Empty, TextFormat);
            return new SizeF(size.Width, size.Height);
        }

        public void Dispose()
        {
            if (_owned)
                Native.Dispose();
        }

        private static sd.StringFormat CreateTextFormat()
        {
            var format = (sd.StringFormat)sd.StringFormat.GenericTypographic.Clone();
            format.FormatFlags |= sd.StringFormatFlags.MeasureTrailingSpaces;
            return format;
        }
    }
}
