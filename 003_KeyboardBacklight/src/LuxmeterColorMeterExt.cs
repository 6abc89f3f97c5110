/*
 * Exposes native LuxmeterColorimeter.dll routines as extension methods on bitmap data: the
 * overexposure flag, a standard light's brightness with its position, and the average brightness
 * in a circle. Each wrapper passes the bitmap's buffer pointer, width, stride and height straight
 * to the native call. A spectrum array is converted into parallel wavelength and intensity arrays,
 * which feed the vignetting correction that rounds a pixel value and delegates to
 * BrightnessOperationWithSpectrum.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using KeyboardBacklight.Modules;
using SysaLix.Imaging;
using SysaLix.Service;
using LuxmeterColorimeterCaller;

namespace KeyboardBacklight
{
    internal static class LuxmeterColorMeterExt
    {
        [DllImport("LuxmeterColorimeter.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern float getStandardLightBrightness(nint puchGray16, int nWidth, int nStride, int nHeight, ref int pnX, ref int pnY);
        [DllImport("LuxmeterColorimeter.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        internal static extern bool Overexposed(nint puchGray16, int nWidth, int nStride, int nHeight);
        [DllImport("LuxmeterColorimeter.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern int getAverageBrightnessInCircle(nint puchGray16, int nWidth, int nStride, int nHeight, int nCenX, int nCenY, int nRadius);

        public static bool Overexposed(this IBitmapData bitmapData)
        {
            return Overexposed(bitmapData.Scan0, bitmapData.Width, bitmapData.Stride, bitmapData.Height);
        }

        /// <summary>
        /// Unlike the circle overload, this one does no null, disposal or format check before
        /// calling native code.
        /// </summary>
        public static bool GetStandardLightBrightness(this IBitmapData bitmapData, out LuxInfo luxInfo)
        {
            luxInfo = default;
            int x = default, y = default;
            luxInfo.Brightness = getStandardLightBrightness(bitmapData.Scan0, bitmapData.Width, bitmapData.Stride,
                bitmapData.Height, ref x, ref y);
            luxInfo.Position.X = x;
            luxInfo.Position.Y = y;
            // Both coordinates start at zero and are overwritten by the native call; success needs
            // both non-negative, e.g. (-1, 40) returns false although Brightness is still filled.
            return x > -1 && y > -1;
        }

        public static bool GetStandardLightBrightness(this IBitmapData bitmapData,
            PointF center,
            float radius,
            out float brightness)
        {
            // Null, disposed or non-Gray16 data returns false with brightness -1 and never reaches
            // native code.
            if (bitmapData is null || bitmapData.IsDisposed || bitmapData.PixelFormat != KnownFormat.Gray16)
            {
                brightness = -1;
                return false;
            }

            // Center and radius are truncated toward zero, e.g. center (10.7, 3.2) with radius 4.9
            // becomes (10, 3) with radius 4.
            brightness = getAverageBrightnessInCircle(bitmapData.Scan0, bitmapData.Width, bitmapData.Stride,
                bitmapData.Height, (int)center.X, (int)center.Y, (int)radius);
            return true;
        }

        /// <summary>
        /// A spectrum in 002's form; null gives an empty one.
        /// </summary>
        public static BrightnessOperationWithSpectrum.SpectrumInfo ToSpectrumInfo(this WaveData[] spectrum)
        {
            spectrum ??= new WaveData[0];
            // Both arrays come from the same sequence, so index i of WaveLen and Intensity
            // describe the same sample.
            return new BrightnessOperationWithSpectrum.SpectrumInfo
            {
                WaveLen = spectrum.Select(d => (int)d.WaveLen).ToArray(),
                Intensity = spectrum.Select(d => (float)d.Intensity).ToArray()
            };
        }

        /// <summary>
        /// A pixel value at a position with the vignetting divided out: the lights' models are
        /// weighted by the spectrum at their wavelengths, or averaged when the spectrum has none.
        /// </summary>
        public static float DarkenCorrect(float pixelValue, PointF position, SizeF imageSize,
            BrightnessOperationWithSpectrum.DarkenInfo[] infos, BrightnessOperationWithSpectrum.SpectrumInfo spectrum)
        {
            // Rounds half up for non-negative values, e.g. 12.5 becomes 13 and 12.4 becomes 12;
            // the corrected int is returned as float.
            var value = (int)(pixelValue + 0.5f);
            // Position and size are rounded to integers, and an empty efficiency table is passed
            // as the spectrum response.
            BrightnessOperationWithSpectrum.DarkenCorrect(ref value, Point.Round(position), Size.Round(imageSize), infos, spectrum,
                new BrightnessOperationWithSpectrum.SpectrumResponse { Efficiency = new Dictionary<int, float>() });
            return value;
        }
    }
}
