/*
 * A rectangle marking a locating hole; GetRoiObjects wraps it in a PinItemObject and passes
 * disabled through, false unless given.
 */
using SysaLix.Cocoa.Vision;
using SysaLix.EasyCanvas;
using KeyboardBacklight.Material.Objects;
using System.ComponentModel;

namespace KeyboardBacklight.Material
{
    internal class PinItem : RectData
    {
        [Category("A - Generic")]
        [DisplayName("ROI类型")]
        public string Type => "定位孔";

        public RoiObject[] GetRoiObjects(bool disabled = false) => new[] { new PinItemObject(this, disabled)  };
    }
}
