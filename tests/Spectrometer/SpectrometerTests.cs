/*
 * Tests for the CNI spectrometer SDK singleton, its test form and settings dialog, and for the
 * spectrum tools. The SDK tests share CNISDK.Instance, so each test calls destroy first and puts
 * back any changed state, such as IntegralTimes, at the end. Forms are driven through the Dialogs
 * helpers: Field reads a form's private field by name, Click invokes a named handler, OnNextWindow
 * handles the next window that opens, and CloseNextMessageBox captures the next message text. The
 * tool tests build synthetic spectra with Wave and check calibration, peak finding, smoothing and
 * response correction against hand-computed numbers.
 */
using System.Linq;
using System.Windows.Forms;
using Spectrometer;
using Xunit;
using static Tests.Spectrometer.Dialogs;

namespace Tests.Spectrometer
{
    public class CniSpectrometerTests
    {
        /// <summary>
        /// A single shared instance, so state from one test carries over unless it is reset.
        /// </summary>
        private static CNISDK Sdk => CNISDK.Instance;

        [Fact]
        public void TestFormConnectsReadsAndDisconnects()
        {
            Sdk.destroy();
            // The test form is looked up by name in the SDK's assembly and created by reflection.
            using (var form = (Form)System.Activator.CreateInstance(typeof(CNISDK).Assembly.GetType("Spectrometer.TestForm")))
            {
                form.Show();
                Click(form, "btnInit_Click");
                Assert.Equal("1", ((TextBox)Field(form, "edtNum")).Text);
                Assert.Equal("LT0000001", ((TextBox)Field(form, "edtSN")).Text);
                Assert.Equal("LT Simulated", ((TextBox)Field(form, "edtName")).Text);
                // The integration time is set before Get Data, and the message box with the
                // reading summary is captured and closed.
                Sdk.setIntegralTimeMS(0, 1);
                var shown = CloseNextMessageBox();
                Click(form, "btnGetData_Click");
                Assert.Contains("2048 points, 200.0-1100.0 nm", shown());
                Click(form, "btnDestroy_Click");
                Assert.False(Sdk.Inited);
                Assert.Equal("", ((TextBox)Field(form, "edtNum")).Text);
            }
        }

        [Fact]
        public void IdentifiesConfiguresAndReportsDriverErrors()
        {
            Sdk.destroy();
            Assert.True(Sdk.init());
            // A second init fails and leaves "Have inited" as the last error.
            Assert.False(Sdk.init());
            Assert.Equal("Have inited", Sdk.LastError);
            Assert.True(Sdk.getVersionInfo(0, out string version));
            Assert.Equal("1.0", version);
            Assert.True(Sdk.getDevPixelCount(0, out int pixels));
            Assert.Equal(2048, pixels);
            Assert.True(Sdk.getDevWavelengthRange(0, out double min, out double max));
            Assert.Equal(1100, max, 3);
            Assert.False(Sdk.setIntegralTimeMS(0, 0));
            Assert.Equal("Integral time out of range", Sdk.LastError);
            // The argument 3 is rejected as a spectrometer index, and the form above reported 1
            // device.
            Assert.False(Sdk.setHardTrigger(3));
            Assert.Equal("Bad spectrometer index", Sdk.LastError);
            // The ExposureTimes value of the settings becomes the SDK's IntegralTimes.
            Assert.True(Sdk.useSettings(new CNISDK.SettingInfo { Index = 0, Exposure = 2, ExposureTimes = 3, MidVal = true, SoftTrigger = false }));
            Assert.Equal(3, Sdk.IntegralTimes);
            Sdk.destroy();
            // After destroy, getData and useSettings both fail until init is called again.
            Assert.False(Sdk.getData(0, 0, out _));
            Assert.Equal("Spectrometer not open", Sdk.LastError);
            Assert.False(Sdk.useSettings(new CNISDK.SettingInfo { Index = 0 }));
        }

        [Fact]
        public void SpectrumFollowsIntegrationTimeAndBlackLevel()
        {
            Sdk.destroy();
            Assert.True(Sdk.init());
            Sdk.IntegralTimes = 3;
            Sdk.MidValue = false;
            Sdk.setIntegralTimeMS(0, 1);
            Assert.True(Sdk.getData(0, 0, out WaveData[] raw));
            // At the peak near 450 nm, the reading with 1000 as its second argument is about 1000
            // below the one with 0.
            Assert.True(Sdk.getData(0, 1000, out WaveData[] dark));
            int peak = raw.Select((w, i) => (w, i)).OrderByDescending(p => p.w.Intensity).First().i;
            Assert.InRange(raw[peak].WaveLen, 449f, 451f);
            Assert.InRange(raw[peak].Intensity - dark[peak].Intensity, 995, 1005);
            Sdk.setIntegralTimeMS(0, 2);
            Assert.True(Sdk.getDataAutoBlackLevel(0, 0.1f, out WaveData[] auto));
            Assert.InRange(auto.Min(w => w.Intensity), 0, 3);
            Assert.InRange(auto[peak].Intensity, 590, 610);
            // IntegralTimes is put back to 1 so the shared instance does not change later tests.
            Sdk.IntegralTimes = 1;
            Sdk.destroy();
        }

