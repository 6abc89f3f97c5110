/*
 * Integration tests that build the keyboard backlight app on the shared Host, write its service
 * and component settings under the working directory, and drive material creation and editing,
 * single and automatic runs and CSV and image export. WinForms dialogs opened during a call are
 * answered by handlers queued beforehand with Dialogs.OnNextWindow, so each handler must be
 * registered before the call that opens its window. FrameCamera feeds queued 16-bit frames to the
 * darken correct camera service, WriteRawFolder builds the test picture, and NewMaterial and
 * LoadMaterial build and persist materials. A timer closes message boxes and records their text,
 * and Dispose stops the services and removes what the test created.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using KeyboardBacklight;
using KeyboardBacklight.Material;
using KeyboardBacklight.Material.Views;
using KeyboardBacklight.Modules;
using KeyboardBacklight.Modules.DarkenCorrectCamera;
using KeyboardBacklight.Modules.VirtualHardwareController;
using SysaLix.Cocoa;
using SysaLix.Cocoa.SDK;
using SysaLix.Imaging;
using SysaLix.Imaging.Files;
using SysaLix.Service;
using Tests.KeyboardBacklight.Services;
using Tests.Spectrometer;
using Xunit;

namespace Tests.KeyboardBacklight.Inspection
{
    /// <summary>
    /// 003's materials, inspection, runs and export, behind the licence check (the app built and
    /// initialised directly), on the device stand-ins. Everything written under the working
    /// directory or the temp folder is removed after each test.
    /// </summary>
    public class InspectionTests : IDisposable
    {
        /// <summary>
        /// Read once per process; every path the tests write or delete under the working directory
        /// is built from it.
        /// </summary>
        static readonly string Cwd = Environment.CurrentDirectory;
        /// <summary>
        /// Taken before any test code runs, so Dispose deletes Services only when this test created
        /// it.
        /// </summary>
        readonly bool _hadServices = Directory.Exists(Path.Combine(Cwd, "Services"));
        /// <summary>
        /// Same rule as for Services: an existing Data folder is kept, and only the two object
        /// files are deleted from it.
        /// </summary>
        readonly bool _hadData = Directory.Exists(Path.Combine(Cwd, "Data"));
        /// <summary>
        /// Each test instance gets its own folder, for example kbl- followed by 32 hex digits, so
        /// CSV and image outputs never mix between tests.
        /// </summary>
        readonly string _temp = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "kbl-" + Guid.NewGuid().ToString("N"))).FullName;
        /// <summary>
        /// Set only by InitApp; Dispose checks for null because a test that throws before InitApp
        /// leaves it unset.
        /// </summary>
        KeyboardBacklightApp _app;
        readonly FrameCamera _camera = new FrameCamera();

        /// <summary>
        /// The camera device (008's stand-in cannot give 16-bit frames under Mono): it gives its
        /// frames in turn, repeating the last.
        /// </summary>
        class FrameCamera : ICamera
        {
            /// <summary>
            /// Frames are consumed in order while more than one remains; the last is only peeked,
            /// so it repeats on every later fetch. An empty queue makes Peek throw.
            /// </summary>
            public readonly Queue<IBitmapData> Frames = new Queue<IBitmapData>();
            /// <summary>
            /// Counts fetches; tests compare it with the number of pictures a run should take, for
            /// example 2 when one is retaken.
            /// </summary>
            public int Fetched;

            /// <summary>
            /// The exposure argument is ignored; every fetch returns the next queued frame whatever
            /// the layer asks for.
            /// </summary>
            public SysaLix.Common.IActionResult<IBitmapData> FetchImage(int exposure)
            {
                Fetched++;
                var frame = Frames.Count > 1 ? Frames.Dequeue() : Frames.Peek();
                // A copy is handed out, so the caller may dispose it without freeing the queued
                // frame that later fetches return again.
                return new SysaLix.Common.ActionResult<IBitmapData>(frame.CloneData(true));
            }
        }

        /// <summary>
        /// Message boxes shown meanwhile, closed as they come so that no run blocks.
        /// </summary>
        readonly List<string> _alerts = new List<string>();
        /// <summary>
        /// A WinForms timer ticks on the UI thread, so it runs while a modal message box pumps
        /// messages and can close that box after about 50 ms.
        /// </summary>
        readonly Timer _alertCloser = new Timer { Interval = 50 };

        public InspectionTests()
        {
            _alertCloser.Tick += (_, __) =>
            {
                // Message boxes are found by type name; ToArray takes a snapshot because closing a
                // form changes Application.OpenForms during the loop.
                foreach (var box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToArray())
                {
                    // The box's text is read from a non-public field by name through reflection,
                    // so tests can assert on alerts after the run.
                    _alerts.Add((string)Dialogs.Field(box, "msgbox_text"));
                    box.Close();
                }
            };
            _alertCloser.Start();
        }

        public void Dispose()
        {
            // Stopped first so no tick runs while services are stopped and files are deleted.
            _alertCloser.Dispose();
            // Every service the app started is stopped before its files are removed.
            if (_app != null) foreach (var item in _app.ServiceManager.Container.Items) item.Stop();
            if (!_hadServices && Directory.Exists(Path.Combine(Cwd, "Services"))) Directory.Delete(Path.Combine(Cwd, "Services"), true);
            // InitApp saves Components through the host's object storage, and the app writes
            // AppConfig there too; both files go even when Data existed before.
            foreach (var key in new[] { "Components", "AppConfig" })
                if (File.Exists(Path.Combine(Cwd, "Data", "Objects", key + ".json"))) File.Delete(Path.Combine(Cwd, "Data", "Objects", key + ".json"));
            if (!_hadData && Directory.Exists(Path.Combine(Cwd, "Data"))) Directory.Delete(Path.Combine(Cwd, "Data"), true);
            // Recursive delete of CSV, image and raw folders; it throws if a file in them is still
            // open.
            Directory.Delete(_temp, true);
        }

        /// <summary>
        /// The app with the virtual PLC, the darken camera, the lux meter (on a saved darken
        /// calibration) and the spectrometer bound to the components it asks for.
        /// </summary>
        KeyboardBacklightApp InitApp(bool withLuxMeter = true)
        {
            // Keys are the service names the app and materials refer to (plc, cam, lux, spec,
            // light); values are provider names passed as they stand.
            var services = new Dictionary<string, string>
            {
                ["plc"] = "虚拟机台", ["cam"] = "多光谱暗角纠正相机", ["lux"] = "亮度色度检测", ["spec"] = "CNI光谱仪", ["light"] = "点灯治具(测试)",
            };
            Directory.CreateDirectory(Path.Combine(Cwd, "Services"));
            // Writes one file per service, for example Services/plc.json holding
            // {"Name":"plc","ProviderName":"虚拟机台","AutoStart":true}; the doubled braces in the
            // interpolated string are literal braces.
            foreach (var pair in services)
                File.WriteAllText(Path.Combine(Cwd, "Services", pair.Key + ".json"),
                    $"{{\"Name\":\"{pair.Key}\",\"ProviderName\":\"{pair.Value}\",\"AutoStart\":true}}");
            // Maps the components the app asks for to the service keys above; light is not a
            // component but is named by a material's KeyboardLightCtrl.
            var components = new Dictionary<string, string>
            {
                ["机台交互服务"] = "plc", ["多光谱暗角纠正相机"] = "cam", ["光谱仪"] = "spec",
            };
            // Left out when withLuxMeter is false, so the app has no lux meter component for that
            // test.
            if (withLuxMeter) components["亮度色度检测"] = "lux";
            // Saved before the app is constructed so that Init reads this binding.
            Host.Instance.ObjectStorage.Save("Components", components);
            Host.Instance.IsOffline = false;
            _app = new KeyboardBacklightApp(Host.Instance);
            // Init must succeed, and then each service must reach Running within 5000 ms, or the
            // test fails here.
            Assert.True(_app.Init().Success);
            foreach (var item in _app.ServiceManager.Container.Items) Assert.True(item.WaitingForStatus(ServiceState.Running, 5000));
            var camera = (DarkenCorrectCameraService)_app.ServiceManager.Container.Find("cam").ServiceInstance;
            // The calibration is saved while the service still has its own camera; one test later
            // deletes Darken.json to make measurements fail.
            camera.SaveCalibration();
            // From here on the darken camera service takes its pictures from the FrameCamera
            // queue.
            camera.Camera = _camera;
            // Both CSV roots are created under the temp folder; runs write into a subfolder named
            // after the material, such as csv/M2.
            _app.AppConfig.CsvPath = Directory.CreateDirectory(Path.Combine(_temp, "csv")).FullName;
            _app.AppConfig.CsvPath2 = Directory.CreateDirectory(Path.Combine(_temp, "csv2")).FullName;
            _app.AppConfig.ImageWritePath = Path.Combine(_temp, "images");
            // These three switches make runs write PASSED and FAILED folders with the rendered and
            // raw planes that the run tests look for.
            _app.AppConfig.EnableSaveImagePassed = true;
            _app.AppConfig.EnableSaveImagePassedRaw = true;
            _app.AppConfig.EnableImageOKNGFolder = true;
            // Creates the main display's handle without showing it, so it can be rendered to a
            // bitmap.
            _app.GetMainDisplay().CreateControl();
            return _app;
        }

        /// <summary>
        /// Planes {index}_R/G/B/Y.raw of a 120×80 picture: a dark background and three lit keys of
        /// 10×10 pixels at x = 20, 60, 100 (y = 40) with the given values.
        /// </summary>
        string WriteRawFolder(int index, params ushort[] keys)
        {
            var folder = Directory.CreateDirectory(Path.Combine(_temp, "raw" + index)).FullName;
            // A 120×80 Gray16 buffer has a 240-byte stride (120 × 2 bytes, already a multiple of
            // 4), so row y starts at Scan0 + 240·y.
            using (var data = new BitmapData(120, 80, KnownFormat.Gray16, true))
            {
                unsafe
                {
                    for (int y = 0; y < 80; y++)
                        for (int x = 0; x < 120; x++)
                        {
                            // Rows 35 to 44 whose x modulo 40 lies in 15 to 24 belong to key x /
                            // 40; for example x = 60, y = 40 gives 60 % 40 = 20, so key 1 with
                            // value keys[1], and any other pixel gets the background 1000.
                            var key = y >= 35 && y < 45 && x % 40 >= 15 && x % 40 < 25 ? x / 40 : -1;
                            ((ushort*)(data.Scan0 + y * data.Stride))[x] = key >= 0 ? keys[key] : (ushort)1000;
                        }
                }
                // The same 16-bit values go into all four planes, named {index}_R.raw and so on,
                // which LoadMaterial and the folder picker expect.
                foreach (var plane in "RGBY") data.SaveLORVILORRawFile(Path.Combine(folder, $"{index}_{plane}.raw"), false);
            }
            return folder;
        }

        /// <summary>
        /// A material of one layer (White) with the three keys of WriteRawFolder in one region.
        /// </summary>
        static BrightnessMaterial NewMaterial(string name)
        {
            var material = new BrightnessMaterial(name);
            // Layers 1 to 3 are switched off so that only layer 0 (White) is inspected unless a
            // test enables more.
            for (int i = 1; i < 4; i++) material.DetectItems[i].Enabled = false;
            var layer = material.DetectItems[0];
            layer.Exposure = 10000;
            // 200 samples from 380 to 778 nm in 2 nm steps, all of intensity 1000.
            layer.SpectrumWaveData = Enumerable.Range(0, 200).Select(i => new WaveData { WaveLen = 380 + i * 2, Intensity = 1000 }).ToArray();
            // Frames of 30×30 centred on the keys at (20, 40), (60, 40) and (100, 40) cover each
            // 10×10 lit square with a margin; names K1 to K3.
            for (int i = 0; i < 3; i++)
                material.GlowItems.Add(new GlowItem { Id = Guid.NewGuid(), Name = $"K{i + 1}", Center = new PointF(20 + 40 * i, 40), Width = 30, Height = 30, PrintSize = 1 });
            // One region over the whole 120×80 picture, so its statistics take in all three keys.
            material.RegionItems.Add(new RegionItem(new[] { new PointF(0, 0), new PointF(120, 0), new PointF(120, 80), new PointF(0, 80) }) { Id = Guid.NewGuid(), Name = "A", Name2 = "A" });
            return material;
        }

        /// <summary>
        /// Queues a handler that answers only the next folder dialog; other windows get false so
        /// they are left to other handlers.
        /// </summary>
        static void PickFolder(string folder, Action counted = null) => Dialogs.OnNextWindow(f =>
        {
            if (f.Text != "Browse For Folder") return false;
            ((FolderBrowserDialog)Dialogs.Field(f, "owner")).SelectedPath = folder;
            // Runs before OK is clicked, so a test can count how many folder dialogs a run opens.
            counted?.Invoke();
            f.AcceptButton.PerformClick();
            return true;
        });

        static Color PixelAt(Bitmap bitmap, int x, int y) => bitmap.GetPixel(x, y);

        /// <summary>Mean red of key 1's pixels (its frame's texts cover some of them).</summary>
        static double KeyMean(Bitmap bitmap) => Enumerable.Range(15, 10).SelectMany(x => Enumerable.Range(35, 10).Select(y => bitmap.GetPixel(x, y).R)).Average(d => d);

        /// <summary>
        /// Drives the whole edit form: its handler answers the folder and spectrometer dialogs that
        /// open from inside it.
        /// </summary>
        [Fact]
        public void Material_CreatedEditedSavedAndReloaded_WithItsPlanes_IsShownOnTheMainDisplay()
        {
            var app = InitApp();
            var raw = WriteRawFolder(0, 40000, 30000, 20000);
            Dialogs.OnNextWindow(f =>
            {
                if (!(f is FormMaterialEdit edit)) return false;
                // Edit.Layer follows LayerBox.SelectedIndex, so each layer is selected before it
                // is disabled.
                for (int i = 1; i < 4; i++)
                {
                    edit.LayerBox.SelectedIndex = i;
                    edit.Layer.Enabled = false;
                }
                edit.LayerBox.SelectedIndex = 0;
                edit.Layer.Exposure = 10000;
                // Queued before LoadImages, which opens the folder dialog that this handler
                // answers with the raw folder.
                PickFolder(raw);
                edit.LoadImages();
                // Queued before GetSpectrum opens the spectrometer panel; Read takes a spectrum
                // and OK closes the panel.
                Dialogs.OnNextWindow(p =>
                {
                    if (p.Text != "光谱仪") return false;
                    ((global::KeyboardBacklight.Modules.Spectrum.FormControlPanel)p).Read();
                    p.AcceptButton.PerformClick();
                    return true;
                });
                edit.GetSpectrum();
                edit.AddGlow();
                // After AddGlow the new glow is the selected item; it is moved onto the middle key
                // at (60, 40).
                var glow = (GlowItem)edit.ItemBox.SelectedItem;
                glow.Center = new PointF(60, 40);
                glow.PrintSize = 1;
                edit.AddRegion();
                // OK ends the edit form with the edits kept; CreateMaterial then saves the
                // material.
                f.AcceptButton.PerformClick();
                return true;
            });
            var created = app.CreateMaterial("M1");
            Assert.True(created.Success, created.Message);

            Assert.True(app.LoadMaterial("M1").Success);
            var material = (BrightnessMaterial)app.CurrentMaterial;
            // (20, 40) lies in key 0's lit square, so the Y plane loaded back holds the 40000
            // written there.
            Assert.Equal(40000, ReadPixel(material.DetectItems[0].ImagePack.Y, 20, 40));
            Assert.True(material.DetectItems[0].SpectrumWaveData.Length >= 100);
            // The glow keeps the default name AddGlow gave it, not one set by the test.
            Assert.Equal("Key1", material.GlowItems.Single().Name);
            Assert.False(material.DetectItems[1].Enabled);
            // A zone's limits edited through its settings context are kept in its setting of that layer.
            var zone = material.RegionItems.Single();
            // A setting written through a context for layer 1 and this zone is stored in that
            // layer's RegionSettings entry with the zone's Id, and a new context over the same
            // pair reads it back.
            new RegionSettingContext(material.DetectItems[1], zone).AvgUpperLimit = 500;
            Assert.Equal(500, material.DetectItems[1].RegionSettings.Single(s => s.Id == zone.Id).AvgUpperLimit);
            Assert.Equal(500, new RegionSettingContext(material.DetectItems[1], zone).GetMaxAvgLimit());
            // A copy under another name carries the planes.
            Assert.True(app.CopyCurrentMaterial("M1b").Success);
            Assert.True(app.LoadMaterial("M1b").Success);
            Assert.Equal(40000, ReadPixel(((BrightnessMaterial)app.CurrentMaterial).DetectItems[0].ImagePack.Y, 20, 40));

            // The display draws the layer's picture and the glow's frame (purple until inspected).
            using (var bitmap = ((MainDisplay)app.GetMainDisplay()).RenderToBitmap())
            {
                // The rendering has the picture's own size, 120×80, whatever the display control's
                // size.
                Assert.Equal(new Size(120, 80), bitmap.Size);
                Assert.True(PixelAt(bitmap, 20, 40).R > 100);
                // ToArgb is compared because Color equality would also compare whether the color
                // is a named one.
                Assert.Equal(Color.MediumPurple.ToArgb(), PixelAt(bitmap, 35, 40).ToArgb());
            }
        }

        [Fact]
        public void EditCurrentMaterial_TakesTheEditOnlyWhenItEndsOkAndIsSaved()
        {
            var app = InitApp();
            // The returned instance is the one the app loaded, which the Same assertion below
            // compares against.
            var loaded = LoadMaterial(NewMaterial("M8"), WriteRawFolder(0, 40000, 30000, 20000));
            // Queues one edit: the first item is renamed, then the form is either accepted or
            // closed without OK.
            void Edit(string name, bool ok) => Dialogs.OnNextWindow(f =>
            {
                if (!(f is FormMaterialEdit edit)) return false;
                edit.ItemBox.SelectedIndex = 0;
                ((GlowItem)edit.ItemBox.SelectedItem).Name = name;
                if (ok) f.AcceptButton.PerformClick(); else f.Close();
                return true;
            });

            // Refused by the material's own check, then cancelled: the loaded material and the display keep their names.
            Edit("", true);
            Assert.Equal("ROI对象未命名", app.EditCurrentMaterial().Message);
            Edit("K9", false);
            Assert.False(app.EditCurrentMaterial().Success);
            // After a refused and a cancelled edit the app still holds the same material instance,
            // and neither it nor the display context shows the new name.
            Assert.Same(loaded, app.CurrentMaterial);
            Assert.Equal("K1", loaded.GlowItems[0].Name);
            Assert.Equal("K1", Context(app).GlowItems[0].GlowItem.Name);

            Edit("K9", true);
            Assert.True(app.EditCurrentMaterial().Success);
            Assert.Equal("K9", Context(app).GlowItems[0].GlowItem.Name);
            // Loading again from storage shows the accepted edit was saved, not only applied in
            // memory.
            Assert.True(app.LoadMaterial("M8").Success);
            Assert.Equal("K9", ((BrightnessMaterial)app.CurrentMaterial).GlowItems[0].Name);
        }

        /// <summary>
        /// The material saved and loaded through the host's material list.
        /// </summary>
        BrightnessMaterial LoadMaterial(BrightnessMaterial material, string rawFolder = null)
        {
            // When a folder is given, layer 0's four planes come from that folder's files with
            // index 0.
            if (rawFolder != null)
                material.DetectItems[0].ImagePack = new ImagePack
                {
                    R = FileHelper.LoadLORVILORRawFile(Path.Combine(rawFolder, "0_R.raw")),
                    G = FileHelper.LoadLORVILORRawFile(Path.Combine(rawFolder, "0_G.raw")),
                    B = FileHelper.LoadLORVILORRawFile(Path.Combine(rawFolder, "0_B.raw")),
                    Y = FileHelper.LoadLORVILORRawFile(Path.Combine(rawFolder, "0_Y.raw")),
                };
            // The material must validate and save before loading; a failure at any step fails the
            // calling test here.
            Assert.True(material.ValidateData().Success);
            Assert.True(material.Save(_app.ProjectStorage).Success);
            Assert.True(_app.LoadMaterial(material.Name).Success);
            // The app's loaded instance is returned, which can differ from the argument; tests
            // that change limits later must use this one.
            return (BrightnessMaterial)_app.CurrentMaterial;
        }

        [Fact]
        public void SingleRun_Local_LoadsTheFolderOnce_InspectsTheKeys_AndWritesTheOutput()
        {
            var app = InitApp();
            var material = NewMaterial("M2");
            // Layer 2 is enabled with layer 0's exposure and spectrum so that both layers are
            // inspected in one run.
            material.DetectItems[2].Enabled = true;
            material.DetectItems[2].Exposure = 10000;
            material.DetectItems[2].SpectrumWaveData = material.DetectItems[0].SpectrumWaveData;
            // The keys give a uniformity of 20000 / 40000 = 0.5, below this limit of 0.6, so layer
            // 0 fails on uniformity.
            material.DetectItems[0].UniformityLowerLimit = 0.6f;
            var folder = WriteRawFolder(0, 40000, 30000, 20000);
            // Layer 2's Y plane has all three keys at 20000, so that layer is even; its R, G and B
            // planes are copies of layer 0's R plane.
            File.Copy(Path.Combine(WriteRawFolder(2, 20000, 20000, 20000), "2_Y.raw"), Path.Combine(folder, "2_Y.raw"));
            foreach (var plane in "RGB") File.Copy(Path.Combine(folder, "0_R.raw"), Path.Combine(folder, $"2_{plane}.raw"));
            material.DetectItems[2].ImagePack = new ImagePack { Y = FileHelper.LoadLORVILORRawFile(Path.Combine(folder, "2_Y.raw")) };
            LoadMaterial(material, folder);
            app.BarcodeProcessor.SetBarcode("SN-L1");

            // Counts folder dialogs; one pick serves both layers because all their plane files sit
            // in the same folder.
            var dialogs = 0;
            Dialogs.OnNextWindow(f => f is FormSelectTray t && Select(t, 0));
            PickFolder(folder, () => dialogs++);
            Assert.True(app.SingleRun(true).Success);
            Assert.Equal(1, dialogs);
            Assert.Equal(ProcedureControllerStatus.Ready, app.Status);

            // Layer 0: three keys 40000/30000/20000, uniformity 0.5 under its 0.6 limit; layer 2 is even.
            var context = Context(app);
            // Each key's result for layer 0 comes from its first glow setting.
            var keys = context.GlowItems.Select(d => d.GlowSettings[0].Result).ToArray();
            Assert.True(keys[0].Lv > keys[1].Lv && keys[1].Lv > keys[2].Lv);
            var layer0 = context.DetectItems[0].Result;
            Assert.Same(keys[0], layer0.MaxLvGlowItem);
            Assert.Same(keys[2], layer0.MinLvGlowItem);
            // Uniformity equals the dimmest key's Lv over the brightest's, compared to three
            // decimals.
            Assert.Equal(keys[2].Lv / keys[0].Lv, layer0.Uniformity.Value, 3);
            Assert.False(layer0.IsUniformityOK);
            Assert.Equal(1f, keys[1].GlowSize, 2);
            Assert.Equal(1f, keys[1].MatchRate, 2);
            // The brightest key and the dimmest key are expected to have LC values of opposite
            // sign.
            Assert.True(keys[0].LC > 0 && keys[2].LC < 0);
            Assert.True(context.DetectItems[2].Result.IsPassed);
            var region = context.RegionItems[0].RegionSettings[0].Result;
            // The single region covers the whole picture, so its mean equals the layer's mean.
            Assert.Equal(layer0.AvgLv, region.AvgLv);
            Assert.True(region.MaxDiff > 0 && region.MinDiff < 0);

            // NG_Product: written to both CSV files (one row per layer × region, one per layer), with the scanned SN.
            var csv = File.ReadAllLines(Directory.GetFiles(Path.Combine(app.AppConfig.CsvPath, "M2")).Single());
            // A header and one row per enabled layer and region: two layers × one region gives two
            // rows, three lines in all.
            Assert.Equal(3, csv.Length);
            Assert.StartsWith(DateTime.Now.Year.ToString(), csv[1]);
            Assert.Contains(",SN-L1,White,NG,", csv[1]);
            Assert.Contains(",SN-L1,Green,OK,", csv[2]);
            Assert.Equal(3, File.ReadAllLines(Directory.GetFiles(Path.Combine(app.AppConfig.CsvPath2, "M2")).Single()).Length);
            // Three single folders deep below ImageWritePath lies the result folder, FAILED
            // because layer 0 failed uniformity.
            var images = Directory.GetDirectories(Directory.GetDirectories(Directory.GetDirectories(app.AppConfig.ImageWritePath).Single()).Single()).Single();
            Assert.Equal("FAILED", Path.GetFileName(images));
            // Each layer's rendering shows that layer: key 1 is lit 40000 on layer 0 and 20000 on layer 2.
            var tray = Directory.GetDirectories(images).Single();
            using (var render0 = new Bitmap(Path.Combine(tray, "0.jpg")))
            using (var render2 = new Bitmap(Path.Combine(tray, "2.jpg")))
            {
                // Key 1 is 40000 in layer 0 and 20000 in layer 2, so layer 0's rendering must be
                // clearly brighter over that square.
                Assert.True(KeyMean(render0) - KeyMean(render2) > 20);
                // The main display still shows the layer its list names (White, as before the run).
                var display = (MainDisplay)app.GetMainDisplay();
                // The run leaves the layer list and the context's DisplayIndex on layer 0.
                Assert.Equal(0, display.Controls.OfType<ComboBox>().Single().SelectedIndex);
                Assert.Equal(0, context.DisplayIndex);
                Assert.True(KeyMean((Bitmap)display.Controls.OfType<PictureBox>().Single().Image) - KeyMean(render2) > 20);
            }
        }

        [Fact]
        public void AutoRun_TrayEvents_InspectTheLayer_AndFileOkNgAndErrorTraysapart()
        {
            var app = InitApp();
            var folder = WriteRawFolder(0, 40000, 30000, 20000);
            // Stride × Height bytes halved is the count of 16-bit values in the buffer (9600 for a
            // 240-byte stride and 80 rows), so every pixel is set to 65535.
            var over = FileHelper.LoadLORVILORRawFile(Path.Combine(folder, "0_Y.raw"));
            unsafe { for (int i = 0; i < over.Stride * over.Height / 2; i++) ((ushort*)over.Scan0)[i] = 65535; }
            // The saturated frame is taken first, then the normal frame, which repeats for every
            // later fetch.
            _camera.Frames.Enqueue(over);
            _camera.Frames.Enqueue(FileHelper.LoadLORVILORRawFile(Path.Combine(folder, "0_Y.raw")));
            var material = NewMaterial("M4");
            material.KeyboardLightCtrl = "light";
            // Reassigned to the loaded instance so that the limit change below reaches the
            // material the app inspects.
            material = LoadMaterial(material, folder);
            ((global::KeyboardBacklight.Modules.KeyboardLight.KeyboardLightService)app.GetKeyboardLight("light")).Config.AutoTuneTimes = 1;
            Assert.True(app.StartAutoRun().Success);
            var plc = (VirtualHardwareService)app.HardwareController;

            app.BarcodeProcessor.SetBarcode("SN-OK");
            plc.RaiseTrayEvent(0);
            // The overexposed first picture is NG_Material: the layer is taken again and passes.
            Assert.Equal(2, _camera.Fetched);
            // A lower limit of 1e9 cannot be met, so the next tray fails on its average.
            material.DetectItems[0].AvgLowerLimit = 1e9f;
            app.BarcodeProcessor.SetBarcode("SN-NG");
            plc.RaiseTrayEvent(1);
            // Without its calibration the lux meter cannot measure: the tray is an error and writes nothing.
            File.Delete(Path.Combine(Cwd, "Data", "Calibration", "Darken.json"));
            Assert.True(app.LoadMaterial("M4").Success);
            Assert.True(app.StartAutoRun().Success);
            app.BarcodeProcessor.SetBarcode("SN-ERR");
            plc.RaiseTrayEvent(0);
            Assert.True(app.StopAutoRun().Success);
            // The window titled 虚拟机台 is closed so that no form stays open after the test.
            Application.OpenForms.Cast<Form>().Where(f => f.Text == "虚拟机台").ToList().ForEach(f => f.Close());

            var csv = File.ReadAllLines(Directory.GetFiles(Path.Combine(app.AppConfig.CsvPath, "M4")).Single());
            // Only SN-OK and SN-NG add rows; the error tray adds none, so there are three lines
            // with the header.
            Assert.Equal(3, csv.Length);
            Assert.Contains(",SN-OK,White,OK,", csv[1]);
            Assert.Contains(",25.5,", csv[1]);
            Assert.Contains(",SN-NG,White,NG,", csv[2]);
            Assert.Equal(3, File.ReadAllLines(Directory.GetFiles(Path.Combine(app.AppConfig.CsvPath2, "M4")).Single()).Length);
            var images = Directory.GetDirectories(Directory.GetDirectories(app.AppConfig.ImageWritePath).Single()).Single();
            var passed = Directory.GetDirectories(Path.Combine(images, "PASSED")).Single();
            Assert.EndsWith("_SN-OK", passed);
            // A passed tray keeps the rendering 0.jpg and the four planes, since raw images of
            // passed trays are saved.
            Assert.Equal(new[] { "0.jpg", "0_B.jpg", "0_G.jpg", "0_R.jpg", "0_Y.jpg" }, Directory.GetFiles(passed).Select(Path.GetFileName).OrderBy(d => d));
            Assert.EndsWith("_SN-NG", Directory.GetDirectories(Path.Combine(images, "FAILED")).Single());
            // No message box appeared during the whole run.
            Assert.Empty(_alerts);
        }

        [Fact]
        public void SingleRun_CancelledInFormSelectTray_RunsNothing()
        {
            var app = InitApp();
            LoadMaterial(NewMaterial("M3"), WriteRawFolder(0, 40000, 30000, 20000));
            // Closing the tray form without OK is a cancel; the run still returns success, but no
            // CSV folder for the material appears.
            Dialogs.OnNextWindow(f => { if (!(f is FormSelectTray)) return false; f.Close(); return true; });
            Assert.True(app.SingleRun(true).Success);
            Assert.Equal(ProcedureControllerStatus.Ready, app.Status);
            Assert.False(Directory.Exists(Path.Combine(app.AppConfig.CsvPath, "M3")));
        }

        [Fact]
        public void SingleRun_Online_LightsEachLayersLight_AndInspectsTheCameraPicture()
        {
            var app = InitApp();
            var folder = WriteRawFolder(0, 40000, 30000, 20000);
            // One frame, returned again for every fetch, serves both enabled layers.
            _camera.Frames.Enqueue(FileHelper.LoadLORVILORRawFile(Path.Combine(folder, "0_Y.raw")));
            var material = NewMaterial("M5");
            material.KeyboardLightCtrl = "light";
            material.DetectItems[2].Enabled = true;
            material.DetectItems[2].Exposure = 10000;
            material.DetectItems[2].SpectrumWaveData = material.DetectItems[0].SpectrumWaveData;
            material.DetectItems[2].ImagePack = new ImagePack { Y = FileHelper.LoadLORVILORRawFile(Path.Combine(folder, "0_Y.raw")) };
            LoadMaterial(material, folder);

            Dialogs.OnNextWindow(f => f is FormSelectTray t && Select(t, 1));
            Assert.True(app.SingleRun(false).Success);
            // One picture is taken for each of the two enabled layers.
            Assert.Equal(2, _camera.Fetched);
            var frames = FixtureLightService.Fixture.Received.ToArray();
            // The light fixture must have received cmdId 2 frames whose light values match the
            // inspected layers 0 and 2, the first one for device 1, and no cmdId 3 frame.
            Assert.Contains(frames, d => d.Contains("cmdId=\"2\"") && d.Contains("devId=\"1\"") && d.Contains("light=\"0\""));
            Assert.Contains(frames, d => d.Contains("cmdId=\"2\"") && d.Contains("light=\"2\""));
            Assert.DoesNotContain(frames, d => d.Contains("cmdId=\"3\""));
            var csv = File.ReadAllLines(Directory.GetFiles(Path.Combine(app.AppConfig.CsvPath, "M5")).Single());
            Assert.Equal(3, csv.Length);
            Assert.Contains(",25.5,", csv[1]);
        }

        [Fact]
        public void AutoRun_FpcConnected_LightsTheProductAtTheLoadingStation()
        {
            var app = InitApp();
            var material = NewMaterial("M6");
            material.KeyboardLightCtrl = "light";
            LoadMaterial(material, WriteRawFolder(0, 40000, 30000, 20000));
            Assert.True(app.StartAutoRun().Success);
            app.BarcodeProcessor.SetBarcode("SN-FPC");
            ((VirtualHardwareService)app.HardwareController).RaiseFPCConnectEvent(1);
            app.StopAutoRun();
            Application.OpenForms.Cast<Form>().Where(f => f.Text == "虚拟机台").ToList().ForEach(f => f.Close());
            // Station 1's light must be at 0, and a cmdId 3 frame carrying the scanned SN must
            // have been sent.
            Assert.Equal(0, FixtureLightService.Fixture.Lights[1]);
            Assert.Contains(FixtureLightService.Fixture.Received, d => d.Contains("cmdId=\"3\"") && d.Contains("sn=\"SN-FPC\""));
        }

        [Fact]
        public void WithoutALuxMeter_TheMaterialLoads_AndItsLayersAreErrors()
        {
            var app = InitApp(withLuxMeter: false);
            var folder = WriteRawFolder(0, 40000, 30000, 20000);
            LoadMaterial(NewMaterial("M7"), folder);
            Dialogs.OnNextWindow(f => f is FormSelectTray t && Select(t, 0));
            PickFolder(folder);
            ResultType? result = null;
            // Subscribed before the run, so the tray's result type is caught when inspection ends.
            app.ItemInspectionFinished += (_, tray) => result = tray.ResultType;
            Assert.True(app.SingleRun(true).Success);
            Assert.Equal(ResultType.Error, result);
        }

        /// <summary>
        /// Returns true so it can end a handler expression and mark the window as handled.
        /// </summary>
        static bool Select(FormSelectTray form, int tray)
        {
            form.Select(tray);
            return true;
        }

        /// <summary>
        /// The display context is read from the app's private _trayContext field through
        /// reflection.
        /// </summary>
        static global::KeyboardBacklight.Material.Models.DesignerContext Context(KeyboardBacklightApp app)
            => ((TrayContext)typeof(KeyboardBacklightApp).GetField("_trayContext", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(app)).Context;

        /// <summary>
        /// Reads a 16-bit value directly, so data must be a 16-bit single-channel buffer such as
        /// Gray16.
        /// </summary>
        static unsafe int ReadPixel(IBitmapData data, int x, int y) => ((ushort*)(data.Scan0 + y * data.Stride))[x];
    }
}
