using System.ComponentModel;
using KeyboardBacklight.Modules.DarkenCorrect.Common;
using LuxmeterColorimeterCaller;
using SysaLix.Service;

namespace KeyboardBacklight.Modules.LuxMeter
{
    /// <summary>
    /// Where the darken calibration is read from, and the pixel-to-luminance curve.
    /// </summary>
    public class LuxMeterConfig : ConfigDataBase
    {
        [DisplayName("暗角标定文件")]
        public string CalibrationFile { get; set; } = CalibrationData.DefaultFile;

        /// <summary>
        /// The exposure the curve was taken at, in microseconds.
        /// </summary>
        [DisplayName("基准曝光")]
        public float BaseExposure { get; set; } = 10000;

        /// <summary>
        /// Pixel value and luminance pairs; none keeps the pixel value.
        /// </summary>
        [DisplayName("像素亮度对照")]
        public PixLux[] PixLuxPairs { get; set; } = new PixLux[0];
    }
}
