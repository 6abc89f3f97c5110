/*
 * Checks the colour library's calibrations and conversions against synthetic data whose answers
 * are known. The three-point calibrations in Common map camera colours and measured xy or xyY onto
 * references. ColorOperation fits xy and RGB corrections from 50 samples, integrates spectra and
 * scales brightness by exposure. ColorTool's Lab, uv, CCT and colour-difference formulas are
 * checked against white, round trips and published cases.
 */
using System.Linq;
using LuxmeterColorimeterCaller;
using Xunit;

namespace Tests.Luxmeter
{
    public class ColorCalibrationTests
    {
        [Fact]
        public void CameraColoursTurnIntoTheCalibratedCIE()
        {
            // Each primary is seen by the camera as 100 in a single channel. The calibration maps
            // those three RGBs onto the given xyY.
            var xyY = new[] { new CIExyY { x = 0.64f, y = 0.33f, Y = 21 }, new CIExyY { x = 0.30f, y = 0.60f, Y = 72 },
                              new CIExyY { x = 0.15f, y = 0.06f, Y = 7 } };
            var rgb = new[] { new RGB { R = 100 }, new RGB { G = 100 }, new RGB { B = 100 } };
            Assert.True(Common.SetCalibrationColor(xyY, rgb));
            // Pure green 100 maps back to the green reference: x 0.30 and Y 72.
            CIExyY green = Common.getCIExyY(0, 100, 0);
            Assert.Equal(0.30f, green.x, 4);
            Assert.Equal(72f, green.Y, 3);

            var detect = new[] { new CIExy { x = 0.3f, y = 0.3f }, new CIExy { x = 0.5f, y = 0.3f }, new CIExy { x = 0.3f, y = 0.5f } };
            // The real values are the detected ones shifted by +0.01 in x and -0.02 in y, so the
            // probe (0.4, 0.4) must become (0.41, 0.38).
            var real = detect.Select(c => new CIExy { x = c.x + 0.01f, y = c.y - 0.02f }).ToArray();
            Assert.True(Common.SetCalibrationColorCIExy(detect, real));
            var probe = new CIExy { x = 0.4f, y = 0.4f };
            Common.adjustCIExy(ref probe);
            Assert.Equal(0.41f, probe.x, 4);
            Assert.Equal(0.38f, probe.y, 4);

            // The colorimeter reads 10 % too bright: xy stay, Y is brought back.
            var seen = xyY.Select(c => new CIExyY { x = c.x, y = c.y, Y = c.Y * 1.1f }).ToArray();
            // Y is brought back by 1 / 1.1, so white's 110 becomes 100, while x stays 0.3127.
            Assert.True(Common.setCalibrationColorCIExyY(seen, xyY));
            var white = new CIExyY { x = 0.3127f, y = 0.329f, Y = 110 };
            Common.adjustCIExyY(ref white);
            Assert.Equal(0.3127f, white.x, 4);
            Assert.Equal(100f, white.Y, 2);

            // Three identical detected points are refused.
            Assert.False(Common.SetCalibrationColorCIExy(Enumerable.Repeat(detect[0], 3).ToArray(), real));
        }
    }

    public class ColorOperationTests
    {
        [Fact]
        public void SpectrumGivesTheEqualEnergyWhite()
        {
            // 81 samples from 380 to 780 nm in 5 nm steps, all with intensity 1.
            var flat = Enumerable.Range(0, 81).Select(i => new ColorOperation.WaveInfo { WaveLen = 380 + 5 * i, WaveIntensity = 1 }).ToArray();
            CIExyY xyY = ColorOperation.getCIExyFromSpectrum(flat);
            Assert.Equal(1 / 3f, xyY.x, 3);
            Assert.Equal(1 / 3f, xyY.y, 3);
            CIEXYZ XYZ = ColorOperation.getCIEXYZFromSpectrum(flat);
            // Both calls integrate the same flat spectrum, so their Y agree to the nearest whole
            // number.
            Assert.Equal(xyY.Y, XYZ.Y, 0);
            Assert.InRange(XYZ.X, 683 * 106.8, 683 * 106.9);
        }

