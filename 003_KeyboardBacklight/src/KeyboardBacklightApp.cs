/*
 * Hosts the keyboard backlight inspection as a single-tray application and serves as its own
 * procedure controller. The constructor builds the service manager and component manager, sends
 * their log messages to the host, and creates the tray context and the three output writers. Init
 * starts the services and looks up the hardware controller and the serial barcode reader.
 * StartAutoRun attaches to the hardware's tray and FPC-connect callbacks. Each tray event runs an
 * inspection through the shared tray context, writes the CSV and image output, and clears the
 * scanned barcode. Barcodes from the keyboard wedge (OnKeyPreview) and from the serial reader both
 * go through one processor into the tray context's serial number.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SysaLix.Cocoa;
using SysaLix.Cocoa.Components;
using SysaLix.Cocoa.Default;
using SysaLix.Cocoa.SDK;
using SysaLix.Cocoa.Utility;
using SysaLix.Cocoa.WindowsForms;
using SysaLix.Common;
using SysaLix.Imaging;
using SysaLix.Imaging.Files;
using SysaLix.Service;
using KeyboardBacklight.Common;
using KeyboardBacklight.Common.Hardware;
using KeyboardBacklight.Framework;
using KeyboardBacklight.Material;
using KeyboardBacklight.Material.Views;
using KeyboardBacklight.Modules;

namespace KeyboardBacklight
{
    /// <summary>
    /// Tray application whose material type is BrightnessMaterial; it also implements the
    /// procedure-controller contract, which InitProcedureController hands back to the base class.
    /// </summary>
    sealed class KeyboardBacklightApp : SingleTrayAppBase<AppConfig, BrightnessMaterial>, IProcedureController
    {
        /// <summary>
        /// A single user context shared by the login dialog in ValidateLicense and the one in the
        /// menu command, so a later login replaces the same state.
        /// </summary>
        public UserContext UserContext { get; } = new UserContext();

        public KeyboardBacklightApp(Host instance) : base(instance)
        {
            EnableToolbar = false;
            Storage = instance.ObjectStorage;
            // Service metadata and data folders are built from Environment.CurrentDirectory, so
            // they depend on the process working directory, not on the executable's location.
            ServiceManager = new ServiceHostBuilder().UseBuiltinDiscoverer()
                .UseLocalMetaStorage(Path.Combine(Environment.CurrentDirectory, "Services"))
                .UseLocalDataStorage(Path.Combine(Environment.CurrentDirectory, "Data\\Services"))
                .Build();
            ServiceManager.Message += ServiceManager_Message;
            ComponentManager = new ComponentManager(ServiceManager.Container, Storage);
            // Messages from the service container are mapped level by level onto host log levels;
            // any unmatched level is logged as Success. A null Source gives a null sender name.
            ServiceManager.Container.Message +=
                (_, args) => Host.OutputMessage(new SysaLix.Cocoa.SDK.LogMessage(args.Source?.Name, args.Message.Content,
                    args.Message.Level switch
                    {
                        SysaLix.Service.MessageLevel.Message => SysaLix.Cocoa.SDK.MessageLevel.Message,
                        SysaLix.Service.MessageLevel.Error => SysaLix.Cocoa.SDK.MessageLevel.Error,
                        SysaLix.Service.MessageLevel.Success => SysaLix.Cocoa.SDK.MessageLevel.Success,
                        SysaLix.Service.MessageLevel.Warning => SysaLix.Cocoa.SDK.MessageLevel.Warning,
                        _ => SysaLix.Cocoa.SDK.MessageLevel.Success
                    }));
            // The tray context calls back into LoadImageFunc when it needs images loaded from
            // disk.
            _trayContext = new TrayContext(this)
            {
                LoadImageFunc = LoadImageFunc
            };
            // Scanned codes, from the wedge or the serial reader, become the next tray's serial number.
            _barcodeProcessor.BarcodeChanged += (_, s) => _trayContext.SetSerialNumber(s);
            CsvWriter = new CsvWriter(this);
            CsvWriter2 = new CsvWriter2(this);
            ImageWriter = new ImageWriter(this);
        }

        /// <summary>
        /// Receives keys from OnKeyPreview and whole codes from the serial reader hooked up in
        /// Init, then raises BarcodeChanged from either source.
        /// </summary>
        readonly IBarcodeProcessor _barcodeProcessor = new BarcodeProcessor();
        public SysaLix.Cocoa.Components.IBarcodeProcessor BarcodeProcessor => _barcodeProcessor;


        /// <summary>
        /// The folder dialog is shown through _ctrl.Invoke so it runs on the UI thread, which
        /// requires GetMainDisplay to have created _ctrl first. Each enabled layer loads four raw
        /// files named by its Index. Layer 3, for example, reads 3_R.raw, 3_G.raw, 3_B.raw and
        /// 3_Y.raw from the chosen folder. Disabled layers keep whatever ImagePack they already
        /// had.
        /// </summary>
        private IActionResult LoadImageFunc(KeyboardBacklightTrayItem trayItem)
        {
            string folderPath = null;
            bool cancel = false;
            _ctrl.Invoke(new Func<bool>(() =>
            {
                return cancel = !DialogHelper.SelectFolderDialog(_ctrl, out folderPath, c =>
                {
                    // Starts at the last folder picked, otherwise at Data\Projects\ followed by
                    // the current material name under the working directory.
                    c.SelectedPath = _lastPath ?? Path.Combine(Environment.CurrentDirectory, "Data\\Projects\\" + CurrentMaterial.Name);
                });
            }));
            // Cancelling returns code -1 and leaves _lastPath unchanged.
            if (cancel) return new ActionResult(-1, "用户取消");
            _lastPath = folderPath;
            try
            {
                foreach (var item in trayItem.LayerItems)
                {
                    if (item.Enabled)
                    {
                        (item.ImagePack ??= new ImagePack()).R = FileHelper.LoadLORVILORRawFile(Path.Combine(folderPath, $"{item.Index}_R.raw"));
                        item.ImagePack.G = FileHelper.LoadLORVILORRawFile(Path.Combine(folderPath, $"{item.Index}_G.raw"));
                        item.ImagePack.B = FileHelper.LoadLORVILORRawFile(Path.Combine(folderPath, $"{item.Index}_B.raw"));
                        item.ImagePack.Y = FileHelper.LoadLORVILORRawFile(Path.Combine(folderPath, $"{item.Index}_Y.raw"));
                    }
                }

                return ActionResult.OK;
            }
            catch
            {
                return new ActionResult(-1, "加载图片出错");
            }
        }

        /// <summary>
        /// Same level mapping as the container handler in the constructor, but the sender name is
        /// fixed to the service manager label.
        /// </summary>
        void ServiceManager_Message(object sender, SysaLix.Service.LogMessage e)
        {
            Host.OutputMessage(new SysaLix.Cocoa.SDK.LogMessage("服务管理器", e.Content, e.Level switch
            {
                SysaLix.Service.MessageLevel.Message => SysaLix.Cocoa.SDK.MessageLevel.Message,
                SysaLix.Service.MessageLevel.Error => SysaLix.Cocoa.SDK.MessageLevel.Error,
                SysaLix.Service.MessageLevel.Success => SysaLix.Cocoa.SDK.MessageLevel.Success,
                SysaLix.Service.MessageLevel.Warning => SysaLix.Cocoa.SDK.MessageLevel.Warning,
                _ => SysaLix.Cocoa.SDK.MessageLevel.Success
            }));
        }

        public override string Name => "键盘背光检测";

        public override IInspectionContext InspectionContext { get; protected set; }

        public ICsvWriter CsvWriter { get; }

        public ICsvWriter CsvWriter2 { get; }

        public ImageWriter ImageWriter { get; }

        public IServiceManager ServiceManager { get; }

        public SysaLix.Cocoa.SDK.IObjectStorage Storage { get; }

        public ComponentManager ComponentManager { get; }

        /// <summary>
        /// The base license check must pass before the login dialog is shown. Closing the login
        /// with anything but OK fails with code -1 and an empty message.
        /// </summary>
        public override IActionResult ValidateLicense()
        {
            var result = base.ValidateLicense();
            if (!result.Success)
            {
                return result;
            }

            using var loginForm = new FormUserLogin(UserContext) { StartPosition = FormStartPosition.CenterParent };
            return loginForm.ShowDialog() == DialogResult.OK ? ActionResult.OK : new ActionResult(-1, "");
        }

        public override IActionResult Init()
        {
            // Services are restored before auto-start, and the component manager is initialised
            // before any GetComponent lookup.
            ServiceManager.Restore();
            ServiceManager.AutoStart();
            ComponentManager.Init();
            var result = ComponentManager.GetComponent<IHardwareController>("机台交互服务");
            // A failed lookup is silent and leaves _hardwareController null, so StartAutoRun later
            // refuses to start.
            if (result.Success)
            {
                _hardwareController = result.Data;
            }

            var barcodeReader = ComponentManager.GetComponent<IBarcodeReaderService>("串口扫码设备");
            if (barcodeReader.Success)
            {
                // Serial-port codes take the same path as keyboard-wedge codes, through the shared
                // barcode processor.
                barcodeReader.Data.BarcodeReceived += (_, s) => _barcodeProcessor.SetBarcode(s);
            }
            return base.Init();
        }

        protected override IProcedureController InitProcedureController() => this;

        public override void ShowHardwareConfigDialog()
        {
            var dialog = new FormHardwareConfig(this);
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                DialogHelper.Information("设置成功", "提示");
            }
        }

        /// <summary>
        /// Matches the command text against the names returned by GetMenuCommands. Unknown commands
        /// do nothing, and every path returns OK.
        /// </summary>
        public override IActionResult ProcessCommand(MenuCommand command)
        {
            switch (command.Command)
            {
                case "服务管理器":
                    using (var formServiceManager = new SysaLix.Service.WindowsForms.FormServiceManager(ServiceManager) { StartPosition = FormStartPosition.CenterParent })
                    {
                        formServiceManager.ShowDialog();
                    }

                    break;
                case "开发配置":
                    using (var formDepConfig = new FormDepConfig(ComponentManager, ServiceManager.Container) { StartPosition = FormStartPosition.CenterParent })
                    {
                        formDepConfig.ShowDialog();
                    }

                    break;
                case "用户登录":
                    using (var formUserLogin = new FormUserLogin(UserContext) { StartPosition = FormStartPosition.CenterParent })
                    {
                        formUserLogin.ShowDialog();
                    }

                    break;
            }

            return ActionResult.OK;
        }

        public override IActionResult<MenuCommand[]> GetMenuCommands()
        {
            return new ActionResult<MenuCommand[]>(new[]
            {
                new MenuCommand("服务管理器", true),
                new MenuCommand("开发配置", true),
                new MenuCommand("用户登录", false),
            });
        }

        protected override AppConfig InitAppConfig()
        {
            return new AppConfig(Storage);
        }

        private MainDisplay _ctrl;

        /// <summary>
        /// Created once and reused, so the tray context and every later caller share the same
        /// display instance.
        /// </summary>
        public override Control GetMainDisplay()
        {
            return _ctrl ??= new MainDisplay(this, _trayContext)
            {
                Dock = DockStyle.Fill
            };
        }

        public override IActionResult<DialogResult> ShowProjectEditForm(SysaLix.Cocoa.SDK.Project.IProject project)
        {
            // The project is cast directly, so a project that is not a BrightnessMaterial throws
            // InvalidCastException.
            using var formProjectEdit = new FormMaterialEdit(this, (BrightnessMaterial)project) { StartPosition = FormStartPosition.CenterParent };
            return new ActionResult<DialogResult>(formProjectEdit.ShowDialog());
        }

        public override bool OnKeyPreview(Keys keys, bool keyDown)
        {
            // Return is treated as key-down, so both its press and its release reach the
            // processor. Other keys reach it only on key-down. The method returns true only when
            // the processor takes the key.
            if (keys == Keys.Return)
            {
                keyDown = true;
            }
            return keyDown && _barcodeProcessor.ProcessKey(keys);
        }

        private ICamera _localCamera;
        private Common.Hardware.Camera _camera;
        /// <summary>
        /// Each camera kind is created once and cached. The local one replays files on the host
        /// synchronization context, and the hardware one is constructed with index 0.
        /// </summary>
        public ICamera GetCamera(bool local)
        {
            if (local)
            {
                return _localCamera ??= new LocalFileCamera(Host.SynchronizationContext);
            }
            else
            {
                return _camera ??= new Common.Hardware.Camera(0);
            }
        }

        public IActionResult<ImagePack> FetchImagePack(int exposure, WaveData[] waveData)
        {
            // Looks the service up by name directly in the container instead of through
            // ComponentManager. A missing entry, a null instance or a wrong type all produce the
            // same error result.
            var service = ServiceManager.Container.Items.FirstOrDefault(d => d.Name == "多光谱暗角纠正相机")?.ServiceInstance as IDarkenCorrectCameraService;
            if (service == null)
            {
                return new ActionResult<ImagePack>(-1, "无法找到服务[多光谱暗角纠正相机]");
            }

            return service.FetchImage(exposure, waveData);
        }

        public float GetPixelSize()
        {
            return AppConfig.PixelSize;
        }

        public IActionResult<ISpectrumService> GetSpectrumService(bool @virtual = false)
        {
            // The @virtual flag switches to the service that loads spectra from files instead of
            // the spectrometer.
            return ComponentManager.GetComponent<ISpectrumService>(@virtual ? "光谱文件加载" : "光谱仪");
        }

        public IActionResult<IDarkenCorrectCameraService> GetLuxMeterCameraService()
        {
            return ComponentManager.GetComponent<IDarkenCorrectCameraService>("多光谱暗角纠正相机");
        }

        public IActionResult<ILuxMeterService> GetLuxMeterService()
        {
            return ComponentManager.GetComponent<ILuxMeterService>("亮度色度检测");
        }

        public IList<IKeyboardLight> GetKeyboardLights()
        {
            // Only services that currently have an instance are considered; unstarted entries are
            // skipped.
            return ServiceManager.Container.Items.Where(d => d.ServiceInstance != null)
                .Select(d => d.ServiceInstance).OfType<IKeyboardLight>().ToList();
        }

        public T[] GetServiceArray<T>() where T : ServiceComponentBase
        {
            return ServiceManager.Container.Items.Where(d => d.ServiceInstance != null).Select(d => d.ServiceInstance)
                .OfType<T>().ToArray();
        }

        /// <summary>
        /// Returns the first instantiated keyboard-light service whose Name matches exactly, or
        /// null when none does.
        /// </summary>
        public IKeyboardLight GetKeyboardLight(string name)
        {
            return ServiceManager.Container.Items.Where(d => d.ServiceInstance != null).Select(d => d.ServiceInstance)
                .OfType<IKeyboardLight>().FirstOrDefault(d => d.Name == name);
        }

        
        public event EventHandler StatusChanged;
        
        ProcedureControllerStatus _status;
        public ProcedureControllerStatus Status
        {
            get => _status;
            // StatusChanged is raised only when the value actually changes, so setting the same
            // status twice raises it once.
            private set
            {
                if (_status == value) return;
                _status = value;
                OnStatusChanged();
            }
        }

        IHardwareController _hardwareController;
        public IHardwareController HardwareController => _hardwareController;

        /// <summary>
        /// Any material change resets the status to Prepared, including during a run.
        /// </summary>
        protected override void OnMaterialChanged()
        {
            base.OnMaterialChanged();
            Status = ProcedureControllerStatus.Prepared;
        }


        public IActionResult StartAutoRun()
        {
            // Both checks happen before any callback is attached, so a refused start changes
            // neither the hardware hooks nor the status.
            if (CurrentMaterial == null)
            {
                return new ActionResult(-1, "未加载物料");
            }

            if (_hardwareController == null || _hardwareController.Connected == false)
            {
                return new ActionResult(-1, "PLC未连接");
            }
            if (_hardwareController is Modules.VirtualHardwareController.VirtualHardwareService hardwareService)
            {
                // For the virtual hardware, Send blocks until the control panel has been shown on
                // the host context.
                Host.SynchronizationContext.Send(_ => hardwareService.ShowControlPanel(null), null);
            }
            // TrayEvent is assigned, replacing any previous handler, whereas FPCConnectEvent is
            // added with +=. StopAutoRun clears the first and removes the second.
            _hardwareController.TrayEvent = OnTrayEvent;
            _hardwareController.FPCConnectEvent += OnFPCConnectEvent;
            Status = ProcedureControllerStatus.Running;
            return ActionResult.OK;
        }

        /// <summary>
        /// Fires when a product is connected at the loading station. It lights the product with the
        /// light service named by the material's KeyboardLightCtrl, tagged with the current serial
        /// number. The outcome is only logged and does not change Status.
        /// </summary>
        private void OnFPCConnectEvent(object sender, int trayIndex)
        {
            var material = CurrentMaterial as BrightnessMaterial;
            if (material == null) return;
            var service = GetKeyboardLight(material.KeyboardLightCtrl);
            if (service == null)
            {
                Host.OutputMessage("无法获取点亮程序", SysaLix.Cocoa.SDK.MessageLevel.Warning);
                return;
            }

            var result = service.LightUpTest(trayIndex, _trayContext.GetSerialNumber());
            if (result.Success)
            {
                Host.OutputMessage("上料工位产品点亮成功", SysaLix.Cocoa.SDK.MessageLevel.Success);
            }
            else
            {
                Host.OutputMessage("上料工位产品点亮失败", SysaLix.Cocoa.SDK.MessageLevel.Error);
            }
        }

        /// <summary>
        /// Status is Paused while the tray is inspected, and the finally block restores Running
        /// even after a failure or an exception.
        /// </summary>
        private void OnTrayEvent(int trayNum)
        {
            IActionResult<KeyboardBacklightTrayItem> execResult = null;
            try
            {
                Status = ProcedureControllerStatus.Paused;
                execResult = _trayContext.StartInspect(trayNum);
                // The finished item is reported before success is checked, so the display updates
                // even for a failed inspection.
                OnItemInspectionFinished(execResult.Data);
                if (execResult.Success==false)
                {
                    DialogHelper.Alert(execResult.Message, "注意");
                    // On failure the barcode is not cleared, so the same serial number stays for
                    // the next attempt.
                    return;
                }
                
                // Output is written only for OK or NG results. Any other result type skips the CSV
                // and image output but still clears the barcode.
                switch (_trayContext.TrayItem.ResultType)
                {
                    case ResultType.OK:
                    case ResultType.NG:
                        Host.OutputMessage("输出CSV数据");
                        CsvWriter.WriteCsvData(_trayContext, AppConfig.CsvPath);
                        CsvWriter2.WriteCsvData(_trayContext, AppConfig.CsvPath2);
                        // Images are rendered from the main display, so GetMainDisplay must have
                        // run before the first tray arrives.
                        ImageWriter.WriteData(_trayContext, _ctrl.RenderToBitmap);
                        break;
                }

                _barcodeProcessor.Clear();
            }
            finally
            {
                Status = ProcedureControllerStatus.Running;
                execResult?.DisposeExt();
            }
        }

        public IActionResult StopAutoRun()
        {
            if (_hardwareController != null)
            {
                // The null check lets StopAutoRun run safely even when Init never found a
                // controller. The status still returns to Prepared.
                _hardwareController.TrayEvent = null;
                _hardwareController.FPCConnectEvent -= OnFPCConnectEvent;
            }
            Status = ProcedureControllerStatus.Prepared;
            return ActionResult.OK;
        }



        /// <summary>
        /// Manual inspection of one tray chosen in a dialog, where a TrayIndex of -1 means nothing
        /// was chosen and the method returns OK. Unlike a tray event, it writes output for every
        /// successful result type. It also ends in Ready instead of Running.
        /// </summary>
        public IActionResult SingleRun(bool localMode)
        {
            IActionResult<KeyboardBacklightTrayItem> execResult = null;
            try
            {
                Status = ProcedureControllerStatus.Paused;
                var dialog = new FormSelectTray();
                dialog.ShowDialog();
                if (dialog.TrayIndex == -1)
                {
                    return ActionResult.OK;
                }
                execResult = _trayContext.StartInspectSingleRun(localMode, dialog.TrayIndex);
                OnItemInspectionFinished(execResult.Data);
                if (execResult.Success == false)
                {
                    DialogHelper.Alert(execResult.Message, "注意");
                    return execResult;
                }
                CsvWriter.WriteCsvData(_trayContext, AppConfig.CsvPath);
                CsvWriter2.WriteCsvData(_trayContext, AppConfig.CsvPath2);
                ImageWriter.WriteData(_trayContext, _ctrl.RenderToBitmap);
                _barcodeProcessor.Clear();

            }
            finally
            {
                execResult?.DisposeExt();
                Status = ProcedureControllerStatus.Ready;
            }
            return ActionResult.OK;
        }

        /// <summary>
        /// The last folder chosen in LoadImageFunc, reused as the next dialog's starting folder for
        /// the rest of the session.
        /// </summary>
        private string _lastPath;
        /// <summary>
        /// Shared by the display, the barcode handler, the FPC handler and both inspection paths.
        /// It holds the current serial number and the current tray item.
        /// </summary>
        private readonly TrayContext _trayContext;
        void OnStatusChanged()
        {
            StatusChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
