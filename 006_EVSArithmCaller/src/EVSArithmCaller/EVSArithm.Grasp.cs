/*
 * Wraps native edge-grasping routines for 8-bit indexed grayscale images: straight edges in a
 * rotated rectangle, circles in an annular sector, angles, the largest and smallest gap between
 * two opposite edges, and unwrapping a ring sector into a flat strip. The Bitmap overloads check
 * the pixel format, lock the whole bitmap, and pass its raw buffer to either the pointer overloads
 * or the native calls, unlocking afterwards. Native results come back in flat float buffers of (x,
 * y) pairs, where a negative coordinate marks a slice with no edge found; most methods compact
 * these into PointF arrays. The line and circle grasps can repeat the native call, each time
 * moving the search region past the edge just found, and they score the fit by averaging the
 * smallest 80% of point deviations. Failures store a message in LastError and return false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using CommonFunc;

namespace EVSArithmCaller
{
    /// <summary>
    /// 合集视算算法库C#接口类
    /// </summary>
    public partial class EVSArithm
    {
        //*******************************************************抓边算法***********************************//

        /// <summary>
        /// 在指定方向上抓峰值适用范围
        /// </summary>
        /// <param name="pcGray">8bit黑白图</param>
        /// <param name="pcROI">抓边区域</param>
        /// <param name="nScanType">扫描方向，0提取左右边界，1提取上下边界</param>
        /// <param name="nContrast">对比度</param>
        /// <param name="nDenoiseWidth">线段上壁宽度</param>
        /// <param name="fMax">返回最大峰值</param>
        /// <param name="fMin">返回最小峰值</param>
        /// <returns></returns>
        public bool detectPeakIntevalXY(Bitmap pcGray, Rectangle pcROI, int nScanType, int nDir, int nContrast,
                int nDenoiseWidth, out float fMax, out float fMin, out PointF[] pcSelectedPoints)
        {
            // fMax starts at 0 and fMin at float.MaxValue so the first valid pair sets both. If
            // the native calls succeed but every point is negative, the method still returns true
            // with these values unchanged and four (0,0) points.
            fMax = 0;
            fMin = float.MaxValue;
            pcSelectedPoints = new PointF[0];

            // An empty or inverted ROI, with width or height below 1, falls back to the whole
            // image. pcROI is a struct passed by value, so the caller's rectangle is not changed.
            if (pcROI.Width < 1 || pcROI.Height < 1)
            {
                pcROI.X = 0;
                pcROI.Y = 0;
                pcROI.Width = pcGray.Width;
                pcROI.Height = pcGray.Height;
            }
            if (pcGray.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                LastError = "图片非8位灰度图片.";
                return false;
            }

            // There is one scan slice for every two pixels: over the ROI width when nDir is 0,
            // otherwise over its height. Example: a width of 100 gives 50 slices, while a width of
            // 4 gives 2, which is raised to the minimum of 3.
            int nSegNum = 0;
            if (nDir == 0)
            {
                nSegNum = pcROI.Width / 2;
            }
            else
            {
                nSegNum = pcROI.Height / 2;
            }
            if (nSegNum < 3)
            {
                nSegNum = 3;
            }

            
            // The whole bitmap is locked, not just the ROI, because the native routine takes the
            // full buffer with its stride and finds the ROI from centre coordinates.
            BitmapData ptr_pcGray8 = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite, pcGray.PixelFormat);
            bool bIsSuccess=false;
            // pNewPoint receives the fitted line from both native calls, and only the vertex
            // buffer is read afterwards. Verts holds two blocks of nSegNum (x, y) pairs: one block
            // for each scan.
            float[] pNewPoint = new float[4];
            float[] Verts = new float[nSegNum * 4];

            // fixed pins both managed arrays so the raw pointers wrapped in IntPtr stay valid
            // while native code writes into them. Those pointers must not be used outside this
            // block.
            unsafe
            {
                fixed (float* pNew = &pNewPoint[0])
                fixed (float* pVert = &Verts[0])
                {

                    IntPtr Line = new IntPtr(pNew);
                    IntPtr Verts_ptr = new IntPtr(pVert);
                    // Points at the second half of Verts. With nSegNum 50 it starts at float index
                    // 100, so the second scan fills indices 100..199 and leaves the first block
                    // untouched.
                    IntPtr Verts_ptr_line2 = new IntPtr(pVert + nSegNum * 2);
                    // Any nDir other than 0 or 1 matches no case, so bIsSuccess stays false and
                    // the call ends as a failure with LastError set.
                    switch (nDir)
                    {
                        case 0:
                            // For nDir 0 the half extents are passed swapped, ROI height/2 as
                            // half-width and width/2 as half-height, with a rotation of 90
                            // degrees. The rectangle turned a quarter about the ROI centre then
                            // spans the ROI itself. The second call repeats this at -90 degrees
                            // into the second block.
                            bIsSuccess = GraspLineDll(ptr_pcGray8.Scan0, ptr_pcGray8.Width, ptr_pcGray8.Stride, ptr_pcGray8.Height, pcROI.Height / 2, pcROI.Width / 2,
                                pcROI.X + pcROI.Width / 2, pcROI.Y + pcROI.Height / 2, 90, nSegNum, nDenoiseWidth, 1, nContrast, nScanType, 0, false, 0, 0, Line, Verts_ptr);

                            // The second scan runs only if the first succeeded. Either one failing
                            // makes the whole call fail.
                            if (bIsSuccess)
                            {
                                bIsSuccess = GraspLineDll(ptr_pcGray8.Scan0, ptr_pcGray8.Width, ptr_pcGray8.Stride, ptr_pcGray8.Height, pcROI.Height / 2, pcROI.Width / 2,
                                pcROI.X + pcROI.Width / 2, pcROI.Y + pcROI.Height / 2, -90, nSegNum, nDenoiseWidth, 1, nContrast, nScanType, 0, false, 0, 0, Line, Verts_ptr_line2);


                            }
                            break;
                        case 1:

                            // For nDir 1 the extents are passed unswapped. The two scans use
                            // angles 0 and 180 and fill the first and second halves of Verts.
                            bIsSuccess = GraspLineDll(ptr_pcGray8.Scan0, ptr_pcGray8.Width, ptr_pcGray8.Stride, ptr_pcGray8.Height, pcROI.Width / 2, pcROI.Height / 2,
                            pcROI.X + pcROI.Width / 2, pcROI.Y + pcROI.Height / 2, 0, nSegNum, nDenoiseWidth, 1, nContrast, nScanType, 0, false, 0, 0, Line, Verts_ptr);

                            if (bIsSuccess)
                            {

                                bIsSuccess = GraspLineDll(ptr_pcGray8.Scan0, ptr_pcGray8.Width, ptr_pcGray8.Stride, ptr_pcGray8.Height, pcROI.Width / 2, pcROI.Height / 2,
                          pcROI.X + pcROI.Width / 2, pcROI.Y + pcROI.Height / 2, 180, nSegNum, nDenoiseWidth, 1, nContrast, nScanType, 0, false, 0, 0, Line, Verts_ptr_line2);
                            }
                            break;


                    }
                }
            }


             
            // The bitmap is unlocked before pairing. The loops below only read Verts, a managed
            // array the native code filled directly.
            pcGray.UnlockBits(ptr_pcGray8);
            if (bIsSuccess)
            {
                float fdis = 0;
                // Slots 0 and 1 hold the pair with the largest gap, and slots 2 and 3 the pair
                // with the smallest; each pair has one point from each scan. Slots never reached
                // keep the default (0,0).
                pcSelectedPoints = new PointF[4];
                // Every valid point of the first scan is compared with every valid point of the
                // second, giving nSegNum squared pairs (2500 for 50 slices). A negative x or y
                // marks a slice with no edge and is skipped.
                for (int i = 0; i < nSegNum; i++)
                {
                    float fpx1 = Verts[i * 2];
                    float fpy1 = Verts[i * 2 + 1];
                    if (fpx1 < 0 || fpy1 < 0)
                    {
                        continue;
                    }
                    for (int j = 0; j < nSegNum; j++)
                    {
                        float fpx2 = Verts[(nSegNum + j) * 2];
                        float fpy2 = Verts[(nSegNum + j) * 2 + 1];
                        if (fpx2 < 0 || fpy2 < 0)
                        {
                            continue;
                        }
                        switch (nDir)
                        {
                            // With nDir 0 the gap is the vertical distance only. Example: points
                            // (10,20) and (40,65) give 45, whatever their horizontal offset.
                            case 0:

                                fdis = Math.Abs(fpy1 - fpy2);
                                if (fdis > fMax)
                                {
                                    fMax = fdis;
                                    pcSelectedPoints[0].X = Verts[i * 2];
                                    pcSelectedPoints[0].Y = Verts[i * 2 + 1];
                                    pcSelectedPoints[1].X = Verts[(nSegNum + j) * 2];
                                    pcSelectedPoints[1].Y = Verts[(nSegNum + j) * 2 + 1];

                                }
                                if (fdis < fMin)
                                {
                                    fMin = fdis;
                                    pcSelectedPoints[2].X = Verts[i * 2];
                                    pcSelectedPoints[2].Y = Verts[i * 2 + 1];
                                    pcSelectedPoints[3].X = Verts[(nSegNum + j) * 2];
                                    pcSelectedPoints[3].Y = Verts[(nSegNum + j) * 2 + 1];

                                }
                                break;
                            case 1:

                                // With nDir 1 the gap is the horizontal distance |x1 - x2|, for
                                // example 30 for the same two points.
                                fdis = Math.Abs(fpx1 - fpx2);
                                if (fdis > fMax)
                                {
                                    fMax = fdis;

                                    pcSelectedPoints[0].X = Verts[i * 2];
                                    pcSelectedPoints[0].Y = Verts[i * 2 + 1];
                                    pcSelectedPoints[1].X = Verts[(nSegNum + j) * 2];
                                    pcSelectedPoints[1].Y = Verts[(nSegNum + j) * 2 + 1];

                                }
                                if (fdis < fMin)
                                {
                                    fMin = fdis;

                                    pcSelectedPoints[2].X = Verts[i * 2];
                                    pcSelectedPoints[2].Y = Verts[i * 2 + 1];
                                    pcSelectedPoints[3].X = Verts[(nSegNum + j) * 2];
                                    pcSelectedPoints[3].Y = Verts[(nSegNum + j) * 2 + 1];

                                }
                                break;


                        }

                    }
                }
            }
            else
            {
                // On failure pcSelectedPoints stays empty and fMax and fMin keep their starting
                // values.
                LastError = "抓边失败.";

            }


            return bIsSuccess;

        }


        /// <summary>
        /// 精确抓取扇形环内圆算法
        /// </summary>
        /// <param name="pcBmp">8bit黑白图</param>
        /// <param name="nCenterX">扇形环圆心横坐标</param>
        /// <param name="nCenterY">扇形环圆心纵坐标</param>
        ///<param name="nOuterRadius">大圆半径</param>
        ///<param name="nInnerRadius">小圆半径</param>
        ///<param name="fStartAngle">起始角度</param>
        ///<param name="fEndAngle">终止角度</param>
        ///<param name="nScanType">扫描方向，0提取左右边界，1提取上下边界</param>
        ///<param name="nContrastThreshold">抓边对比度</param>
        ///<param name="nSectorNum">从大到小扫描次数，即切片数量</param>
        ///<param name="nDenoiseWidth">线段上壁宽度</param>
        ///<param name="nIgnoreCircleNum">跳过多少个圆</param>
        ///<param name="bStabilize">是否内外差异稳定性算法</param>
        ///<param name="nStabilizeWidth">稳定性算法在边界两边分别延伸的像素个数</param>
        ///<param name="pcCenter">拟合出的圆心</param>
        ///<param name="fRadius">拟合出的半径</param>
        /// <param name="apcVerts">每个摇摆线交点坐标,长度nSectorNum</param>
		public bool GraspCircle(Bitmap pcBmp, int nCenterX, int nCenterY, int nOuterRadius, int nInnerRadius,
            float fStartAngle, float fEndAngle, bool bInnerToOuter, int nScanType, int nContrastThreshold, int nSectorNum,
            int nDenoiseWidth, int nIgnoreCircleNum, bool bStabilize, int nStabilizeWidth, int nSubPixDeg, out PointF pcCenter, out float fRadius, out PointF[] apcVerts, out float AverageDev)
        {
            // Outputs are assigned before the format check, so they are defined on every return
            // path, as C# requires for out parameters.
            AverageDev = 0;
            pcCenter = new PointF();
            fRadius = 0;
            apcVerts = new PointF[0];
            if (pcBmp.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                LastError = "图片非8位灰度图片.";
                return false;
            }
            // Locks the whole bitmap and passes the raw buffer to the pointer overload, which runs
            // the repeated native scans. The lock is released before the result is returned,
            // whether that result is true or false.
            BitmapData ptr_pcGray8 = pcBmp.LockBits(new Rectangle(0, 0, pcBmp.Width, pcBmp.Height), ImageLockMode.ReadWrite, pcBmp.PixelFormat);

            bool bIsSuccess= GraspCircle(ptr_pcGray8.Scan0, ptr_pcGray8.Width, ptr_pcGray8.Height, ptr_pcGray8.Stride, nCenterX,nCenterY,nOuterRadius,nInnerRadius, fStartAngle,fEndAngle
            ,bInnerToOuter,nScanType,nContrastThreshold,nSectorNum,nDenoiseWidth,nIgnoreCircleNum,bStabilize,nStabilizeWidth,nSubPixDeg,out pcCenter,out fRadius,out apcVerts ,out AverageDev);
            pcBmp.UnlockBits(ptr_pcGray8);

            return bIsSuccess;
        }



        //  /扇形环展开
        public bool SectorSpread(ref Bitmap Gray8, Point Center, int OuterRadius, int InnerRadius, float StartAngle,
            float EndAngle, bool  InnerToOuter, int SectorNum, int ScanType, int ThreadBorderWidth)
        {
            // Only 8-bit indexed images are accepted. On this early return, Gray8 still refers to
            // the caller's bitmap.
            if (Gray8.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                LastError = "图片非8位灰度图片.";
                return false;
            }
            bool bRtn = false;


            PointF ptCenter;
            float fRadius;
            PointF[] apcVerts;


            BitmapData bmp_ptr = Gray8.LockBits(new Rectangle(0, 0, Gray8.Width, Gray8.Height), ImageLockMode.ReadWrite, Gray8.PixelFormat);
            // MinDev starts at float.MaxValue and is passed by ref to the circle fit. Its value is
            // not used afterwards in this method.
            float MinDev = float.MaxValue;
           
           
            // This circle fit, with stabilisation off, stabilise width 1 and sub-pixel degree 0,
            // locates the ring centre. Only ptCenter is used later; the radii for unwrapping come
            // from the arguments. On failure the lock is released and Gray8 is left unchanged.
            bRtn = GraspCircleSmart(bmp_ptr.Scan0, bmp_ptr.Width, bmp_ptr.Height, bmp_ptr.Stride, Center, OuterRadius, InnerRadius,
            StartAngle, EndAngle, InnerToOuter, SectorNum, ScanType, false, 1, 0, ThreadBorderWidth, out ptCenter, out fRadius, out apcVerts, ref MinDev);
            if (!bRtn)
            {
                Gray8.UnlockBits(bmp_ptr);
                return false;
            }
            // Normalises the angles so that StartAngle <= EndAngle and the span is at most 360
            // degrees. Example: 350 to 10 becomes -10 to 10, a 20 degree span; 0 to 400 becomes 0
            // to 40.
            while (StartAngle > EndAngle)
            {
                StartAngle -= 360;
            }
            while (EndAngle - StartAngle > 360)
            {
                EndAngle -= 360;
            }
           


            //计算展开后图形的大小
            float fAngle = EndAngle - StartAngle;

            
          

            
            // Width is the outer arc length over the span, truncated, with 6.28318 approximating
            // 2π: radius 100 and 90 degrees give (int)157.08 = 157 columns. Height is one row per
            // pixel of radial depth, at least 10, so an inner radius larger than the outer also
            // ends up at 10.
            int nWidth = (int)(6.28318 * OuterRadius * fAngle / 360);
            int nHeight = (OuterRadius - InnerRadius);
            if (nHeight < 10)
            {
                nHeight = 10;
            }
            // The output bitmap is 8-bit indexed like the source. SectorSpreadDll writes its
            // pixels through the locked buffer below.
            Bitmap SpreadedBmp = new Bitmap(nWidth, nHeight, PixelFormat.Format8bppIndexed);

            BitmapData bmp_ptr_SpreadedBmp=SpreadedBmp.LockBits(new Rectangle(0, 0, SpreadedBmp.Width, SpreadedBmp.Height), ImageLockMode.ReadWrite, SpreadedBmp.PixelFormat);

            // Samples the source around the fitted centre, between InnerRadius and OuterRadius
            // over the normalised angles, into the new bitmap. The method's return value comes
            // from the circle fit alone.
            SectorSpreadDll(bmp_ptr.Scan0, bmp_ptr.Width, bmp_ptr.Stride, bmp_ptr.Height,
                bmp_ptr_SpreadedBmp.Scan0, bmp_ptr_SpreadedBmp.Width, bmp_ptr_SpreadedBmp.Stride, bmp_ptr_SpreadedBmp.Height, 
                ptCenter.X, ptCenter.Y, InnerRadius, OuterRadius, StartAngle, EndAngle);
            Gray8.UnlockBits(bmp_ptr);
            SpreadedBmp.UnlockBits(bmp_ptr_SpreadedBmp);
         
            // Ownership passes through the ref parameter: the caller's original bitmap is disposed
            // and replaced by the unwrapped strip. Any other reference to the old bitmap must not
            // be used after this succeeds.
            Gray8.Dispose();
            Gray8 = SpreadedBmp;
            return bRtn;

        }
        /// <summary>
        /// 精确抓取扇形环内圆算法
        /// </summary>
        /// <param name="gray8">8bit黑白图指针</param>
        /// <param name="width">8bit黑白图宽度</param>
        /// <param name="nCenterX">扇形环圆心横坐标</param>
        /// <param name="nCenterY">扇形环圆心纵坐标</param>
        ///<param name="nOuterRadius">大圆半径</param>
        ///<param name="nInnerRadius">小圆半径</param>
        ///<param name="fStartAngle">起始角度</param>
        ///<param name="fEndAngle">终止角度</param>
        ///<param name="nScanType">扫描方向，0提取左右边界，1提取上下边界</param>
        ///<param name="nContrastThreshold">抓边对比度</param>
        ///<param name="nSectorNum">从大到小扫描次数，即切片数量</param>
        ///<param name="nDenoiseWidth">线段上壁宽度</param>
        ///<param name="nIgnoreCircleNum">跳过多少个圆 </param>
        ///<param name="bStabilize">启用稳定性算法</param>
        ///<param name="nStabilizeWidth">稳定性算法在边界两边分别延伸的像素个数</param>
        ///<param name="pcCenter">拟合出的圆心</param>
        ///<param name="fRadius">拟合出的半径</param>
        /// <param name="apcVerts">每个摇摆线交点坐标,长度nSectorNum</param>

        public unsafe bool GraspCircle(IntPtr gray8, int width, int height, int stride, int nCenterX, int nCenterY, int nOuterRadius, int nInnerRadius,
            float fStartAngle, float fEndAngle, bool bInnerToOuter, int nScanType, int nContrastThreshold, int nSectorNum, int nDenoiseWidth, int nIgnoreCircleNum,
            bool bStabilize, int nStabilizeWidth, int nSubPixDeg, out PointF pcCenter, out float fRadius, out PointF[] apcVerts ,out float AverageDev)
        {
            AverageDev=0;
            pcCenter = new PointF();
            fRadius = 0;
            apcVerts = new PointF[0];
            bool bIsSuccess = false;
            // fRetSubView receives the fitted circle as (centre x, centre y, radius).
            // Sec_Verts_buf receives one (x, y) pair per sector, so nSectorNum must be at least 1,
            // because taking &Sec_Verts_buf[0] of an empty array throws.
            float[] fRetSubView = new float[3];
            float[] Sec_Verts_buf = new float[nSectorNum * 2];
            // This is the margin used to move the search annulus past a found circle when
            // skipping: a quarter of nDenoiseWidth, at least 2. Example: 12 gives 3, and 5 gives
            // 1, which is raised to 2.
            int nRadiusIncrement = nDenoiseWidth / 4;
            if (nRadiusIncrement < 2)
                nRadiusIncrement = 2;


            fixed (float* subview = &fRetSubView[0])
            fixed (float* verts = &Sec_Verts_buf[0])
            {
                IntPtr ptr_retsubview = new IntPtr(subview);
                IntPtr ptr_verts = new IntPtr(verts);
                // After the swap, nOuterRadius is the larger radius whatever order the caller
                // gave. The skip step below raises the inner bound or lowers the outer bound
                // accordingly.
                if (nOuterRadius < nInnerRadius)
                {
                    int nRadiusTemp = nOuterRadius;
                    nOuterRadius = nInnerRadius;
                    nInnerRadius = nRadiusTemp;
                }
                // Each pass fits one circle. While skips remain, the annulus is recentred on the
                // fit, rounded to whole pixels, and shrunk past it. Example: with a found radius
                // of 50.7 and a margin of 3, scanning inner to outer makes the next inner radius
                // 53. Only the last pass is kept, and any failed pass fails the call.
                while (true)
                {
                    bIsSuccess = GraspCircleDll(gray8, width, stride, height, nCenterX, nCenterY, nOuterRadius, nInnerRadius, fStartAngle, fEndAngle, bInnerToOuter, nScanType, nContrastThreshold, nSectorNum, nDenoiseWidth, 1, 0, bStabilize, nStabilizeWidth, nSubPixDeg, ptr_retsubview, ptr_verts);
                    if (!bIsSuccess) break;
                    if (nIgnoreCircleNum <= 0) break;
                    nIgnoreCircleNum--;
                    if (bInnerToOuter)
                    {
                        nCenterX = (int)(fRetSubView[0] + 0.5);
                        nCenterY = (int)(fRetSubView[1] + 0.5);
                        nInnerRadius = (int)fRetSubView[2] + nRadiusIncrement;
                    }
                    else
                    {
                        nCenterX = (int)(fRetSubView[0] + 0.5);
                        nCenterY = (int)(fRetSubView[1] + 0.5);
                        nOuterRadius = (int)fRetSubView[2] - nRadiusIncrement;
                    }
                }
            }
            // Compaction takes two passes: count the sectors with non-negative coordinates,
            // allocate exactly that many points, then copy them in sector order.
            if (bIsSuccess)
            {
                pcCenter.X = fRetSubView[0];
                pcCenter.Y = fRetSubView[1];
                fRadius = fRetSubView[2];
                int nSectorNum2 = 0;
                for (int i = 0; i < nSectorNum; i++)
                {
                    if (Sec_Verts_buf[i * 2] >= 0 && Sec_Verts_buf[i * 2 + 1] >= 0) nSectorNum2++;

                }
                apcVerts = new PointF[nSectorNum2];
                nSectorNum2 = 0;
                for (int i = 0; i < nSectorNum; i++)
                {
                    if (Sec_Verts_buf[i * 2] >= 0 && Sec_Verts_buf[i * 2 + 1] >= 0)
                    {
                        apcVerts[nSectorNum2].X = Sec_Verts_buf[i * 2];
                        apcVerts[nSectorNum2].Y = Sec_Verts_buf[i * 2 + 1];
                        nSectorNum2++;
                    }
                    
                }
                // AverageDev is the mean radial error of the kept points, computed by
                // getDeviationCircle. With fewer than 3 points it is 0.
                AverageDev = getDeviationCircle(apcVerts, pcCenter, fRadius);
    
                return true;
            }
            else
            {
                pcCenter.X = 0;
                pcCenter.Y = 0;
                fRadius = 0;
                apcVerts = new PointF[0];
                LastError = "抓圆失败.";
                return false;
            }

         
        }

        /// <summary>
        /// 角的抓点图API
        /// </summary>
        /// <param name="pcBmp">图片指针,必须为8bit黑白图</param>
        /// <param name="nCenterX">扇形环圆心横坐标</param>
        /// <param name="nCenterY">扇形环圆心纵坐标</param>
        /// <param name="nOuterRadius">大圆半径</param>
        /// <param name="nInnerRadius">小圆半径</param>
        /// <param name="fStartAngle">起始角度</param>
        /// <param name="fEndAngle">终止角度</param>
        /// <param name="nScanType">扫描方向，0提取左右边界，1左上边界</param>
        /// <param name="nContrastThreshold">抓边对比度</param>
        /// <param name="nSegNum">抓边次数</param>
        /// <param name="nDenoiseWidth">线段上壁宽度</param>
        /// <param name="fAngle">返回角度值</param>
        /// <returns></returns>
        public unsafe bool GraspAngle(Bitmap pcBmp, int nCenterX, int nCenterY, int nOuterRadius, int nInnerRadius,
            float fStartAngle, float fEndAngle, int nScanType, int nContrastThreshold, int nSegNum,
            int nDenoiseWidth,out float fBaseAngle,out float fAngle,out PointF[] apcVerts)
        {
            fBaseAngle = 0;
            fAngle = 0;
            apcVerts = new PointF[0];
            if (pcBmp.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                LastError = "图片非8位灰度图片.";
                return false;
            }
            BitmapData ptr_pcGray8 = pcBmp.LockBits(new Rectangle(0, 0, pcBmp.Width, pcBmp.Height), ImageLockMode.ReadWrite, pcBmp.PixelFormat);
            // The buffer has room for 2*nSegNum (x, y) pairs, which the compaction below reads as
            // nSegNum*2 points.
            float[] Verts = new float[nSegNum * 4];
            bool bIsSuccess;
            // fBaseAngle and fAngle are out parameters, so they are pinned with fixed before their
            // addresses go to native code. This is how the base angle and the angle reach the
            // caller without being copied back.
            fixed (float* pBase = &fBaseAngle)
            fixed (float* pAngle = &fAngle)
            fixed (float* pVert = &Verts[0])
            {

                IntPtr fBase = new IntPtr(pBase);
                IntPtr fAngle_inptr = new IntPtr(pAngle);
                IntPtr Verts_ptr = new IntPtr(pVert);

                bIsSuccess = GraspAngleDll(ptr_pcGray8.Scan0, ptr_pcGray8.Width, ptr_pcGray8.Stride, ptr_pcGray8.Height, nCenterX, nCenterY,
                                     nOuterRadius, nInnerRadius, fStartAngle, fEndAngle, nScanType, nContrastThreshold
                                     , nSegNum, nDenoiseWidth, fBase, fAngle_inptr, Verts_ptr, 0);
            }
            // The lock is released before compaction. Verts is a managed array and needs no lock.
            pcBmp.UnlockBits(ptr_pcGray8);
            if(bIsSuccess)
            {
                 // Points with a negative coordinate are dropped and the rest are packed in order.
                 // No deviation score is computed here, unlike for lines and circles.
                 int Cont = 0;
                for (int i = 0; i < nSegNum*2; i++)
                {
                    if (Verts[i * 2] >= 0 && Verts[i * 2 + 1] >= 0) Cont++;
                }
                apcVerts = new PointF[Cont];
                Cont = 0;
                for (int i = 0; i < nSegNum*2; i++)
                {
                    if (Verts[i * 2] >= 0 && Verts[i * 2 + 1] >= 0)
                    {
                        apcVerts[Cont].X = Verts[i * 2];
                        apcVerts[Cont].Y = Verts[i * 2 + 1];
                        Cont++;
                    }
                }
                return true;

            }
            else
            {
                // On failure apcVerts is empty, but fBaseAngle and fAngle keep whatever values
                // they hold after the native call, since they were passed by address.
                apcVerts = new PointF[0];
                LastError = "抓角失败.";
                return false;
            }
        }
        /// <summary>
        /// Same as the Bitmap overload but works on a caller-supplied buffer. No pixel format check
        /// is made here, and the caller must keep the memory valid for the duration of the call.
        /// </summary>
        public unsafe bool GraspAngle(IntPtr gray8, int width, int height, int stride, int nCenterX, int nCenterY, int nOuterRadius, int nInnerRadius,
            float fStartAngle, float fEndAngle, int nScanType, int nContrastThreshold, int nSegNum, int nDenoiseWidth, out float fBaseAngle, out float fAngle, out PointF[] apcVerts)
        {
            fBaseAngle = 0;
            fAngle = 0;
            apcVerts = new PointF[0];
           
            float[] Verts = new float[nSegNum * 4];
            bool bIsSuccess;
            fixed (float* pBase = &fBaseAngle)
            fixed (float* pAngle = &fAngle)
            fixed (float* pVert = &Verts[0])
            {

                IntPtr fBase = new IntPtr(pBase);
                IntPtr fAngle_inptr = new IntPtr(pAngle);
                IntPtr Verts_ptr = new IntPtr(pVert);

                bIsSuccess = GraspAngleDll(gray8,width,stride, height, nCenterX, nCenterY,
                                     nOuterRadius, nInnerRadius, fStartAngle, fEndAngle, nScanType, nContrastThreshold
                                     , nSegNum, nDenoiseWidth, fBase, fAngle_inptr, Verts_ptr, 0);
            }
            
            if (bIsSuccess)
            {
                int Cont = 0;
                // Same two-pass compaction over nSegNum*2 points as in the Bitmap overload.
                for (int i = 0; i < nSegNum * 2; i++)
                {
                    if (Verts[i * 2] >= 0 && Verts[i * 2 + 1] >= 0) Cont++;
                }
                apcVerts = new PointF[Cont];
                Cont = 0;
                for (int i = 0; i < nSegNum * 2; i++)
                {
                    if (Verts[i * 2] >= 0 && Verts[i * 2 + 1] >= 0)
                    {
                        apcVerts[Cont].X = Verts[i * 2];
                        apcVerts[Cont].Y = Verts[i * 2 + 1];
                        Cont++;
                    }
                }
                return true;

            }
            else
            {
                apcVerts = new PointF[0];
                LastError = "抓角失败.";
                return false;
            }
        }
        /// <summary>
        /// 提取器件边界
        /// </summary>
        /// <param name="pcBmp">传入的图像指针,必须为8bit黑白图</param>
        /// <param name="nROIHalfWidth">ROI矩形半宽</param>
        /// <param name="nROIHalfHeight">ROI矩形半高</param>
        /// <param name="nROICenterX">ROI矩形中心横坐标</param>
        /// <param name="nROICenterY">ROI矩形中心纵坐标</param>
        /// <param name="fROIRotateAngle">ROI矩形旋转角度，顺时针</param>
        /// <param name="nSegNum">矩形内分割份数，即切分次数</param>
        /// <param name="nDenoiseWidth">与边不平行的线上壁宽度，无用在抓边时始终为0</param>
        /// <param name="nContrastThreshold">抓边对比度</param>
        /// <param name="nScanType">扫描方向，0提取左右边界，1上下边界</param>
        /// <param name="nIgnoreLineNum">跳过提取最边界的直线几次</param>
        /// <param name="bStabilize">启用稳定性算法</param>
        /// <param name="nStabilizeWidth">稳定性算法在边界两边分别延伸的像素个数</param>
        /// <param name="apcLine">拟合而成的边</param>
        /// <param name="apcVerts">每个摇摆线和直线的交点坐标,长度nSegNum</param>
        public bool GraspLine(Bitmap pcBmp, int nROIHalfWidth, int nROIHalfHeight, int nROICenterX, int nROICenterY,
            float fROIRotateAngle, int nSegNum, int nDenoiseWidth,
            int nContrastThreshold, int nScanType, int nIgnoreLineNum, bool bStabilize, int nStabilizeWidth, int nSubPixDeg, out PointF[] apcLine,
            out PointF[] apcVerts, out float AverageDev)
        {
            AverageDev = 0;
            apcLine = new PointF[0];
            apcVerts = new PointF[0];
            if (pcBmp.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                LastError = "图片非8位灰度图片.";
                return false;
            }
            // Locks the whole bitmap and forwards to the pointer overload, which handles skipping
            // outer lines and scoring the fit.
            BitmapData ptr_pcGray8 = pcBmp.LockBits(new Rectangle(0, 0, pcBmp.Width, pcBmp.Height), ImageLockMode.ReadWrite, pcBmp.PixelFormat);
            bool bIsSuccess = GraspLine(ptr_pcGray8.Scan0, ptr_pcGray8.Width, ptr_pcGray8.Height, ptr_pcGray8.Stride, nROIHalfWidth, nROIHalfHeight,nROICenterX,nROICenterY,fROIRotateAngle,
                                    nSegNum,nDenoiseWidth,nContrastThreshold,nScanType,nIgnoreLineNum,bStabilize,nStabilizeWidth,nSubPixDeg,out apcLine,out apcVerts,out AverageDev);
            pcBmp.UnlockBits(ptr_pcGray8);

            return bIsSuccess;
        }
        /// <summary>
        /// Scores how well points fit a segment: the mean of the smallest 80% of point-to-segment
        /// distances, using at least 3 values, so the largest outliers are discarded. Returns 0 for
        /// fewer than 3 points.
        /// </summary>
        private float getDeviationLine(PointF[] Verts,PointF LineStart,PointF LineEnd)
        {
            if(Verts.Length<3)
            {
                return 0.0f;
            }
            List<double> deviationList = new List<double>();
            float[] Start = new float[2] { LineStart.X, LineStart.Y };
            float[] End = new float[2] { LineEnd.X, LineEnd.Y };
            for(int i=0;i<Verts.Length;i++)
            {
                float[] vert = new float[2] { Verts[i].X, Verts[i].Y };
             
                // Takes the distance from the point to the segment between the fitted endpoints. A
                // result above Int32.MaxValue is replaced by the plain distance to the start
                // point.
                double dev = Geometry.getDistancePoint2LineSegment2D(Start, End, vert);
                if (dev > Int32.MaxValue)
                {
                    dev = Math.Sqrt((Start[0] - vert[0]) * (Start[0] - vert[0]) + (Start[1] - vert[1]) * (Start[1] - vert[1]));
                }
                // Equal values are nudged up by 0.000001 until unique, so the list holds no
                // duplicates. Contains is a linear scan, which makes building the list quadratic
                // in the point count.
                while (deviationList.Contains(dev))
                {
                    dev += 0.000001;
                }
                deviationList.Add(dev);
               
            }
            deviationList.Sort();
            // Example: 10 points keep the 8 smallest; 4 points give 3.2, truncated to 3; 3 points
            // give 2.4, raised to 3, so all three are averaged.
            int DevNum = (int)(Verts.Length * 0.80);
            if (DevNum < 3) DevNum = 3;
            double DeviationSum = 0.0;
            for(int i=0;i<DevNum;i++)
            {
                DeviationSum = DeviationSum + deviationList[i];
            }
            return (float)(DeviationSum / DevNum);
        }
        /// <summary>
        /// Uses the same scoring as getDeviationLine, but each deviation is the point's distance
        /// from the circle, |distance to centre - radius|. Example: with centre (0,0) and radius 5,
        /// point (3,4) gives 0 and point (6,8) gives 5.
        /// </summary>
        private float getDeviationCircle(PointF[] Verts, PointF Center,float Radius)
        {
            if (Verts.Length < 3)
            {
                return 0.0f;
            }
            List<double> deviationList = new List<double>();
     
            for (int i = 0; i < Verts.Length; i++)
            {
                float tempX = Verts[i].X - Center.X;
                float tempY = Verts[i].Y - Center.Y;
                double dev = Math.Abs(Math.Sqrt(tempX*tempX+tempY*tempY)-Radius);

                while(deviationList.Contains(dev))
                {
                    dev += 0.000001;
                }
                deviationList.Add(dev);

            }
            deviationList.Sort();
            int DevNum = (int)(Verts.Length * 0.80);
            if (DevNum < 3) DevNum = 3;
            double DeviationSum = 0.0;
            for (int i = 0; i < DevNum; i++)
            {
                DeviationSum = DeviationSum + deviationList[i];
            }
            return (float)(DeviationSum / DevNum);
        }
        /// <summary>
        /// Repeats the native line fit to skip nIgnoreLineNum edges, rebuilding the rotated ROI
        /// past each line found. It then compacts the points and scores the last fit.
        /// </summary>
        public unsafe bool GraspLine(IntPtr gray8, int width, int height, int stride, int nROIHalfWidth, int nROIHalfHeight, int nROICenterX, int nROICenterY,
            float fROIRotateAngle, int nSegNum, int nDenoiseWidth,
            int nContrastThreshold, int nScanType, int nIgnoreLineNum, bool bStabilize, int nStabilizeWidth, int nSubPixDeg, out PointF[] apcLine,
            out PointF[] apcVerts, out float AverageDev)
        {
            AverageDev = 0;
            apcLine = new PointF[0];
            apcVerts = new PointF[0];
            bool bIsSuccess = false;
            // fLine receives the fitted segment as (x1, y1, x2, y2), and Verts receives one (x, y)
            // pair per slice. nSegNum must therefore be at least 1 for the fixed pointer.
            float[] fLine = new float[4];
            float[] Verts = new float[nSegNum * 2];
            // This is the margin added when placing the next ROI past a found line: a quarter of
            // nDenoiseWidth, at least 2.
            int nROIHalfWidthIncrement = nDenoiseWidth / 4;
            if (nROIHalfWidthIncrement < 2)
                nROIHalfWidthIncrement = 2;
            fixed (float* pLine = &fLine[0])
            fixed (float* pVert = &Verts[0])
            {

                IntPtr Line = new IntPtr(pLine);
                IntPtr Verts_ptr = new IntPtr(pVert);

                // Each pass fits one line. While skips remain, the ROI is rebuilt from the found
                // line and searched again. Only the last fit is returned, and any failed pass
                // fails the call.
                while (true)
                {
                    bIsSuccess = GraspLineDll(gray8, width, stride, height, nROIHalfWidth, nROIHalfHeight, nROICenterX,
                                         nROICenterY, fROIRotateAngle, nSegNum, nDenoiseWidth, 1,
                                         nContrastThreshold, nScanType, 0, bStabilize, nStabilizeWidth, nSubPixDeg, Line, Verts_ptr);
                    if (!bIsSuccess) break;
                    if (nIgnoreLineNum <= 0) break;
                    nIgnoreLineNum--;
                    //本次扫描的直线，平移得到下次扫描的直线
                    double dx1, dy1, dx2, dy2;
                    // The endpoints are taken relative to the ROI centre, rotated by
                    // -fROIRotateAngle with the helper, and shifted back. This lets their x be
                    // compared with the ROI edge at nROICenterX + nROIHalfWidth.
                    dx1 = fLine[0] - nROICenterX;
                    dy1 = fLine[1] - nROICenterY;
                    dx2 = fLine[2] - nROICenterX;
                    dy2 = fLine[3] - nROICenterY;
                    SysaLix.Geometry.VectorUtility.RotateVector(ref dx1, ref dy1, -fROIRotateAngle);
                    SysaLix.Geometry.VectorUtility.RotateVector(ref dx2, ref dy2, -fROIRotateAngle);
                    dx1 += nROICenterX;
                    dy1 += nROICenterY;
                    dx2 += nROICenterX;
                    dy2 += nROICenterY;
                    double newPosX = (dx1 + dx2) / 2;
                    // The new half-width is half the gap between the line midpoint and that edge.
                    // Example: centre x 100, half-width 50 and midpoint x 120 give (150 - 120) / 2
                    // = 15.
                    nROIHalfWidth = (int)((nROICenterX + nROIHalfWidth - newPosX) / 2);

                    //计算旋转角度
                    dx1 = (double)fLine[2] - (double)fLine[0];
                    dy1 = (double)fLine[3] - (double)fLine[1];
                    // The new rotation follows the found line: its direction angle in degrees
                    // minus 90. Example: a line running straight down (dx 0, dy positive) gives
                    // atan2 = 90 and a rotation of 0.
                    fROIRotateAngle = (float)(System.Math.Atan2(dy1, dx1) / System.Math.PI * 180 - 90);
                    // The line direction is scaled to the new half-width plus the margin and
                    // turned by -90 degrees, placing the new centre that far from the line
                    // midpoint, perpendicular to it. Example: half-width 15 and margin 2 put it 17
                    // pixels away. Adding 0.5 before truncating rounds it to whole pixels.
                    double modu = System.Math.Sqrt(dx1 * dx1 + dy1 * dy1);
                    double newPosyScale = ((double)(nROIHalfWidth + nROIHalfWidthIncrement)) / modu;
                    dx1 *= newPosyScale;
                    dy1 *= newPosyScale;
                    SysaLix.Geometry.VectorUtility.RotateVector(ref dx1, ref dy1, -90);
                    nROICenterX = (int)((fLine[0] + fLine[2]) / 2 + dx1 + 0.5);
                    nROICenterY = (int)((fLine[1] + fLine[3]) / 2 + dy1 + 0.5);

                }

            }
            if (bIsSuccess)
            {
                // The endpoints become a two-point segment, the slice points are compacted in two
                // passes, and AverageDev scores them against this final segment.
                apcLine = new PointF[2];
                apcLine[0].X = fLine[0];
                apcLine[0].Y = fLine[1];
                apcLine[1].X = fLine[2];
                apcLine[1].Y = fLine[3];
                int nSegNum2 = 0;
                for (int i = 0; i < nSegNum; i++)
                {
                    if (Verts[i * 2] >= 0 && Verts[i * 2 + 1] >= 0) nSegNum2++;
                    
                }
                 
                apcVerts = new PointF[nSegNum2];
                nSegNum2 = 0;
                for (int i = 0; i < nSegNum; i++)
                {
                    if (Verts[i * 2] >= 0 && Verts[i * 2 + 1] >= 0)
                    {
                        apcVerts[nSegNum2].X = Verts[i * 2];
                        apcVerts[nSegNum2].Y = Verts[i * 2 + 1];
                        nSegNum2++;
                    }
                    
                }

                AverageDev = getDeviationLine(apcVerts, apcLine[0], apcLine[1]);
                return true;
            }
            else
            {
                apcLine = new PointF[0];
                apcVerts = new PointF[0];
                LastError = "抓边失败.";
                return false;
            }
        }

        /// <summary>
        /// 像素边和全亚像素边一建起边的系统
        /// </summary>
        /// <param name="Gray">传入的图像指针,必须为8bit黑白图</param>
        /// <param name="ROIHalfWidth">ROI矩形半宽</param>
        /// <param name="ROIHalfHeight">ROI矩形半高</param>
        /// <param name="ROICenterX">ROI矩形中心横坐标</param>
        /// <param name="ROICenterY">ROI矩形中心纵坐标</param>
        /// <param name="ROIRotateAngle">ROI矩形旋转角度，顺时针</param>
        /// <param name="SegNum">矩形内分割份数，即切分次数</param>
        /// <param name="ScanType">0 左右 1 上下 2 左-右 3 上-下 4 右-左 5 下-上</param>
        /// <param name="Stabilize">是否开启稳定性算法</param>
        /// <param name="StabilizeWidth">稳定性算法开启后上下各扩几个像素</param>
        /// <param name="SubPixDeg">第一次亚像素算法后最高拟合为几次方</param>
        /// <param name="Line">拟合而成的边</param>
        /// <param name="Verts">每个摇摆线和直线的交点坐标,长度SegNum</param>
        /// <param name="MinDev">最大偏差值设置，为浮点分数</param>
        /// <returns>计算成功为真</returns>
        public bool GraspLineSmart(Bitmap Gray, int ROIHalfWidth, int ROIHalfHeight, int ROICenterX, int ROICenterY,
            float ROIRotateAngle, int SegNum, int ScanType , bool Stabilize,
     int StabilizeWidth, int SubPixDeg,int ThreadBorderWidth, out PointF[] Line,out PointF[] Verts,ref float MinDev)
        {
            // Outputs are empty until the pointer overload fills them. MinDev is passed by ref
            // through both overloads, so the caller sees any value the native call leaves in it.
            Line = new PointF[0];
            Verts = new PointF[0];
            if (Gray.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                LastError = "图片非8位灰度图片.";
                return false;
            }
            BitmapData ptr_pcGray8 = Gray.LockBits(new Rectangle(0, 0, Gray.Width, Gray.Height), ImageLockMode.ReadWrite, Gray.PixelFormat);
            bool bIsSuccess = GraspLineSmart(ptr_pcGray8.Scan0, ptr_pcGray8.Width, ptr_pcGray8.Height, ptr_pcGray8.Stride, ROIHalfWidth, ROIHalfHeight, ROICenterX,ROICenterY,ROIRotateAngle,
                                   SegNum,ScanType,Stabilize,StabilizeWidth,SubPixDeg,ThreadBorderWidth,out Line,out Verts,ref MinDev);
            Gray.UnlockBits(ptr_pcGray8);

            return bIsSuccess;
        }

        /// <summary>
        /// Makes a single native call with no skipping loop and no AverageDev. The managed arrays
        /// go straight to GraspLineSmartDll, and ThreadBorderWidth is passed last there, although
        /// it comes before the outputs in this signature.
        /// </summary>
        public bool GraspLineSmart(IntPtr gray8, int width, int height, int stride, int ROIHalfWidth, int ROIHalfHeight, int ROICenterX, int ROICenterY,
            float ROIRotateAngle, int SegNum, int ScanType, bool Stabilize,
     int StabilizeWidth, int SubPixDeg, int ThreadBorderWidth, out PointF[] Line, out PointF[] Verts, ref float MinDev)
        {
            Line = new PointF[0];
            Verts = new PointF[0];
            float[] FLine = new float[4];
            // FLine receives two endpoints (x1, y1, x2, y2), and fverts_buf receives one (x, y)
            // pair per slice.
            float[] fverts_buf = new float[SegNum * 2];
            bool IsSuccess = GraspLineSmartDll(gray8, width, stride, height, ROIHalfWidth, ROIHalfHeight, ROICenterX, ROICenterY,
            ROIRotateAngle, SegNum, ScanType, Stabilize, StabilizeWidth, SubPixDeg, FLine,fverts_buf,ref MinDev, ThreadBorderWidth);

           if(IsSuccess)
           {
                // On success the segment becomes two PointF endpoints. The slice points are
                // compacted, dropping any with a negative coordinate.
                Line = new PointF[2];
                Line[0].X = FLine[0];
                Line[0].Y = FLine[1];
                Line[1].X = FLine[2];
                Line[1].Y = FLine[3];
                int nSegNum2 = 0;
                for (int i = 0; i < SegNum; i++)
                {
                    if (fverts_buf[i * 2] >= 0 && fverts_buf[i * 2 + 1] >= 0) nSegNum2++;

                }

                Verts = new PointF[nSegNum2];
                nSegNum2 = 0;
                for (int i = 0; i < SegNum; i++)
                {
                    if (fverts_buf[i * 2] >= 0 && fverts_buf[i * 2 + 1] >= 0)
                    {
                        Verts[nSegNum2].X = fverts_buf[i * 2];
                        Verts[nSegNum2].Y = fverts_buf[i * 2 + 1];
                        nSegNum2++;
                    }

                }

                

                
                return true;
             }
            else
            {

                // On failure both arrays are empty and LastError holds the message.
                Line = new PointF[0];
                Verts = new PointF[0];
                LastError = "抓边失败.";
                return false;
            }
            
        }

        /// <summary>
        /// 圆的抓点图API
        /// </summary>
        /// <param name="Gray8">传入的图像指针,必须为8bit黑白图</param>
        /// <param name="Center">抓边起始点</param>
        /// <param name="OuterRadius">开始抓大圆</param>
        /// <param name="InnerRadius">结束内圆半径</param>
        /// <param name="StartAngle">起始角度</param>
        /// <param name="EndAngle">终结角度</param>
        /// <param name="InnerToOuter">从大到小</param>
        /// <param name="SectorNum">分割片数</param>
        /// <param name="ScanType">扫描方向</param>
        /// <param name="Stabilize">开启稳定性拟合</param>
        /// <param name="StabilizeWidth">开启后上下各扩几个像素</param>
        /// <param name="SubPixDeg">最高几次拟合</param>
        /// <param name="ThreadBorderWidth">阈值化预抓边宽度</param>
        /// <param name="CircleCenter">抓到的圆心</param>
        /// <param name="Radius">抓到的半径</param>
        /// <param name="Verts">扇形环和直线的交点坐标</param>
        /// <returns>抓边成功为真</returns>
        public bool GraspCircleSmart(Bitmap Gray8, Point Center, int OuterRadius, int InnerRadius,
            float StartAngle, float EndAngle, bool InnerToOuter, int SectorNum, int ScanType, bool Stabilize,
     int StabilizeWidth, int SubPixDeg, int ThreadBorderWidth, out PointF CircleCenter, out float Radius, out PointF[] Verts, ref float MinDev)
        {
            CircleCenter = new PointF();
            Radius = 0;
            Verts = new PointF[0];
            if (Gray8.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                LastError = "图片非8位灰度图片.";
                return false;
            }
            // Locks the whole bitmap and forwards to the pointer overload. SectorSpread calls that
            // overload directly with its own fixed settings.
            BitmapData ptr_pcGray8 = Gray8.LockBits(new Rectangle(0, 0, Gray8.Width, Gray8.Height), ImageLockMode.ReadWrite, Gray8.PixelFormat);
            bool bIsSuccess= GraspCircleSmart(ptr_pcGray8.Scan0, ptr_pcGray8.Width, ptr_pcGray8.Height, ptr_pcGray8.Stride, Center, OuterRadius, InnerRadius,
            StartAngle, EndAngle, InnerToOuter, SectorNum, ScanType, Stabilize, StabilizeWidth, SubPixDeg, ThreadBorderWidth, out CircleCenter, out Radius, out Verts, ref MinDev);
            Gray8.UnlockBits(ptr_pcGray8);
            
            return bIsSuccess;
        }
        public bool GraspCircleSmart(IntPtr gray8, int width, int height, int stride,Point Center, int OuterRadius, int InnerRadius,
                     float StartAngle, float EndAngle, bool InnerToOuter, int SectorNum, int ScanType, bool Stabilize,
              int StabilizeWidth, int SubPixDeg, int ThreadBorderWidth, out PointF CircleCenter, out float Radius, out PointF[] Verts, ref float MinDev)
        {
            CircleCenter = new PointF();
            Verts = new PointF[0];
            Radius = 0.0f;
            // ret_buf receives (centre x, centre y, radius), and fverts_buf receives one (x, y)
            // pair per sector.
            float[] fverts_buf = new float[SectorNum * 2];
            float[] ret_buf=new float[3];
            // The argument order differs from this method's own: the output buffers come right
            // after SectorNum, before ScanType, and ThreadBorderWidth comes last, after MinDev.
            bool bSuccess = GraspCircleSmartDll(gray8, width,stride,  height,Center.X,Center.Y,OuterRadius,
            InnerRadius,  StartAngle,  EndAngle,  InnerToOuter,  SectorNum, ret_buf, fverts_buf,
            ScanType,  Stabilize,  StabilizeWidth,  SubPixDeg, ref MinDev,ThreadBorderWidth);
            // The fitted centre and radius are copied out, and the sector points are compacted in
            // two passes, dropping any with a negative coordinate. No deviation score is computed
            // here.
            if (bSuccess)
            {
                CircleCenter.X = ret_buf[0];
                CircleCenter.Y = ret_buf[1];
                Radius = ret_buf[2];
                int nSegNum2 = 0;
                for (int i = 0; i < SectorNum; i++)
                {
                    if (fverts_buf[i * 2] >= 0 && fverts_buf[i * 2 + 1] >= 0) nSegNum2++;

                }

                Verts = new PointF[nSegNum2];
                nSegNum2 = 0;
                for (int i = 0; i < SectorNum; i++)
                {
                    if (fverts_buf[i * 2] >= 0 && fverts_buf[i * 2 + 1] >= 0)
                    {
                        Verts[nSegNum2].X = fverts_buf[i * 2];
                        Verts[nSegNum2].Y = fverts_buf[i * 2 + 1];
                        nSegNum2++;
                    }

                }
                return true;
            }
            else
            {
                // On failure CircleCenter, Radius and Verts keep their zero or empty defaults.
                LastError = "抓边失败.";
                return false;
            }
        }
    }


}
