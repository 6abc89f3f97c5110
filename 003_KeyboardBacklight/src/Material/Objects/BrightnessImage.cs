/*
 * Draws a bitmap brightened through Direct2D effects when EnhanceBrightness is on and the render
 * target is a DeviceContext; in every other case it falls back to the base image drawing.
 */
using SharpDX.Direct2D1.Effects;

namespace KeyboardBacklight.Material.Objects
{
    /// <summary>
    /// 图片绘制
    /// </summary>
    internal class BrightnessImage : SysaLix.EasyCanvas.ImagePainter
    {
        public bool EnhanceBrightness { get; set; } = true;

        protected override void DrawBitmap(SysaLix.EasyCanvas.PaintContext e, SharpDX.Direct2D1.Bitmap bmp)
        {
            if (EnhanceBrightness)
            {
                var dc = e.RenderTarget as SharpDX.Direct2D1.DeviceContext;
                if (dc is not null)
                {
                    using var brightness = new Brightness(dc);
                    brightness.SetInput(0, bmp, true);
                    // A white point of (0.3, 1) maps input level 0.3 to full output, which
                    // stretches dim pixels strongly upward.
                    brightness.WhitePoint = new SharpDX.Mathematics.Interop.RawVector2(0.3f, 1f);

                    using var transform = new AffineTransform2D(dc);
                    transform.SetInputEffect(0, brightness);
                    // Only the viewport scale is applied to the effect output, and the return
                    // after DrawImage skips the base drawing.
                    transform.TransformMatrix *= SharpDX.Matrix3x2.Scaling(e.ViewPort.Scale, e.ViewPort.Scale);

                    dc.DrawImage(transform);
                    return;
                }
            }
            base.DrawBitmap(e, bmp);
        }
    }
}
