/*
 * Feeds hand-built 16-bit grey planes to the luxmeter's native exports and checks the results
 * against values fixed by how the planes are built. Gray16Tests removes a black level in place and
 * then measures, scales and tests exposure on that same buffer, so the order of the calls matters.
 * BrightnessTests finds and averages a bright square. BayerTests splits an RGGB mosaic into
 * planes, white-balances it in place and renders it to 24-bit rows.
 */
using System.Drawing;
using LuxmeterColorimeterCaller;
using Xunit;

namespace Tests.Luxmeter
{
    // The Bitmap wrappers lock a Format16bppGrayScale bitmap and pass Scan0, width, stride and
    // height on; here the same exports get a buffer the test makes.
    public class Gray16Tests : Common
    {
        /// <summary>
        /// Every call after removeBlackLevel reads the rewritten buffer: the 100 half drops to 0
        /// and the 1100 half to 1000, which gives both the maximum and the scaled values.
        /// </summary>
        [Fact]
        public void BlackLevelIsRemovedAndTheImageShrinks()
        {
            using (var p = new Plane(8, 4, (x, y) => x < 4 ? 100 : 1100))
            {
                int black = getBlackLevel(p.Scan0, p.W, p.Stride, p.H);
                Assert.Equal(100, black);
                removeBlackLevel(p.Scan0, p.W, p.Stride, p.H, black);
                int max = 0;
                getMaxBrightnessDll(p.Scan0, p.W, p.Stride, p.H, ref max);
                Assert.Equal(1000, max);
                Assert.False(Overexposed(p.Scan0, p.W, p.Stride, p.H));

                using (var small = new Plane(4, 2))
                {
                    // An 8 x 4 source goes into a 4 x 2 target: target columns 0 and 1 lie over
                    // source columns 0 to 3 (now 0), and columns 2 and 3 lie over columns 4 to 7
                    // (now 1000).
                    scaleSmallDegDll(small.Scan0, 4, small.Stride, 2, p.Scan0, p.W, p.Stride, p.H, 1);
                    Assert.Equal(new[] { 0, 0, 1000, 1000 }, new[] { small[0, 1], small[1, 0], small[2, 1], small[3, 0] });
                }
                // One saturated pixel is enough to turn Overexposed true.
                p[5, 2] = 65535;
                Assert.True(Overexposed(p.Scan0, p.W, p.Stride, p.H));
            }
        }
    }

    public class BrightnessTests : ArithmForGray
    {
        [Fact]
        public void SpotIsFoundAndMeasured()
        {
            // A 5 x 5 square at x 10 to 14, y 4 to 8 stands at 1100 on a background of 100, so its
            // centre is (12, 6).
            using (var p = new Plane(20, 20, (x, y) => x >= 10 && x < 15 && y >= 4 && y < 9 ? 1100 : 100))
            {
                int x0 = 0, y0 = 0;
                Assert.Equal(1100f, getStandardLightBrightness(p.Scan0, p.W, p.Stride, p.H, ref x0, ref y0));
                Assert.Equal(new Point(12, 6), new Point(x0, y0));
                // The fraction is the square's share of the image, 25 of 400 pixels. The expected
                // 1100 means that no background pixel enters the average.
                Assert.Equal(1100f, getAverageBrightness(p.Scan0, p.W, p.Stride, p.H, 25 / 400f, ref x0, ref y0));

                // The ROI covers the square exactly, and the radius-2 circle around (12, 6) stays
                // inside it, so both averages are 1100.
                Assert.True(getAverageBrightnessInROI(p.Data, new Rectangle(10, 4, 5, 5), out int roi));
                Assert.Equal(1100, roi);
                Assert.True(getAverageBrightnessInCircle(p.Data, new Point(12, 6), 2, out int circle));
                Assert.Equal(1100, circle);
            }
            // 003 reads a negative position as "no standard light found".
            using (var flat = new Plane(8, 8, (x, y) => 500))
            {
                int x0 = 0, y0 = 0;
                // A uniform plane has no spot to find.
                getStandardLightBrightness(flat.Scan0, flat.W, flat.Stride, flat.H, ref x0, ref y0);
                Assert.Equal(-1, x0);
            }
        }
    }

    public class BayerTests : ArithmForRGB
    {
        [Fact]
        public void WhiteBalanceMakesTheBayerImageGrey()
        {
            // RGGB: R at even x and even y, B at odd x and odd y.
            int[] level = { 4000, 2000, 1000 };
            // Gives 0 at R sites, 1 at G sites and 2 at B sites, used as an index into level.
            int Channel(int x, int y) => (x & 1) + (y & 1);
            using (var bayer = new Plane(6, 4, (x, y) => level[Channel(x, y)]))
            using (Plane r = new Plane(6, 4), g = new Plane(6, 4), b = new Plane(6, 4), yy = new Plane(6, 4))
            {
                Bayer2RGBY(bayer.Scan0, r.Scan0, g.Scan0, b.Scan0, yy.Scan0, 6, bayer.Stride, 4, (int)BayerType.RGGB);
                // 2484 = 0.299 · 4000 + 0.587 · 2000 + 0.114 · 1000 = 1196 + 1174 + 114.
                Assert.Equal(new[] { 4000, 2000, 1000, 2484 }, new[] { r[3, 2], g[0, 0], b[2, 3], yy[5, 1] });

                int x0 = 0, y0 = 0;
                float[] avg = new float[3];
                // The averages come back through a raw pointer, so avg is pinned with fixed for
                // the call.
                unsafe { fixed (float* pf = avg) getAverageRGB(r.Scan0, g.Scan0, b.Scan0, 6, r.Stride, 4, 1, ref x0, ref y0, new System.IntPtr(pf), 1, 1); }
                Assert.Equal(new[] { 4000f, 2000f, 1000f }, avg);

                var src = new RGB { R = avg[0], G = avg[1], B = avg[2] };
                Assert.True(getRGBRatio(new RGB { R = 2000, G = 2000, B = 2000 }, src, out float[] ratio));
                // Balancing towards a grey of 2000 scales R by 0.5 and B by 2 in place. The R site
                // (4, 0) falls from 4000 and the B site (3, 3) rises from 1000, both to 2000.
                RatioBayer(bayer.Scan0, 6, bayer.Stride, 4, (int)BayerType.RGGB, ratio);
                Assert.Equal(2000, bayer[4, 0]);
                Assert.Equal(2000, bayer[3, 3]);

                // Six pixels of three bytes make 18-byte rows with no padding, and there are four
                // rows.
                byte[] dib = new byte[18 * 4];
                unsafe { fixed (byte* pd = dib) Bayer2DIB(bayer.Scan0, new System.IntPtr(pd), 6, bayer.Stride, 4, (int)BayerType.RGGB); }
                // All channels are 2000 after balancing, so a byte in row 1 holds 2000 >> 8 = 7,
                // which is the value with its low byte dropped.
                Assert.Equal(2000 >> 8, dib[18 + 5]);
            }
        }
    }
}
