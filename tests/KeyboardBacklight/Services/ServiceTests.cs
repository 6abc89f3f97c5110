/*
 * Integration tests for the keyboard-backlight services as built and run by the service host, with
 * its metadata and data stored under a fresh temporary folder. Create and Start go through the
 * host's service manager: Create applies an optional configuration callback to the new instance,
 * and Start then starts it and waits for Running. Dispose stops every container item and deletes
 * the folder. The tests cover the PLC proxy with the machine service's heartbeat, tray and FPC
 * handshakes; a missing host program; the virtual machine panel; the light fixture protocol;
 * spectrum sources; and the configuration dialogs. Until polls a condition for asynchronous
 * effects.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using KeyboardBacklight;
using KeyboardBacklight.Modules;
using KeyboardBacklight.Modules.BarcodeReader;
using KeyboardBacklight.Modules.HardwareController;
using KeyboardBacklight.Modules.Spectrum;
using KeyboardBacklight.Modules.SpectrumFile;
using KeyboardBacklight.Modules.VirtualHardwareController;
using SysaLix.Cocoa;
using SysaLix.Cocoa.SDK;
using SysaLix.MxComponent;
using SysaLix.Service;
using Tests.Spectrometer;
using Xunit;

namespace Tests.KeyboardBacklight.Services
{
    /// <summary>
    /// 003's services as the service host creates and runs them, in a temporary folder.
    /// </summary>
    public class ServiceTests : IDisposable
    {
        /// <summary>
        /// A GUID in the name gives each test instance a folder of its own, which Dispose deletes
        /// recursively.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "kb-services-" + Guid.NewGuid().ToString("N"));
        readonly IServiceManager _manager;

        public ServiceTests()
        {
            _manager = new ServiceHostBuilder().UseBuiltinDiscoverer()
                .UseLocalMetaStorage(Path.Combine(_dir, "Services")).UseLocalDataStorage(Path.Combine(_dir, "Data")).Build();
        }

        public void Dispose()
        {
            // The container's items are stopped last to first, and each instance is disposed
            // before the folder is removed.
            foreach (var item in _manager.Container.Items.Reverse())
            {
                item.Stop();
                item.ServiceInstance?.Dispose();
            }
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// The configure callback runs on the created instance before anything starts it, so the
        /// settings it makes are in place when Start runs. A failed creation fails the test with
        /// the manager's message.
        /// </summary>
        ContainerItem Create(string provider, string name, Action<IServiceComponent> configure = null)
        {
            var created = _manager.Create(provider, name);
            Assert.True(created.Success, created.Message);
            configure?.Invoke(created.Data.ServiceInstance);
            return created.Data;
        }

        ContainerItem Start(string provider, string name, Action<IServiceComponent> configure = null)
        {
            var item = Create(provider, name, configure);
            item.Start();
            // Waits up to 15 s for Running and reports the item's last result message if the wait
            // fails.
            Assert.True(item.WaitingForStatus(ServiceState.Running, 15000), item.LastResult?.Message);
            return item;
        }

        static void Until(Func<bool> condition)
        {
            // Polls every 20 ms and fails with "timed out" once 5 s pass without the condition
            // holding.
            for (var end = DateTime.Now.AddSeconds(5); !condition(); Thread.Sleep(20))
                Assert.True(DateTime.Now < end, "timed out");
        }

        [Fact]
        public void Plc_HeartbeatTraysAndFpcRunThroughTheHostProgram()
        {
            // The proxy listens on a free local TCP port, so parallel or repeated runs do not
            // collide.
            var mx = Start("三菱PLC通讯代理", "mx", s => ((MxService)s).Config.Uri = $"net.tcp://127.0.0.1:{Tests.MxComponent.MxComponentTests.FreePort()}/SysaLix.MxComponent");
            var machine = Create("机台交互服务", "machine", s => ((HardwareServiceConfig)((IConfigurable)s).GetConfigData()).HeartbeatInterval = 100);
            // The dependency on "mx" is set after Create but before Start, so it is in place when
            // the machine service starts.
            machine.Dependencies["0"] = "mx";
            var controller = (IHardwareController)machine.ServiceInstance;
            var trays = new BlockingCollection<int>();
            var stations = new BlockingCollection<int>();
            // The first tray's inspection fails; the machine still answers it and goes on polling.
            var failed = false;
            // Every call records its tray first, so the throwing first call is still counted. Only
            // that first call throws.
            controller.TrayEvent = i => { trays.Add(i); if (failed) return; failed = true; throw new InvalidOperationException("inspection failed"); };
            controller.FPCConnectEvent += (_, i) => stations.Add(i);
            machine.Start();
            Assert.True(machine.WaitingForStatus(ServiceState.Running, 15000), machine.LastResult?.Message);
            var plc = ((IMxService)mx.ServiceInstance).Proxy;

            // The heartbeat toggles D5000 at the configured interval (a fixed second gives at most 3 values).
            int changes = 0, last = -1;
            // Samples D5000 every 50 ms for 2 s and counts how often the value changes. ReadUint16
            // returns 0 on success.
            for (var end = DateTime.Now.AddSeconds(2); DateTime.Now < end; Thread.Sleep(50))
            {
                Assert.Equal(0, plc.ReadUint16("D5000", out var beat));
                if (beat != last) { changes++; last = beat; }
            }
            Assert.True(changes >= 5, $"{changes} heartbeat values in 2 s");
            Assert.True(controller.Connected);

            // D6002 = 1 is tray 0, anything else tray 1; then D5002 is set and the ready flags cleared.
            foreach (var (ready1, tray) in new[] { (1, 0), (0, 1) })
            {
                plc.WriteUint16("D5002", 0);
                plc.WriteUint16("D6004", 1);
                plc.WriteUint16("D6002", (ushort)ready1);
                plc.WriteUint16("D6000", 1);
                Assert.True(trays.TryTake(out var got, 5000));
                Assert.Equal(tray, got);
                Until(() => plc.ReadUint16("D5002", out var done) == 0 && done == 1
                            && new[] { "D6000", "D6002", "D6004" }.All(d => plc.ReadUint16(d, out var v) == 0 && v == 0));
            }

            // A 1 written to D6008 is reported as station 0 and one written to D6010 as station 1.
            // The service then resets each address to 0.
            foreach (var (address, station) in new[] { ("D6008", 0), ("D6010", 1) })
            {
                plc.WriteUint16(address, 1);
                Assert.True(stations.TryTake(out var got, 5000));
                Assert.Equal(station, got);
                Until(() => plc.ReadUint16(address, out var v) == 0 && v == 0);
            }
            // Both trays were taken in the loop, so an empty collection means no extra tray events
            // were raised.
            Assert.Empty(trays);
        }

        [Fact]
        public void MxService_WithoutItsHostProgramStopsWithTheReason()
        {
            // A host path that does not exist makes the started service stop by itself, with the
            // reason in its last result and no proxy.
            var mx = Create("三菱PLC通讯代理", "mx", s => ((MxService)s).Config.HostPath = "missing.exe");
            mx.Start();
            Assert.True(mx.WaitingForStatus(ServiceState.Stopped, 5000));
            Assert.Contains("HostPath Invalidated", mx.LastResult.Message);
            Assert.Null(((IMxService)mx.ServiceInstance).Proxy);
        }

        [Fact]
        public void VirtualController_PanelButtonsRaiseTrayAndFpcEvents()
        {
            var service = (VirtualHardwareService)Start("虚拟机台", "virtual").ServiceInstance;
            Assert.True(service.Connected);
            var trays = new BlockingCollection<int>();
            var stations = new BlockingCollection<int>();
            // TrayEvent is a delegate assigned outright, while FPCConnectEvent is an event
            // subscribed with +=.
            service.TrayEvent = trays.Add;
            service.FPCConnectEvent += (_, i) => stations.Add(i);
            service.ShowControlPanel(null);
            // The panel is found among the open forms by its title and closed in finally, so a
            // failed assertion does not leave it open.
            var panel = Application.OpenForms.Cast<Form>().Single(f => f.Text == "虚拟机台");
            try
            {
                // The button labels count from one while the events count from zero: the button
                // with 2 raises tray 1 and the one with 1 raises station 0.
                panel.Controls.OfType<Button>().Single(b => b.Text == "转盘2到位").PerformClick();
                panel.Controls.OfType<Button>().Single(b => b.Text == "工位1点亮").PerformClick();
                Assert.True(trays.TryTake(out var tray, 5000));
                Assert.Equal(1, tray);
                Assert.True(stations.TryTake(out var station, 5000));
                Assert.Equal(0, station);
            }
            finally
            {
                panel.Close();
            }
        }

        [Fact]
        public void KeyboardLight_CallsReachTheFixtureOverTheProtocol()
        {
            var item = Start("点灯治具(测试)", "light");
            var light = (IKeyboardLight)item.ServiceInstance;
            var fixture = FixtureLightService.Fixture;
            // The service's Name is the container name given at creation.
            Assert.Equal("light", light.Name);

            Assert.True(light.BeforeStartInspection(1).Success);
            // The fixture records the light's enum value for device 1, and its received frames
            // carry devId and sn attributes.
            Assert.True(light.SetLight(1, Light.Green, KeyboardLightEnv.Inspection, "SN-7").Success);
            Assert.Equal((int)Light.Green, fixture.Lights[1]);
            Assert.Contains(fixture.Received, f => f.Contains("devId=\"1\"") && f.Contains("sn=\"SN-7\""));
            // The current comes in the fixture's notification, which is answered.
            Assert.Equal(25.5f, light.GetCurrent(1));
            Until(() => fixture.Received.Any(f => f.StartsWith("<notifyResp notifyId=\"1\" devId=\"1\"")));
            // The fixture's result code is passed on (204 ends the tries of a layer).
            fixture.ResultReply = 204;
            // The tray carries the serial number and tray index the report sends with it.
            var tray = new KeyboardBacklightTrayItem(4, false) { TrayIndex = 1, SerialNumber = "SN-7" };
            Assert.Equal(204, light.ReportResult(ResultType.NG_Material, tray).Code);
            Assert.True(light.Stop(1).Success);
            // After Stop(1) the current for device 1 reads 0.
            Assert.Equal(0f, light.GetCurrent(1));
            Assert.True(light.LightUpTest(0, "SN-8").Success);
            Assert.Equal(0, fixture.Lights[0]);

            Assert.True(item.Stop().Success);
            // Once the service has stopped, calls return the failure code -1 and a current of -1
            // instead of reaching the fixture.
            Assert.Equal(-1, light.SetLight(1, Light.Red, KeyboardLightEnv.Inspection, "SN-7").Code);
            Assert.Equal(-1f, light.GetCurrent(1));
        }

        [Fact]
        public void Spectrum_FromTheCniServiceItsPanelAndAFile()
        {
            var cni = (SpectrumService)Start("CNI光谱仪", "cni").ServiceInstance;
            var reading = cni.GetValue(20, 0);
            Assert.True(reading.Success, reading.Message);
            Assert.NotEmpty(reading.Data);

            // The panel takes a reading and hands it back with its settings.
            Dialogs.OnNextWindow(f => { ((FormControlPanel)f).Read(); f.DialogResult = DialogResult.OK; return true; });
            var taken = cni.ShowGetValueWindow(new SpectrumData { Exposure = 30, BlackLevel = 5 });
            Assert.True(taken.Success);
            // The exposure passed in comes back unchanged, and the wave data matches the length of
            // a direct reading.
            Assert.Equal(30, taken.Data.Exposure);
            Assert.Equal(reading.Data.Length, taken.Data.WaveData.Length);

            var path = Path.Combine(_dir, "spectrum.txt");
            // After a header line come one comma-separated row and one tab-separated row, and both
            // are read. The intensity 40.4 comes back as the integer 40.
            File.WriteAllText(path, "波长,强度\r\n380.5,12\r\n381.5\t40.4\r\n");
            var file = (ISpectrumService)Start("光谱文件加载", "file", s => ((SpectrumFileService)s).Config.FilePath = path).ServiceInstance;
            var loaded = file.GetValue(20, 0);
            Assert.True(loaded.Success, loaded.Message);
            Assert.Equal(new[] { 380.5f, 381.5f }, loaded.Data.Select(d => d.WaveLen));
            Assert.Equal(new[] { 12, 40 }, loaded.Data.Select(d => d.Intensity));
            // A file with only the header yields no rows, and GetValue then fails.
            File.WriteAllText(path, "波长,强度\r\n");
            Assert.False(file.GetValue(20, 0).Success);
        }

        [Fact]
        public void Panels_OfTheScannerTheSpectrometerAndTheHardwareConfigOpen()
        {
            Form seen = null;
            // The handler records the window and closes it, so ShowControlPanel returns once the
            // form has been seen.
            Dialogs.OnNextWindow(f => { seen = f; f.Close(); return true; });
            ((IControlPanel)Create("串口扫码器", "scanner").ServiceInstance).ShowControlPanel(null);
            Assert.IsType<FormConfig>(seen);

            seen = null;
            Dialogs.OnNextWindow(f => { seen = f; f.Close(); return true; });
            ((IControlPanel)Create("CNI光谱仪", "cni").ServiceInstance).ShowControlPanel(null);
            Assert.IsType<FormControlPanel>(seen);

            // The app config is kept under the working directory's Data/Objects, outside the temp
            // folder. Its earlier contents are saved here and restored in finally, and a Data
            // folder the test created is deleted.
            var objects = Path.Combine(Environment.CurrentDirectory, "Data", "Objects");
            var hadData = Directory.Exists(Path.Combine(Environment.CurrentDirectory, "Data"));
            var saved = Path.Combine(objects, "AppConfig.json");
            var before = File.Exists(saved) ? File.ReadAllText(saved) : null;
            try
            {
                var app = new KeyboardBacklightApp(Host.Instance);
                Dialogs.OnNextWindow(f =>
                {
                    // A handler returning false is given any other window first, so only the
                    // hardware config form is edited and applied.
                    if (!(f is FormHardwareConfig form)) return false;
                    form.Config.PixelSize = 0.05f;
                    form.Apply();
                    return true;
                });
                // The message capture is set up before the dialog opens and is read afterwards for
                // the success text.
                var message = Dialogs.CloseNextMessageBox();
                app.ShowHardwareConfigDialog();
                Assert.Contains("设置成功", message());
                Assert.Equal(0.05f, app.AppConfig.PixelSize);
                // A fresh AppConfig loaded from object storage sees 0.05, which shows that Apply
                // saved the value as well as setting it in memory.
                Assert.Equal(0.05f, new AppConfig(Host.Instance.ObjectStorage).PixelSize);
            }
            finally
            {
                if (before != null) File.WriteAllText(saved, before);
                else if (File.Exists(saved)) File.Delete(saved);
                if (!hadData) Directory.Delete(Path.Combine(Environment.CurrentDirectory, "Data"), true);
            }
        }
    }
}
