/*
 * Splits a 16-bit Bayer image into 16-bit R, G, B and Y planes through a native function. The
 * bayerType code is passed to it unchanged. Both extension methods reject any input that is not
 * Gray16 by setting every output to null and returning false. ExtractBayer writes into four blank
 * copies of the source. ExtractBayerBitmap writes into new GDI+ bitmaps that the caller then owns.
 */
using System;

namespace KeyboardBacklight.Modules.DarkenCalibration.Helper
{
    using SysaLix.Imaging;
    using SysaLix.Imaging.GDI;
    using System.Runtime.InteropServices;

    internal static class BayerHelper
    {
        [DllImport("LuxmeterColorimeter.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Bayer2RGBY(IntPtr puchBayer16, IntPtr puchGray16R, IntPtr puchGray16G, IntPtr puchGray16B, IntPtr puchGray16Y, int nWidth, int nStride, int nHeight, int nBayerType);


        public static bool ExtractBayer(this IBitmapData bayer, int bayerType, out BitmapData r, out BitmapData g, out BitmapData b, out BitmapData y)
        {
            if (bayer.PixelFormat != KnownFormat.Gray16)
            {
                r = g = b = y = null;
                return false;
            }

            // The blank copies come from the source image, and r's stride is then passed for the
            // source buffer as well.
            r = EmptyCloneExt.EmptyClone(bayer, true);
            g = EmptyCloneExt.EmptyClone(bayer, true);
            b = EmptyCloneExt.EmptyClone(bayer, true);
            y = EmptyCloneExt.EmptyClone(bayer, true);
            Bayer2RGBY(bayer.Scan0, r.Scan0, g.Scan0, b.Scan0, y.Scan0, r.Width, r.Stride, r.Height, bayerType);
            return true;
        }

        public static bool ExtractBayerBitmap(this IBitmapData bayer, int bayerType, out System.Drawing.Bitmap r, out System.Drawing.Bitmap g, out System.Drawing.Bitmap b, out System.Drawing.Bitmap y)
        {
            if (bayer.PixelFormat != KnownFormat.Gray16)
            {
                r = g = b = y = null;
                return false;
            }

            r = new System.Drawing.Bitmap(bayer.Width, bayer.Height, System.Drawing.Imaging.PixelFormat.Format16bppGrayScale);
            g = new System.Drawing.Bitmap(bayer.Width, bayer.Height, System.Drawing.Imaging.PixelFormat.Format16bppGrayScale);
            b = new System.Drawing.Bitmap(bayer.Width, bayer.Height, System.Drawing.Imaging.PixelFormat.Format16bppGrayScale);
            y = new System.Drawing.Bitmap(bayer.Width, bayer.Height, System.Drawing.Imaging.PixelFormat.Format16bppGrayScale);
            using (var rAdapter = r.CreateAdapter())
            using (var gAdapter = g.CreateAdapter())
            using (var bAdapter = b.CreateAdapter())
            using (var yAdapter = y.CreateAdapter())
            {
                // The source rows are repacked to the plane stride, as the native call uses one
                // stride for every buffer.
                int rowBytes = bayer.Width * 2;
                // Gray16 uses 2 bytes per pixel. A 1000-pixel row is 2000 bytes, copied through
                // this managed buffer.
                byte[] row = new byte[rowBytes];
                // Holds the repacked source at the output stride. It is freed in the finally block
                // even if the native call throws.
                IntPtr src = Marshal.AllocHGlobal(rAdapter.Stride * rAdapter.Height);
                try
                {
                    for (int i = 0; i < rAdapter.Height; i++)
                    {
                        Marshal.Copy(bayer.Scan0 + i * bayer.Stride, row, 0, rowBytes);
                        Marshal.Copy(row, 0, src + i * rAdapter.Stride, rowBytes);
                    }
                    Bayer2RGBY(src, rAdapter.Scan0, gAdapter.Scan0, bAdapter.Scan0, yAdapter.Scan0, rAdapter.Width, rAdapter.Stride, rAdapter.Height, bayerType);
                }
                finally
                {
                    Marshal.FreeHGlobal(src);
                }
                return true;
            }
        }
    }
}
