/*
 * Drives CameraCaller against the two simulated cameras, covering listing and lookup, init and
 * uninit, frame formats, callback and triggered grabbing, setting persistence and the config
 * dialog. getInstanceByID returns the same object every time, so the constructor resets both
 * cameras to known default settings and points saving at a fresh folder before each test. Dispose
 * closes both cameras, restores the colour MindVision sensor and deletes the folder. Started,
 * Fetch and Pixel form the common path: init, apply a setting string, start, fetch one bitmap,
 * then read one pixel's bytes in the bitmap's own layout.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using HikVisionCameraCaller;
using Xunit;

namespace Tests.Cameras
{
    /// <summary>
    /// 008/009 cameras on the SDK stand-ins: "SIMGIGE001" (HikVision, 642 x 482) and "SIMMV001" (MindVision,
    /// 650 x 490). The stand-ins render the scene red = X, green = Y, blue = gray = X + Y (mod 256) at 10000 us.
    /// </summary>
    public class CameraTests : IDisposable
    {
        const string Hik = "SIMGIGE001", MV = "SIMMV001";
        /// <summary>
        /// A test's setting string names only the tags it changes, so every test starts from these
        /// values.
        /// </summary>
        const string HikDefaults = "<PixFmt>Mono8</PixFmt><WBAuto>Off</WBAuto><TriggerSource>Software</TriggerSource><Gamma>1,1,1</Gamma><WB>1,1,1</WB>"
            + "<ROI>0,0,0,0</ROI><Exposure>10000</Exposure><Gain>0</Gain><BlackLevel>0</BlackLevel><Trigger>0</Trigger><TriggerDelay>0</TriggerDelay><Flip>0,0</Flip><Binning>1,1</Binning>";
        const string MVDefaults = "<TriggerSource>CONTINUATION</TriggerSource><ROI>0,0,0,0</ROI><Exposure>10000</Exposure><Gain>1</Gain><TriggerDelay>0</TriggerDelay><Flip>0,0</Flip>";
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder under the
        /// temp directory.
        /// </summary>
        readonly string m_strDir = Path.Combine(Path.GetTempPath(), "cameras-" + Guid.NewGuid().ToString("N"));

        public CameraTests()
        {
            Directory.CreateDirectory(m_strDir);
            // Saved setting files go under this folder; the dialog test later finds the HikVision
            // file anywhere below it by its name pattern.
            CameraCaller.SettingBasePath = m_strDir + "/";
            CameraCaller.getInstanceByID(Hik).setSetting(HikDefaults);
            CameraCaller.getInstanceByID(MV).setSetting(MVDefaults);
        }

        public void Dispose()
        {
            // Both cameras are closed after every test, whether or not it opened them; the
            // simulated MindVision CameraInit fails while its camera is still open.
            CameraCaller.getInstanceByID(Hik).uninit();
            CameraCaller.getInstanceByID(MV).uninit();
            // MonoSensor is static and read at CameraInit, so the mono theory case must not carry
            // into later tests.
            SdkInterface.MVSDK.MvApi.MonoSensor = false;
            Directory.Delete(m_strDir, true);
        }

        static CameraCaller Started(string strID, string strSetting)
        {
            var cam = CameraCaller.getInstanceByID(strID);
            // LastError is the assertion message, so a failed init or start shows why it failed.
            Assert.True(cam.init(), CameraCaller.LastError);
            cam.setSetting(strSetting);
            Assert.True(cam.start(), CameraCaller.LastError);
            return cam;
        }

        static Bitmap Fetch(CameraCaller cam, uint nTimeOutMS = 3000)
        {
            Bitmap bmp = null;
            uint nIndex = 0;
            // fetchImage returns false when no frame arrives within the timeout, which gives null
            // here; the frame index is discarded.
            return cam.fetchImage(ref bmp, ref nIndex, nTimeOutMS) ? bmp : null;
        }

        static byte[] Pixel(Bitmap bmp, int x, int y)
        {
            // The pixel's bytes sit at y * Stride + x * bytes per pixel. Stride is used instead of
            // width because rows can be padded: 642 pixels at 3 bytes are 1926 bytes, in a
            // 1928-byte stride. An 8bpp indexed image gives one palette index, and a 24bpp image
            // gives B, G, R in that order, which is why expectations are written as BGR.
            var data = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadOnly, bmp.PixelFormat);
            var px = new byte[Image.GetPixelFormatSize(bmp.PixelFormat) / 8];
            Marshal.Copy(data.Scan0 + y * data.Stride + x * px.Length, px, 0, px.Length);
            bmp.UnlockBits(data);
            return px;
        }

        static void AssertNear(int[] expected, byte[] actual)
        {
            Assert.Equal(expected.Length, actual.Length);
            for (int i = 0; i < expected.Length; i++)
                Assert.True(Math.Abs(expected[i] - actual[i]) <= 3, $"byte {i}: {actual[i]}, expected {expected[i]}");
        }

        /// <summary>Opens the config dialog and hands it to the action once it shows.</summary>
        static void RunDialog(CameraCaller cam, Action<Form> act)
        {
            // This is the Windows Forms timer, whose ticks run on this thread's message loop; the
            // helper relies on showConfigWindow pumping messages while the dialog is open, or the
            // action never runs.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                var frm = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Name == "frmConfig");
                if (frm == null) return;
                // The timer is stopped before act, so the action runs once even if it pumps
                // messages long enough for another tick.
                timer.Stop();
                act(frm);
            };
            timer.Start();
            try { cam.showConfigWindow(); }
            finally { timer.Dispose(); }
        }

        /// <summary>
        /// The search covers nested controls too, and Single makes a missing or duplicated name
        /// fail the test.
        /// </summary>
        static T Find<T>(Form frm, string strName) where T : Control { return (T)frm.Controls.Find(strName, true).Single(); }

        [Fact]
        public void CamerasOfBothMakersAreListedAndGotByIDAndPosition()
        {
            // HikVision cameras come first, then MindVision, and positions follow this order.
            Assert.Equal(new[] { Hik, MV }, CameraCaller.getCameraIDs());
            Assert.Same(CameraCaller.getInstanceByID(Hik), CameraCaller.getInstanceByPos(0));
            Assert.Same(CameraCaller.getInstanceByID(MV), CameraCaller.getInstanceByPos(1));
            Assert.Equal("HikVisionCam", CameraCaller.getInstanceByPos(0).GetType().Name);
            Assert.Equal("MindVisionCam", CameraCaller.getInstanceByPos(1).GetType().Name);
            // A position past the last camera gives null rather than throwing.
            Assert.Null(CameraCaller.getInstanceByPos(2));
        }

        [Fact]
        public void InitOpensTheCameraAtSensorSizeAndUninitClosesIt()
        {
            var cam = CameraCaller.getInstanceByID(Hik);
            Assert.True(cam.init());
            Assert.True(cam.Inited);
            Assert.Equal(642u, cam.Width);
            Assert.Equal(482u, cam.Height);
            cam.uninit();
            Assert.False(cam.Inited);

            // An unknown ID still yields an object; only its init fails, and LastError ends with
            // the init-failure marker.
            var missing = CameraCaller.getInstanceByID("NO-SUCH-CAMERA");
            Assert.False(missing.init());
            Assert.EndsWith("[Init Fail]", CameraCaller.LastError);
        }

        // Width 642 leaves row padding in every format: a skewed copy misses the last row's pixel.
        [Theory]
        [InlineData("Mono8", new[] { 235 })]
        [InlineData("RGB8Packed", new[] { 235, 225, 10 })]
        [InlineData("BGR8Packed", new[] { 235, 225, 10 })]
        [InlineData("BayerGR8", new[] { 235, 225, 10 })]
        [InlineData("BayerRG8", new[] { 235, 225, 10 })]
        [InlineData("BayerGB8", new[] { 235, 225, 10 })]
        [InlineData("BayerBG8", new[] { 235, 225, 10 })]
        [InlineData("YUV422_8", new[] { 235, 225, 10 })]
        public void HikVisionFramesComeIn8BitAndColourFormats(string strFormat, int[] expectedBGR)
        {
            // Pixel (10, 481) of the 642 x 482 frame has red 10, green 481 mod 256 = 225 and blue
            // (10 + 481) mod 256 = 235, so BGR is 235, 225, 10, and Mono8 gives gray 235.
            var cam = Started(Hik, "<PixFmt>" + strFormat + "</PixFmt>");
            var bmp = Fetch(cam);
            Assert.NotNull(bmp);
            // One expected byte means a mono format, delivered as 8-bit indexed; every colour
            // format arrives as 24-bit RGB.
            Assert.Equal(expectedBGR.Length == 1 ? PixelFormat.Format8bppIndexed : PixelFormat.Format24bppRgb, bmp.PixelFormat);
            AssertNear(expectedBGR, Pixel(bmp, 10, 481));
        }

        [Fact]
        public void StartWithCallbackDeliversFramesUntilStopped()
        {
            var cam = CameraCaller.getInstanceByID(Hik);
            int nFrames = 0;
            var got = new System.Threading.ManualResetEvent(false);
            // start with a callback is called here without an earlier init, and the callback
            // records the frame index it receives.
            Assert.True(cam.start((bmp, nIndex) => { nFrames = (int)nIndex; got.Set(); return false; }));
            Assert.True(got.WaitOne(3000), CameraCaller.LastError);
            Assert.True(cam.stop());
            Assert.False(cam.Started);
            // The index of a delivered frame is above zero.
            Assert.True(nFrames > 0);
        }

        [Fact]
        public void SoftwareTriggerGivesOneFrame()
        {
            var cam = Started(Hik, "<Trigger>1</Trigger><TriggerSource>Software</TriggerSource>");
            // With the software trigger on, no frame arrives within 300 ms until trigger is
            // called.
            Assert.Null(Fetch(cam, 300));
            Assert.True(cam.trigger());
            Assert.NotNull(Fetch(cam));
        }

        [Fact]
        public void SettingsApplyToFramesAndAreSavedAndReloaded()
        {
            // ROI reads x, y, width, height, as the 200 x 100 bitmap size shows.
            var cam = Started(Hik, "<Exposure>5000</Exposure><ROI>100,50,200,100</ROI>");
            Assert.Contains("<Exposure>5000</Exposure>", cam.getSetting());
            Assert.Contains("<ROI>100,50,200,100</ROI>", cam.getSetting());
            var bmp = Fetch(cam);
            Assert.Equal(new Size(200, 100), bmp.Size);
            AssertNear(new[] { 75 }, Pixel(bmp, 0, 0)); // (100 + 50) at half exposure

            cam.saveSetting();
            cam.setSetting("<Exposure>20000</Exposure>");
            // The unsaved 20000 is dropped: init reloads the file written by saveSetting, so 5000
            // comes back.
            cam.uninit();
            Assert.True(cam.init());
            Assert.Contains("<Exposure>5000</Exposure>", cam.getSetting());

            // Where the decimal separator is a comma, the three gamma values still read and write apart.
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                cam.setSetting("<Gamma>0.5,1,1</Gamma>");
                Assert.Contains("<Gamma>0.5,1,1</Gamma>", cam.getSetting());
            }
            finally { CultureInfo.CurrentCulture = culture; }
        }

        [Fact]
        public void ConfigDialogOKKeepsAndSavesCancelRestores()
        {
            var cam = CameraCaller.getInstanceByID(Hik);
            RunDialog(cam, frm =>
            {
                Assert.Contains("BayerRG8", Find<ComboBox>(frm, "cmbPixFmt").Items.Cast<string>());
                Find<NumericUpDown>(frm, "numExposure").Value = 15000;
                Find<Button>(frm, "btnOK").PerformClick();
            });
            // After OK the camera is not left initialised, and the new exposure is both live and
            // saved to the setting file.
            Assert.False(cam.Inited);
            Assert.Contains("<Exposure>15000</Exposure>", cam.getSetting());
            Assert.Contains("<Exposure>15000</Exposure>", File.ReadAllText(Directory.GetFiles(m_strDir, "*" + Hik + "-CameraSetting.txt", SearchOption.AllDirectories).Single()));

            RunDialog(cam, frm =>
            {
                Find<NumericUpDown>(frm, "numExposure").Value = 30000;
                // Apply changes the live setting while the dialog stays open; Cancel then puts
                // back the value the dialog opened with.
                Find<Button>(frm, "btnApply").PerformClick();
                Assert.Contains("<Exposure>30000</Exposure>", cam.getSetting());
                Find<Button>(frm, "btnCancel").PerformClick();
            });
            Assert.Contains("<Exposure>15000</Exposure>", cam.getSetting());
        }

        [Fact]
        public void GigeAddressIsForcedAndReadBack()
        {
            var cam = CameraCaller.getInstanceByID(Hik);
            Assert.True(cam.GigeForceIP("192.168.1.200", "255.255.255.0", "192.168.1.1"));
            Assert.True(cam.GigeNetInfo(out string strIP, out string strMask, out string strGateWay));
            // Only the address is compared; the mask and gateway are read but not checked.
            Assert.Equal("192.168.1.200", strIP);
        }

        // 650 x 490: the colour frame is the stand-in's processed GR Bayer frame.
        [Theory]
        [InlineData(true, new[] { 243 })]
        [InlineData(false, new[] { 243, 233, 10 })]
        public void MindVisionFramesComeInMonoAndColour(bool bMono, int[] expectedBGR)
        {
            // This is set before Started because the simulated SDK reads MonoSensor only at
            // CameraInit.
            SdkInterface.MVSDK.MvApi.MonoSensor = bMono;
            var cam = Started(MV, "");
            var bmp = Fetch(cam);
            Assert.NotNull(bmp);
            Assert.Equal(new Size(650, 490), bmp.Size);
            // At (10, 489) the scene gives gray (10 + 489) mod 256 = 243, red 10 and green 489 mod
            // 256 = 233. Bayer processing takes the cell at (10, 488): blue from (10, 489) is 243,
            // green is the mean of 232 and 233, which is 232, and red from (11, 488) is 11. All
            // are within AssertNear's 3.
            AssertNear(expectedBGR, Pixel(bmp, 10, 489));
        }

        [Fact]
        public void MindVisionSoftTriggerWithSettings()
        {
            var cam = Started(MV, "<TriggerSource>SOFT_TRIGGER</TriggerSource><Exposure>5000</Exposure><ROI>100,50,200,100</ROI>");
            Assert.Contains("<TriggerSource>SOFT_TRIGGER</TriggerSource>", cam.getSetting());
            // As on the HikVision camera, no frame comes before the trigger.
            Assert.Null(Fetch(cam, 300));
            Assert.True(cam.trigger());
            var bmp = Fetch(cam);
            Assert.Equal(new Size(200, 100), bmp.Size);
            // The Bayer neighbours shift the result: blue is read at sensor (100, 51), where 151 /
            // 2 = 75.5 rounds to 76; green is the mean of 25 and 26, which is 25; red is read at
            // (101, 50), where 50.5 rounds to even, giving 50.
            AssertNear(new[] { 75, 25, 50 }, Pixel(bmp, 0, 0)); // (100, 50) at half exposure
        }

        [Fact]
        public void MindVisionConfigDialogOffersItsListsAndOKKeeps()
        {
            var cam = CameraCaller.getInstanceByID(MV);
            RunDialog(cam, frm =>
            {
                // The trigger source list offers the SDK's snap mode names.
                Assert.Contains("SOFT_TRIGGER", Find<ComboBox>(frm, "cmbTriggerSource").Items.Cast<string>());
                Find<NumericUpDown>(frm, "numExposure").Value = 15000;
                Find<Button>(frm, "btnOK").PerformClick();
            });
            Assert.False(cam.Inited);
            Assert.Contains("<Exposure>15000</Exposure>", cam.getSetting());
        }
    }
}
