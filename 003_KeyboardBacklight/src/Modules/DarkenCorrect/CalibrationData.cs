using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using LuxmeterColorimeterCaller;
using Newtonsoft.Json;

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
        /// <summary>
        /// Where the darken-correct camera saves the calibration and the luxmeter service reads it.
        /// </summary>
        public static readonly string DefaultFile = Path.Combine("Data", "Calibration", "Darken.json");

        public SizeF ImageSize { get; set; }
        public IList<StandardLightData> LightData { get; set; } = new List<StandardLightData>();

        /// <summary>
        /// One light per wavelength, named by it, each channel with a zero entry per grid position.
        /// </summary>
        public static CalibrationData Create(IEnumerable<float> waveLengths, int positions)
        {
            var data = new CalibrationData();
            foreach (var waveLength in waveLengths)
            {
                data.LightData.Add(new StandardLightData { Index = data.LightData.Count, Name = $"{waveLength} nm", WaveLength = waveLength });
            }

            foreach (var channel in data.LightData.SelectMany(d => d.ChannelData.Append(d.ChannelY)))
            {
                while (channel.DarkenRatioDataList.Count < positions) channel.DarkenRatioDataList.Add(new DarkenRatioData());
            }

            return data;
        }

        public static CalibrationData Load(string file)
        {
            return JsonConvert.DeserializeObject<CalibrationData>(File.ReadAllText(file));
        }

        public void Save(string file)
        {
            var folder = Path.GetDirectoryName(Path.GetFullPath(file));
            Directory.CreateDirectory(folder);
            File.WriteAllText(file, JsonConvert.SerializeObject(this, Formatting.Indented));
        }

        /// <summary>
        /// The vignetting model of each light in one channel, fitted through 002 to the spot values
        /// relative to the centre position (entry 0); lights without a centre value are left out.
        /// </summary>
        public BrightnessOperationWithSpectrum.DarkenInfo[] GetDarkenInfos(Channel channel)
        {
            var infos = new List<BrightnessOperationWithSpectrum.DarkenInfo>();
            foreach (var light in LightData)
            {
                var list = light.GetChannelData(channel).DarkenRatioDataList;
                if (list.Count == 0 || list[0].PixelValue <= 0) continue;
                var spots = list.Where(d => d.PixelValue > 0)
                    .Select(d => new LuxInfo { Brightness = d.PixelValue, Position = d.LightPosition }).ToArray();
                BrightnessOperation.BuildDarkenCorrectSimple((int)ImageSize.Width, (int)ImageSize.Height, list[0].PixelValue, spots, out var ratio);
                infos.Add(new BrightnessOperationWithSpectrum.DarkenInfo { Saturation = list[0].PixelValue, WaveLen = (int)light.WaveLength, DarkenRatio6f = ratio });
            }

            return infos.ToArray();
        }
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
