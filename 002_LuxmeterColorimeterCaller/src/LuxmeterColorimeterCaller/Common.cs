/*
 * Wraps the native LuxmeterColorimeter library for 16-bit grayscale image operations and colour
 * calibration. The image methods follow one pattern: check for Format16bppGrayScale, lock the
 * whole bitmap, hand Scan0, width, stride and height to a native export, then call UnlockBits so
 * in-place changes land in the bitmap. They report a Boolean and leave failure text in the static
 * LastError. The colour methods convert CIE xyY to XYZ or flatten struct arrays into interleaved
 * float buffers, pin them with fixed, and pass them to native calibration calls. The adjust
 * methods take only the colour values, so any correction they apply comes from state kept inside
 * the native library.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;

namespace LuxmeterColorimeterCaller
{
    /// <summary>
    /// LastError here is separate from ArithmForGray.LastError and follows the same rule: it is
    /// written only on failure and never cleared.
    /// </summary>
    public class Common
    {
        //错误信息
        public static string LastError { get; set; } = "";

        /// <summary>
        /// Image entries take the pixel pointer, then width in pixels, stride in bytes per row from
        /// LockBits, and height, in that order.
        /// </summary>
        [DllImport("LuxmeterColorimeter.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void removeBlackLevel(IntPtr puchGray16,int nWidth, int nStride, int nHeight, int nBlackLevel);

        [DllImport("LuxmeterColorimeter.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern int getBlackLevel(IntPtr puchGray16,int nWidth, int nStride, int nHeight);

        [DllImport("LuxmeterColorimeter.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void setCalibrationColor(IntPtr pfxyY_RGB,IntPtr pfRGB_RGB, int nNum);

        [DllImport("LuxmeterColorimeter.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void Gray12ToGray16(IntPtr puchGray12, int nWidth, int nStride, int nHeight);

        [DllImport("LuxmeterColorimeter.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void getCIExyY(float R, float G, float B,ref float x, ref float y,ref float Y);

        /// <summary>
        /// MarshalAs I1 reads the native return as a one-byte boolean rather than the default
        /// four-byte Win32 BOOL. The same applies to the two declarations below.
        /// </summary>
        [DllImport("LuxmeterColorimeter.dll", CallingConvention = CallingConvention.Cdecl)]
        [return:MarshalAs(UnmanagedType.I1)]
        protected static extern Boolean setCalibrationColorCIExy(IntPtr pfxyDetect, IntPtr pfxyReal, int nNum);

        [DllImport("LuxmeterColorimeter.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        protected static extern Boolean setCalibrationColorCIEXYZ(IntPtr pfXYZDetect, IntPtr pfXYZReal, int nNum);

        [DllImport("LuxmeterColorimeter.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void adjustCIExy(ref float x, ref float y);

        [DllImport("LuxmeterColorimeter.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void adjustCIEXYZ(ref float X, ref float Y, ref float Z);

        [DllImport("LuxmeterColorimeter.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        protected static extern Boolean Overexposed(IntPtr puchGray16, int nWidth, int nStride, int nHeight);

        [DllImport("LuxmeterColorimeter.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern float getSaturation(IntPtr puchGray16, int nWidth, int nStride, int nHeight, float fAreaRatio);

        /// <summary>
        /// EntryPoint binds these externs to the native names while their C# names carry a Dll
        /// suffix, which leaves the plain names free for the Bitmap wrappers.
        /// </summary>
        [DllImport("LuxmeterColorimeter.dll", EntryPoint = "getMaxBrightness", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void getMaxBrightnessDll(IntPtr puchGray16, int nWidth, int nStride, int nHeight, ref int nMaxBrightness);

        [DllImport("LuxmeterColorimeter.dll", EntryPoint = "scaleBrightness", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void scaleBrightnessDll(IntPtr puchGray16, int nWidth, int nStride, int nHeight, float fRatio);

        [DllImport("LuxmeterColorimeter.dll", EntryPoint = "GaussianBlur", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void GaussianBlurDll(IntPtr puchGray16, int nWidth, int nStride, int nHeight, float fSigma);

        [DllImport("LuxmeterColorimeter.dll", EntryPoint = "AverageBlur", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void AverageBlurDll(IntPtr puchGray16, int nWidth, int nStride, int nHeight, int nRadius);

        /// <summary>
        /// Destination buffer and geometry come first, then source buffer and geometry, then the
        /// level count.
        /// </summary>
        [DllImport("LuxmeterColorimeter.dll", EntryPoint = "scaleSmallDeg", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void scaleSmallDegDll(IntPtr puchGray16Dst, int nWidthDst, int nStrideDst, int nHeightDst, IntPtr puchGray16Src,
    int nWidthSrc, int nStrideSrc, int nHeightSrc, int nDeg);

        [DllImport("LuxmeterColorimeter.dll", EntryPoint = "scaleSmallDegSum", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void scaleSmallDegSumDll(IntPtr puchGray16Dst, int nWidthDst, int nStrideDst, int nHeightDst, IntPtr puchGray16Src,
                int nWidthSrc, int nStrideSrc, int nHeightSrc, int nDeg);

        //UI界面也使用该功能，UI界面在非UI线程下收到图片分两个部分使用，1：快速查看图片，2图片的详细处理部分，目前不知道这样的方式是否会导致
        //原图片出现异常。出现异常的原因通常是因为调用黑电平等操作后将摄像机传入的原始图片覆盖了，此时显示时收到异常代码进行处理。
        public static bool AverageBlur(Bitmap Gray16, int nRadius)
        {
            // This test runs before the format check, so a radius below 1 returns true and leaves
            // any bitmap untouched, whatever its format.
            if (nRadius < 1)
            {
                return true; //半径小于1时不做模糊，图片保持不变
            }
            if (Gray16.PixelFormat != PixelFormat.Format16bppGrayScale)
            {
                LastError = "图片不是16位图片";
                return false;
            }
            //创建从指定区域读取的BitmapData对象，
            BitmapData Gray16Rawdata = Gray16.LockBits(new Rectangle(0, 0, Gray16.Width, Gray16.Height), ImageLockMode.ReadWrite, Gray16.PixelFormat);

            // The blur runs in place on the locked buffer, and UnlockBits writes it back into
            // Gray16.
            AverageBlurDll(Gray16Rawdata.Scan0, Gray16Rawdata.Width, Gray16Rawdata.Stride, Gray16Rawdata.Height, nRadius);

            //解锁位图对象，将新的内存中的图片放回Gray16对象中。
            Gray16.UnlockBits(Gray16Rawdata);
            return true;
        }

        public static bool GaussianBlur(Bitmap Gray16, float fSigma)
        {
            if (Gray16.PixelFormat != PixelFormat.Format16bppGrayScale)
            {
                LastError = "图片不是16位图片";
                return false;
            }

            //创建从指定区域读取的BitmapData对象，
            BitmapData Gray16Rawdata = Gray16.LockBits(new Rectangle(0, 0, Gray16.Width, Gray16.Height), ImageLockMode.ReadWrite, Gray16.PixelFormat);

            // fSigma is forwarded exactly as given.
            GaussianBlurDll(Gray16Rawdata.Scan0, Gray16Rawdata.Width, Gray16Rawdata.Stride, Gray16Rawdata.Height, fSigma);

            //解锁位图对象，将新的内存中的图片放回Gray16对象中。
            Gray16.UnlockBits(Gray16Rawdata);
            return true;
        }

        public static bool scaleSmallDeg(Bitmap Gray16, out Bitmap Result, int nDeg)
        {
            Result = null;
            // Result is already null here, so a level below 1 reports success with a null bitmap,
            // and callers must handle that.
            if (nDeg < 1)
            {
                return true;
            }
            if (Gray16.PixelFormat != PixelFormat.Format16bppGrayScale)
            {
                LastError = "图片不是16位图片";
                return false;
            }
            // Each level halves both sides and drops any remainder, so 1001x600 with nDeg 2 gives
            // 250x150. C# shifts on int use only the low five bits of the count, so an nDeg of 32
            // shifts by 0.
            int DstWidth = Gray16.Width >> nDeg;
            int DstHeight = Gray16.Height >> nDeg;
            // For example, a 640-pixel side with nDeg 10 shifts to 0 and is rejected before any
            // bitmap is created.
            if (DstWidth < 1 || DstHeight < 1)
            {
                LastError = "图片缩小超过极限";
                return false;
            }
            // New bitmap owned by the caller once the method returns true.
            Result = new Bitmap(DstWidth, DstHeight, PixelFormat.Format16bppGrayScale);
            //创建从指定区域读取的BitmapData对象，
            BitmapData Gray16Src = Gray16.LockBits(new Rectangle(0, 0, Gray16.Width, Gray16.Height), ImageLockMode.ReadWrite, Gray16.PixelFormat);
            // Source and Result are locked together; they are always different objects because
            // Result was just created.
            BitmapData dstdata = Result.LockBits(new Rectangle(0, 0, Result.Width, Result.Height), ImageLockMode.ReadWrite, Result.PixelFormat);
            //高速缩小
            scaleSmallDegDll(dstdata.Scan0, dstdata.Width, dstdata.Stride, dstdata.Height, Gray16Src.Scan0,
                Gray16Src.Width, Gray16Src.Stride, Gray16Src.Height, nDeg);

            //解锁位图对象，将新的内存中的图片放回Gray16对象中。
            Gray16.UnlockBits(Gray16Src);
            Result.UnlockBits(dstdata);
            return true;
        }

        public static bool scaleSmallDegSum(Bitmap Gray16, out Bitmap Result, int nDeg)
        {
            Result = null;
            if (nDeg < 1)
            {
                return true;
            }
            if (Gray16.PixelFormat != PixelFormat.Format16bppGrayScale)
            {
                LastError = "图片不是16位图片";
                return false;
            }
            // Same sizing, null-result and limit rules as scaleSmallDeg; only the native entry
            // differs.
            int DstWidth = Gray16.Width >> nDeg;
            int DstHeight = Gray16.Height >> nDeg;
            if (DstWidth < 1 || DstHeight < 1)
            {
                LastError = "图片缩小超过极限";
                return false;
            }
            Result = new Bitmap(DstWidth, DstHeight, PixelFormat.Format16bppGrayScale);
            //创建从指定区域读取的BitmapData对象，
            BitmapData Gray16Src = Gray16.LockBits(new Rectangle(0, 0, Gray16.Width, Gray16.Height), ImageLockMode.ReadWrite, Gray16.PixelFormat);
            BitmapData dstData = Result.LockBits(new Rectangle(0, 0, Result.Width, Result.Height), ImageLockMode.ReadWrite, Result.PixelFormat);
            //高速缩小
            scaleSmallDegSumDll(dstData.Scan0, dstData.Width, dstData.Stride, dstData.Height, Gray16Src.Scan0,
                Gray16Src.Width, Gray16Src.Stride, Gray16Src.Height, nDeg);

            //解锁位图对象，将新的内存中的图片放回Gray16对象中。
            Gray16.UnlockBits(Gray16Src);
            Result.UnlockBits(dstData);
            return true;
        }

        public static bool getMaxBrightness(Bitmap Gray16,out int MaxBrightness)
        {
            // Assigning 0 is also what allows the out parameter to be passed by ref to native,
            // since C# requires it to be assigned first.
            MaxBrightness = 0;
            if (Gray16.PixelFormat != PixelFormat.Format16bppGrayScale)
            {
                LastError = "图片不是16位图片";
                return false;
            }
            //创建从指定区域读取的BitmapData对象，
            BitmapData Gray16Rawdata = Gray16.LockBits(new Rectangle(0, 0, Gray16.Width, Gray16.Height), ImageLockMode.ReadWrite, Gray16.PixelFormat);

            // Native writes the maximum straight into MaxBrightness through ref.
            getMaxBrightnessDll(Gray16Rawdata.Scan0, Gray16Rawdata.Width, Gray16Rawdata.Stride, Gray16Rawdata.Height, ref MaxBrightness);

            //解锁位图对象，将新的内存中的图片放回Gray16对象中。
            Gray16.UnlockBits(Gray16Rawdata);
            return true;
        }

        public static bool scaleBrightness(Bitmap Gray16, float Ratio)
        {
            if (Gray16.PixelFormat != PixelFormat.Format16bppGrayScale)
            {
                LastError = "图片不是16位图片";
                return false;
            }
            //创建从指定区域读取的BitmapData对象，
            BitmapData Gray16Rawdata = Gray16.LockBits(new Rectangle(0, 0, Gray16.Width, Gray16.Height), ImageLockMode.ReadWrite, Gray16.PixelFormat);

            // Every pixel is rescaled in place by Ratio and written back on unlock.
            scaleBrightnessDll(Gray16Rawdata.Scan0, Gray16Rawdata.Width, Gray16Rawdata.Stride, Gray16Rawdata.Height, Ratio);

            //解锁位图对象，将新的内存中的图片放回Gray16对象中。
            Gray16.UnlockBits(Gray16Rawdata);
            return true;
        }


        public static Boolean Overexposed(Bitmap Gray16)
        {
            // False is returned both for a wrong format and for a native false, so false alone
            // does not say which happened.
            if (Gray16.PixelFormat != PixelFormat.Format16bppGrayScale)
            {
                LastError = "图片不是16位图片";
                return false;
            }
            //创建从指定区域读取的BitmapData对象，
            BitmapData Gray16Rawdata = Gray16.LockBits(new Rectangle(0, 0, Gray16.Width, Gray16.Height), ImageLockMode.ReadWrite, Gray16.PixelFormat);

            bool bOver = Overexposed(Gray16Rawdata.Scan0, Gray16Rawdata.Width, Gray16Rawdata.Stride, Gray16Rawdata.Height);

            //解锁位图对象，将新的内存中的图片放回Gray16对象中。
            Gray16.UnlockBits(Gray16Rawdata);
            return bOver;
        }

        public static Boolean getSaturation(Bitmap Gray16, float AreaRatio,out float Saturation)
        {
            Saturation = 0;
            if (Gray16.PixelFormat != PixelFormat.Format16bppGrayScale)
            {
                LastError = "图片不是16位图片";
                return false;
            }
            //创建从指定区域读取的BitmapData对象，
            BitmapData Gray16Rawdata = Gray16.LockBits(new Rectangle(0, 0, Gray16.Width, Gray16.Height), ImageLockMode.ReadWrite, Gray16.PixelFormat);

            // AreaRatio is forwarded unchanged, and the native float result is stored in
            // Saturation.
            Saturation = getSaturation(Gray16Rawdata.Scan0, Gray16Rawdata.Width, Gray16Rawdata.Stride, Gray16Rawdata.Height, AreaRatio);

            //解锁位图对象，将新的内存中的图片放回Gray16对象中。
            Gray16.UnlockBits(Gray16Rawdata);
            return true;
        }

        public static bool Gray12ToGray16(Bitmap Gray12)
        {
            // Requires a bitmap already in Format16bppGrayScale. Native rewrites its pixels in
            // place, so the same object holds the converted data afterwards.
            if (Gray12.PixelFormat != PixelFormat.Format16bppGrayScale)
            {
                LastError = "图片不是16位图片";
                return false;
            }
            //创建从指定区域读取的BitmapData对象，
            BitmapData Gray12Rawdata = Gray12.LockBits(new Rectangle(0, 0, Gray12.Width, Gray12.Height), ImageLockMode.ReadWrite, Gray12.PixelFormat);

            Gray12ToGray16(Gray12Rawdata.Scan0, Gray12Rawdata.Width, Gray12Rawdata.Stride, Gray12Rawdata.Height);

            //解锁位图对象，将新的内存中的图片放回Gray16对象中。
            Gray12.UnlockBits(Gray12Rawdata);
            return true;
        }
        ///===========================================================================
        ///标定CIExyY颜色转换矩阵===================================================
        ///===========================================================================
        ///
        public static CIEuv xy2uv(CIExy xy)
        {
            CIEuv uv = new CIEuv();
            // CIE 1976 u'v' from xy, with both sharing one denominator. For x 0.3127 and y 0.3290
            // the denominator is 6.3226, giving u 0.1978 and v 0.4683. For x and y within 0..1 the
            // denominator is at least 1.
            uv.u = 4 * xy.x / (-2 * xy.x + 12 * xy.y + 3);
            uv.v = 9 * xy.y / (-2 * xy.x + 12 * xy.y + 3);
            return uv;
        }

        public static CIExyY getCIExyY(float R, float G, float B)
        {
            CIExyY CIE = new CIExyY();
            // Native fills x, y and Y directly in CIE's fields through ref.
            Common.getCIExyY(R, G, B, ref CIE.x, ref CIE.y, ref CIE.Y);
            return CIE;
        }

        public static void adjustCIExy(ref CIExy cie)
        {
            // cie is passed by ref, so the caller's value holds the adjusted x and y afterwards.
            adjustCIExy(ref cie.x, ref cie.y);
        }

        public static void adjustCIExyY(ref CIExyY cie)
        {
            // xyY to XYZ: fRate = Y/y equals X+Y+Z, X = x*fRate, and Z is the remainder. For x
            // 0.3127, y 0.3290 and Y 100, fRate is about 303.95, X about 95.05 and Z about 108.90.
            // A y of 0 makes the float division yield infinity or NaN instead of throwing.
            float fRate = cie.Y / cie.y;
            float x = cie.x * fRate;
            float y = cie.Y;
            float z = fRate - x - y;

            adjustCIEXYZ(ref x, ref y, ref z);

            // Back to xyY by dividing the adjusted X and Y by their sum; Y keeps the adjusted
            // value. Without any adjustment, the round trip returns the input.
            fRate = x + y + z;
            cie.x = x / fRate;
            cie.y = y / fRate;
            cie.Y = y;
        }

        public static Boolean SetCalibrationColor(CIExyY[] CIExyY, RGB[] RGB)
        {
            // At least three pairs are required. The loop and the count passed to native both use
            // RGB's length.
            if (CIExyY.Length >= 3 && RGB.Length >= 3)
            {
                // One triple per entry, laid out as x0,y0,Y0,x1,… and R0,G0,B0,R1,…, so three
                // entries give nine floats in each buffer.
                float[] pfCIExyY = new float[RGB.Length * 3];
                float[] pfRGB = new float[RGB.Length * 3];
                for (int i = 0; i < RGB.Length; i++)
                {
                    pfCIExyY[i * 3] = CIExyY[i].x;
                    pfCIExyY[i * 3 + 1] = CIExyY[i].y;
                    pfCIExyY[i * 3 + 2] = CIExyY[i].Y;
                    pfRGB[i * 3] = RGB[i].R;
                    pfRGB[i * 3 + 1] = RGB[i].G;
                    pfRGB[i * 3 + 2] = RGB[i].B;
                }
                unsafe
                {
                    // fixed pins both arrays so the garbage collector cannot move them while
                    // native reads them. The pointers are valid only inside these blocks, and the
                    // project must allow unsafe code.
                    fixed (float* pfCIE = &pfCIExyY[0])
                    {
                        fixed (float* pfrgb = &pfRGB[0])
                        {
                            // The count is the number of entries, not the number of floats.
                            setCalibrationColor(new IntPtr(pfCIE), new IntPtr((pfrgb)), RGB.Length);
                        }
                    }
                }
                return true;
            }
            // Reached only when either array has fewer than three entries.
            LastError = "传入的数据长度不为3";
            return false;
        }
        //标定色为三个，8bit图片中的R，G，B颜色
        public static Boolean SetCalibrationColorCIExy(CIExy[] CIEDetect, CIExy[] CIEReal)
        {
            // Only equal lengths are checked here. The buffers are interleaved x0,y0,x1,y1,…, two
            // floats per entry.
            if (CIEDetect.Length != CIEReal.Length)
            {
                LastError = "CIEDetect和CIEReal的长度必须相同";
                return false;
            }
            float[] pfCIExyDetect = new float[CIEDetect.Length * 2];
            float[] pfCIExyReal = new float[CIEDetect.Length * 2];
            for (int i = 0; i < CIEDetect.Length; i++)
            {
                pfCIExyDetect[i * 2] = CIEDetect[i].x;
                pfCIExyDetect[i * 2 + 1] = CIEDetect[i].y;
                pfCIExyReal[i * 2] = CIEReal[i].x;
                pfCIExyReal[i * 2 + 1] = CIEReal[i].y;
            }
            unsafe
            {
                bool bRet;
                fixed (float* pfCIEDetect = &pfCIExyDetect[0])
                {
                    fixed (float* pfCIEReal = &pfCIExyReal[0])
                    {
                        // bRet comes from the one-byte native return. LastError is set only when
                        // it is false and is left as it was when it is true.
                        bRet= setCalibrationColorCIExy(new IntPtr(pfCIEDetect), new IntPtr((pfCIEReal)), CIEDetect.Length);
                    }
                }
                if(bRet==false)
                {
                    LastError = "由标定色计算的转换矩阵不可逆，与指定的标定色数据有关（不准确或重复）";
                }
                return bRet;
            }
        }

        //这个函数可以传入亮度大于0，全黑情况下计算出的xy=0/0=NAN=1.#QNAN
        public static unsafe Boolean setCalibrationColorCIExyY(CIExyY[] CIEDetect, CIExyY[] CIEReal)
        {
            // Same equal-length rule as the xy form.
            if (CIEDetect.Length != CIEReal.Length)
            {
                LastError = "CIEDetect和CIEReal的长度必须相同";
                return false;
            }
            float[] fCIEXYZDetect = new float[CIEDetect.Length*3];
            float[] fCIEXYZReal = new float[CIEDetect.Length*3];
            for(int i = 0;i < CIEDetect.Length; i++)
            {
                float f = CIEDetect[i].Y / CIEDetect[i].y;  //相当于整个亮度
                // The same xyY-to-XYZ conversion as adjustCIExyY: X = x*f, Y is kept, and Z = f −
                // X − Y. Each entry fills three floats.
                fCIEXYZDetect[i*3] = CIEDetect[i].x * f;
                fCIEXYZDetect[i*3+1] = CIEDetect[i].Y;
                fCIEXYZDetect[i*3+2] = f - fCIEXYZDetect[i*3] - fCIEXYZDetect[i*3+1];

                f = CIEReal[i].Y / CIEReal[i].y;
                fCIEXYZReal[i*3] = CIEReal[i].x * f;
                fCIEXYZReal[i*3+1] = CIEReal[i].Y;
                fCIEXYZReal[i*3+2] = f - fCIEXYZReal[i*3] - fCIEXYZReal[i*3+1];
            }
            unsafe
            {
                bool bRet;
                fixed (float* pfCIEXYZDetect = &fCIEXYZDetect[0])
                {
                    fixed (float* pfCIEXYZReal = &fCIEXYZReal[0])
                    {
                        // The count is the number of entries; each buffer holds three floats per
                        // entry.
                        bRet = setCalibrationColorCIEXYZ(new IntPtr(pfCIEXYZDetect), new IntPtr((pfCIEXYZReal)), CIEDetect.Length);
                    }
                }
                if (bRet == false)
                {
                    LastError = "由标定色计算的转换矩阵不可逆，与指定的标定色数据有关（不准确或重复）";
                }
                return bRet;
            }
        }

        public static bool removeBlackLevel(Bitmap Gray16, int BlackLevel)
        {
            // bRet never changes, so any bitmap that passes the format check returns true, with
            // its pixels changed in place by native.
            bool bRet = true;
            if (Gray16.PixelFormat != PixelFormat.Format16bppGrayScale)
            {
                LastError = "图片不是16位灰度图片";
                return false;
            }
            //创建从指定区域读取的BitmapData对象，
            BitmapData Gray16Rawdata = Gray16.LockBits(new Rectangle(0, 0, Gray16.Width, Gray16.Height), ImageLockMode.ReadWrite, Gray16.PixelFormat);
            removeBlackLevel(Gray16Rawdata.Scan0, Gray16Rawdata.Width, Gray16Rawdata.Stride, Gray16Rawdata.Height, BlackLevel);

            //解锁位图对象，将新的内存中的图片放回Gray16对象中。
            Gray16.UnlockBits(Gray16Rawdata);

            return bRet;
        }
        public static bool getBlackLevel(Bitmap Gray16,out int BlackLevel)
        {
            bool bRet = true;
            // BlackLevel stays 0 when the format check fails; otherwise it holds the native int
            // result.
            BlackLevel = 0;
            if (Gray16.PixelFormat != PixelFormat.Format16bppGrayScale)
            {
                LastError = "图片不是16位灰度图片";
                return false;
            }
            //创建从指定区域读取的BitmapData对象，
            BitmapData Gray16Rawdata = Gray16.LockBits(new Rectangle(0, 0, Gray16.Width, Gray16.Height), ImageLockMode.ReadWrite, Gray16.PixelFormat);
            BlackLevel = getBlackLevel(Gray16Rawdata.Scan0, Gray16Rawdata.Width, Gray16Rawdata.Stride, Gray16Rawdata.Height);

            //解锁位图对象，将新的内存中的图片放回Gray16对象中。
            Gray16.UnlockBits(Gray16Rawdata);

            return bRet;
        }
    }
}
