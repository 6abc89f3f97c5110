/*
 * Exercises the image-format conversions of one shared PictureFormatTransform instance on tiny
 * images whose expected pixels can be worked out by hand. Inputs are raw buffers pinned with fixed
 * and passed as pointers, or GDI+ bitmaps built by the helpers. Results are read back byte by byte
 * through LockBits, so padded row strides are honoured. Several conversions write in place, and
 * the tests check that elements beyond the given width keep their values.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using PictureFormatTransformCaller;
using Xunit;
using P = PictureFormatTransformCaller.PictureFormatTransform;

namespace Tests.PictureFormatTransform
{
    public unsafe class PictureFormatTransformTests
    {
        static readonly P T = P.Instance;

        // 8bpp bitmap (4-byte-aligned rows) filled by f(x, y)
        static Bitmap Gray(int w, int h, Func<int, int, byte> f)
        {
            var b = new Bitmap(w, h, PixelFormat.Format8bppIndexed);
            // Rows are addressed by d.Stride, not by w, so the padding bytes are skipped.
            var d = b.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, b.PixelFormat);
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    Marshal.WriteByte(d.Scan0, y * d.Stride + x, f(x, y));
            b.UnlockBits(d);
            return b;
        }

        // Byte c of pixel (x, y)
        static byte Px(Bitmap b, int x, int y, int c = 0)
        {
            var d = b.LockBits(new Rectangle(0, 0, b.Width, b.Height), ImageLockMode.ReadOnly, b.PixelFormat);
            // The byte offset is y times the row stride, plus x times the bytes per pixel (1 for
            // 8bpp, 3 for 24bpp), plus c.
            byte v = Marshal.ReadByte(d.Scan0, y * d.Stride + x * (Image.GetPixelFormatSize(b.PixelFormat) / 8) + c);
            b.UnlockBits(d);
            return v;
        }

        /// <summary>
        /// A 24bpp bitmap, black except for one coloured pixel. A width of 5 gives 15-byte pixel
        /// rows inside a padded stride.
        /// </summary>
        static Bitmap Dib(int w, int h, int x, int y, Color c)
        {
            var b = new Bitmap(w, h, PixelFormat.Format24bppRgb);
            b.SetPixel(x, y, c);
            return b;
        }

        static void AssertRgb(int r, int g, int b, Color c) => Assert.Equal((r, g, b), (c.R, c.G, c.B));

        [Fact]
        public void Yuv422Packed_UYVY_ToDibAndGray8_OddAlignedWidth()
        {
            // 6 x 2, UYVY macro pixels U Y0 V Y1 = 128,100,200,150; the last Y of row 1 is 30
            var yuv = new byte[24];
            // Four bytes carry two pixels, so a 6-pixel row takes 12 bytes and the two rows take
            // 24.
            for (int i = 0; i < 24; i += 4) { yuv[i] = 128; yuv[i + 1] = 100; yuv[i + 2] = 200; yuv[i + 3] = 150; }
            yuv[23] = 30;
            fixed (byte* p = yuv)
            {
                var dib = T.YUV422Packed_To_DIB(P.YUV422_Type.UYVY, (IntPtr)p, 6, 2);
                // With Y 100, U 128 and V 200: R = 100 + 1.402 · 72 ≈ 201, G = 100 − 0.714 · 72 ≈
                // 49, and B = 100 because U is neutral.
                AssertRgb(201, 49, 100, dib.GetPixel(0, 0));
                // Y 30 with the same chroma: G falls below zero and is clamped to 0.
                AssertRgb(131, 0, 30, dib.GetPixel(5, 1));
                var gray = T.YUV422Packed_To_Gray8(P.YUV422_Type.UYVY, (IntPtr)p, 6, 2);
                // Pixel 4 is the first Y of the third macro pixel, pixel 3 is the second Y of the
                // second one, and pixel 5 is the lowered value.
                Assert.Equal(new byte[] { 100, 150, 30 }, new[] { Px(gray, 4, 1), Px(gray, 3, 1), Px(gray, 5, 1) });
            }
        }

        [Fact]
        public void Yuv420SP_VU_ToDibAndGray8()
        {
            // 4 x 2 Y plane, then one NV21 chroma row: V0 U0 V1 U1
            var yuv = new byte[] { 100, 100, 100, 100, 100, 100, 100, 50, 200, 128, 128, 60 };
            // Each V,U pair serves a 2 x 2 block: the first pair covers x 0 and 1, the second
            // covers x 2 and 3.
            fixed (byte* p = yuv)
            {
                var dib = T.YUV420SP_To_DIB(P.YUV420_Type.VU, (IntPtr)p, 4, 2);
                AssertRgb(201, 49, 100, dib.GetPixel(0, 1));
                // Y 100 with V 128 and U 60: R stays 100, G = 100 + 0.344 · 68 ≈ 123, and B = 100
                // − 1.772 · 68 is clamped to 0.
                AssertRgb(100, 123, 0, dib.GetPixel(2, 0));
                var gray = T.YUV420SP_To_Gray8(P.YUV420_Type.VU, (IntPtr)p, 4, 2);
                Assert.Equal(50, Px(gray, 3, 1));
            }
        }

        [Fact]
        public void DibToGray8_AndBack()
        {
            var gray = T.DIB_To_Gray8(Dib(5, 2, 4, 1, Color.FromArgb(200, 100, 50)));
            // 0.299 · 200 + 0.587 · 100 + 0.114 · 50 = 124.2, so 124. The black pixel beside it
            // stays 0.
            Assert.Equal(124, Px(gray, 4, 1));
            Assert.Equal(0, Px(gray, 3, 1));
            AssertRgb(124, 124, 124, T.Gray8_To_DIB(gray).GetPixel(4, 1));
        }

        [Fact]
        public void Gray8PackedAndAlignedRows()
        {
            var packed = new byte[15];
            for (int i = 0; i < 15; i++) packed[i] = (byte)i;
            var back = new byte[15];
            fixed (byte* p = packed, q = back)
            {
                // Packed 5-byte rows go into a bitmap with padded rows, and (4, 2) holds byte 2 ·
                // 5 + 4 = 14.
                var bmp = T.Gray8_To_Gray8Aligned((IntPtr)p, 5, 3);
                Assert.Equal(14, Px(bmp, 4, 2));
                var d = bmp.LockBits(new Rectangle(0, 0, 5, 3), ImageLockMode.ReadOnly, bmp.PixelFormat);
                T.Gray8Aligned_To_Gray8(d.Scan0, (IntPtr)q, 5, 3);
                bmp.UnlockBits(d);
            }
            // The round trip drops the padding again and restores all 15 bytes.
            Assert.Equal(packed, back);
        }

        [Fact]
        public void ExgRB_SwapsRedAndBlue()
        {
            var dib = Dib(5, 2, 4, 1, Color.FromArgb(10, 20, 30));
            T.Exg_RB(dib);
            AssertRgb(30, 20, 10, dib.GetPixel(4, 1));
        }

        [Fact]
        public void Bayer_RGGB_ToColorAndGray()
        {
            // RGGB mosaic of a flat colour R 200, G 100, B 50
            var raw = Gray(6, 4, (x, y) => (byte)((x & 1) != (y & 1) ? 100 : (y & 1) == 0 ? 200 : 50));
            var bt = P.BayerType.RGGB;
            // white balance halves R, gamma 2 lifts G to 255 * (100 / 255) ^ 0.5
            var bgr = T.BayerToColor24(bt, false, raw, 1f, 2f, 1f, 0.5f, 1f, 1f);
            // The R site (0, 0) and the G site (3, 2) give the same colour because the mosaic is
            // of one flat colour.
            AssertRgb(100, 160, 50, bgr.GetPixel(0, 0));
            AssertRgb(100, 160, 50, bgr.GetPixel(3, 2));
            // The true flag swaps red and blue in the output.
            AssertRgb(50, 160, 100, T.BayerToColor24(bt, true, raw, 1f, 2f, 1f, 0.5f, 1f, 1f).GetPixel(5, 3));
            // 124 matches the gray weighting of (200, 100, 50) used by DIB_To_Gray8.
            Assert.Equal(124, Px(T.BayerToGray(bt, raw, 1f), 2, 1));
            Assert.Equal(125, Px(T.BayerToGrayExt(bt, raw, true, false, true, false), 1, 2));
            // Setting the last flag doubles the result, from 125 to 250.
            Assert.Equal(250, Px(T.BayerToGrayExt(bt, raw, true, false, true, true), 1, 2));
        }

        [Fact]
        public void HighBitDepth_ToGray8_AndToGray16()
        {
            // 3 x 2 pixels of 16 bits, rows of 8 bytes
            var src = new ushort[] { 1023, 512, 0, 0, 4095, 2048, 0x8000, 0 };
            var dst = new byte[8];
            fixed (ushort* s = src)
            fixed (byte* d = dst)
            {
                // IntPtr offsets count bytes, so s + 8 starts at element 4 and s + 12 at element
                // 6. The results match a right shift: 1023 >> 2 = 255, 512 >> 2 = 128, 4095 >> 4 =
                // 255, 2048 >> 4 = 128, 0x8000 >> 8 = 128. dst[3] lies outside every width and
                // stays 0.
                T.Gray10_To_Gray8((IntPtr)s, (IntPtr)d, 8, 4, 3, 1);
                T.Gray12_To_Gray8((IntPtr)s + 8, (IntPtr)d + 4, 8, 4, 2, 1);
                T.Gray16_To_Gray8((IntPtr)s + 12, (IntPtr)d + 6, 8, 4, 1, 1);
                Assert.Equal(new byte[] { 255, 128, 0, 0, 255, 128, 128, 0 }, dst);

                // In place, width 2: 1023 << 6 = 0xFFC0, 512 << 6 = 0x8000, 4095 << 4 = 0xFFF0,
                // 2048 << 4 = 0x8000. Elements 2 and 6 lie beyond the width and keep their values.
                T.Gray10_To_Gray16((IntPtr)s, 8, 2, 1);
                T.Gray12_To_Gray16((IntPtr)s + 8, 8, 2, 1);
                Assert.Equal(new ushort[] { 0xFFC0, 0x8000, 0, 0, 0xFFF0, 0x8000, 0x8000, 0 }, src);
            }
        }

        [Fact]
        public void Gray16Histogram_CutsBlackAndWhiteFractions()
        {
            var src = new ushort[100];
            // Levels run from 1000 to 1990 in steps of 10, so 5 % of the 100 pixels means the five
            // lowest and the five highest.
            for (int i = 0; i < 100; i++) src[i] = (ushort)(1000 + i * 10);
            var dst = new byte[100];
            fixed (ushort* s = src)
            fixed (byte* d = dst)
                T.Gray16_To_Gray8Histogram((IntPtr)s, (IntPtr)d, 20, 10, 10, 10, 0.05f, 0.05f);
            // 5 % cut at each end: 1050 -> 0, 1940 -> 255, 1500 -> 450 * 255 / 890
            Assert.Equal(new byte[] { 0, 0, 129, 255, 255 }, new[] { dst[0], dst[5], dst[50], dst[94], dst[99] });
        }

        [Fact]
        public void HightenGray16_LiftsDarkKeepsEnds()
        {
            var p = new ushort[] { 0, 16384, 65535, 7 };
            // The width is 3 in rows of 8 bytes, so the fourth element is outside the image, which
            // is why 7 survives. The quarter-scale value ends at half scale.
            fixed (ushort* s = p)
                T.hightenGray16((IntPtr)s, 3, 8, 1, 2f);
            Assert.Equal(new ushort[] { 0, 32768, 65535, 7 }, p);
        }

        [Fact]
        public void Channels_GetAndFrom()
        {
            var dib = Dib(5, 2, 4, 1, Color.FromArgb(10, 20, 30));
            // Channel indexes 0, 1 and 2 yield R, G and B, and fromChannel takes them in B, G, R
            // order.
            var r = T.getChannel(dib, 0);
            var g = T.getChannel(dib, 1);
            Bitmap b = null;
            Assert.True(T.getChannel(dib, ref b, 2));
            Assert.Equal(new byte[] { 10, 20, 30 }, new[] { Px(r, 4, 1), Px(g, 4, 1), Px(b, 4, 1) });
            AssertRgb(10, 20, 30, T.fromChannel(b, g, r).GetPixel(4, 1));
        }

        [Fact]
        public void FlipBmp_Gray8AndDib()
        {
            var gray = Gray(5, 3, (x, y) => (byte)(y * 5 + x));
            // Both flips together map (x, y) to (4 − x, 2 − y), so (0, 0) receives the former (4,
            // 2), value 14.
            T.FlipBmp(ref gray, true, true);
            Assert.Equal(new byte[] { 14, 13, 0 }, new[] { Px(gray, 0, 0), Px(gray, 1, 0), Px(gray, 4, 2) });
            var dib = Dib(5, 2, 0, 0, Color.FromArgb(255, 0, 0));
            T.FlipBmp(ref dib, true, false);
            // A horizontal flip alone moves the red pixel from column 0 to column 4.
            AssertRgb(255, 0, 0, dib.GetPixel(4, 0));
            AssertRgb(0, 0, 0, dib.GetPixel(0, 0));
        }

        [Fact]
        public void CopyImage_CopiesPixels()
        {
            var src = Dib(5, 2, 4, 1, Color.FromArgb(10, 20, 30));
            var copy = T.CopyImage(src);
            // Changing the source afterwards shows that the copy owns its own pixels.
            src.SetPixel(4, 1, Color.Black);
            AssertRgb(10, 20, 30, copy.GetPixel(4, 1));
        }
    }
}
