/*
 * Measures round and rectangular features in an 8-bit indexed grayscale bitmap. Each method locks
 * the pixels and hands Scan0 and Stride, plus pinned float arrays, to native routines
 * (SectorSpreadDll, GraspLineDll, GraspCircleDll, getAreaSizeDll), then post-processes the edge
 * points those routines write back as interleaved X,Y pairs, where a negative coordinate marks a
 * scan that found no edge. From those points the methods fit a circle through peaks on an
 * unwrapped sector, measure radial strip widths or radii between two circular edge sets, search
 * for a minimum-area rotated box, and estimate an enclosed area. The intercept methods instead
 * take edge lists from detectEdgePositionXY or detectEdgePositionCircle, read them as consecutive
 * pairs, and turn them into centers and spacings. Most failures return false after writing a
 * message to the shared LastError field, and out values are given empty or zero defaults before
 * any early return.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using SysaLix.Geometry;

namespace EVSArithmCaller
{
    public partial class EVSArithm
    {
        /// <summary>
        /// 插值寻找外径或内径
        /// </summary>
        public unsafe Boolean detectPeakCircle(Bitmap pcGray, Point pcCenter, Single fInnerRadius, Single fOuterRadius, Single fStartAngle, Single fEndAngle, Int32 nScanType, Boolean bOut2Inner, Int32 nContrast, Int32 nDenoiseWidth, Int32 nSearchRadius,
                                               Int32 nMinPeakHeight, out PointF Center, out Single Radius, out Single MaxDev)
        {
            // Outputs are zeroed first so every early return leaves them defined; MaxDev only
            // grows later as larger deviations are found.
            Center = PointF.Empty;
            Radius = 0;
            MaxDev = 0;
            // Only 8-bit indexed images are accepted; every method here that locks pixels repeats
            // this check before LockBits.
            if (pcGray.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                LastError = "图片非8位灰度图片.";
                return false;
            }
            // Radii are swapped if given in reverse so the band thickness computed below is never
            // negative.
            if(fOuterRadius < fInnerRadius)
            {
                float fTemp = fInnerRadius;
                fInnerRadius = fOuterRadius;
                fOuterRadius = fTemp;
            }
            Boolean bRetVal = true;
            // The span is wrapped into 0..360; for example start 350 and end 10 give -340, which
            // becomes 20.
            float fAngleRange = fEndAngle - fStartAngle;
            for (; fAngleRange > 360.0f; fAngleRange -= 360.0f) ;
            for (; fAngleRange < 0.0f; fAngleRange += 360.0f) ;
            // The strip width is the outer arc length in pixels, giving one column per pixel of
            // arc; for example outer radius 100 over 90 degrees gives (int)(6.28318*100*90/360) =
            // 157 columns.
            int nLineScanLen = (int)(6.28318 * fOuterRadius * fAngleRange / 360.0);
            // There is one row per pixel of band thickness, with a floor of 10; inner 80 and outer
            // 100 give 20 rows, while inner 95 and outer 100 give 5, which is raised to 10.
            int nLineScanLineNum = (int)(fOuterRadius - fInnerRadius);
            if(nLineScanLineNum < 10)
            {
                nLineScanLineNum = 10;
            }
            // This temporary strip is filled by SectorSpreadDll from the annular sector of pcGray
            // given by the center, radii and angles, and the edge scan then runs on the strip
            // rather than on the source.
            Bitmap pcTmp1 = new Bitmap(nLineScanLen, nLineScanLineNum, PixelFormat.Format8bppIndexed);
            BitmapData pcTmpData1 = pcTmp1.LockBits(new Rectangle(0, 0, pcTmp1.Width, pcTmp1.Height), ImageLockMode.ReadWrite, pcTmp1.PixelFormat);
            BitmapData pcGrayData = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite, pcGray.PixelFormat);
            SectorSpreadDll(pcGrayData.Scan0, pcGrayData.Width, pcGrayData.Stride, pcGrayData.Height, 
                                   pcTmpData1.Scan0, pcTmpData1.Width, pcTmpData1.Stride, pcTmpData1.Height, 
                                   pcCenter.X, pcCenter.Y, fInnerRadius, fOuterRadius, fStartAngle, fEndAngle);
            // The source is unlocked as soon as the strip is filled; the strip stays locked until
            // GraspLineDll has written its edge points.
            pcGray.UnlockBits(pcGrayData);
            bRetVal = true;
            // There is one scan segment per strip column, so afScanedPole holds one X,Y pair per
            // column.
            int nSegNum = pcTmpData1.Width;
            // This two-float buffer is passed as the line output; this method reads only the
            // per-segment points in afScanedPole.
            float[] afVerts = new float[2];
            float[] afScanedPole = new float[nSegNum * 2];
            // The arrays are pinned so the IntPtrs handed to native code stay valid; the pointers
            // must not be used outside these blocks.
            fixed (float* pfVerts = &afVerts[0])
            {
                fixed (float* pfScanedPole = &afScanedPole[0])
                {
                    IntPtr pVerts = new IntPtr(pfVerts);
                    IntPtr pScanedPole = new IntPtr(pfScanedPole);
                    // Both calls cover the whole strip centered at (Width/2, Height/2), with
                    // half-extents Height/2 and Width/2, and differ only in the direction
                    // argument, 90 or -90, chosen by bOut2Inner.
                    if (bOut2Inner == false)
                    {
                        bRetVal = GraspLineDll(pcTmpData1.Scan0, pcTmpData1.Width, pcTmpData1.Stride, pcTmpData1.Height,
                                              pcTmpData1.Height / 2, pcTmpData1.Width / 2,
                                              pcTmpData1.Width / 2, pcTmpData1.Height / 2, 90, nSegNum, nDenoiseWidth, 1, nContrast, nScanType, 0, false, 0, 3, pVerts, pScanedPole);
                    }
                    else
                    {
                        bRetVal = GraspLineDll(pcTmpData1.Scan0, pcTmpData1.Width, pcTmpData1.Stride, pcTmpData1.Height,
                                              pcTmpData1.Height / 2, pcTmpData1.Width / 2,
                                              pcTmpData1.Width / 2, pcTmpData1.Height / 2, -90, nSegNum, nDenoiseWidth, 1, nContrast, nScanType, 0, false, 0, 3, pVerts, pScanedPole);
                    }
                        
                }
            }
            // The strip bitmap is released here; only the copied points in afScanedPole are used
            // from now on.
            pcTmp1.UnlockBits(pcTmpData1);
            pcTmp1.Dispose();
            if (bRetVal)
            {
                // Each column gets one height value, and a missed edge (negative Y) becomes 0 so
                // it cannot stand out as a peak. In the default direction the value is
                // pcGray.Height minus the edge Y, otherwise the Y itself; for Y = 12 on a 480-high
                // image that is 468 or 12.
                float[] afResultPos = new float[nSegNum];
                if(bOut2Inner == false)
                {
                    for (int i = 0; i < nSegNum; i++)
                    {
                        afResultPos[i] = afScanedPole[i * 2 + 1] < 0 ? 0 : pcGray.Height - afScanedPole[i * 2 + 1];
                    }
                }
                else
                {
                    for (int i = 0; i < nSegNum; i++)
                    {
                        afResultPos[i] = afScanedPole[i * 2 + 1] < 0 ? 0 : afScanedPole[i * 2 + 1];
                    }
                }
                // The floor of 1 means a flat run of equal values is never taken as a peak.
                if(nMinPeakHeight < 1)
                {
                    nMinPeakHeight = 1;
                }
                List<PointLF> pntPeaks = new List<PointLF>();
                PointLF pntPeak = new PointLF();
                // Column i counts as a peak when it exceeds both the column nSearchRadius before
                // it and the one after it (clamped to the ends) by more than nMinPeakHeight. With
                // radius 5 and height 3, values 10, 20 and 12 at i-5, i and i+5 pass, since 20 >
                // 13 and 20 > 15. The first and last columns are never tested.
                for (int i = 1; i < afResultPos.Length - 1; i++)
                {
                    int nNeigbourhoodLower = i - nSearchRadius;
                    int nNeigbourhoodUpper = i + nSearchRadius;
                    if (nNeigbourhoodLower < 0)
                    {
                        nNeigbourhoodLower = 0;
                    }
                    if (nNeigbourhoodUpper >= afResultPos.Length)
                    {
                        nNeigbourhoodUpper = afResultPos.Length - 1;
                    }
                    if (afResultPos[i] > afResultPos[nNeigbourhoodLower] + nMinPeakHeight && afResultPos[i] > afResultPos[nNeigbourhoodUpper] + nMinPeakHeight)//判断是否是峰值点, 是则搜最大值
                    {
                        //搜周边ROI中的最大值, 麻袋轮毂上可能有偏心圈?
                        float fMaxPos = 0;
                        int nMaxPosIndex = 0;
                        // The window i-nSearchRadius..i+nSearchRadius is clipped to the array.
                        // Because afResultPos[i] beats a non-negative neighbour by at least 1, the
                        // window always holds a value above the starting 0, so nMaxPosIndex always
                        // points at a real column.
                        for(int j = -nSearchRadius; j <= nSearchRadius; j++)
                        {
                            int nNeigIndex = i + j;
                            if(nNeigIndex < 0)
                            {
                                continue;
                            }
                            if(nNeigIndex >= afResultPos.Length)
                            {
                                break;
                            }
                            if(afResultPos[nNeigIndex] > fMaxPos)
                            {
                                fMaxPos = afResultPos[nNeigIndex];
                                nMaxPosIndex = nNeigIndex;
                            }
                        }
                        // Together with the loop's own increment this skips 2*nSearchRadius+1
                        // columns, so with radius 5 the next column tested is i+11; peaks closer
                        // than that merge into one.
                        i += nSearchRadius * 2;   //找到一个峰值就径直跳过和它相关的邻域
                        //将结果点记录进Points
                        pntPeak.X = afScanedPole[nMaxPosIndex * 2] ;
                        pntPeak.Y = afScanedPole[nMaxPosIndex * 2 + 1] ;
                        pntPeaks.Add(pntPeak);
                    }
                }
                // A circle fit needs at least three points, so fewer peaks fail with LastError
                // set.
                if(pntPeaks.Count >= 3)
                {
                    for(int i = 0; i < pntPeaks.Count; i++)
                    {
                        // The column is mapped to an angle in proportion to the strip width;
                        // column 78.5 of 157 over 90 degrees gives 45 degrees. That angle is added
                        // to fStartAngle and wrapped into -180..180.
                        float fDegree = (float)(pntPeaks[i].X / nLineScanLen * fAngleRange);
                        float fFinalDeg = fStartAngle + fDegree;
                        for(; fFinalDeg > 180.0f; fFinalDeg -= 360.0f);
                        for(; fFinalDeg < -180.0f; fFinalDeg += 360.0f);
                        // The radial distance is the strip row plus fInnerRadius. The vector
                        // (distance, 0) is rotated by the angle and offset by pcCenter, which
                        // replaces each peak with its image-space edge point.
                        float fX = (float)(pntPeaks[i].Y) + fInnerRadius;
                        float fY = 0;
                        CommonFunc.Geometry.rotateVector2D(ref fX, ref fY, fFinalDeg);
                        PointLF pntEdge = new PointLF();
                        pntEdge.X = fX + pcCenter.X;
                        pntEdge.Y = fY + pcCenter.Y;
                        pntPeaks[i] = pntEdge;
                    }
                    PointLF pntCen ;
                    double dbRadius;
                    // A circle is fitted through all converted peaks; on success the center and
                    // radius are narrowed to Single for the outputs.
                    if(ShapeUtility.GetCircleByFitting(pntPeaks.ToArray(), out pntCen, out dbRadius))
                    {
                        Center.X = (Single)pntCen.X;
                        Center.Y = (Single)pntCen.Y;
                        Radius = (Single)dbRadius;
                        //计算最大偏差:
                        for(int i = 0; i < pntPeaks.Count; i++)
                        {
                            // MaxDev is the largest gap between a peak's distance from the fitted
                            // center and the fitted radius; a point at (0,53) against center (0,0)
                            // and radius 50 gives 3.
                            double xdif = pntPeaks[i].X - pntCen.X;
                            double ydif = pntPeaks[i].Y - pntCen.Y;
                            double dif = Math.Abs(Math.Sqrt(xdif * xdif + ydif * ydif) - dbRadius);
                            if(dif > MaxDev)
                            {
                                MaxDev = (Single)dif;
                            }
                        }
                    }
                    else
                    {
                        LastError = "插值圆失败.";
                        bRetVal = false;
                    }
                }
                else
                {
                    LastError = "峰值点小于2.";
                    bRetVal = false;
                }
            }
            else
            {
                // bRetVal is already false from GraspLineDll in this branch; only the message is
                // added.
                LastError = "抓边失败.";
            }
            return bRetVal;
        }



        /// <summary>
        /// 当测量基准线夹角小于60度时使用返回值有：外齿峰间，外齿交点，内齿峰间，内齿交点
        /// </summary>
        public unsafe Boolean detectCircleStripWidthMaxMin(Bitmap pcGray, Int32 nCenterX, Int32 nCenterY, Int32 nOuterRadius, Int32 nInnerRadius, Single fStartAngle, Single fEndAngle, Int32 nScanType, Int32 nContrastThreshold, Int32 nSectorNum, Int32 nDenoiseWidth, Boolean bStabilize, Int32 nStabilizeWidth, Int32 nSubPixDeg,
                                                                      out Single fMax, out Single fMin, out PointF[] apcSelectedPos)
        {
            // fMin starts at Single.MaxValue and can only fall, and it is returned unchanged if no
            // outer point gets a valid inner partner.
            fMax = 0;
            fMin = Single.MaxValue;
            apcSelectedPos = new PointF[0];
            if (pcGray.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                LastError = "图片非8位灰度图片.";
                return false;
            }

            Boolean bRetVal = false;
            BitmapData pcGrayData = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite, pcGray.PixelFormat);
            float[] afCircle = new float[3];
            // The buffer is split in two halves: the first nSectorNum pairs receive outer points
            // and the next nSectorNum pairs receive inner points, which is why pInnerVerts is
            // offset by nSectorNum*2 floats.
            float[] afVerts = new Single[nSectorNum * 4];
            fixed (Single* pfCircle = &afCircle[0])
            {
                fixed (Single* pfVerts = &afVerts[0])
                {
                    IntPtr pCircle = new IntPtr(pfCircle);
                    IntPtr pOuterVerts = new IntPtr(pfVerts);
                    IntPtr pInnerVerts = new IntPtr(pfVerts + nSectorNum * 2);
                    // The swap happens before either native call, so both calls get outer ≥ inner.
                    if (nOuterRadius < nInnerRadius)
                    {
                        Int32 nTemp = nOuterRadius;
                        nOuterRadius = nInnerRadius;
                        nInnerRadius = nTemp;
                    }
                    // The two calls differ only in the boolean after the angles (true, then false)
                    // and in their point buffer. They share afCircle, which this method does not
                    // read afterwards.
                    Boolean bRetOuter = GraspCircleDll(pcGrayData.Scan0, pcGrayData.Width, pcGrayData.Stride, pcGray.Height, nCenterX, nCenterY, nOuterRadius, nInnerRadius, fStartAngle, fEndAngle, true, nScanType,
                                            nContrastThreshold, nSectorNum, nDenoiseWidth, 1, 0, bStabilize, nStabilizeWidth, nSubPixDeg, pCircle, pOuterVerts);
                    Boolean bRetInner = GraspCircleDll(pcGrayData.Scan0, pcGrayData.Width, pcGrayData.Stride, pcGray.Height, nCenterX, nCenterY, nOuterRadius, nInnerRadius, fStartAngle, fEndAngle, false, nScanType,
                                            nContrastThreshold, nSectorNum, nDenoiseWidth, 1, 0, bStabilize, nStabilizeWidth, nSubPixDeg, pCircle, pInnerVerts);
                    // Both edge sets are needed, because each width pairs an outer point with an
                    // inner one.
                    if (bRetOuter && bRetInner)
                    {
                        bRetVal = true;
                    }
                }
            }
            pcGray.UnlockBits(pcGrayData);
            if (bRetVal)
            {
                // Slots 0 and 1 hold the outer and inner points of the widest pairing, and slots 2
                // and 3 those of the narrowest; a slot that is never updated stays at (0,0).
                apcSelectedPos = new PointF[4];
                // For each valid outer point the nearest valid inner point is found by Euclidean
                // distance, and that distance is the local strip width. For outer (100,50) and
                // inners (92,50) and (100,40), the nearest distance is 8. This is a full n×n
                // comparison.
                for (int i = 0; i < nSectorNum; i++)
                {
                    float fX = afVerts[i * 2];
                    float fY = afVerts[i * 2 + 1];
                    if (fX < 0 || fY < 0)
                    {
                        continue;
                    }
                    float fMinDev = float.MaxValue;
                    float fBestX = 0;
                    float fBestY = 0;
                    for (int j = 0; j < nSectorNum; j++)
                    {
                        Single fInnerX = afVerts[nSectorNum * 2 + j * 2];
                        Single fInnerY = afVerts[nSectorNum * 2 + j * 2 + 1];
                        if (fInnerX < 0 || fInnerY < 0)
                        {
                            continue;
                        }
                        float fXDiff = fX - fInnerX;
                        float fYDiff = fY - fInnerY;
                        float fDist = (float)Math.Sqrt(fXDiff * fXDiff + fYDiff * fYDiff);
                        if (fDist < fMinDev)
                        {
                            fMinDev = fDist;
                            fBestX = fInnerX;
                            fBestY = fInnerY;
                        }
                    }
                    // fMin and fMax are taken over these per-point nearest distances, not over all
                    // outer-inner combinations.
                    if (fMinDev < fMin)
                    {
                        fMin = fMinDev;
                        apcSelectedPos[2].X = fX;
                        apcSelectedPos[2].Y = fY;
                        apcSelectedPos[3].X = fBestX;
                        apcSelectedPos[3].Y = fBestY;
                    }
                    if (fMinDev > fMax)
                    {
                        fMax = fMinDev;
                        apcSelectedPos[0].X = fX;
                        apcSelectedPos[0].Y = fY;
                        apcSelectedPos[1].X = fBestX;
                        apcSelectedPos[1].Y = fBestY;
                    }
                }
                bRetVal = true;
            }
            else
            {
                LastError = "抓圆失败.";
            }
            return bRetVal;
        }

        /// <summary>
        /// 当测量基准线夹角大于60度时使用返回值只有MaxPoint和MinPonit
        /// </summary>
        public unsafe Boolean detectCircleStripWidthMaxMinValue(Bitmap pcGray, Int32 nCenterX, Int32 nCenterY, Int32 nOuterRadius, Int32 nInnerRadius, Single fStartAngle, Single fEndAngle, Int32 nScanType, Int32 nContrastThreshold, Int32 nSectorNum, Int32 nDenoiseWidth, Boolean bStabilize, Int32 nStabilizeWidth, Int32 nSubPixDeg,
                                                              out Single fMax, out Single fMin, out PointF[] apcSelectedPos)
        {
            fMax = 0;
            fMin = Single.MaxValue;
            apcSelectedPos = new PointF[0];
            if (pcGray.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                LastError = "图片非8位灰度图片.";
                return false;
            }

            Boolean bRetVal = false;
            BitmapData pcGrayData = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite, pcGray.PixelFormat);
            float[] afCircle = new float[3];
            float[] afVerts = new Single[nSectorNum * 4];
            fixed (Single* pfCircle = &afCircle[0])
            {
                fixed (Single* pfVerts = &afVerts[0])
                {
                    IntPtr pCircle = new IntPtr(pfCircle);
                    IntPtr pOuterVerts = new IntPtr(pfVerts);
                    IntPtr pInnerVerts = new IntPtr(pfVerts + nSectorNum * 2);
                    if (nOuterRadius < nInnerRadius)
                    {
                        Int32 nTemp = nOuterRadius;
                        nOuterRadius = nInnerRadius;
                        nInnerRadius = nTemp;
                    }
                    Boolean bRetOuter = GraspCircleDll(pcGrayData.Scan0, pcGrayData.Width, pcGrayData.Stride, pcGray.Height, nCenterX, nCenterY, nOuterRadius, nInnerRadius, fStartAngle, fEndAngle, true, nScanType, 
                                            nContrastThreshold, nSectorNum, nDenoiseWidth, 1, 0, bStabilize, nStabilizeWidth, nSubPixDeg, pCircle, pOuterVerts);
                    Boolean bRetInner = GraspCircleDll(pcGrayData.Scan0, pcGrayData.Width, pcGrayData.Stride, pcGray.Height, nCenterX, nCenterY, nOuterRadius, nInnerRadius, fStartAngle, fEndAngle, false, nScanType, 
                                            nContrastThreshold, nSectorNum, nDenoiseWidth, 1, 0, bStabilize, nStabilizeWidth, nSubPixDeg, pCircle, pInnerVerts);
                    if (bRetOuter && bRetInner)
                    {
                        bRetVal = true;
                    }
                }
            }
            pcGray.UnlockBits(pcGrayData);
            if (bRetVal)
            {
                // Slot 0 holds the point farthest from the circle center and slot 1 the nearest; a
                // slot that is never updated stays at (0,0).
                apcSelectedPos = new PointF[2];
                // Outer and inner points are scanned together (2*nSectorNum pairs), measuring each
                // one's distance to afCircle[0], afCircle[1]. The result is the largest and
                // smallest radius among valid points rather than a paired width, and afCircle is
                // the buffer shared by both native calls.
                for (int i = 0; i < nSectorNum * 2; i++)
                {
                    float fX = afVerts[i * 2];
                    float fY = afVerts[i * 2 + 1];
                    if (fX < 0 || fY < 0)
                    {
                        continue;
                    }
                    float fXDiff = fX - afCircle[0];
                    float fYDiff = fY - afCircle[1];
                    float fRadius = (float)Math.Sqrt(fXDiff * fXDiff + fYDiff * fYDiff);
                    if (fRadius > fMax)
                    {
                        fMax = fRadius;
                        apcSelectedPos[0].X = fX;
                        apcSelectedPos[0].Y = fY;
                    }
                    if(fRadius < fMin)
                    {
                        fMin = fRadius;
                        apcSelectedPos[1].X = fX;
                        apcSelectedPos[1].Y = fY;
                    }
                }
                bRetVal = true;
            }
            else
            {
                LastError = "抓圆失败.";
            }
            return bRetVal;
        }

        /// <summary>
        /// 检测圆的外部边界并获得其最小外接矩形
        /// </summary>
        public unsafe Boolean detectMinOutBoxOfBorder(Bitmap pcGray, Int32 nCenterX, Int32 nCenterY, Int32 nRadius, Boolean bInner2Outer, Int32 nScanType, Int32 nContrastThreshold, Int32 nDenoiseWidth,
                                                             out PointF pcCen, out Single fMax, out Single fMin, out Single fAngle)
        {
            // The floor of 10 keeps the point count at 12 or more, since (int)(6.28*10/5) = 12.
            if (nRadius < 10)
            {
                nRadius = 10;
            }
            fMax = 0;
            fMin = 0;
            fAngle = 0;
            pcCen = new PointF();
            if (pcGray.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                LastError = "图片非8位灰度图片.";
                return false;
            }
            BitmapData pcGrayData = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite, pcGray.PixelFormat);

            // The circumference is sampled about every 5 pixels; radius 100 gives (int)(628/5) =
            // 125 points.
            int nPointNum = (int)(6.280f * nRadius / 5.0f);
            float[] afCircle = new float[3];
            float[] afVerts = new float[nPointNum * 2];
            Boolean bRet;
            fixed (float* pfCircle = &afCircle[0])
            {
                fixed (float* pfVerts = &afVerts[0])
                {
                    IntPtr pCircle = new IntPtr(pfCircle);
                    IntPtr pVerts = new IntPtr(pfVerts);
                    // This scans the full circle (0 to 360 degrees) from radius 0 to nRadius, with
                    // bInner2Outer passed as the direction flag, and writes nPointNum X,Y pairs.
                    bRet = GraspCircleDll(pcGrayData.Scan0, pcGrayData.Width, pcGrayData.Stride, pcGrayData.Height, nCenterX, nCenterY, nRadius, 0, 0, 360, bInner2Outer, nScanType, nContrastThreshold, nPointNum, nDenoiseWidth,1,0, false,1,0, pCircle, pVerts);
                }
            }
            pcGray.UnlockBits(pcGrayData);
            if (bRet)  //调用C接口计算
            {
                //初始化
                int nAvalidPointIndex = 0;  //有效抓取点的数量
                // Searching from the end finds the last valid point, and nAvalidPointIndex is one
                // past it, so the box search below stops there. If no point is valid it stays 0,
                // no point is measured, and the outputs remain zero.
                for (int i = nPointNum - 1; i >= 0; i--)
                {
                    float fX0 = afVerts[i * 2];
                    float fY0 = afVerts[i * 2 + 1];
                    if (fX0 < 0 || fY0 < 0) continue;
                    nAvalidPointIndex = i + 1;
                    break;
                }

                #region 搜索最小外接矩形的旋转角度
                float[] afBestBox = new float[4];
                float fBestAngle = 0;
                float fStartAngle = 0;
                float fMinArea = float.MaxValue;
                float fStep = 1.0f;
                float fX = 0;
                float fY = 0;
                float Cos = 0;
                float Sin = 0;
                // The first pass tries 180 angles at 1-degree steps from 0. The second restarts
                // one step before the best angle with step 2/180, about 0.011 degrees, covering
                // roughly two degrees around it; for a best angle of 37 the refine covers 36 to
                // about 37.99.
                for (int index = 0; index < 2; index++)
                {
                    for (int z = 0; z < 180; z++)
                    {
                        float fMaxX0 = -999999;
                        float fMinX0 = 999999;
                        float fMaxY0 = -999999;
                        float fMinY0 = 999999;
                        float fAngleTest = fStartAngle + z * fStep;
                        // Degrees are converted to radians using 3.14159.
                        float Arc = fAngleTest / 180 * 3.14159F;
                        Sin = (float)Math.Sin(Arc);
                        Cos = (float)Math.Cos(Arc);
                        for (int i = 0; i < nAvalidPointIndex; i++)
                        {
                            float fX0 = afVerts[i * 2];
                            float fY0 = afVerts[i * 2 + 1];
                            if (fX0 < 0 || fY0 < 0) continue;
                            fX = fX0;
                            fY = fY0;
                            // Each valid point is rotated by the trial angle, and the rotated X
                            // and Y extents give the axis-aligned box at that angle.
                            fX0 = Cos * fX - Sin * fY;
                            fY0 = Sin * fX + Cos * fY;
                            if (fX0 < fMinX0) fMinX0 = fX0;
                            if (fX0 > fMaxX0) fMaxX0 = fX0;
                            if (fY0 > fMaxY0) fMaxY0 = fY0;
                            if (fY0 < fMinY0) fMinY0 = fY0;
                        }
                        float w = fMaxX0 - fMinX0;
                        float h = fMaxY0 - fMinY0;
                        // Rotations where every point falls on one line (w or h is 0) are
                        // rejected. If all rotations fail, afBestBox stays zero and the outputs are
                        // all zero.
                        if (w > 0 && h > 0 && w * h < fMinArea)
                        {
                            // The best box is stored as maxY, minY, minX, maxX in the rotated
                            // frame, together with its angle.
                            afBestBox[0] = fMaxY0;
                            afBestBox[1] = fMinY0;
                            afBestBox[2] = fMinX0;
                            afBestBox[3] = fMaxX0;
                            fMinArea = w * h;
                            fBestAngle = fStartAngle + z * fStep;
                        }
                    }
                    fStartAngle = fBestAngle - fStep;
                    fStep = 2 * fStep / 180;
                }
                #endregion

                // The box center is taken in the rotated frame and then rotated back by
                // -fBestAngle into image coordinates.
                pcCen.X = (afBestBox[2] + afBestBox[3]) / 2;
                pcCen.Y = (afBestBox[0] + afBestBox[1]) / 2;
                fX = pcCen.X;
                fY = pcCen.Y;
                Sin = (float)Math.Sin(-fBestAngle / 180 * 3.14159F);
                Cos = (float)Math.Cos(-fBestAngle / 180 * 3.14159F);
                pcCen.X = Cos * fX - Sin * fY;
                pcCen.Y = Sin * fX + Cos * fY;
                // fMax is the rotated-X extent and fMin the rotated-Y extent. If Y is longer they
                // swap and the angle gains 90 so it follows the long side; best angle 30 with w=40
                // and h=60 gives fMax 60, fMin 40 and fAngle -30+90 = 60.
                fMax = afBestBox[3] - afBestBox[2];
                fMin = afBestBox[0] - afBestBox[1];
                fAngle = -fBestAngle;
                if (fMin > fMax)
                {
                    float fTemp = fMax;
                    fMax = fMin;
                    fMin = fTemp;
                    fAngle = fAngle + 90;
                }
                // The reported angle is wrapped into -180..180.
                while (fAngle < -180)
                {
                    fAngle = fAngle + 360;
                }
                while (fAngle > 180)
                {
                    fAngle = fAngle - 360;
                }

                return true;

            }
            // Reached only when GraspCircleDll reports failure.
            LastError = "抓圆失败.";
            return false;
        }




        /// <summary>
        /// 对面检测卡具类产品，要求ROI的面并内部不能含有类似随机地貌背景纹理(即背景纹理也是可能被当做目标物体的一部分被检测出来)，比如水泥面，地面等
        /// </summary>
        public unsafe Boolean detectAreaWithBorder(Bitmap Gray, Rectangle ROI, Int32 nScanType, Int32 nContrastThreshold, Int32 nDenoiseWidth, out PointF[] Verts, out Int32 AreaSize)
        {
            AreaSize = 0;
            Verts = new PointF[0];
            // nDenoiseWidth is raised to at least 1, and the ROI must be at least twice that in
            // each dimension.
            if (nDenoiseWidth < 1)
            {
                nDenoiseWidth = 1;
            }
            if((ROI.Width < nDenoiseWidth * 2) || (ROI.Height < nDenoiseWidth * 2))
            {
                LastError = "ROI尺寸太小";
                return false;
            }
            if (Gray.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                LastError = "图片非8位灰度图片.";
                return false;
            }

            #region 抓边界
            Boolean bRetVal = false;
            BitmapData pcGrayData = Gray.LockBits(new Rectangle(0, 0, Gray.Width, Gray.Height), ImageLockMode.ReadWrite, Gray.PixelFormat);
            // One segment is taken per 2 pixels of ROI width, and one per 2 pixels of height for
            // the vertical scans.
            Int32 nSegNumHor = ROI.Width / 2; //抓左右点
            Int32 nSegNumVer = ROI.Height / 2; //抓左右点
            float[] afVerts = new float[2];
            // Four point runs sit back to back: Hor1, Hor2, Ver1, Ver2. A 100×60 ROI gives 50 and
            // 30 segments, 320 floats, with runs starting at 0, 100, 200 and 260.
            float[] afScanedPole = new float[nSegNumHor * 4 + nSegNumVer * 4];
            fixed (float* pfVerts = &afVerts[0])
            {
                fixed (float* pfScanedPole = &afScanedPole[0])
                {
                    IntPtr pVerts = new IntPtr(pfVerts);
                    IntPtr pScanedPoleHor1 = new IntPtr(pfScanedPole);
                    IntPtr pScanedPoleHor2 = new IntPtr(pfScanedPole + nSegNumHor * 2);
                    IntPtr pScanedPoleVer1 = new IntPtr(pfScanedPole + nSegNumHor * 4);
                    IntPtr pScanedPoleVer2 = new IntPtr(pfScanedPole + nSegNumHor * 4 + nSegNumVer * 2);

                    // Four scans run over the same ROI centered on its middle: directions 0 and
                    // 180 with nSegNumVer segments into the Ver runs, then 90 and -90 with swapped
                    // half-extents and nSegNumHor segments into the Hor runs. Each scan runs only
                    // if all earlier ones succeeded, so the first failure stops the chain.
                    bRetVal = GraspLineDll(pcGrayData.Scan0, pcGrayData.Width, pcGrayData.Stride, pcGrayData.Height,
                                              ROI.Width / 2, ROI.Height / 2,
                                              ROI.X + ROI.Width / 2, ROI.Y + ROI.Height / 2, 0, nSegNumVer, nDenoiseWidth,1,nContrastThreshold,nScanType,0,false,0,0, pVerts, pScanedPoleVer1);
                    if(bRetVal)
                    {
                        bRetVal = GraspLineDll(pcGrayData.Scan0, pcGrayData.Width, pcGrayData.Stride, pcGrayData.Height,
                                              ROI.Width / 2, ROI.Height / 2,
                                              ROI.X + ROI.Width / 2, ROI.Y + ROI.Height / 2, 180, nSegNumVer, nDenoiseWidth, 1, nContrastThreshold, nScanType, 0, false, 0, 0, pVerts, pScanedPoleVer2);
                    }
                    if (bRetVal)
                    {
                        bRetVal = GraspLineDll(pcGrayData.Scan0, pcGrayData.Width, pcGrayData.Stride, pcGrayData.Height,
                                              ROI.Height / 2, ROI.Width / 2,
                                              ROI.X + ROI.Width / 2, ROI.Y + ROI.Height / 2, 90, nSegNumHor, nDenoiseWidth, 1, nContrastThreshold, nScanType, 0, false, 0, 0, pVerts, pScanedPoleHor1);
                    }
                    if (bRetVal)
                    {
                        bRetVal = GraspLineDll(pcGrayData.Scan0, pcGrayData.Width, pcGrayData.Stride, pcGrayData.Height,
                                              ROI.Height / 2, ROI.Width / 2,
                                              ROI.X + ROI.Width / 2, ROI.Y + ROI.Height / 2, -90, nSegNumHor, nDenoiseWidth, 1, nContrastThreshold, nScanType, 0, false, 0, 0,pVerts, pScanedPoleHor2);
                    }
                    //调用C接口计算
                }
            }
            Gray.UnlockBits(pcGrayData);
            #endregion

            if (bRetVal)
            {
                // A first pass counts valid points so Verts can be sized exactly, and a second
                // pass copies them in Hor1, Hor2, Ver1, Ver2 order.
                Int32 nMatVertNum = 0;
                Int32 nPointNum = (nSegNumHor + nSegNumVer) * 2;
                for (Int32 n = 0; n < nPointNum; n++)
                {
                    Single fX0 = afScanedPole[n * 2];
                    Single fY0 = afScanedPole[n * 2 + 1];
                    if (fX0 < 0 || fY0 < 0) continue;
                    nMatVertNum++;
                }
                Verts = new PointF[nMatVertNum];
                nMatVertNum = 0;
                for (Int32 n = 0; n < nPointNum; n++)
                {
                    Single fX0 = afScanedPole[n * 2];
                    Single fY0 = afScanedPole[n * 2 + 1];
                    if (fX0 < 0 || fY0 < 0) continue;
                    Verts[nMatVertNum].X = fX0;
                    Verts[nMatVertNum].Y = fY0;
                    nMatVertNum++;
                }
                // The area routine is given the whole buffer, invalid pairs included, with a point
                // count of Length/2, along with the ROI.
                AreaSize = getAreaSizeDll(afScanedPole, afScanedPole.Length / 2,ROI.X, ROI.Y, ROI.Width, ROI.Height, 1);


            }
            else
            {
                LastError = "边界抓取失败.";
            }
            return bRetVal;
        }

        /// <summary>
        /// 计算数据
        /// </summary>
        /// <param name="pcGray">8位灰度图</param>
        /// <param name="pcROI">检测ROI</param>
        /// <param name="pcPosition">产生的线段中心点</param>
        /// <param name="afIntercepts">产生的线段中心偏移标定值</param>
        public Boolean detectCenterInterceptXY(Bitmap pcGray, Rectangle pcROI, Int32 nScanType, Int32 nDir, Int32 nContrast, Int32 nDenoiseWidth,
                                        out PointF[] pcPosition, out Single[] afIntercepts)
        {
            //检测边界:
            PointF[] Edges = new PointF[0];
            // Edges are read as consecutive pairs (0,1), (2,3) and so on; an odd trailing edge is
            // dropped by the integer division.
            Boolean bRetVal = detectEdgePositionXY(pcGray, pcROI, nScanType, nDir, nContrast, nDenoiseWidth, out Edges);
            if (bRetVal)
            {
                //得到边界点后计算中心:
                int nPairCount = Edges.Length / 2;
                // At least two pairs are needed to produce a spacing. With fewer, the method still
                // returns true but with empty arrays.
                if (nPairCount >= 2)
                {
                    pcPosition = new PointF[nPairCount];
                    afIntercepts = new float[nPairCount - 1];
                    // Each pair's midpoint becomes a position, and afIntercepts[i-1] is the
                    // distance between consecutive midpoints; pairs (10,0)-(20,0) and
                    // (40,0)-(50,0) give midpoints at X 15 and 45 and an intercept of 30.
                    pcPosition[0].X = (Edges[0].X + Edges[1].X) / 2;
                    pcPosition[0].Y = (Edges[0].Y + Edges[1].Y) / 2;
                    for (int i = 1; i < nPairCount; i++)
                    {
                        pcPosition[i].X = (Edges[i * 2].X + Edges[i * 2 + 1].X) / 2;
                        pcPosition[i].Y = (Edges[i * 2].Y + Edges[i * 2 + 1].Y) / 2;
                        float fX = pcPosition[i].X - pcPosition[i - 1].X;
                        float fY = pcPosition[i].Y - pcPosition[i - 1].Y;
                        afIntercepts[i - 1] = (float)(Math.Sqrt(fX * fX + fY * fY));
                    }

                }
                else
                {
                    pcPosition = new PointF[0];
                    afIntercepts = new float[0];
                }
            }
            else
            {
                pcPosition = new PointF[0];
                afIntercepts = new float[0];
            }
            return bRetVal;
        }

        /// <summary>
        /// Each edge pair is returned unchanged, and afIntercepts[i] is the distance between the
        /// two edges of pair i; (10,0) and (20,0) give 10. An odd trailing edge is dropped, and
        /// success with no pairs returns true with empty arrays.
        /// </summary>
        public Boolean detectIntevalInterceptXY(Bitmap pcGray, Rectangle pcROI, Int32 nScanType, Int32 nDir, Int32 nContrast, Int32 nDenoiseWidth,
                                        out PointF[] pcPosition, out Single[] afIntercepts)
        {
            //检测边界:
            PointF[] Edges = new PointF[0];
            Boolean bRetVal = detectEdgePositionXY(pcGray, pcROI, nScanType, nDir, nContrast, nDenoiseWidth, out Edges);
            if (bRetVal)
            {
                //得到边界点后计算中心:
                int nPairCount = Edges.Length / 2;
                if (nPairCount > 0)
                {
                    pcPosition = new PointF[nPairCount * 2];
                    afIntercepts = new float[nPairCount];
                    for (int i = 0; i < nPairCount; i++)
                    {
                        pcPosition[i * 2].X = Edges[i * 2].X;
                        pcPosition[i * 2].Y = Edges[i * 2].Y;
                        pcPosition[i * 2 + 1].X = Edges[i * 2 + 1].X;
                        pcPosition[i * 2 + 1].Y = Edges[i * 2 + 1].Y;
                        //计算间隔:
                        float fX = pcPosition[i * 2].X - pcPosition[i * 2 + 1].X;
                        float fY = pcPosition[i * 2].Y - pcPosition[i * 2 + 1].Y;
                        afIntercepts[i] = (float)(Math.Sqrt(fX * fX + fY * fY));
                    }

                }
                else
                {
                    pcPosition = new PointF[0];
                    afIntercepts = new float[0];
                }
            }
            else
            {
                pcPosition = new PointF[0];
                afIntercepts = new float[0];
            }
            return bRetVal;
        }

        /// <summary>
        /// Edges are paired as in the XY version, but each intercept is the angular spacing between
        /// consecutive pair midpoints around pcCenter rather than a straight-line distance; fewer
        /// than two pairs returns true with empty arrays.
        /// </summary>
        public Boolean detectCenterInterceptCircle(Bitmap pcGray, Point pcCenter, Single fInnerRadius, Single fOuterRadius, Single fStartAngle, Single fEndAngle, Int32 nScanType, Int32 nContrast, Int32 nDenoiseWidth,
                                        out PointF[] pcPosition, out Single[] afIntercepts)
        {
            Point[] Edges= new Point[0];
            Single[] afAngles = new float[0];
            Boolean bRetVal = detectEdgePositionCircle(pcGray, pcCenter, fInnerRadius, fOuterRadius, fStartAngle, fEndAngle, nScanType, nContrast, nDenoiseWidth, out afAngles,out Edges);
            if (bRetVal)
            {
                //得到边界点后计算中心:
                int nPairCount = Edges.Length / 2;
                if (nPairCount >= 2)
                {
                    pcPosition = new PointF[nPairCount];
                    float[] pfPositionAngles = new float[nPairCount];
                    afIntercepts = new float[nPairCount - 1];
                    // Integer Point coordinates are averaged with float division, so midpoints
                    // keep their half pixels.
                    pcPosition[0].X = (Edges[0].X + Edges[1].X) / 2.0f;
                    pcPosition[0].Y = (Edges[0].Y + Edges[1].Y) / 2.0f;
                    // A midpoint's angle is the plain mean of the pair's two edge angles.
                    pfPositionAngles[0] = (afAngles[0] + afAngles[1]) / 2;
                    Vector2D v1 = new Vector2D(pcPosition[0].X - pcCenter.X, pcPosition[0].Y - pcCenter.Y);
                    for (int i = 1; i < nPairCount; i++)
                    {
                        pcPosition[i].X = (Edges[i * 2].X + Edges[i * 2 + 1].X) / 2.0f;
                        pcPosition[i].Y = (Edges[i * 2].Y + Edges[i * 2 + 1].Y) / 2.0f;
                        pfPositionAngles[i] = (afAngles[i * 2] + afAngles[i * 2 + 1]) / 2;
                        //计算角度:
                        float fAngleDif1 = Math.Abs(pfPositionAngles[i] - pfPositionAngles[i - 1]);
                        float fAngleDif2 = 360.0f - fAngleDif1;
                        for (; fAngleDif2 > 180f; fAngleDif2 -= 360.0f) ;
                        for (; fAngleDif2 < -180f; fAngleDif2 += 360) ;
                        fAngleDif2 = Math.Abs(fAngleDif2);
                        Vector2D v2 = new Vector2D(pcPosition[i].X - pcCenter.X, pcPosition[i].Y - pcCenter.Y);
                        // The candidate closer to the absolute angle between the
                        // center-to-midpoint vectors is kept, so with angles 350 and 10 and a
                        // vector angle near 20, the value 20 is kept.
                        float fAngleDifByXY = (float)Math.Abs(AngleUtility.GetAngle4Vector(v1, v2));
                        if (Math.Abs(fAngleDif1 - fAngleDifByXY) < Math.Abs(fAngleDif2 - fAngleDifByXY))
                        {
                            afIntercepts[i - 1] = fAngleDif1;
                        }
                        else
                        {
                            afIntercepts[i - 1] = fAngleDif2;
                        }
                        // v1 moves on so each comparison uses the previous midpoint's vector.
                        v1 = v2;
                    }

                }
                else
                {
                    pcPosition = new PointF[0];
                    afIntercepts = new float[0];
                }
            }
            else
            {
                pcPosition = new PointF[0];
                afIntercepts = new float[0];
            }
            return bRetVal;

        }

        /// <summary>
        /// Each edge pair is returned unchanged, and each intercept is the absolute difference of
        /// the pair's two edge angles; angles 30 and 45 give 15.
        /// </summary>
        public Boolean detectIntevalInterceptCircle(Bitmap pcGray, Point pcCenter, Single fInnerRadius, Single fOuterRadius, Single fStartAngle, Single fEndAngle, Int32 nScanType, Int32 nContrast, Int32 nDenoiseWidth,
                                        out PointF[] pcPosition, out Single[] afIntercepts)
        {
            Point[] Edges = new Point[0];
            Single[] afAngles = new float[0];
            Boolean bRetVal = detectEdgePositionCircle(pcGray, pcCenter, fInnerRadius, fOuterRadius, fStartAngle, fEndAngle, nScanType, nContrast, nDenoiseWidth, out afAngles, out Edges);
            if (bRetVal)
            {
                //得到边界点后计算中心:
                int nPairCount = Edges.Length / 2;
                if (nPairCount > 0)
                {
                    pcPosition = new PointF[nPairCount * 2];
                    afIntercepts = new float[nPairCount];
                    for (int i = 0; i < nPairCount; i++)
                    {
                        pcPosition[i * 2].X = Edges[i * 2].X;
                        pcPosition[i * 2].Y = Edges[i * 2].Y;
                        pcPosition[i * 2 + 1].X = Edges[i * 2 + 1].X;
                        pcPosition[i * 2 + 1].Y = Edges[i * 2 + 1].Y;
                        //计算间隔:
                        afIntercepts[i] = Math.Abs(afAngles[i * 2] - afAngles[i * 2 + 1]);
                    }

                }
                else
                {
                    pcPosition = new PointF[0];
                    afIntercepts = new float[0];
                }
            }
            else
            {
                pcPosition = new PointF[0];
                afIntercepts = new float[0];
            }
            return bRetVal;
        }




        /// <summary>
        /// 获得区域平均灰度值
        /// </summary>
        /// <param name="pcGray">8位灰度图</param>
        /// <param name="ROI">区域</param>
        public Int32 getAverageBrightness(Bitmap pcGray, Rectangle ROI)
        {
            // An empty ROI returns 0 without locking the image. The wrong-format case also returns
            // 0, so a result of 0 does not by itself mean a dark region.
            if (ROI.IsEmpty)
            {
                return 0;
            }
            if (pcGray.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                LastError = "图片非8位灰度图片.";
                return 0;
            }
            BitmapData pcGrayData = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite, pcGray.PixelFormat);
            // The averaging is done natively over the ROI as given; the ROI is not clipped to the
            // image here.
            Int32 nRetVal = getAverageBrightnessInROI(pcGrayData.Scan0, pcGrayData.Width, pcGrayData.Stride,pcGrayData.Height, ROI.X, ROI.Y,ROI.Width,ROI.Height);
            pcGray.UnlockBits(pcGrayData);
            return nRetVal;
        }


    }
}
