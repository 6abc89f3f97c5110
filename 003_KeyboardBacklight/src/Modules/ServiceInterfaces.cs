using System;
using System.Drawing;
using KeyboardBacklight;
using SysaLix.Cocoa.SDK;
using SysaLix.Common;
using SysaLix.Service;

namespace KeyboardBacklight.Modules
{
    /// <summary>
    /// The PLC side of the machine: tray arrivals and FPC light-up notices.
    /// </summary>
    public interface IHardwareController : IRoleInterface
    {
        bool Connected { get; }
        Action<int> TrayEvent { get; set; }
        event EventHandler<int> FPCConnectEvent;
    }

    public interface IBarcodeReaderService : IRoleInterface
    {
        event EventHandler<string> BarcodeReceived;
    }

    public interface ISpectrumService : IRoleInterface
    {
        IActionResult<WaveData[]> GetValue(int exposure, int blackLevel);
        IActionResult<SpectrumData> ShowGetValueWindow(SpectrumData spectrumData);
    }

    /// <summary>
    /// The multispectral camera: R, G, B and Y planes corrected for vignetting.
    /// </summary>
    public interface IDarkenCorrectCameraService : IRoleInterface
    {
        IActionResult<ImagePack> FetchImage(int exposure, WaveData[] spectrum);
    }

    /// <summary>
    /// Luminance and colour from an ImagePack through the darken calibration.
    /// </summary>
    public interface ILuxMeterService : IRoleInterface
    {
        IActionResult ReloadCalibration();
        /// <summary>
        /// Luminance (cd/m²) of a Y-plane value read at position (image px) of a picture taken with
        /// exposure under light with spectrum (may be null), through the calibration ReloadCalibration
        /// loaded; fails when none is loaded.
        /// </summary>
        IActionResult<float> GetLv(float pixelValue, PointF position, int exposure, WaveData[] spectrum);
    }

    /// <summary>
    /// The keyboard light controller that powers the product under test.
    /// </summary>
    public interface IKeyboardLight : IRoleInterface
    {
        string Name { get; }
        /// <summary>
        /// Extra tries for a layer whose result is NG_Material.
        /// </summary>
        int AutoTuneTimes { get; }
        IActionResult BeforeStartInspection(int trayIndex);
        IActionResult SetLight(int trayIndex, Light light, KeyboardLightEnv env, string serialNumber);
        /// <summary>
        /// Current in mA; negative when it could not be read.
        /// </summary>
        float GetCurrent(int trayIndex);
        /// <summary>
        /// Code 204 stops the tries of the layer.
        /// </summary>
        IActionResult ReportResult(ResultType result, KeyboardBacklightTrayItem trayItem);
        IActionResult LightUpTest(int trayIndex, string serialNumber);
        IActionResult Stop(int trayIndex);
    }
}
