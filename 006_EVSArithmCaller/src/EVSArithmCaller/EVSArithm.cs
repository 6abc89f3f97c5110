/*
 * Binds the exports of the native EVSArithm.dll to static extern methods of the partial class
 * EVSArithm, each C# name being the export name with a Dll suffix, all using the cdecl convention.
 * Pixel data never crosses as managed arrays: callers pass IntPtr buffers they allocate and keep
 * alive, together with width, usually stride, and height, and read results back from those
 * buffers, from int or float arrays, from ref arguments or from return values. Polygon regions
 * travel as an int[] of vertices with a separate count and two one-byte OK/NG flags. The only
 * state that links separate calls in these signatures is the integer template ID passed to the
 * template methods. ntdll's memset and memcpy are bound at the end for filling and copying those
 * unmanaged buffers.
 */
using System;
using System.Runtime.InteropServices;

namespace EVSArithmCaller
{
    public partial class EVSArithm
    {
        //*
        //* *****common function start*****************
        //*

        [DllImport("EVSArithm.dll", EntryPoint = "DIB2Gray", CallingConvention = CallingConvention.Cdecl)]
        public static extern void DIB2GrayDll(IntPtr puchDIB, IntPtr puchGrayAligned, int nWidth, int nHeight);

        /// <summary>
        /// Source and destination are separate IntPtr buffers, and nStride is passed apart from
        /// nWidth, so a buffer whose rows are padded (width 1001 stored in rows of 1004 bytes) must
        /// be described by its real pitch in nStride and its visible width in nWidth. The marshaler
        /// copies only the pointer values, so both buffers must stay allocated and unmoved until
        /// the call returns. Nothing here checks that they hold nStride × nHeight bytes. nThreshold
        /// goes by value as a plain int, so any range limit can only come from the native side.
        /// </summary>
        [DllImport("EVSArithm.dll", EntryPoint = "Gray2Mono", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Gray2MonoDll(IntPtr puchGray, IntPtr puchMono, int nWidth, int nStride, int nHeight, int nThreshold);

        /// <summary>
        /// The int[] pnVerts is blittable, so the marshaler pins it and passes a pointer to its
        /// first element instead of copying it. The native code gets no array length, so nVertNum
        /// is the only count it sees and must agree with the vertices actually stored. A null array
        /// is passed as a null pointer. Each bool is marshaled as one byte (I1) to match a one-byte
        /// native bool. The default four-byte BOOL would shift every later argument. The average
        /// comes back as the int return value.
        /// </summary>
        [DllImport("EVSArithm.dll", EntryPoint = "getGrayAverage", CallingConvention = CallingConvention.Cdecl)]
        public static extern int getGrayAverageDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, int[] pnVerts, int nVertNum, [MarshalAs(UnmanagedType.I1)] bool bHaveOKROI, [MarshalAs(UnmanagedType.I1)] bool bHaveNGROI);

        /// <summary>
        /// The three channel averages come back through ref int arguments. Each is passed as the
        /// address of the caller's variable, so C# requires the variables to be definitely assigned
        /// before the call, for example int r = 0, g = 0, b = 0, and after return they hold
        /// whatever the native routine stored. Unlike the grey averages, nothing is returned.
        /// nThresh and the region arguments (vertex array, count, OK/NG one-byte flags) are
        /// marshaled as in getGrayAverageDll.
        /// </summary>
        [DllImport("EVSArithm.dll", EntryPoint = "getDIBChannelAverage", CallingConvention = CallingConvention.Cdecl)]
        public static extern void getDIBChannelAverageDll(IntPtr puchDIB, int nWidth, int nStride, int nHeight, int nThresh, int[] pnVerts, int nVertNum, [MarshalAs(UnmanagedType.I1)] bool bHaveOKROI, [MarshalAs(UnmanagedType.I1)] bool bHaveNGROI,
                                                              ref int nAvgR, ref int nAvgG, ref int nAvgB);

        /// <summary>
        /// Takes exactly the same arguments as getGrayAverageDll and also returns a single int, so
        /// the two are interchangeable at the call site. Passing the wrong one compiles and only
        /// changes which native export runs. The vertex array is pinned for the duration of the
        /// call only, so it may be reused or changed as soon as the call returns.
        /// </summary>
        [DllImport("EVSArithm.dll", EntryPoint = "getGrayMidVal", CallingConvention = CallingConvention.Cdecl)]
        public static extern int getGrayMidValDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, int[] pnVerts, int nVertNum, [MarshalAs(UnmanagedType.I1)] bool bHaveOKROI, [MarshalAs(UnmanagedType.I1)] bool bHaveNGROI);

        /// <summary>
        /// pnHistogram256 is a blittable int[], so it is pinned and the native routine writes
        /// straight into the caller's array and no copy-back step is needed. No length travels with
        /// it, so the size of the managed array is the only limit and the wrapper checks nothing.
        /// The array is not cleared here, so whether it must start at zero depends on the native
        /// side. The vertex array and its count and the two one-byte flags select the region, as in
        /// getGrayAverageDll.
        /// </summary>
        [DllImport("EVSArithm.dll", EntryPoint = "getHistogram", CallingConvention = CallingConvention.Cdecl)]
        public static extern void getHistogramDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, int[] pnVerts, int nVertNum, [MarshalAs(UnmanagedType.I1)] bool bHaveOKROI, [MarshalAs(UnmanagedType.I1)] bool bHaveNGROI, int[] pnHistogram256);

