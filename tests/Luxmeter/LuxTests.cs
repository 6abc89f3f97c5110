/*
 * Checks the brightness-correction and lux-conversion routines against a synthetic vignette and
 * small calibration tables. DarkenTests builds three correction models from samples of one image
 * and applies each model to a fresh copy of that image. SpectrumTests calls the static
 * spectrum-aware versions, which take the light's spectrum and the camera response as arguments on
 * each call.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using LuxmeterColorimeterCaller;
using Xunit;

namespace Tests.Luxmeter
{
    public class DarkenTests : BrightnessOperation
    {
        // Vignetting of 30 % at the corners: brightness 1000 · (1 − 0.3 r²), r relative to the half diagonal.
        const int W = 40, H = 30;
        /// <summary>
        /// The centre is (20, 15), and 625 is the squared half diagonal of 40 x 30. So the centre
        /// gives 1000, and corner (0, 0) at distance² 625 gives 1000 · (1 − 0.3) = 700.
        /// </summary>
        static int Vignetted(int x, int y) => (int)System.Math.Round(1000 * (1 - 0.3 * ((x - 20.0) * (x - 20.0) + (y - 15.0) * (y - 15.0)) / 625));

        [Fact]
        public void EachModelFlattensTheVignetting()
        {
            // Samples every sixth pixel: 7 columns by 5 rows, 35 points.
            var samples = new List<LuxInfo>();
            for (int y = 0; y < H; y += 6)
                for (int x = 0; x < W; x += 6)
                    samples.Add(new LuxInfo { Brightness = Vignetted(x, y), Position = new Point(x, y) });

            // The returned 1000 is the centre level. The six ratios then lift corner (0, 0) from
            // 700 back to about 1000.
            Assert.Equal(1000f, BuildDarkenCorrectSimple(W, H, 0, samples.ToArray(), out float[] ratio6), 0);
            using (var p = new Plane(W, H, Vignetted))
            {
                DarkenCorrect(p.Scan0, W, p.Stride, H, ratio6);
                Assert.InRange(p[0, 0], 999, 1001);
            }

            Assert.Equal(1000f, BuildDarkenCorrect(W, H, samples.ToArray(), out double[] ratio12), 0);
            using (var p = new Plane(W, H, Vignetted))
            {
                DarkenCorrect2(p.Scan0, W, p.Stride, H, ratio12);
                // Pixel (39, 29) starts at 733 (distance² 557) and must end within 1 % of 1000.
                Assert.InRange(p[39, 29], 990, 1010);
            }

            // Grid of 4 x 3 cells, each measured at its centre.
            float[] grid = new float[12];
            for (int j = 0; j < 3; j++)
                for (int i = 0; i < 4; i++) grid[j * 4 + i] = Vignetted(i * 10 + 5, j * 10 + 5);
            // The cell values are 844, 940, 940, 844 on the outer rows and 892, 988, 988, 892 on
            // the middle row, which average 908.
            BuildDarkenCorrectExt(grid, 4, 3, out float[] info, out float average);
            Assert.Equal(grid.Average(), average, 2);
            using (var p = new Plane(W, H, Vignetted))
            {
                DarkenCorrect3(p.Scan0, W, p.Stride, H, info, (int)info[12], (int)info[13]);
                // Pixel (15, 5) starts at 940, above the grid average. This model therefore pulls
                // it down to about 908 instead of raising it to the centre level.
                Assert.InRange(p[15, 5], average - 3, average + 3);
            }
        }

        [Fact]
        public void PixelValuesBecomeLuxAtTheBaseExposure()
        {
            // The pairs are given out of order. 150 lies half way between them, which gives 20 lux
            // at base exposure 10.
            setPixLuxPairs(new[] { new PixLux { PixVal = 200, LuxVal = 30 }, new PixLux { PixVal = 100, LuxVal = 10 } }, 10);
            float lux = Pix2Lux(150);
            Assert.Equal(20f, lux, 3);
            // An exposure of 5 against the base of 10 doubles the lux, from 20 to 40.
            adjustLux(ref lux, 5);
            Assert.Equal(40f, lux, 3);
        }
    }

    public class SpectrumTests
    {
        /// <summary>
        /// A flat response over 380 to 780 nm.
        /// </summary>
        static BrightnessOperationWithSpectrum.SpectrumResponse Flat(float v) =>
            new BrightnessOperationWithSpectrum.SpectrumResponse { Efficiency = Enumerable.Range(380, 401).ToDictionary(w => w, w => v) };
        static BrightnessOperationWithSpectrum.SpectrumInfo Line(int wl, float i) =>
            new BrightnessOperationWithSpectrum.SpectrumInfo { WaveLen = new[] { wl }, Intensity = new[] { i } };

        [Fact]
        public void LuxFollowsTheEyeNotTheCamera()
        {
            // Calibrated under a 555 nm line (eye weight 1); a 600 nm line weighs 0.631 for the eye.
            var pairs = new[] { new PixLux { PixVal = 100, LuxVal = 10 }, new PixLux { PixVal = 200, LuxVal = 30 } };
            BrightnessOperationWithSpectrum.setPixLuxPairs(pairs, 1, Line(555, 5), Flat(1));
            // A 555 nm line of intensity 1 gives the same 20 lux as plain interpolation, although
            // the calibration line had intensity 5.
            Assert.Equal(20f, BrightnessOperationWithSpectrum.Pix2Lux(150, Line(555, 1)), 3);
            Assert.Equal(20f * 0.631f, BrightnessOperationWithSpectrum.Pix2Lux(150, Line(600, 3)), 3);
        }

        [Fact]
        public void DarkenCorrectionUsesTheFractionalRatiosAndLeavesTheSpectrum()
        {
            // Half the brightness at the corners (r = 1).
            var info = new BrightnessOperationWithSpectrum.DarkenInfo { WaveLen = 555, Saturation = 1, DarkenRatio6f = new[] { 1f, -0.5f, 0, 0, 20, 15 } };
            var spectrum = Line(555, 1);
            // Both passes use the same inputs and give 800, and spectrum's intensity stays 1. So
            // the call neither compounds the correction between calls nor rewrites the spectrum it
            // reads.
            for (int i = 0; i < 2; i++)
            {
                int pix = 400;
                // (0, 0) is a corner of the 40 x 30 frame, where the ratios give half brightness,
                // so 400 is doubled.
                BrightnessOperationWithSpectrum.DarkenCorrect(ref pix, new Point(0, 0), new Size(40, 30), new[] { info }, spectrum, Flat(2));
                Assert.Equal(800, pix);
            }
            Assert.Equal(1f, spectrum.Intensity[0]);
        }
    }
}
