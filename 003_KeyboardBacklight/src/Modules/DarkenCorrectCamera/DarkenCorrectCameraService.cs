using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using KeyboardBacklight.Modules.DarkenCalibration.DataObjects;
using KeyboardBacklight.Modules.DarkenCalibration.Helper;
using KeyboardBacklight.Modules.DarkenCalibration.ViewModel;
using KeyboardBacklight.Modules.DarkenCalibration.Views;
using KeyboardBacklight.Modules.DarkenCorrect.Common;
using SysaLix.Common;
using SysaLix.EfwFilterWheel;
using SysaLix.Imaging;
using SysaLix.Service;

namespace KeyboardBacklight.Modules.DarkenCorrectCamera
{
    /// <summary>
    /// The multispectral camera: a Bayer camera behind a filter wheel, giving R, G, B and Y planes.
    /// It owns the darken calibration, which its control panel edits and saves to the file the
    /// luxmeter service reads.
    /// </summary>
    [ServiceVersion("1.0.0.0")]
    public class DarkenCorrectCameraService : ServiceComponentBase, IConfigurable, IControlPanel, IDarkenCorrectCameraService
    {
        private readonly object _lock = new object();
        private Device _wheel;
        private CalibrationData _calibration;

        public DarkenCorrectCameraService(ContainerItem containerItem)
        {
            ContainerItem = containerItem;
            RoleInterfaces = new[] { typeof(IDarkenCorrectCameraService) };
            ApplyConfigData();
        }

        public ContainerItem ContainerItem { get; }

        public DarkenCorrectCameraConfig Config { get; } = new DarkenCorrectCameraConfig();

        public ICamera Camera { get; set; }

        /// <summary>
        /// The grid the calibration is measured on.
        /// </summary>
        public DarkenConfig Grid { get; } = new DarkenConfig();

        /// <summary>
        /// Read from the calibration file on first use, or made from the configured lights.
        /// </summary>
        public CalibrationData Calibration => _calibration ??= File.Exists(Config.CalibrationFile)
            ? CalibrationData.Load(Config.CalibrationFile)
            : CalibrationData.Create(Config.StandardLights, Grid.Rows * Grid.Columns + 1);

        public override IActionResult DoWork(ServiceContext context, CancellationToken cancellationToken)
        {
            context.ReportStatus(ServiceState.Running);
            cancellationToken.WaitHandle.WaitOne();
            lock (_lock)
            {
                _wheel?.Close();
                _wheel = null;
            }

            return ActionResult.OK;
        }

        public IConfigData GetConfigData()
        {
            return Config;
        }

        public IActionResult ApplyConfigData()
        {
            lock (_lock)
            {
                Camera = new Common.Hardware.Camera(Config.CameraIndex);
                _wheel?.Close();
                _wheel = null;
                _calibration = null;
            }

            return ActionResult.OK;
        }

        /// <summary>
        /// Turns the filter wheel to a slot, opening the wheel on first use.
        /// </summary>
        public IActionResult SetFilter(int position)
        {
            lock (_lock)
            {
                if (_wheel == null)
                {
                    var id = Config.FilterWheelId >= 0 ? Config.FilterWheelId : DeviceFactory.Instance.GetDeviceList().Data?.FirstOrDefault() ?? -1;
                    var device = DeviceFactory.Instance.GetDevice(id);
                    if (!device.Success) return new ActionResult(-1, $"未找到滤光轮{id}");
                    _wheel = device.Data;
                }

                return _wheel.SetPosition(position) ? ActionResult.OK : new ActionResult(-1, $"滤光轮无法切换到孔位{position}");
            }
        }

        /// <summary>
        /// One frame through the inspection slot, split into planes; the spectrum is not needed
        /// here, the luxmeter service corrects the values it reads.
        /// </summary>
        public IActionResult<ImagePack> FetchImage(int exposure, WaveData[] spectrum)
        {
            lock (_lock)
            {
                var result = SetFilter(Config.FilterPosition);
                if (!result.Success) return new ActionResult<ImagePack>(result.Code, result.Message);
                var frame = Camera.FetchImage(exposure);
                if (!frame.Success) return new ActionResult<ImagePack>(frame.Code, frame.Message);
                using (var bayer = frame.Data)
                {
                    if (!bayer.ExtractBayer(Config.BayerType, out var r, out var g, out var b, out var y))
                    {
                        return new ActionResult<ImagePack>(-1, "图像不是16位Bayer图像");
                    }

                    return new ActionResult<ImagePack>(new ImagePack { R = r, G = g, B = b, Y = y });
                }
            }
        }

        public void SaveCalibration()
        {
            Calibration.Save(Config.CalibrationFile);
        }

        /// <summary>
        /// Opens the calibration screen; a calibration without an image size takes it from a frame.
        /// </summary>
        public IActionResult ShowControlPanel(ServiceContext context)
        {
            if (Calibration.ImageSize.IsEmpty)
            {
                var frame = Camera.FetchImage(0);
                if (!frame.Success)
                {
                    MessageBox.Show(frame.Message);
                    return frame;
                }

                using (frame.Data) Calibration.ImageSize = new System.Drawing.SizeF(frame.Data.Width, frame.Data.Height);
            }

            using (var form = new FormDarkenRatio(Config.DarkenConfig, new DarkenRatioViewModel(this)) { StartPosition = FormStartPosition.CenterParent })
            {
                form.ShowDialog();
            }

            return ActionResult.OK;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing) _wheel?.Close();
        }
    }
}
