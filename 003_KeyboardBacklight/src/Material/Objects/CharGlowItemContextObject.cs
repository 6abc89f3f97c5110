/*
 * Draws one character glow area on the canvas: a bordered rectangle, the setting's name at its
 * top-left corner, and below the name either the measured values or the configured print size.
 * Each Paint call reads the settings view and result again from the wrapped GlowItemContext, so
 * colours and text follow the latest analysis. The border is green for a pass, red for a fail and
 * purple before any result exists. Keys flagged as maximum or minimum luminance also get a larger
 * coloured frame.
 */
using System.Drawing;
using KeyboardBacklight.Framework.Extension;
using KeyboardBacklight.Framework.Visual;
using KeyboardBacklight.Material.Extension;
using KeyboardBacklight.Material.Models;
using SysaLix.Cocoa.SDK.Extensions;
using SysaLix.EasyCanvas;
using SysaLix.EasyCanvas.Shapes;
using SysaLix.EasyCanvas.Style;
using SysaLix.PictureProcessor;
using ContentAlignment = SysaLix.EasyCanvas.ContentAlignment;

namespace KeyboardBacklight.Material.Objects
{
    internal class CharGlowItemContextObject : RectVisualObject, IItemObject<GlowItemContext>
    {
        private readonly SimpleTextShape _resultTextShape;
        private readonly SimpleTextShape _nameTextShape;
        private readonly RectShape _rectShape;

        public GlowItemContext DataItem { get; }

        public CharGlowItemContextObject(GlowItemContext glowItemContext, bool disabled = false) : base(glowItemContext.GlowItem)
        {
            DataItem = glowItemContext;
            Style.Stroke.Color = Color.MediumPurple;

            _resultTextShape = new()
            {
                FontSize = 18f,
                ScaleFont = true,
                Style = { Stroke = { Color = Color.Orange } }
            };
            _nameTextShape = new()
            {
                FontSize = 32f,
                ScaleFont = true,
                Style = { Stroke = { Color = Style.Stroke.Color } }
            };

            _rectShape = new()
            {
                Style = { Stroke = { LineStyle = LineStyle.Solid } }
            };

            Disable = disabled;
        }

        public override void Paint(PaintContext e)
        {
            // The cast throws InvalidCastException when the context's view is of another type.
            var view = (CharGlowSettingView)DataItem.GetPropertyGridView();
            _nameTextShape.TextContent = view.Name;
            SetTextLocation(_nameTextShape, Location, ContentAlignment.TopLeft, 10, 0);
            _nameTextShape.Paint(e);

            // Offsetting by the name's font size (32) places the result text one name line below
            // the name, 5 units in from the left edge.
            SetTextLocation(_resultTextShape, Location, ContentAlignment.TopLeft, 5, _nameTextShape.FontSize);

            GlowItemResult result = view.Result;
            if (result.HasResult)
            {
                // 分析完成，显示结果
                // 背景矩形框
                Style.Stroke.Color = result.IsPassed
                    ? Color.LightGreen
                    : Color.Red;

                // The stroke colour has to be set before base.Paint, which draws the rectangle
                // with it; the text painted afterwards lies on top of the rectangle.
                base.Paint(e);

                // Example: Lv 123.4567 failing and LC 0.8512 passing gives "123.457 [X]" and then
                // "85.12 %" (percent formatting follows the current culture), followed by optional
                // CIE x,y values with four decimals and the glow area; only the layout where
                // Disable is false adds the print size line.
                _resultTextShape.TextContent = Disable
                    ? $"{result.Lv:f3}{(result.IsLvPassed ? "" : " [X]")}\r\n{result.LC:P2}{(result.IsLCPassed ? "" : " [X]")}" +
                       (result.CIExy.HasValue ? $"\r\n{result.CIExy.Value.x:F4},{result.CIExy.Value.y:F4}" : "") +
                       GetGlowSizeText(result)

                    : $"{result.Lv:f3}{(result.IsLvPassed ? "" : " [X]")}\r\n{result.LC:P2}{(result.IsLCPassed ? "" : " [X]")}" +
                       (result.CIExy.HasValue ? $"\r\n{result.CIExy.Value.x:F4},{result.CIExy.Value.y:F4}" : "") +
                       GetGlowSizeText(result) +
                       $"\r\n{view.PrintSize:f2} mm²";   // 打印光斑框的大小

                // Both frames are 22 units wider and taller than the item and share its Location;
                // when a key is both maximum and minimum, the yellow frame is painted last over
                // the aqua one.
                if (result.IsMaxLvKey)
                {
                    _rectShape.Location = Location;
                    _rectShape.Width = Width + 22;
                    _rectShape.Height = Height + 22;
                    _rectShape.Style.Stroke.Color = Color.Aqua;
                    _rectShape.Style.Stroke.StrokeWidth = 2;
                    _rectShape.Paint(e);
                }
                if (result.IsMinLvKey)
                {
                    _rectShape.Location = Location;
                    _rectShape.Width = Width + 22;
                    _rectShape.Height = Height + 22;
                    _rectShape.Style.Stroke.Color = Color.Yellow;
                    _rectShape.Style.Stroke.StrokeWidth = 2;
                    _rectShape.Paint(e);
                }
            }
            else
            {
                // 设置项
                Style.Stroke.Color = Color.MediumPurple;

                // 背景矩形框
                base.Paint(e);

                // 打印光斑框的大小
                _resultTextShape.TextContent = $"{view.PrintSize:f2} mm²";
            }
            // 绘制结果
            _resultTextShape.Paint(e);
        }

