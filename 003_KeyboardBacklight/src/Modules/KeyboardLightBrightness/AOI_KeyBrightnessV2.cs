/*
 * Wraps a native brightness-inspection library for key backlight images. CountPixelBrightness gets
 * a text list of bright spots from the library, parses it into RawBrightness records, and fills a
 * reusable one-bit mask of the same image. CountAreaSize passes a mask with target and ignore
 * rectangles and returns one float per target. LoadTemplate hands template rectangles and a float
 * array to the library. Reposition16 sends one or more 16-bit images with two template pin regions
 * for alignment. Rectangle lists cross into native code as packed int32 quadruples in unmanaged
 * memory.
 */
using SysaLix.Common;
using SysaLix.EasyCanvas;
using SysaLix.Imaging;
using SysaLix.Imaging.GDI;
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;

namespace KeyboardBacklight.Modules.KeyboardLightBrightness
{
    /// <summary>
    /// Holds no managed state; every method is static and works only on its arguments.
    /// </summary>
    internal class AOI_KeyBrightnessV2
    {
        /// <summary>
        /// The result lands as ANSI text in a caller-owned buffer of nBuffLen bytes, which
        /// CountPixelBrightness then parses.
        /// </summary>
        [DllImport("AOI_KeyBrightnessV2.dll", EntryPoint = "CountBrightness", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        static extern void CountBrightness(
            IntPtr puchGray16, int nWidth, int nStride, int nHeight,
            float fRatioThresh,
            IntPtr pchBuff, int nBuffLen);

        [DllImport("AOI_KeyBrightnessV2.dll", EntryPoint = "getAreaMask", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        static extern void GetAreaMask(IntPtr puchGray16, IntPtr puchGray8, int nWidth, int nStride16, int nStride8, int nHeight, float fRatioThresh);

        [DllImport("AOI_KeyBrightnessV2.dll", EntryPoint = "loadMaterail", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        static extern void LoadMaterial(IntPtr puchTmplate, int nDstWidth, int nDstHeight, IntPtr pnROIOK, IntPtr pfAreaMM, int nROIOKNum, float fMMPerPix);

        /// <summary>
        /// Both rectangle lists arrive as packed int32 quadruples. pfAreaMM receives one float for
        /// each of the nROIOKNum target rectangles, which CountAreaSize copies back.
        /// </summary>
        [DllImport("AOI_KeyBrightnessV2.dll", EntryPoint = "countAreaMM", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        static extern void CountAreaMM(
            IntPtr puchMask, int nWidth, int nStride, int nHeight,
            int nDstWidth, int nDstHeight, float fScale,
            int nOffX, int nOffY, int nBlackBack,
            IntPtr pnROIOK, IntPtr pfAreaMM, int nROIOKNum,
            IntPtr pnROING, int nROINGNum, int nThresh, float fMMPerPix);

        /// <summary>
        /// 使用灰度图进行重定位
        /// </summary>
        [DllImport("AOI_KeyBrightnessV2.dll", EntryPoint = "reposition2", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        static extern void RepositionExt16(IntPtr[] puchGray16, int len, int nStrideGray16,
                                        IntPtr puchGray, int nWidth, int nStride, int nHeight,
                                        IntPtr puchTemplate1, int nWidthTmpl1, int nStrideTmpl1, int nHeightTmpl1,
                                        IntPtr puchTemplate2, int nWidthTmpl2, int nStrideTmpl2, int nHeightTmpl2,
                                        int nROI1X, int nROI1Y, int nROI1Width, int nROI1Height,
                                        int nROI2X, int nROI2Y, int nROI2Width, int nROI2Height,
                                        int nSearchRange, int nAcc);

        /// <summary>
        /// 亮度测算
        /// </summary>
        /// <param name="data"></param>
        /// <param name="thresh">灰度阈值</param>
        /// <param name="mask">亮度掩膜 1 = 127 = KnownFormat.Indexed1_Reversed， 2 = 128 固件会把 2 更改为 3
        /// </param>
        /// <returns></returns>
        public static ActionResult<RawBrightness[]> CountPixelBrightness(IBitmapData data, float thresh, ref IBitmapData mask)
        {
            // Declared outside the try so the finally can free it on every path.
            IntPtr bresultPtr = IntPtr.Zero;

            try
            {
                // 8 * 1000 * 1000 * 256 = 2,048,000,000 bytes, just under int.MaxValue
                // (2,147,483,647), so the int product does not overflow.
                int bresultBufferSize = 8 * 1000 * 1000 * 256;

                bresultPtr = Marshal.AllocHGlobal(bresultBufferSize);
                //核心一：计算亮度
                CountBrightness(data.Scan0, data.Width, data.Stride, data.Height, thresh, bresultPtr, bresultBufferSize);
                // Reads up to the first zero byte, so the native text must be zero-terminated
                // inside the buffer.
                var resultText = Marshal.PtrToStringAnsi(bresultPtr);

                try
                {
                    // Records are separated by ';' and each reads "x,y,brightness,size". Segments
                    // with no comma, such as an empty trailing one, are skipped. For example,
                    // "10,20,150,42;" gives one record at (10,20) with brightness 150 and size 42.
                    // Fewer than four fields, or a non-numeric field, throws and is reported as a
                    // parse error.
                    var ret = resultText.Split(';').Where(d => d.Contains(","))
                        .Select(d =>
                        {
                            var arr = d.Split(',');
                            return new RawBrightness
                            {
                                Location = new Point(Convert.ToInt32(arr[0]), Convert.ToInt32(arr[1])),
                                Brightness = Convert.ToSingle(arr[2]),
                                Size = Convert.ToSingle(arr[3])
                            };
                        }).ToArray();

                    // The caller's mask is reused only if it matches the data size and is not
                    // disposed; otherwise it is disposed and replaced. Because mask is passed by
                    // ref, the caller ends up holding the replacement.
                    if (mask != null)
                        //-- 掩膜匹配
                        if (mask.GetSize() != data.GetSize() || mask.IsDisposed)
                        {
                            mask.Dispose();
                            mask = null;
                        }
                    // A new mask has the data's width and height and uses the one-bit
                    // Indexed1_Reversed format.
                    if (mask == null)
                        mask = new BitmapData(data.Width, data.Height, KnownFormat.Indexed1_Reversed, true);
                    //核心二：计算掩膜，输出前将这个掩膜传入 countAreaMM 即可计算面积
                    GetAreaMask(data.Scan0, mask.Scan0, data.Width, data.Stride, mask.Stride, data.Height, thresh);

                    return new ActionResult<RawBrightness[]>(ret);
                }
                catch (Exception e)
                {
                    // Parse failures, and failures while preparing or filling the mask, end here
                    // with a fixed message and the exception attached.
                    return new ActionResult<RawBrightness[]>(-1, "算法结果格式解析错误", e);
                }
            }
            catch (Exception e)
            {
                // Failures before parsing, such as the allocation or the native brightness call,
                // end here with only the exception message.
                return new ActionResult<RawBrightness[]>(-1, e.Message);
            }
            finally
            {
                // Frees the result buffer on every path, including after a successful return.
                if (IntPtr.Zero != bresultPtr)
                    Marshal.FreeHGlobal(bresultPtr);
            }
        }

        /// <summary>
        /// 加载模板
        /// </summary>
        /// <param name="templateGray8"></param>
        /// <param name="rectangleArray"></param>
        /// <param name="printSizeArray"></param>
        /// <param name="pixelSize"></param>
        /// <returns></returns>
        public static unsafe float[] LoadTemplate(IBitmapData templateGray8, RectangleF[] rectangleArray, float[] printSizeArray, float pixelSize)
        {
            //1.注入型式

            var rctIn = Marshal.AllocHGlobal(rectangleArray.Length * 4 * 4);
            // Each rectangle takes 16 bytes: X, Y, Width and Height as int32, each cast from float
            // toward zero. For example, (12.7, 3.2, 40.9, 8.5) becomes 12, 3, 40, 8.
            int* rectInts = (int*)rctIn.ToPointer();
            // printSizeArray must have at least one element, because it is pinned through its
            // first element below; an empty array throws before the native call.
            for (int i = 0; i < rectangleArray.Length; i++)
            {
                rectInts[i * 4] = (int)rectangleArray[i].X;
                rectInts[i * 4 + 1] = (int)rectangleArray[i].Y;
                rectInts[i * 4 + 2] = (int)rectangleArray[i].Width;
                rectInts[i * 4 + 3] = (int)rectangleArray[i].Height;
            }

            //2.加载模板活动区
            fixed (void* pOut = &printSizeArray[0])
                LoadMaterial(templateGray8.Scan0, templateGray8.Width, templateGray8.Height, rctIn, new IntPtr(pOut), rectangleArray.Length, pixelSize);

            //3.释放原始型式内存
            Marshal.FreeHGlobal(rctIn);
            // Returns the same array the caller passed, so whatever the native call wrote into it
            // is already visible to the caller.
            return printSizeArray;
        }
        /// <summary>
        /// 屏幕重定位
        /// </summary>
        /// <param name="grayData16"></param>
        /// <param name="grayData8"></param>
        /// <param name="template8"></param>
        /// <param name="pinRect1"></param>
        /// <param name="pinRect2"></param>
        /// <param name="searchRangePixel"></param>
        /// <param name="gray16Ext"></param>
        /// <returns></returns>
        public static bool Reposition16(
     IBitmapData grayData16,
     IBitmapData grayData8,
     IBitmapData template8,
     Rectangle pinRect1,
     Rectangle pinRect2,
     int searchRangePixel,
     params IBitmapData[] gray16Ext)
        {
            // 计算当前图像相对于精度要求所需的降采样倍数
            int nAccPower = 0;
            // The larger ROI area sets the downsampling; on equal areas pinRect2 is chosen.
            int roi_1_pixels = pinRect1.Width * pinRect1.Height;
            int roi_2_pixels = pinRect2.Width * pinRect2.Height;
            Rectangle maxRoi = roi_1_pixels > roi_2_pixels ? pinRect1 : pinRect2;
            // Finds the smallest power of two that brings the larger ROI under 4000 pixels. For a
            // 200x100 ROI, div 1 gives 20000, div 2 gives 5000 and div 4 gives 1250, so nAccPower
            // ends at 2. A zero-area ROI stops at 0.
            while (true)
            {
                int div = 1 << nAccPower;
                // Integer math runs left to right as ((Width / div) * Height) / div, so truncation
                // happens in two steps.
                if (maxRoi.Width / div * maxRoi.Height / div < 4000) // 绿色框的实际像素点尽量控制在4000个以下 
                {
                    break;
                }
                nAccPower++;
            }

            // The main 16-bit image goes first and any extra images follow it. Only
            // grayData16.Stride is passed, so that single stride describes every image in the
            // array.
            var allGrays = new IntPtr[1 + gray16Ext.Length];
            allGrays[0] = grayData16.Scan0;
            Array.ConvertAll(gray16Ext, d => d.Scan0).CopyTo(allGrays, 1);

            // The native call takes ROI centers, not top-left corners, together with each ROI's
            // width and height.
            var src1 = pinRect1.GetCenter();
            var src2 = pinRect2.GetCenter();
            // Crops of both pin regions from the template are disposed when the call returns.
            using (var rl = CloneDataExt.CloneData(template8, pinRect1.X, pinRect1.Y, pinRect1.Width, pinRect1.Height, true))
            using (var rr = CloneDataExt.CloneData(template8, pinRect2.X, pinRect2.Y, pinRect2.Width, pinRect2.Height, true))
            using (var bmpGrayData16 = grayData16.ToBitmap())
            using (var bmpTmpL = rl.ToBitmap())
            using (var bmpTmpR = rr.ToBitmap())
            {
                RepositionExt16(allGrays, allGrays.Length, grayData16.Stride,
                                       grayData8.Scan0, grayData8.Width, grayData8.Stride, grayData8.Height,
                                       rl.Scan0, rl.Width, rl.Stride, rl.Height,
                                       rr.Scan0, rr.Width, rr.Stride, rr.Height,
                                       src1.X, src1.Y, pinRect1.Width, pinRect1.Height,
                                       src2.X, src2.Y, pinRect2.Width, pinRect2.Height,
                                       searchRangePixel,
                                       nAccPower);
                // Returns true whenever the native call returns; no result from it is checked.
                return true;
            }
        }
        /// <summary>
        /// 计算面积
        /// </summary>
        /// <param name="data"></param>
        /// <param name="rectArray"></param>
        /// <param name="pixelSize">像素尺寸，单位 um</param>
        /// <returns></returns>
        public static unsafe float[] CountAreaSize(IBitmapData data, int nDstWidth, int nDstHeight, float fScale, Point pcOff, bool bBlackBack, RectangleF[] rectArray, RectangleF[] ignoreRectArray, float pixelSize, int thresh)
        {
            //1.注入型式

            var rctIn = Marshal.AllocHGlobal(rectArray.Length * 4 * 4);
            // Three unmanaged buffers: target rectangles, ignore rectangles, and 4 bytes of float
            // output per target rectangle.
            var ignoreIn = Marshal.AllocHGlobal(ignoreRectArray.Length * 4 * 4);
            var fOut = Marshal.AllocHGlobal(rectArray.Length * 4);
            try
            {

                // Uses the same packing as LoadTemplate: four truncated int32 values per
                // rectangle.
                int* rectInts = (int*)rctIn.ToPointer();
                for (int i = 0; i < rectArray.Length; i++)
                {
                    rectInts[i * 4] = (int)rectArray[i].X;
                    rectInts[i * 4 + 1] = (int)rectArray[i].Y;
                    rectInts[i * 4 + 2] = (int)rectArray[i].Width;
                    rectInts[i * 4 + 3] = (int)rectArray[i].Height;
                }

                // The same pointer variable is reused to fill the ignore list.
                rectInts = (int*)ignoreIn.ToPointer();
                for (int i = 0; i < ignoreRectArray.Length; i++)
                {
                    rectInts[i * 4] = (int)ignoreRectArray[i].X;
                    rectInts[i * 4 + 1] = (int)ignoreRectArray[i].Y;
                    rectInts[i * 4 + 2] = (int)ignoreRectArray[i].Width;
                    rectInts[i * 4 + 3] = (int)ignoreRectArray[i].Height;
                }

                //2.计算面积

                CountAreaMM(data.Scan0, data.Width, data.Stride, data.Height,
                             nDstWidth, nDstHeight, fScale,
                                 pcOff.X, pcOff.Y,
                                 bBlackBack ? 1 : 0,
                                 rctIn,
                                 fOut, rectArray.Length,
                                 ignoreIn, ignoreRectArray.Length,
                                 thresh, pixelSize);

                // The call passes thresh before pixelSize to match the native order nThresh,
                // fMMPerPix, and passes bBlackBack as 1 or 0. One float per target rectangle is
                // then copied out in input order, so the unmanaged buffer can be freed.
                var result = new float[rectArray.Length];
                Marshal.Copy(fOut, result, 0, result.Length);

                return result;
            }
            finally
            {

                // Frees all three buffers whether the native call or the copy succeeds or throws.
                if (rctIn != IntPtr.Zero)
                    //3.释放原始型式内存
                    Marshal.FreeHGlobal(rctIn);
                if (ignoreIn != IntPtr.Zero)
                    Marshal.FreeHGlobal(ignoreIn);
                if (fOut != IntPtr.Zero)
                    Marshal.FreeHGlobal(fOut);
            }
        }

    }

    /// <summary>
    /// One bright spot parsed from the native text: Location from the first two fields, Brightness
    /// and Size from the third and fourth.
    /// </summary>
    public struct RawBrightness
    {
        public PointF Location;
        public float Brightness;
        public float Size;

        public bool IsEmpty
        {
            // True only when every field is zero, which is also the value of
            // default(RawBrightness).
            get { return Location.IsEmpty && Brightness == 0 && Size == 0; }
        }
    }
}
