/*
 * Wraps two native routines for 8-bit indexed gray bitmaps, scratch detection and mask creation,
 * and declares the result records this partial class exposes. Each managed wrapper checks pixel
 * formats, turns the optional OK and NG polygons into a flat vertex array and flags through
 * buildOKNGInfo, locks the bitmap bits for the native call and unlocks them afterward. findScratch
 * gives the native side a fixed int buffer of five values per scratch and rebuilds Scratch records
 * from the count it returns. Failures leave a message in LastError and return false.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;
using System.Drawing;

namespace EVSArithmCaller
{
    public partial class EVSArithm
    {
        /// <summary>
        /// 伤痕检测
        /// </summary>
        /// <param name="puchGray8">输入图像GRAY8格式字符串的首地址(Scan0)</param>
        /// <param name="nWidth">输入图像宽度</param>
        /// <param name="nStride">输入图像每行的字节数</param>
        /// <param name="nHeight">输入图像高度</param>
        /// <param name="ProbeLen">单次检测矩形的宽带(延伸方向)</param>
        /// <param name="ContainRatio">污点在矩形内占有的最小比例，浮点数，小于1</param>
        /// <param name="MaxThickess">污点的最大厚度(宽度方向)</param>
        /// <param name="Contrast">对比度的阈值</param>
        /// <param name="ScratchType">污点的类型 0:凹伤; 1: 凸伤; 2 : 凹凸伤</param>
        /// <param name="MinSize">最小面积</param>
        /// <param name="Acc">搜索精度等级，不同等级检测速度和强度不同，值越大速度越慢，但是精确度越高，大于5时，效果和等级5相同</param> 
        /// <param name="ScratchInfo">探测到的伤痕的位置和大小信息</param> 
        /// <param name="BuffLen">ScratchInfo缓冲区的长度,需要根据最大的缺陷数量进行开辟</param>
        /// <param name="pnVerts">OK/NG区域顶点数据首地址(X1, Y1, X2, Y2, X3, Y3.....)</param>
        /// <param name="nVertNum">顶点的数量</param>
        /// <param name="bHaveOKROI">OK区域标志位, true: 顶点数据中的第1个区域是OK, 后续的是NG;false: 顶点数据的N个区域都是NG</param>
        /// <param name="bHaveNGROI">NG区域标志位</param>
        /// <param name="Mask">遮罩图像的首地址(Scan0)，无遮罩时为IntPtr.Zero</param>
        /// <returns> {>= 0}: ScratchInfo中有效数据的长度</returns>
        /// <returns>{-1}: 输入数据错误</returns>
        /// <returns>{-2}: 内存申请失败</returns>
        /// <returns>{-4}: 内部调用错误</returns>
        /// <returns>{-5}: 探测模式不正确</returns> 
        [DllImport("EVSArithm.dll", EntryPoint = "findScratch", CallingConvention = CallingConvention.Cdecl)]
        public static extern int findScratch(IntPtr puchGray8, int nWidth, int nStride, int nHeight
                                            , int ProbeLen, float ContainRatio, int MaxThickess, int Contrast, int ScratchType, int MinSize
                                            , int Acc, int[] ScratchInfo, int BuffLen, int[] pnVerts, int nVertNum, [MarshalAs(UnmanagedType.I1)] bool bHaveOKROI, [MarshalAs(UnmanagedType.I1)] bool bHaveNGROI, IntPtr Mask);

        /// <summary>
        /// 创建遮罩
        /// </summary>
        ///<param name="puchMask">输出图像8bGray格式字符串的首地址(Scan0)</param>
        /// <param name="nWidth">输入图像宽度</param>
        /// <param name="nStride">输入图像每行的字节数</param>
        /// <param name="nHeight">输入图像高度</param>
        /// <param name="pnVerts">顶点数据首地址(X1, Y1, X2, Y2, X3, Y3.....)</param>
        /// <param name="nVertNum">顶点的数量</param>
        /// <param name="bHaveOKROI">ROI区域标志位, true: 顶点数据中的第1个区域是OK, 后续的是NG;false: 顶点数据的N个区域都是NG</param>
        /// <param name="bHaveNGROI">NG区域标志位</param>
        [DllImport("EVSArithm.dll", EntryPoint = "createMask", CallingConvention = CallingConvention.Cdecl)]
        public static extern void createMask(IntPtr puchMask, int nWidth, int nStride, int nHeight, int[] pnVerts, int nVertNum, [MarshalAs(UnmanagedType.I1)] bool bHaveOKROI, [MarshalAs(UnmanagedType.I1)] bool bHaveNGROI);

         

        private static EVSArithm s_pcThis = new EVSArithm();

        /// <summary>
        /// 探测图片上的污点
        /// </summary>
        /// <param name="Gray8">待检测的图片</param>
        /// <param name="ProbeLen">单次检测矩形的宽带(延伸方向)</param>
        /// <param name="ContainRatio">污点在矩形内占有的最小比例，浮点数，小于1</param>
        /// <param name="MaxThickess">污点的最大厚度(宽度方向)</param>
        /// <param name="Contrast">对比度的阈值</param>
        /// <param name="ScratchType">污点的类型 0:凹伤; 1: 凸伤; 2 : 凹凸伤</param>
        /// <param name="MinSize">最小面积</param>
        /// <param name="Acc">搜索精度等级，不同等级检测速度和强度不同，值越大速度越慢，但是精确度越高，大于5时，效果和等级5相同</param> 
        /// <param name="ScratchInfo">探测到的伤痕的位置和大小信息</param>
        /// <param name="MaxScratchNum">探测到的缺陷的最大数量</param>
        /// <param name="apcOKROI">OK区域，可以为null</param>
        /// <param name="apcNGROI">NG区域，可以为null</param>
        /// <param name="Mask">遮罩，可以为null</param>
        public bool findScratch(Bitmap Gray8, int ProbeLen, float ContainRatio, int MaxThickess, int Contrast, int ScratchType, int MinSize
                                    , int Acc, int MaxScratchNum, out Scratch[] ScratchInfo, Point[] apcOKROI = null, Point[][] apcNGROI = null, Bitmap Mask = null)
        {
            // ScratchInfo is set to an empty array first, so every early false return still leaves
            // the out parameter non-null.
            ScratchInfo = new Scratch[0];
            // Only Format8bppIndexed is accepted, because the native routine reads one byte per
            // pixel through Scan0 and Stride.
            if (Gray8.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                LastError = "图片非8位灰度图片.";
                return false;
            }
            // The mask is optional, but when given it must match the input in size and format,
            // since only its Scan0 is passed and the image's own width, stride and height are used
            // with it.
            if (Mask != null)
            {
                if (Mask.Width != Gray8.Width || Mask.Height != Gray8.Height)
                {
                    LastError = "遮罩尺寸必须和输入灰度图相同.";
                    return false;
                }
                if (Mask.PixelFormat != PixelFormat.Format8bppIndexed)
                {
                    LastError = "遮罩必须是8位灰度图片.";
                    return false;
                }
            }
            int[] apnOKNGVert; bool bHaveOK, bHaveNG;
            // Flattens the OK and NG polygons, either of which may be null, into X,Y pairs and
            // reports which kinds are present; the pair layout is why the vertex count passed
            // below is the array length divided by two.
            EVSArithm.buildOKNGInfo(out apnOKNGVert, out bHaveOK, out bHaveNG, apcOKROI, apcNGROI);

            //检查探测精度
            if (Acc < 0) Acc = 0;
            // Together with the line above, Acc is clamped into 0..5 rather than rejected, so 7
            // becomes 5 and -2 becomes 0.
            if (Acc > 5) Acc = 5;
            // MaxThickess and MaxScratchNum are raised to at least 3, so a MaxScratchNum of 0
            // still reserves room for three results.
            if (MaxThickess < 3) MaxThickess = 3;
            if (MaxScratchNum < 3) MaxScratchNum = 3;

            // The image is locked ReadWrite in its own pixel format and must be unlocked on every
            // path after this point.
            BitmapData BmpData = Gray8.LockBits(new Rectangle(0, 0, Gray8.Width, Gray8.Height), ImageLockMode.ReadWrite, Gray8.PixelFormat);
            // Five ints per scratch in X, Y, W, H, Size order: MaxScratchNum 10 gives 50 ints, and
            // that int count, not the scratch count, is passed as BuffLen.
            int[] anScratchData_X_Y_W_H_Size = new int[MaxScratchNum * 5];

            // IntPtr.Zero tells the native routine that there is no mask.
            IntPtr pMask = IntPtr.Zero;
            BitmapData MaskData = null;
            if (Mask != null)
            {
                MaskData = Mask.LockBits(new Rectangle(0, 0, Mask.Width, Mask.Height), ImageLockMode.ReadWrite, PixelFormat.Format8bppIndexed);
                pMask = MaskData.Scan0;
            }
            // The native call writes results in place into the managed buffer and returns the
            // number of scratches found or a negative error code.
            int nRet = EVSArithm.findScratch(BmpData.Scan0, BmpData.Width, BmpData.Stride, BmpData.Height
                                                , ProbeLen, ContainRatio, MaxThickess, Contrast, ScratchType, MinSize
                                                , Acc, anScratchData_X_Y_W_H_Size, anScratchData_X_Y_W_H_Size.Length, apnOKNGVert, apnOKNGVert.Length / 2, bHaveOK, bHaveNG, pMask);
            // Both bitmaps are unlocked before the return code is examined, so an error code still
            // releases the locks.
            if (MaskData != null)
            {
                Mask.UnlockBits(MaskData);
            }
            Gray8.UnlockBits(BmpData);
            // Any negative code goes into LastError with its numeric value, and ScratchInfo stays
            // the empty array set at entry.
            if (nRet < 0)
            {
                LastError = "伤痕检测失败,错误码:" + nRet;
                return false;
            }
            // Result i reads the five ints starting at i*5, so with nRet 2 the entries come from
            // indices 0..4 and 5..9.
            ScratchInfo = new Scratch[nRet];
            for (int i = 0; i < nRet; i++)
            {
                ScratchInfo[i].Pos.X = anScratchData_X_Y_W_H_Size[i * 5 + 0];
                ScratchInfo[i].Pos.Y = anScratchData_X_Y_W_H_Size[i * 5 + 1];
                ScratchInfo[i].Pos.Width = anScratchData_X_Y_W_H_Size[i * 5 + 2];
                ScratchInfo[i].Pos.Height = anScratchData_X_Y_W_H_Size[i * 5 + 3];
                ScratchInfo[i].Size = anScratchData_X_Y_W_H_Size[i * 5 + 4];

            }

            return true;
        }
        /// <summary>
        /// 创建遮罩
        /// </summary>
        public bool createMask(Bitmap Gray8, Point[] apcOKROI, Point[][] apcNGROI)
        {
            // Only 8-bit indexed images are accepted; the mask is written into this bitmap's own
            // pixels and overwrites the image passed in.
            if (Gray8.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                LastError = "图片非8位灰度图片.";
                return false;
            }
            int[] apnOKNGVert; bool bHaveOK, bHaveNG;
            // Uses the same vertex flattening as findScratch, and the vertex count is passed as
            // the number of pairs.
            EVSArithm.buildOKNGInfo(out apnOKNGVert, out bHaveOK, out bHaveNG, apcOKROI, apcNGROI);

            BitmapData BmpData = Gray8.LockBits(new Rectangle(0, 0, Gray8.Width, Gray8.Height), ImageLockMode.ReadWrite, Gray8.PixelFormat);
            // The native routine returns nothing, so once the format check passes this wrapper
            // always reports true.
            EVSArithm.createMask(BmpData.Scan0, BmpData.Width, BmpData.Stride, BmpData.Height, apnOKNGVert, apnOKNGVert.Length / 2, bHaveOK, bHaveNG);
            Gray8.UnlockBits(BmpData);

            return true;
        } 
        /// <summary>
        /// 匹配位置矫正的结果
        /// </summary>
        public class MatchInfo
        {
            /// <summary>
            /// Holds a match reliability together with the rotation Angle and the X/Y offsets of a
            /// correction result.
            /// </summary>
            public float Reliability { get; set; }
            public float Angle { get; set; }
            public float OffX { get; set; }
            public float OffY { get; set; }
        }

       /// <summary>
       /// 面积属性
       /// </summary>
        public struct AreaAttributes
        {
            public float CaliperRatio;
            public float Rectangularity;
            public float Pactness;
        };

        /// <summary>
        /// 孔的圆度
        /// </summary>
        public struct AreaRoundness
        {
            /// <summary>
            /// Holds a bounding box x, y, w, h, the area value size and a float roundness for one
            /// region.
            /// </summary>
            public int x;
            public int y;
            public int w;
            public int h;
            public int size;
            public float roundness;
        };

        /// <summary>
        /// 面积检测的结果
        /// </summary>
        public struct AreaInfo
        {
            /// <summary>
            /// Uses the same bounding-box and size layout as AreaRoundness, without the roundness
            /// value.
            /// </summary>
            public int x;
            public int y;
            public int w;
            public int h;
            public int size;

        };

        /// <summary>
        /// An integer record of one flaw: position, width, height, angle and size, with the angle
        /// stored as a whole int.
        /// </summary>
        public struct FlawInfo
        {
            public int x;
            public int y;
            public int width;
            public int height;
            public int angle;
            public int size;
        };

        /// <summary>
        /// Describes a rectangle by its float center, width, height and angle rather than by a
        /// corner.
        /// </summary>
        public struct ROI
        {
            public float CenX;
            public float CenY;
            public float Width;
            public float Height;
            public float Angle;
        };
        
        /// <summary>
        /// One scratch from findScratch: Pos takes X, Y, W and H from the native buffer, and Size
        /// takes the fifth value.
        /// </summary>
        public struct Scratch
        {
            public Rectangle Pos;
            public int Size;
        };
    }
}
