/*
 * Draws a flat background by passing size, position and style straight through to one inner
 * rectangle shape, and skips painting while hidden.
 */
using SysaLix.EasyCanvas;
using SysaLix.EasyCanvas.Fillings;
using SysaLix.EasyCanvas.Shapes;
using SysaLix.EasyCanvas.Style;
using System.Drawing;

namespace KeyboardBacklight.Modules.DarkenCalibration.Views.VisionObjects
{
    /// <summary>
    /// 纯色铺满背景
    /// </summary>
    class SolidColorBackground : IPaint
    {
        protected RectShape Shape = new RectShape();
        public virtual float Width { get => Shape.Width; set => Shape.Width = value; }
        public virtual float Height { get => Shape.Height; set => Shape.Height = value; }
        public virtual PointF Location { get => Shape.Location; set => Shape.Location = value; }
        public virtual GeometryStyle Style { get => Shape.Style; }

        public virtual bool Visible { get; set; } = true;

        public void Paint(PaintContext e)
        {
            // When hidden, nothing is drawn, but the shape keeps its size and style for when it is
            // shown again.
            if (!Visible) { return; }
            Shape.Paint(e);
        }
    }
}