        [Fact]
        public void SettingsDialogKeepsOnOkAndRestoresOnCancel()
        {
            var settings = new CNISDK.SettingInfo();
            // Six comma-separated fields are parsed, and toString writes them back in the same
            // order and format.
            settings.fromString("0,50,2,True,True,7");
            Assert.Equal("0,50,2,True,True,7", settings.toString());
            // Cancel discards the edited exposure of 80 and keeps 50, while OK below keeps both
            // the new exposure and the cleared soft trigger.
            OnNextWindow(f => { ((NumericUpDown)Field(f, "edtExposure")).Value = 80; ((Button)Field(f, "btnCancel")).PerformClick(); return true; });
            Assert.False(Sdk.showConfig(settings));
            Assert.Equal(50, settings.Exposure);
            OnNextWindow(f => { ((NumericUpDown)Field(f, "edtExposure")).Value = 80; ((CheckBox)Field(f, "chkSoftTrigger")).Checked = false; ((Button)Field(f, "btnOK")).PerformClick(); return true; });
            Assert.True(Sdk.showConfig(settings));
            Assert.Equal("0,80,2,True,False,7", settings.toString());
        }
    }

    public class SpectrumToolsTests
    {
        /// <summary>
        /// Builds n samples at wavelengths 400, 401, …, with each intensity truncated to an int.
        /// </summary>
        private static WaveData[] Wave(int n, System.Func<int, double> f) => Enumerable.Range(0, n).Select(i => new WaveData { WaveLen = 400 + i, Intensity = (int)f(i) }).ToArray();

        [Fact]
        public void PixelToWavelengthCalibrationFitsACubic()
        {
            // Twelve pixel positions from 0 to 1650 lie exactly on a quadratic, so the cubic fit
            // reproduces it. Pixel 1000 maps to 300 + 400 + 0.00002·1000² = 720, overwriting the
            // WaveLen field in place.
            float[] pix = Enumerable.Range(0, 12).Select(i => i * 150f).ToArray();
            float[] wl = pix.Select(p => 300 + 0.4f * p + 2e-5f * p * p).ToArray();
            Assert.True(Tools.getPix2WaveLenCalibration(pix, wl, out var cal));
            var waves = new[] { new WaveData { WaveLen = 1000 } };
            Tools.Pix2WaveLen(waves, cal);
            Assert.Equal(720, waves[0].WaveLen, 0);
            // Five points are fewer than ten, so the fit fails and sets Tools.LastError.
            Assert.False(Tools.getPix2WaveLenCalibration(pix.Take(5).ToArray(), wl.Take(5).ToArray(), out _));
            Assert.Equal("波长数量不得小于10个", Tools.LastError);
        }

        [Fact]
        public void PeaksAndExtrema()
        {
            // sin(i/10) peaks where i/10 = π/2 + 2πk, that is i ≈ 15.7, 78.5 and 141.4. These give
            // indices 16, 79 and 141, which is wavelengths 416, 479 and 541.
            var waves = Wave(200, i => 1000 + 800 * System.Math.Sin(i / 10.0));
            Assert.Equal(new[] { 416f, 479f, 541f }, Tools.getPeak(waves, 5));
            Assert.Equal(new[] { 16, 79, 141 }, Tools.getPeak(waves.Select(w => (float)w.Intensity).ToArray(), 10, 5));
            // The extrema alternate between peaks and troughs, with troughs at i/10 = 3π/2 + 2πk,
            // about 47.1, 110.0 and 172.8.
            Assert.Equal(6, Tools.getOPD(waves, out int[] extremes, out float tolerance));
            Assert.Equal(new[] { 16, 47, 79, 110, 141, 173 }, extremes);
            Assert.Equal(160, tolerance, 0);
        }

        [Fact]
        public void SmoothingKeepsTheWavelengthAxis()
        {
            // Intensities alternate ±50 around 1000. A window of 10 brings every value within 10
            // of 1000 and leaves the wavelengths unchanged.
            var waves = Wave(100, i => 1000 + (i % 2 == 0 ? 50 : -50));
            Tools.smoothWaveData(waves, 10);
            Assert.Equal(Enumerable.Range(400, 100).Select(i => (float)i), waves.Select(w => w.WaveLen));
            Assert.All(waves, w => Assert.InRange(w.Intensity, 990, 1010));
            // With 20 samples and the same window, the intensities come back unchanged.
            var few = Wave(20, i => i);
            Tools.smoothWaveData(few, 10);
            Assert.Equal(Enumerable.Range(0, 20), few.Select(w => w.Intensity));
        }

        [Fact]
        public void ResponseCorrectionScalesByTheStandardLight()
        {
            var correct = Tools.SpectralResponseCorrect.getInstance("test");
            // Real over read intensity gives the factor: at 500 nm it is 100/50 = 2, so 400
            // becomes 800. At 700 nm it is 100/100 = 1, so 400 stays 400.
            correct.setStandardSpectralInfo(new[] { 400f, 500f, 600f, 700f }.Select(w => new Tools.SpectralResponseCorrect.SpectralInfo { WaveLen = w, ReadIntensity = w == 500 ? 50 : 100, RealIntensity = 100 }).ToArray());
            var waves = new[] { new WaveData { WaveLen = 500, Intensity = 400 }, new WaveData { WaveLen = 700, Intensity = 400 } };
            correct.correctSpectrum(waves);
            Assert.Equal(800, waves[0].Intensity);
            Assert.Equal(400, waves[1].Intensity);
        }
    }
}
