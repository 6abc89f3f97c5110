/*
 * Tests the darken calibration of a multi-spectral camera service, using a camera that draws one
 * spot at a chosen place for a chosen light. It covers per-light detection with filter-wheel
 * moves, import of saved raw frames, the per-position statistics, saving the calibration and
 * reloading it in the luxmeter service, the luminance of fetched image packs, the text export, the
 * two validation models, clearing, and the hardware camera wrapper. Each test instance has its own
 * temp folder for the calibration file and images. Dispose releases the service and camera 0 of
 * the shared caller.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using KeyboardBacklight.Modules;
using KeyboardBacklight.Modules.DarkenCalibration.ViewModel;
using KeyboardBacklight.Modules.DarkenCalibration.Views;
using KeyboardBacklight.Modules.DarkenCorrect.Common;
using KeyboardBacklight.Modules.DarkenCorrectCamera;
using KeyboardBacklight.Modules.LuxMeter;
using SysaLix.Common;
using SysaLix.Imaging;
using SysaLix.Imaging.Files;
using SysaLix.Service;
using Tests.Spectrometer;
using Xunit;

namespace Tests.KeyboardBacklight.Darken
{
    /// <summary>
    /// A Bayer camera looking at one standard-light spot (radius 8, on a background of 100). The
    /// spot is 3 × exposure bright at the centre and darkens towards the corners as 1 - k r², with
    /// k = 0.2, 0.3, 0.4 for lights 0, 1, 2 (r relative to the half diagonal).
    /// </summary>
    class SpotCamera : ICamera
    {
        /// <summary>
        /// The tests set the calibration's image size to W by H, so the view model's grid locations
        /// are in the same pixel space as these frames.
        /// </summary>
        public const int W = 200, H = 150;
        /// <summary>
        /// Spot and Light decide every following fetched frame, and tests change them between
        /// detections.
        /// </summary>
        public PointF Spot = new PointF(W / 2f, H / 2f);
        public int Light;

        /// <summary>
        /// r² is the squared distance from the centre divided by the squared half diagonal, (200² +
        /// 150²) / 4 = 15625. At pixel (0, 0), r² = (100² + 75²) / 15625 = 1, so light 0 gives 0.8
        /// and light 2 gives 0.6.
        /// </summary>
        public static float Vignetting(int light, PointF p)
            => 1 - (0.2f + 0.1f * light) * ((p.X - W / 2f) * (p.X - W / 2f) + (p.Y - H / 2f) * (p.Y - H / 2f)) / ((W * W + H * H) / 4f);

        public static BitmapData Render(int light, PointF spot, int exposure)
        {
            // For example, exposure 10000 at the centre gives 30000. Math.Min caps the value at
            // 65535, and the ushort-to-short cast keeps the bit pattern, so Gray16 pixels above
            // 32767 still hold the unsigned value.
            var value = (short)(ushort)Math.Min(65535, exposure * 3 * Vignetting(light, spot));
            var image = new BitmapData(W, H, KnownFormat.Gray16, true);
            var row = new short[W];
            for (int y = 0; y < H; y++)
            {
                // Pixels within distance 8 of the spot, where the squared distance is 64 or less,
                // take the spot value; every other pixel is 100.
                for (int x = 0; x < W; x++) row[x] = (x - spot.X) * (x - spot.X) + (y - spot.Y) * (y - spot.Y) <= 64 ? value : (short)100;
                // Each row is copied to the start of its line using Stride, which can be larger
                // than W * 2 bytes.
                Marshal.Copy(row, 0, image.Scan0 + y * image.Stride, W);
            }
            return image;
        }

        /// <summary>
        /// Every fetch renders a new frame from the current Light and Spot.
        /// </summary>
        public IActionResult<IBitmapData> FetchImage(int exposure) => new ActionResult<IBitmapData>(Render(Light, Spot, exposure));
    }

    public class DarkenTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder and no two
        /// tests share calibration files or images.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "darken-" + Guid.NewGuid().ToString("N"));
        readonly SpotCamera _camera = new SpotCamera();
        readonly DarkenCorrectCameraService _service;

        public DarkenTests()
        {
            _service = new DarkenCorrectCameraService(new ContainerItem { Name = "多光谱暗角纠正相机" });
            // Both the calibration file and the images go under the test's temp folder, which
            // Dispose deletes.
            _service.Config.CalibrationFile = Path.Combine(_dir, "Darken.json");
            _service.Camera = _camera;
            _service.Calibration.ImageSize = new SizeF(SpotCamera.W, SpotCamera.H);
        }

        public void Dispose()
        {
            _service.Dispose();
            // The service is disposed first. Then camera 0 of the caller is released, if there is
            // an instance, so the next test's init starts from an uninitialised camera.
            HikVisionCameraCaller.CameraCaller.getInstanceByPos(0)?.uninit();
            if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
        }

        string Images => Path.Combine(_dir, "images");

        /// <summary>Saved frames of every light with the spot in every grid position, as detection keeps them.</summary>
        DarkenRatioViewModel ImportOffline()
        {
            // For each light and each grid item, renders the frame detection would have captured
            // at exposure 10000 and saves it as light_position.raw. For example, light 2 at
            // position 5 becomes 2_5.raw.
            var vm = new DarkenRatioViewModel(_service);
            Directory.CreateDirectory(Images);
            foreach (var light in vm.Data.LightData)
                foreach (var item in vm.Context.Items)
                    using (var image = SpotCamera.Render(light.Index, item.Location, 10000))
                        image.SaveLORVILORRawFile(Path.Combine(Images, $"{light.Index}_{item.PositionIndex}.raw"), false);
            // StartDetectOffline only starts the work. GetTask().Result waits for it, and its
            // message is shown if the import failed.
            Assert.True(vm.StartDetectOffline(Images).Success);
            var result = vm.GetTask().Result;
            Assert.True(result.Success, result.Message);
            return vm;
        }

        static float Spread(DarkenRatioViewModel vm, int light, Func<global::KeyboardBacklight.Modules.DarkenCalibration.Contexts.DarkenContextChannelItem, float> value)
        {
            // Reads channel 3, the channel the detection test calls Y, at every position for one
            // light. The spread is range over mean: values 8, 9 and 10 give (10 - 8) / 9 ≈ 0.22.
            var values = vm.Context.Items.Select(d => value(d.LightItems[light].Channels[3])).ToArray();
            return (values.Max() - values.Min()) / values.Average();
        }

        [Fact]
        public void ControlPanelOpensTheScreenWithOneEntryPerLight()
        {
            // With the image size emptied, opening the panel must fill it in; the last assertion
            // checks it became the camera's frame size.
            _service.Calibration.ImageSize = SizeF.Empty;
            FormDarkenRatio seen = null;
            var timer = new Timer { Interval = 50 };
            // The tick runs inside the panel's modal loop. It checks that the light selector has
            // three entries and closes the form so ShowControlPanel can return.
            timer.Tick += (_, __) =>
            {
                seen = Application.OpenForms.OfType<FormDarkenRatio>().FirstOrDefault(f => f.Visible);
                if (seen == null) return;
                timer.Dispose();
                Assert.Equal(3, ((ComboBox)Dialogs.Field(seen, "comboBox1")).Items.Count);
                seen.Close();
            };
            timer.Start();
            // Blocks until the tick closes the screen.
            Assert.True(_service.ShowControlPanel(null).Success);
            Assert.NotNull(seen);
            Assert.Equal(new SizeF(SpotCamera.W, SpotCamera.H), _service.Calibration.ImageSize);
        }

        [Fact]
        public void DetectsTheSpotOfEachLightOnItsFilterAndKeepsTheFrame()
        {
            // With EnableSaveImage and SavePath set, detection keeps each frame under Images as
            // light_position.raw.
            var vm = new DarkenRatioViewModel(_service) { EnableSaveImage = true, SavePath = Images };
            var cell = vm.Context.Items[0];
            foreach (var light in vm.Data.LightData)
            {
                // Selecting a light moves filter wheel 1 to slot light + 1, so light 2 goes to
                // slot 3.
                Assert.True(vm.SetLight(light.Index).Result.Success);
                Assert.Equal(light.Index + 1, SysaLix.EfwFilterWheel.DeviceFactory.Instance.GetDevice(1).Data.Position);
                _camera.Light = light.Index;
                _camera.Spot = cell.Location;
                Assert.True(vm.StartDetect().Success);
                var result = vm.GetTask().Result;
                Assert.True(result.Success, result.Message);
                // The exposure search starts at 10000 us and keeps it once the spot is bright enough.
                Assert.Equal(10000, light.Exposure);
                var y = cell.LightItems[light.Index].Channels[3];
                Assert.Equal(Status.Done, y.Status);
                // At exposure 10000 the spot value is 30000 times the vignetting at the cell's
                // location, so this range accepts vignetting from 0.9 to 1.
                Assert.InRange(y.PixelValue, 27000, 30000);
                Assert.True(File.Exists(Path.Combine(Images, $"{light.Index}_0.raw")));
            }

            // A spot outside every region is refused.
            _camera.Spot = new PointF(2, 2);
            // The start result is not checked here; the refusal shows in the task's result.
            vm.StartDetect();
            Assert.False(vm.GetTask().Result.Success);
        }

        [Fact]
        public void ImportsOfflineImagesIntoTheirPositions()
        {
            // A folder that does not exist is refused before any work starts.
            Assert.False(new DarkenRatioViewModel(_service).StartDetectOffline(Path.Combine(_dir, "none")).Success);
            var vm = ImportOffline();
            var corner = vm.Context.Items[1];
            // For light 2, channel 0, the corner's value divided by cell 0's value must equal the
            // corner's vignetting to two decimals. For comparison, a location at pixel (0, 0)
            // would give 0.6.
            Assert.Equal(SpotCamera.Vignetting(2, corner.Location), corner.LightItems[2].Channels[0].PixelValue / vm.Context.Items[0].LightItems[2].Channels[0].PixelValue, 2);
            // The recorded light position is the cell location rounded to whole pixels.
            Assert.Equal(Point.Round(corner.Location), corner.LightItems[2].Channels[0].LightPosition);
        }

        [Fact]
        public void CalculatesOnlyWhenEveryPositionIsMeasured()
        {
            var empty = new DarkenRatioViewModel(_service);
            // The statistics are refused while any position is unmeasured, here all of them.
            Assert.False(empty.StatCalc().Result.Success);
            var vm = ImportOffline();
            Assert.True(vm.StatCalc().Result.Success);
            // Cell 0 is the reference, so it shows 1 formatted with P1 under the current culture.
            Assert.Equal($"{1:P1}", vm.Context.Items[0].StatusText);
            // Every other cell's percentage is its vignetting averaged over lights 0, 1 and 2; at
            // (0, 0) that would be (0.8 + 0.7 + 0.6) / 3 = 70.0%. Trimming both '%' and ' '
            // handles cultures that put a space before the sign.
            Assert.Equal(new[] { 0, 1, 2 }.Average(l => SpotCamera.Vignetting(l, vm.Context.Items[1].Location)), float.Parse(vm.Context.Items[1].StatusText.TrimEnd('%', ' ')) / 100, 2);
        }

        [Fact]
        public void SavedCalibrationIsWhatTheLuxmeterReloads()
        {
            var lux = new LuxMeterService(new ContainerItem { Name = "亮度色度检测" });
            lux.Config.CalibrationFile = _service.Config.CalibrationFile;
            // Before any calibration file exists, both the reload and the luminance lookup fail.
            Assert.False(lux.ReloadCalibration().Success);
            Assert.False(lux.GetLv(100, PointF.Empty, 10000, null).Success);

            var vm = ImportOffline();
            // SaveData writes the calibration file, and a new service given the same path loads
            // it. Light 1, channel Y, entry 3 must read back with the same pixel value and
            // position.
            vm.SaveData();
            var reloaded = new DarkenCorrectCameraService(new ContainerItem()) { Config = { CalibrationFile = lux.Config.CalibrationFile } };
            var saved = vm.Data.LightData[1].ChannelY.DarkenRatioDataList[3];
            var read = reloaded.Calibration.LightData[1].ChannelY.DarkenRatioDataList[3];
            Assert.Equal((saved.PixelValue, saved.LightPosition), (read.PixelValue, read.LightPosition));
            // Now the luxmeter can reload from the same file.
            Assert.True(lux.ReloadCalibration().Success);
        }

        [Fact]
        public void LuminanceOfAFetchedImagePackHasTheVignettingDividedOut()
        {
            ImportOffline().SaveData();
            // No pixel-to-luminance pairs keep the pixel value, whatever curve other tests left.
            var lux = new LuxMeterService(new ContainerItem()) { Config = { CalibrationFile = _service.Config.CalibrationFile } };
            Assert.True(lux.ReloadCalibration().Success);

            _camera.Light = 1;
            _camera.Spot = new PointF(30, 20);
            // A single line at 530 nm with zero intensity on either side is the spectrum passed
            // with the fetch.
            var spectrum = new[] { new WaveData { WaveLen = 529 }, new WaveData { WaveLen = 530, Intensity = 1 }, new WaveData { WaveLen = 531 } };
            var pack = _service.FetchImage(5000, spectrum);
            Assert.True(pack.Success, pack.Message);
            using (pack.Data)
            {
                // After fetching a pack for this spectrum, filter wheel 1 is at slot 0.
                Assert.Equal(0, SysaLix.EfwFilterWheel.DeviceFactory.Instance.GetDevice(1).Data.Position);
                // Reads the 16-bit pixel at x = 30, y = 20, the spot centre. Each pixel is 2
                // bytes, hence 30 * 2, and the ushort cast keeps values above 32767 positive.
                var value = (ushort)Marshal.ReadInt16(pack.Data.Y.Scan0 + 20 * pack.Data.Y.Stride + 30 * 2);
                // Light 1 at (30, 20): r² = (70² + 55²) / 15625 ≈ 0.507, and the vignetting is 1 -
                // 0.3 × 0.507 ≈ 0.848, so the pixel is about 15000 × 0.848 ≈ 12717. Dividing out
                // 0.848 gives 15000, and scaling from exposure 5000 to 10000 doubles that to the
                // 30000 expected from GetLv.
                Assert.Equal(15000 * SpotCamera.Vignetting(1, _camera.Spot), value, 1.0);
                // Pixel values as they are, scaled to the base exposure of 10000 us.
                Assert.Equal(30000, lux.GetLv(value, _camera.Spot, 5000, spectrum).Data, 600.0);
            }
        }

        [Fact]
        public void ExportsEachLightsRGBValuesAsText()
        {
            var vm = ImportOffline();
            var folder = Path.Combine(_dir, "export");
            Directory.CreateDirectory(folder);
            // The form is shown without a modal loop, so its click handler can be called directly
            // from the test.
            using (var form = new FormDarkenRatio(new ConfigData(), vm))
            {
                form.Show();
                // The folder browser that the export handler opens is recognised by its tree view;
                // the callback returns false for any window without one. Its choice is set through
                // the private selectedPath field before it is answered with OK.
                Dialogs.OnNextWindow(f =>
                {
                    var tree = f.Controls.OfType<TreeView>().FirstOrDefault();
                    if (tree == null) return false;
                    var dialog = Dialogs.Field(tree, "parentDialog");
                    dialog.GetType().GetField("selectedPath", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(dialog, folder);
                    f.DialogResult = DialogResult.OK;
                    return true;
                });
                // Calls the form's button10_Click handler by name.
                Dialogs.Click(form, "button10_Click");
            }

            // The folder holds nine files, matching three lights by R, G and B.
            Assert.Equal(9, Directory.GetFiles(folder).Length);
            var lines = File.ReadAllLines(Path.Combine(folder, "630 nm_G.txt"));
            // The test pairs light 2 with the 630 nm file and channel 1 with G.
            var item = vm.Context.Items[5].LightItems[2].Channels[1];
            Assert.Equal(17, lines.Length);
            Assert.Equal($"{item.LightPosition.X},{item.LightPosition.Y},{item.PixelValue}", lines[5]);
        }

        [Fact]
        public void ValidatesOfflineWithTheAveragedAndTheSpectrumWeightedModels()
        {
            var vm = ImportOffline();
            // For light 0, the raw values vary across positions by more than 10% of their mean.
            Assert.True(Spread(vm, 0, c => c.PixelValue) > 0.1f);
            // Validation with false uses the averaged model, which brings the spread down to
            // between 3% and 10%.
            Assert.True(vm.StartValidateOffline(Images, false).Success);
            Assert.True(vm.GetTask().Result.Success);
            var averaged = Spread(vm, 0, c => c.ValidatedPixelValue);
            Assert.InRange(averaged, 0.03f, 0.1f);

            // With true, the spectrum-weighted model leaves less than 1% spread.
            Assert.True(vm.StartValidateOffline(Images, true).Success);
            Assert.True(vm.GetTask().Result.Success);
            Assert.InRange(Spread(vm, 0, c => c.ValidatedPixelValue), 0f, 0.01f);
        }

        [Fact]
        public void ValidationTabFillsItsTableOnEveryClick()
        {
            // The test thread's context is saved so the finally block can restore it.
            var previous = System.Threading.SynchronizationContext.Current;
            using (var form = new FormDarkenRatio(new ConfigData { SaveDarkenImageFolder = Images }, ImportOffline()))
            {
                form.Show();
                // From here, await continuations in the click handlers go to the form's thread
                // through FormContext.
                System.Threading.SynchronizationContext.SetSynchronizationContext(new FormContext(form));
                ((TabControl)Dialogs.Field(form, "tabControl1")).SelectedTab = (TabPage)Dialogs.Field(form, "tabPage3");
                var grid = (DataGridView)Dialogs.Field(form, "dataGridView1");
                try
                {
                    // button8 is pressed twice to show the table is rebuilt rather than appended
                    // to: it still has 12 rows.
                    foreach (var button in new[] { "button8", "button8", "button9" })
                    {
                        // Arms the closer before the click. The returned function gives the
                        // message box's text once one has shown, and null until then.
                        var message = Dialogs.CloseNextMessageBox();
                        ((Button)Dialogs.Field(form, button)).PerformClick();
                        // Pumps messages on this thread for up to 10 s so the handler's
                        // continuation and its message box can run.
                        for (var end = DateTime.Now.AddSeconds(10); message() == null && DateTime.Now < end;) Application.DoEvents();
                        Assert.Contains("完成", message());
                        // One row per light and channel.
                        Assert.Equal(12, grid.Rows.Count);
                    }
                }
                finally
                {
                    // The test thread's original synchronization context is restored whether or
                    // not the asserts passed.
                    System.Threading.SynchronizationContext.SetSynchronizationContext(previous);
                }
            }
        }

        /// <summary>
        /// Sends the await continuations of the form's click handlers to the form's own thread, as
        /// in the program: Mono's WinForms context posts to the thread that first used it, and
        /// tests run on several threads.
        /// </summary>
        class FormContext : System.Threading.SynchronizationContext
        {
            readonly Control _form;
            public FormContext(Control form) { _form = form; }
            /// <summary>
            /// Only Post is overridden. BeginInvoke queues the callback on the form's thread and
            /// returns without waiting.
            /// </summary>
            public override void Post(System.Threading.SendOrPostCallback d, object state) => _form.BeginInvoke(d, state);
        }

        [Fact]
        public void ClearAllResetsEveryChannel()
        {
            var vm = ImportOffline();
            vm.ClearAll();
            // Every channel of every light at every position is back to not calibrated with pixel
            // value 0.
            Assert.All(vm.Context.Items.SelectMany(d => d.LightItems).SelectMany(l => l.Channels),
                c => Assert.True(c.Status == Status.NotCalibrated && c.PixelValue == 0));
        }

        [Fact]
        public void HardwareCameraTakesFramesOfThe008CameraAtTheGivenExposure()
        {
            // Camera 0 continuous, mono 8-bit, full sensor and no gain, whatever other tests left.
            var hik = HikVisionCameraCaller.CameraCaller.getInstanceByPos(0);
            // Uninit followed by init resets camera 0 before the settings below are applied.
            hik.uninit();
            Assert.True(hik.init());
            hik.setSetting("<PixFmt>Mono8</PixFmt><Gamma>1,1,1</Gamma><ROI>0,0,0,0</ROI><Gain>0</Gain><BlackLevel>0</BlackLevel><Trigger>0</Trigger><Flip>0,0</Flip><Binning>1,1</Binning>");
            // The wrapper under test, bound to camera index 0.
            var camera = new global::KeyboardBacklight.Common.Hardware.Camera(0);
            for (int exposure = 10000; exposure <= 20000; exposure += 10000)
            {
                // The first frame at each exposure is thrown away; only the second one is checked.
                camera.FetchImage(exposure).Data.Dispose();
                using (var frame = camera.FetchImage(exposure).Data)
                {
                    // The frame is 642 by 482 in 8-bit grey. At pixel (10, 10) the expected value
                    // is 20 at 10000 us and 40 at 20000 us, scaling linearly with exposure.
                    Assert.Equal((642, 482, KnownFormat.Gray8), (frame.Width, frame.Height, frame.PixelFormat));
                    // The stand-in's grey scene is (x + y) mod 256 at 10000 us.
                    Assert.Equal(20 * exposure / 10000, Marshal.ReadByte(frame.Scan0 + 10 * frame.Stride + 10));
                }
            }
            // Camera index 5 gives a failed result instead of a frame.
            Assert.False(new global::KeyboardBacklight.Common.Hardware.Camera(5).FetchImage(0).Success);
        }
    }
}
