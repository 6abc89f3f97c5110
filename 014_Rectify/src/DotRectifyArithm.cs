/*
 * Wraps the native RectifyArithm.dll rectification library behind static methods that take GDI+
 * bitmaps and managed strings. Each wrapper locks bitmap pixels or copies a calibration string
 * into unmanaged ANSI memory, calls a cdecl export, then unlocks or frees that memory before
 * returning. A calibration string from getCalibrationStringOfQRDot, built from an 8-bit image of a
 * dot board, is what the rectification, resolution, view-range, global-map and coordinate methods
 * consume. Failure comes back as false or an empty result, with the text in the static LastError,
 * which all callers share. Most methods accept only particular pixel formats, chiefly 8-bit
 * indexed gray.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Rectify
{
    public class DotRectifyArithm
    {
        private int m_nMtxLen;
        private IntPtr m_ipMtx = IntPtr.Zero;
        private int m_nGridSize;
        private bool m_bRectifyStringGot;
        private bool m_bMtxCreatedOK;
        private int m_nID;
        private string m_strRectifyString = "";

        #region DLL public static function
        /// <summary>
        /// Native bindings: every import uses cdecl, and image buffers and strings are passed as
        /// raw IntPtr. Bool results and arguments are marshalled as one byte (I1) rather than the
        /// default 4-byte Win32 BOOL.
        /// </summary>
        [DllImport("RectifyArithm.dll", EntryPoint = "getSmallPoints", CallingConvention = CallingConvention.Cdecl)]
        protected static extern int getSmallPointsDll(IntPtr puchGray, int nWidth, int nHeight, int nPointWidth, int nThreshold, IntPtr pfBuff, int nBuffLen);
        [DllImport("RectifyArithm.dll", EntryPoint = "getLastError", CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr getLastErrorDll();
        [DllImport("RectifyArithm.dll", EntryPoint = "countRectifyMatrix", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        protected static extern bool countRectifyMatrixDll(IntPtr pchFormatedString, IntPtr pfMatrix2f, int nWidth, int nHeight, ref int nGridSize, float fOffX, float fOffY);
        [DllImport("RectifyArithm.dll", EntryPoint = "correctFromMtxGray8", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void correctFromMtxGray8Dll(IntPtr puchGray, IntPtr puchDstGray, IntPtr pfCorrectMatrix, int nWidth, int nHeight, [MarshalAs(UnmanagedType.I1)]bool bUseCuda);
        [DllImport("RectifyArithm.dll", EntryPoint = "correctFromMtxDIB", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void correctFromMtxDIBDll(IntPtr puchDIB, IntPtr puchDstDIB, IntPtr pfCorrectMatrix, int nWidth, int nHeight, [MarshalAs(UnmanagedType.I1)]bool bUseCuda);
        [DllImport("RectifyArithm.dll", EntryPoint = "DIB2Gray", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void DIB2GrayDll(IntPtr puchDIB, IntPtr puchGray, int nWidth, int nHeight);
        [DllImport("RectifyArithm.dll", EntryPoint = "GrayAligned2Gray", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void GrayAligned2GrayDll(IntPtr puchGrayAligned, IntPtr puchGray, int nWidth, int nHeight);
        [DllImport("RectifyArithm.dll", EntryPoint = "Gray2GrayAligned", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void Gray2GrayAlignedDll(IntPtr puchGray, IntPtr puchGrayAligned, int nWidth, int nHeight);

        [DllImport("RectifyArithm.dll", EntryPoint = "getCalibrationStringOfQRDot", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        protected static extern bool getCalibrationStringOfQRDotDll(IntPtr puchGray8, int nWidth, int nStride, int nHeight, IntPtr szBuff, int nBuffLen, int nIntevalMM);

        /// <summary>
        /// With no EntryPoint given, the export name is the method name itself. The public
        /// string-taking wrapper below shares this name and is told apart only by its parameter
        /// types. The same holds for the later imports without EntryPoint.
        /// </summary>
        [DllImport("RectifyArithm.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        protected static extern bool buildGray2GlobalGrayMap(IntPtr pfGlobalMap, int nWidthGlobal, int nHeightGlobal, double fStartPosX, double fStartPosY, double fPhyPerPix,
            [MarshalAs(UnmanagedType.I1)]bool bLeftTopBase, int nWidth, int nHeight, IntPtr szCalibrationString);

        [DllImport("RectifyArithm.dll", EntryPoint = "stitchGray2GlobalGrayWidthMap", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void stitchGray2GlobalGrayWidthMapDll(IntPtr pfGlobalMap, IntPtr puchGlobalGray8, int nWidthGlobal, int nStrideGlobal, int nHeightGlobal, IntPtr puchGray8, int nWidth, int nStride, int nHeight);

        [DllImport("RectifyArithm.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void RectifyWithQRDotBoard(IntPtr szCalibrationString, IntPtr puchGray, int nWidth, int nStride, int nHeight, double dResolution, float fCenX, float fCenY);

        [DllImport("RectifyArithm.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void RectifyWithQRDotBoard16(IntPtr szCalibrationString, IntPtr puchGray16, int nWidth, int nStride, int nHeight, double dResolution, float fCenX, float fCenY);

        [DllImport("RectifyArithm.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void RectifyWithQRDotBoardDIB(IntPtr szCalibrationString, IntPtr puchDIB, int nWidth, int nStride, int nHeight, double dResolution, float fCenX, float fCenY);

        [DllImport("RectifyArithm.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern double getResolution(IntPtr szCalibrationString);

        [DllImport("RectifyArithm.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        protected static extern bool getPhysicalViewRange(IntPtr szCalibrationString, ref double pdTop, ref double pdBtm, ref double pdLeft, ref double pdRight);

        [DllImport("RectifyArithm.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        protected static extern bool Pix2GlobalPixSpace(IntPtr szCalibrationString, double fGlobalPhyPerPix, ref double pdX, ref double pdY);
        #endregion

        [DllImport("ntdll.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr memcpy(IntPtr dest, IntPtr src, UInt32 _Size);

        /// <summary>
        /// Shared static error text. Wrappers write it only on failure, from the library's message
        /// or from a fixed format message. Nothing clears it, so it is meaningful only right after
        /// a call reported failure.
        /// </summary>
        public static String LastError { get; set; }
        static String getLastError()
        {
            // Copies the library's ANSI error text into a managed string; the returned native
            // pointer is not freed here.
            return Marshal.PtrToStringAnsi(getLastErrorDll());
        }
        /// <summary>
        /// 24位彩图转换为灰度图，不支持其他格式.
        /// 若图像宽不是4的倍数，则最终的Gray8图会被补足为能被4整除.
        /// 若图像宽为4的倍数，则最终的Gray8图的实际宽高都不会被修改.
        /// </summary>
        public static Bitmap DIB2Gray(Bitmap pcBmp)
        {
            // Any format other than 24-bit RGB gives null, so the caller must check before using
            // the result.
            if (pcBmp.PixelFormat != PixelFormat.Format24bppRgb)
            {
                return null;
            }
            // The 8-bit indexed target is created at the source size; no grayscale palette is
            // written to it here.
            Bitmap retBmp = new Bitmap(pcBmp.Width, pcBmp.Height, PixelFormat.Format8bppIndexed);
            //初始化
            BitmapData bmpData = pcBmp.LockBits(new Rectangle(0,0, pcBmp.Width,pcBmp.Height), ImageLockMode.ReadWrite, pcBmp.PixelFormat);
            BitmapData bmpData_Gray = retBmp.LockBits(new Rectangle(0, 0, retBmp.Width, retBmp.Height), ImageLockMode.ReadWrite, retBmp.PixelFormat);
            IntPtr Scan0 = bmpData.Scan0;
            IntPtr Scan0_Gray = bmpData_Gray.Scan0;
            // Rounds the width up to a multiple of 4 and compares. For example, width 101 gives
            // 104, so the aligned path is taken, while width 100 stays 100. GDI+ pads each 8-bit
            // row to a 4-byte stride, so only widths that are multiples of 4 make the packed and
            // padded layouts identical.
            if ((((pcBmp.Width + 3) >> 2) << 2) != pcBmp.Width)
            {
                //图像宽度不是4的倍数,需要创建对齐的8位灰度图
                IntPtr gray_temp = Marshal.AllocHGlobal(pcBmp.Width * pcBmp.Height);
                // The temporary buffer is width*height bytes with no row padding; its packed gray
                // result is then spread into the padded rows of the target bitmap.
                DIB2GrayDll(Scan0, gray_temp, pcBmp.Width, pcBmp.Height);
                Gray2GrayAlignedDll(gray_temp, Scan0_Gray, pcBmp.Width, pcBmp.Height);
                Marshal.FreeHGlobal(gray_temp);
            }
            else
            {
                DIB2GrayDll(Scan0, Scan0_Gray, pcBmp.Width, pcBmp.Height);
            }
            // Both bitmaps stay locked until the native calls finish, because the pointers passed
            // are only valid while locked.
            retBmp.UnlockBits(bmpData_Gray);
            pcBmp.UnlockBits(bmpData);
            return retBmp;
        }
        public static bool countRectifyMatrix(String strFormatedString, IntPtr pfMatrix2f, int nWidth, int nHeight, ref int nGridSize, float fOffX, float fOffY)
        {
            // The string is copied into unmanaged ANSI memory and freed after the call whichever
            // way it turns out. pfMatrix2f is caller-owned, and its size is not checked here.
            IntPtr pchFormatedString = Marshal.StringToHGlobalAnsi(strFormatedString);
            bool ok = countRectifyMatrixDll(pchFormatedString, pfMatrix2f, nWidth, nHeight, ref nGridSize, fOffX, fOffY);
            if (!ok)
            {
                // The error text is read immediately, before any other library call can replace
                // it.
                LastError = getLastError();
            }
            Marshal.FreeHGlobal(pchFormatedString);
            return ok;
        }

        public static bool buildGray2GlobalGrayMap(String strCalibrationString, IntPtr pfMapData, double fStartPosX, double fStartPosY, double fPhyPerPix, bool bLeftTopBase, int nDstWidth, int nDstHeight, int nSrcWidth, int nSrcHeight)
        {
            IntPtr szCalibrationString = Marshal.StringToHGlobalAnsi(strCalibrationString);
            // The argument order is rearranged for the export: destination (global) size comes
            // before source size, and the calibration string goes last. The wrapper's own
            // parameters list the destination size first, then the source size.
            var ok = buildGray2GlobalGrayMap(pfMapData, nDstWidth, nDstHeight, fStartPosX, fStartPosY, fPhyPerPix, bLeftTopBase, nSrcWidth, nSrcHeight, szCalibrationString);
            if (!ok)
            {
                LastError = getLastError();
            }
            Marshal.FreeHGlobal(szCalibrationString);
            return ok;
        }

        public static bool stitchGray2GlobalGrayWidthMap(IntPtr pfGlobalMap, Bitmap SrcGray8, Bitmap DstGray8)
        {
            // Only the source format is checked; the destination is locked with whatever format it
            // has.
            if (SrcGray8.PixelFormat == PixelFormat.Format8bppIndexed)
            {
                BitmapData SrcData = SrcGray8.LockBits(new Rectangle(0, 0, SrcGray8.Width, SrcGray8.Height), ImageLockMode.ReadWrite, SrcGray8.PixelFormat);
                BitmapData DstData = DstGray8.LockBits(new Rectangle(0, 0, DstGray8.Width, DstGray8.Height), ImageLockMode.ReadWrite, DstGray8.PixelFormat);

                // The destination (global) image is passed first, then the source, each with its
                // stride, so padded rows are handled by the library. The export returns nothing,
                // so this path always reports true.
                stitchGray2GlobalGrayWidthMapDll(pfGlobalMap, DstData.Scan0, DstData.Width, DstData.Stride, DstData.Height, SrcData.Scan0, SrcData.Width, SrcData.Stride, SrcData.Height);

                SrcGray8.UnlockBits(SrcData);
                DstGray8.UnlockBits(DstData);
            }
            else
            {
                LastError = "图片只支持8位灰度格式.";
                return false;
            }
            return true;
        }

        /// <summary>
        /// 修正图像.参数nWidth和nHeight必须是4的倍数.
        /// 8位灰度图用这个函数，DIB不对齐时崩溃.
        /// 用correctFromMtxDIB.
        /// </summary>
        public static void correctFromMtxGray8(IntPtr puchGray, IntPtr puchDstGray, IntPtr pfCorrectMatrix, int nWidth, int nHeight, bool bUseCuda)
        {
            // Direct pass-through; bUseCuda is forwarded unchanged, and the matrix must come from
            // countRectifyMatrix.
            correctFromMtxGray8Dll(puchGray, puchDstGray, pfCorrectMatrix, nWidth, nHeight, bUseCuda);
        }

        public static void correctFromMtxDIB(IntPtr puchDIB, IntPtr puchDstDIB, IntPtr pfCorrectMatrix, int nWidth, int nHeight, bool bUseCuda)
        {
            correctFromMtxDIBDll(puchDIB, puchDstDIB, pfCorrectMatrix, nWidth, nHeight, bUseCuda);
        }

        public static PointF[] getSmallPoints(Bitmap pcGray, int nPointWidth, int nThreshold)
        {
            PointF[] retPts = new PointF[0];
            // A null, empty or non-8-bit image falls to the else branch, which sets the format
            // message even when the image is null, and returns an empty array.
            if (pcGray != null && pcGray.Width > 0 && pcGray.Height > 0&& pcGray.PixelFormat == PixelFormat.Format8bppIndexed)
            {
                // Output buffer of 1,000,000 floats read as x,y pairs, so at most 500,000 points
                // fit. Its length is passed so the library knows the limit.
                float[] fBuff = new float[1000000];
                int nBuffLen = fBuff.Length;
                BitmapData bmpData = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite, pcGray.PixelFormat);
                IntPtr Scan0 = bmpData.Scan0;
                // The export takes no stride, so unaligned widths need a packed copy; for example,
                // width 101 means each 104-byte locked row is cut to 101 bytes.
                if ((((pcGray.Width + 3) >> 2) << 2) != pcGray.Width)
                {
                    //要创建临时图像
                    Scan0 = Marshal.AllocHGlobal(pcGray.Width * pcGray.Height);
                    // Strips the row padding from the locked bitmap into the packed temporary
                    // buffer.
                    GrayAligned2GrayDll(bmpData.Scan0, Scan0, pcGray.Width, pcGray.Height);
                }
                int nSmallCount = 0;
                unsafe
                {
                    // Pinning keeps the array from being moved by the garbage collector while
                    // native code writes into it.
                    fixed (float* pf = &fBuff[0])
                    {
                        IntPtr ipBuff = new IntPtr((void*)pf);
                        nSmallCount = getSmallPointsDll(Scan0, pcGray.Width, pcGray.Height, nPointWidth, nThreshold, ipBuff, nBuffLen);
                    }
                }
                // The returned count is read as a number of points, each taking two consecutive
                // floats: x at index 2i and y at 2i+1.
                retPts = new PointF[nSmallCount];
                for (int i = 0; i < nSmallCount; i++)
                {
                    retPts[i].X = fBuff[i * 2];
                    retPts[i].Y = fBuff[i * 2 + 1];
                }
                // The same width test decides whether Scan0 was replaced by the temporary buffer.
                // Only that buffer is freed; otherwise Scan0 points into the locked bitmap.
                if ((((pcGray.Width + 3) >> 2) << 2) != pcGray.Width)
                {
                    Marshal.FreeHGlobal(Scan0);
                }
                // Unlocks only after the points are copied out and any temporary buffer is
                // released.
                pcGray.UnlockBits(bmpData);
            }
            else
            {
                LastError = "图片只支持8位灰度格式.";
                return retPts;
            }
           
            return retPts;
        }

        public static double getResolution(String CalibrationString)
        {
            IntPtr szCalibrationString = Marshal.StringToHGlobalAnsi(CalibrationString);
            // The value comes straight from the library; this wrapper sets no error text.
            double ret = getResolution(szCalibrationString);
            Marshal.FreeHGlobal(szCalibrationString);
            return ret;
        }
        public static RectangleF getPhysicalViewRange(String CalibrationString)
        {
            // On failure the returned rectangle stays all zeros, and LastError is not set.
            RectangleF ret = new RectangleF();
            double left=0, right=0, top=0, bottom=0;
            IntPtr szCalibrationString = Marshal.StringToHGlobalAnsi(CalibrationString);
            // The export fills top, bottom, left, right in that order, and the wrapper maps them
            // positionally.
            if (getPhysicalViewRange(szCalibrationString, ref top, ref bottom, ref left, ref right))
            {
                // Y is taken from bottom and Height from top minus bottom, so the rectangle grows
                // upward from its bottom edge. For example, top 10, bottom -10, left -20, right 20
                // gives X -20, Y -10, Width 40, Height 20.
                ret.X = (float)left;
                ret.Y = (float)bottom;
                ret.Width = (float)(right - left);
                ret.Height = (float)(top - bottom);
            }
            Marshal.FreeHGlobal(szCalibrationString);
            return ret;
        }
        public static bool getCalibrationStringOfQRDot(Bitmap Gray8, out String str, int IntevalMM)
        {
            bool ret = false;
            // str is empty unless the image is 8-bit, so callers get a non-null string in every
            // case.
            str = "";
            if (Gray8.PixelFormat == PixelFormat.Format8bppIndexed)
            {
                int nBuffLen = 10 * 1024 * 1000;  //10M的缓冲，改小了会引起崩溃
                // The buffer is unmanaged, and its length is passed so the library can bound what
                // it writes.
                IntPtr szBuff = Marshal.AllocHGlobal(nBuffLen);
                BitmapData BmpData = Gray8.LockBits(new Rectangle(0, 0, Gray8.Width, Gray8.Height), ImageLockMode.ReadWrite, Gray8.PixelFormat);
                ret = getCalibrationStringOfQRDotDll(BmpData.Scan0, BmpData.Width, BmpData.Stride, BmpData.Height, szBuff, nBuffLen, IntevalMM);
                // The bitmap is released before the string is read, since the result lives only in
                // szBuff.
                Gray8.UnlockBits(BmpData);
                // The text is copied out before the buffer is freed, and this happens whether or
                // not the export succeeded.
                str = Marshal.PtrToStringAnsi(szBuff);
                Marshal.FreeHGlobal(szBuff);
                if (!ret)
                {
                    LastError = getLastError();
                }
            }
            else
            {
                // Non-8-bit input leaves str empty and returns false.
                LastError = "图片只支持8位灰度格式.";
            }
            return ret;
        }
        public static bool RectifyWithQRDotBoard(Bitmap Gray, String CalibrationString, double Resolution = 0)
        {
            bool ret = false;
            // The string is allocated before the format check and freed at the end on every path,
            // including rejection.
            IntPtr szCalibrationString = Marshal.StringToHGlobalAnsi(CalibrationString);
            if (Gray.PixelFormat == PixelFormat.Format8bppIndexed)
            {
                BitmapData BmpData = Gray.LockBits(new Rectangle(0, 0, Gray.Width, Gray.Height), ImageLockMode.ReadWrite, Gray.PixelFormat);
                // The locked pixels are the only image buffer passed, so any result lands in the
                // bitmap itself. Both centre arguments are -1, whereas the other overload passes
                // the centre of a physical range. Resolution, 0 by default, is forwarded
                // unchanged.
                RectifyWithQRDotBoard(szCalibrationString, BmpData.Scan0, BmpData.Width, BmpData.Stride, BmpData.Height, Resolution, -1, -1);
                Gray.UnlockBits(BmpData);
                // The export returns nothing, so true here means only that the format was
                // supported and the call was made.
                ret = true;
            }
            else if (Gray.PixelFormat == PixelFormat.Format16bppGrayScale)
            {
                BitmapData BmpData = Gray.LockBits(new Rectangle(0, 0, Gray.Width, Gray.Height), ImageLockMode.ReadWrite, Gray.PixelFormat);
                RectifyWithQRDotBoard16(szCalibrationString, BmpData.Scan0, BmpData.Width, BmpData.Stride, BmpData.Height, Resolution, -1, -1);
                Gray.UnlockBits(BmpData);
                ret = true;
            }
            else
            {
                // 24-bit images are rejected by this overload; only the overload taking a view
                // range accepts them.
                LastError = "图片只支持8位或16位灰度格式.";
            }
            Marshal.FreeHGlobal(szCalibrationString);
            return ret;
        }

        /// <summary>
        /// 激光振镜的矫正
        /// 默认情况校正图的物理范围和以物理坐标(0.0,0.0)为原点的位图对称，但是实际物理坐标不是以原始Bitmap的原点为中心的，类似焊接机，每次
        /// 扫描的坐标并不是以固定图的坐标为原点，而是以上一次开始激光雕刻的位置为起点。
        /// PhysicalViewRange的参数可以返回矫正后图像的物理完全范围并进行修改，再按照修改后的范围输出以中心为原点的图。
        /// </summary>
        public static bool RectifyWithQRDotBoard(Bitmap Bmp, String CalibrationString, RectangleF PhysicalViewRange, double Resolution = 0)
        {
            bool ret = false;
            IntPtr szCalibrationString = Marshal.StringToHGlobalAnsi(CalibrationString);
            // The centre is the midpoint of the given range. The rectangle from
            // getPhysicalViewRange of -20 to 20 by -10 to 10 gives centre (0, 0). The same width
            // starting at X 0 gives CenX 20.
            float CenX = PhysicalViewRange.X + PhysicalViewRange.Width / 2;
            float CenY = PhysicalViewRange.Y + PhysicalViewRange.Height / 2;
            if (Bmp.PixelFormat == PixelFormat.Format8bppIndexed)
            {
                BitmapData BmpData = Bmp.LockBits(new Rectangle(0, 0, Bmp.Width, Bmp.Height), ImageLockMode.ReadWrite, Bmp.PixelFormat);
                RectifyWithQRDotBoard(szCalibrationString, BmpData.Scan0, BmpData.Width, BmpData.Stride, BmpData.Height, Resolution, CenX, CenY);
                Bmp.UnlockBits(BmpData);
                ret = true;
            }
            else if (Bmp.PixelFormat == PixelFormat.Format16bppGrayScale)
            {
                BitmapData BmpData = Bmp.LockBits(new Rectangle(0, 0, Bmp.Width, Bmp.Height), ImageLockMode.ReadWrite, Bmp.PixelFormat);
                RectifyWithQRDotBoard16(szCalibrationString, BmpData.Scan0, BmpData.Width, BmpData.Stride, BmpData.Height, Resolution, CenX, CenY);
                Bmp.UnlockBits(BmpData);
                ret = true;
            }
            else if (Bmp.PixelFormat == PixelFormat.Format24bppRgb)
            {
                // 24-bit colour goes to the DIB export, which also receives the stride so row
                // padding is accounted for.
                BitmapData BmpData = Bmp.LockBits(new Rectangle(0, 0, Bmp.Width, Bmp.Height), ImageLockMode.ReadWrite, Bmp.PixelFormat);
                RectifyWithQRDotBoardDIB(szCalibrationString, BmpData.Scan0, BmpData.Width, BmpData.Stride, BmpData.Height, Resolution, CenX, CenY);
                Bmp.UnlockBits(BmpData);
                ret = true;
            }
            else
            {
                LastError = "图片只支持24位彩图，8位、16位灰度格式";
            }
            Marshal.FreeHGlobal(szCalibrationString);
            return ret;
        }
        public static bool Pix2GlobalPixSpace(String CalibrationString, double GlobalPhyPerPix, ref double X, ref double Y)
        {
            IntPtr szCalibrationString = Marshal.StringToHGlobalAnsi(CalibrationString);
            // X and Y are read and overwritten in place by the library; a false result does not
            // set LastError.
            bool ret = Pix2GlobalPixSpace(szCalibrationString, GlobalPhyPerPix, ref X, ref Y);
            Marshal.FreeHGlobal(szCalibrationString);
            return ret;
        }
    }
}
