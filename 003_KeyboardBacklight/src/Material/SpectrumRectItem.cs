/*
 * A rectangle marking a spectrum capture area; GetRoiObjects wraps it in a SpectrumRectItemObject,
 * and Type is a fixed label.
 */
using SysaLix.Cocoa.Vision;
using SysaLix.EasyCanvas;
using KeyboardBacklight.Material.Objects;
using System.ComponentModel;

namespace KeyboardBacklight.Material
{
    internal class SpectrumRectItem : RectData
    {
        [Category("A - Generic")]
        [DisplayName("ROI类型")]
        public string Type => "光谱采集区";

        public RoiObject[] GetRoiObjects() => new[] { new SpectrumRectItemObject(this) };
    }
}
