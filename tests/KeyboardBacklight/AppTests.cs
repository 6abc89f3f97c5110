/*
 * Exercises the keyboard-backlight app in two ways. It runs the entry point with -offline until
 * start-up refuses at the licence check, and it builds the app directly to restore saved services,
 * list and run menu commands, work its dialogs and collect keyboard-wedge barcodes. Service
 * records and component bindings are written under the working directory before Init reads them,
 * and Dispose removes whatever the test added. WithWindow lets a test open a blocking dialog on
 * the test thread and act on it from a timer tick.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using KeyboardBacklight;
using KeyboardBacklight.Modules.BarcodeReader;
using KeyboardBacklight.Modules.VirtualHardwareController;
using SysaLix.Cocoa;
using SysaLix.Cocoa.Components;
using SysaLix.Cocoa.SDK;
using SysaLix.Service;
using SysaLix.Service.WindowsForms;
using Xunit;

namespace Tests.KeyboardBacklight
{
    /// <summary>
    /// 003 from its start up to the licence check, and behind it (the app built directly).
    /// Saved services and settings live under the working directory; each test removes them.
    /// </summary>
    public class AppTests : IDisposable
    {
        /// <summary>
        /// The Services and Data flags are captured when each test instance is built. Dispose then
        /// deletes those folders only if the test created them, and folders that existed before the
        /// test are left alone.
        /// </summary>
        static readonly string Cwd = Environment.CurrentDirectory;
        readonly bool _hadServices = Directory.Exists(Path.Combine(Cwd, "Services"));
        readonly bool _hadData = Directory.Exists(Path.Combine(Cwd, "Data"));

        public void Dispose()
        {
            if (!_hadServices && Directory.Exists(Path.Combine(Cwd, "Services"))) Directory.Delete(Path.Combine(Cwd, "Services"), true);
            // The bindings file is deleted every time, even inside an existing Data folder, so
            // bindings saved by one test never reach the next.
            var components = Path.Combine(Cwd, "Data", "Objects", "Components.json");
            if (File.Exists(components)) File.Delete(components);
            if (!_hadData && Directory.Exists(Path.Combine(Cwd, "Data"))) Directory.Delete(Path.Combine(Cwd, "Data"), true);
        }

        /// <summary>Runs open on this thread and, once a matching window shows, hands it to onShown and closes it.</summary>
        static void WithWindow(Func<Form, bool> match, Action open, Action<Form> onShown = null)
        {
            // seen and error are set from the timer tick and read after open returns.
            Form seen = null;
            Exception error = null;
            // This is a WinForms timer, so it ticks on this thread's message loop. The dialog or
            // message box that open runs keeps that loop pumping, so the tick can find the window
            // and close it without another thread.
            using (var timer = new Timer { Interval = 50 })
            {
                timer.Tick += (_, __) =>
                {
                    // Every 50 ms, takes the first visible open form that match accepts.
                    var form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && match(f));
                    if (form == null) return;
                    // The timer stops before onShown runs, so a later tick cannot handle the same
                    // form again while onShown is still pumping messages.
                    timer.Stop();
                    seen = form;
                    // An exception from onShown is kept and rethrown after open returns. Thrown
                    // inside the tick, it would surface on the message loop instead of failing the
                    // test.
                    try { onShown?.Invoke(form); } catch (Exception ex) { error = ex; }
                    // The form is closed only if onShown has not already closed or disposed it.
                    // Closing ends the modal loop, which lets open return.
                    if (!form.IsDisposed && form.Visible) form.Close();
                };
                timer.Start();
                open();
            }
            // Fails when open returned without any matching window ever showing.
            Assert.NotNull(seen);
            if (error != null) throw error;
        }

        static void SaveService(string name, string provider, bool autoStart)
        {
            Directory.CreateDirectory(Path.Combine(Cwd, "Services"));
            // Writes a one-line record. For example, plc with AutoStart true gives
            // {"Name":"plc","ProviderName":…,"AutoStart":true}. ToLower is needed because
            // bool.ToString gives True, which JSON rejects.
            File.WriteAllText(Path.Combine(Cwd, "Services", name + ".json"),
                $"{{\"Name\":\"{name}\",\"ProviderName\":\"{provider}\",\"AutoStart\":{autoStart.ToString().ToLower()}}}");
        }

        static KeyboardBacklightApp InitApp()
        {
            // The first service is saved to start automatically and the second is not. Both
            // provider names must be among the providers the service manager offers.
            SaveService("plc", "虚拟机台", true);
            SaveService("scanner", "串口扫码器", false);
            // Binds the two component names to the saved service names under the key Components,
            // before Init reads them.
            Host.Instance.ObjectStorage.Save("Components", new System.Collections.Generic.Dictionary<string, string>
            {
                ["机台交互服务"] = "plc",
                ["串口扫码设备"] = "scanner",
            });
            var app = new KeyboardBacklightApp(Host.Instance);
            // Init must succeed, because every test that builds on InitApp relies on the restored
            // services.
            Assert.True(app.Init().Success);
            return app;
        }

        [Fact]
        public void Start_StopsAtTheLicenceCheckAndShowsTheRefusal()
        {
            SysaLix.Cocoa.SDK.LogMessage logged = null;
            // Keeps only the last message the host reports during start-up. The handler is removed
            // in the finally block so the host's event does not hold it after the test.
            EventHandler<SysaLix.Cocoa.SDK.LogMessage> onMessage = (_, m) => logged = m;
            Host.Instance.MessageOutput += onMessage;
            try
            {
                // The refusal is shown in a message box titled with the app's name.
                WithWindow(f => f.Text == "键盘背光检测",
                    () => typeof(KeyboardBacklightApp).Assembly.EntryPoint.Invoke(null, new object[] { new[] { "-offline" } }));
                // The -offline argument leaves the shared host offline. The last logged message
                // must be at error level.
                Assert.True(Host.Instance.IsOffline);
                Assert.Equal(SysaLix.Cocoa.SDK.MessageLevel.Error, logged.Level);
                Assert.Contains("许可证", logged.Content);
                // No login form is open, so start-up stopped before the login stage.
                Assert.Empty(Application.OpenForms.OfType<FormUserLogin>());
            }
            finally
            {
                Host.Instance.MessageOutput -= onMessage;
            }
        }

        /// <summary>Made in another AppDomain: the providers that the app's service manager offers there.</summary>
        public class ProviderProbe : MarshalByRefObject
        {
            /// <summary>
            /// Runs inside the other domain, where the app lists the providers found from that
            /// domain's base folder. Only the string array crosses back.
            /// </summary>
            public string[] Providers() => new KeyboardBacklightApp(Host.Instance).ServiceManager.Providers.ToArray();
        }

        [Fact]
        public void ServiceManager_OffersTheProvidersOfTheAssembliesBesideTheProgram()
        {
            // A fresh AppDomain based in 003's own output folder, where nothing of 010 is loaded yet. The probe
            // comes from a copy of this assembly, as Mono would bring along what this one has loaded.
            var bin = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            // Takes the program's output folder by walking four levels up and reusing the last two
            // folder names. For example, from root/tests/bin/A/B, four parents up is root, and the
            // program folder is root/003_KeyboardBacklight/bin/A/B.
            var program = Path.Combine(bin.Parent.Parent.Parent.Parent.FullName, "003_KeyboardBacklight", "bin", bin.Parent.Name, bin.Name);
            // The temp folder gets a unique name on every run and is deleted in the finally block.
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "probe-" + Guid.NewGuid().ToString("N"))).FullName;
            File.Copy(Path.Combine(bin.FullName, "Tests.dll"), Path.Combine(folder, "Tests.dll"));
            // ApplicationBase makes the new domain resolve assemblies from the program's output
            // folder.
            var domain = AppDomain.CreateDomain("KeyboardBacklight", null, new AppDomainSetup { ApplicationBase = program });
            try
            {
                // Because ProviderProbe derives from MarshalByRefObject, this returns a proxy, and
                // Providers runs in the other domain.
                var providers = ((ProviderProbe)domain.CreateInstanceFromAndUnwrap(Path.Combine(folder, "Tests.dll"), typeof(ProviderProbe).FullName)).Providers();
                Assert.Contains("三菱PLC通讯代理", providers);
                Assert.Contains("虚拟机台", providers);
            }
            finally
            {
                // The domain is unloaded before the folder is deleted, so the copied Tests.dll is
                // no longer in use by it.
                AppDomain.Unload(domain);
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void Init_RestoresStartsAndBindsTheSavedServices()
        {
            var app = InitApp();
            // Init made the plc service the hardware controller. It was saved with AutoStart, so
            // the test waits up to 5 s for Running before it checks the connection.
            var plc = Assert.IsType<VirtualHardwareService>(app.HardwareController);
            Assert.True(plc.ContainerItem.WaitingForStatus(ServiceState.Running, 5000));
            Assert.True(plc.Connected);

            // The serial reader's lines reach the same barcode processor as the keyboard wedge.
            var scanner = (BarcodeReaderService)app.ServiceManager.Container.Find("scanner").ServiceInstance;
            // OnLineReceived is not public, so reflection hands it a line as if the serial reader
            // had received one.
            typeof(BarcodeReaderService).GetMethod("OnLineReceived", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(scanner, new object[] { "SN-0001" });
            Assert.Equal("SN-0001", app.BarcodeProcessor.Barcode);
            // Stops the auto-started service so it does not keep running into later tests.
            plc.ContainerItem.Stop();
        }

        [Fact]
        public void MenuCommands_OpenServiceManagerDevConfigAndLogin()
        {
            var app = InitApp();
            var menu = app.GetMenuCommands().Data.Select(d => d.Command).ToArray();
            // The menu offers exactly these three commands, in this order.
            Assert.Equal(new[] { "服务管理器", "开发配置", "用户登录" }, menu);

            // The service manager's only list view shows the two saved services.
            WithWindow(f => f is FormServiceManager, () => app.ProcessCommand(new MenuCommand("服务管理器", true)),
                f => Assert.Equal(2, f.Controls.OfType<ListView>().Single().Items.Count));

            // The development config binds a component name to a service and keeps it.
            WithWindow(f => f is FormDepConfig, () => app.ProcessCommand(new MenuCommand("开发配置", true)), f =>
            {
                // Rows are picked by Tag, which holds the component name. The scanner row is
                // rebound to plc, and then the save button in the form's button panel is pressed.
                var row = ((FormDepConfig)f).Rows.Single(r => (string)r.Tag == "串口扫码设备");
                row.SelectedItem = "plc";
                f.Controls.OfType<FlowLayoutPanel>().Single().Controls.OfType<Button>().Single(b => b.Text == "保存").PerformClick();
            });
            // A new ComponentManager reads the bindings back from storage. This shows the save was
            // written out and not only kept in the open form.
            var reloaded = new ComponentManager(app.ServiceManager.Container, Host.Instance.ObjectStorage);
            reloaded.Init();
            Assert.Equal("plc", reloaded.GetBinding("串口扫码设备"));

            // Login is called directly with the employee number filled in; no button is clicked.
            WithWindow(f => f is FormUserLogin, () => app.ProcessCommand(new MenuCommand("用户登录", false)), f =>
            {
                ((FormUserLogin)f).EmployeeNumberBox.Text = "E042";
                ((FormUserLogin)f).Login();
            });
            // After the dialog closes, the app's user context holds that login.
            Assert.True(app.UserContext.IsLogin);
            Assert.Equal("E042", app.UserContext.EmployeeNumber);
            ((VirtualHardwareService)app.HardwareController).ContainerItem.Stop();
        }

        [Fact]
        public void OnKeyPreview_CollectsAWedgeBarcodeUntilReturn()
        {
            // Key handling works on an app that has not been through Init.
            var app = new KeyboardBacklightApp(Host.Instance);
            // Key-downs of Shift+A, 1 and 2 are each taken, returning true, and together build
            // A12. The Return key-up then completes the barcode.
            Assert.True(app.OnKeyPreview(Keys.A | Keys.Shift, true));
            Assert.True(app.OnKeyPreview(Keys.D1, true));
            // Key-up of other keys is ignored; Return counts on key-up as well.
            Assert.False(app.OnKeyPreview(Keys.D1, false));
            Assert.True(app.OnKeyPreview(Keys.D2, true));
            Assert.True(app.OnKeyPreview(Keys.Return, false));
            Assert.Equal("A12", app.BarcodeProcessor.Barcode);
            // With nothing collected since, a Return key-down is not taken, and the finished
            // barcode stays A12.
            Assert.False(app.OnKeyPreview(Keys.Return, true));
            Assert.Equal("A12", app.BarcodeProcessor.Barcode);
        }
    }
}
