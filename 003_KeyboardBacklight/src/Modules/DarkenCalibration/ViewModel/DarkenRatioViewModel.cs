using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using KeyboardBacklight.Modules.DarkenCalibration.Contexts;
using KeyboardBacklight.Modules.DarkenCalibration.Helper;
using KeyboardBacklight.Modules.DarkenCorrect;
using KeyboardBacklight.Modules.DarkenCorrect.Common;
using KeyboardBacklight.Modules.DarkenCorrectCamera;
using LuxmeterColorimeterCaller;
using SysaLix.Common;
using SysaLix.Imaging;
using SysaLix.Imaging.Files;

namespace KeyboardBacklight.Modules.DarkenCalibration.ViewModel
{
    /// <summary>
    /// Drives the darken-ratio calibration screen: switches the standard light on the filter
    /// wheel, finds its spot in the camera image and files the R, G, B and Y spot values under the
    /// grid position that holds the spot.
    /// </summary>
    public class DarkenRatioViewModel
    {
        // Exposure search range and step in microseconds (the result is rounded to the step), and
        // the spot brightness it aims at.
        private const float MinExposure = 100, MaxExposure = 1000000, StartExposure = 10000, ExposureTolerance = 100;
        private const float TargetBrightness = 30000;

        private readonly DarkenCorrectCameraService _service;
        private Task<ActionResult> _task = Task.FromResult(ActionResult.OK);
        private int _lightIndex;

        public DarkenRatioViewModel(DarkenCorrectCameraService service)
        {
            _service = service;
            Camera = service.Camera;
            Data = service.Calibration;
            Context = DarkenCalibrationContext.Build(Data, service.Grid);
        }

        public ICamera Camera { get; }

        public CalibrationData Data { get; }

        public DarkenCalibrationContext Context { get; }

        public event EventHandler DataUpdated;

        public bool EnableSaveImage { get; set; }

        public string SavePath { get; set; }

        /// <summary>
        /// Light i stands behind filter slot i + 1.
        /// </summary>
        public Task<IActionResult> SetLight(int index)
        {
            return Task.Run(() =>
            {
                var result = _service.SetFilter(index + 1);
                if (result.Success) _lightIndex = index;
                return result;
            });
        }

        /// <summary>
        /// Takes one frame of the current light; its exposure is searched for on the light's first
        /// detection. The frame is kept as {light}_{position}.raw when saving is enabled.
        /// </summary>
        public IActionResult StartDetect()
        {
            var light = Data.LightData[_lightIndex];
            return Start(() =>
            {
                if (light.Exposure <= 0)
                {
                    var found = FindExposure(light);
                    if (!found.Success) return found;
                }

                var frame = Camera.FetchImage(light.Exposure);
                if (!frame.Success) return new ActionResult(frame.Code, frame.Message);
                using (var bayer = frame.Data)
                {
                    DarkenContextItem item = null;
                    var result = Measure(bayer, (i, c, spot) =>
                    {
                        item = i;
                        Store(i.LightItems[light.Index].Channels[c], spot);
                    });
                    if (result.Success && EnableSaveImage)
                    {
                        Directory.CreateDirectory(SavePath);
                        bayer.SaveLORVILORRawFile(Path.Combine(SavePath, $"{light.Index}_{item.PositionIndex}.raw"), false);
                    }

                    return result;
                }
            });
        }

        /// <summary>
        /// Detects the spots in the frames saved by StartDetect.
        /// </summary>
        public IActionResult StartDetectOffline(string folder)
        {
            var images = OfflineImages(folder);
            if (images.Count == 0) return new ActionResult(-1, $"未找到离线图像:{folder}");
            return Start(() => ForEachImage(images, (light, bayer) =>
                Measure(bayer, (item, c, spot) => Store(item.LightItems[light.Index].Channels[c], spot))));
        }

        /// <summary>
        /// Measures the saved frames again with the vignetting divided out: with all lights'
        /// models averaged, or weighted by a spectrum of the light's own wavelength.
        /// </summary>
        public IActionResult StartValidateOffline(string folder, bool withSpectrum)
        {
            var images = OfflineImages(folder);
            if (images.Count == 0) return new ActionResult(-1, $"未找到离线图像:{folder}");
            return Start(() =>
            {
                var infos = Enumerable.Range(0, 4).Select(c => Data.GetDarkenInfos((Channel)c)).ToArray();
                return ForEachImage(images, (light, bayer) =>
                {
                    var spectrum = (withSpectrum
                        ? new[] { new WaveData { WaveLen = light.WaveLength - 1 }, new WaveData { WaveLen = light.WaveLength, Intensity = 1 }, new WaveData { WaveLen = light.WaveLength + 1 } }
                        : null).ToSpectrumInfo();
                    return Measure(bayer, (item, c, spot) => item.LightItems[light.Index].Channels[c].ValidatedPixelValue =
                        LuxmeterColorMeterExt.DarkenCorrect((float)spot.Brightness, spot.Position, Data.ImageSize, infos[c], spectrum));
                });
            });
        }

        public Task<ActionResult> GetTask()
        {
            return _task;
        }

