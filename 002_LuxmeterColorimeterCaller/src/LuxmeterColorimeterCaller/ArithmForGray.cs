/*
 * Wraps native brightness-measurement and pixel routines for 16-bit grayscale bitmaps. Each Bitmap
 * method checks for Format16bppGrayScale, locks the whole image with LockBits to get Scan0, width,
 * stride and height, calls the matching native export, then unlocks. Success comes back as a
 * Boolean, and failure text goes into the static LastError. The BitmapData overloads skip locking
 * and work on data the caller has already locked. The public wrappers share names with the extern
 * declarations and are told apart only by their parameter types.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging ;

namespace LuxmeterColorimeterCaller
{
    /// <summary>
    /// Only static members and no instance state. LastError is the one shared value: these methods
    /// write it only on a false return and never reset it, so it is meaningful only right after a
    /// failure.
    /// </summary>
    public class ArithmForGray
    {
        //错误信息
        public static string LastError { get; set; } = "";

        //返回光环面积
        [DllImport("LuxmeterColorimeter.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern float getStandardLightBrightness(IntPtr puchGray16,int nWidth,int nStride,int nHeight,ref int pnX,ref int pnY);

        /// <summary>
        /// Every native entry takes the pixel pointer, then width in pixels, then stride in bytes
        /// per row as LockBits reports it, then height. Stride can exceed width*2 because rows are
        /// padded to four bytes; for example, width 101 gives 202 bytes of pixels but a 204-byte
        /// stride.
        /// </summary>
        [DllImport("LuxmeterColorimeter.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern float getAverageBrightness(IntPtr puchGray16, int nWidth, int nStride, int nHeight, float fBrightRatio, ref int pnX, ref int pnY);

        [DllImport("LuxmeterColorimeter.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern int getAverageBrightnessInROI(IntPtr puchGray16, int nWidth, int nStride, int nHeight, int nROIX, int nROIY, int nROIWidth, int nROIHeight);

        /// <summary>
        /// Same as the ROI call, plus a sample ratio and a sample type that the wrapper forwards
        /// unchanged.
        /// </summary>
        [DllImport("LuxmeterColorimeter.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern int getAverageBrightnessInROIExt(IntPtr puchGray16, int nWidth, int nStride, int nHeight, int nROIX, int nROIY, int nROIWidth, int nROIHeight,float fSampleRatio,int nSampleType);

        [DllImport("LuxmeterColorimeter.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern int getAverageBrightnessInCircle(IntPtr puchGray16, int nWidth, int nStride, int nHeight, int nCenX, int nCenY, int nRadius);

        [DllImport("LuxmeterColorimeter.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void adjustBrightness(IntPtr puchGray16, int nWidth, int nStride, int nHeight, int nBrightnessOffset);

        /// <summary>
        /// DoublingGray16 takes the source pointer first and the destination second, while sumGray
        /// below takes the destination first; the wrappers pass them in these orders.
        /// </summary>
        [DllImport("LuxmeterColorimeter.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void DoublingGray16(IntPtr puchSrcGray16, IntPtr puchDstGray16, int nWidth, int nStride, int nHeight);

        [DllImport("LuxmeterColorimeter.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void sumGray(IntPtr puchDstGray16, IntPtr puchSrcGray16, int nWidth, int nStride, int nHeight);




        /// <summary>
        /// Returns false before locking anything if either bitmap is not 16-bit grayscale or their
        /// sizes differ.
        /// </summary>
        public static Boolean sum(Bitmap Gray16Src, Bitmap Gray16Dst)
        {
            if (Gray16Src.PixelFormat != PixelFormat.Format16bppGrayScale ||
                Gray16Dst.PixelFormat != PixelFormat.Format16bppGrayScale)
            {
                LastError = "图片不是16位灰度图片";
                return false;
            }
            if(Gray16Src.Width != Gray16Dst.Width || Gray16Src.Height != Gray16Dst.Height)
            {
                LastError = "图片尺寸必须相同";
                return false;
            }
            //创建从指定区域读取的BitmapData对象，
            BitmapData Gray16rawdataSrc = Gray16Src.LockBits(new Rectangle(0, 0, Gray16Src.Width, Gray16Src.Height), ImageLockMode.ReadWrite, Gray16Src.PixelFormat);
            // Both bitmaps are locked at the same time, so they must be different objects, because
            // LockBits on a bitmap that is already locked throws.
            BitmapData Gray16rawdataDst = Gray16Dst.LockBits(new Rectangle(0, 0, Gray16Dst.Width, Gray16Dst.Height), ImageLockMode.ReadWrite, Gray16Dst.PixelFormat);

            // Only the source geometry is passed; the size check above guarantees the destination
            // has the same width and height.
            sumGray(Gray16rawdataDst.Scan0, Gray16rawdataSrc.Scan0, Gray16rawdataSrc.Width, Gray16rawdataSrc.Stride, Gray16rawdataSrc.Height);

            //解锁位图对象，将新的内存中的图片放回Gray16对象中。
            Gray16Src.UnlockBits(Gray16rawdataSrc);
            // Because the lock is ReadWrite, UnlockBits copies whatever native wrote in the buffer
            // back into Gray16Dst.
            Gray16Dst.UnlockBits(Gray16rawdataDst);

            return true;
        }
        //使用该功能传入的图片尺寸需要注意，传入图片顺序Gray16Src-Gray16Dst，放大是放大2倍，高度受限尺寸可用范围最大32768
        public static Boolean DoublingGray16(Bitmap Gray16Src,out  Bitmap Gray16Dst)
        {
            // Set to null first so the out parameter is assigned on the format-failure path;
            // callers then get null together with false.
            Gray16Dst = null;
            if (Gray16Src.PixelFormat != PixelFormat.Format16bppGrayScale)
            {
                LastError = "图片不是16位灰度图片";
                return false;
            }
            // The new bitmap is twice as wide and twice as high, so a 640x480 source yields
            // 1280x960 in the same pixel format. The caller owns it once the method returns.
            Gray16Dst = new Bitmap(Gray16Src.Width * 2, Gray16Src.Height * 2, Gray16Src.PixelFormat);
            //创建从指定区域读取的BitmapData对象，
            BitmapData Gray16rawdataSrc = Gray16Src.LockBits(new Rectangle(0, 0, Gray16Src.Width, Gray16Src.Height), ImageLockMode.ReadWrite, Gray16Src.PixelFormat);
            BitmapData Gray16rawdataDst = Gray16Dst.LockBits(new Rectangle(0, 0, Gray16Dst.Width, Gray16Dst.Height), ImageLockMode.ReadWrite, Gray16Dst.PixelFormat);
            // Native gets both pointers but only the source's width, stride and height.
            DoublingGray16(Gray16rawdataSrc.Scan0, Gray16rawdataDst.Scan0, Gray16rawdataSrc.Width, Gray16rawdataSrc.Stride, Gray16rawdataSrc.Height);

            //解锁位图对象，将新的内存中的图片放回Gray16对象中。
            Gray16Src.UnlockBits(Gray16rawdataSrc);
            Gray16Dst.UnlockBits(Gray16rawdataDst);

            return true;
        }


        //平均亮度按全图计算
        public static Boolean getAverageBrightness(Bitmap Gray16,float BrightRatio,out LuxInfo LuxInfo)
        {
            // bRet never changes, so once the format check passes the method returns true whatever
            // native computed.
            Boolean bRet = true;
            // Created before the format check so the out parameter is assigned on every path.
            LuxInfo = new LuxInfo();
            if (Gray16.PixelFormat != PixelFormat.Format16bppGrayScale)
            {
                LastError = "图片不是16位灰度图片";
                return false;
            }
            //创建从指定区域读取的BitmapData对象，
            BitmapData Gray16Rawdata = Gray16.LockBits(new Rectangle(0, 0, Gray16.Width, Gray16.Height), ImageLockMode.ReadWrite, Gray16.PixelFormat);
            // X and Y start at 0 and are filled by native through ref, then copied into
            // LuxInfo.Position.
            int X = 0,Y = 0;
            // BrightRatio is forwarded unchanged; the native float result becomes
            // LuxInfo.Brightness.
            LuxInfo.Brightness = getAverageBrightness(Gray16Rawdata.Scan0, Gray16Rawdata.Width, Gray16Rawdata.Stride, Gray16Rawdata.Height,BrightRatio,ref X,ref Y);
            LuxInfo.Position.X = X;
            LuxInfo.Position.Y = Y;
            //解锁位图对象，将新的内存中的图片放回Gray16对象中。
            Gray16.UnlockBits(Gray16Rawdata);
            return bRet;
        }

        //标准光照面积 按全图计算
        public static Boolean getStandardLightBrightness(Bitmap Gray16, out LuxInfo LuxInfo) 
        {
            // Same flow as getAverageBrightness, without the ratio argument.
            Boolean bRet = true;
            LuxInfo = new LuxInfo();
            if (Gray16.PixelFormat != PixelFormat.Format16bppGrayScale)
            {
                LastError = "图片不是16位灰度图片";
                return false;
            }
            //创建从指定区域读取的BitmapData对象，
            BitmapData Gray16Rawdata = Gray16.LockBits(new Rectangle(0, 0, Gray16.Width, Gray16.Height), ImageLockMode.ReadWrite, Gray16.PixelFormat);
            int X = 0, Y = 0;
            LuxInfo.Brightness = getStandardLightBrightness(Gray16Rawdata.Scan0, Gray16Rawdata.Width, Gray16Rawdata.Stride, Gray16Rawdata.Height, ref X, ref Y);
            LuxInfo.Position.X = X;
            LuxInfo.Position.Y = Y;
            //解锁位图对象，将新的内存中的图片放回Gray16对象中。
            Gray16.UnlockBits(Gray16Rawdata);
            return bRet;
        }


        //平均亮度按ROI计算
        public static Boolean getAverageBrightnessInROI(Bitmap Gray16,Rectangle ROI,out int Brightness)
        {
            // Stays 0 when the format check fails, so a 0 alone does not tell a failure apart from
            // a dark measurement.
            Brightness = 0;
            Boolean bRet = true;
            if (Gray16.PixelFormat != PixelFormat.Format16bppGrayScale)
            {
                LastError = "图片不是16位灰度图片";
                return false;
            }
            //创建从指定区域读取的BitmapData对象，
            BitmapData Gray16Rawdata = Gray16.LockBits(new Rectangle(0, 0, Gray16.Width, Gray16.Height), ImageLockMode.ReadWrite, Gray16.PixelFormat);
            // The lock covers the whole bitmap, so ROI is given in full-image pixel coordinates
            // and passed as four separate ints.
            Brightness = getAverageBrightnessInROI(Gray16Rawdata.Scan0, Gray16Rawdata.Width, Gray16Rawdata.Stride, Gray16Rawdata.Height, ROI.X, ROI.Y, ROI.Width, ROI.Height);

            //解锁位图对象，将新的内存中的图片放回Gray16对象中。
            Gray16.UnlockBits(Gray16Rawdata);
            return bRet;
        }
        //平均亮度按ROI计算,拓展可以计算子采样方法和采样比例
        public static Boolean getAverageBrightnessInROIExt(Bitmap Gray16, Rectangle ROI,float SampleRatio,int SampleType, out int Brightness)
        {
            Brightness = 0;
            Boolean bRet = true;
            if (Gray16.PixelFormat != PixelFormat.Format16bppGrayScale)
            {
                LastError = "图片不是16位灰度图片";
                return false;
            }
            //创建从指定区域读取的BitmapData对象，
            BitmapData Gray16Rawdata = Gray16.LockBits(new Rectangle(0, 0, Gray16.Width, Gray16.Height), ImageLockMode.ReadWrite, Gray16.PixelFormat);
            // SampleRatio and SampleType follow the ROI values unchanged.
            Brightness = getAverageBrightnessInROIExt(Gray16Rawdata.Scan0, Gray16Rawdata.Width, Gray16Rawdata.Stride, Gray16Rawdata.Height, ROI.X, ROI.Y, ROI.Width, ROI.Height, SampleRatio,SampleType);

            //解锁位图对象，将新的内存中的图片放回Gray16对象中。
            Gray16.UnlockBits(Gray16Rawdata);
            return bRet;
        }
        ///======================================================================
        ///==============传入图片占用逻辑内存进行亮度计算===========================
        ///1. 8bit/16bit 256灰阶无法计算实际点的亮度，此时原始图片中的亮度归一化后的结果，
        /// 如128灰阶也可以解析为：128/255*maxlum nit亮度，如输入亮度计为100nit，则折射出的实际亮度应为50nit
        /// 因此16bit的数据优势更大，可以折射出更准确的亮度计测量结果。
        ///2. 传入的ROI区域超过实际图片范围会应用非法内存，导致程序不响应，因瞬间非法内存写入
        /// 用户表现为假死，实际上为瞬间崩溃。原来的FR设备中存在此问题，目前已经修复。
        ///3. 传入的Circle  中心点和半径超过实际图片范围或者向心点位置不正确，会导致崩溃，尽量保证靠谱。
        ///======================================================================
        //平均亮度按ROI计算,传入的ROI区域超过实际图片范围会应用非法内存，导致程序不响应
        //原来的显示器中存在这样的问题，目前皆已改正。
        public static Boolean getAverageBrightnessInROI(BitmapData Gray16, Rectangle ROI, out int Brightness)
        {
            // This overload does no LockBits or UnlockBits. The caller must keep the bitmap locked
            // during the call and unlock it afterwards, which lets several ROIs be measured under
            // one lock.
            Brightness = 0;
            Boolean bRet = true;
            // This check reads the format the caller used for LockBits, not the bitmap's own
            // format.
            if (Gray16.PixelFormat != PixelFormat.Format16bppGrayScale)
            {
                LastError = "图片不是16位灰度图片";
                return false;
            }
            Brightness = getAverageBrightnessInROI(Gray16.Scan0, Gray16.Width, Gray16.Stride, Gray16.Height, ROI.X, ROI.Y, ROI.Width, ROI.Height);
            return bRet;
        }

        //传入的Circle  中心点和半径超过实际图片范围或者向心点位置不正确，会导致崩溃，尽量保证靠谱。
        public static Boolean getAverageBrightnessInCircle(Bitmap Gray16, Point Center,int Radius, out int Brightness)
        {
            Brightness = 0;
            Boolean bRet = true;
            if (Gray16.PixelFormat != PixelFormat.Format16bppGrayScale)
            {
                LastError = "图片不是16位灰度图片";
                return false;
            }
            //创建从指定区域读取的BitmapData对象，
            BitmapData Gray16Rawdata = Gray16.LockBits(new Rectangle(0, 0, Gray16.Width, Gray16.Height), ImageLockMode.ReadWrite, Gray16.PixelFormat);
            // Center and Radius go to native as pixel ints, and the result is an int average.
            Brightness = getAverageBrightnessInCircle(Gray16Rawdata.Scan0, Gray16Rawdata.Width, Gray16Rawdata.Stride, Gray16Rawdata.Height, Center.X, Center.Y, Radius);
            //解锁位图对象，将新的内存中的图片放回Gray16对象中。
            Gray16.UnlockBits(Gray16Rawdata);
            return bRet;
        }
        public static Boolean getAverageBrightnessInCircle(BitmapData Gray16, Point Center, int Radius, out int Brightness)
        {
            // BitmapData form of the circle measurement, with the same locking duty on the caller
            // as the BitmapData ROI overload.
            Brightness = 0;
            Boolean bRet = true;
            if (Gray16.PixelFormat != PixelFormat.Format16bppGrayScale)
            {
                LastError = "图片不是16位灰度图片";
                return false;
            }
            Brightness = getAverageBrightnessInCircle(Gray16.Scan0, Gray16.Width, Gray16.Stride, Gray16.Height, Center.X, Center.Y, Radius);
            return bRet;
        }

        public static Boolean adjustBrightness(Bitmap Gray16, int BrightnessOffset)
        {
            // Pixels are changed in place: native edits the locked buffer, and UnlockBits writes
            // it back into Gray16. BrightnessOffset is passed as given.
            if (Gray16.PixelFormat != PixelFormat.Format16bppGrayScale)
            {
                LastError = "图片不是16位图片";
                return false;
            }
            //创建从指定区域读取的BitmapData对象，
            BitmapData Gray16Rawdata = Gray16.LockBits(new Rectangle(0, 0, Gray16.Width, Gray16.Height), ImageLockMode.ReadWrite, Gray16.PixelFormat);

            //高速亮度相加
            adjustBrightness(Gray16Rawdata.Scan0, Gray16Rawdata.Width, Gray16Rawdata.Stride, Gray16Rawdata.Height, BrightnessOffset);

            //解锁位图对象，将新的内存中的图片放回Gray16对象中。
            Gray16.UnlockBits(Gray16Rawdata);
            // Native returns nothing here, so success only means the format check passed.
            return true;
        }

    }
}
