using System.ComponentModel;
using KeyboardBacklight.Modules.DarkenCorrect.Common;
using SysaLix.Service;

namespace KeyboardBacklight.Modules.DarkenCorrectCamera
{
    /// <summary>
    /// Camera, filter wheel and calibration settings of the darken-correct camera.
    /// </summary>
    public class DarkenCorrectCameraConfig : ConfigDataBase
    {
        [DisplayName("相机序号")]
        public int CameraIndex { get; set; }

        [DisplayName("Bayer类型")]
        public int BayerType { get; set; }

        /// <summary>
        /// -1 takes the first wheel found.
        /// </summary>
        [DisplayName("滤光轮ID")]
        public int FilterWheelId { get; set; } = -1;

        [DisplayName("检测孔位")]
        public int FilterPosition { get; set; }

        /// <summary>
        /// Standard light i stands behind filter slot i + 1; used when no calibration file exists yet.
        /// </summary>
        [DisplayName("标准光源波长(nm)")]
        public float[] StandardLights { get; set; } = { 450, 530, 630 };

        [DisplayName("暗角标定文件")]
        public string CalibrationFile { get; set; } = CalibrationData.DefaultFile;

        [Browsable(false)]
        public ConfigData DarkenConfig { get; set; } = new ConfigData();
    }
}