        /// <summary>
        /// Reads puchGray and writes puchGrayBackContrast, two distinct IntPtr buffers that share
        /// one nWidth, nStride and nHeight, so both must use the same row layout. nBackVal goes by
        /// value. bBright and bDark are two independent one-byte bools, so all four true/false
        /// combinations reach the native code unchanged.
        /// </summary>
        [DllImport("EVSArithm.dll", EntryPoint = "Gray2BackContrast", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Gray2BackContrastDll(IntPtr puchGray, IntPtr puchGrayBackContrast, int nWidth, int nStride, int nHeight, int nBackVal, [MarshalAs(UnmanagedType.I1)] bool bBright, [MarshalAs(UnmanagedType.I1)] bool bDark);


        /// <summary>
        /// Only width and height are passed, with no stride, so this call has no way to describe
        /// padded rows for either buffer. Each side's layout is fixed by whatever the native
        /// routine assumes. It takes the same four argument types as Gray2GrayAlignedDll with the
        /// roles of the two pointers swapped, so swapping the two IntPtr arguments by mistake still
        /// compiles and writes into the wrong buffer.
        /// </summary>
        [DllImport("EVSArithm.dll", EntryPoint = "GrayAligned2Gray", CallingConvention = CallingConvention.Cdecl)]
        public static extern void GrayAligned2GrayDll(IntPtr puchGrayAligned, IntPtr puchGray, int nWidth, int nHeight);

        /// <summary>
        /// Mirror of GrayAligned2GrayDll: here the first pointer is the plain grey source and the
        /// second the aligned destination. Because both are untyped IntPtr, the compiler cannot
        /// catch a reversed order, and a reversed order overwrites the source data.
        /// </summary>
        [DllImport("EVSArithm.dll", EntryPoint = "Gray2GrayAligned", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Gray2GrayAlignedDll(IntPtr puchGray, IntPtr puchGrayAligned, int nWidth, int nHeight);

        /// EVSArithm.DLL测量直线的算法
        /// <summary> Grasps the line described by nCenterX,nCenterY(the contour of the object
        /// will be the largest contour that across the center).
        /// </summary> 
        [DllImport("EVSArithm.dll", EntryPoint = "GraspLine", CallingConvention = CallingConvention.Cdecl), ]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GraspLineDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, int nROIHalfWidth, int nROIHalfHeight, int nROICenterX, int nROICenterY,
                                                   float fROIRotateAngle, int nSegNum, int nDenoiseWidth, int nScanLinePerGroup, int nContrastThreshold, int nDarkToBright,
                                                   int nScanType, [MarshalAs(UnmanagedType.I1)] bool bStabilize, int nStabilizeWidth, int nSubPixDeg, IntPtr pfResultLine, IntPtr pfVerts);


        /// <summary>
        /// 测量直线的智能算法
        /// </summary>
        /// <param name="puchGray"></param>
        /// <param name="nWidth"></param>
        /// <param name="nStride"></param>
        /// <param name="nHeight"></param>
        /// <param name="nROIHalfWidth"></param>
        /// <param name="nROIHalfHeight"></param>
        /// <param name="nROICenterX"></param>
        /// <param name="nROICenterY"></param>
        /// <param name="fROIRotateAngle"></param>
        /// <param name="nSegNum"></param>
        /// <param name="nDarkToBright"></param>
        /// <param name="bStabilize"></param>
        /// <param name="nStabilizeWidth"></param>
        /// <param name="nSubPixDeg"></param>
        /// <param name="pfResultLine"></param>
        /// <param name="pfVerts"></param>
        /// <param name="pfMinDev"></param>
        /// <returns></returns>
        [DllImport("EVSArithm.dll", EntryPoint = "GraspLineSmart", CallingConvention = CallingConvention.Cdecl), ]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GraspLineSmartDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, int nROIHalfWidth, int nROIHalfHeight, int nROICenterX, int nROICenterY,
                                                   float fROIRotateAngle, int nSegNum, int nDarkToBright, [MarshalAs(UnmanagedType.I1)] bool bStabilize, int nStabilizeWidth, 
                                                   int nSubPixDeg, float[] pfResultLine, float[] pfVerts,ref float pfMinDev, int nThreadBorderWidth);

        /// <summary>
        /// 测量圆弧的智能算法
        /// </summary>
        /// <param name="puchGray"></param>
        /// <param name="nWidth"></param>
        /// <param name="nStride"></param>
        /// <param name="nHeight"></param>
        /// <param name="nCenterX"></param>
        /// <param name="nCenterY"></param>
        /// <param name="nOuterRadius"></param>
        /// <param name="nInnerRadius"></param>
        /// <param name="fStartAngle"></param>
        /// <param name="fEndAngle"></param>
        /// <param name="bInnerToOuter"></param>
        /// <param name="nSectorNum"></param>
        /// <param name="pfCircle"></param>
        /// <param name="pfVerts"></param>
        /// <param name="nDarkToBright"></param>
        /// <param name="bStabilize"></param>
        /// <param name="nStabilizeWidth"></param>
        /// <param name="nSubPixDeg"></param>
        /// <param name="pfMinDev"></param>
        /// <returns></returns>
        [DllImport("EVSArithm.dll", EntryPoint = "GraspCircleSmart", CallingConvention = CallingConvention.Cdecl), ]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GraspCircleSmartDll(IntPtr puchGray, int nWidth, int nStride, int nHeight,
                                                   int nCenterX, int nCenterY, int nOuterRadius, int nInnerRadius,
                                                   float fStartAngle, float fEndAngle, [MarshalAs(UnmanagedType.I1)] bool bInnerToOuter, int nSectorNum,
                                                   float[] pfCircle, float[] pfVerts, int nDarkToBright, [MarshalAs(UnmanagedType.I1)] bool bStabilize, int nStabilizeWidth,
                                                   int nSubPixDeg, ref float pfMinDev, int nThreadBorderWidth);

        /// <summary>计算直线度误差 </summary>
        [DllImport("EVSArithm.dll", EntryPoint = "getStraightness", CallingConvention = CallingConvention.Cdecl), ]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool getStraightnessDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, int nROIHalfWidth, int nROIHalfHeight, int nROICenterX, int nROICenterY,
                                                   float fROIRotateAngle, int nSegNum, int nDenoiseWidth, int nScanLinePerGroup, int nContrastThreshold,int nDarkToBright, 
                                                   int nScanType, float[] pfResultLine, float[] pfVerts, ref float fStraightness);

        /// EVSArithm.DLL测量圆（孔）的算法.
        /// <summary>
        /// Grasps the circle(s) described by nCenterX,nCenterY(the ring will be the
        /// contour across the center).
        /// </summary>
        [DllImport("EVSArithm.dll", EntryPoint = "GraspCircle", CallingConvention = CallingConvention.Cdecl), ]
        [return: MarshalAs(UnmanagedType.I1)]

        /// EVSArithm.DLL测量扇形（环）的算法.
        /// <summary>
        /// 测量扇形（环）的算法. 
        /// </summary>
        /// <param name="puchGray"></param>
        /// <param name="nWidth"></param>
        /// <param name="nStride"></param>
        /// <param name="nHeight"></param>
        /// <param name="nCenterX"></param>
        /// <param name="nCenterY"></param>
        /// <param name="nOuterRadius"></param>
        /// <param name="nInnerRadius"></param>
        /// <param name="fStartAngle"></param>
        /// <param name="fEndAngle"></param>
        /// <param name="bInnerToOuter"></param>
        /// <param name="nDarkToBright"></param>
        /// <param name="nContrastThreshold"></param>
        /// <param name="nSectorNum"></param>
        /// <param name="nDenoiseWidth"></param>
        /// <param name="nScanLinePerGroup"></param>
        /// <param name="nScanType"></param>
        /// <param name="bStabilize"></param>
        /// <param name="nStabilizeWidth"></param>
        /// <param name="nSubPixDeg"></param>
        /// <param name="pfCircle">在STRING中的数据为Array[6], 分别是x, y, far1, far2, r1, r2.</param>
        /// <param name="pfVerts"></param>
        /// <returns></returns>
        public static extern bool GraspCircleDll(IntPtr puchGray, int nWidth, int nStride, int nHeight,
                                                   int nCenterX, int nCenterY, int nOuterRadius, int nInnerRadius,
                                                   float fStartAngle, float fEndAngle, [MarshalAs(UnmanagedType.I1)] bool bInnerToOuter, int nDarkToBright, int nContrastThreshold, int nSectorNum,
                                                   int nDenoiseWidth, int nScanLinePerGroup, int nScanType, [MarshalAs(UnmanagedType.I1)] bool bStabilize, int nStabilizeWidth,
                                                   int nSubPixDeg, IntPtr pfCircle, IntPtr pfVerts);

        /// <summary>
        /// 计算轮廓的圆度
        /// </summary>
        /// <param name="puchGray">灰度图像指针</param>
        /// <param name="nWidth">灰度图像宽度</param>
        /// <param name="nStride">灰度图像Stride，图像每行实际内存宽度(用不到，可以忽略)</param>
        /// <param name="nHeight">灰度图像高度</param>
        /// <param name="nThresh">轮廓定位阈值</param>
        /// <param name="nMaxNoiseWidth">最大杂点尺寸</param>
        /// <param name="bBlackBack">true黑背景，目标轮廓是白色</param>
        /// <param name="afCircles">输出的圆轮廓，连续以中心x中心y,圆度组成四个整数失考。如果此范围发现两个圆轮廓，则返回整数8(2*4=8);没有发现则返回零</param>
        /// <returns></returns>
        [DllImport("EVSArithm.dll", EntryPoint = "getRoundness", CallingConvention = CallingConvention.Cdecl), ]
        public static extern void getRoundnessDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, int nThresh, int nMaxNoiseWidth, [MarshalAs(UnmanagedType.I1)] bool bBlackBack, IntPtr afCircles);


