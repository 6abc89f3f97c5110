/*
 * Outlines an indicator glow area on the canvas and colours the border from the latest result,
 * which it reads through the wrapped GlowItemContext on each Paint. The border is green when the
 * result passed, red when it failed and purple before any result exists. The result text shape is
 * drawn after the border, so it sits on top.
 */
using System.Drawing;
using KeyboardBacklight.Framework.Visual;
using KeyboardBacklight.Material.Models;
using SysaLix.EasyCanvas;
using SysaLix.EasyCanvas.Shapes;
using SysaLix.EasyCanvas.Style;

namespace KeyboardBacklight.Material.Objects
{
    internal class IndicatorGlowItemContextObject : RectVisualObject, IItemObject<GlowItemContext>
    {
        private readonly SimpleTextShape _resultTextShape;
        private readonly RectShape _rectShape;

        public GlowItemContext DataItem { get; }

        public IndicatorGlowItemContextObject(GlowItemContext glowItemContext, bool disabled = false) : base(glowItemContext.GlowItem)
        {
            DataItem = glowItemContext;
            Style.Stroke.Color = Color.MediumPurple;
            _resultTextShape = new()
            {
                FontSize = 18f,
                ScaleFont = true,
                Style = { Stroke = { Color = Color.Orange } }
            };

            _rectShape = new()
            {
                Style = { Stroke = { LineStyle = LineStyle.Solid } }
            };
            Disable = disabled;
        }

        public override void Paint(PaintContext e)
        {
            // The cast throws InvalidCastException when the view is not a GlowSettingView.
            var view = (GlowSettingView)DataItem.GetPropertyGridView();
            var result = view.Result;
            if (result.HasResult)
            {
                // 分析完成，显示结果
                // 背景矩形框
                Style.Stroke.Color = result.IsPassed
                    ? Color.LightGreen
                    : Color.Red;

                // The stroke colour must be set before base.Paint, which draws the rectangle with
                // it.
                base.Paint(e);
            }
            else
            {
                // 设置项
                Style.Stroke.Color = Color.MediumPurple;

                // 背景矩形框
                base.Paint(e);
            }
            // 绘制结果
            _resultTextShape.Paint(e);
        }

        public object GetData()
        {
            return DataItem;
        }

        /// <summary>
        /// Disposes the text shape after the base object's resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            _resultTextShape?.Dispose();
        }
    }
}
