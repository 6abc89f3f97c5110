/*
 * A rectangle marking an indicator-light detection area; GetRoiObjects returns a new one-element
 * array wrapping this item in an IndicatorItemObject, and Type is a fixed read-only label.
 */
using SysaLix.Cocoa.Vision;
using SysaLix.EasyCanvas;
using KeyboardBacklight.Material.Objects;
using System.ComponentModel;

namespace KeyboardBacklight.Material
{
    internal class IndicatorItem : RectData
    {
        [Category("A - Generic")]
        [DisplayName("ROI类型")]
        public string Type => "指示灯检测区";

        public string Name { get; set; }

        public RoiObject[] GetRoiObjects() => new[] { new IndicatorItemObject(this) };
    }
}
