/*
 * Wraps a spectrometer SDK singleton as a hosted service. The provider creates the service, and
 * DoWork initializes the device, reports Running, idles until cancelled and then releases the
 * device. While it runs, GetValue sets the integration time and reads one smoothed spectrum from
 * the configured device index. Both dialog methods open the same control panel bound to this
 * service. GetValue refuses to read until the SDK reports Inited, so it depends on DoWork having
 * initialized the device first.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using SysaLix.Common;
using SysaLix.Service;
using Spectrometer;

namespace KeyboardBacklight.Modules.Spectrum
{
    public class SpectrumConfig : ConfigDataBase
    {
        /// <summary>
        /// Selects which connected device the SDK calls in GetValue address.
        /// </summary>
        [DisplayName("设备索引")]
        public int DeviceIndex { get; set; }
    }

    [ServiceProvider("CNI光谱仪"), ProviderVersion("1.0.0.0")]
    public class SpectrumProvider : ServiceProvider
    {
        public override IActionResult<IServiceComponent> CreateInstance(ContainerItem containerItem)
        {
            return new ActionResult<IServiceComponent>(new SpectrumService(containerItem));
        }
    }

    [ServiceVersion("1.0.0.0")]
    public class SpectrumService : ServiceComponentBase, IConfigurable, IControlPanel, ISpectrumService
    {
        public ContainerItem ContainerItem { get; }
        public SpectrumConfig Config { get; } = new SpectrumConfig();
        public SpectrumService(ContainerItem containerItem)
        {
            this.ContainerItem = containerItem;
            this._device = CNISDK.Instance;
            base.RoleInterfaces=new Type[] { typeof(ISpectrumService) };
        }
        readonly CNISDK _device;

        public IActionResult<WaveData[]> GetValue(int exposure, int blackLevel)
        {
            if (this._device == null || !this._device.Inited)
            {
                return new ActionResult<WaveData[]>(-1, "设备未就绪");
            }
            // Locks the shared SDK instance so that one caller's exposure setting and the read it
            // applies to cannot interleave with another caller's pair.
            lock (this._device)
            {
                if (!this._device.setIntegralTimeMS(Config.DeviceIndex, exposure))
                {
                    return new ActionResult<WaveData[]>(-1, "设置积分时间失败");
                }
                if (!this._device.getData(Config.DeviceIndex, blackLevel, out var data))
                {
                    return new ActionResult<WaveData[]>(-1, this._device.LastError);
                }
                // Copies the readings into the SDK's own WaveData type because smoothWaveData
                // works on that type; the smoothed values are then mapped back to this module's
                // WaveData.
                var rawData = data.Select(d => new Spectrometer.WaveData {
                    Intensity = d.Intensity,
                    WaveLen = d.WaveLen
                }).ToArray();
                // Smooths rawData in place with parameter 10, and the returned array is built from
                // that same array afterwards.
                Tools.smoothWaveData(rawData, 10);
                return new ActionResult<WaveData[]>(rawData.Select(d => new WaveData {
                    Intensity = d.Intensity,
                    WaveLen = d.WaveLen
                }).ToArray());
            }
        }

        public IActionResult<SpectrumData> ShowGetValueWindow(SpectrumData spectrumData)
        {
            using (var dlg = new FormControlPanel(this, spectrumData))
            {
                if (dlg.ShowDialog() != DialogResult.OK)
                {
                    // A dialog closed without OK yields code -1 with an empty message.
                    return new ActionResult<SpectrumData>(-1, "");
                }
                return new ActionResult<SpectrumData>(dlg.GetData());
            }
        }

        public override IActionResult DoWork(ServiceContext context, CancellationToken cancellationToken)
        {
            try
            {
                if (!this._device.init())
                {
                    return new ActionResult(-1, $"设备初始化失败");
                }
            }
            catch (Exception ex)
            {
                return new ActionResult(-2, $"设备初始化失败:" + ex.Message);
            }
            try
            {
                context.ReportStatus(ServiceState.Running);
                // Keeps the service alive, checking for cancellation about once a second.
                while (!cancellationToken.IsCancellationRequested)
                {
                    Thread.Sleep(1000);
                }
            }
            finally
            {
                // Runs on cancellation and on any exception from the loop, so the device is
                // released either way.
                this._device.destroy();
            }
            return ActionResult.OK;
        }

        public override IRoleInterface GetInterface(Type interfaceType)
        {
            // Returns this service whatever interface type is requested.
            return this;
        }

        public IConfigData GetConfigData()
        {
            return this.Config;
        }

        public IActionResult ApplyConfigData()
        {
            // Nothing needs applying, because DeviceIndex is read from Config on each GetValue
            // call and a change takes effect on the next read.
            return ActionResult.OK;
        }

        public IActionResult ShowControlPanel(ServiceContext context)
        {
            using (var dlg = new FormControlPanel(this, null))
            {
                dlg.ShowDialog();
                return ActionResult.OK;
            }
        }
    }
}
