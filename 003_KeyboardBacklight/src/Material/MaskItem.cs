/*
 * A rectangle marking a masked area; GetRoiObjects wraps it in a new MaskItemObject, and Type is a
 * fixed label.
 */
using SysaLix.Cocoa.Vision;
using SysaLix.EasyCanvas;
using KeyboardBacklight.Material.Objects;
using System.ComponentModel;

namespace KeyboardBacklight.Material
{
    internal class MaskItem : RectData
    {
        [Category("A - Generic")]
        [DisplayName("ROI类型")]
        public string Type => "屏蔽区";

        public RoiObject[] GetRoiObjects() => new[] { new MaskItemObject(this) };
    }
}
