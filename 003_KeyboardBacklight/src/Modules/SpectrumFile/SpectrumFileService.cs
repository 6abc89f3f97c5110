/*
 * Serves ISpectrumService from a text file instead of a device. GetValue and ShowGetValueWindow
 * both go through the static Load, which keeps each line that parses as wavelength and intensity.
 * The provider creates the service for a container item, and DoWork only reports Running and waits
 * for cancellation. GetValue rereads Config.FilePath on every call, so a changed path applies at
 * once; ApplyConfigData has nothing to apply.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using SysaLix.Common;
using SysaLix.Service;

namespace KeyboardBacklight.Modules.SpectrumFile
{
    public class SpectrumFileConfig : ConfigDataBase
    {
        /// <summary>
        /// 文本文件，每行“波长,强度”（逗号、制表符或空格分隔）；其它行被跳过
        /// </summary>
        [DisplayName("光谱文件")]
        public string FilePath { get; set; } = "spectrum.txt";
    }

    [ServiceProvider("光谱文件加载"), ProviderVersion("1.0.0.0")]
    public class SpectrumFileProvider : ServiceProvider
    {
        public override IActionResult<IServiceComponent> CreateInstance(ContainerItem containerItem)
        {
            return new ActionResult<IServiceComponent>(new SpectrumFileService(containerItem));
        }
    }

    /// <summary>
    /// A spectrometer without a device: every reading is the spectrum saved in a file.
    /// </summary>
    [ServiceVersion("1.0.0.0")]
    public class SpectrumFileService : ServiceComponentBase, IConfigurable, ISpectrumService
    {
        public SpectrumFileService(ContainerItem containerItem)
        {
            ContainerItem = containerItem;
            RoleInterfaces = new[] { typeof(ISpectrumService) };
        }

        public ContainerItem ContainerItem { get; }

        public SpectrumFileConfig Config { get; } = new SpectrumFileConfig();

        /// <summary>
        /// The file's spectrum; exposure and black level were fixed when it was recorded.
        /// </summary>
        public IActionResult<WaveData[]> GetValue(int exposure, int blackLevel)
        {
            // Both arguments are ignored, and the file is read anew on each call, so edits to it
            // appear in the next reading; a relative path resolves against the process's current
            // directory.
            return Load(Config.FilePath);
        }

        /// <summary>
        /// Asks for a file and returns its spectrum with the given settings.
        /// </summary>
        public IActionResult<SpectrumData> ShowGetValueWindow(SpectrumData spectrumData)
        {
            using (var dlg = new OpenFileDialog { Title = "光谱文件加载", Filter = "光谱文件|*.txt;*.csv|所有文件|*.*" })
            {
                if (dlg.ShowDialog() != DialogResult.OK)
                {
                    // Cancelling gives code -1 with an empty message; a failed load also has code
                    // -1, but it carries a message.
                    return new ActionResult<SpectrumData>(-1, "");
                }
                var result = Load(dlg.FileName);
                if (!result.Success)
                {
                    return new ActionResult<SpectrumData>(result.Code, result.Message);
                }
                return new ActionResult<SpectrumData>(new SpectrumData
                {
                    Exposure = spectrumData?.Exposure ?? 1000,
                    BlackLevel = spectrumData?.BlackLevel ?? 0,
                    WaveData = result.Data
                });
            }
        }

        public static IActionResult<WaveData[]> Load(string path)
        {
            if (!File.Exists(path))
            {
                return new ActionResult<WaveData[]>(-1, "光谱文件不存在：" + path);
            }
            var data = new List<WaveData>();
            foreach (var line in File.ReadAllLines(path))
            {
                // RemoveEmptyEntries collapses runs of separators, so "450.5,  1200" splits into
                // two parts; columns after the second are ignored.
                var parts = line.Split(new[] { ',', '\t', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                // Parsing uses the invariant culture, so the decimal mark is '.' on any machine
                // locale; a header such as "nm,count" fails to parse and is skipped.
                if (parts.Length >= 2
                    && float.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var waveLen)
                    && float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var intensity))
                {
                    // Math.Round rounds halves to even, so an intensity of 1200.5 becomes 1200 and
                    // 1201.5 becomes 1202.
                    data.Add(new WaveData { WaveLen = waveLen, Intensity = (int)Math.Round(intensity) });
                }
            }
            // A file with no usable line fails here instead of returning an empty spectrum.
            if (data.Count == 0)
            {
                return new ActionResult<WaveData[]>(-1, "光谱文件无数据：" + path);
            }
            return new ActionResult<WaveData[]>(data.ToArray());
        }

        public override IActionResult DoWork(ServiceContext context, CancellationToken cancellationToken)
        {
            context.ReportStatus(ServiceState.Running);
            // Blocks the worker thread until the service is stopped; the service has no background
            // work.
            cancellationToken.WaitHandle.WaitOne();
            return ActionResult.OK;
        }

        public override IRoleInterface GetInterface(Type interfaceType)
        {
            // Returns itself for any requested type.
            return this;
        }

        public IConfigData GetConfigData()
        {
            return Config;
        }

        public IActionResult ApplyConfigData()
        {
            return ActionResult.OK;
        }
    }
}
