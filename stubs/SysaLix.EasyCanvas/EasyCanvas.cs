// Plain stand-in for the maker's Direct2D canvas SysaLix.EasyCanvas (absent, a renderer): it keeps the
// canvas objects, their layers, styles and view port so the project's code runs, and draws only where
// a Direct2D render target is handed in (never under Mono).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using SysaLix.EasyCanvas.Style;
using D2D = SharpDX.Direct2D1;

namespace SysaLix.EasyCanvas
{
    public enum ContentAlignment { TopLeft, TopCenter, TopRight, MiddleLeft, MiddleCenter, MiddleRight, BottomLeft, BottomCenter, BottomRight }

    public class ViewPort
    {
        public float Scale { get; set; } = 1f;
        public PointF Offset { get; set; }
        internal Size ClientSize { get; set; }

        /// <summary>Scales and centres the view so the content rectangle fills the client area.</summary>
        public void FitContentView(RectangleF content)
        {
            if (content.Width <= 0 || content.Height <= 0 || ClientSize.Width <= 0 || ClientSize.Height <= 0) return;
            Scale = Math.Min(ClientSize.Width / content.Width, ClientSize.Height / content.Height);
            Offset = new PointF(ClientSize.Width / 2f - (content.X + content.Width / 2f) * Scale,
                ClientSize.Height / 2f - (content.Y + content.Height / 2f) * Scale);
        }
    }

    public class PaintContext
    {
        public D2D.RenderTarget RenderTarget { get; set; }
        public D2D.Factory Factory { get; set; }
        public ViewPort ViewPort { get; set; } = new ViewPort();
        public object LockObj { get; } = new object();
        /// <summary>When set (and no Direct2D target is), rectangles and text are drawn on it with GDI+.</summary>
        public Graphics Graphics { get; set; }
    }

    public interface IPaint
    {
        void Paint(PaintContext e);
    }

    public abstract class RoiObject : IPaint, IDisposable
    {
        /// <summary>Disabled objects cannot be picked or moved.</summary>
        public bool Disable { get; set; }

        public virtual void Paint(PaintContext e) { }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) { }
    }

    public class Layer
    {
        public List<RoiObject> Objects { get; } = new List<RoiObject>();
    }

    /// <summary>The canvas control; without Direct2D it paints only its background.</summary>
    public class Canvas : Control
    {
        public Canvas()
        {
            Layers.Add(new Layer());
        }

        public List<Layer> Layers { get; } = new List<Layer>();

        public ViewPort ViewPort { get; } = new ViewPort();

        protected override void OnSizeChanged(EventArgs e)
        {
            ViewPort.ClientSize = ClientSize;
            base.OnSizeChanged(e);
        }
    }

    public class ImagePainter : IDisposable
    {
        public D2D.Bitmap ImageD2D { get; set; }
        public SizeF DisplaySize { get; set; }
        /// <summary>Centre of the image on the canvas.</summary>
        public PointF Location { get; set; }
        public float Opacity { get; set; } = 1f;

        public void Paint(PaintContext e)
        {
            if (ImageD2D != null && e.RenderTarget != null) DrawBitmap(e, ImageD2D);
        }

        protected virtual void DrawBitmap(PaintContext e, D2D.Bitmap bmp)
        {
            var rect = new SharpDX.Mathematics.Interop.RawRectangleF(Location.X - DisplaySize.Width / 2, Location.Y - DisplaySize.Height / 2,
                Location.X + DisplaySize.Width / 2, Location.Y + DisplaySize.Height / 2);
            e.RenderTarget.DrawBitmap(bmp, rect, Opacity, D2D.BitmapInterpolationMode.Linear);
        }

        public void Dispose()
        {
            ImageD2D?.Dispose();
            ImageD2D = null;
        }
    }

    public static class SharpDXExt
    {
        public static D2D.Bitmap CreateBitmap(D2D.RenderTarget target, Size size)
        {
            return new D2D.Bitmap(target, new SharpDX.Size2(size.Width, size.Height),
                new D2D.BitmapProperties(new D2D.PixelFormat(SharpDX.DXGI.Format.R8G8B8A8_UNorm, D2D.AlphaMode.Premultiplied)));
        }
    }
}

