/*
 * Draws one calibration item as a disabled rectangle sized and placed from the item, with a
 * centered label over it. Each paint reads the shared display setting to choose the light and
 * channel, then shows the position name, the pixel value and the validated pixel value, the values
 * rounded to whole numbers.
 */
using KeyboardBacklight.Modules.DarkenCalibration.Contexts;
using SysaLix.EasyCanvas;
using SysaLix.EasyCanvas.Objects;
using SysaLix.EasyCanvas.Shapes;
using System.Drawing;

namespace KeyboardBacklight.Modules.DarkenCalibration.Views.VisionObjects
{
    /// <summary>
    /// 暗校准上下文项的画布对象
    /// </summary>
    public class DarkenContextItemObject : RectObject
    {
        private readonly DarkenContextItem _item;
        private readonly DisplaySetting _setting;
        private readonly SimpleTextShape _textShape;

        public DarkenContextItemObject(DarkenContextItem item, DisplaySetting setting)
        {
            _item = item;
            _setting = setting;
            _textShape = new SimpleTextShape();
            _textShape.Location = _item.Location;
            _textShape.ScaleFont = true;
            _textShape.TextAlign = SysaLix.EasyCanvas.ContentAlignment.MiddleCenter;
            // The style is cloned so that recoloring the label's stroke leaves this rectangle's
            // own style untouched.
            _textShape.Style = this.Style.Clone();
            _textShape.Style.Stroke.Color = Color.LawnGreen;
            this.Width = _item.Width;
            this.Height = _item.Height;
            this.Location = _item.Location;
            this.Disable = true;
        }

        public override void Paint(PaintContext e)
        {
            base.Paint(e);
            // The channel is looked up on every paint, so a changed setting shows a different
            // light or channel at the next repaint.
            var channel = _item.LightItems[_setting.LightIndex].Channels[_setting.Channel];
            _textShape.FontSize = _setting.FontSize;
            _textShape.Style.Stroke.Color = _setting.Color;
            _textShape.TextContent = string.Format("{0}\r\n{1:f0}\r\n{2:f0}", 
                _item.PositionName, channel.PixelValue, channel.ValidatedPixelValue);
            _textShape.Paint(e);
        }
    }
}
