using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;

namespace KeyboardBacklight.Modules.DarkenCorrect.Common
{
    public enum Channel
    {
        R = 0,
        G = 1,
        B = 2,
        Y = 3
    }

    public enum Status
    {
        NotCalibrated,
        Processing,
        Done,
        Error,
        Abort
    }

    /// <summary>
    /// Spot brightness and position at one grid position.
    /// </summary>
    public class DarkenRatioData
    {
        public float PixelValue { get; set; }
        public Point LightPosition { get; set; }
    }

    /// <summary>
    /// The darken (vignetting) calibration: the image size it was taken at and one entry per light.
    /// </summary>
    public class CalibrationData
    {
        public SizeF ImageSize { get; set; }
        public IList<StandardLightData> LightData { get; set; } = new List<StandardLightData>();
    }

    /// <summary>
    /// Settings of the calibration screen.
    /// </summary>
    public class ConfigData
    {
        [DisplayName("暗角图像保存目录")]
        public string SaveDarkenImageFolder { get; set; }

        [DisplayName("保存暗角图像")]
        public bool EnableSaveDarkenImageFolder { get; set; }

        /// <summary>
        /// 1 to 200.
        /// </summary>
        [DisplayName("字体大小")]
        public int FontSize { get; set; } = 20;
    }
}
