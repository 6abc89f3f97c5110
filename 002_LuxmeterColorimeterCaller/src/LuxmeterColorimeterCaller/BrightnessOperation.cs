/*
 * Wraps native brightness routines for 16-bit grayscale images and for pixel-to-lux conversion.
 * The three vignetting schemes each come as a pair. A Build method turns sample points or a
 * brightness grid into calibration data, and the matching correct method locks a
 * Format16bppGrayScale bitmap and passes its pixel buffer, stride and size to the native side,
 * which changes the pixels in place. Other methods subtract a scaled black frame or apply a grid
 * of offsets. Failures return false and leave a message in the static LastError. The base exposure
 * saved by setPixLuxPairs is shared state that adjustLux reads on every call.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace LuxmeterColorimeterCaller
{

    /// <summary>
    /// Every member is static, so calibration results live only in the arrays callers keep and pass
    /// back in.
    /// </summary>
    public class BrightnessOperation
    {
        [DllImport("LuxmeterColorimeter.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void CorrectBrightness(IntPtr puchGray16, IntPtr puchGray16Black, int nWidth, int nStride, int nHeight, float fBlackRatio);

        [DllImport("LuxmeterColorimeter.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern float assessDarkenRatio(int nPicWidth, int nPicHeight, float fCenterBrightness, IntPtr pnX, IntPtr pnY, IntPtr pfBrightness, int nDataGroupNum, float[] pfDarkenRatio6f);

        [DllImport("LuxmeterColorimeter.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern float assessDarkenRatio2(int nPicWidth, int nPicHeight, int[] pnX, int[] pnY, float[] pfBrightness, int nDataGroupNum, double[] pfDarkenRatio12);

        [DllImport("LuxmeterColorimeter.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void DarkenCorrect(IntPtr puchGray16, int nWidth, int nStride, int nHeight, float[] pfDarkenRatio6f);

        [DllImport("LuxmeterColorimeter.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void DarkenCorrect2(IntPtr puchGray16, int nWidth, int nStride, int nHeight, double[] pfDarkenRatio12);

        [DllImport("LuxmeterColorimeter.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void BuildDarkenCorrect3(float[] pfGridValue, int nGridCol, int nGridRow, ref float Average);

        [DllImport("LuxmeterColorimeter.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void DarkenCorrect3(IntPtr puchGray16, int nWidth, int nStride, int nHeight, float[] pfGridValue, int nGridCol, int nGridRow);

        [DllImport("LuxmeterColorimeter.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void correctBrightnessGrid(IntPtr puchGray16, int nWidth, int nStride, int nHeight, int[] pnGridOffset, int nGridCol, int nGridRow);

        /// <summary>
        /// EntryPoint maps the native Pix2Lux export to Pix2LuxDll, so the public managed wrapper
        /// can keep the name Pix2Lux without clashing with the import.
        /// </summary>
        [DllImport("LuxmeterColorimeter.dll", EntryPoint = "Pix2Lux", CallingConvention = CallingConvention.Cdecl)]
        protected static extern float Pix2LuxDll(float fPixVal);

        [DllImport("LuxmeterColorimeter.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void setPixLuxPairs(IntPtr pfPixValues, IntPtr pfLuxValues, int nValuePairNum);

        /// <summary>
        /// Written only on failure paths and never cleared on success, so it is meaningful only
        /// right after a call has returned false.
        /// </summary>
        public static string LastError { get; set; } = "";

        /// <summary>
        /// Base exposure set by setPixLuxPairs (here or in BrightnessOperationWithSpectrum) and used
        /// by adjustLux for every later conversion; it is process-wide static state.
        /// </summary>
        internal static float m_BaseExposure = 1;
        private static PointF[] m_ExposureDiff = new PointF[]{ };

        public static float BuildDarkenCorrectSimple(int PicWidth, int PicHeight, float CenterBrightness, LuxInfo[] LuxInfos, out float[] DarkenRatio)
        {
            // Six values with the centre at the image middle, e.g. 640x480 gives
            // {1,0,0,0,320,240}; this array is what assessDarkenRatio receives as its six-float
            // ratio buffer.
            DarkenRatio = new float[] { 1, 0, 0, 0 , PicWidth / 2f, PicHeight / 2f};    // 无数据的情况下，暗角矫正用的数据

            // The native call takes X, Y and brightness as three separate buffers, so the LuxInfo
            // records are split into parallel arrays; brightness is narrowed to float.
            int[] dPictures_X = new int[LuxInfos.Length];
            int[] dPictures_Y = new int[LuxInfos.Length];
            float[] dBrightness = new float[LuxInfos.Length];
            for (int i = 0; i < LuxInfos.Length; i++)
            {
                dPictures_X[i] = LuxInfos[i].Position.X;
                dPictures_Y[i] = LuxInfos[i].Position.Y;
                dBrightness[i] = (float)LuxInfos[i].Brightness;
            }
            unsafe
            {
                // The fixed blocks pin the arrays so the garbage collector cannot move them while
                // native code reads through the raw pointers. Taking &array[0] needs at least one
                // element, so LuxInfos must not be empty.
                fixed (int* pX = &dPictures_X[0])
                {
                    fixed (int* pY = &dPictures_Y[0])
                    {
                        fixed (float* pBrightness = &dBrightness[0])
                        {
                            return assessDarkenRatio(PicWidth, PicHeight, CenterBrightness, new IntPtr(pX), new IntPtr(pY), new IntPtr(pBrightness), LuxInfos.Length, DarkenRatio); // 样本图像的中心亮度（除以样本图像的曝光）
                        }
                    }
                }
            }
        }

        public static bool DarkenCorrectSimple(Bitmap Gray16, float[] DarkenRatio)
        {
            // The format is checked before locking because the native routines are handed raw
            // 16-bit pixel memory.
            if (Gray16.PixelFormat != System.Drawing.Imaging.PixelFormat.Format16bppGrayScale)
            {
                LastError = "图片不是16位灰度图片";
                return false;
            }

            // 锁定暗角亮度
            BitmapData bitmapData1 = Gray16.LockBits(new Rectangle(0, 0, Gray16.Width, Gray16.Height),
                       ImageLockMode.ReadWrite, Gray16.PixelFormat);

            // Stride is passed alongside width because GDI+ pads each row to a multiple of 4
            // bytes. For example, 1001 pixels at 2 bytes each is 2002 bytes, but the stride is
            // 2004.
            DarkenCorrect(bitmapData1.Scan0, bitmapData1.Width, bitmapData1.Stride, bitmapData1.Height, DarkenRatio);

            // Unlocking writes the native changes back into the bitmap; until then the bitmap
            // stays locked.
            Gray16.UnlockBits(bitmapData1);
            return true;
        }

        public static float BuildDarkenCorrect(int PicWidth, int PicHeight, LuxInfo[] LuxInfos, out double[] DarkenRatio12)
        {
            int[] dPictures_X = new int[LuxInfos.Length];
            int[] dPictures_Y = new int[LuxInfos.Length];
            float[] dBrightness = new float[LuxInfos.Length];
            for (int i = 0; i < LuxInfos.Length; i++)
            {
                dPictures_X[i] = LuxInfos[i].Position.X;
                dPictures_Y[i] = LuxInfos[i].Position.Y;
                dBrightness[i] = (float)LuxInfos[i].Brightness;
            }
            // Twelve doubles are preallocated because the native side fills a fixed twelve-value
            // result and cannot size the array itself.
            DarkenRatio12 = new double[12];
            // Unlike the simple variant, the arrays are passed directly and the interop marshaller
            // pins these blittable arrays for the call, so no fixed blocks are needed.
            return assessDarkenRatio2(PicWidth, PicHeight, dPictures_X, dPictures_Y, dBrightness, LuxInfos.Length, DarkenRatio12); // 样本图像的中心亮度（除以样本图像的曝光）
        }

        public static bool DarkenCorrect(Bitmap Gray16, double[] DarkenRatio12)
        {
            if (Gray16.PixelFormat != System.Drawing.Imaging.PixelFormat.Format16bppGrayScale)
            {
                LastError = "图片不是16位灰度图片";
                return false;
            }

            // 锁定暗角亮度
            BitmapData bitmapData1 = Gray16.LockBits(new Rectangle(0, 0, Gray16.Width, Gray16.Height),
                       ImageLockMode.ReadWrite, Gray16.PixelFormat);

            DarkenCorrect2(bitmapData1.Scan0, bitmapData1.Width, bitmapData1.Stride, bitmapData1.Height, DarkenRatio12);

            Gray16.UnlockBits(bitmapData1);
            return true;
        }

        public static void BuildDarkenCorrectExt(float[] BrightnessGrid, int GridCol, int GridRow, out float[] DarkenInfoGrid, out float BaseBrightness)
        {
            // GridCol*GridRow cells plus two trailing slots that record the grid size, so the
            // array is self-describing for DarkenCorrectExt.
            DarkenInfoGrid = new float[GridCol * GridRow + 2];  // 用户计算的数据异常暗角的数据点
            // BrightnessGrid may not be longer than GridCol*GridRow+2, or this copy throws.
            for (int i = 0; i < BrightnessGrid.Length; i++)
            {
                DarkenInfoGrid[i] = BrightnessGrid[i];
            }
            float fBaseBrightness = 0;
            // The grid array is handed over in place, and the base brightness comes back through
            // the ref argument.
            BuildDarkenCorrect3(DarkenInfoGrid, GridCol, GridRow, ref fBaseBrightness);
            BaseBrightness = fBaseBrightness;
            // Storing size+0.5 means the (int) truncation in DarkenCorrectExt recovers the exact
            // count. An 8x6 grid gives 50 floats, with 8.5 at index 48 and 6.5 at index 49.
            DarkenInfoGrid[GridCol * GridRow + 0] = ((float)GridCol + 0.5f);
            DarkenInfoGrid[GridCol * GridRow + 1] = ((float)GridRow + 0.5f);
        }

        public static bool DarkenCorrectExt(Bitmap Gray16, float[] DarkenInfoGrid)
        {
            // Fewer than three entries cannot hold the two-slot size trailer plus a cell, and the
            // reads of Length-2 and Length-1 below would be out of range.
            if (DarkenInfoGrid.Length < 3)
            {
                LastError = "暗角标定信息长度错误";
                return false;
            }

            if (Gray16.PixelFormat != System.Drawing.Imaging.PixelFormat.Format16bppGrayScale)
            {
                LastError = "图片不是16位灰度图片";
                return false;
            }
            // Truncation turns the stored 8.5 and 6.5 back into 8 and 6.
            int nGridCol = (int)DarkenInfoGrid[DarkenInfoGrid.Length - 2];
            int nGridRow = (int)DarkenInfoGrid[DarkenInfoGrid.Length - 1];

            // The length must match the trailer exactly: 8 and 6 require 50 entries. A grid from
            // another calibration size is rejected here.
            if (DarkenInfoGrid.Length != nGridCol * nGridRow + 2)
            {
                LastError = "暗角标定信息长度错误";
                return false;
            }
            
            // 锁定暗角亮度
            BitmapData bitmapData1 = Gray16.LockBits(new Rectangle(0, 0, Gray16.Width, Gray16.Height),
                       ImageLockMode.ReadWrite, Gray16.PixelFormat);
            DarkenCorrect3(bitmapData1.Scan0, bitmapData1.Width, bitmapData1.Stride, bitmapData1.Height, DarkenInfoGrid, nGridCol, nGridRow);
            Gray16.UnlockBits(bitmapData1);
            return true;
        }
        
        // 帧差法，去除快速曝光后的高亮干扰像素
        public static bool removeBrightPix(Bitmap Gray16, Bitmap Gray16Black, float CurExpDivBlackExp)
        {
            // Both frames must be 16-bit grayscale, because both raw buffers go to native code.
            if (Gray16.PixelFormat != System.Drawing.Imaging.PixelFormat.Format16bppGrayScale ||
                Gray16Black.PixelFormat != System.Drawing.Imaging.PixelFormat.Format16bppGrayScale)
            {
                LastError = "图片不是16位灰度图片";
                return false;
            }

            if (Gray16.Width != Gray16Black.Width ||
                Gray16.Height != Gray16Black.Height)
            {
                LastError = "图片Gray16和图片Gray16Black的尺寸必须相同";
                return false;
            }

            // 锁定亮度
            BitmapData bitmapData1 = Gray16.LockBits(new Rectangle(0, 0, Gray16.Width, Gray16.Height),
                       ImageLockMode.ReadWrite, Gray16.PixelFormat);
            // 锁定黑图的亮度
            BitmapData bitmapData2 = Gray16Black.LockBits(new Rectangle(0, 0, Gray16Black.Width, Gray16Black.Height),
                       ImageLockMode.ReadWrite, Gray16Black.PixelFormat);

            // Only the first image's stride is passed, so both buffers must share one row layout;
            // the equal size and format checks above guarantee that. CurExpDivBlackExp is the
            // current exposure divided by the black frame's exposure.
            CorrectBrightness(bitmapData1.Scan0, bitmapData2.Scan0, bitmapData1.Width, bitmapData1.Stride, bitmapData1.Height, CurExpDivBlackExp);

            Gray16.UnlockBits(bitmapData1);
            // Both bitmaps are unlocked so that they can be locked again later.
            Gray16Black.UnlockBits(bitmapData2);

            return true;
        }

        // 亮度修正
        public static bool correctBrightnessGrid(Bitmap Gray16, int[] BrightnessGrid, int GridCol, int GridRow)
        {
            if (Gray16.PixelFormat != System.Drawing.Imaging.PixelFormat.Format16bppGrayScale)
            {
                LastError = "图片不是16位灰度图片";
                return false;
            }

            // 锁定暗角亮度
            BitmapData bitmapData1 = Gray16.LockBits(new Rectangle(0, 0, Gray16.Width, Gray16.Height),
                       ImageLockMode.ReadWrite, Gray16.PixelFormat);

            // Passing Scan0 as an IntPtr selects the native import rather than this Bitmap
            // overload or the BitmapData overload of the same name.
            correctBrightnessGrid(bitmapData1.Scan0, bitmapData1.Width, bitmapData1.Stride, bitmapData1.Height, BrightnessGrid, GridCol, GridRow);

            Gray16.UnlockBits(bitmapData1);
            return true;
        }

        // 亮度修正
        public static bool correctBrightnessGrid(BitmapData Gray16, int[] BrightnessGrid, int GridCol, int GridRow)
        {
            // This overload works on an already locked buffer: the caller must have locked it with
            // write access and must unlock it afterwards.
            if (Gray16.PixelFormat != System.Drawing.Imaging.PixelFormat.Format16bppGrayScale)
            {
                LastError = "图片不是16位灰度图片";
                return false;
            }

            correctBrightnessGrid(Gray16.Scan0, Gray16.Width, Gray16.Stride, Gray16.Height, BrightnessGrid, GridCol, GridRow);
            return true;
        }

        // 设置像素亮度-亮度转换曲线，最多100点；基准曝光
        public static void setPixLuxPairs(PixLux[] PixLuxPairs, float BaseExposure)
        {
            // The base exposure is stored before the empty check, so an empty pair list still
            // updates what adjustLux uses.
            m_BaseExposure = BaseExposure;

            // An empty list returns early, which also avoids &PixValues[0] on a zero-length array,
            // where it would throw.
            if (PixLuxPairs.Length == 0)   return;

            // Pairs are split into two parallel float arrays because the native call takes
            // separate pixel and lux buffers plus one shared count.
            float[] PixValues = new float[PixLuxPairs.Length];
            float[] LuxValues = new float[PixLuxPairs.Length];

            for (int i = 0; i < PixLuxPairs.Length; i++)
            {
                PixValues[i] = PixLuxPairs[i].PixVal;
                LuxValues[i] = PixLuxPairs[i].LuxVal;
            }

            unsafe
            {
                fixed (float* p1 = &PixValues[0])
                {
                    fixed (float* p2 = &LuxValues[0])
                    {
                        setPixLuxPairs(new IntPtr(p1), new IntPtr(p2), PixLuxPairs.Length);
                    }
                }
            }
        }

        // 亮度换算，根据当前曝光
        public static void adjustLux(ref float Lux, float Exposure)
        {
            // Scales by base over current exposure. With base 10, exposure 20 and Lux 300, the
            // result is 150. A zero Exposure gives infinity or NaN in float arithmetic rather than
            // an exception.
            Lux = Lux * m_BaseExposure / Exposure;
        }

        // 像素亮度换算为标准值，其中像素亮度为修正值
        public static float Pix2Lux(float fPixVal)
        {
            // Forwards the value to the native export and returns its result unchanged.
            return Pix2LuxDll(fPixVal);
        }
    }
}
