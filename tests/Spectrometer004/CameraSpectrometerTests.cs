/*
 * Exercises the camera-backed spectrometer SDK end to end. It covers initialising and identifying
 * simulated cameras, capturing frames and extracting channel spectra with skew and black-level
 * correction, measuring skew from a bitmap, driving the settings dialog through reflection, and
 * applying wave and response calibration. All tests share the static SDK instance and a settings
 * directory under the startup path. Construction and disposal therefore both destroy the SDK and
 * delete that directory, so no test inherits another's open cameras or saved settings. Camera
 * tests call Init first to force both sensors back to a known state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Spectrometer;
using Xunit;
using static Tests.Spectrometer.Dialogs;

namespace Tests.Spectrometer004
{
    /// <summary>004 on the simulated cameras of 008 (camera 0: SIMGIGE001, 642 x 482 mono; camera 1: SIMMV001, 650 x 490).</summary>
    public class CameraSpectrometerTests : IDisposable
    {
        private static LORVILORSpectrometerSDK Sdk => LORVILORSpectrometerSDK.Instance;
        private static readonly string SettingDir = Application.StartupPath + "\\Setting\\";

        /// <summary>
        /// xUnit builds a new instance per test, so cleaning up here also clears anything a
        /// previous test left behind when it failed before its own cleanup.
        /// </summary>
        public CameraSpectrometerTests() { Dispose(); }

        public void Dispose()
        {
            Sdk.destroy();
            if (File.Exists(SettingDir + "Settings.txt")) File.Delete(SettingDir + "Settings.txt");
            if (Directory.Exists(SettingDir)) Directory.Delete(SettingDir, true);
        }

        /// <summary>Initialises 004 with both cameras on the full sensor, unflipped, mono 8-bit, whatever other tests left.</summary>
        private static void Init()
        {
            Assert.True(Sdk.init());
            // Camera 0's pixel format, black level and binning are reset as well because the first
            // test switches it to RGB8Packed to make its frames unreadable.
            HikVisionCameraCaller.CameraCaller.getInstanceByPos(0).setSetting("<PixFmt>Mono8</PixFmt><ROI>0,0,0,0</ROI><BlackLevel>0</BlackLevel><Flip>0,0</Flip><Binning>1,1</Binning>");
            HikVisionCameraCaller.CameraCaller.getInstanceByPos(1).setSetting("<ROI>0,0,0,0</ROI><Flip>0,0</Flip>");
        }

        /// <summary>
        /// Channel positions are fractions of the frame height, and each channel averages five
        /// sample lines centred on its row.
        /// </summary>
        private static LORVILORSpectrometerSDK.SettingInfo Settings(int black, int skew, params float[] channels) =>
            new LORVILORSpectrometerSDK.SettingInfo { ExposureMS = 1, SoftTrigger = true, BlackLevel = black, Skew = skew, SampleLine = 5, ChannelPos = channels };

        [Fact]
        public void InitIdentifyConfigureCaptureAndExtract()
        {
            Init();
            Assert.Equal(2, Sdk.getDeviceCount());
            Assert.True(Sdk.getDeviceName(0, out string name));
            Assert.Equal("LORVILOR CamSpec - SIMGIGE001", name);
            // With two devices, index 2 is out of range, so the call must fail.
            Assert.False(Sdk.getSerialNumber(2, out _));
            Assert.True(Sdk.setIntegralTimeMS(0, 2.5f));
            Assert.Equal(2.5f, Sdk.getIntegralTimeMS(0));
            Assert.True(Sdk.useSettings(0, Settings(0, 0, 0.5f, 0.25f)));
            Assert.True(Sdk.refreshData(0));

            // Every row of the frame, then one channel row as the mean of its 5 sample lines
            float[][] frame = null;
            Assert.True(Sdk.getLineFrameData(0, ref frame, out bool over));
            Assert.False(over);
            Assert.True(Sdk.getDevPixelCount(0, out int width));
            Assert.Equal(width, frame[0].Length);
            double k = 0.1 * Math.Pow(10, 1 / 20.0); // 1 ms and the gain of 1 dB that setIntegralTimeMS sets
            // k is about 0.1122, so the expected values trace as round(22.44) = 22 and
            // round(28.61) = 29.
            Assert.Equal(Math.Round(k * 200), frame[150][50]);
            Assert.Equal(Math.Round(k * 255), frame[10][245]);
            // The channel row is the fraction times the height, rounded to nearest; on a 482-row
            // frame, 0.25 gives 120.5 + 0.5 = 121.
            int h = frame.Length, row = (int)(0.25f * h + 0.5f);
            LORVILORSpectrometerSDK.WaveData[] data = null;
            // Channel index 1 is the 0.25 channel. With no wave calibration loaded, each point's
            // WaveLen is its pixel column.
            Assert.True(Sdk.getData(0, 1, ref data, out over));
            Assert.Equal(width - 1, data[width - 1].WaveLen);
            // Rows row-2 through row+2 are averaged, and the comparison is to three decimal
            // places.
            for (int x = 0; x < width; x++)
                Assert.Equal(Enumerable.Range(row - 2, 5).Average(y => frame[y][x]), data[x].Intensity, 3);

            // Skew and black level: the row drops by Skew across the width, the level is taken off and floored at 0
            Assert.True(Sdk.useSettings(0, Settings(10, 40, 0.5f)));
            Assert.True(Sdk.getData(0, 0, ref data, out over));
            for (int x = 0; x < width; x++)
            {
                // The centre row shifts by 40·x/width before rounding, so at x = width/2 the
                // sampled row is 0.5h + 20.
                int r = (int)Math.Floor(0.5f * h + 40f * x / width + 0.5f);
                Assert.Equal(Math.Max(0, Enumerable.Range(r - 2, 5).Average(y => frame[y][x]) - 10), data[x].Intensity, 3);
            }
            // The test only requires the automatic level to bring the darkest point of the
            // spectrum to exactly 0.
            Assert.True(Sdk.getDataAutoBlackLevel(0, 0, 0.1f, ref data, out over));
            Assert.Equal(0, data.Min(d => d.Intensity));

            // After the exposure rises tenfold and a new frame is refreshed, the extracted data
            // must report overflow.
            Assert.True(Sdk.setIntegralTimeMS(0, 10));
            Assert.True(Sdk.refreshData(0));
            Assert.True(Sdk.getData(0, 0, ref data, out over));
            Assert.True(over);

            // Under a hard trigger, skew and black level are calibrated on software-triggered frames;
            // a frame that cannot be read fails the calibration and keeps the level.
            Assert.True(Sdk.setHardTrigger(0));
            // The second argument is the failure message, so a failed calibration shows the SDK's
            // LastError.
            Assert.True(Sdk.updateSkew(0), Sdk.LastError);
            Assert.True(Sdk.updateBlackLevel(0, 1000), Sdk.LastError);
            int level = Sdk.getSettings(0).BlackLevel;
            Assert.True(level > 0);
            // Switching to a colour format makes the calibration frame unreadable, so the call
            // below fails and the previously calibrated level must survive.
            HikVisionCameraCaller.CameraCaller.getInstanceByPos(0).setSetting("<PixFmt>RGB8Packed</PixFmt>");
            Assert.False(Sdk.updateBlackLevel(0, 1000));
            Assert.Equal(level, Sdk.getSettings(0).BlackLevel);
            // Soft triggering is restored so that later use of camera 0 is not left waiting on a
            // hardware trigger.
            Assert.True(Sdk.setSoftTrigger(0));
        }

        [Fact]
        public void SkewOfATiltedLine()
        {
            using (var bmp = new Bitmap(200, 60, PixelFormat.Format8bppIndexed))
            {
                // Rows are addressed through Stride because bitmap rows can be padded beyond 200
                // bytes.
                var bits = bmp.LockBits(new Rectangle(0, 0, 200, 60), ImageLockMode.WriteOnly, bmp.PixelFormat);
                var pixels = new byte[bits.Stride * 60];
                // Each column gets one bright pixel at row 20 + x·12/200 in integer division,
                // rising from row 20 at x = 0 to row 31 at x = 199; every other pixel stays 0.
                for (int x = 0; x < 200; x++) pixels[(20 + x * 12 / 200) * bits.Stride + x] = 200;
                System.Runtime.InteropServices.Marshal.Copy(pixels, 0, bits.Scan0, pixels.Length);
                bmp.UnlockBits(bits);
                Assert.True(Sdk.GetSkew(bmp, out bool over, out int skew));
                Assert.False(over);
                Assert.Equal(12, skew);
            }
            // A 24-bit RGB bitmap is rejected, and LastError then holds the SDK's message, which
            // is compared verbatim.
            using (var rgb = new Bitmap(10, 10, PixelFormat.Format24bppRgb))
                Assert.False(Sdk.GetSkew(rgb, out _, out _));
            Assert.Equal("仅支持8位灰度或16位灰度", Sdk.LastError);
        }

        [Fact]
        public void SettingsDialogGrabsTheSelectedCameraAndItsButtonsAct()
        {
            var env = CameraMgr.Environment.getInstance("LORVILORSpectrometer");
            // Camera 1 is released before MonoSensor is set, and again in the finally block where
            // the flag is cleared, so other tests see camera 1 as before.
            env.uninitCamera(1);
            SdkInterface.MVSDK.MvApi.MonoSensor = true;
            var boxes = new List<string>();
            // showConfig is modal, so this timer polls every 50 ms for message boxes, records
            // their text and closes them to keep the dialog from blocking.
            var closer = new Timer { Interval = 50 };
            closer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToArray())
                {
                    boxes.Add((string)Field(f, "msgbox_text"));
                    f.Close();
                }
            };
            try
            {
                Init();
                Assert.True(Sdk.useSettings(0, Settings(0, 0)));
                Assert.True(Sdk.useSettings(1, Settings(0, 0), true));
                closer.Start();
                string[] cameras = null;
                int? shownWidth = null;
                string skew = null, black = null, test = null;
                Exception error = null;
                bool acting = false;
                OnNextWindow(f =>
                {
                    // The acting flag makes the handler run only once, even if other windows open
                    // while it is driving the dialog; returning false leaves a window unhandled.
                    if (acting || !(f is FendeLor.DeviceSetting)) return false;
                    acting = true;
                    try
                    {
                        var cmb = (ComboBox)Field(f, "cmbDevice");
                        var view = (PictureBox)Field(f, "pbView");
                        // The window opened by the select-cameras button is closed as soon as it
                        // appears, leaving the combo box filled.
                        OnNextWindow(g => { if (g.Text != "Cameras") return false; g.Close(); return true; });
                        Click(f, "btnSelectCams_Click");
                        cameras = cmb.Items.Cast<string>().ToArray();
                        // Selecting index 1 makes the grab use camera 1, whose 650-pixel width is
                        // asserted later.
                        cmb.SelectedIndex = 1;
                        Click(f, "btnGetPicture_Click");
                        shownWidth = view.Image?.Width;
                        Click(f, "btnAddChannel_Click");
                        // A left click at x = 5, halfway down the view, adds the channel that is
                        // later saved at position 0.5.
                        f.GetType().GetMethod("pbView_MouseDown", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                            .Invoke(f, new object[] { null, new MouseEventArgs(MouseButtons.Left, 1, 5, view.Height / 2, 0) });
                        Click(f, "btnAutoSkew_Click");
                        skew = ((TextBox)Field(f, "edtSkew")).Text;
                        Click(f, "btnAutoBlackLevel_Click");
                        black = ((TextBox)Field(f, "edtBlackLevel")).Text;
                        // Clearing the list first means the test result contains only the message
                        // boxes raised by the Test button.
                        boxes.Clear();
                        Click(f, "btnTest_Click");
                        test = string.Join(" ", boxes);
                    }
                    catch (Exception ex) { error = ex; }
                    ((Button)Field(f, "btnOK")).PerformClick();
                    // OK is always clicked, even after an exception, so showConfig returns; the
                    // stored exception is asserted afterwards.
                    return true;
                });
                Assert.True(Sdk.showConfig());
                Assert.Null(error);
                Assert.Equal(new[] { "SIMGIGE001", "SIMMV001" }, cameras);
                Assert.Equal(650, shownWidth);
                Assert.True(int.TryParse(skew, out _), skew);
                Assert.True(int.Parse(black) > 0, black);
                Assert.Contains("最大平均光强", test);
                var saved = Sdk.getSettings(1);
                Assert.Single(saved.ChannelPos);
                Assert.Equal(0.5f, saved.ChannelPos[0], 2);
                Assert.Equal(int.Parse(black), saved.BlackLevel);
                // Closing with OK persists the settings, so their text must appear in
                // Settings.txt.
                Assert.Contains(saved.toString(), File.ReadAllText(SettingDir + "Settings.txt"));
            }
            finally
            {
                closer.Dispose();
                Dispose();
                env.uninitCamera(1);
                SdkInterface.MVSDK.MvApi.MonoSensor = false;
            }
        }

        [Fact]
        public void WaveAndResponseCalibrationCorrectTheSpectrum()
        {
            // A fresh directory named by a GUID keeps the calibration files apart from any other
            // run.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            try
            {
                File.WriteAllText(Path.Combine(dir, "wave.txt"), "<Wave><Value>400,0.5,0,0</Value></Wave>");
                // With wave 400 + 0.5·p, pixel 200 maps to 500 and pixel 600 maps to 700. At 500
                // the response pair is 50 and 100, and 300.7 becomes 600; at 700 the pair is
                // equal, and 400 is kept.
                File.WriteAllText(Path.Combine(dir, "response.txt"), "<Reponse><Value>400,100,100;500,50,100;600,100,100;700,100,100</Value></Reponse>");
                var tool = LORVILORSpectrometerTool.getInstance("h004");
                tool.loadWaveCalibration(Path.Combine(dir, "wave.txt"));
                tool.loadResponseCalibration(Path.Combine(dir, "response.txt"));
                var data = new[] { new LORVILORSpectrometerSDK.WaveData { WaveLen = 200, Intensity = 300.7f }, new LORVILORSpectrometerSDK.WaveData { WaveLen = 600, Intensity = 400 } };
                tool.correctSpectrum(data);
                Assert.Equal(new[] { 500f, 700f }, data.Select(d => d.WaveLen));
                Assert.Equal(new[] { 600f, 400f }, data.Select(d => d.Intensity));
                // After a shift of 10, pixel 180 gives 400 + 90 + 10 = 500. The second correction
                // converts wavelength only, so the intensity stays 300.
                tool.moveWaveCalibration(10);
                data = new[] { new LORVILORSpectrometerSDK.WaveData { WaveLen = 180, Intensity = 300 } };
                tool.correctSpectrum(data, true, false);
                Assert.Equal(500, data[0].WaveLen);
                Assert.Equal(300, data[0].Intensity);
            }
            finally { Directory.Delete(dir, true); }
        }
    }
}
