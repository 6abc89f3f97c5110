using System;
using System.Drawing;
using System.IO;
using System.Threading;
using KeyboardBacklight.Modules.DarkenCorrect.Common;
using LuxmeterColorimeterCaller;
using SysaLix.Common;
using SysaLix.Service;

namespace KeyboardBacklight.Modules.LuxMeter
{
    /// <summary>
    /// Luminance of pixel values from the camera's Y plane, through the darken calibration that
    /// the darken-correct camera saves.
    /// </summary>
    [ServiceVersion("1.0.0.0")]
    public class LuxMeterService : ServiceComponentBase, IConfigurable, ILuxMeterService
    {
        private readonly object _lock = new object();
        private CalibrationData _calibration;
        private BrightnessOperationWithSpectrum.DarkenInfo[] _darkenInfos;

        public LuxMeterService(ContainerItem containerItem)
        {
            ContainerItem = containerItem;
            RoleInterfaces = new[] { typeof(ILuxMeterService) };
        }

        public ContainerItem ContainerItem { get; }

        public LuxMeterConfig Config { get; } = new LuxMeterConfig();

        public override IActionResult DoWork(ServiceContext context, CancellationToken cancellationToken)
        {
            var result = ReloadCalibration();
            if (!result.Success) context.OutputMessage(result.Message, MessageLevel.Warning);
            context.ReportStatus(ServiceState.Running);
            cancellationToken.WaitHandle.WaitOne();
            return ActionResult.OK;
        }

        public IConfigData GetConfigData()
        {
            return Config;
        }

        public IActionResult ApplyConfigData()
        {
            return ActionResult.OK;
        }

        /// <summary>
        /// Reads the calibration file again and sets the pixel-to-luminance curve.
        /// </summary>
        public IActionResult ReloadCalibration()
        {
            lock (_lock)
            {
                _calibration = null;
                if (!File.Exists(Config.CalibrationFile)) return new ActionResult(-1, $"未找到暗角标定文件:{Config.CalibrationFile}");
                try
                {
                    var calibration = CalibrationData.Load(Config.CalibrationFile);
                    _darkenInfos = calibration.GetDarkenInfos(Channel.Y);
                    _calibration = calibration;
                }
                catch (Exception ex)
                {
                    return new ActionResult(-1, ex);
                }

                // No pairs keep the pixel value: a straight curve, so no earlier curve stays in force.
                var pairs = Config.PixLuxPairs?.Length > 0 ? Config.PixLuxPairs : new[] { new PixLux(), new PixLux { PixVal = 1, LuxVal = 1 } };
                BrightnessOperation.setPixLuxPairs(pairs, Config.BaseExposure);
                return ActionResult.OK;
            }
        }

        /// <summary>
        /// The vignetting at the position is divided out (the lights' models weighted by the
        /// spectrum), then the value goes through the curve and is scaled to the base exposure.
        /// </summary>
        public IActionResult<float> GetLv(float pixelValue, PointF position, int exposure, WaveData[] spectrum)
        {
            lock (_lock)
            {
                if (_calibration == null) return new ActionResult<float>(-1, "未加载暗角标定");
                var value = LuxmeterColorMeterExt.DarkenCorrect(pixelValue, position, _calibration.ImageSize, _darkenInfos, spectrum.ToSpectrumInfo());
                var lv = BrightnessOperation.Pix2Lux(value);
                BrightnessOperation.adjustLux(ref lv, exposure);
                return new ActionResult<float>(lv);
            }
        }
    }
}