        /// <summary>测量角度的算法 </summary>
        [DllImport("EVSArithm.dll", EntryPoint = "GraspAngle", CallingConvention = CallingConvention.Cdecl), ]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GraspAngleDll(IntPtr puchGray, int nWidth, int nStride, int nHeight,
                                                   int nCenterX, int nCenterY, int nOuterRadius, int nInnerRadius,
                                                   float fStartAngle, float fEndAngle, int nDarkToBright, int nContrastThreshold, int nSegNum, int nDenoiseWidth,
                                                   IntPtr pfBaseAngle, IntPtr pfAngle, IntPtr pfVerts, int nScanType);

        //*
        //* ***** Image shrink ***********
        //*
        [DllImport("EVSArithm.dll", EntryPoint = "scaleGray", CallingConvention = CallingConvention.Cdecl), ]
        public static extern void scaleGrayDll(IntPtr puchGray, int nWidth, int nStride, int nHeight,
                                                   IntPtr puchDstGray, int nDstWidth, int nDstStride, int nDstHeight);

        /// <summary>
        /// Argument order is destination first, then source, the opposite of scaleGrayDll, which
        /// takes the source buffer before the destination. Both are IntPtr with the same width,
        /// stride and height triple, so mixing up the order compiles silently and makes the call
        /// overwrite the source image. nDeg is a plain int passed by value after the source
        /// description.
        /// </summary>
        [DllImport("EVSArithm.dll", EntryPoint = "scaleSmallDeg", CallingConvention = CallingConvention.Cdecl), ]
        public static extern void scaleSmallDegDll(IntPtr puchDst, int nWidthDst, int nStrideDst, int nHeightDst,
                                                   IntPtr puchSrc, int nWidthSrc, int nStrideSrc, int nHeightSrc, int nDeg);

        /// <summary>
        /// 在一幅Mono和一幅Gray中检测出对比度大于一定值的缺陷(x方向或y方向或者只检测亮缺陷或暗缺陷或者全部检测)
        /// </summary>
        /// <param name="puchGray"></param>
        /// <param name="puchMono"></param>
        /// <param name="nWidth"></param>
        /// <param name="nStride"></param>
        /// <param name="nHeight"></param>
        /// <param name="nFlawWidth"></param>
        /// <param name="nContrast"></param>
        /// <param name="nMinThickness"></param>
        /// <param name="bBrightDetail"></param>
        /// <param name="bDarkDetail"></param>
        /// <param name="bX"></param>
        /// <param name="bY"></param>
        /// <param name="puchMsk"></param>
        [DllImport("EVSArithm.dll", EntryPoint = "detectFlawWithContrast", CallingConvention = CallingConvention.Cdecl)]
        public static extern void detectFlawWithContrastDll(IntPtr puchGray, IntPtr puchMono,
			int nWidth, int nStride, int nHeight, int nFlawWidth, int nContrast, int nMinThickness, [MarshalAs(UnmanagedType.I1)] bool bBrightDetail,
            [MarshalAs(UnmanagedType.I1)] bool bDarkDetail, [MarshalAs(UnmanagedType.I1)] bool bX, [MarshalAs(UnmanagedType.I1)] bool bY, int nAcc, IntPtr puchMsk);

        /// <summary>
        /// 切除重复花样,得到缺陷图
        /// </summary>
        /// <param name="puchGray">原图地址</param>
        /// <param name="puchMono">生成结果缺陷地址</param>
        /// <param name="nWidth">图像宽度</param>
        /// <param name="nStride">图像Stride</param>
        /// <param name="nHeight">图像高度</param>
        /// <param name="nContrast">构造的对比度</param>
        /// <param name="nAcc">检测的精度</param>
        /// <param name="fThresh">缺陷检测阈值</param>
        /// <param name="puchMask">图像地址</param>
		[DllImport("EVSArithm.dll", EntryPoint = "detectFlawWithRepeatPattern", CallingConvention = CallingConvention.Cdecl), ]
        public static extern void detectFlawWithRepeatPatternDll(IntPtr puchGray, IntPtr puchMono, int nWidth, int nStride, int nHeight, int nContrast, int nAcc, float fThresh, IntPtr puchMask);