        /// <summary>
        /// Needs every position measured for every light and channel; each position then shows its
        /// Y value relative to the centre, averaged over the lights.
        /// </summary>
        public Task<IActionResult> StatCalc()
        {
            return Task.Run<IActionResult>(() =>
            {
                var missing = Context.Items.Where(d => d.LightItems.Any(l => l.Channels.Any(c => c.PixelValue <= 0))).Select(d => d.PositionName).ToArray();
                if (missing.Length > 0) return new ActionResult(-1, $"以下位置未检测:{string.Join(",", missing)}");
                var center = Context.Items[0];
                foreach (var item in Context.Items)
                {
                    item.StatusText = $"{item.LightItems.Average(l => l.Channels[(int)Channel.Y].PixelValue / center.LightItems[l.LightIndex].Channels[(int)Channel.Y].PixelValue):P1}";
                }

                DataUpdated?.Invoke(this, EventArgs.Empty);
                return ActionResult.OK;
            });
        }

        public void ClearAll()
        {
            foreach (var item in Context.Items) item.Clear();
            DataUpdated?.Invoke(this, EventArgs.Empty);
        }

        public void SaveData()
        {
            _service.SaveCalibration();
        }

        private IActionResult Start(Func<ActionResult> job)
        {
            if (!_task.IsCompleted) return new ActionResult(-1, "正在执行");
            _task = Task.Run(() =>
            {
                try
                {
                    return job();
                }
                catch (Exception ex)
                {
                    return new ActionResult(-1, ex);
                }
            });
            return ActionResult.OK;
        }

        /// <summary>
        /// Searches for an exposure at which the spot is bright but not overexposed.
        /// </summary>
        private ActionResult FindExposure(StandardLightData light)
        {
            ActionResult error = null;
            var found = ExposureHelper.FindValue(MinExposure, MaxExposure, StartExposure, ExposureTolerance, (float min, float max, float input, ref float value) =>
            {
                var frame = Camera.FetchImage((int)input);
                if (!frame.Success)
                {
                    error = new ActionResult(frame.Code, frame.Message);
                    return Assessment.Acceptable;
                }

                using (var bayer = frame.Data)
                {
                    if (bayer.Overexposed()) return Assessment.Over;
                    bayer.GetStandardLightBrightness(out LuxInfo spot);
                    value = (float)spot.Brightness;
                    return value < TargetBrightness ? Assessment.Poor : Assessment.Acceptable;
                }
            });
            if (error != null) return error;
            light.Exposure = (int)found.FindValue.Round(-2);
            return ActionResult.OK;
        }

        /// <summary>
        /// Splits the frame, finds the spot in Y, and hands each channel's spot to store with the
        /// grid position that holds it.
        /// </summary>
        private ActionResult Measure(IBitmapData bayer, Action<DarkenContextItem, int, LuxInfo> store)
        {
            if (!bayer.ExtractBayer(_service.Config.BayerType, out var r, out var g, out var b, out var y))
            {
                return new ActionResult(-1, "图像不是16位Bayer图像");
            }

            var planes = new[] { r, g, b, y };
            try
            {
                if (y.Overexposed()) return new ActionResult(-1, "图像过曝");
                if (!y.GetStandardLightBrightness(out LuxInfo center)) return new ActionResult(-1, "未找到光斑");
                var item = Context.GetItemByPos(center.Position);
                if (item == null) return new ActionResult(-1, $"光斑({center.Position.X},{center.Position.Y})不在检测区域内");
                for (int c = 0; c < planes.Length; c++)
                {
                    planes[c].GetStandardLightBrightness(out LuxInfo spot);
                    store(item, c, spot);
                }

                DataUpdated?.Invoke(this, EventArgs.Empty);
                return ActionResult.OK;
            }
            finally
            {
                foreach (var plane in planes) plane.Dispose();
            }
        }

        private static void Store(DarkenContextChannelItem channel, LuxInfo spot)
        {
            channel.Success = spot.Position.X > -1 && spot.Position.Y > -1;
            channel.Status = channel.Success ? Status.Done : Status.Error;
            channel.PixelValue = channel.Success ? (float)spot.Brightness : 0;
            channel.LightPosition = spot.Position;
        }

        /// <summary>
        /// The {light}_{position}.raw files of the folder with their light.
        /// </summary>
        private List<(StandardLightData Light, string File)> OfflineImages(string folder)
        {
            if (!Directory.Exists(folder)) return new List<(StandardLightData, string)>();
            return Directory.GetFiles(folder, "*_*.raw")
                .Select(f => (Light: Data.LightData.FirstOrDefault(d => $"{d.Index}" == Path.GetFileName(f).Split('_')[0]), File: f))
                .Where(d => d.Light != null).OrderBy(d => d.File).ToList();
        }

        private static ActionResult ForEachImage(List<(StandardLightData Light, string File)> images, Func<StandardLightData, IBitmapData, ActionResult> measure)
        {
            foreach (var (light, file) in images)
            {
                using (var bayer = FileHelper.LoadLORVILORRawFile(file))
                {
                    var result = measure(light, bayer);
                    if (!result.Success) return new ActionResult(result.Code, $"{Path.GetFileName(file)}:{result.Message}");
                }
            }

            return ActionResult.OK;
        }
    }
}