namespace SysaLix.EasyCanvas.Style
{
    public enum LineStyle { Solid, Dash, Dot }

    public class StrokeStyle
    {
        public Color Color { get; set; } = Color.Lime;
        public LineStyle LineStyle { get; set; }
        public float StrokeWidth { get; set; } = 1f;
    }

    public class FillStyle
    {
        public Color Color { get; set; } = Color.Transparent;
    }

    public class GeometryStyle
    {
        public StrokeStyle Stroke { get; private set; } = new StrokeStyle();
        public FillStyle Fill { get; private set; } = new FillStyle();

        public GeometryStyle Clone() => new GeometryStyle
        {
            Stroke = { Color = Stroke.Color, LineStyle = Stroke.LineStyle, StrokeWidth = Stroke.StrokeWidth },
            Fill = { Color = Fill.Color }
        };
    }
}

namespace SysaLix.EasyCanvas.Shapes
{
    public class RectShape : IPaint
    {
        public GeometryStyle Style { get; set; } = new GeometryStyle();
        /// <summary>Centre of the rectangle.</summary>
        public PointF Location { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }

        public void Paint(PaintContext e)
        {
            var target = e.RenderTarget;
            if (target == null)
            {
                using (var pen = new Pen(Style.Stroke.Color, Style.Stroke.StrokeWidth))
                    e.Graphics?.DrawRectangle(pen, Location.X - Width / 2, Location.Y - Height / 2, Width, Height);
                return;
            }
            var c = Style.Stroke.Color;
            using (var brush = new D2D.SolidColorBrush(target, new SharpDX.Mathematics.Interop.RawColor4(c.R / 255f, c.G / 255f, c.B / 255f, c.A / 255f)))
                target.DrawRectangle(new SharpDX.Mathematics.Interop.RawRectangleF(Location.X - Width / 2, Location.Y - Height / 2,
                    Location.X + Width / 2, Location.Y + Height / 2), brush, Style.Stroke.StrokeWidth);
        }
    }

    /// <summary>Text placed at Location; the renderer stand-in draws it only with GDI+.</summary>
    public class SimpleTextShape : IPaint, IDisposable
    {
        public float FontSize { get; set; } = 12f;
        public bool ScaleFont { get; set; }
        public GeometryStyle Style { get; set; } = new GeometryStyle();
        public string TextContent { get; set; }
        public PointF Location { get; set; }
        public ContentAlignment TextAlign { get; set; }

        /// <summary>TextAlign says on which side of Location the text lies (BottomRight: below and right of it).</summary>
        public void Paint(PaintContext e)
        {
            if (e.Graphics == null || string.IsNullOrEmpty(TextContent)) return;
            using (var font = new Font(FontFamily.GenericSansSerif, FontSize, GraphicsUnit.Pixel))
            using (var brush = new SolidBrush(Style.Stroke.Color))
            {
                var size = e.Graphics.MeasureString(TextContent, font);
                var a = (int)TextAlign;
                var x = Location.X - size.Width * (2 - a % 3) / 2f;
                var y = Location.Y - size.Height * (2 - a / 3) / 2f;
                e.Graphics.DrawString(TextContent, font, brush, x, y);
            }
        }

        public void Dispose() { }
    }
}

namespace SysaLix.EasyCanvas.Objects
{
    using SysaLix.EasyCanvas.Shapes;

    public class RectObject : RoiObject
    {
        readonly RectShape _shape = new RectShape();

        public GeometryStyle Style { get => _shape.Style; set => _shape.Style = value; }
        public float Width { get => _shape.Width; set => _shape.Width = value; }
        public float Height { get => _shape.Height; set => _shape.Height = value; }
        public PointF Location { get => _shape.Location; set => _shape.Location = value; }

        public override void Paint(PaintContext e) => _shape.Paint(e);
    }
}

namespace SysaLix.EasyCanvas.Fillings
{
    // Named only by a using line in 003; holds nothing else.
    internal static class NamespaceMarker { }
}

namespace SysaLix.Imaging.EasyCanvas.Property
{
    // Named only by a using line in 003; holds nothing else.
    internal static class NamespaceMarker { }
}

namespace SysaLix.Imaging.EasyCanvas.Element
{
    // Named only by a using line in 003; holds nothing else.
    internal static class NamespaceMarker { }
}
