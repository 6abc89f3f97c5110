using System;
using System.Threading.Tasks;
using KeyboardBacklight.Modules.DarkenCalibration.Contexts;
using KeyboardBacklight.Modules.DarkenCorrect.Common;
using SysaLix.Common;
using SysaLix.Imaging;

namespace KeyboardBacklight.Modules.DarkenCalibration.ViewModel
{
    /// <summary>
    /// Drives the darken-ratio calibration screen over a camera and the calibration data.
    /// </summary>
    public class DarkenRatioViewModel
    {
        private Task<ActionResult> _task = Task.FromResult(ActionResult.OK);

        public DarkenRatioViewModel(ICamera camera, CalibrationData data, DarkenCalibrationContext context)
        {
            Camera = camera;
            Data = data;
            Context = context;
        }

        public ICamera Camera { get; }

        public CalibrationData Data { get; }

        public DarkenCalibrationContext Context { get; }

        public event EventHandler DataUpdated;

        public bool EnableSaveImage { get; set; }

        public string SavePath { get; set; }

        public Task<IActionResult> SetLight(int index)
        {
            return Task.FromResult<IActionResult>(new ActionResult(-1, "未接入光源控制"));
        }

        public IActionResult StartDetect()
        {
            return new ActionResult(-1, "未接入光斑检测");
        }

        public IActionResult StartDetectOffline(string folder)
        {
            return new ActionResult(-1, "未接入光斑检测");
        }

        public IActionResult StartValidateOffline(string folder, bool withSpectrum)
        {
            return new ActionResult(-1, "未接入反校验");
        }

        public Task<ActionResult> GetTask()
        {
            return _task;
        }

        public Task<IActionResult> StatCalc()
        {
            return Task.FromResult<IActionResult>(new ActionResult(-1, "未接入计算"));
        }

        public void ClearAll()
        {
            foreach (var item in Context.Items) item.Clear();
            DataUpdated?.Invoke(this, EventArgs.Empty);
        }

        public void SaveData()
        {
        }
    }
}
