using System.Drawing;

namespace KeyboardBacklight.Modules.DarkenCalibration.Views
{
    /// <summary>
    /// What the calibration canvas shows: which light and channel, in which font size and colour.
    /// </summary>
    public class DisplaySetting
    {
        public int LightIndex { get; set; }
        public int Channel { get; set; }
        public float FontSize { get; set; } = 20f;
        public Color Color { get; set; } = Color.LawnGreen;
    }
}