        /// <summary>
        /// 生成显示光斑面积的字符串
        /// </summary>
        private string GetGlowSizeText(GlowItemResult result)
        {
            // Returning null adds nothing to the result text, because string concatenation treats
            // null as an empty string.
            if (!DataItem.DesignerContext.ShowGlowSize)
            {
                return null;
            }
            return $"\r\n{result.GlowSize:f2} mm²";
        }

        /// <summary>
        /// Hands back the wrapped context as an untyped object.
        /// </summary>
        public object GetData()
        {
            return DataItem;
        }

        /// <summary>
        /// Base resources are released first, then the two text shapes.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            _resultTextShape?.Dispose();
            _nameTextShape?.Dispose();
        }

        /// <summary>
        /// Anchors the text at a point on the item's edge or centre and sets the text alignment to
        /// the opposite side of that point. The offsets treat Location as the item's centre: with
        /// Location (200,100), Width 100, Height 40 and TopLeft padding (10,0), the anchor is
        /// (160,80).
        /// </summary>
        private void SetTextLocation(SimpleTextShape textShape, PointF baseLocation, ContentAlignment alignment, float paddingX, float paddingY)
        {
            switch (alignment)
            {
                case ContentAlignment.TopLeft:
                    textShape.Location = GdiDrawingHelper.OffsetPoint(baseLocation, -Width / 2f + paddingX, -Height / 2f + paddingY);
                    textShape.TextAlign = ContentAlignment.BottomRight;
                    break;

                case ContentAlignment.TopCenter:
                    textShape.Location = GdiDrawingHelper.OffsetPoint(baseLocation, 0, -Height / 2f + paddingY);
                    textShape.TextAlign = ContentAlignment.BottomCenter;
                    break;

                case ContentAlignment.TopRight:
                    textShape.Location = GdiDrawingHelper.OffsetPoint(Location, Width / 2f - paddingX, -Height / 2f + paddingY);
                    textShape.TextAlign = ContentAlignment.BottomLeft;
                    break;

                case ContentAlignment.MiddleLeft:
                    textShape.Location = GdiDrawingHelper.OffsetPoint(Location, -Width / 2f + paddingX, 0);
                    textShape.TextAlign = ContentAlignment.MiddleRight;
                    break;

                // MiddleCenter ignores both paddings.
                case ContentAlignment.MiddleCenter:
                    textShape.Location = Location;
                    textShape.TextAlign = ContentAlignment.MiddleCenter;
                    break;

                case ContentAlignment.MiddleRight:
                    textShape.Location = GdiDrawingHelper.OffsetPoint(Location, Width / 2f - paddingX, 0);
                    textShape.TextAlign = ContentAlignment.MiddleLeft;
                    break;

                case ContentAlignment.BottomLeft:
                    textShape.Location = GdiDrawingHelper.OffsetPoint(Location, -Width / 2f + paddingX, Height / 2f - paddingY);
                    textShape.TextAlign = ContentAlignment.TopRight;
                    break;

                case ContentAlignment.BottomCenter:
                    textShape.Location = GdiDrawingHelper.OffsetPoint(Location, 0, Height / 2f - paddingY);
                    textShape.TextAlign = ContentAlignment.TopCenter;
                    break;

                case ContentAlignment.BottomRight:
                    textShape.Location = GdiDrawingHelper.OffsetPoint(Location, Width / 2f - paddingX, Height / 2f - paddingY);
                    textShape.TextAlign = ContentAlignment.TopLeft;
                    break;
            }
        }
    }
}
