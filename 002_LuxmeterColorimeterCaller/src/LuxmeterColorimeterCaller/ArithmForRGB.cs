/*
 * Wraps a native Bayer-processing library for 16-bit grayscale bitmaps that hold either a raw
 * Bayer mosaic or separate colour planes. Each public method checks pixel format and sizes, then
 * locks the bitmaps to get raw buffers. It passes their Scan0 pointers, width, stride and height
 * to the matching native entry point, then unlocks the bitmaps and copies any results into managed
 * types. Failures return false and leave a message in the static LastError. Bayer2RGBY produces
 * the full-size planes that getAverageRGBInROI averages; the plane-based methods expect inputs
 * shaped like those outputs.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;
using System.Drawing;
using System.Runtime.CompilerServices;

namespace LuxmeterColorimeterCaller
{
    /// <summary>
    /// Stateless apart from LastError; every public method is static and pairs with a protected
    /// extern of the same name, and overload resolution picks the extern by its IntPtr and Int32
    /// signature.
    /// </summary>
    public class ArithmForRGB
    {
        // This function is used for those Bayers that represent as array of pixels in 16-bit depth bitmap
        // parameter puchBayer16 is the pointer of the pixel of array of gray scale image
        // parameter puchGray16R is the pointer of the pixel of array in R channel
        // parameter puchGray16G is the pointer of the pixel of array in G channel
        // parameter puchGray16B is the pointer of the pixel of array in B channel
        // parameter puchGray16Y is the pointer of the pixel of array in Y channel
        // parameter nBayerType specifies the type of bayer
        [DllImport("LuxmeterColorimeter.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void Bayer2RGBY(
                IntPtr puchBayer16,
                IntPtr puchGray16R,
                IntPtr puchGray16G,
                IntPtr puchGray16B,
                IntPtr puchGray16Y,
                Int32 nWidth,
                Int32 nStride,
                Int32 nHeight,
                Int32 nBayerType);
        
        /// <summary>
        /// Writes a colour image from the Bayer buffer into puchDIB; only the Bayer stride is
        /// passed, so the caller hands over a destination whose row layout the native side works
        /// out on its own.
        /// </summary>
        [DllImport("LuxmeterColorimeter.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void Bayer2DIB(
               IntPtr puchBayer16,
               IntPtr puchDIB,
               Int32 nWidth,
               Int32 nStrideBayer,            
               Int32 nHeight,
               Int32 nBayerType);
        
        /// <summary>
        /// Same inputs as Bayer2RGBY plus nStrideDst, because here the four output planes are half
        /// the Bayer size and so have a row stride different from the source.
        /// </summary>
        [DllImport("LuxmeterColorimeter.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void Bayer2RGBYDirectly(
                IntPtr puchBayer16,
                IntPtr puchGray16R,
                IntPtr puchGray16G,
                IntPtr puchGray16B,
                IntPtr puchGray16Y,
                Int32 nWidth,
                Int32 nStride,
                Int32 nStrideDst,
                Int32 nHeight,
                Int32 nBayerType);

        /// <summary>
        /// Both Int32 arrays hold R, G, B in that order; pfRatio3f is a three-element output array
        /// that the native code fills.
        /// </summary>
        [DllImport("LuxmeterColorimeter.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void getRGBRatio(
            Int32[] pnDstRGB,
            Int32[] pnSrcRGB,
            float[] pfRatio3f);

        /// <summary>
        /// Takes the Bayer buffer and three ratios but no destination, so any result is written
        /// back into the buffer it was given.
        /// </summary>
        [DllImport("LuxmeterColorimeter.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void RatioBayer(
            IntPtr puchBayer16,
            Int32 nWidth,
            Int32 nStride,
            Int32 nHeight,
            Int32 nBayerType,
            float[] pfRatio3f);
        
        /// <summary>
        /// The pnX and pnY refs return a pixel position, and pfRGB must point to three writable
        /// floats; fRRatio and fBRatio are extra per-channel factors.
        /// </summary>
        [DllImport("LuxmeterColorimeter.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void getAverageRGB(
            IntPtr puchGray16R,
            IntPtr puchGray16G,
            IntPtr puchGray16B,
            Int32 nWidth,
            Int32 nStride,
            Int32 nHeight,
            float fBrightRatio,
            ref Int32 pnX,
            ref Int32 pnY,
            IntPtr pfRGB,
            float fRRatio,
            float fBRatio);
        
        /// <summary>
        /// The three planes and the Y plane share one width, stride and height; nPixNum sets how
        /// many pixels are sampled, and the averaged channel values come back through the three
        /// refs.
        /// </summary>
        [DllImport("LuxmeterColorimeter.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void sampleBrightestRGB(
            IntPtr puchGray16R,
            IntPtr puchGray16G,
            IntPtr puchGray16B,
            IntPtr puchGray16Y,
            Int32 nWidth,
            Int32 nStride,
            Int32 nHeight,
            Int32 nPixNum,
            ref Int32 pnR,
            ref Int32 pnG,
            ref Int32 pnB);

        /// <summary>
        /// Passed to native code as its integer value, so the numbers must stay 0 to 3 in this
        /// order.
        /// </summary>
        public enum BayerType
        {
            /// <summary>
            /// Each name gives the colours of the top-left 2x2 cell read row by row, so RGGB means
            /// red at (0,0), green at (1,0) and (0,1), blue at (1,1).
            /// </summary>
            BGGR = 0,
            RGGB = 1,
            GRBG = 2,
            GBRG = 3,
        }

        /// <summary>
        /// Shared by all calls and threads; only failure paths assign it, so a successful call
        /// leaves the previous message in place.
        /// </summary>
        public static string LastError { get; set; } = "";

        /// <summary>
        /// Averages three matching 16-bit colour planes in native code and returns the averaged
        /// colour plus a pixel position, with BrightRatio forwarded unchanged.
        /// </summary>
        public static bool getAverageRGB(
            Bitmap Gray16R, 
            Bitmap Gray16G, 
            Bitmap Gray16B,          
            float BrightRatio,
            out RGBInfo RGBInfo
            )
        {
            bool ret = true;
            RGBInfo = new RGBInfo();

            // All three planes must be 16-bit grayscale because the native side reads two bytes
            // per pixel.
            if (Gray16R.PixelFormat != PixelFormat.Format16bppGrayScale ||
                Gray16G.PixelFormat != PixelFormat.Format16bppGrayScale ||
                Gray16B.PixelFormat != PixelFormat.Format16bppGrayScale)
            {
                LastError = "图片不是16位图片";
                return false;
            }

            // Equal sizes matter because only the red plane's width, stride and height are sent;
            // with the same size and format the other two planes have the same stride.
            if (Gray16R.Width != Gray16G.Width || Gray16R.Height != Gray16G.Height ||
                Gray16R.Width != Gray16B.Width || Gray16R.Height != Gray16B.Height)
            {
                LastError = "RGB三个通道的图片尺寸必须相同";
                return false;
            }

            // Lock the bitmap's bits.  
            BitmapData Gray16R_data = Gray16R.LockBits(new Rectangle(0, 0, Gray16R.Width, Gray16R.Height),
                ImageLockMode.ReadWrite, Gray16R.PixelFormat);
            BitmapData Gray16G_data = Gray16G.LockBits(new Rectangle(0, 0, Gray16G.Width, Gray16G.Height),
                ImageLockMode.ReadWrite, Gray16G.PixelFormat);
            BitmapData Gray16B_data = Gray16B.LockBits(new Rectangle(0, 0, Gray16B.Width, Gray16B.Height),
                ImageLockMode.ReadWrite, Gray16B.PixelFormat);
            
            // The native call writes the position into nX and nY through the refs and the three
            // averages into pfRGB.
            Int32 nX = 0;
            Int32 nY = 0;
            float[] pfRGB = new float[3];
            unsafe
            {
                // Pinning the first element stops the garbage collector from moving pfRGB while
                // native code writes its three floats through the raw pointer.
                fixed (float* pfRGB_u = &pfRGB[0])
                {
                    // The last two arguments pass 1 for both fRRatio and fBRatio, so red and blue
                    // receive a neutral factor here.
                    getAverageRGB(
                        Gray16R_data.Scan0,
                        Gray16G_data.Scan0,
                        Gray16B_data.Scan0,
                        Gray16R_data.Width,
                        Gray16R_data.Stride,
                        Gray16R_data.Height,
                        BrightRatio,
                        ref nX,
                        ref nY,
                        new IntPtr(pfRGB_u),
                        1, 1);
                }
            }

            // Index 0, 1 and 2 of pfRGB map to R, G and B, matching the order in which the native
            // call fills the array.
            RGBInfo.Color.R = pfRGB[0];
            RGBInfo.Color.G = pfRGB[1];
            RGBInfo.Color.B = pfRGB[2];
            RGBInfo.Position.X = nX;
            RGBInfo.Position.Y = nY;

            // Unlock the bits.  
            Gray16R.UnlockBits(Gray16R_data);
            Gray16G.UnlockBits(Gray16G_data);
            Gray16B.UnlockBits(Gray16B_data);

            return ret;
        }

        /// <summary>
        /// Demosaics the whole Bayer image, then averages each colour plane over ROI; RGB stays
        /// zeroed when the conversion fails.
        /// </summary>
        public static bool getAverageRGBInROI(
                Bitmap Bayer16,
                BayerType BayerType,
                Rectangle ROI,
                out RGB RGB)
        {
            RGB = new RGB();

            if (Bayer16.PixelFormat != PixelFormat.Format16bppGrayScale)
            {
                LastError = "图片不是16位图片";
                return false;
            }

            Bitmap Gray16R, Gray16G, Gray16B, Gray16Y;
            // The call builds four full-size planes the caller owns; only R, G and B are used
            // here, but all four are disposed below.
            bool ret = Bayer2RGBY(Bayer16, BayerType, out Gray16R, out Gray16G, out Gray16B, out Gray16Y);
            if (ret)
            {
                Int32 R, G, B;
                // The boolean results of the three averaging calls are not checked, so ret only
                // reflects the conversion step.
                ArithmForGray.getAverageBrightnessInROI(Gray16R, ROI, out R);
                ArithmForGray.getAverageBrightnessInROI(Gray16G, ROI, out G);
                ArithmForGray.getAverageBrightnessInROI(Gray16B, ROI, out B);
                RGB.R = R;
                RGB.G = G;
                RGB.B = B;
            }
            // The null-conditional calls cover a failed conversion, where Bayer2RGBY leaves the
            // out bitmaps null.
            Gray16R?.Dispose();
            Gray16G?.Dispose();
            Gray16B?.Dispose();
            Gray16Y?.Dispose();

            return ret;
        }

        /// <summary>
        /// Lets native code choose SamplePixNum pixels using the Bright plane and return the R, G
        /// and B averages at those pixels, as integers.
        /// </summary>
        public static bool sampleBrightestRGB(
            Bitmap Red,
            Bitmap Green,
            Bitmap Blue,
            Bitmap Bright,
            Int32 SamplePixNum,
            out RGB AverageRGB)
        {
            AverageRGB = new RGB();
            // The Bright plane is checked with the colour planes because the native call reads all
            // four as 16-bit buffers.
            if (Red.PixelFormat != PixelFormat.Format16bppGrayScale ||
                Green.PixelFormat != PixelFormat.Format16bppGrayScale ||
                Blue.PixelFormat != PixelFormat.Format16bppGrayScale ||
                Bright.PixelFormat != PixelFormat.Format16bppGrayScale)
            {
                LastError = "图片不是16位图片";
                return false;
            }

            // Every plane is compared against Bright because Bright's width, stride and height are
            // the only geometry the native call receives.
            if (Red.Width != Bright.Width || Red.Height != Bright.Height ||
                Green.Width != Bright.Width || Green.Height != Bright.Height ||
                Blue.Width != Bright.Width || Blue.Height != Bright.Height)
            {
                LastError = "图片尺寸必须相同";
                return false;
            }

            BitmapData Red_data = Red.LockBits(new Rectangle(0, 0, Red.Width, Red.Height),
                ImageLockMode.ReadWrite, Red.PixelFormat);
            BitmapData Green_data = Green.LockBits(new Rectangle(0, 0, Green.Width, Green.Height),
                ImageLockMode.ReadWrite, Green.PixelFormat);
            BitmapData Blue_data = Blue.LockBits(new Rectangle(0, 0, Blue.Width, Blue.Height),
                ImageLockMode.ReadWrite, Blue.PixelFormat);
            BitmapData Bright_data = Bright.LockBits(new Rectangle(0, 0, Bright.Width, Bright.Height),
                ImageLockMode.ReadWrite, Bright.PixelFormat);

            Int32 R = 0, G = 0, B = 0;
            sampleBrightestRGB(Red_data.Scan0,
                Green_data.Scan0,
                Blue_data.Scan0,
                Bright_data.Scan0,
                Bright_data.Width,
                Bright_data.Stride,
                Bright_data.Height,
                SamplePixNum,
                ref R, ref G, ref B);

            // Unlocking happens before copying the results, since R, G and B are ordinary locals
            // that do not depend on the locked buffers.
            Red.UnlockBits(Red_data);
            Green.UnlockBits(Green_data);
            Blue.UnlockBits(Blue_data);
            Bright.UnlockBits(Bright_data);

            AverageRGB.R = R;
            AverageRGB.G = G;
            AverageRGB.B = B;

            return true;
        }

        /// <summary>
        /// Converts both colours to three-element Int32 arrays and lets native code compute three
        /// per-channel ratios that can later be fed to RatioBayer.
        /// </summary>
        public static bool getRGBRatio(
            RGB DstRGB,
            RGB SrcRGB,
            out float[] Ratio3f)
        {
            // Allocated here with exactly three elements because native code writes three floats
            // into it and does not receive a length.
            Ratio3f = new float[3];
            Int32[] pnDstRGB = new int[3];
            Int32[] pnSrcRGB = new int[3];

            // The explicit casts copy each channel into the Int32 arrays the native signature
            // expects, in R, G, B order.
            pnDstRGB[0] = (Int32)DstRGB.R;
            pnDstRGB[1] = (Int32)DstRGB.G;
            pnDstRGB[2] = (Int32)DstRGB.B;
            pnSrcRGB[0] = (Int32)SrcRGB.R;
            pnSrcRGB[1] = (Int32)SrcRGB.G;
            pnSrcRGB[2] = (Int32)SrcRGB.B;

            getRGBRatio(pnDstRGB, pnSrcRGB, Ratio3f);

            return true;
        }

        /// <summary>
        /// Applies three per-channel ratios to the Bayer pixels in place; the caller's bitmap is
        /// modified and nothing new is allocated.
        /// </summary>
        public static bool RatioBayer(
                Bitmap Bayer16,
                BayerType BayerType,
                float[] Ratio3f)
        {
            // The native function is given no array length, so any other length would make it read
            // past the array or ignore values.
            if (Ratio3f.Length != 3)
            {
                LastError = "Ratio3f的长度不为3";
                return false;
            }

            // ReadWrite mode is needed because native code rewrites the pixels and they must be
            // copied back when the bits are unlocked.
            BitmapData Bayer16_data = Bayer16.LockBits(new Rectangle(0, 0, Bayer16.Width, Bayer16.Height),
                ImageLockMode.ReadWrite, Bayer16.PixelFormat);
                        
            RatioBayer(Bayer16_data.Scan0,
                Bayer16_data.Width,
                Bayer16_data.Stride,
                Bayer16_data.Height,
                (Int32)BayerType,
                Ratio3f);

            Bayer16.UnlockBits(Bayer16_data);

            return true;
        }

        /// <summary>
        /// Demosaics a 16-bit Bayer image into four new full-size 16-bit planes, R, G, B and a
        /// brightness plane Y, which the caller must dispose.
        /// </summary>
        public static bool Bayer2RGBY(
            Bitmap Bayer16,
            BayerType BayerType,
            out Bitmap Red,
            out Bitmap Green,
            out Bitmap Blue,
            out Bitmap Bright)
        {
            // The outs are set to null first because C# requires them to be assigned before the
            // early return.
            Red = null;
            Green = null;
            Blue = null;
            Bright = null;

            if (Bayer16.PixelFormat != PixelFormat.Format16bppGrayScale)
            {
                LastError = "图片不是16位图片";
                return false;
            }

            // The planes copy Bayer16's size and format, so a 640x480 input gives four 640x480
            // 16-bit planes that share one stride.
            Red = new Bitmap(Bayer16.Width, Bayer16.Height, Bayer16.PixelFormat);
            Green = new Bitmap(Bayer16.Width, Bayer16.Height, Bayer16.PixelFormat);
            Blue = new Bitmap(Bayer16.Width, Bayer16.Height, Bayer16.PixelFormat);
            Bright = new Bitmap(Bayer16.Width, Bayer16.Height, Bayer16.PixelFormat);

            // Lock the bitmap's bits.  
            BitmapData Bayer16_data = Bayer16.LockBits(new Rectangle(0, 0, Bayer16.Width, Bayer16.Height),
                ImageLockMode.ReadWrite, Bayer16.PixelFormat);
            // LockBits returns a row stride in bytes that may contain padding; for example a
            // 5-pixel 16-bit row takes 10 bytes but has a stride of 12 because GDI+ aligns rows to
            // 4 bytes.
            BitmapData R_data = Red.LockBits(new Rectangle(0, 0, Red.Width, Red.Height),
                ImageLockMode.ReadWrite, Red.PixelFormat);
            BitmapData G_data = Green.LockBits(new Rectangle(0, 0, Green.Width, Green.Height),
                ImageLockMode.ReadWrite, Green.PixelFormat);
            BitmapData B_data = Blue.LockBits(new Rectangle(0, 0, Blue.Width, Blue.Height),
                ImageLockMode.ReadWrite, Blue.PixelFormat);
            BitmapData Y_data = Bright.LockBits(new Rectangle(0, 0, Bright.Width, Bright.Height),
                ImageLockMode.ReadWrite, Bright.PixelFormat);

            // Only the Bayer stride is passed; it also fits the outputs because they share that
            // width and pixel format.
            Bayer2RGBY(Bayer16_data.Scan0,
                R_data.Scan0,
                G_data.Scan0,
                B_data.Scan0,
                Y_data.Scan0,
                Bayer16_data.Width,
                Bayer16_data.Stride,
                Bayer16_data.Height,
                (Int32)BayerType);

            // Unlocking commits the native writes into the four new bitmaps before they are
            // returned.
            Red.UnlockBits(R_data);
            Green.UnlockBits(G_data);
            Blue.UnlockBits(B_data);
            Bright.UnlockBits(Y_data);
            Bayer16.UnlockBits(Bayer16_data);

            return true;
        }

        /// <summary>
        /// Splits the mosaic into half-size planes, one output pixel per 2x2 Bayer cell, instead of
        /// interpolating a full-size image.
        /// </summary>
        public static bool Bayer2RGBYDirectly(
            Bitmap Bayer16,
            BayerType BayerType,
            out Bitmap Red,
            out Bitmap Green,
            out Bitmap Blue,
            out Bitmap Bright)
        {
            Red = null;
            Green = null;
            Blue = null;
            Bright = null;

            if (Bayer16.PixelFormat != PixelFormat.Format16bppGrayScale)
            {
                LastError = "图片不是16位图片";
                return false;
            }
            // Integer division detects odd widths: 641 / 2 * 2 is 640, which differs from 641, so
            // the call fails, while 640 passes.
            if (((Bayer16.Width / 2) * 2) != Bayer16.Width)
            {
                LastError = "图片宽度必须为2的倍数";
                return false;
            }

            // Height is halved with integer division too, so a 7-row input gives 3-row planes.
            int New_width = Bayer16.Width / 2;
            int New_height = Bayer16.Height / 2;

            Red = new Bitmap(New_width, New_height, Bayer16.PixelFormat);
            Green = new Bitmap(New_width, New_height, Bayer16.PixelFormat);
            Blue = new Bitmap(New_width, New_height, Bayer16.PixelFormat);
            Bright = new Bitmap(New_width, New_height, Bayer16.PixelFormat);

            // Lock the bitmap's bits.  
            BitmapData Bayer16_data = Bayer16.LockBits(new Rectangle(0, 0, Bayer16.Width, Bayer16.Height),
                ImageLockMode.ReadWrite, Bayer16.PixelFormat);

            // All four planes have the same size and format, so R_data.Stride below stands for
            // every destination stride.
            BitmapData R_data = Red.LockBits(new Rectangle(0, 0, Red.Width, Red.Height),
                ImageLockMode.ReadWrite, Red.PixelFormat);
            BitmapData G_data = Green.LockBits(new Rectangle(0, 0, Green.Width, Green.Height),
                ImageLockMode.ReadWrite, Green.PixelFormat);
            BitmapData B_data = Blue.LockBits(new Rectangle(0, 0, Blue.Width, Blue.Height),
                ImageLockMode.ReadWrite, Blue.PixelFormat);
            BitmapData Y_data = Bright.LockBits(new Rectangle(0, 0, Bright.Width, Bright.Height),
                ImageLockMode.ReadWrite, Bright.PixelFormat);

            // Two strides are passed, because the half-size planes have shorter rows than the
            // source; a 640-pixel source row takes 1280 bytes, while each 320-pixel plane row
            // takes 640.
            Bayer2RGBYDirectly(Bayer16_data.Scan0,
                R_data.Scan0,
                G_data.Scan0,
                B_data.Scan0,
                Y_data.Scan0,
                Bayer16_data.Width,
                Bayer16_data.Stride,
                R_data.Stride,
                Bayer16_data.Height,
                (Int32)BayerType);

            Red.UnlockBits(R_data);
            Green.UnlockBits(G_data);
            Blue.UnlockBits(B_data);
            Bright.UnlockBits(Y_data);
            Bayer16.UnlockBits(Bayer16_data);
            return true;
        }

        /// <summary>
        /// Converts a 16-bit Bayer image into a new 24-bit RGB bitmap of the same size, which the
        /// caller owns and must dispose.
        /// </summary>
        public static bool Bayer2Bmp24(
            Bitmap Bayer16,
            BayerType BayerType,
            out Bitmap Bmp)
        {
            Bmp = null;
            if (Bayer16.PixelFormat != PixelFormat.Format16bppGrayScale)
            {
                LastError = "图片不是16位图片";
                return false;
            }

            // Bmp is created after the format check, so on failure the out stays null and nothing
            // needs disposing.
            Bmp = new Bitmap(Bayer16.Width, Bayer16.Height, PixelFormat.Format24bppRgb);

            // Lock the bitmap's bits.  
            BitmapData Bayer16_data = Bayer16.LockBits(new Rectangle(0, 0, Bayer16.Width, Bayer16.Height),
                ImageLockMode.ReadWrite, Bayer16.PixelFormat);

            BitmapData Bmp_data = Bmp.LockBits(new Rectangle(0, 0, Bmp.Width, Bmp.Height),
                ImageLockMode.ReadWrite, Bmp.PixelFormat);

            // Only the Bayer stride is passed; the destination's 24-bit row layout, 3 bytes per
            // pixel padded to 4-byte rows, is left to the native code.
            Bayer2DIB(Bayer16_data.Scan0,
                Bmp_data.Scan0,
                Bayer16_data.Width,
                Bayer16_data.Stride,
                Bayer16_data.Height,
                (Int32)BayerType);

            // Unlocking Bmp commits the written pixels; Bayer16 was only read, but it is unlocked
            // as well so the caller can use it again.
            Bmp.UnlockBits(Bmp_data);
            Bayer16.UnlockBits(Bayer16_data);

            return true;
        }
    }
}
