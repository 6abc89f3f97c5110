/*
 * Wraps a native image-conversion library for GDI+ bitmaps behind one shared instance. Most
 * conversions come as a pair of overloads. One overload passes caller-owned buffers straight to a
 * Cdecl export. The Bitmap overload checks the pixel format, creates the output bitmap, locks
 * source and target, passes their Scan0 pointers and strides to the same export, unlocks both, and
 * gives 8-bit results a 256-step gray palette. Bitmap overloads return null or do nothing when the
 * input format does not match. Raw Gray16 images are saved and loaded as a pixel file plus a text
 * ".info" file holding width and height, and load and channel failures are reported through
 * LastError.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace PictureFormatTransformCaller
{
    /// <summary>
    /// Instances can only come from the static field because the constructor is private. Every
    /// caller therefore works with the same object and the same LastError, so a message written by
    /// one call can be overwritten by a later call from anywhere in the program.
    /// </summary>
    public class PictureFormatTransform
    {
        // 构造、析构函数
        private PictureFormatTransform() { }

        // 单一实例
        private static PictureFormatTransform s_pcThis = new PictureFormatTransform();
        /// <summary>
        /// The static initializer builds the object once, and the field is never reassigned in this
        /// class, so Instance returns the same object every time.
        /// </summary>
        public static PictureFormatTransform Instance { get { return s_pcThis; } }

        /// <summary>
        /// 最后一次错误信息
        /// </summary>
        public string LastError { get; set; } = "";

#region 成员方法

        #region 内部Dll 的具体实现方法
        /// <summary>
        /// Holds the P/Invoke declarations of the native library. The public wrappers below call
        /// these directly, and apart from casting the enums to int they add no conversion of their
        /// own.
        /// </summary>
        public class DllInterface
        {
            /// <summary>
            /// Every import in this holder uses Cdecl, so the caller pops the arguments after each
            /// call. The declared convention and the exported one must agree, or the stack is left
            /// unbalanced after the call.
            /// </summary>
            [DllImport("ntdll.dll", EntryPoint = "memcpy", CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr memcpy(IntPtr dest, IntPtr src, uint _Size);

            /// <summary>
            /// The four YUV entry points receive only width and height and no stride. Whatever row
            /// padding the destination buffer has is therefore not passed across the call by these
            /// signatures.
            /// </summary>
            [DllImport("PictureFormatTransform.dll", EntryPoint = "YUV422Packed_To_DIB", CallingConvention = CallingConvention.Cdecl)]
            public static extern void YUV422Packed_To_DIBDll(int nType, IntPtr puchYUV, IntPtr puchDIB, int nWidth, int nHeight);

            /// <summary>
            /// MarshalAs(UnmanagedType.I1) sends each bool as a single byte, the size of a C++
            /// bool. Without it the marshaller would send a 4-byte Win32 BOOL and shift every later
            /// argument.
            /// </summary>
            [DllImport("PictureFormatTransform.dll", EntryPoint = "YUV422Packed_To_Gray8", CallingConvention = CallingConvention.Cdecl)]
            public static extern void YUV422Packed_To_Gray8Dll([MarshalAs(UnmanagedType.I1)] bool bGrayAligned, int nType, IntPtr puchYUV, IntPtr puchGray, int nWidth, int nHeight);

            [DllImport("PictureFormatTransform.dll", EntryPoint = "YUV420SP_To_DIB", CallingConvention = CallingConvention.Cdecl)]
            public static extern void YUV420SP_To_DIBDll(int nType, IntPtr puchYUV, IntPtr puchDIB, int nWidth, int nHeight);

            [DllImport("PictureFormatTransform.dll", EntryPoint = "YUV420SP_To_Gray8", CallingConvention = CallingConvention.Cdecl)]
            public static extern void YUV420SP_To_Gray8Dll([MarshalAs(UnmanagedType.I1)] bool bGrayAligned, int nType, IntPtr puchYUV, IntPtr puchGray, int nWidth, int nHeight);

            /// <summary>
            /// Only the gray side carries an alignment flag. The DIB pointer is passed with width
            /// and height alone.
            /// </summary>
            [DllImport("PictureFormatTransform.dll", EntryPoint = "DIB_To_Gray8", CallingConvention = CallingConvention.Cdecl)]
            public static extern void DIB_To_Gray8Dll([MarshalAs(UnmanagedType.I1)] bool bGrayAligned, IntPtr puchDIB, IntPtr puchGray, int nWidth, int nHeight);

            [DllImport("PictureFormatTransform.dll", EntryPoint = "Gray8_To_DIB", CallingConvention = CallingConvention.Cdecl)]
            public static extern void Gray8_To_DIBDll([MarshalAs(UnmanagedType.I1)] bool bGrayAligned, IntPtr puchGray, IntPtr puchDIB, int nWidth, int nHeight);

            /// <summary>
            /// This import and the next take the same arguments in the same order, source first and
            /// destination second. Gray8_To_Gray8Aligned reads the unaligned buffer and writes the
            /// aligned one, and Gray8Aligned_To_Gray8 does the reverse.
            /// </summary>
            [DllImport("PictureFormatTransform.dll", EntryPoint = "Gray8_To_Gray8Aligned", CallingConvention = CallingConvention.Cdecl)]
            public static extern void Gray8_To_Gray8AlignedDll(IntPtr puchGray, IntPtr puchGrayAligned, int nWidth, int nHeight);

            [DllImport("PictureFormatTransform.dll", EntryPoint = "Gray8Aligned_To_Gray8", CallingConvention = CallingConvention.Cdecl)]
            public static extern void Gray8Aligned_To_Gray8Dll(IntPtr puchGrayAligned, IntPtr puchGray, int nWidth, int nHeight);

            [DllImport("PictureFormatTransform.dll", EntryPoint = "Exg_RB", CallingConvention = CallingConvention.Cdecl)]
            public static extern void Exg_RBDll(IntPtr puchDIB, int nWidth, int nHeight);

            /// <summary>
            /// Unlike the YUV imports, the Bayer functions take separate bytes-per-line values for
            /// the raw source and the output. This lets the Bitmap overloads pass the real locked
            /// strides.
            /// </summary>
            [DllImport("PictureFormatTransform.dll", EntryPoint = "BayerToGray", CallingConvention = CallingConvention.Cdecl)]
            public static extern void BayerToGrayDll(int nType, IntPtr puchRAW, int nBytesPerLine, IntPtr puchGray, int nBytesPerLineGray, int nWidth, int nHeight, float fGamma);

            /// <summary>
            /// The four flags follow the pixel arguments in the order R, G, B, then the
            /// add-or-average choice. Each is an I1 byte, and their order matters because they are
            /// positional.
            /// </summary>
            [DllImport("PictureFormatTransform.dll", EntryPoint = "BayerToGrayExt", CallingConvention = CallingConvention.Cdecl)]
            public static extern void BayerToGrayExtDll(int nType, IntPtr puchRAW, int nBytesPerLine, IntPtr puchGray, int nBytesPerLineGray, int nWidth, int nHeight, [MarshalAs(UnmanagedType.I1)] bool bUseR, [MarshalAs(UnmanagedType.I1)] bool bUseG, [MarshalAs(UnmanagedType.I1)] bool bUseB, [MarshalAs(UnmanagedType.I1)] bool bAddOrAvg);

            /// <summary>
            /// After the size arguments come six floats: three gamma values and then three
            /// white-balance factors, each group in R, G, B order. Swapping two floats changes the
            /// result without any error.
            /// </summary>
            [DllImport("PictureFormatTransform.dll", EntryPoint = "BayerToColor24", CallingConvention = CallingConvention.Cdecl)]
            public static extern void BayerToColor24Dll(int nType, [MarshalAs(UnmanagedType.I1)] bool bRGB, IntPtr puchRAW, int nBytesPerLine, IntPtr puchDIB, int nBytesPerLineDIB, int nWidth, int nHeight, float fGammaR, float fGammaG, float fGammaB, float fWBR, float fWBG, float fWBB);

            /// <summary>
            /// The flip functions have no destination pointer, so they change the buffer they are
            /// given. Width and stride are separate arguments, so padded rows can be passed.
            /// </summary>
            [DllImport("PictureFormatTransform.dll", EntryPoint = "FlipGray8", CallingConvention = CallingConvention.Cdecl)]
            public static extern void FlipGray8Dll(IntPtr puchGray, int nWidth, int nStride, int nHeight, [MarshalAs(UnmanagedType.I1)] bool bFlipH, [MarshalAs(UnmanagedType.I1)] bool bFlipV);

            [DllImport("PictureFormatTransform.dll", EntryPoint = "FlipGray16", CallingConvention = CallingConvention.Cdecl)]
            public static extern void FlipGray16Dll(IntPtr puchGray, int nWidth, int nStride, int nHeight, [MarshalAs(UnmanagedType.I1)] bool bFlipH, [MarshalAs(UnmanagedType.I1)] bool bFlipV);

            [DllImport("PictureFormatTransform.dll", EntryPoint = "FlipDIB", CallingConvention = CallingConvention.Cdecl)]
            public static extern void FlipDIBDll(IntPtr puchDIB, int nWidth, int nStride, int nHeight, [MarshalAs(UnmanagedType.I1)] bool bFlipH, [MarshalAs(UnmanagedType.I1)] bool bFlipV);

            /// <summary>
            /// The 16-to-8 imports put the source pointer before the destination and the two
            /// strides before width and height. getChannel and fromChannel order these arguments
            /// differently.
            /// </summary>
            [DllImport("PictureFormatTransform.dll", EntryPoint = "Gray10_To_Gray8", CallingConvention = CallingConvention.Cdecl)]
            public static extern void Gray10_To_Gray8Dll(IntPtr puchGray16, IntPtr puchGray8, int nBytesPerLineGray16, int nBytesPerLineGray8, int nWidth, int nHeight);

            [DllImport("PictureFormatTransform.dll", EntryPoint = "Gray12_To_Gray8", CallingConvention = CallingConvention.Cdecl)]
            public static extern void Gray12_To_Gray8Dll(IntPtr puchGray16, IntPtr puchGray8, int nBytesPerLineGray16, int nBytesPerLineGray8, int nWidth, int nHeight);

            [DllImport("PictureFormatTransform.dll", EntryPoint = "Gray16_To_Gray8", CallingConvention = CallingConvention.Cdecl)]
            public static extern void Gray16_To_Gray8Dll(IntPtr puchGray16, IntPtr puchGray8, int nBytesPerLineGray16, int nBytesPerLineGray8, int nWidth, int nHeight);

            /// <summary>
            /// Same shape as the plain 16-to-8 imports, with two extra float cut fractions at the
            /// end.
            /// </summary>
            [DllImport("PictureFormatTransform.dll", EntryPoint = "Gray16ToGray8Histogram", CallingConvention = CallingConvention.Cdecl)]
            public static extern void Gray16ToGray8HistogramDll(IntPtr puchGray16, IntPtr puchGray8, int nStride16, int nStride8, int nWidth, int nHeight, float fBlackCut, float fWhiteCut);

            /// <summary>
            /// The Gray10 and Gray12 to Gray16 imports take a single buffer and stride. Input and
            /// output therefore share the same memory, and the conversion happens in place.
            /// </summary>
            [DllImport("PictureFormatTransform.dll", EntryPoint = "Gray10_To_Gray16", CallingConvention = CallingConvention.Cdecl)]
            public static extern void Gray10_To_Gray16Dll(IntPtr puchGray16, int nBytesPerLineGray16, int nWidth, int nHeight);

            [DllImport("PictureFormatTransform.dll", EntryPoint = "Gray12_To_Gray16", CallingConvention = CallingConvention.Cdecl)]
            public static extern void Gray12_To_Gray16Dll(IntPtr puchGray16, int nBytesPerLineGray16, int nWidth, int nHeight);

            /// <summary>
            /// Here width and height come before the two strides, the reverse of the
            /// Gray16_To_Gray8 family. nBGR is an int selector passed through unchanged.
            /// </summary>
            [DllImport("PictureFormatTransform.dll", EntryPoint = "getChannel", CallingConvention = CallingConvention.Cdecl)]
            public static extern void getChannelDll(IntPtr puchDIB, IntPtr puchChannelGray, int nWidth, int nHeight, int nStrideDIB, int nStrideGray, int nBGR);

            /// <summary>
            /// The colour destination comes first, followed by the channel buffers in B, G, R
            /// order. Only one gray stride is passed, and it serves all three channel buffers.
            /// </summary>
            [DllImport("PictureFormatTransform.dll", EntryPoint = "fromChannel", CallingConvention = CallingConvention.Cdecl)]
            public static extern void fromChannelDll(IntPtr puchDIB, IntPtr puchChannelB, IntPtr puchChannelG, IntPtr puchChannelR, int nWidth, int nHeight, int nStrideDIB, int nStrideGray);

            /// <summary>
            /// Stride sits between width and height, as in the flip imports, and the buffer is
            /// changed in place.
            /// </summary>
            [DllImport("PictureFormatTransform.dll", EntryPoint = "hightenGray16", CallingConvention = CallingConvention.Cdecl)]
            public static extern void hightenGray16Dll(IntPtr puchGray16, int nWidth, int nStride, int nHeight, float Ratio);
        }
        #endregion

        /// <summary>
        /// YUV422 转 RGB24，
        /// </summary>
        /// <param name="puchYUV">YUV数据区域首地址（YUV格式如下：亮度255×0.299+红色255×0.587+蓝色255×0.114.YUV格式默认为 YCbCr IYUV， 它是 YUV420  的一种，Y之后是 U ，之后是 V。）；</param>
        /// <param name="puchDIB">预先申请好的DIB图像内存地址；</param>
        /// <param name="nWidth">图像宽；</param>
        /// <param name="nHeight">图像高。</param>
        public void YUV422Packed_To_DIB(YUV422_Type enumType, IntPtr puchYUV, IntPtr puchDIB, int nWidth, int nHeight)
        {
            // The enum is cast to its declared int value, YUYV=0 through UYVY=3. Nothing checks
            // puchYUV or puchDIB, so both must point to buffers large enough for nWidth by
            // nHeight.
            DllInterface.YUV422Packed_To_DIBDll((int)enumType, puchYUV, puchDIB, nWidth, nHeight);
        }

        /// <summary>
        /// YUV422 转 RGB24，
        /// </summary>
        /// <param name="puchYUV">YUV数据区域首地址（YUV格式如下：亮度255×0.299+红色255×0.587+蓝色255×0.114.YUV格式默认为 YCbCr IYUV， 它是 YUV420  的一种，Y之后是 U ，之后是 V。）；</param>
        /// <param name="nWidth">图像宽；</param>
        /// <param name="nHeight">图像高。</param>
        /// <returns>返回转换后的图像</returns>
        public Bitmap YUV422Packed_To_DIB(YUV422_Type enumType, IntPtr puchYUV, int nWidth, int nHeight)
        {
            // Format24bppRgb stores 3 bytes per pixel, and GDI+ pads each row to a multiple of 4
            // bytes. For example, width 101 gives 303 bytes of pixels and a stride of 304.
            Bitmap pcBmp = new Bitmap(nWidth, nHeight, PixelFormat.Format24bppRgb);
            // The lock covers the whole image with ReadWrite access in the bitmap's own format.
            // Scan0 therefore points at the 24bpp rows that the native call fills.
            BitmapData data = pcBmp.LockBits(new Rectangle(0, 0, pcBmp.Width, pcBmp.Height), ImageLockMode.ReadWrite, pcBmp.PixelFormat);
            DllInterface.YUV422Packed_To_DIBDll((int)enumType, puchYUV, data.Scan0, nWidth, nHeight);
            // UnlockBits must run before the bitmap is returned. Until then GDI+ treats it as
            // locked, and drawing or locking it again fails.
            pcBmp.UnlockBits(data);
            return pcBmp;
        }

        /// <summary>
        /// YUV422 转 Gray8灰度图，
        /// </summary>
        /// <param name="bGrayAligned">灰度图行是否需要4字节对齐；</param>
        /// <param name="puchYUV">YUV数据区域首地址（YUV格式如下：亮度255×0.299+红色255×0.587+蓝色255×0.114.YUV格式默认为 YCbCr IYUV， 它是 YUV420  的一种，Y之后是 U ，之后是 V。）；</param>
        /// <param name="puchGray">预先申请好的灰度图像内存地址；</param>
        /// <param name="nWidth">图像宽；</param>
        /// <param name="nHeight">图像高。</param>
        public void YUV422Packed_To_Gray8(bool bGrayAligned, YUV422_Type enumType, IntPtr puchYUV, IntPtr puchGray, int nWidth, int nHeight)
        {
            // The wrapper forwards the flag unchanged. The caller is responsible for allocating
            // puchGray with the row layout the flag selects.
            DllInterface.YUV422Packed_To_Gray8Dll(bGrayAligned, (int)enumType, puchYUV, puchGray, nWidth, nHeight);
        }

        /// <summary>
        /// YUV422 转 Gray8灰度图，
        /// </summary>
        /// <param name="puchYUV">YUV数据区域首地址（YUV格式如下：亮度255×0.299+红色255×0.587+蓝色255×0.114.YUV格式默认为 YCbCr IYUV， 它是 YUV420  的一种，Y之后是 U ，之后是 V。）；</param>
        /// <param name="nWidth">图像宽；</param>
        /// <param name="nHeight">图像高。</param>
        /// <returns>输出Gray8灰度图</returns>
        public Bitmap YUV422Packed_To_Gray8(YUV422_Type enumType, IntPtr puchYUV, int nWidth, int nHeight)
        {
            // An 8bpp indexed bitmap uses 1 byte per pixel with rows padded to 4 bytes. For
            // example, width 101 gives a stride of 104.
            Bitmap pcBmp = new Bitmap(nWidth, nHeight, PixelFormat.Format8bppIndexed);
            BitmapData data = pcBmp.LockBits(new Rectangle(0, 0, pcBmp.Width, pcBmp.Height), ImageLockMode.ReadWrite, pcBmp.PixelFormat);
            // true is passed because the rows of a GDI+ 8bpp bitmap are padded to a multiple of 4
            // bytes. That matches the aligned row layout the flag describes.
            DllInterface.YUV422Packed_To_Gray8Dll(true, (int)enumType, puchYUV, data.Scan0, nWidth, nHeight);
            pcBmp.UnlockBits(data);

            // Bitmap.Palette returns a copy, so changing Entries alone has no effect; the edited
            // copy is assigned back after the loop. Each index i becomes RGB(i,i,i) over the 256
            // entries. For example, a stored byte 128 then displays as (128,128,128) instead of a
            // colour from the default palette.
            ColorPalette pcPal = pcBmp.Palette;
            for (int i = 0; i < pcPal.Entries.Length; i++)
            {
                pcPal.Entries[i] = Color.FromArgb(i, i, i);
            }
            // Assigning the palette back is the step that actually applies the gray ramp to the
            // bitmap.
            pcBmp.Palette = pcPal;
            return pcBmp;
        }

        /// <summary>
        /// YUV420 转 RGB24，
        /// </summary>
        /// <param name="puchYUV">YUV数据区域首地址；</param>
        /// <param name="puchDIB">预先申请好的DIB图像内存地址；</param>
        /// <param name="nWidth">图像宽；</param>
        /// <param name="nHeight">图像高。</param>
        public void YUV420SP_To_DIB(YUV420_Type enumType, IntPtr puchYUV, IntPtr puchDIB, int nWidth, int nHeight)
        {
            // The enum is sent as 0 for UV or 1 for VU. As with the YUV422 wrapper, only width and
            // height describe the buffers.
            DllInterface.YUV420SP_To_DIBDll((int)enumType, puchYUV, puchDIB, nWidth, nHeight);
        }

        /// <summary>
        /// YUV420 转 RGB24，
        /// </summary>
        /// <param name="puchYUV">YUV数据区域首地址；</param>
        /// <param name="nWidth">图像宽；</param>
        /// <param name="nHeight">图像高。</param>
        /// <returns>返回转换后的图像</returns>
        public Bitmap YUV420SP_To_DIB(YUV420_Type enumType, IntPtr puchYUV, int nWidth, int nHeight)
        {
            // The output is 24-bit, so the pixel values are final colours and no palette is set
            // afterwards.
            Bitmap pcBmp = new Bitmap(nWidth, nHeight, PixelFormat.Format24bppRgb);
            BitmapData data = pcBmp.LockBits(new Rectangle(0, 0, pcBmp.Width, pcBmp.Height), ImageLockMode.ReadWrite, pcBmp.PixelFormat);
            // As in the YUV422 overload, the destination stride is not passed. Only nWidth and
            // nHeight reach the native call.
            DllInterface.YUV420SP_To_DIBDll((int)enumType, puchYUV, data.Scan0, nWidth, nHeight);
            pcBmp.UnlockBits(data);
            return pcBmp;
        }

        /// <summary>
        /// YUV420 转 Gray8灰度图，
        /// </summary>
        /// <param name="bGrayAligned">灰度图行是否需要4字节对齐；</param>
        /// <param name="puchYUV">YUV数据区域首地址；</param>
        /// <param name="puchGray">预先申请好的灰度图像内存地址；</param>
        /// <param name="nWidth">图像宽；</param>
        /// <param name="nHeight">图像高。</param>
        public void YUV420SP_To_Gray8(bool bGrayAligned, YUV420_Type enumType, IntPtr puchYUV, IntPtr puchGray, int nWidth, int nHeight)
        {
            // A direct pass-through; the flag, enum value and both pointers reach the native call
            // unchanged.
            DllInterface.YUV420SP_To_Gray8Dll(bGrayAligned, (int)enumType, puchYUV, puchGray, nWidth, nHeight);
        }

        /// <summary>
        /// YUV420 转 Gray8灰度图，
        /// </summary>
        /// <param name="puchYUV">YUV数据区域首地址；</param>
        /// <param name="nWidth">图像宽；</param>
        /// <param name="nHeight">图像高。</param>
        /// <returns>输出Gray8灰度图</returns>
        public Bitmap YUV420SP_To_Gray8(YUV420_Type enumType, IntPtr puchYUV, int nWidth, int nHeight)
        {
            Bitmap pcBmp = new Bitmap(nWidth, nHeight, PixelFormat.Format8bppIndexed);
            BitmapData data = pcBmp.LockBits(new Rectangle(0, 0, pcBmp.Width, pcBmp.Height), ImageLockMode.ReadWrite, pcBmp.PixelFormat);
            // The target is an 8bpp GDI+ bitmap whose rows are padded to 4 bytes, so the aligned
            // flag is fixed to true.
            DllInterface.YUV420SP_To_Gray8Dll(true, (int)enumType, puchYUV, data.Scan0, nWidth, nHeight);
            pcBmp.UnlockBits(data);

            // Same gray ramp as in the other 8-bit results, so pixel value i is displayed as gray
            // level i.
            ColorPalette pcPal = pcBmp.Palette;
            for (int i = 0; i < pcPal.Entries.Length; i++)
            {
                pcPal.Entries[i] = Color.FromArgb(i, i, i);
            }
            pcBmp.Palette = pcPal;
            return pcBmp;
        }

        /// <summary>
        /// RGB24 转 Gray8灰度图，
        /// </summary>
        /// <param name="bGrayAligned">灰度图行是否需要4字节对齐；</param>
        /// <param name="puchDIB">DIB图像内存首地址；</param>
        /// <param name="puchGray">预先申请好的灰度图像内存地址</param>
        /// <param name="nWidth">图像宽；</param>
        /// <param name="nHeight">图像高。</param>
        public void DIB_To_Gray8(bool bGrayAligned, IntPtr puchDIB, IntPtr puchGray, int nWidth, int nHeight)
        {
            // The caller allocates puchGray, sized by the flag: rows of exactly nWidth bytes or
            // rows padded to 4 bytes.
            DllInterface.DIB_To_Gray8Dll(bGrayAligned, puchDIB, puchGray, nWidth, nHeight);
        }

        /// <summary>
        /// RGB24 转 Gray8灰度图，
        /// </summary>
        /// <param name="DIB">DIB图像；</param>
        /// <returns>由DIB转换后的灰度图像</returns>
        public Bitmap DIB_To_Gray8(Bitmap DIB)
        {
            // The result stays null when the input is not Format24bppRgb. Callers must check for
            // null before using it.
            Bitmap pcBmp = null;
            if (DIB.PixelFormat == PixelFormat.Format24bppRgb)
            {
                pcBmp = new Bitmap(DIB.Width, DIB.Height, PixelFormat.Format8bppIndexed);
                // The source is locked before the target, and both stay locked until the native
                // call returns. The two unlocks below release them in the same order.
                BitmapData dataDIB = DIB.LockBits(new Rectangle(0, 0, DIB.Width, DIB.Height), ImageLockMode.ReadWrite, DIB.PixelFormat);
                BitmapData data = pcBmp.LockBits(new Rectangle(0, 0, pcBmp.Width, pcBmp.Height), ImageLockMode.ReadWrite, pcBmp.PixelFormat);
                // Only Width and Height cross the call for both images. true tells the native side
                // that the gray rows use the padded layout of the 8bpp bitmap.
                DllInterface.DIB_To_Gray8Dll(true, dataDIB.Scan0, data.Scan0, DIB.Width, DIB.Height);
                DIB.UnlockBits(dataDIB);
                pcBmp.UnlockBits(data);

                // The palette is applied only after both bitmaps are unlocked.
                ColorPalette pcPal = pcBmp.Palette;
                for (int i = 0; i < pcPal.Entries.Length; i++)
                {
                    pcPal.Entries[i] = Color.FromArgb(i, i, i);
                }
                pcBmp.Palette = pcPal;
            }
            return pcBmp;
        }

        /// <summary>
        /// 灰度图 转 RGB24，
        /// </summary>
        /// <param name="bGrayAligned">灰度图行是否需要4字节对齐；</param>
        /// <param name="puchGray">灰度图像内存首地址</param>
        /// <param name="puchDIB">预先申请好的DIB图像内存地址；</param>
        /// <param name="nWidth">图像宽；</param>
        /// <param name="nHeight">图像高。</param>
        public void Gray8_To_DIB(bool bGrayAligned, IntPtr puchGray, IntPtr puchDIB, int nWidth, int nHeight)
        {
            // Pass-through; bGrayAligned describes the source gray rows here rather than the
            // output.
            DllInterface.Gray8_To_DIBDll(bGrayAligned, puchGray, puchDIB, nWidth, nHeight);
        }

        /// <summary>
        /// 灰度图 转 RGB24，
        /// </summary>
        /// <param name="Gray8">Gray8灰度图；</param>
        /// <returns>由Gray8灰度图转换后的DIB图像</returns>
        public Bitmap Gray8_To_DIB(Bitmap Gray8)
        {
            // Any format other than Format8bppIndexed leaves the result null.
            Bitmap pcBmp = null;
            if (Gray8.PixelFormat == PixelFormat.Format8bppIndexed)
            {
                // A 24bpp result carries its colour in the pixels, so unlike the gray outputs no
                // palette is written.
                pcBmp = new Bitmap(Gray8.Width, Gray8.Height, PixelFormat.Format24bppRgb);
                BitmapData dataGray8 = Gray8.LockBits(new Rectangle(0, 0, Gray8.Width, Gray8.Height), ImageLockMode.ReadWrite, Gray8.PixelFormat);
                BitmapData data = pcBmp.LockBits(new Rectangle(0, 0, pcBmp.Width, pcBmp.Height), ImageLockMode.ReadWrite, pcBmp.PixelFormat);
                // The flag is true because the source is a GDI+ 8bpp bitmap with 4-byte padded
                // rows.
                DllInterface.Gray8_To_DIBDll(true, dataGray8.Scan0, data.Scan0, Gray8.Width, Gray8.Height);
                Gray8.UnlockBits(dataGray8);
                pcBmp.UnlockBits(data);
            }
            return pcBmp;
        }

        /// <summary>
        /// 非4字节对齐的灰度图 转 4字节对齐的灰度图，
        /// </summary>
        /// <param name="puchGray">非4字节对齐的灰度图像内存首地址</param>
        /// <param name="puchGrayAligned">预先申请好的4字节对齐的灰度图像内存地址；</param>
        /// <param name="nWidth">图像宽；</param>
        /// <param name="nHeight">图像高。</param>
        public void Gray8_To_Gray8Aligned(IntPtr puchGray, IntPtr puchGrayAligned, int nWidth, int nHeight)
        {
            // Pass-through; the source is read as nWidth bytes per row and the destination written
            // in the padded layout.
            DllInterface.Gray8_To_Gray8AlignedDll(puchGray, puchGrayAligned, nWidth, nHeight);
        }

        /// <summary>
        /// 非4字节对齐的灰度图 转 4字节对齐的灰度图，
        /// </summary>
        /// <param name="puchGray8">非4字节对齐的灰度图像内存首地址</param>
        /// <param name="nWidth">图像宽；</param>
        /// <param name="nHeight">图像高。</param>
        /// <returns>输出转换后的4字节对齐的灰度图像</returns>
        public Bitmap Gray8_To_Gray8Aligned(IntPtr puchGray8, int nWidth, int nHeight)
        {
            // Only the destination is a bitmap here; the source stays a raw pointer to unpadded
            // rows.
            Bitmap pcBmp = new Bitmap(nWidth, nHeight, PixelFormat.Format8bppIndexed);
            BitmapData data = pcBmp.LockBits(new Rectangle(0, 0, pcBmp.Width, pcBmp.Height), ImageLockMode.ReadWrite, pcBmp.PixelFormat);
            // For example, width 101 and height 2: 202 contiguous source bytes are read, and each
            // row lands at the start of a 104-byte bitmap row.
            DllInterface.Gray8_To_Gray8AlignedDll(puchGray8, data.Scan0, nWidth, nHeight);
            pcBmp.UnlockBits(data);

            // The output is 8-bit, so it gets the same gray ramp as the other gray results.
            ColorPalette pcPal = pcBmp.Palette;
            for (int i = 0; i < pcPal.Entries.Length; i++)
            {
                pcPal.Entries[i] = Color.FromArgb(i, i, i);
            }
            pcBmp.Palette = pcPal;
            return pcBmp;
        }

        /// <summary>
        /// 4字节对齐的灰度图 转 非4字节对齐的灰度图，
        /// </summary>
        /// <param name="puchGrayAligned">4字节对齐的灰度图像内存首地址</param>
        /// <param name="puchGray">预先申请好的非4字节对齐的灰度图像内存地址；</param>
        /// <param name="nWidth">图像宽；</param>
        /// <param name="nHeight">图像高。</param>
        public void Gray8Aligned_To_Gray8(IntPtr puchGrayAligned, IntPtr puchGray, int nWidth, int nHeight)
        {
            // Pass-through for the reverse direction: padded rows in, rows of exactly nWidth bytes
            // out into a buffer the caller allocated.
            DllInterface.Gray8Aligned_To_Gray8Dll(puchGrayAligned, puchGray, nWidth, nHeight);
        }


        /// <summary>
        /// 将 RGB24 中的 R、B 通道进行交换，
        /// </summary>
        /// <param name="puchDIB">预先申请好的DIB图像内存地址；</param>
        /// <param name="nWidth">图像宽；</param>
        /// <param name="nHeight">图像高。</param>
        public void Exg_RB(IntPtr puchDIB, int nWidth, int nHeight)
        {
            // The channels are swapped inside the given buffer; no second buffer is involved.
            DllInterface.Exg_RBDll(puchDIB, nWidth, nHeight);
        }

        /// <summary>
        /// 将 RGB24 中的 R、B 通道进行交换，
        /// </summary>
        /// <param name="DIB">预先申请好的DIB图像内存地址；</param>
        public void Exg_RB(Bitmap DIB)
        {
            // A bitmap in any other format is left unchanged without an error or a LastError
            // message.
            if (DIB.PixelFormat == PixelFormat.Format24bppRgb)
            {
                BitmapData data = DIB.LockBits(new Rectangle(0, 0, DIB.Width, DIB.Height), ImageLockMode.ReadWrite, DIB.PixelFormat);
                // The same bitmap's pixels are rewritten in place. The caller sees the change in
                // the object it passed, and nothing is returned.
                DllInterface.Exg_RBDll(data.Scan0, DIB.Width, DIB.Height);
                DIB.UnlockBits(data);
            }
        }


        /// <summary>
        /// 将Bayer格式的RAW8转成GRAY8图像格式，对应于MVBayerToGray，
        /// </summary>
        /// <param name="enumType">Bayer格式类型；</param>
        /// <param name="puchRAW">数据源图像内存首地址；</param>
        /// <param name="nBytesPerLine">使用的数据源内存宽度，图像宽度换算成内存存储需要的字节数；</param>
        /// <param name="puchGray">解码结果存储内存区域，需要预先分配；</param>
        /// <param name="nBytesPerLineGray">解码结果存储区域宽度；</param>
        /// <param name="nWidth">图像宽；</param>
        /// <param name="nHeight">图像高；</param>
        /// <param name="fGamma">Gamma基准值，建议固定传：1.0f；</param>
        public void BayerToGray(BayerType enumType, IntPtr puchRAW, int nBytesPerLine, IntPtr puchGray, int nBytesPerLineGray, int nWidth, int nHeight, float fGamma)
        {
            // Pass-through with explicit source and destination strides. The caller must allocate
            // puchGray with nBytesPerLineGray times nHeight bytes.
            DllInterface.BayerToGrayDll((int)enumType, puchRAW, nBytesPerLine, puchGray, nBytesPerLineGray, nWidth, nHeight, fGamma);
        }

        /// <summary>
        /// 将Bayer格式的RAW8转成GRAY8图像格式，对应于MVBayerToGray，
        /// </summary>
        /// <param name="enumType">Bayer格式类型；</param>
        /// <param name="RAW8">数据源图像；</param>
        /// <param name="fGamma">Gamma基准值，建议固定传：1.0f；</param>
        /// <returns>解码结果</returns>
        public Bitmap BayerToGray(BayerType enumType, Bitmap RAW8, float fGamma)
        {
            Bitmap pcBmp = null;
            // The raw Bayer mosaic is expected to be held in an 8bpp indexed bitmap. Any other
            // format returns null.
            if (RAW8.PixelFormat == PixelFormat.Format8bppIndexed)
            {
                pcBmp = new Bitmap(RAW8.Width, RAW8.Height, PixelFormat.Format8bppIndexed);
                BitmapData dataRAW = RAW8.LockBits(new Rectangle(0, 0, RAW8.Width, RAW8.Height), ImageLockMode.ReadWrite, RAW8.PixelFormat);
                BitmapData data = pcBmp.LockBits(new Rectangle(0, 0, pcBmp.Width, pcBmp.Height), ImageLockMode.ReadWrite, pcBmp.PixelFormat);
                // Unlike the YUV overloads, the real strides of both locked bitmaps are passed, so
                // row padding is described to the native side explicitly.
                DllInterface.BayerToGrayDll((int)enumType, dataRAW.Scan0, dataRAW.Stride, data.Scan0, data.Stride, RAW8.Width, RAW8.Height, fGamma);
                RAW8.UnlockBits(dataRAW);
                pcBmp.UnlockBits(data);

                // The output shares the 8-bit indexed format and gets the gray ramp, so its bytes
                // display as gray levels.
                ColorPalette pcPal = pcBmp.Palette;
                for (int i = 0; i < pcPal.Entries.Length; i++)
                {
                    pcPal.Entries[i] = Color.FromArgb(i, i, i);
                }
                pcBmp.Palette = pcPal;
            }
            return pcBmp;
        }

        /// <summary>
        /// 功能扩展后适用于Mono采图：将Bayer格式的RAW8转成GRAY8图像格式，对应于MVBayerToGray；
        /// </summary>
        /// <param name="enumType">Bayer格式类型；</param>
        /// <param name="puchRAW">数据源图像内存首地址；</param>
        /// <param name="nBytesPerLine">使用的数据源内存宽度，图像宽度换算成内存存储需要的字节数；</param>
        /// <param name="puchGray">解码结果存储内存区域，需要预先分配；</param>
        /// <param name="nBytesPerLineGray">解码结果存储区域宽度；</param>
        /// <param name="nWidth">图像宽；</param>
        /// <param name="nHeight">图像高；</param>
        /// <param name="UseR">是否使用R分量，是为true，否为false；</param>
        /// <param name="UseG">是否使用G分量，是为true，否为false；</param>
        /// <param name="UseB">是否使用B分量，是为true，否为false；</param>
        /// <param name="AddOrAvg">使用多个分量时是否为相加，是为true：相加，否为false：平均；</param>
        public void BayerToGrayExt(BayerType enumType, IntPtr puchRAW, int nBytesPerLine, IntPtr puchGray, int nBytesPerLineGray, int nWidth, int nHeight, bool UseR, bool UseG, bool UseB, bool AddOrAvg)
        {
            // Pass-through; the three channel flags and the add-or-average flag are each sent as
            // one byte.
            DllInterface.BayerToGrayExtDll((int)enumType, puchRAW, nBytesPerLine, puchGray, nBytesPerLineGray, nWidth, nHeight, UseR, UseG, UseB, AddOrAvg);
        }

        /// <summary>
        /// 功能扩展后适用于Mono采图：将Bayer格式的RAW8转成GRAY8图像格式，对应于MVBayerToGray；
        /// </summary>
        /// <param name="enumType">Bayer格式类型；</param>
        /// <param name="RAW8">数据源图像；</param>
        /// <param name="UseR">是否使用R分量，是为true，否为false；</param>
        /// <param name="UseG">是否使用G分量，是为true，否为false；</param>
        /// <param name="UseB">是否使用B分量，是为true，否为false；</param>
        /// <param name="AddOrAvg">使用多个分量时是否为相加，是为true：相加，否为false：平均；</param>
        public Bitmap BayerToGrayExt(BayerType enumType, Bitmap RAW8, bool UseR, bool UseG, bool UseB, bool AddOrAvg)
        {
            Bitmap pcBmp = null;
            // Same guard as BayerToGray: non-8bpp input gives null.
            if (RAW8.PixelFormat == PixelFormat.Format8bppIndexed)
            {
                pcBmp = new Bitmap(RAW8.Width, RAW8.Height, PixelFormat.Format8bppIndexed);
                BitmapData dataRAW = RAW8.LockBits(new Rectangle(0, 0, RAW8.Width, RAW8.Height), ImageLockMode.ReadWrite, RAW8.PixelFormat);
                BitmapData data = pcBmp.LockBits(new Rectangle(0, 0, pcBmp.Width, pcBmp.Height), ImageLockMode.ReadWrite, pcBmp.PixelFormat);
                // Source and destination strides come from the locks. Width and height come from
                // the source bitmap, which matches the new target by construction.
                DllInterface.BayerToGrayExtDll((int)enumType, dataRAW.Scan0, dataRAW.Stride, data.Scan0, data.Stride, RAW8.Width, RAW8.Height, UseR, UseG, UseB, AddOrAvg);
                RAW8.UnlockBits(dataRAW);
                pcBmp.UnlockBits(data);

                ColorPalette pcPal = pcBmp.Palette;
                for (int i = 0; i < pcPal.Entries.Length; i++)
                {
                    pcPal.Entries[i] = Color.FromArgb(i, i, i);
                }
                pcBmp.Palette = pcPal;
            }
            return pcBmp;
        }

        /// <summary>
        /// 将Bayer格式的RAW8转成Image24格式，对应于MVBayerToImage24，
        /// </summary>
        /// <param name="enumType">Bayer格式类型；</param>
        /// <param name="puchRAW">数据源图像内存首地址；</param>
        /// <param name="nBytesPerLine">使用的数据源内存宽度，图像宽度换算成内存存储需要的字节数；</param>
        /// <param name="puchDIB">解码结果存储内存区域，需要预先分配；</param>
        /// <param name="nBytesPerLineDIB">解码结果存储区域宽度；</param>
        /// <param name="nWidth">图像宽；</param>
        /// <param name="nHeight">图像高；</param>
        /// <param name="fGammaR">R通道Gamma基准值，建议固定传：1.0f；</param>
        /// <param name="fGammaG">G通道Gamma基准值，建议固定传：1.0f；</param>
        /// <param name="fGammaB">B通道Gamma基准值，建议固定传：1.0f；</param>
        /// <param name="fWBR">R通道白平衡系数，建议固定传：1.0f；</param>
        /// <param name="fWBG">G通道白平衡系数，建议固定传：1.0f；</param>
        /// <param name="fWBB">B通道白平衡系数，建议固定传：1.0f；</param>
        public void BayerToColor24(BayerType enumType, bool bRGB, IntPtr puchRAW, int nBytesPerLine, IntPtr puchDIB, int nBytesPerLineDIB, int nWidth, int nHeight, float fGammaR, float fGammaG, float fGammaB, float fWBR, float fWBG, float fWBB)
        {
            // Pass-through; bRGB is sent as one byte ahead of the raw pointer, and the six floats
            // follow in gamma-then-balance order.
            DllInterface.BayerToColor24Dll((int)enumType, bRGB, puchRAW, nBytesPerLine, puchDIB, nBytesPerLineDIB, nWidth, nHeight, fGammaR, fGammaG, fGammaB, fWBR, fWBG, fWBB);
        }

        /// <summary>
        /// 将Bayer格式的RAW8转成Image24格式，对应于MVBayerToImage24，
        /// </summary>
        /// <param name="enumType">Bayer格式类型；</param>
        /// <param name="RAW8">数据源图像；</param>
        /// <param name="fGammaR">R通道Gamma基准值，建议固定传：1.0f；</param>
        /// <param name="fGammaG">G通道Gamma基准值，建议固定传：1.0f；</param>
        /// <param name="fGammaB">B通道Gamma基准值，建议固定传：1.0f；</param>
        /// <param name="fWBR">R通道白平衡系数，建议固定传：1.0f；</param>
        /// <param name="fWBG">G通道白平衡系数，建议固定传：1.0f；</param>
        /// <param name="fWBB">B通道白平衡系数，建议固定传：1.0f；</param>
        /// <returns>解码结果</returns>
        public Bitmap BayerToColor24(BayerType enumType, bool bRGB, Bitmap RAW8, float fGammaR, float fGammaG, float fGammaB, float fWBR, float fWBG, float fWBB)
        {
            Bitmap pcBmp = null;
            // The raw input must again be an 8bpp indexed bitmap, or null is returned.
            if (RAW8.PixelFormat == PixelFormat.Format8bppIndexed)
            {
                // The target is 24bpp, so no palette step follows the conversion.
                pcBmp = new Bitmap(RAW8.Width, RAW8.Height, PixelFormat.Format24bppRgb);
                BitmapData dataRAW = RAW8.LockBits(new Rectangle(0, 0, RAW8.Width, RAW8.Height), ImageLockMode.ReadWrite, RAW8.PixelFormat);
                BitmapData data = pcBmp.LockBits(new Rectangle(0, 0, pcBmp.Width, pcBmp.Height), ImageLockMode.ReadWrite, pcBmp.PixelFormat);
                // Both strides come from the locks. For example, width 101 gives a raw stride of
                // 104 and a colour stride of 304.
                DllInterface.BayerToColor24Dll((int)enumType, bRGB, dataRAW.Scan0, dataRAW.Stride, data.Scan0, data.Stride, RAW8.Width, RAW8.Height, fGammaR, fGammaG, fGammaB, fWBR, fWBG, fWBB);
                RAW8.UnlockBits(dataRAW);
                pcBmp.UnlockBits(data);
            }
            return pcBmp;
        }


        /// <summary>
        /// Gray12 转 Gray8 灰度图，
        /// </summary>
        /// <param name="puchGray16">源Gray12的内存首地址；</param>
        /// <param name="puchGray8">预先申请好的待转换图像的内存区域；</param>
        /// <param name="nBytesPerLineGray16">源Gray12的每行的内存字节宽度；</param>
        /// <param name="nBytesPerLineGray8">预先申请好的待转换图像使用的每行的内存字节宽度；</param>
        /// <param name="nWidth">图像宽；</param>
        /// <param name="nHeight">图像高。</param>
        public void Gray12_To_Gray8(IntPtr puchGray16, IntPtr puchGray8, int nBytesPerLineGray16, int nBytesPerLineGray8, int nWidth, int nHeight)
        {
            // Pass-through with separate byte strides for the 16-bit source and the 8-bit
            // destination.
            DllInterface.Gray12_To_Gray8Dll(puchGray16, puchGray8, nBytesPerLineGray16, nBytesPerLineGray8, nWidth, nHeight);
        }

        /// <summary>
        /// Gray12 转 Gray8灰度图，
        /// </summary>
        /// <param name="Gray16">Gray16灰度图；</param>
        /// <returns>返回转换后的Gray8灰度图</returns>
        public Bitmap Gray12_To_Gray8(Bitmap Gray16)
        {
            Bitmap pcBmp = null;
            // The input must be Format16bppGrayScale, 2 bytes per pixel. For example, width 101
            // gives 202 bytes per row and a stride of 204.
            if (Gray16.PixelFormat == PixelFormat.Format16bppGrayScale)
            {
                pcBmp = new Bitmap(Gray16.Width, Gray16.Height, PixelFormat.Format8bppIndexed);
                BitmapData dataGray16 = Gray16.LockBits(new Rectangle(0, 0, Gray16.Width, Gray16.Height), ImageLockMode.ReadWrite, Gray16.PixelFormat);
                BitmapData data = pcBmp.LockBits(new Rectangle(0, 0, pcBmp.Width, pcBmp.Height), ImageLockMode.ReadWrite, pcBmp.PixelFormat);
                // pcBmp.Width and Height are used, which equal the source's because pcBmp was
                // created from them.
                DllInterface.Gray12_To_Gray8Dll(dataGray16.Scan0, data.Scan0, dataGray16.Stride, data.Stride, pcBmp.Width, pcBmp.Height);
                Gray16.UnlockBits(dataGray16);
                pcBmp.UnlockBits(data);

                ColorPalette pcPal = pcBmp.Palette;
                for (int i = 0; i < pcPal.Entries.Length; i++)
                {
                    pcPal.Entries[i] = Color.FromArgb(i, i, i);
                }
                pcBmp.Palette = pcPal;
            }
            return pcBmp;
        }


        /// <summary>
        /// Gray10 转 Gray8 灰度图，
        /// </summary>
        /// <param name="puchGray16">源Gray10的内存首地址；</param>
        /// <param name="puchGray8">预先申请好的待转换图像的内存区域；</param>
        /// <param name="nBytesPerLineGray16">源Gray10的每行的内存字节宽度；</param>
        /// <param name="nBytesPerLineGray8">预先申请好的待转换图像使用的每行的内存字节宽度；</param>
        /// <param name="nWidth">图像宽；</param>
        /// <param name="nHeight">图像高。</param>
        public void Gray10_To_Gray8(IntPtr puchGray16, IntPtr puchGray8, int nBytesPerLineGray16, int nBytesPerLineGray8, int nWidth, int nHeight)
        {
            // Same argument order as the Gray12 variant; only the native entry point differs.
            DllInterface.Gray10_To_Gray8Dll(puchGray16, puchGray8, nBytesPerLineGray16, nBytesPerLineGray8, nWidth, nHeight);
        }

        /// <summary>
        /// Gray10 转 Gray8灰度图，
        /// </summary>
        /// <param name="Gray16">Gray16灰度图；</param>
        /// <returns>返回转换后的Gray8灰度图</returns>
        public Bitmap Gray10_To_Gray8(Bitmap Gray16)
        {
            Bitmap pcBmp = null;
            // Any format other than Format16bppGrayScale returns null.
            if (Gray16.PixelFormat == PixelFormat.Format16bppGrayScale)
            {
                pcBmp = new Bitmap(Gray16.Width, Gray16.Height, PixelFormat.Format8bppIndexed);
                BitmapData dataGray16 = Gray16.LockBits(new Rectangle(0, 0, Gray16.Width, Gray16.Height), ImageLockMode.ReadWrite, Gray16.PixelFormat);
                BitmapData data = pcBmp.LockBits(new Rectangle(0, 0, pcBmp.Width, pcBmp.Height), ImageLockMode.ReadWrite, pcBmp.PixelFormat);
                // Strides come from the two locks, 16-bit source first and 8-bit destination
                // second, matching the import's order.
                DllInterface.Gray10_To_Gray8Dll(dataGray16.Scan0, data.Scan0, dataGray16.Stride, data.Stride, pcBmp.Width, pcBmp.Height);
                Gray16.UnlockBits(dataGray16);
                pcBmp.UnlockBits(data);

                ColorPalette pcPal = pcBmp.Palette;
                for (int i = 0; i < pcPal.Entries.Length; i++)
                {
                    pcPal.Entries[i] = Color.FromArgb(i, i, i);
                }
                pcBmp.Palette = pcPal;
            }
            return pcBmp;
        }


        /// <summary>
        /// Gray16 转 Gray8 灰度图，
        /// </summary>
        /// <param name="puchGray16">源Gray16的内存首地址；</param>
        /// <param name="puchGray8">预先申请好的待转换图像的内存区域；</param>
        /// <param name="nBytesPerLineGray16">源Gray16的每行的内存字节宽度；</param>
        /// <param name="nBytesPerLineGray8">预先申请好的待转换图像使用的每行的内存字节宽度；</param>
        /// <param name="nWidth">图像宽；</param>
        /// <param name="nHeight">图像高。</param>
        public void Gray16_To_Gray8(IntPtr puchGray16, IntPtr puchGray8, int nBytesPerLineGray16, int nBytesPerLineGray8, int nWidth, int nHeight)
        {
            // Pass-through; the caller provides both strides and a destination buffer it has
            // allocated.
            DllInterface.Gray16_To_Gray8Dll(puchGray16, puchGray8, nBytesPerLineGray16, nBytesPerLineGray8, nWidth, nHeight);
        }

        /// <summary>
        /// Gray16 转 Gray8灰度图，
        /// </summary>
        /// <param name="Gray16">Gray16灰度图；</param>
        /// <returns>返回转换后的Gray8灰度图</returns>
        public Bitmap Gray16_To_Gray8(Bitmap Gray16)
        {
            Bitmap pcBmp = null;
            // The 16-bit input check is the same as in the Gray10 and Gray12 variants.
            if (Gray16.PixelFormat == PixelFormat.Format16bppGrayScale)
            {
                pcBmp = new Bitmap(Gray16.Width, Gray16.Height, PixelFormat.Format8bppIndexed);
                BitmapData dataGray16 = Gray16.LockBits(new Rectangle(0, 0, Gray16.Width, Gray16.Height), ImageLockMode.ReadWrite, Gray16.PixelFormat);
                BitmapData data = pcBmp.LockBits(new Rectangle(0, 0, pcBmp.Width, pcBmp.Height), ImageLockMode.ReadWrite, pcBmp.PixelFormat);
                // Same call shape as the Gray10 and Gray12 Bitmap overloads, with this export
                // instead.
                DllInterface.Gray16_To_Gray8Dll(dataGray16.Scan0, data.Scan0, dataGray16.Stride, data.Stride, pcBmp.Width, pcBmp.Height);
                Gray16.UnlockBits(dataGray16);
                pcBmp.UnlockBits(data);

                ColorPalette pcPal = pcBmp.Palette;
                for (int i = 0; i < pcPal.Entries.Length; i++)
                {
                    pcPal.Entries[i] = Color.FromArgb(i, i, i);
                }
                pcBmp.Palette = pcPal;
            }
            return pcBmp;
        }


        /// <summary>
        /// Gray16 转 Gray8 灰度图，需要指定黑白截断占比（直方图可以看到黑白截断）；
        /// </summary>
        /// <param name="puchGray16">源Gray16的内存首地址；</param>
        /// <param name="puchGray8">预先申请好的待转换图像的内存区域；</param>
        /// <param name="nBytesPerLineGray16">源Gray16的每行的内存字节宽度；</param>
        /// <param name="nBytesPerLineGray8">预先申请好的待转换图像使用的每行的内存字节宽度；</param>
        /// <param name="nWidth">图像宽；</param>
        /// <param name="nHeight">图像高。</param>
        /// <param name="fBlackCut">黑色截断占比，建议使用：0.005f；</param>
        /// <param name="fWhiteCut">白色截断占比，建议使用：0.005f。</param>
        public void Gray16_To_Gray8Histogram(IntPtr puchGray16, IntPtr puchGray8, int nBytesPerLineGray16, int nBytesPerLineGray8, int nWidth, int nHeight, float fBlackCut, float fWhiteCut)
        {
            // The two cut fractions go straight to the native call. Their suggested value of
            // 0.005f is given in the parameter comments.
            DllInterface.Gray16ToGray8HistogramDll(puchGray16, puchGray8, nBytesPerLineGray16, nBytesPerLineGray8, nWidth, nHeight, fBlackCut, fWhiteCut);
        }

        /// <summary>
        /// Gray16 转 Gray8 灰度图，需要指定黑白截断占比（直方图可以看到黑白截断）；
        /// </summary>
        /// <param name="Gray16">Gray16灰度图；</param>
        /// <param name="fBlackCut">黑色截断占比，建议使用：0.005f；</param>
        /// <param name="fWhiteCut">白色截断占比，建议使用：0.005f。</param>
        /// <returns>转换结果</returns>
        public Bitmap Gray16_To_Gray8Histogram(Bitmap Gray16, float fBlackCut, float fWhiteCut)
        {
            Bitmap pcBmp = null;
            // Only Format16bppGrayScale input is converted; anything else returns null.
            if (Gray16.PixelFormat == PixelFormat.Format16bppGrayScale)
            {
                pcBmp = new Bitmap(Gray16.Width, Gray16.Height, PixelFormat.Format8bppIndexed);
                BitmapData dataGray16 = Gray16.LockBits(new Rectangle(0, 0, Gray16.Width, Gray16.Height), ImageLockMode.ReadWrite, Gray16.PixelFormat);
                BitmapData data = pcBmp.LockBits(new Rectangle(0, 0, pcBmp.Width, pcBmp.Height), ImageLockMode.ReadWrite, pcBmp.PixelFormat);

                // Width and Height are taken from the source bitmap and the strides from the
                // locks. The cut fractions follow at the end.
                DllInterface.Gray16ToGray8HistogramDll(dataGray16.Scan0, data.Scan0, dataGray16.Stride, data.Stride, Gray16.Width, Gray16.Height, fBlackCut, fWhiteCut);

                Gray16.UnlockBits(dataGray16);
                pcBmp.UnlockBits(data);

                ColorPalette pcPal = pcBmp.Palette;
                for (int i = 0; i < pcPal.Entries.Length; i++)
                {
                    pcPal.Entries[i] = Color.FromArgb(i, i, i);
                }
                pcBmp.Palette = pcPal;
            }
            return pcBmp;
        }


        /// <summary>
        /// Gray10 灰度图 转 Gray16 灰度图，必须要求：图像主机端像素格式为 PixelFormat.Format16bppGrayScale（16bpp指水平方向64字节对齐），
        /// </summary>
        /// <param name="puchGray16">Gray10图像地址；</param>
        /// <param name="nBytesPerLineGray16">Gray16图像水平方向的64字节对齐内存宽度；</param>
        /// <param name="nWidth">图像宽；</param>
        /// <param name="nHeight">图像高。</param>
        public void Gray10_To_Gray16(IntPtr puchGray16, int nBytesPerLineGray16, int nWidth, int nHeight)
        {
            // Input and output share one buffer, so its stride must already fit 16-bit output for
            // nWidth pixels.
            DllInterface.Gray10_To_Gray16Dll(puchGray16, nBytesPerLineGray16, nWidth, nHeight);
        }

        /// <summary>
        /// Gray10 灰度图 转 Gray16 灰度图，
        /// </summary>
        /// <param name="Gray16">主机端像素格式为 PixelFormat.Format16bppGrayScale 的灰度图（Gray10图像中为  height * width 有效数据，Gray16图像中：高 height、宽：max(width,wrap64(width))）；</param>
        public void Gray10_To_Gray16(Bitmap Gray16)
        {
            // Other formats are skipped without any error report.
            if (Gray16.PixelFormat == PixelFormat.Format16bppGrayScale)
            {
                BitmapData dataGray16 = Gray16.LockBits(new Rectangle(0, 0, Gray16.Width, Gray16.Height), ImageLockMode.ReadWrite, Gray16.PixelFormat);
                // The locked Stride and Width are passed for the same buffer, so the conversion
                // rewrites this bitmap's own pixels.
                DllInterface.Gray10_To_Gray16Dll(dataGray16.Scan0, dataGray16.Stride, dataGray16.Width, dataGray16.Height);
                Gray16.UnlockBits(dataGray16);
            }
        }


        /// <summary>
        /// Gray12 灰度图 转 Gray16 灰度图，必须要求：图像主机端像素格式为 PixelFormat.Format16bppGrayScale（16bpp指水平方向64字节对齐），
        /// </summary>
        /// <param name="puchGray16">Gray12图像地址；</param>
        /// <param name="nBytesPerLineGray16">Gray16图像水平方向的64字节对齐内存宽度；</param>
        /// <param name="nWidth">图像宽；</param>
        /// <param name="nHeight">图像高。</param>
        public void Gray12_To_Gray16(IntPtr puchGray16, int nBytesPerLineGray16, int nWidth, int nHeight)
        {
            // In-place like the Gray10 variant; the pointer is both source and destination.
            DllInterface.Gray12_To_Gray16Dll(puchGray16, nBytesPerLineGray16, nWidth, nHeight);
        }

        /// <summary>
        /// Gray12 灰度图 转 Gray16 灰度图，
        /// </summary>
        /// <param name="Gray16">主机端像素格式为 PixelFormat.Format16bppGrayScale 的灰度图（Gray12图像中为  height * width 有效数据，Gray16图像中：高 height、宽：max(width,wrap64(width))）；</param>
        public void Gray12_To_Gray16(Bitmap Gray16)
        {
            // Only Format16bppGrayScale bitmaps are processed; others are left as they are.
            if (Gray16.PixelFormat == PixelFormat.Format16bppGrayScale)
            {
                BitmapData dataGray16 = Gray16.LockBits(new Rectangle(0, 0, Gray16.Width, Gray16.Height), ImageLockMode.ReadWrite, Gray16.PixelFormat);
                // The same buffer and stride serve as input and output, and nothing is returned.
                DllInterface.Gray12_To_Gray16Dll(dataGray16.Scan0, dataGray16.Stride, dataGray16.Width, dataGray16.Height);
                Gray16.UnlockBits(dataGray16);
            }
        }



        /// <summary>
        /// 通道提取，
        /// </summary>
        /// <param name="puchDIB">彩色RGB24图像；</param>
        /// <param name="puchChannelGray">提取的通道内存首地址</param>
        /// <param name="nWidth">图像宽；</param>
        /// <param name="nHeight">图像高；</param>
        /// <param name="nStrideDIB">彩色RGB24图像行跨度；</param>
        /// <param name="nStrideGray">灰度图行跨度；</param>
        /// <param name="nBGR">0：提取R通道，1：提取G通道，2：提取B通道；</param>
        public void getChannel(IntPtr puchDIB, IntPtr puchChannelGray, int nWidth, int nHeight, int nStrideDIB, int nStrideGray, int nBGR)
        {
            // Pass-through; the argument order differs from the import only in that the caller
            // names each stride.
            DllInterface.getChannelDll(puchDIB, puchChannelGray, nWidth, nHeight, nStrideDIB, nStrideGray, nBGR);
        }

        /// <summary>
        /// 通道提取，
        /// </summary>
        /// <param name="DIB">彩色RGB24图像；</param>
        /// <param name="nBGR">0：提取R通道，1：提取G通道，2：提取B通道；</param>
        /// <returns>返回灰度图</returns>
        public Bitmap getChannel(Bitmap DIB, int nBGR)
        {
            Bitmap pcBmp = null;
            // A non-24bpp source returns null.
            if (DIB.PixelFormat == PixelFormat.Format24bppRgb)
            {
                pcBmp = new Bitmap(DIB.Width, DIB.Height, PixelFormat.Format8bppIndexed);
                BitmapData dataDIB = DIB.LockBits(new Rectangle(0, 0, DIB.Width, DIB.Height), ImageLockMode.ReadWrite, DIB.PixelFormat);
                BitmapData data = pcBmp.LockBits(new Rectangle(0, 0, pcBmp.Width, pcBmp.Height), ImageLockMode.ReadWrite, pcBmp.PixelFormat);
                // Both locked strides are passed, so 304-byte colour rows and 104-byte gray rows
                // (width 101) are each walked correctly.
                DllInterface.getChannelDll(dataDIB.Scan0, data.Scan0, DIB.Width, DIB.Height, dataDIB.Stride, data.Stride, nBGR);
                DIB.UnlockBits(dataDIB);
                pcBmp.UnlockBits(data);

                ColorPalette pcPal = pcBmp.Palette;
                for (int i = 0; i < pcPal.Entries.Length; i++)
                {
                    pcPal.Entries[i] = Color.FromArgb(i, i, i);
                }
                pcBmp.Palette = pcPal;
            }
            return pcBmp;
        }


        /// <summary>
        /// 通道红绿蓝色转成RGB图像；
        /// </summary>
        /// <param name="puchDIB">彩色DIB图像的内存区域首地址；</param>
        /// <param name="puchChannelB">提取出的Channel B通道灰度图像内存区域首地址；</param>
        /// <param name="puchChannelG">提取出的Channel G通道灰度图像内存区域首地址；</param>
        /// <param name="puchChannelR">提取出的Channel R通道灰度图像内存区域首地址；</param>
        /// <param name="nWidth">图像宽；</param>
        /// <param name="nHeight">图像高；</param>
        /// <param name="nStrideDIB">彩色DIB的内存行跨度；</param>
        /// <param name="nStrideGray">灰度图的内存行跨度。</param>
        public void fromChannel(IntPtr puchDIB, IntPtr puchChannelB, IntPtr puchChannelG, IntPtr puchChannelR, int nWidth, int nHeight, int nStrideDIB, int nStrideGray)
        {
            // Pass-through; puchDIB is the destination even though it comes first.
            DllInterface.fromChannelDll(puchDIB, puchChannelB, puchChannelG, puchChannelR, nWidth, nHeight, nStrideDIB, nStrideGray);
        }

        /// <summary>
        /// 通道红绿蓝色转成RGB图像；
        /// </summary>
        /// <param name="ChannelB">Channel B通道灰度图像；</param>
        /// <param name="ChannelG">Channel G通道灰度图像；</param>
        /// <param name="ChannelR">Channel R通道灰度图像；</param>
        /// <returns>返回彩色图像</returns>
        public Bitmap fromChannel(Bitmap ChannelB, Bitmap ChannelG, Bitmap ChannelR)
        {
            Bitmap pcBmp = null;
            // All three channels must be 8bpp indexed with identical width and height. A single
            // mismatch returns null without setting LastError.
            if (ChannelB.PixelFormat == PixelFormat.Format8bppIndexed
                && ChannelG.PixelFormat == PixelFormat.Format8bppIndexed
                && ChannelR.PixelFormat == PixelFormat.Format8bppIndexed
                && ChannelB.Width == ChannelG.Width
                && ChannelB.Height == ChannelG.Height
                && ChannelB.Width == ChannelR.Width
                && ChannelB.Height == ChannelR.Height)
            {
                // Dimensions come from ChannelR; the guard above has already made them equal to
                // the other two channels.
                pcBmp = new Bitmap(ChannelR.Width, ChannelR.Height, PixelFormat.Format24bppRgb);
                BitmapData dataGray8R = ChannelR.LockBits(new Rectangle(0, 0, ChannelR.Width, ChannelR.Height), ImageLockMode.ReadWrite, ChannelR.PixelFormat);
                BitmapData dataGray8G = ChannelG.LockBits(new Rectangle(0, 0, ChannelG.Width, ChannelG.Height), ImageLockMode.ReadWrite, ChannelG.PixelFormat);
                BitmapData dataGray8B = ChannelB.LockBits(new Rectangle(0, 0, ChannelB.Width, ChannelB.Height), ImageLockMode.ReadWrite, ChannelB.PixelFormat);
                BitmapData data = pcBmp.LockBits(new Rectangle(0, 0, pcBmp.Width, pcBmp.Height), ImageLockMode.ReadWrite, pcBmp.PixelFormat);
                // Only ChannelR's stride is passed as the gray stride. This holds because the
                // three channels share width and format and so have equal strides, e.g. 104 each
                // for width 101. The target comes first, then B, G, R.
                DllInterface.fromChannelDll(data.Scan0, dataGray8B.Scan0, dataGray8G.Scan0, dataGray8R.Scan0, ChannelR.Width, ChannelR.Height, data.Stride, dataGray8R.Stride);
                // Each channel is unlocked on its own bitmap, and the output last, so all four
                // locks taken above are released.
                ChannelR.UnlockBits(dataGray8R);
                ChannelG.UnlockBits(dataGray8G);
                ChannelB.UnlockBits(dataGray8B);
                pcBmp.UnlockBits(data);
            }
            return pcBmp;
        }


        /// <summary>
        /// Gray16 灰度图高亮化，将暗部图像提亮；
        /// </summary>
        /// <param name="puchGray16">Gray16灰度图像内存首地址；</param>
        /// <param name="nWidth">图像宽；</param>
        /// <param name="nStride">图像内存行跨度；</param>
        /// <param name="nHeight">图像高；</param>
        /// <param name="Ratio">高亮化比例，建议使用：1.20f。</param>
        public void hightenGray16(IntPtr puchGray16, int nWidth, int nStride, int nHeight, float Ratio)
        {
            // Pass-through; the buffer is changed in place, with the ratio as the last argument.
            DllInterface.hightenGray16Dll(puchGray16, nWidth, nStride, nHeight, Ratio);
        }

        /// <summary>
        /// Gray16 灰度图高亮化，将暗部图像提亮；
        /// </summary>
        /// <param name="Gray16">Gray16灰度图像；</param>
        /// <param name="Ratio">高亮化比例，建议使用：1.20f。</param>
        public void hightenGray16(Bitmap Gray16, float Ratio)
        {
            // Other formats return without change.
            if (Gray16.PixelFormat == PixelFormat.Format16bppGrayScale)
            {
                BitmapData grayData16 = Gray16.LockBits(new Rectangle(0, 0, Gray16.Width, Gray16.Height), ImageLockMode.ReadWrite, Gray16.PixelFormat);
                // Width and stride come from the lock, so a padded 16-bit row (e.g. 204 bytes for
                // width 101) is described exactly.
                DllInterface.hightenGray16Dll(grayData16.Scan0, grayData16.Width, grayData16.Stride, grayData16.Height, Ratio);
                Gray16.UnlockBits(grayData16);
            }
        }

        /// <summary>
        /// 用法：从DIB中提红、绿、蓝通道的灰度图像；按需使用即可；
        /// </summary>
        /// <param name="pcDIB">彩色24位的位图；</param>
        /// <param name="pcGray">通道的灰度位图；</param>
        /// <param name="nBGR">nBGR==0：提取R红色通道，1：提取G通道，2：提取B通道，；</param>
        public bool getChannel(Bitmap pcDIB, ref Bitmap pcGray, int nBGR)
        {
            // Zero width or height is rejected with the same message as a wrong format. The method
            // returns false and leaves pcGray untouched.
            if (pcDIB.PixelFormat != PixelFormat.Format24bppRgb || pcDIB.Width == 0 || pcDIB.Height == 0)
            {
                LastError = "Picture is not 24bit.";
                return false;
            }

            // An existing target of the right size is reused as it is. One of a different size is
            // disposed and replaced, and the ref parameter hands the new bitmap back to the
            // caller.
            if (pcGray != null)
            {
                if (pcGray.Width != pcDIB.Width || pcGray.Height != pcDIB.Height)
                {
                    // The old bitmap is disposed here because the caller's variable is about to
                    // point at a new one. Any other reference to it becomes unusable.
                    pcGray.Dispose();
                    pcGray = null;
                }
            }
            if (pcGray == null)
            {
                // A new 8bpp bitmap is created only when no usable target remains, so repeated
                // calls at the same size allocate once.
                pcGray = new Bitmap(pcDIB.Width, pcDIB.Height, PixelFormat.Format8bppIndexed);
            }

            // The gray ramp is rewritten even on a reused bitmap, so its palette always ends up as
            // RGB(i,i,i).
            ColorPalette palette = pcGray.Palette;
            for (int i = 0; i < palette.Entries.Length; i++)
            {
                palette.Entries[i] = Color.FromArgb(i, i, i);
            }
            pcGray.Palette = palette;

            // Both bitmaps stay locked across the native call. Scan0 and Stride are valid only
            // while the locks are held.
            BitmapData bmpDIB = pcDIB.LockBits(new Rectangle(0, 0, pcDIB.Width, pcDIB.Height), ImageLockMode.ReadWrite, pcDIB.PixelFormat);
            BitmapData bmpGray = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite, pcGray.PixelFormat);

            // Width and Height come from the source lock. Each bitmap's own stride is passed, and
            // nBGR is forwarded unchanged.
            DllInterface.getChannelDll(bmpDIB.Scan0, bmpGray.Scan0, bmpDIB.Width, bmpDIB.Height, bmpDIB.Stride, bmpGray.Stride, nBGR);

            // The locks are released in reverse order, gray first; true is returned only after
            // both are released.
            pcGray.UnlockBits(bmpGray);
            pcDIB.UnlockBits(bmpDIB);
            return true;
        }


        /// <summary>
        /// 镜像翻转图片，支持 Mono 与 Color24 图片的镜像翻转；
        /// </summary>
        /// <param name="pcBmp">待翻转的图片；</param>
        /// <param name="bFlipH">水平翻转（例如从左到右）；</param>
        /// <param name="bFlipV">垂直翻转（例如从上到下）。</param>
        public void FlipBmp(ref Bitmap pcBmp, bool bFlipH, bool bFlipV)
        {
            // Only 8bpp indexed, 16bpp grayscale and 24bpp RGB are handled. Anything else returns
            // at once with the bitmap unchanged and no LastError.
            if (pcBmp.PixelFormat != PixelFormat.Format8bppIndexed
                && pcBmp.PixelFormat != PixelFormat.Format16bppGrayScale
                && pcBmp.PixelFormat != PixelFormat.Format24bppRgb)
            {
                return;
            }
            // One lock serves all three cases. The pixel format then picks which native flip
            // receives the buffer.
            BitmapData bmpData = pcBmp.LockBits(new Rectangle(0, 0, pcBmp.Width, pcBmp.Height), ImageLockMode.ReadWrite, pcBmp.PixelFormat);

            // The three branches differ only in the export called. All flip the locked buffer in
            // place with the same width, stride and height.
            if (pcBmp.PixelFormat == PixelFormat.Format8bppIndexed)
            {
                DllInterface.FlipGray8Dll(bmpData.Scan0, bmpData.Width, bmpData.Stride, bmpData.Height, bFlipH, bFlipV);
            }
            else if (pcBmp.PixelFormat == PixelFormat.Format16bppGrayScale)
            {
                DllInterface.FlipGray16Dll(bmpData.Scan0, bmpData.Width, bmpData.Stride, bmpData.Height, bFlipH, bFlipV);
            }
            else
            {
                DllInterface.FlipDIBDll(bmpData.Scan0, bmpData.Width, bmpData.Stride, bmpData.Height, bFlipH, bFlipV);
            }

            // The same object referenced by pcBmp is modified; the ref parameter is not reassigned
            // here.
            pcBmp.UnlockBits(bmpData);
        }

        /// <summary>
        /// 将16位图转存为raw文件:文件.raw和信息文件.raw.info，
        /// </summary>
        /// <param name="strFileName">待存储的Gray16文件名；</param>
        /// <param name="bmp16">传入的Gray16图像</param>
        public void SaveRaw16(string strFileName, Bitmap bmp16)
        {
            // ReadOnly is enough because the pixels are only copied out. The lock is released in
            // the finally block whether or not writing succeeds.
            var data = bmp16.LockBits(new Rectangle(Point.Empty, bmp16.Size), ImageLockMode.ReadOnly, bmp16.PixelFormat);
            // The catch rethrows unchanged, so callers still see any IO exception. The finally
            // unlock still runs first.
            try
            {
                using (var fsCache = new FileStream(strFileName, FileMode.Create))
                {
                    // The whole locked block, padding included, is copied into managed memory
                    // once. The file is then written from that array.
                    int nBytes = data.Stride * data.Height;
                    byte[] buff = new byte[nBytes];
                    Marshal.Copy(data.Scan0, buff, 0, nBytes);
                    for (int i = 0; i < data.Height; i++)
                    {
                        // Each row is written from offset Stride*i with length Width*2, which
                        // drops the row padding. For example, width 101 gives a stride of 204, but
                        // only 202 bytes per row reach the file, so it holds exactly 101*2*Height
                        // bytes.
                        fsCache.Write(buff, data.Stride * i, data.Width * 2);
                    }
                }

                // The side file name is strFileName with ".info" appended. It holds text such as
                // "101,50", encoded with Encoding.Default, the same encoding LoadRaw16 decodes
                // with.
                using (var fsCache = new FileStream(strFileName + ".info", FileMode.Create))
                {
                    byte[] buff = System.Text.Encoding.Default.GetBytes(string.Format("{0},{1}", data.Width, data.Height));
                    fsCache.Write(buff, 0, buff.Length);
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                bmp16.UnlockBits(data);
            }
        }


        /// <summary>
        /// 将raw格式文件转存入16位图,需要传入raw文件名.raw和信息文件名.raw.info，
        /// </summary>
        /// <param name="strFileName">带存储的raw格式的Gray16文件名；</param>
        public Bitmap LoadRaw16(string strFileName)
        {
            try
            {
                int nWidth = 0;
                int nHeight = 0;

                // The info file is required and read first. Without it the method returns null and
                // LastError names the missing file.
                if (File.Exists(strFileName + ".info"))
                {
                    using (var fsCache = new FileStream(strFileName + ".info", FileMode.Open, FileAccess.Read))
                    {
                        byte[] buff = new byte[fsCache.Length];
                        fsCache.Read(buff, 0, buff.Length);
                        // The text is split at the comma into width and height. A malformed value
                        // makes int.Parse throw, and the outer catch turns that into LastError and
                        // null.
                        string[] strPara = System.Text.Encoding.Default.GetString(buff).Split(',');
                        nWidth = int.Parse(strPara[0]);
                        nHeight = int.Parse(strPara[1]);
                    }
                }
                else
                {
                    LastError = $"Raw16 info file:\"{strFileName + ".info"}\" is not exist.";
                    return null;
                }

                // The pixel file is checked only after the size is known, and its absence also
                // gives null with a message.
                if (File.Exists(strFileName))
                {
                    using (var fsCache = new FileStream(strFileName, FileMode.Open, FileAccess.Read))
                    {
                        byte[] buff = new byte[fsCache.Length];
                        fsCache.Read(buff, 0, buff.Length);
                        // The bitmap is created before the length check, so the mismatch branch
                        // must unlock and dispose it before returning.
                        Bitmap bmp = new Bitmap(nWidth, nHeight, PixelFormat.Format16bppGrayScale);
                        BitmapData data = bmp.LockBits(new Rectangle(Point.Empty, bmp.Size), ImageLockMode.ReadWrite, bmp.PixelFormat);
                        // The product is computed as long so large sizes do not overflow. For
                        // example, 40000*40000*2 is 3,200,000,000, above int.MaxValue of
                        // 2,147,483,647. A longer file passes, and bytes beyond that size are
                        // ignored.
                        if (fsCache.Length >= (long)nWidth * nHeight * 2)
                        {
                            IntPtr ptrDst = data.Scan0;
                            for (int i = 0; i < nHeight; i++)
                            {
                                // Source row i starts at i*nWidth*2 in the unpadded file. The
                                // target pointer advances by Stride, so padding is skipped on the
                                // bitmap side, the reverse of SaveRaw16.
                                Marshal.Copy(buff, i * nWidth * 2, ptrDst, nWidth * 2);
                                ptrDst += data.Stride;
                            }
                            // The unlock must come before returning so the caller receives a
                            // usable bitmap.
                            bmp.UnlockBits(data);

                            return bmp;
                        }
                        else
                        {
                            // A file shorter than width*height*2 bytes cannot fill the image, so
                            // the partly built bitmap is released and null is returned.
                            LastError = $"Raw16 file data length is not match the size.";
                            bmp.UnlockBits(data);
                            bmp.Dispose();
                            return null;
                        }
                    }
                }
                else
                {
                    LastError = $"Raw16 file:\"{strFileName}\" is not exist.";
                    return null;
                }
            }
            catch (Exception ex)
            {
                // Any exception in parsing, opening or bitmap creation ends here. Only its message
                // is kept in LastError, and null is returned.
                LastError = ex.Message;
                return null;
            }
        }


        /// <summary>
        /// 拷贝图片，用于保存图像；
        /// </summary>
        /// <param name="pcBmp">图像；</param>
        public Bitmap CopyImage(Bitmap pcBmp)
        {
            // The target has the source's width, height and format, so both locks report the same
            // stride. One block copy then reproduces every row, padding included.
            Bitmap pcBmpTarget = new Bitmap(pcBmp.Width, pcBmp.Height, pcBmp.PixelFormat);
            BitmapData bmpDataW = pcBmp.LockBits(new Rectangle(0, 0, pcBmp.Width, pcBmp.Height), ImageLockMode.ReadWrite, pcBmp.PixelFormat);
            BitmapData bmpDataTarget = pcBmpTarget.LockBits(new Rectangle(0, 0, pcBmpTarget.Width, pcBmpTarget.Height), ImageLockMode.ReadWrite, pcBmpTarget.PixelFormat);
            IntPtr pSrc = bmpDataW.Scan0;
            // Stride*Height bytes are copied. For example, 24bpp at width 101 and height 10 gives
            // 304*10 = 3040 bytes.
            CopyMemory(bmpDataTarget.Scan0, pSrc, bmpDataW.Stride * bmpDataW.Height);

            pcBmpTarget.UnlockBits(bmpDataTarget);
            pcBmp.UnlockBits(bmpDataW);

            // Only 8bpp targets get a palette, and it is the gray ramp whatever palette the source
            // had. Other formats need no palette step.
            if (pcBmpTarget.PixelFormat == PixelFormat.Format8bppIndexed)
            {
                ColorPalette pcPal_ = pcBmpTarget.Palette;
                for (int i = 0; i < pcPal_.Entries.Length; i++)
                {
                    pcPal_.Entries[i] = Color.FromArgb(i, i, i);
                }
                pcBmpTarget.Palette = pcPal_;
            }
            return pcBmpTarget;
        }

        /// <summary>
        /// Imported from Kernel32 with no explicit calling convention, unlike the Cdecl imports
        /// above. Length is marshalled as a 32-bit unsigned value.
        /// </summary>
        [DllImport("Kernel32.dll", EntryPoint = "RtlMoveMemory")]
        private static extern void CopyMemory(IntPtr Destination, IntPtr Source, [MarshalAs(UnmanagedType.U4)] int Length);
#endregion

#region 枚举
        /// <summary>
        /// The enum values are sent to the native side as plain ints. Renumbering or reordering
        /// members would change which pattern the native code receives.
        /// </summary>
        public enum BayerType { BGGR = 0, RGGB = 1, GRBG = 2, GBRG = 3 }
        /// <summary>
        /// Cast to int in the YUV422 wrappers, so the declared numbers 0 to 3 are what cross the
        /// call.
        /// </summary>
        public enum YUV422_Type { YUYV = 0, YVYU = 1, VYUY = 2, UYVY = 3 }
        /// <summary>
        /// Two values for the YUV420 wrappers, 0 for UV and 1 for VU.
        /// </summary>
        public enum YUV420_Type { UV = 0, VU = 1 }
#endregion
    }
}