        [Fact]
        public void CalibrationsCorrectColours()
        {
            // 50 points on a 10 by 5 grid. x runs 0.2 to 0.56 in steps of 0.04, and y runs 0.2 to
            // 0.52 in steps of 0.08.
            var test = Enumerable.Range(0, 50).Select(i => new CIExy { x = 0.2f + i % 10 * 0.04f, y = 0.2f + i / 10 * 0.08f }).ToArray();
            // The target is x' = 0.9x + 0.03 and y' = y + 0.1x². For (0.5, 0.4) that gives 0.45 +
            // 0.03 = 0.48 and 0.4 + 0.025 = 0.425.
            var dest = test.Select(c => new CIExy { x = 0.9f * c.x + 0.03f, y = c.y + 0.1f * c.x * c.x }).ToArray();
            Assert.True(ColorOperation.calibrateCIExy(dest, test, out double[] xyInfo));
            var xy = new CIExy { x = 0.5f, y = 0.4f };
            ColorOperation.correctCIExy(ref xy, xyInfo);
            Assert.Equal(0.48f, xy.x, 4);
            Assert.Equal(0.425f, xy.y, 4);

            var rgbTest = Enumerable.Range(0, 50).Select(i => new RGB { R = i * 5, G = (i * 37) % 250, B = (i * 91) % 250 }).ToArray();
            // The target is R' = 1.2R, G' = G + 0.1R and B' = B - 5, so 100, 100, 100 must become
            // 120, 110, 95.
            var rgbDest = rgbTest.Select(c => new RGB { R = 1.2f * c.R, G = c.G + 0.1f * c.R, B = c.B - 5 }).ToArray();
            Assert.True(ColorOperation.calibrateRGB(rgbDest, rgbTest, out double[] rgbInfo));
            var rgb = new RGB { R = 100, G = 100, B = 100 };
            ColorOperation.correctRGB(ref rgb, rgbInfo);
            Assert.Equal(new[] { 120f, 110f, 95f }, new[] { rgb.R, rgb.G, rgb.B }.Select(v => (float)System.Math.Round(v, 2)));

            // The same data cut to 49 samples is refused.
            Assert.False(ColorOperation.calibrateRGB(rgbDest.Take(49).ToArray(), rgbTest.Take(49).ToArray(), out _));
        }

        [Fact]
        public void BrightnessRatioUsesTheSpectrumCalibrationsBaseExposure()
        {
            var line = new BrightnessOperationWithSpectrum.SpectrumInfo { WaveLen = new[] { 555 }, Intensity = new[] { 1f } };
            var sr = new BrightnessOperationWithSpectrum.SpectrumResponse { Efficiency = new System.Collections.Generic.Dictionary<int, float> { [555] = 1 } };
            // The plain pixel-to-lux pairs are cleared. The spectrum pairs are set with base
            // exposure 10, a single line at 555 nm and an efficiency of 1 there.
            BrightnessOperation.setPixLuxPairs(new PixLux[0], 1);
            BrightnessOperationWithSpectrum.setPixLuxPairs(new[] { new PixLux { PixVal = 1, LuxVal = 1 } }, 10, line, sr);
            // At exposure 5 a pixel value of 100 stands for 200 at the base exposure.
            Assert.Equal(0.5f, ColorOperation.getColorBrightnessRatio(100, 100, 5), 4);
        }
    }

    public class ColorToolTests
    {
        [Fact]
        public void ConversionsKeepWhiteAndRoundTrip()
        {
            // White 255, 255, 255 gives L 100 with a and b at 0, within 0.1.
            ColorTool.RGB2Lab(255, 255, 255, out float L, out float a, out float b);
            Assert.Equal(100f, L, 1);
            Assert.Equal(0f, a, 1);
            Assert.Equal(0f, b, 1);

            // Lab to RGB and back returns (60, 20, -30) once rounded.
            ColorTool.Lab2RGB(60, 20, -30, out float R, out float G, out float B);
            ColorTool.RGB2Lab(R, G, B, out L, out a, out b);
            Assert.Equal(new[] { 60f, 20f, -30f }, new[] { L, a, b }.Select(v => (float)System.Math.Round(v)));

            var d65 = new CIExy { x = 0.3127f, y = 0.3290f };
            // D65 white has u ≈ 0.1978, and its correlated colour temperature falls between 6450
            // and 6550 K.
            Assert.Equal(0.1978f, ColorTool.xy2uv(d65).u, 4);
            Assert.InRange(ColorTool.CCT(d65), 6450, 6550);
        }

        [Fact]
        public void ColourDifferences()
        {
            // Blue reference (hue about 307°): CMC 1:1 gives 4.391 by the standard's hue term.
            Assert.Equal(4.391f, ColorTool.deltaECMC(40, 30, 90, 44, 31, 85), 2);
            // First pair of the CIEDE2000 test data.
            Assert.Equal(2.0425, ColorTool.deltaE00(50, 2.6772, -79.7751, 50, 0, -82.7485), 4);
            // Black against gray 12, whose ΔH² rounds slightly below zero: only the lightness term is left,
            // weighted 1 by CIE94 and 1/0.511 by CMC below L = 16.
            var dL = ColorTool.deltaE76_RGB(0, 0, 0, 12, 12, 12);
            // The XYZ of black and of grey 12 feed the XYZ overloads, which must agree with the
            // RGB ones.
            ColorTool.RGB2XYZ(0, 0, 0, out float X1, out float Y1, out float Z1);
            ColorTool.RGB2XYZ(12, 12, 12, out float X2, out float Y2, out float Z2);
            Assert.Equal(dL, ColorTool.deltaE94_RGB(0, 0, 0, 12, 12, 12), 2);
            Assert.Equal(dL, ColorTool.deltaE94(X1, Y1, Z1, X2, Y2, Z2), 2);
            Assert.Equal(dL / 0.511f, ColorTool.deltaECMC_RGB(0, 0, 0, 12, 12, 12), 2);
            Assert.Equal(dL / 0.511f, ColorTool.deltaECMC(X1, Y1, Z1, X2, Y2, Z2), 2);
        }
    }
}