        /// <summary>
        /// 在二值图像中找区域块,用4方向的连通域方法得到区域,为了计算方便，将图片边缘必须留出4个空白边缘
        /// </summary>
        /// <param name="puchMask">获得的区域信息</param>
        /// <returns>区域个数</returns>
		[DllImport("EVSArithm.dll", EntryPoint = "getAreas", CallingConvention = CallingConvention.Cdecl), ]
        public static extern int getAreasDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, int nThresh, [MarshalAs(UnmanagedType.I1)] bool bWhiteOrBlack,
                        int nMinSize, int nMaxSize, int nMinDis, IntPtr pnReBuff, int nBuffLen, [MarshalAs(UnmanagedType.I1)] bool bFilterBorderArea,
                        int[] pnVerts, int nVertNum, [MarshalAs(UnmanagedType.I1)] bool bHaveOKROI, [MarshalAs(UnmanagedType.I1)] bool bHaveNGROI, IntPtr puchMask);


        /// <summary>
        /// pnVals is an int[] that the native code fills in place, because blittable arrays are
        /// pinned and passed by address. Unlike pnVerts, it has no count argument, so its needed
        /// length is fixed entirely by the native routine. The array must be at least that long,
        /// since nothing on this side bounds the writes. The region arguments follow the same
        /// vertex/count/OK/NG pattern used throughout this class.
        /// </summary>
        [DllImport("EVSArithm.dll", EntryPoint = "countAvgBrightnessGray8", CallingConvention = CallingConvention.Cdecl), ]
        public static extern void countAvgBrightnessGray8Dll(IntPtr puchGray, int nWidth, int nStride, int nHeight, int[] pnVals, int[] pnVerts, int nVertNum, [MarshalAs(UnmanagedType.I1)] bool bHaveOKROI, [MarshalAs(UnmanagedType.I1)] bool bHaveNGROI);

        /// <summary>
        /// Results go to the caller-owned pnReBuff with its capacity in nBuffLen, and the int
        /// return is the only value this signature hands back directly. fStartRadius and fEndRadius
        /// are floats, while contrast, scan width and size limits are ints. bWhite, bBlack,
        /// bFilterBorderArea and the two region flags are each sent as one byte. The pnReBuff
        /// memory must stay valid for the whole call; passing a managed array's address requires it
        /// to be pinned first.
        /// </summary>
        [DllImport("EVSArithm.dll", EntryPoint = "getAreasInRingStrip", CallingConvention = CallingConvention.Cdecl), ]
        public static extern int getAreasInRingStripDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, int nContrast, int nScanWidth, [MarshalAs(UnmanagedType.I1)] bool bWhite,[MarshalAs(UnmanagedType.I1)] bool bBlack,
                        int nMinSize, int nMaxSize, IntPtr pnReBuff, int nBuffLen, [MarshalAs(UnmanagedType.I1)] bool bFilterBorderArea, float fStartRadius, float fEndRadius, int[] pnVerts, int nVertNum,
                        [MarshalAs(UnmanagedType.I1)] bool bHaveOKROI, [MarshalAs(UnmanagedType.I1)] bool bHaveNGROI);

        /// <summary>
        /// 移除接触边缘的像素,接触边缘的图块被认为是噪点
        /// </summary>
        [DllImport("EVSArithm.dll", EntryPoint = "removeBorderAreas", CallingConvention = CallingConvention.Cdecl), ]
        public static extern void removeBorderAreasDll(IntPtr puchMono, int nWidth, int nStride, int nHeight, [MarshalAs(UnmanagedType.I1)] bool bWhiteOrBlack);

        /// <summary>
        /// 移除少于某个尺寸的单个区域,或许是用EVSDebugTool标注上去的,横向和纵向长度都小于nMinSize为噪点,将噪点剔除再找个方向尺寸大于nMinSize,但是面积小于nMin的块也被剔除掉,这个操作应该在getarea之后操作
        /// </summary>
        [DllImport("EVSArithm.dll", EntryPoint = "removeSmallAreas", CallingConvention = CallingConvention.Cdecl), ]
        public static extern void removeSmallAreasDll(IntPtr puchMono, int nWidth, int nStride, int nHeight, int nMinSize, [MarshalAs(UnmanagedType.I1)] bool bWhiteOrBlack);

        /// <summary>
        /// 根据QR码确定的标准尺寸计算獲取其他區域的坐標 */
        /// </summary>
        /// <param name="puchGray">灰度图指针</param>
        /// <param name="nWidth">图像宽度</param>
        /// <param name="nHeight">图像高度</param>
        /// <param name="pfPhyCoords">物理坐标的指針，分別是x和y,指针指向length* 2的数量，6代表6组数据</param>
        /// <param name="pfPixCoords">像素坐标的指針,指针指向length 2的数量  6代表6组数据</param>
        /// <param name="nMaxCoordNum">最多坐标数量是否为0找到QR码,没有找到QR码返回</param>
        /// <param name="bSingle">Whether or not only one QR be found</param>
        [DllImport("EVSArithm.dll", EntryPoint = "countPosWithQR", CallingConvention = CallingConvention.Cdecl), ]
        public static extern int countPosWithQRDll(IntPtr puchGray, int nWidth, int nHeight,IntPtr pfPhyCoords, IntPtr pfPixCoords,int nMaxCoordNum, int nDenoise,[MarshalAs(UnmanagedType.I1)] bool bSingle);


        /// <summary> 得到OSTU值,用OTSU值计算灰度图之后的mask可以作为二值化阈值使用
        /// </summary>
        [DllImport("EVSArithm.dll", EntryPoint = "getOSTU", CallingConvention = CallingConvention.Cdecl), ]
        public static extern int getOSTUDll(IntPtr puchGray, int nWidth, int nStride, int nHeight);


		/// <summary> R,G,B各项权重不同的图像转灰度 </summary>
        [DllImport("EVSArithm.dll", EntryPoint = "DIB2GrayWidthSelectCr_HSV", CallingConvention = CallingConvention.Cdecl), ]
        public static extern void DIB2GrayWidthSelectCr_HSVDll(IntPtr puchDIB, IntPtr puchGray, int nWidth, int nHeight, int nDIBStride, int nGrayStride, int nSelectR, int nSelectG, int nSelectB);

		/// <summary> 指定颜色范围的图像转Mono </summary>
        [DllImport("EVSArithm.dll", EntryPoint = "DIB2MonoWidthSelectCr_HSV", CallingConvention = CallingConvention.Cdecl), ]
        public static extern void DIB2MonoWidthSelectCr_HSVDll(IntPtr puchDIB, IntPtr puchMono, int nWidth, int nHeight, int nDIBStride, int nGrayStride, int nSelectR, int nSelectG, int nSelectB, float fRangeH, float fRangeS, float fRangeV);

		/// <summary> 取样一个区域内颜色，该区域为指定区域外切矩形。  </summary>
        [DllImport("EVSArithm.dll", EntryPoint = "pickColor", CallingConvention = CallingConvention.Cdecl), ]
        public static extern void pickColorDll(IntPtr puchDIB, int nWidth, int nDIBStride, int nHeight, int nX, int nY, int nPickBoxWidth, ref int pnR, ref int pnG, ref int pnB);


        /// <summary>载入模版.  </summary>
        [DllImport("EVSArithm.dll", EntryPoint = "loadTemplate", CallingConvention = CallingConvention.Cdecl), ]
        public static extern int loadTemplateDll(int nTmplID, IntPtr puchGrayTemplate, int nWidthTmpl, int nStrideTmpl, int nHeightTmpl, int nBorderContrast, int[] pnVerts, int nVertNum,
                                                       [MarshalAs(UnmanagedType.I1)] bool bHaveOKROI, [MarshalAs(UnmanagedType.I1)] bool bHaveNGROI);


        /// <summary>获得模版的特征点.  </summary>
        [DllImport("EVSArithm.dll", EntryPoint = "getCharactors", CallingConvention = CallingConvention.Cdecl), ]
        public static extern int getCharactorsDll(int nTmplID, IntPtr pnVerts, int nMaxPointsNum);


        /// <summary>在图像中寻找最一致的模版.  </summary>
        [DllImport("EVSArithm.dll", EntryPoint = "countMatchGray8", CallingConvention = CallingConvention.Cdecl), ]
        public static extern float countMatchGray8Dll(int nTmplID, IntPtr puchGray, int nWidth, int nStride, int nHeight, float fMaxRotation, float fShapeMatchRatio,
                                                          ref float pfRotate, ref float pfOffX, ref float pfOffY, int nMaxShapeNum, int nMaxContentNum, IntPtr pnSearchROIRect);


        /// <summary> 在图像中寻找最一致的模版，参数比countMatchGray8多几个  </summary>
        [DllImport("EVSArithm.dll", EntryPoint = "countMatchGray8Ext", CallingConvention = CallingConvention.Cdecl), ]
        public static extern int countMatchGray8ExtDll(int nTmplID, IntPtr puchGray, int nWidth, int nStride, int nHeight, float fMaxRotation, float fShapeMatchRatio, float fMatchRatio,
            IntPtr pfRtBuff, int nBuffLen, int nMaxShapeNum, int nMaxContentNum, IntPtr pnSearchROIRect);


		/// <summary> detectBorderBurr的测试版本，开发版本可以查找多个毛刺. </summary>		
        [DllImport("EVSArithm.dll", EntryPoint = "detectBorderBurr", CallingConvention = CallingConvention.Cdecl), ]
        public static extern int detectBorderBurrDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, IntPtr pfPathVerts, int nVertNum, int nFlawMinThickness, int nFlawMinSize, int nFlawMaxWidth,
                                                         int nFlawMaxHeight, int nContrast, IntPtr pnFlaw, int nBuffLen, IntPtr Mask);


        /// <summary> 寻找Mark​​,切整数精度   </summary>
        [DllImport("EVSArithm.dll", EntryPoint = "findMark", CallingConvention = CallingConvention.Cdecl), ]
        public static extern float findMarkDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, IntPtr puchTmpl, int nWidthTmpl, int nTmplStride, int nHeightTmpl,
                                                   int nAccDeg, int nInaccuracyDeg, [MarshalAs(UnmanagedType.I1)] bool bUseMaskSrc, [MarshalAs(UnmanagedType.I1)] bool bUseMaskTmpl, 
                                                   [MarshalAs(UnmanagedType.I1)] bool bInverseSensative, ref int pnX, ref int pnY);


        /// <summary> 寻找Mark​​的宽角改进版本,切整数精度   </summary>
        [DllImport("EVSArithm.dll", EntryPoint = "findMarkWidthSmallAngle", CallingConvention = CallingConvention.Cdecl), ]
        public static extern float findMarkWidthSmallAngleDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, IntPtr puchTmpl, int nWidthTmpl, int nTmplStride, int nHeightTmpl,
                                                   int nAccDeg, int nInaccuracyDeg, [MarshalAs(UnmanagedType.I1)] bool bUseMaskSrc, [MarshalAs(UnmanagedType.I1)] bool bUseMaskTmpl,
                                                   [MarshalAs(UnmanagedType.I1)] bool bInverseSensative, ref int pnX, ref int pnY, ref float pfAngle);

		/// <summary> findMarkDll的扩展版 寻找Mark​​,切整数精度   </summary>
        [DllImport("EVSArithm.dll", EntryPoint = "findMarkExt", CallingConvention = CallingConvention.Cdecl), ]
        public static extern int findMarkExtDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, IntPtr puchTmpl, int nWidthTmpl, int nTmplStride, int nHeightTmpl,
                                                   int nAccDeg, int nInaccuracyDeg, float fMinMatch, [MarshalAs(UnmanagedType.I1)] bool bUseMaskSrc, [MarshalAs(UnmanagedType.I1)] bool bUseMaskTmpl,
                                                   [MarshalAs(UnmanagedType.I1)] bool bInverseSensative, IntPtr pnBuff, int nBuffLen);


        /// <summary>  去除mask区域内的值 </summary>
        [DllImport("EVSArithm.dll", EntryPoint = "applyMask2Bmp", CallingConvention = CallingConvention.Cdecl), ]
        public static extern void applyMask2BmpDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, IntPtr puchMask, int nWidthMsk, int nMskStride, int nHeightMsk);

		/// <summary> 仅保留ROI内数值   </summary>
        [DllImport("EVSArithm.dll", EntryPoint = "applyROI2Bmp", CallingConvention = CallingConvention.Cdecl), ]
        public static extern void applyROI2BmpDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, int[] pnVerts, int nVertNum, [MarshalAs(UnmanagedType.I1)] bool bHaveOKROI, [MarshalAs(UnmanagedType.I1)] bool bHaveNGROI);
        


        /// <summary>
        /// 灰度图像转彩色图像
        /// </summary>
        /// <param name="puchGray">灰度图像指针</param>
        /// <param name="puchDIB">彩色图像指针</param>
        /// <param name="nWidth">图像宽度</param>
        /// <param name="nHeight">图像高度</param>
        [DllImport("EVSArithm.dll", EntryPoint = "Gray2DIB", CallingConvention = CallingConvention.Cdecl), ]
        public static extern void Gray2DIBDll(IntPtr puchGray, IntPtr puchDIB, int nWidth, int nHeight);

        /// <summary>
        /// Works in place on a single buffer: no destination pointer exists, so the image passed in
        /// is the one changed. nOffX and nOffY are signed ints, so negative values reach the native
        /// code unchanged. The width, stride and height triple must describe that one buffer.
        /// </summary>
        [DllImport("EVSArithm.dll", EntryPoint = "moveGray", CallingConvention = CallingConvention.Cdecl)]
        public static extern void moveGrayDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, int nOffX, int nOffY);

        /// <summary>
        /// DIBGetRChannelDll, DIBGetGChannelDll and DIBGetBChannelDll share this exact signature
        /// (colour source, grey destination, width, height) and differ only in the export they
        /// bind. No stride is passed, so neither buffer can describe padded rows to these three
        /// routines.
        /// </summary>
        [DllImport("EVSArithm.dll", EntryPoint = "DIBGetRChannel", CallingConvention = CallingConvention.Cdecl)]
        public static extern void DIBGetRChannelDll(IntPtr puchDIB, IntPtr puchGray, int nWidth, int nHeight);
        
        /// <summary>
        /// Same arguments and ownership rules as DIBGetRChannelDll. The destination grey buffer is
        /// fully caller-owned and must not be freed or moved before the call returns.
        /// </summary>
        [DllImport("EVSArithm.dll", EntryPoint = "DIBGetGChannel", CallingConvention = CallingConvention.Cdecl)]
        public static extern void DIBGetGChannelDll(IntPtr puchDIB, IntPtr puchGray, int nWidth, int nHeight);
        
        /// <summary>
        /// Last of the three channel extractors. Because all three share one signature, code that
        /// switches between channels needs only to choose the method; the buffers and sizes are
        /// passed the same way.
        /// </summary>
        [DllImport("EVSArithm.dll", EntryPoint = "DIBGetBChannel", CallingConvention = CallingConvention.Cdecl)]
        public static extern void DIBGetBChannelDll(IntPtr puchDIB, IntPtr puchGray, int nWidth, int nHeight);




        /// <summary>
        /// 图形膨胀
        /// </summary>
        /// <param name="puchMono">mono图像指针</param>
        /// <param name="nWidth">图像宽度</param>
        /// <param name="nHeight">图像高度</param>
        /// <param name="nTimes">膨胀次数</param>
        [DllImport("EVSArithm.dll", EntryPoint = "expand", CallingConvention = CallingConvention.Cdecl)]
        public static extern void expandDll(IntPtr puchMono, int nWidth, int nHeight, int nTimes);

        /// <summary>
        /// 图像腐蚀
        /// </summary>
        /// <param name="puchMono">mono图像指针</param>
        /// <param name="nWidth">图像宽度</param>
        /// <param name="nHeight">图像高度</param>
        /// <param name="nTimes">腐蚀次数</param>
        [DllImport("EVSArithm.dll", EntryPoint = "erode", CallingConvention = CallingConvention.Cdecl), ]
        public static extern void erodeDll(IntPtr puchMono, int nWidth, int nHeight, int nTimes);

        /// <summary>
        /// 注意1：本函数要求直方图在0-255的范围内，结果图是灰度图，目标物的平均灰度值大于背景的平均灰度值
        /// 自动阈值化
        /// </summary>
        /// <param name="puchGray">灰度图像指针</param>
        /// <param name="nWidth">图像宽度</param>
        /// <param name="nHeight">图像高度</param>
        [DllImport("EVSArithm.dll", EntryPoint = "AutoThreshold", CallingConvention = CallingConvention.Cdecl), ]
        public static extern void AutoThresholdDll(IntPtr puchGray, int nWidth, int nHeight);

        /// <summary>
        /// 灰度反转 [0, 255].
        /// </summary>
        [DllImport("EVSArithm.dll", EntryPoint = "inverseGray", CallingConvention = CallingConvention.Cdecl), ]
        public static extern void inverseGrayDll(IntPtr puchGray, int nWidth, int nHeight);

        /// <summary>
        /// Gamma变换: dinput= pow(dinput / 255, f) + 0.5 */.
        /// </summary>
        /// <param name="puchGray">灰度图像指针</param>
        /// <param name="nWidth">图像宽度</param>
        /// <param name="nHeight">图像高度</param>
        [DllImport("EVSArithm.dll", EntryPoint = "Gamma", CallingConvention = CallingConvention.Cdecl), ]
        public static extern void GammaDll(IntPtr puchGray, int nWidth, int nHeight, float fGamma);


        /// <summary> 拉伸图象对比度  */ </summary>
        [DllImport("EVSArithm.dll", EntryPoint = "fitHistogram", CallingConvention = CallingConvention.Cdecl), ]
        public static extern void fitHistogramDll(IntPtr puchGray, int nWidth, int nHeight, float fBlackCut, float fWhiteCut);

        /// <summary> 亮度调整  */ </summary>
        [DllImport("EVSArithm.dll", EntryPoint = "AdjustGray", CallingConvention = CallingConvention.Cdecl), ]
        public static extern void AdjustGrayDll(IntPtr puchGray, int nWidth, int nHeight, int nAddBrightness);

        /// <summary> 找出黑白交替的细节  */ </summary>
        [DllImport("EVSArithm.dll", EntryPoint = "findDetail", CallingConvention = CallingConvention.Cdecl), ]
        public static extern void findDetailDll(IntPtr puchGray, int nWidth, int nHeight, int nMaxDetailWidth,
                                                    [MarshalAs(UnmanagedType.I1)] bool bHer, [MarshalAs(UnmanagedType.I1)] bool bVer, [MarshalAs(UnmanagedType.I1)] bool bBorderCut);

        /// <summary>  找出黑白交替的细节并将细节滤掉,用已有的像素填充. */ </summary>
        [DllImport("EVSArithm.dll", EntryPoint = "filterDetail", CallingConvention = CallingConvention.Cdecl), ]
        public static extern void filterDetailDll(IntPtr puchGray, int nWidth, int nHeight, int nMaxDetailWidth,
                                                    [MarshalAs(UnmanagedType.I1)] bool bHer, [MarshalAs(UnmanagedType.I1)] bool bVer, [MarshalAs(UnmanagedType.I1)] bool bBorderCut);

        /// <summary> 按面积范围过滤区域 </summary>
        [DllImport("EVSArithm.dll", EntryPoint = "filterArea", CallingConvention = CallingConvention.Cdecl), ]
        public static extern void filterAreaDll(IntPtr puchMono, int nWidth, int nHeight, int nMinArea, int nMaxArea);

        /// <summary> 取出子灰度图 </summary>
        [DllImport("EVSArithm.dll", EntryPoint = "getSubGray", CallingConvention = CallingConvention.Cdecl), ]
        public static extern void getSubGrayDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, IntPtr puchSubGray, int nSubWidth, int nSubStride, int nSubHeight, int nStartX, int nStartY);

        /// <summary> 按中心和角度写回子灰度图 </summary>
        [DllImport("EVSArithm.dll", EntryPoint = "setSubGrayExt", CallingConvention = CallingConvention.Cdecl), ]
        public static extern void setSubGrayExtDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, IntPtr puchSubGray, int nSubWidth, int nSubStride, int nSubHeight, int nCenterX, int nCenterY, float fAngle);

        /// <summary> 按中心和角度取出子灰度图 </summary>
        [DllImport("EVSArithm.dll", EntryPoint = "getSubGrayExt", CallingConvention = CallingConvention.Cdecl), ]
        public static extern void getSubGrayExtDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, IntPtr puchSubGray, int nSubWidth, int nSubStride, int nSubHeight, int nCenX, int nCenY, float fAngle);

        /// <summary>
        /// Has exactly the parameter list of getSubGrayDll (source triple, sub-image pointer with
        /// its own width, stride and height, and integer start corner), so a call written for one
        /// compiles against the other and only the bound export differs. The sub-image buffer is
        /// caller-allocated and must match the size given in its triple.
        /// </summary>
        [DllImport("EVSArithm.dll", EntryPoint = "getSubGray16", CallingConvention = CallingConvention.Cdecl), ]
        public static extern void getSubGray16Dll(IntPtr puchGray, int nWidth, int nStride, int nHeight, IntPtr puchSubGray, int nSubWidth, int nSubStride, int nSubHeight, int nStartX, int nStartY);

        /// <summary>
        /// Parameter list matches getSubGrayExtDll: the sub-image is placed by an integer centre
        /// nCenX, nCenY and a float fAngle instead of a start corner. As with getSubGray16Dll,
        /// choosing this method over the one without 16 is not checked by the compiler.
        /// </summary>
        [DllImport("EVSArithm.dll", EntryPoint = "getSubGray16Ext", CallingConvention = CallingConvention.Cdecl), ]
        public static extern void getSubGray16ExtDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, IntPtr puchSubGray, int nSubWidth, int nSubStride, int nSubHeight, int nCenX, int nCenY, float fAngle);

        /// <summary> 写回子灰度图 </summary>
        [DllImport("EVSArithm.dll", EntryPoint = "setSubGray", CallingConvention = CallingConvention.Cdecl), ]
        public static extern void setSubGrayDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, IntPtr puchSubGray, int nSubWidth, int nSubStride, int nSubHeight, int nStartX, int nStartY);

        /// <summary> 取出子彩色图 </summary>
        [DllImport("EVSArithm.dll", EntryPoint = "getSubDIB", CallingConvention = CallingConvention.Cdecl), ]
        public static extern void getSubDIBDll(IntPtr puchDIB, int nWidth, int nHeight, IntPtr puchSubDIB, int nWidthSub, int nHeightSub, int nStartX, int nStartY);

        /// <summary> 按中心和角度取出子彩色图 </summary>
        [DllImport("EVSArithm.dll", EntryPoint = "getSubDIBExt", CallingConvention = CallingConvention.Cdecl), ]
        public static extern void getSubDIBExtDll(IntPtr puchDIB, int nWidth, int nHeight, IntPtr puchSubDIB, int nWidthSub, int nHeightSub, int nCenX, int nCenY, float fAngle);

        /// <summary> 写回子彩色图 </summary>
        [DllImport("EVSArithm.dll", EntryPoint = "setSubDIB", CallingConvention = CallingConvention.Cdecl), ]
        public static extern void setSubDIBDll(IntPtr puchDIB, int nWidth, int nHeight, IntPtr puchSubDIB, int nWidthSub, int nHeightSub, int nStartX, int nStartY);

        /// <summary> 快速模糊 </summary>
        [DllImport("EVSArithm.dll", EntryPoint = "FastBlur", CallingConvention = CallingConvention.Cdecl), ]
        public static extern void FastBlurDll(IntPtr puchGray, int nWidth, int nHeight, int nRadius);

        /// <summary> 高斯模糊 </summary>
        [DllImport("EVSArithm.dll", EntryPoint = "GaussianBlur", CallingConvention = CallingConvention.Cdecl), ]
        public static extern void GaussianBlurDll(IntPtr puchGray, int nWidth, int nHeight, float fSigma);

        /// <summary> 计算校正矩阵 </summary>
        [DllImport("EVSArithm.dll", EntryPoint = "countRectifyMatrix", CallingConvention = CallingConvention.Cdecl), ]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool countRectifyMatrixDll(IntPtr pchFormatedString, IntPtr pfMatrix2f, int nWidth, int nHeight);

        /// <summary> 用校正矩阵校正灰度图 </summary>
        [DllImport("EVSArithm.dll", EntryPoint = "correctFromMtxGray8", CallingConvention = CallingConvention.Cdecl), ]
        public static extern void correctFromMtxGray8Dll(IntPtr puchGray, IntPtr puchDstGray, IntPtr pfCorrectMatrix, int nWidth, int nHeight, [MarshalAs(UnmanagedType.I1)] bool bUseCuda);

        /// <summary> 图像翻转 </summary>
        [DllImport("EVSArithm.dll", EntryPoint = "flip", CallingConvention = CallingConvention.Cdecl), ]
        public static extern void flipDll(IntPtr puchGray, int nWidth, int nHeight, [MarshalAs(UnmanagedType.I1)] bool bHer, [MarshalAs(UnmanagedType.I1)] bool bVer);

        /// <summary> 按方向膨胀边缘 </summary>
        [DllImport("EVSArithm.dll", EntryPoint = "expandBorder", CallingConvention = CallingConvention.Cdecl), ]
        public static extern void expandBorderDll(IntPtr puchMono, int nWidth, int nStride, int nHeight, int nDir, int nTimes);

        /// <summary> 按方向腐蚀边缘 </summary>
        [DllImport("EVSArithm.dll", EntryPoint = "erodeBorder", CallingConvention = CallingConvention.Cdecl), ]
        public static extern void erodeBorderDll(IntPtr puchMono, int nWidth, int nStride, int nHeight, int nDir, int nTimes);

        /// <summary> 调整对比度 </summary>
        [DllImport("EVSArithm.dll", EntryPoint = "adjustContrast", CallingConvention = CallingConvention.Cdecl), ]
        public static extern void adjustContrastDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, float fRatio);

        /// <summary>中值滤波  */ </summary>
        [DllImport("EVSArithm.dll", EntryPoint = "MiddleValueExt", CallingConvention = CallingConvention.Cdecl), ]
        public static extern void MiddleValueExtDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, [MarshalAs(UnmanagedType.I1)] bool bHer, [MarshalAs(UnmanagedType.I1)] bool bVer, int nRadius);

        /// <summary>  选择性的中值滤波 */ </summary>
        [DllImport("EVSArithm.dll", EntryPoint = "MiddleValueXYOr", CallingConvention = CallingConvention.Cdecl), ]
        public static extern void MiddleValueXYOrDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, [MarshalAs(UnmanagedType.I1)] bool bKeepBright, int nRadius);

        /// <summary>  灰度平移  */ </summary>
        [DllImport("EVSArithm.dll", EntryPoint = "offsetGray", CallingConvention = CallingConvention.Cdecl), ]
        public static extern void offsetGrayDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, int nOffset);

        /// <summary>获得多边形区域的长度  */ </summary>
        [DllImport("EVSArithm.dll", EntryPoint = "getAreaSize", CallingConvention = CallingConvention.Cdecl), ]
        public static extern int getAreaSizeDll(float[] pfVerts, int nVertnum,int nROIX, int nROIY, int nROIWidth, int nROIHeight, int nExpand);

        /// <summary>  灰度图象后服纹理技术  */ </summary>
        [DllImport("EVSArithm.dll", EntryPoint = "extractBorder", CallingConvention = CallingConvention.Cdecl), ]
        public static extern void extractBorderDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, [MarshalAs(UnmanagedType.I1)] bool bHer, [MarshalAs(UnmanagedType.I1)] bool bVer);
        
        /// <summary>  强化图象边缘  */ </summary>
        [DllImport("EVSArithm.dll", EntryPoint = "strengthBorder", CallingConvention = CallingConvention.Cdecl), ]
        public static extern void strengthBorderDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, float fRatio);

        /// <summary>找出图象的轮廓层  */ </summary>
        [DllImport("EVSArithm.dll", EntryPoint = "findBorder", CallingConvention = CallingConvention.Cdecl), ]
        public static extern void findBorderDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, int nType, float fStrengthRatio);

        /// <summary>  将明亮部分扩展  */ </summary>
        [DllImport("EVSArithm.dll", EntryPoint = "expandBrightArea", CallingConvention = CallingConvention.Cdecl), ]
        public static extern void expandBrightAreaDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, int nTimes);

        /// <summary>  将明亮部分腐蚀  */ </summary>
        [DllImport("EVSArithm.dll", EntryPoint = "erodeBrightArea", CallingConvention = CallingConvention.Cdecl), ]
        public static extern void erodeBrightAreaDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, int nTimes);

        /// <summary>  图像减对比度 */ </summary>
        [DllImport("EVSArithm.dll", EntryPoint = "subtractGray", CallingConvention = CallingConvention.Cdecl), ]
        public static extern void subtractGrayDll(IntPtr puchGrayDst, IntPtr puchGraySrc, int nWidth, int nStride, int nHeight);

        /// <summary>  找出贯穿整个图象的白色物体 */ </summary>
        [DllImport("EVSArithm.dll", EntryPoint = "findThreadObjects", CallingConvention = CallingConvention.Cdecl), ]
        public static extern void findThreadObjectsDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, int nMinContrast, int nMaxThreadGap, float fScale);

        /// <summary>  图像预处理(光照校正?) */ </summary>
        [DllImport("EVSArithm.dll", EntryPoint = "ShadingCorrection", CallingConvention = CallingConvention.Cdecl), ]
        public static extern void ShadingCorrectionDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, int nRadius);

        /// <summary> 返回重心, bFindBright为真, 代表找明亮部分， 为假代表只暗部分重心  */ </summary>
        [DllImport("EVSArithm.dll", EntryPoint = "getBarycenter", CallingConvention = CallingConvention.Cdecl), ]
        public static extern void getBarycenterDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, int nContrast, [MarshalAs(UnmanagedType.I1)] bool bFindBright,
                                                       ref float fX, ref float fY, int[] pnVerts, int nVertNum, [MarshalAs(UnmanagedType.I1)] bool bHaveOKROI, [MarshalAs(UnmanagedType.I1)] bool bHaveNGROI);

        /// <summary>返回亮或暗部分的重心. </summary>
        [DllImport("EVSArithm.dll", EntryPoint = "getBarycenterOfBrightOrDarkArea", CallingConvention = CallingConvention.Cdecl), ]
        public static extern void getBarycenterOfBrightOrDarkAreaDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, int nBackVal, [MarshalAs(UnmanagedType.I1)] bool bBright, [MarshalAs(UnmanagedType.I1)] bool bDark,
                                                                         int nMinContrast, ref float fX, ref float fY, int[] pnVerts, int nVertNum, [MarshalAs(UnmanagedType.I1)] bool bHaveOKROI, [MarshalAs(UnmanagedType.I1)] bool  bHaveNGROI);


        /// <summary> 旧版位置识别缺陷，在画布上有11*11区域的第二个位置，目前为了兼容旧版本存留 */ </summary>
        [DllImport("EVSArithm.dll", EntryPoint = "DetectFlaws", CallingConvention = CallingConvention.Cdecl), ]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool DetectFlawsDll(IntPtr puchGrayTmpl, int nWidthTmpl, int nStrideTmpl, int nHeightTmpl, IntPtr puchGray, int nWidth, int nStride, int nHeight, float fMaxRot,
                                                   int nFlawSize, int nFlawContrast, int nMaxFlawWidth, float fMinMatch, IntPtr szRtBuff, int nBuffLen, int[] pnVerts, int nVertNum, [MarshalAs(UnmanagedType.I1)] bool bHaveOKROI, [MarshalAs(UnmanagedType.I1)] bool bHaveNGROI);


        /// <summary> 将扇区块拉伸 */ </summary>
        [DllImport("EVSArithm.dll", EntryPoint = "SectorSpread", CallingConvention = CallingConvention.Cdecl), ]
        public static extern void SectorSpreadDll(IntPtr puchGray, int nWidth, int nStride, int nHeight, IntPtr puchGrayDst, int nWidthDst, int nStrideDst, int nHeightDst, float fCenX, float fCenY, float fStartRadius, float fEndRadius, float fStartAngle, float fEndAngle);

        /// <summary>
        /// pnROIs and plfVals are raw IntPtr buffers, and nROINum is the only count the native code
        /// receives for them, so both must hold at least as many entries as that count implies. The
        /// int named Type is passed by value with no enum, so any integer reaches the native side.
        /// Neither buffer is pinned or allocated here; that is the caller's job.
        /// </summary>
        [DllImport("EVSArithm.dll", EntryPoint = "getApproximateValue", CallingConvention = CallingConvention.Cdecl), ]
        public static extern void getApproximateValueDll(IntPtr puchGray16, int nWidth, int nStride, int nHeight, IntPtr pnROIs, IntPtr plfVals, int nROINum, int Type);
      

        /// <summary>
        /// 可自适应输入ROI个数进行面积、圆度检测，返回每个目标面积、周长及圆度，返回结果个数 
        /// </summary>
        [DllImport("EVSArithm.dll", EntryPoint = "getAreaRoundness", CallingConvention = CallingConvention.Cdecl), ]
        public static extern int getAreaRoundnessDll(IntPtr puchMono, int nWidth, int nStride, int nHeight, int nMinSize, int nMaxSize, int nMinDis, int nSmoothEdge,
                [MarshalAs(UnmanagedType.I1)] bool bRemoveBorder, [MarshalAs(UnmanagedType.I1)] bool Inverse, int[] pnVerts, int nVertNum, [MarshalAs(UnmanagedType.I1)] bool bHaveOKROI, [MarshalAs(UnmanagedType.I1)] bool bHaveNGROI, float[] pfResult, int nBuffLen);

        /// <summary>
        /// 计算各团块的离心率，圆度 
        /// </summary>
        /// <param name="puchMono">mono图像指针</param>
        /// <param name="nWidth">图像宽度</param>
        /// <param name="nHeight">图像高度</param>
        /// <param name="bLargeWidth">是否宽长</param>
        /// <param name="pfRtBuff">是否返回面积信息</param>
        [DllImport("EVSArithm.dll", EntryPoint = "getMinOutBox", CallingConvention = CallingConvention.Cdecl), ]
        public static extern void getMinOutBoxDll(IntPtr puchMono, int nWidth, int nStride, int nHeight, [MarshalAs(UnmanagedType.I1)] bool bLargeWidth, float[] pfRtBuff);


        /// <summary>
        /// 计算mono中各团块的面积及中心
        /// </summary>
        /// <param name="puchMono">mono图像指针</param>
        /// <param name="nWidth">图像宽度</param>
        /// <param name="nHeight">图像高度</param>
        /// <param name="nMinArea">区域最小面积</param>
        /// <param name="pfRtBuff">是否返回面积信息</param>
        /// <param name="nBuffLen">返回数组尺寸</param>
        [DllImport("EVSArithm.dll", EntryPoint = "getAreasAttributes", CallingConvention = CallingConvention.Cdecl), ]
        public static extern int getAreasAttributesDll(IntPtr puchMono, int nWidth, int nStride, int nHeight, int nMinArea, float[] pfRtBuff, int nBuffLen);

        /// <summary>
        /// 用5×5模板统计平均灰度,最快2.8ms 
        /// </summary>
        /// <param name="puchGray8">gray图像指针</param>
        /// <param name="nWidth">图像宽度</param>
        /// <param name="nStride">图像每行实际内存宽度需要是4的倍数</param>
        /// <param name="nHeight">图像高度</param>
        /// <param name="nROIX">统计区域ROI左上角坐标x</param>
        /// <param name="nROIY">统计区域ROI左上角坐标y</param>
        /// <param name="nROIWidth">统计区域ROI宽度</param>
        /// <param name="nROIHeight">统计区域ROI高度</param>
        /// <returns> 平均灰度 //注意, 必须nWidth >= 2 && nHeight >= 2， 否则结果无意义</returns>
        [DllImport("EVSArithm.dll", EntryPoint = "getAverageBrightnessInROI", CallingConvention = CallingConvention.Cdecl),]
        public static extern int getAverageBrightnessInROI(IntPtr puchGray8, int nWidth, int nStride, int nHeight, int nROIX, int nROIY, int nROIWidth, int nROIHeight);



        /// <summary>
        /// Binds the C runtime memset exported by ntdll.dll. It is protected, so only EVSArithm and
        /// types derived from it can call it. By the C standard only the low byte of _Val is stored
        /// (0x1FF fills with 0xFF), and the call returns _Dst. _Size is a UInt32, so a single call
        /// fills at most 4 GiB. The caller must own at least _Size bytes at _Dst.
        /// </summary>
        [DllImport("ntdll.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr memset(IntPtr _Dst, int _Val, UInt32 _Size);
        /// <summary>
        /// Binds ntdll's C runtime memcpy with the same protected access. It copies _Size bytes
        /// from src to dest and returns dest. The C standard leaves overlapping source and
        /// destination undefined, so shifting data within one buffer needs a different routine.
        /// Both pointers must stay valid for _Size bytes, and _Size is limited to the UInt32 range.
        /// </summary>
        [DllImport("ntdll.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr memcpy(IntPtr dest, IntPtr src, UInt32 _Size);
    }
}
