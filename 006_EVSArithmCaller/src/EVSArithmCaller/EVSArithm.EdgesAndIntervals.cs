/*
 * Finds edge positions, gaps and extreme values in 8-bit indexed grayscale images by calling
 * native routines. The circle methods call SectorSpreadDll to unwrap an annular sector into a
 * rectangular strip, run a straight-line search on that strip, then turn each strip X back into an
 * angle and a point on the middle radius. The line methods lock the image and pin float buffers.
 * They call GraspLineDll once or twice with a centre, half-extents and a search angle taken from
 * the ROI. They then reduce the returned line endpoints or vertex lists to midpoints, gaps,
 * extreme coordinates or a line fitted through profile peaks. Failures come back as false, and
 * most of them also set a message in LastError.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Drawing;
using System.Drawing.Imaging;

using CommonFunc;


namespace EVSArithmCaller
{
    public partial class EVSArithm
    {
        //----------------------------------------------------------
        // 圆抓边
        //----------------------------------------------------------

        /// <summary>
        /// 抓各个边的位置
        /// </summary>
        /// <param name="pcGray">8位连续灰度图片</param>
        /// <param name="pcCenter">中心点</param>
        /// <param name="fInnerRadius">起始半径</param>
        /// <param name="fOuterRadius">结束半径</param>
        /// <param name="fStartAngle">起始角度</param>
        /// <param name="fEndAngle">结束角度</param>
        /// <param name="nScanType">扫描类型,0-暗到亮,1-亮到暗,3-双向</param>  
        /// <param name="nContrast">对比度(2~255)</param>  
        /// <param name="nDenoiseWidth">去噪宽度(2~30)</param>  
        /// <param name="afAngles">边位置相对于中心点的角度,没有找到返回空</param>
        /// <param name="apcPos">边位置,没有找到返回空</param>
        public bool detectEdgePositionCircle(Bitmap pcGray, Point pcCenter, float fInnerRadius, float fOuterRadius,
                                                                              float fStartAngle, float fEndAngle,
                                                                              int nScanType, int nContrast, int nDenoiseWidth,
                                                                              out float[] afAngles, out Point[] apcPos)
        {
            // Both outputs start as empty arrays, so every early false return still hands the
            // caller non-null, zero-length arrays.
            apcPos = new Point[0];
            afAngles = new float[0];
            // Only Format8bppIndexed is accepted, which gives one byte per pixel in the buffer
            // passed to the native sector routine.
            if (pcGray.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                LastError = "图片非8位灰度图片.";
                return false;
            }
            // The radii are swapped so that inner is never larger than outer. The strip height and
            // the middle radius used for the output points both depend on this order.
            if (fOuterRadius < fInnerRadius)
            {
                float fTemp = fInnerRadius;
                fInnerRadius = fOuterRadius;
                fOuterRadius = fTemp;
            }
            // The angular span is folded into [0, 360]. For example, start 350 and end 10 give
            // -340, which becomes 20. Equal start and end angles give 0, and therefore a
            // zero-width strip below. A span of exactly 360 is kept as 360.
            float fAngle = fEndAngle - fStartAngle;
            while (fAngle > 360) fAngle -= 360;
            while (fAngle < 0) fAngle += 360;
            // The strip width is the arc length at the outer radius, 2πr·span/360, truncated to an
            // integer. For r = 100 and a span of 90 this is (int)(628.318·90/360) = 157 columns,
            // so each column covers 90/157 of a degree.
            int nWidthDst = (int)((6.28318 * fOuterRadius) * fAngle / 360);
            // The strip height is the radial thickness, truncated. For example, inner 60 and outer
            // 100 give 40 rows.
            int nHeightDst = (int)(fOuterRadius - fInnerRadius);
            // Bands thinner than 10 pixels still get a 10-row strip, so the edge search always has
            // at least 10 rows to work on.
            if (nHeightDst < 10)
            {
                nHeightDst = 10;
            }
            // This new 8bpp indexed bitmap receives the unwrapped sector and exists only for the
            // duration of this call.
            Bitmap dstImage = new Bitmap(nWidthDst, nHeightDst, PixelFormat.Format8bppIndexed);
            // The destination and source images are both locked before the native call, so their
            // Scan0 pointers stay valid while it runs. Both are unlocked right after the call.
            BitmapData dstbitmapData = dstImage.LockBits(new Rectangle(0, 0, dstImage.Width, dstImage.Height), ImageLockMode.ReadWrite, dstImage.PixelFormat);
            BitmapData bitmapData = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite, pcGray.PixelFormat);
            // SectorSpreadDll receives the geometry of both buffers plus the centre, radii and
            // angles. Its output in dstImage is what the edge search below reads.
            SectorSpreadDll(bitmapData.Scan0, bitmapData.Width, bitmapData.Stride, bitmapData.Height, dstbitmapData.Scan0, dstbitmapData.Width, dstbitmapData.Stride, dstbitmapData.Height,
                                                                                           pcCenter.X, pcCenter.Y, fInnerRadius, fOuterRadius, fStartAngle, fEndAngle);
            pcGray.UnlockBits(bitmapData);
            dstImage.UnlockBits(dstbitmapData);
            PointF[] pcPosition = new PointF[0];
            // The search covers the whole strip with direction value 3. The returned PointF
            // coordinates are in strip pixels, where X runs along the arc and Y runs across the
            // radii.
            bool bFound = detectEdgePositionXY(dstImage, new Rectangle(0, 0, dstImage.Width, dstImage.Height), nScanType, 3, nContrast, nDenoiseWidth, out pcPosition);
            // The strip is disposed as soon as it has been searched, because only the positions it
            // produced are used afterwards.
            dstImage.Dispose();
            if (bFound == false)
            {
                return false;
            }
            // One angle and one point are produced for each edge position found in the strip.
            afAngles = new float[pcPosition.Length];
            apcPos = new Point[pcPosition.Length];
            for (int i = 0; i < afAngles.Length; i++)
            {
                // Strip X is converted back to degrees as X / width · span, using float division
                // because X is a float. With width 157, span 90 and X = 78.5, this gives 45.
                float fValue = pcPosition[i].X / nWidthDst * fAngle;
                // The start angle is added and the sum is folded into [-180, 180]. For example,
                // start 30 plus 45 gives 75, and a sum of 200 would become -160.
                afAngles[i] = fStartAngle + fValue;
                while (afAngles[i] > 180) afAngles[i] -= 360;
                while (afAngles[i] < -180) afAngles[i] += 360;
                // Every point is placed on the middle radius, (60 + 100) / 2 = 80 in the example.
                // The edge's Y in the strip, which is its radial position, is not used. The vector
                // (80, 0) is rotated by the angle with rotateVector2D and then shifted by the
                // centre.
                float fx = (fOuterRadius + fInnerRadius) / 2;
                float fy = 0;
                CommonFunc.Geometry.rotateVector2D(ref fx, ref fy, afAngles[i]);
                // The (int) casts truncate toward zero, so fractional coordinates are cut rather
                // than rounded.
                apcPos[i].X = (int)(fx + pcCenter.X);
                apcPos[i].Y = (int)(fy + pcCenter.Y);
            }
            return true;
        }

        /// <summary>
        /// 圆抓边距离间隔
        /// </summary>
        /// <param name="pcGray">8位连续灰度图片</param>
        /// <param name="pcCenter">中心点</param>
        /// <param name="fInnerRadius">起始半径</param>
        /// <param name="fOuterRadius">结束半径</param>
        /// <param name="fStartAngle">起始角度</param>
        /// <param name="fEndAngle">结束角度</param>
        /// <param name="nScanType">扫描类型,0-暗到亮,1-亮到暗,3-双向</param>  
        /// <param name="bOut2Inner">是否外半径往内半径,true-外到内半径,false-内到外半径</param>  
        /// <param name="nContrast">对比度(2~255)</param>  
        /// <param name="nDenoiseWidth">去噪宽度(2~30)</param>  
        /// <param name="apcPos">内边或外边的角度,没有找到返回空</param>
        /// <param name="fAngleInteval">角度间隔</param>
        public bool detectIntevalCircle(Bitmap pcGray, Point pcCenter, float fInnerRadius, float fOuterRadius,
                                                                              float fStartAngle, float fEndAngle,
                                                                              int nScanType, bool bOut2Inner, int nContrast, int nDenoiseWidth,
                                                                              out Point[] apcPos, out float fAngleInteval)
        {
            // The outputs start empty and at zero. They keep these values on every false return.
            apcPos = new Point[0];
            fAngleInteval = 0;
            // The same 8bpp indexed check as in the edge-position method, needed for the native
            // sector call.
            if (pcGray.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                LastError = "图片非8位灰度图片.";
                return false;
            }
            // The radii are ordered so that inner is at most outer, as the strip height and the
            // middle radius require.
            if (fOuterRadius < fInnerRadius)
            {
                float fTemp = fInnerRadius;
                fInnerRadius = fOuterRadius;
                fOuterRadius = fTemp;
            }
            // The span is normalised the same way. For example, start -45 and end 45 give 90.
            float fAngle = fEndAngle - fStartAngle;
            while (fAngle > 360) fAngle -= 360;
            while (fAngle < 0) fAngle += 360;
            // The strip is sized exactly as in detectEdgePositionCircle: arc length at the outer
            // radius by radial thickness, with at least 10 rows. Both methods therefore map strip
            // X to angles with the same scale.
            int nWidthDst = (int)((6.28318 * fOuterRadius) * fAngle / 360);
            int nHeightDst = (int)(fOuterRadius - fInnerRadius);
            if (nHeightDst < 10)
            {
                nHeightDst = 10;
            }
            // The unwrapped sector is written into this strip by SectorSpreadDll while both images
            // are locked.
            Bitmap dstImage = new Bitmap(nWidthDst, nHeightDst, PixelFormat.Format8bppIndexed);
            BitmapData dstbitmapData = dstImage.LockBits(new Rectangle(0, 0, dstImage.Width, dstImage.Height), ImageLockMode.ReadWrite, dstImage.PixelFormat);
            BitmapData bitmapData = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite, pcGray.PixelFormat);
            SectorSpreadDll(bitmapData.Scan0, bitmapData.Width, bitmapData.Stride, bitmapData.Height, dstbitmapData.Scan0, dstbitmapData.Width, dstbitmapData.Stride, dstbitmapData.Height,
                                                                                           pcCenter.X, pcCenter.Y, fInnerRadius, fOuterRadius, fStartAngle, fEndAngle);
            pcGray.UnlockBits(bitmapData);
            dstImage.UnlockBits(dstbitmapData);

            // These receive the strip-space result of detectIntevalXY: up to two positions and the
            // distance between them in strip pixels.
            PointF[] apcInteval = new PointF[0];
            float fInteval = 0;
            bool bFound;
            // bOut2Inner only chooses the direction value passed on. In detectIntevalXY, 2 centres
            // both searches on the strip middle. Value 3 centres one search at three quarters and
            // one at one quarter of the width. Both values measure an X distance, which in the
            // strip lies along the angular axis.
            if (bOut2Inner)
            {
                bFound = detectIntevalXY(dstImage, new Rectangle(0, 0, dstImage.Width, dstImage.Height), nScanType, 2, nContrast, nDenoiseWidth, out apcInteval,out fInteval);
            }
            else
            {
                bFound = detectIntevalXY(dstImage, new Rectangle(0, 0, dstImage.Width, dstImage.Height), nScanType, 3, nContrast, nDenoiseWidth, out apcInteval, out fInteval);
            }
            // The strip is no longer needed once the interval search has finished.
            dstImage.Dispose();
            if (bFound == false)
            {
                return false;
            }
            // fAngleValue is reused for each position inside the loop below.
            float fAngleValue = 0;
            // The pixel interval is converted to degrees with the same column scale as the
            // positions. For example, 31.4 pixels on a 157-wide strip spanning 90 degrees gives 18
            // degrees.
            fAngleInteval = fInteval / nWidthDst * fAngle;
            // apcPos has one entry per strip position that detectIntevalXY returned.
            apcPos = new Point[apcInteval.Length];
            for (int i = 0; i < apcPos.Length; i++)
            {
                // Each strip X becomes an angle from the start angle, folded into [-180, 180]. It
                // is then turned into a point on the middle radius by rotating (mid radius, 0) and
                // adding the centre.
                float fValue = apcInteval[i].X / nWidthDst * fAngle;
                fAngleValue = fStartAngle + fValue;
                while (fAngleValue > 180) fAngleValue -= 360;
                while (fAngleValue < -180) fAngleValue += 360;
                float fx = (fOuterRadius + fInnerRadius) / 2;
                float fy = 0;
                CommonFunc.Geometry.rotateVector2D(ref fx, ref fy, fAngleValue);
                apcPos[i].X = (int)(fx + pcCenter.X);
                apcPos[i].Y = (int)(fy + pcCenter.Y);
            }            
            return true;
        }
    

        //----------------------------------------------------------
        // 直线抓边
        //----------------------------------------------------------

        /// <summary>
        /// 直线抓边间隔
        /// </summary>
        /// <param name="pcGray">8位连续灰度图片</param>
        /// <param name="pcROI">搜索感兴趣区域,Empty(0)时为整个图片</param>
        /// <param name="nScanType">扫描类型,0-暗到亮,1-亮到暗,3-双向</param>  
        /// <param name="nDir">方向(0~3)</param>
        /// <param name="nContrast">对比度(2~255)</param>  
        /// <param name="nDenoiseWidth">去噪宽度(2~30)</param>  
        /// <param name="pcPosition">抓边的坐标点</param>
        /// <param name="fInteval">距离间隔</param>
        public bool detectIntevalXY(Bitmap pcGray, Rectangle pcROI, int nScanType, int nDir,int nContrast, int nDenoiseWidth, 
                                                                 out PointF[] pcPosition, out float fInteval)
        {            
            // pcPosition stays empty and fInteval stays 0 unless both searches of the chosen case
            // succeed.
            pcPosition = new PointF[0];
            fInteval = 0; 
            // An ROI with a width or height below 1 is replaced by the whole image. Any other ROI
            // is used as given, without clipping to the image.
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
            // The sample count comes from the ROI height for directions 0 and 1, and from its
            // width for 2 and 3, divided by 5 with a floor of 10. For example, a 200×80 ROI with
            // direction 0 gives 16, and a height of 30 gives 6, which is raised to 10.
            int nSegNum = 0;
            if (nDir == 0 || nDir == 1)
            {
                nSegNum = pcROI.Height / 5;
            }
            else
            {
                nSegNum = pcROI.Width / 5;
            }
            if (nSegNum < 10)
            {
                nSegNum = 10;
            }
            // The whole image is locked, not just the ROI, because the native call receives
            // full-image width, stride and height along with ROI-based centres. The image is
            // unlocked after the switch.
            BitmapData bitmapData = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite, pcGray.PixelFormat);
            // Each result array holds four floats, which the code reads as two endpoints (x0, y0,
            // x1, y1) of a returned line. pfVerts holds nSegNum interleaved x, y pairs.
            float[] pfResultLine = new float[4];
            float[] pfResultLine2 = new float[4];
            float[] pfVerts = new float[nSegNum * 2];
            // The fixed blocks pin the managed arrays, so the raw pointers handed to native code
            // stay valid. The IntPtr values must not be used outside these blocks.
            unsafe
            {
                fixed (float* ptr = &pfResultLine[0])
                {
                    fixed (float* ptr2 = &pfResultLine2[0])
                    {
                        fixed (float* ptrv = &pfVerts[0])
                        {                                                      
                            IntPtr pResultLine = new IntPtr(ptr);
                            IntPtr pResultLine2 = new IntPtr(ptr2);
                            IntPtr pVerts = new IntPtr(ptrv);
                            // Each case runs two searches with opposite angles, and the second
                            // runs only if the first succeeded. Both searches share pVerts, so the
                            // second overwrites the first's vertices, which are not read here.
                            switch (nDir)
                            {
                                // Direction 0 searches at angles 90 and -90, both around the ROI
                                // centre, with half the ROI height and half its width as the first
                                // two arguments.
                                case 0:
                                    if (GraspLineDll(bitmapData.Scan0, bitmapData.Width, bitmapData.Stride, bitmapData.Height,
                                                        pcROI.Height / 2, pcROI.Width / 2, pcROI.X + pcROI.Width / 2, pcROI.Y + pcROI.Height / 2,
                                                        90, nSegNum, nDenoiseWidth, 1, nContrast,
                                                        nScanType, 0, false, 0, 3,
                                                        pResultLine, pVerts) == true)
                                    {
                                        if (GraspLineDll(bitmapData.Scan0, bitmapData.Width, bitmapData.Stride, bitmapData.Height,
                                                                pcROI.Height / 2, pcROI.Width / 2, pcROI.X + pcROI.Width / 2, pcROI.Y + pcROI.Height / 2,
                                                                -90, nSegNum, nDenoiseWidth, 1, nContrast,
                                                                nScanType, 0, false, 0, 3,
                                                                pResultLine2, pVerts) == true)
                                        {
                                            // Each point is the midpoint of its returned line. The
                                            // second point takes the first point's X, so the
                                            // interval is purely vertical. For example, a line
                                            // (10, 40)-(90, 42) gives (50, 41), and second-line Y
                                            // values 100 and 104 give 102, so the interval is 61.
                                            pcPosition = new PointF[2]; 
                                            pcPosition[0].X = (pfResultLine[0]+pfResultLine[2])/2;
                                            pcPosition[0].Y = (pfResultLine[1]+pfResultLine[3])/2;
                                            pcPosition[1].X = pcPosition[0].X; 
                                            pcPosition[1].Y = (pfResultLine2[1] + pfResultLine2[3]) / 2;
                                            fInteval = Math.Abs(pcPosition[1].Y - pcPosition[0].Y);
                                        }
                                    }
                                    break;
                                // Direction 1 also searches at 90 and -90, but with a quarter of
                                // the ROI height as the first argument. The first search is
                                // centred at three quarters of the height and the second at one
                                // quarter. With Y = 0 and height 80, the centres are Y = 60 and Y
                                // = 20.
                                case 1:
                                    if (GraspLineDll(bitmapData.Scan0, bitmapData.Width, bitmapData.Stride, bitmapData.Height,
                                                        pcROI.Height / 4, pcROI.Width / 2, pcROI.X + pcROI.Width / 2, (int)(pcROI.Y + pcROI.Height * 3.0 / 4.0),
                                                        90, nSegNum, nDenoiseWidth, 1, nContrast,
                                                        nScanType, 0, false, 0, 3,
                                                        pResultLine, pVerts) == true)
                                    {
                                        if (GraspLineDll(bitmapData.Scan0, bitmapData.Width, bitmapData.Stride, bitmapData.Height,
                                                                pcROI.Height / 4, pcROI.Width / 2, pcROI.X + pcROI.Width / 2, pcROI.Y + pcROI.Height / 4,
                                                                -90, nSegNum, nDenoiseWidth, 1, nContrast,
                                                                nScanType, 0, false, 0, 3,
                                                                pResultLine2, pVerts) == true)
                                        {
                                            // The result is built as in direction 0: line
                                            // midpoints, a shared X, and the absolute Y difference
                                            // as the interval.
                                            pcPosition = new PointF[2];
                                            pcPosition[0].X = (pfResultLine[0] + pfResultLine[2]) / 2;
                                            pcPosition[0].Y = (pfResultLine[1] + pfResultLine[3]) / 2;
                                            pcPosition[1].X = pcPosition[0].X;
                                            pcPosition[1].Y = (pfResultLine2[1] + pfResultLine2[3]) / 2;
                                            fInteval = Math.Abs(pcPosition[1].Y - pcPosition[0].Y);
                                        }
                                    }
                                    break;
                                // Direction 2 searches horizontally at angles 0 and 180 around the
                                // ROI centre, with half the width and half the height as the first
                                // two arguments.
                                case 2:
                                    if (GraspLineDll(bitmapData.Scan0, bitmapData.Width, bitmapData.Stride, bitmapData.Height,
                                                        pcROI.Width / 2, pcROI.Height / 2, pcROI.X + pcROI.Width / 2, pcROI.Y + pcROI.Height / 2,
                                                        0, nSegNum, nDenoiseWidth, 1, nContrast,
                                                        nScanType, 0, false, 0, 3,
                                                        pResultLine, pVerts) == true)
                                    {
                                        if (GraspLineDll(bitmapData.Scan0, bitmapData.Width, bitmapData.Stride, bitmapData.Height,
                                                                pcROI.Width / 2, pcROI.Height / 2, pcROI.X + pcROI.Width / 2, pcROI.Y + pcROI.Height / 2,
                                                                180, nSegNum, nDenoiseWidth, 1, nContrast,
                                                                nScanType, 0, false, 0, 3,
                                                                pResultLine2, pVerts) == true)
                                        {
                                            pcPosition = new PointF[2];
                                            pcPosition[0].X = (pfResultLine[0] + pfResultLine[2]) / 2;
                                            pcPosition[0].Y = (pfResultLine[1] + pfResultLine[3]) / 2;
                                            // Here the second point takes the first point's Y, so
                                            // the interval is the horizontal distance between the
                                            // two line midpoints.
                                            pcPosition[1].X = (pfResultLine2[0] + pfResultLine2[2]) / 2;
                                            pcPosition[1].Y = pcPosition[0].Y;
                                            fInteval = Math.Abs(pcPosition[1].X - pcPosition[0].X);
                                        }
                                    }
                                    break;
                                // Direction 3 searches at 0 and 180 with a quarter of the width as
                                // the first argument. The centres are at three quarters and one
                                // quarter of the width, and the (int) cast truncates the
                                // three-quarter offset.
                                case 3:
                                    if (GraspLineDll(bitmapData.Scan0, bitmapData.Width, bitmapData.Stride, bitmapData.Height,
                                                        pcROI.Width / 4, pcROI.Height / 2, (int)(pcROI.X + pcROI.Width * 3.0 / 4.0), pcROI.Y + pcROI.Height / 2,
                                                        0, nSegNum, nDenoiseWidth, 1, nContrast,
                                                        nScanType, 0, false, 0, 3,
                                                        pResultLine, pVerts) == true)
                                    {
                                        if (GraspLineDll(bitmapData.Scan0, bitmapData.Width, bitmapData.Stride, bitmapData.Height,
                                                                pcROI.Width / 4, pcROI.Height / 2, pcROI.X + pcROI.Width / 4, pcROI.Y + pcROI.Height / 2,
                                                                180, nSegNum, nDenoiseWidth, 1, nContrast,
                                                                nScanType, 0, false, 0, 3,
                                                                pResultLine2, pVerts) == true)
                                        {
                                            // The result is built as in direction 2: midpoints, a
                                            // shared Y, and the absolute X difference.
                                            pcPosition = new PointF[2];
                                            pcPosition[0].X = (pfResultLine[0] + pfResultLine[2]) / 2;
                                            pcPosition[0].Y = (pfResultLine[1] + pfResultLine[3]) / 2;
                                            pcPosition[1].X = (pfResultLine2[0] + pfResultLine2[2]) / 2;
                                            pcPosition[1].Y = pcPosition[0].Y;
                                            fInteval = Math.Abs(pcPosition[1].X - pcPosition[0].X);
                                        }
                                    }
                                    break;
                                // Any other direction runs no search, leaving pcPosition empty and
                                // fInteval at 0.
                                default: break;
                            }
                        }
                    }
                }
            }
            // The image is unlocked after the fixed blocks have ended, so no native pointer into
            // its pixels is still in use.
            pcGray.UnlockBits(bitmapData);            
            return true;
        }
      

        /// <summary>
        /// 直线平行线抓边最值
        /// </summary>
        /// <param name="pcGray">8位连续灰度图片</param>
        /// <param name="pcROI">搜索感兴趣区域,Empty(0)时为整个图片</param>
        /// <param name="nScanType">扫描类型,0-暗到亮,1-亮到暗,3-双向</param>  
        /// <param name="nDir">方向(0或1)</param>
        /// <param name="nContrast">对比度(2~255)</param>  
        /// <param name="nDenoiseWidth">去噪宽度(2~30)</param>  
        /// <param name="fMax">最大值</param>
        /// <param name="fMin">最小值</param>
        /// <param name="apcSelectedPos">最大最小值的两个边坐标点</param>
        public bool detectIntevalMaxMinXY(Bitmap pcGray, Rectangle pcROI,int nScanType, int nDir,
                                                                     int nContrast, int nDenoiseWidth,
                                                                     out float fMax, out float fMin, out PointF[] apcSelectedPos)
        {
            // fMax starts at 0 and fMin at float.MaxValue, so the first valid gap replaces both.
            // If no vertex is usable, they keep these values and all four selected positions stay
            // at (0, 0).
            fMax = 0;
            fMin = float.MaxValue;
            apcSelectedPos = new PointF[0];
            // An ROI with a width or height below 1 means the whole image.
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
            // The sample count is half the ROI width for direction 0 and half its height
            // otherwise, never below 3. For example, a width of 200 gives 100 samples per search.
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
            // bRight is true only if both searches succeed. An nDir other than 0 or 1 leaves it
            // false, which is reported as a grasp failure.
            bool bRight = false;
            BitmapData bitmapData = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite, pcGray.PixelFormat);
            float[] pfResultLine = new float[4];
            // pfVerts is twice the size needed for one search. The first nSegNum pairs hold the
            // first search's vertices, and the next nSegNum pairs hold the second's.
            float[] pfVerts = new float[nSegNum * 4];
            unsafe
            {
                fixed (float* ptr = &pfResultLine[0])
                {
                    fixed (float* ptrv = &pfVerts[0])
                    {
                        IntPtr pResultLine = new IntPtr(ptr);
                        IntPtr pVerts = new IntPtr(ptrv);
                        switch (nDir)
                        {
                            // Direction 0 searches at 90 and then -90 around the ROI centre, with
                            // half the height and half the width as the first two arguments.
                            case 0:
                                bRight = GraspLineDll(bitmapData.Scan0, bitmapData.Width, bitmapData.Stride, bitmapData.Height,
                                                    pcROI.Height / 2, pcROI.Width / 2, pcROI.X + pcROI.Width / 2, pcROI.Y + pcROI.Height / 2,
                                                    90, nSegNum, nDenoiseWidth, 1, nContrast,
                                                    nScanType, 0, false, 0, 3,
                                                    pResultLine, pVerts);
                                if (bRight)
                                {
                                        // ptrv + nSegNum * 2 advances by floats, not bytes, so the
                                        // second search writes into the second half of pfVerts.
                                        // pResultLine is overwritten and is not read afterwards.
                                        IntPtr pVerts2 = new IntPtr(ptrv + nSegNum * 2);
                                        bRight = GraspLineDll(bitmapData.Scan0, bitmapData.Width, bitmapData.Stride, bitmapData.Height,
                                                pcROI.Height / 2, pcROI.Width / 2, pcROI.X + pcROI.Width / 2, pcROI.Y + pcROI.Height / 2,
                                                -90, nSegNum, nDenoiseWidth, 1, nContrast,
                                                nScanType, 0, false, 0, 3,
                                                pResultLine, pVerts2);
                                }
                                break;
                            // Direction 1 searches at 0 and then 180 around the ROI centre, with
                            // the second set of vertices going to the second half of pfVerts.
                            case 1:
                                bRight = GraspLineDll(bitmapData.Scan0, bitmapData.Width, bitmapData.Stride, bitmapData.Height,
                                                    pcROI.Width / 2, pcROI.Height / 2, pcROI.X + pcROI.Width / 2, pcROI.Y + pcROI.Height / 2,
                                                    0, nSegNum, nDenoiseWidth, 1, nContrast,
                                                    nScanType, 0, false, 0, 3,
                                                    pResultLine, pVerts);
                                if (bRight)
                                {
                                    IntPtr pVerts2 = new IntPtr(ptrv + nSegNum * 2);
                                    bRight = GraspLineDll(bitmapData.Scan0, bitmapData.Width, bitmapData.Stride, bitmapData.Height,
                                                        pcROI.Width / 2, pcROI.Height / 2, pcROI.X + pcROI.Width / 2, pcROI.Y + pcROI.Height / 2,
                                                        180, nSegNum, nDenoiseWidth, 1, nContrast,
                                                        nScanType, 0, false, 0, 3,
                                                        pResultLine, pVerts2);
                                }
                                break;
                            default: break;
                        }
                    }
                }
            }
            // The vertex lists are plain managed floats, so the image can be unlocked before they
            // are processed.
            pcGray.UnlockBits(bitmapData);
            if (bRight)
            {
                float fTemp = 0;
                // Slots 0 and 1 receive the pair with the widest gap, and slots 2 and 3 receive
                // the pair with the narrowest gap.
                apcSelectedPos = new PointF[4];
                // Each vertex from the first search is paired with one vertex from the second. A
                // negative coordinate marks a sample without an edge, and such samples are skipped
                // in both lists.
                for (int i = 0; i < nSegNum; i++)
                {
                    float fvx1 = pfVerts[i * 2]; 
                    float fvy1 = pfVerts[i * 2 + 1];
                    if (fvx1 < 0 || fvy1 < 0)
                    {
                        continue;
                    }
                    float fvx2 = 0;
                    float fvy2 = 0;
                    switch (nDir)
                    {
                        // For direction 0, the second-list vertex with the nearest X is chosen,
                        // and the gap is the vertical distance. For example, a first vertex (10,
                        // 40) against (9, 95) and (12, 100) picks (9, 95), giving a gap of 55.
                        case 0:
                            {
                                // Only candidates less than 999 apart in X can be chosen. If none
                                // qualify, fvy2 stays 0 and the gap becomes |fvy1|. Ties keep the
                                // earlier candidate because the comparison is strict.
                                float fMin2 = 999;
                                for (int j = 0; j < nSegNum; j++)
                                {
                                    float fx = pfVerts[(nSegNum + j) * 2];
                                    float fy = pfVerts[(nSegNum + j) * 2 + 1];
                                    if (fx < 0 || fy < 0)
                                    {
                                        continue;
                                    }
                                    if (Math.Abs(fvx1 - fx) < fMin2)
                                    {
                                        fMin2 = Math.Abs(fvx1 - fx);
                                        fvy2 = fy;
                                    }
                                }
                                fTemp = Math.Abs(fvy1 - fvy2);
                                // Because the comparisons are strict, a later gap equal to the
                                // current maximum or minimum keeps the earlier pair. Both stored
                                // points use fvx1, so each pair is a vertical segment.
                                if (fTemp > fMax)
                                {
                                    fMax = fTemp;
                                    apcSelectedPos[0].X = fvx1;
                                    apcSelectedPos[0].Y = fvy1;
                                    apcSelectedPos[1].X = fvx1;
                                    apcSelectedPos[1].Y = fvy2;
                                }
                                if (fTemp < fMin)//窄距离
                                {
                                    fMin = fTemp;
                                    apcSelectedPos[2].X = fvx1;
                                    apcSelectedPos[2].Y = fvy1;
                                    apcSelectedPos[3].X = fvx1;
                                    apcSelectedPos[3].Y = fvy2;
                                }
                            }
                            break;
                        // Direction 1 mirrors direction 0. It matches the nearest Y, measures the
                        // horizontal gap, and stores pairs that share fvy1, so each pair is a
                        // horizontal segment.
                        case 1:
                            {
                                fvx2= 0;
                                float fMin2 = 999;
                                for (int j = 0; j < nSegNum; j++)
                                {
                                    float fx = pfVerts[(nSegNum + j) * 2];
                                    float fy = pfVerts[(nSegNum + j) * 2 + 1];
                                    if (fx < 0 || fy < 0)
                                    {
                                        continue;
                                    }
                                    if (Math.Abs(fvy1 - fy) < fMin2)
                                    {
                                        fMin2 = Math.Abs(fvy1 - fy);
                                        fvx2 = fx;                                        
                                    }
                                }
                                fTemp = Math.Abs(fvx1 - fvx2);
                                if (fTemp > fMax)
                                {
                                    fMax = fTemp;
                                    apcSelectedPos[0].X = fvx1;
                                    apcSelectedPos[0].Y = fvy1;
                                    apcSelectedPos[1].X = fvx2;
                                    apcSelectedPos[1].Y = fvy1;
                                }
                                if (fTemp < fMin)//窄距离
                                {
                                    fMin = fTemp;
                                    apcSelectedPos[2].X = fvx1;
                                    apcSelectedPos[2].Y = fvy1;
                                    apcSelectedPos[3].X = fvx2;
                                    apcSelectedPos[3].Y = fvy1;
                                }
                            }
                            break;                        
                    }
                }
            }
            else
            {
                // On failure, the outputs keep their initial values: fMax 0, fMin float.MaxValue
                // and an empty position array.
                LastError = "抓边失败.";
            }
            return bRight;
        }


        /// <summary>
        /// 直线平行线抓边最值
        /// </summary>
        /// <param name="pcGray">8位连续灰度图片</param>
        /// <param name="pcROI">搜索感兴趣区域,Empty(0)时为整个图片</param>
        /// <param name="nScanType">扫描类型,0-暗到亮,1-亮到暗,3-双向</param>  
        /// <param name="nDir">方向(0或1)</param>
        /// <param name="nContrast">对比度(2~255)</param>  
        /// <param name="nDenoiseWidth">去噪宽度(2~30)</param>  
        /// <param name="fMax">最大值</param>
        /// <param name="fMin">最小值</param>
        /// <param name="apcSelectedPos">最大最小值的两个边坐标点</param>
        public bool detectMaxMinValueXY(Bitmap pcGray, Rectangle pcROI, int nScanType, int nDir,
                                                                     int nContrast, int nDenoiseWidth,
                                                                     out float fMax, out float fMin, out PointF[] apcSelectedPos)
        {
            // This method returns the extreme coordinates found across both vertex lists, not
            // gaps. fMax starts at 0 and fMin at float.MaxValue so that the first valid coordinate
            // replaces both.
            fMax = 0;
            fMin = float.MaxValue;
            apcSelectedPos = new PointF[0];
            // An ROI with a width or height below 1 is treated as the whole image.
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
            // The sample count is half the ROI width for direction 0 and half its height
            // otherwise, with a floor of 3, as in detectIntevalMaxMinXY.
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
            bool bRight = false;
            BitmapData bitmapData = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite, pcGray.PixelFormat);
            float[] pfResultLine = new float[4];
            // The buffer has the same two-half layout: the first search writes the first nSegNum
            // pairs, and the second search writes the rest through the offset pointer.
            float[] pfVerts = new float[nSegNum * 4];
            unsafe
            {
                fixed (float* ptr = &pfResultLine[0])
                {
                    fixed (float* ptrv = &pfVerts[0])
                    {
                        IntPtr pResultLine = new IntPtr(ptr);
                        IntPtr pVerts = new IntPtr(ptrv);
                        switch (nDir)
                        {
                            case 0:
                                // Direction 0 searches at 90 and -90 around the ROI centre. The
                                // second search runs only if the first succeeded.
                                bRight = GraspLineDll(bitmapData.Scan0, bitmapData.Width, bitmapData.Stride, bitmapData.Height,
                                                    pcROI.Height / 2, pcROI.Width / 2, pcROI.X + pcROI.Width / 2, pcROI.Y + pcROI.Height / 2,
                                                    90, nSegNum, nDenoiseWidth, 1, nContrast,
                                                    nScanType, 0, false, 0, 3,
                                                    pResultLine, pVerts);
                                if (bRight)
                                {
                                    // The offset is counted in floats, so the second search's
                                    // vertices land directly after the first search's nSegNum
                                    // pairs.
                                    IntPtr pVerts2 = new IntPtr(ptrv + nSegNum * 2);
                                    bRight = GraspLineDll(bitmapData.Scan0, bitmapData.Width, bitmapData.Stride, bitmapData.Height,
                                                                    pcROI.Height / 2, pcROI.Width / 2, pcROI.X + pcROI.Width / 2, pcROI.Y + pcROI.Height / 2,
                                                                    -90, nSegNum, nDenoiseWidth, 1, nContrast,
                                                                    nScanType, 0, false, 0, 3,
                                                                    pResultLine, pVerts2);
                                }
                                break;
                            case 1:
                                // Direction 1 searches at 0 and 180 around the ROI centre, with
                                // the same two-half layout for the vertices.
                                bRight = GraspLineDll(bitmapData.Scan0, bitmapData.Width, bitmapData.Stride, bitmapData.Height,
                                                    pcROI.Width / 2, pcROI.Height / 2, pcROI.X + pcROI.Width / 2, pcROI.Y + pcROI.Height / 2,
                                                    0, nSegNum, nDenoiseWidth, 1, nContrast,
                                                    nScanType, 0, false, 0, 3,
                                                    pResultLine, pVerts);
                                if (bRight)
                                {
                                    IntPtr pVerts2 = new IntPtr(ptrv + nSegNum * 2);
                                    bRight = GraspLineDll(bitmapData.Scan0, bitmapData.Width, bitmapData.Stride, bitmapData.Height,
                                                        pcROI.Width / 2, pcROI.Height / 2, pcROI.X + pcROI.Width / 2, pcROI.Y + pcROI.Height / 2,
                                                        180, nSegNum, nDenoiseWidth, 1, nContrast,
                                                        nScanType, 0, false, 0, 3,
                                                        pResultLine, pVerts2);
                                }
                                break;
                            default: break;
                        }
                    }
                }
            }
            pcGray.UnlockBits(bitmapData);
            // Slot 0 receives the vertex with the largest coordinate and slot 1 the vertex with
            // the smallest.
            if (bRight)
            {
                apcSelectedPos = new PointF[2];   
                // The loop runs over 2·nSegNum pairs, which covers both halves of pfVerts in a
                // single pass. Negative coordinates are skipped.
                for (int i = 0; i < nSegNum * 2; i++)
                {
                    float fvx1 = pfVerts[i * 2];
                    float fvy1 = pfVerts[i * 2 + 1];
                    if (fvx1 < 0 || fvy1 < 0)
                    {
                        continue;
                    }                    
                    switch (nDir)
                    {
                        // Direction 0 compares Y values. For example, valid Y values 40, 42, 100
                        // and 104 give fMax 104 and fMin 40, and the selected points are the
                        // vertices that carry them.
                        case 0:
                            {
                                if (fvy1 > fMax)
                                {
                                    fMax = fvy1;
                                    apcSelectedPos[0].X = fvx1;
                                    apcSelectedPos[0].Y = fvy1;
                                }
                                if (fvy1 < fMin)//窄距离
                                {
                                    fMin = fvy1;
                                    apcSelectedPos[1].X = fvx1;
                                    apcSelectedPos[1].Y = fvy1;                                   
                                }
                            }
                            break;
                        // Direction 1 compares X values in the same way, so fMax and fMin are the
                        // rightmost and leftmost edge X.
                        case 1:
                            {                               
                                if (fvx1 > fMax)
                                {
                                    fMax = fvx1;
                                    apcSelectedPos[0].X = fvx1;
                                    apcSelectedPos[0].Y = fvy1;
                                }
                                if (fvx1 < fMin)//窄距离
                                {
                                    fMin = fvx1;
                                    apcSelectedPos[1].X = fvx1;
                                    apcSelectedPos[1].Y = fvy1;                                   
                                }
                            }
                            break;                        
                    }
                }
            }
            else
            {
                // On failure, fMax stays 0, fMin stays float.MaxValue and apcSelectedPos stays
                // empty.
                LastError = "抓边失败.";
            }
            return bRight;
        }

        /// <summary>
        /// 直线抓峰值线
        /// </summary>
        /// <param name="pcGray">8位连续灰度图片</param>
        /// <param name="pcROI">搜索感兴趣区域,Empty(0)时为整个图片</param>
        /// <param name="nScanType">扫描类型,0-暗到亮,1-亮到暗,3-双向</param>  
        /// <param name="nDir">方向(0~3)</param>
        /// <param name="nContrast">对比度(2~255)</param>  
        /// <param name="nDenoiseWidth">去噪宽度(2~30)</param>         
        /// <param name="nSearchRadius">搜寻关键点的最好半径 一般选择3</param>  
        /// <param name="nMinPeakHeight">峰值最小高度 一般选择20</param>
        /// <param name="StartPoint">抓边到峰值点数据拟合后的起始点</param>
        /// <param name="EndPoint">抓边到峰值点数据拟合后的终点</param>
        /// <param name="MaxDev">离线点最大偏差</param>
        public  bool detectPeakLineXY(Bitmap pcGray, Rectangle pcROI, int nScanType, int nDir,
                                                                   int nContrast, int nDenoiseWidth,
                                                                   int nSearchRadius, int nMinPeakHeight,
                                                                   out PointF StartPoint, out PointF EndPoint, out float MaxDev)
        {
            // The outputs start as empty points and a zero deviation. They keep these values on
            // every false return.
            StartPoint = PointF.Empty;
            EndPoint = PointF.Empty;
            MaxDev = 0;
            // An ROI with a width or height below 1 is replaced by the whole image.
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
            // The sample count is the full ROI width for directions 0 and 2 and the full height
            // for 1 and 3, with a floor of 3, so the profile below has one value per sample.
            int nSegNum = 0;
            if (nDir == 0 || nDir == 2)
            {
                nSegNum = pcROI.Width ;
            }
            else
            {
                nSegNum = pcROI.Height ;
            }
            if (nSegNum < 3)
            {
                nSegNum = 3;
            }
            bool bRight=false;
            // The whole image is locked for the single native search and unlocked before the
            // profile is analysed.
            BitmapData bitmapData = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite, pcGray.PixelFormat);
            float[] pfResultLine = new float[4];
            float[] pfVerts = new float[nSegNum * 2];
            unsafe
            {
                fixed (float* ptr = &pfResultLine[0])
                {
                    fixed (float* ptrv = &pfVerts[0])
                    {
                        IntPtr pResultLine = new IntPtr(ptr);
                        IntPtr pVerts = new IntPtr(ptrv);
                        // Directions 0 to 3 map to a single search at 90, 0, -90 or 180 degrees
                        // around the ROI centre. Directions 0 and 2 pass half the height first,
                        // and directions 1 and 3 pass half the width first.
                        switch (nDir)
                        {
                            case 0:
                                bRight = GraspLineDll(bitmapData.Scan0, bitmapData.Width, bitmapData.Stride, bitmapData.Height,
                                                    pcROI.Height / 2, pcROI.Width / 2, pcROI.X + pcROI.Width / 2, pcROI.Y + pcROI.Height / 2,
                                                    90, nSegNum, nDenoiseWidth, 1, nContrast,
                                                    nScanType, 0, false, 0, 3,
                                                    pResultLine, pVerts);
                                break;
                            case 1:
                                bRight = GraspLineDll(bitmapData.Scan0, bitmapData.Width, bitmapData.Stride, bitmapData.Height,
                                                    pcROI.Width / 2, pcROI.Height / 2, pcROI.X + pcROI.Width / 2, pcROI.Y + pcROI.Height / 2,
                                                    0, nSegNum, nDenoiseWidth, 1, nContrast,
                                                    nScanType, 0, false, 0, 3,
                                                    pResultLine, pVerts);
                                break;
                            case 2:
                                bRight = GraspLineDll(bitmapData.Scan0, bitmapData.Width, bitmapData.Stride, bitmapData.Height,
                                                    pcROI.Height / 2, pcROI.Width / 2, pcROI.X + pcROI.Width / 2, pcROI.Y + pcROI.Height / 2,
                                                    -90, nSegNum, nDenoiseWidth, 1, nContrast,
                                                    nScanType, 0, false, 0, 3,
                                                    pResultLine, pVerts);
                                break;
                            case 3:
                                bRight = GraspLineDll(bitmapData.Scan0, bitmapData.Width, bitmapData.Stride, bitmapData.Height,
                                                    pcROI.Width / 2, pcROI.Height / 2, pcROI.X + pcROI.Width / 2, pcROI.Y + pcROI.Height / 2,
                                                    180, nSegNum, nDenoiseWidth, 1, nContrast,
                                                    nScanType, 0, false, 0, 3,
                                                    pResultLine, pVerts);
                                break;
                            default: break;
                        }
                    }
                }
            }            
            pcGray.UnlockBits(bitmapData);
            if (bRight)
            {
                //取加入寸法距离后的点
                float[] fPos = new float[nSegNum];
                // The vertices are turned into a profile in which larger means further along the
                // chosen direction. Direction 0 uses image height minus Y, direction 1 uses image
                // width minus X, direction 2 uses Y and direction 3 uses X. For example, with
                // direction 0 and height 480, Y = 100 gives 380. A negative coordinate gives 0.
                switch (nDir)
                {
                        case 0:
                            for (int i = 0; i < nSegNum; i++)
                            {
                                fPos[i] = ((pfVerts[i * 2 + 1]) < 0) ? 0 : (pcGray.Height-(pfVerts[i * 2 + 1]));
                            } 
                            break;
                        case 1:
                            for (int i = 0; i < nSegNum; i++)
                            {
                                fPos[i] = ((pfVerts[i * 2]) < 0) ? 0 : (pcGray.Width-(pfVerts[i * 2] ));
                            } 
                            break;
                        case 2:
                             for (int i = 0; i < nSegNum; i++)
                            {
                                fPos[i] = ((pfVerts[i * 2 + 1]) < 0) ? 0 : (pfVerts[i * 2 + 1]);
                            }
                             break;
                        case 3:
                             for (int i = 0; i < nSegNum; i++)
                            {
                                fPos[i] = ((pfVerts[i * 2]) < 0) ? 0 :  (pfVerts[i * 2]);
                            }
                            break;
                }
                // Raising the minimum to 1 means a peak must rise at least one unit above both
                // neighbours. A value of 0 or less would accept flat samples.
                if (nMinPeakHeight < 1)
                {
                    nMinPeakHeight = 1;
                }               
                //查找凸点点
                List<PointF> Points = new List<PointF>();
                PointF Point=PointF.Empty;
                // The bounding box starts inverted, with the maxima at 0 and the minima at the
                // image size, so the first peak inside the image sets all four values.
                float MaxX = 0;
                float MinX = pcGray.Width;
                float MaxY = 0;
                float MinY = pcGray.Height;
                // The first and last samples are never candidates. Each candidate is compared with
                // the samples nSearchRadius positions away on either side, clamped to the ends of
                // the profile.
                for (int i = 1; i < fPos.Length - 1; i++)
                {                    
                    var preIndex = i - nSearchRadius;
                    var nextIndex = i + nSearchRadius;                    
                    if (preIndex < 0) preIndex = 0;
                    if (nextIndex >= fPos.Length) nextIndex = fPos.Length - 1;
                    // A sample is a peak when it exceeds both compared samples by more than
                    // nMinPeakHeight. For example, with radius 3 and height 20, fPos[10] = 150,
                    // fPos[7] = 120 and fPos[13] = 125 qualify, because 150 > 140 and 150 > 145.
                    if ((fPos[i] > fPos[preIndex] + nMinPeakHeight) && (fPos[i] > fPos[nextIndex] + nMinPeakHeight))
                    {
                        // Within the window of ±nSearchRadius around the candidate, the largest
                        // profile value is located. That sample, not necessarily i itself, becomes
                        // the recorded peak.
                        float max = 0;
                        var maxIndex = 0;
                        for (int j = -nSearchRadius; j <= nSearchRadius; j++)
                        {
                            int tindex = i + j;
                            if (tindex < 0)
                                continue;
                            if (tindex >= fPos.Length)
                                break;
                            if (fPos[tindex] > max)
                            {
                                max = fPos[tindex];
                                maxIndex = tindex;
                            }
                        }
                        // The loop skips 2·nSearchRadius samples plus its own increment, so with
                        // radius 3 a peak at i = 10 resumes at 17. This keeps one peak from being
                        // counted again from neighbouring samples.
                        i += nSearchRadius * 2;                        
                        // The stored point is the raw vertex coordinate at the window maximum, not
                        // the profile value.
                        Point.X = pfVerts[maxIndex * 2];
                        Point.Y = pfVerts[maxIndex * 2 + 1];                       
                        // The bounding box of the peaks decides below which axis the line fit
                        // treats as independent.
                        if (Point.X < MinX) MinX = Point.X;
                        if (Point.X > MaxX) MaxX = Point.X;
                        if (Point.Y < MinY) MinY = Point.Y;
                        if (Point.Y > MaxY) MaxY = Point.Y;                        
                        Points.Add(Point);
                    }
                }
                // Three or more peaks are fitted with a line. Exactly two peaks are joined
                // directly, and fewer than two is a failure.
                if (Points.Count >= 3)
                {
                    double[] adFitPos = new double[Points.Count * 2];
                    double a, b;
                    // When the peaks spread more in Y than in X, the coordinates are swapped so
                    // that Y is the independent variable. This keeps a near-vertical line from
                    // needing a huge slope in y = a·x + b.
                    if (MaxX - MinX < MaxY - MinY)
                    {
                        for (int i = 0; i < Points.Count; i++)
                        {
                            adFitPos[i * 2] = Points[i].Y;
                            adFitPos[i * 2 + 1] = Points[i].X;
                        }
                    }
                    else
                    {
                        for (int i = 0; i < Points.Count; i++)
                        {
                            adFitPos[i * 2] = Points[i].X;
                            adFitPos[i * 2 + 1] = Points[i].Y;
                        }
                    }
                    // The fit uses adFitPos as interleaved (independent, dependent) pairs in peak
                    // order.
                    SysaLix.Geometry.ShapeUtility.GetLineByFitting(adFitPos, out a, out b);
                    // The endpoints use the independent value of the first and last peak in scan
                    // order. Their dependent values come from a·x + b, so both endpoints lie on
                    // the fitted line.
                    StartPoint.X = (float)adFitPos[0];
                    StartPoint.Y = (float)(a * StartPoint.X + b);
                    EndPoint.X = (float)adFitPos[adFitPos.Length - 2];
                    EndPoint.Y = (float)(a * EndPoint.X + b);
                    // When the axes were swapped for the fit, each endpoint is swapped back into
                    // image (x, y) order.
                    if (MaxX - MinX < MaxY - MinY)
                    {
                        var temp = StartPoint.X;
                        StartPoint.X = StartPoint.Y;
                        StartPoint.Y = temp;
                        temp = EndPoint.X;
                        EndPoint.X = EndPoint.Y;
                        EndPoint.Y = temp;
                    }                    
                    // The peak points are measured against the fitted segment, and the Distance of
                    // the first returned entry becomes MaxDev. If nothing is returned, MaxDev
                    // stays 0.
                    SysaLix.Geometry.OtherUtility.PointToLine[] pcMaxMin = SysaLix.Geometry.OtherUtility.GetMaxAndMinPointToLine(new PointF[] { StartPoint, EndPoint }, Points.ToArray());
                     
                    if (pcMaxMin.Length > 0)
                    {
                        MaxDev = (float)pcMaxMin[0].Distance;                        
                    }
                }
                else if (Points.Count == 2)
                {
                    // With exactly two peaks, they become the start and end points directly, and
                    // the deviation is 0.
                    StartPoint.X = Points[0].X;
                    StartPoint.Y = Points[0].Y;
                    EndPoint.X = Points[1].X;
                    EndPoint.Y = Points[1].Y;
                    MaxDev = 0;
                }
                else
                {
                    // With fewer than two peaks, the method reports failure and StartPoint and
                    // EndPoint remain empty.
                    LastError = "峰值点小于2.";
                    bRight = false;
                }                               
            }
            else
            {
                // This branch is reached when the native search failed or nDir was outside 0 to 3.
                LastError = "抓边失败.";
            }

            return bRight;
        }
        
    }
}
