/*
 * Line helpers for 2-D drawing: the A, B, C coefficients of a line through two points, segments
 * shifted parallel by a distance or through a given point, arrowhead and perpendicular tick
 * coordinates, and a least-squares line fit trimmed to the span of its points. Offsets are built
 * by normalizing a direction vector, turning it with VectorUtility.RotateVector and adding it to
 * an end point. For the through-a-point overloads, DistanceUtility supplies the size of the offset
 * and VectorUtility.CrossProduct its sign. The arrow and perpendicular methods return flat lists
 * of x, y pairs and truncate each computed tip to a whole number. When the fit methods swap the
 * axes of the caller's array, they swap them back before they return.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace SysaLix.Geometry
{
    /// <summary>
    /// 直线计算工具
    /// </summary>
    public class LineUtility
    {
        /// <summary>
        /// 获取直线方程参数A,B,C
        /// </summary>
        /// <param name="startPoint">直线上一点</param>
        /// <param name="endPoint">直线上一点</param>
        /// <param name="A">A</param>
        /// <param name="B">B</param>
        /// <param name="C">C</param>
        public static void GetLine(System.Drawing.PointF startPoint, System.Drawing.PointF endPoint, out float A, out float B, out float C)
        {
            // The difference runs from end to start; the coefficients describe A*x + B*y + C = 0
            // for the line through both points.
            float dx1 = startPoint.X - endPoint.X;
            float dy1 = startPoint.Y - endPoint.Y;

            // Points within 1e-7 of each other on both axes define no line, so all three
            // coefficients come back as zero.
            if (Math.Abs(dx1) < 0.0000001f && Math.Abs(dy1) < 0.0000001f)
            {
                A = B = C = 0;
                return;
            }

            // The code divides by the larger difference, which keeps the ratio within [-1, 1] and
            // avoids a near-zero divisor. Mostly horizontal lines get B = -1 and A as the slope;
            // mostly vertical ones get A = 1. Example: start (0,0) and end (2,1) give dx1 = -2 and
            // dy1 = -1, so A = 0.5, B = -1 and C = 0, which is the line y = 0.5x.
            if (Math.Abs(dx1) > Math.Abs(dy1))
            {
                A = dy1 / dx1;
                B = -1;
            }
            else
            {
                A = 1;
                B = -dx1 / dy1;
            }
            // C is chosen so that startPoint satisfies the equation: A*x0 + B*y0 + C = 0.
            C = -B * startPoint.Y - A * startPoint.X;
        }
        /// <summary>
        /// 获取平行线坐标
        /// </summary>
        /// <param name="startPoint">原始直线的起始点</param>
        /// <param name="endPoint">原始直线的终点</param>
        /// <param name="distance">距离</param>
        /// <returns></returns>
        public static PointF[] GetParallelLine(PointF startPoint, PointF endPoint, float distance)
        {
            // The direction from start to end is made unit length, scaled to distance and turned
            // by RotateVector, and the result is the offset added to both ends. A negative
            // distance places the copy on the other side. Example: (0,0) to (3,4) with distance 10
            // scales (3,4)/5 up to (6,8) before the rotation.
            double[] vect = new double[] { (double)(endPoint.X - startPoint.X), (double)(endPoint.Y - startPoint.Y) };
            double length = Math.Sqrt(vect[0] * vect[0] + vect[1] * vect[1]);
            // Coincident points would give 0/0. Flooring the length makes the scaled vector zero
            // instead, so the returned segment equals the input.
            if (length < float.Epsilon) length = float.Epsilon;
            vect[0] = vect[0] / length * distance;
            vect[1] = vect[1] / length * distance;
            VectorUtility.RotateVector(ref vect[0], ref vect[1], 90);
            // startPoint and endPoint are PointF value copies, so shifting them here leaves the
            // caller's points unchanged.
            startPoint.X += (float)vect[0];
            startPoint.Y += (float)vect[1];
            endPoint.X += (float)vect[0];
            endPoint.Y += (float)vect[1];
            return new PointF[] { startPoint, endPoint };
        }

        /// <summary>
        /// 获取通过指定点，且与已有直线平行的直线坐标
        /// </summary>
        /// <param name="startPoint">已有直线的起始点</param>
        /// <param name="endPoint">已有直线的终点</param>
        /// <param name="point">新直线应通过的点</param>
        /// <returns>返回平行线的坐标（等同已有直线的两个坐标，只是两点所处位置不同）</returns>
        public static PointF[] GetParallelLine(PointF startPoint, PointF endPoint, PointF point)
        {
            // The size of the offset comes from here; its sign follows the side point lies on
            // (negative to the right of start-to-end, where the rotations below would point away).
            double distance = DistanceUtility.GetDistance4Point2Line(new double[] { (double)startPoint.X, (double)startPoint.Y }, new double[] { (double)endPoint.X, (double)endPoint.Y }, new double[] { (double)point.X, (double)point.Y });
            if (VectorUtility.CrossProduct(endPoint.X - startPoint.X, endPoint.Y - startPoint.Y, point.X - startPoint.X, point.Y - startPoint.Y) < 0) distance = -distance;
            // This is the offset for the new first point: the unit vector from end to start,
            // turned by -90, scaled by the signed distance and added to endPoint.
            double dx = startPoint.X - endPoint.X, dy = startPoint.Y - endPoint.Y;
            VectorUtility.Normalize(ref dx, ref dy);
            VectorUtility.RotateVector(ref dx, ref dy, -90);
            double startX = dx * distance + endPoint.X;
            double startY = dy * distance + endPoint.Y;
            // The offset for the new second point uses the opposite direction, start to end,
            // turned by +90, and is added to startPoint.
            dx = endPoint.X - startPoint.X;
            dy = endPoint.Y - startPoint.Y;
            VectorUtility.Normalize(ref dx, ref dy);
            VectorUtility.RotateVector(ref dx, ref dy, 90);
            double endX = dx * distance + startPoint.X;
            double endY = dy * distance + startPoint.Y;
            // The first returned point is built from endPoint and the second from startPoint, so
            // the result runs in the reverse direction of the input segment.
            return new PointF[] { new PointF((float)startX, (float)startY), new PointF((float)endX, (float)endY) };
        }



        /// <summary>
        /// 获取通过指定点，且与已有直线平行的直线坐标
        /// </summary>
        /// <param name="startPoint">已有直线的起始点</param>
        /// <param name="endPoint">已有直线的终点</param>
        /// <param name="point">新直线应通过的点</param>
        /// <returns>返回平行线的坐标（等同已有直线的两个坐标，只是两点所处位置不同）</returns>
        public static PointLF[] GetParallelLine(PointLF startPoint, PointLF endPoint, PointLF point)
        {
            // This is the same construction as the PointF overload, kept in double precision
            // throughout. The returned pair is likewise the shifted endPoint followed by the
            // shifted startPoint.
            double distance = DistanceUtility.GetDistance4Point2Line(new[] { startPoint.X, startPoint.Y }, new[] { endPoint.X, endPoint.Y }, new[] { point.X, point.Y });
            if (VectorUtility.CrossProduct(endPoint.X - startPoint.X, endPoint.Y - startPoint.Y, point.X - startPoint.X, point.Y - startPoint.Y) < 0) distance = -distance;
            double dx = startPoint.X - endPoint.X, dy = startPoint.Y - endPoint.Y;
            VectorUtility.Normalize(ref dx, ref dy);
            VectorUtility.RotateVector(ref dx, ref dy, -90);
            var startX = dx * distance + endPoint.X;
            var startY = dy * distance + endPoint.Y;
            dx = endPoint.X - startPoint.X;
            dy = endPoint.Y - startPoint.Y;
            VectorUtility.Normalize(ref dx, ref dy);
            VectorUtility.RotateVector(ref dx, ref dy, 90);
            var endX = dx * distance + startPoint.X;
            var endY = dy * distance + startPoint.Y;
            return new[] { new PointLF(startX, startY), new PointLF(endX, endY) };
        }

        /// <summary>
        /// 获取箭头坐标
        /// </summary>
        /// <param name="beginPoint">箭头方向，开始位置坐标</param>
        /// <param name="endPoint">箭头结束位置坐标</param>
        /// <param name="arrowLength">箭头长度</param>
        /// <returns>返回箭头结束位置坐标及箭头两侧坐标</returns>
        public static List<double> GetArrow(double[] beginPoint, double[] endPoint, double arrowLength)
        {
            // The result holds two segments as eight numbers: wing 1 (x, y), tip (x, y), wing 2
            // (x, y) and tip (x, y), where the tip is endPoint.
            List<double> coordinate = new List<double>();

            // The unit vector points from the tip back toward beginPoint, so both wings trail
            // behind the tip.
            double dx = beginPoint[0] - endPoint[0];
            double dy = beginPoint[1] - endPoint[1];
            double length = Math.Sqrt(dx * dx + dy * dy);
            double x = dx / length;
            double y = dy / length;
            // One wing is turned by +45 here and the other by -45 below, so the two sit
            // symmetrically on either side of the shaft, each arrowLength from the tip.
            VectorUtility.RotateVector(ref x, ref y, 45);
            // The int cast truncates toward zero, so wing coordinates lose their fraction (6.46
            // becomes 6 and -3.54 becomes -3). The tip keeps its exact double values.
            int X1 = (int)(x * arrowLength + endPoint[0]);
            int Y1 = (int)(y * arrowLength + endPoint[1]);
            coordinate.Add(X1);
            coordinate.Add(Y1);
            coordinate.Add(endPoint[0]);
            coordinate.Add(endPoint[1]);

            // The unit vector is recomputed because RotateVector changed x and y in place through
            // its ref parameters.
            x = dx / length;
            y = dy / length;
            VectorUtility.RotateVector(ref x, ref y, -45);
            int X2 = (int)(x * arrowLength + endPoint[0]);
            int Y2 = (int)(y * arrowLength + endPoint[1]);
            coordinate.Add(X2);
            coordinate.Add(Y2);
            coordinate.Add(endPoint[0]);
            coordinate.Add(endPoint[1]);

            return coordinate;
        }

        /// <summary>
        /// 获取指定开始位置，垂直于原有直线的直线坐标
        /// </summary>
        /// <param name="beginPoint">已有直线起始点坐标</param>
        /// <param name="endPoint">已有直线终止点坐标</param>
        /// <param name="verticalLength">新建线长度</param>
        /// <returns>返回垂直线终点坐标，垂直线起点坐标</returns>
        public static List<double> GetVerticalUp(double[] beginPoint, double[] endPoint, double verticalLength)
        {
            // The list is [tip x, tip y, endPoint x, endPoint y]: a segment of verticalLength
            // standing on endPoint, with only the tip truncated to whole numbers.
            List<double> coordinate = new List<double>();

            double dx = beginPoint[0] - endPoint[0];
            double dy = beginPoint[1] - endPoint[1];
            double length = Math.Sqrt(dx * dx + dy * dy);
            double x = dx / length;
            double y = dy / length;
            // The vector is turned by -90 from the end-to-begin direction. GetVerticalDown turns
            // the same vector by +90, so the two methods place their segments on opposite sides of
            // the line.
            VectorUtility.RotateVector(ref x, ref y, -90);
            int X = (int)(x * verticalLength + endPoint[0]);
            int Y = (int)(y * verticalLength + endPoint[1]);
            coordinate.Add(X);
            coordinate.Add(Y);
            coordinate.Add(endPoint[0]);
            coordinate.Add(endPoint[1]);
            return coordinate;
        }

        /// <summary>
        /// 获取指定开始位置，垂直于原有直线的直线坐标
        /// </summary>
        /// <param name="beginPoint">已有直线起始点坐标</param>
        /// <param name="endPoint">已有直线终止点坐标</param>
        /// <param name="verticalLength">新建线长度</param>
        /// <returns>返回垂直线终点坐标，垂直线起点坐标</returns>
        public static List<double> GetVerticalDown(double[] beginPoint, double[] endPoint, double verticalLength)
        {
            List<double> coordinate = new List<double>();

            double dx = beginPoint[0] - endPoint[0];
            double dy = beginPoint[1] - endPoint[1];
            double length = Math.Sqrt(dx * dx + dy * dy);
            double x = dx / length;
            double y = dy / length;
            // This is the only difference from GetVerticalUp; everything else, including the int
            // truncation of the tip, is identical.
            VectorUtility.RotateVector(ref x, ref y, 90);
            int X = (int)(x * verticalLength + endPoint[0]);
            int Y = (int)(y * verticalLength + endPoint[1]);
            coordinate.Add(X);
            coordinate.Add(Y);
            coordinate.Add(endPoint[0]);
            coordinate.Add(endPoint[1]);
            return coordinate;
        }

        /// <summary>
        /// 获取指定开始位置，垂直于原有直线的直线坐标
        /// </summary>
        /// <param name="beginPoint">已有直线起始点坐标</param>
        /// <param name="endPoint">已有直线终止点坐标</param>
        /// <param name="verticalLength">新建线长度</param>
        /// <returns>返回垂直线终点坐标，垂直线起点坐标</returns>
        public static List<double> GetVertical(double[] beginPoint, double[] endPoint, double verticalLength)
        {
            List<double> coordinate = new List<double>();
            // The perpendicular stands on the segment's midpoint. The midpoint is returned
            // untruncated, while the tip is cast to int.
            double midPointX = (beginPoint[0] + endPoint[0]) / 2;
            double midPointY = (beginPoint[1] + endPoint[1]) / 2;

            // begin minus midpoint is half of begin minus end. After the same -90 turn, this
            // segment therefore points to the same side as GetVerticalUp's, only moved to the
            // middle.
            double dx = beginPoint[0] - midPointX;
            double dy = beginPoint[1] - midPointY;
            double length = Math.Sqrt(dx * dx + dy * dy);
            double x = dx / length;
            double y = dy / length;
            VectorUtility.RotateVector(ref x, ref y, -90);
            int X = (int)(x * verticalLength + midPointX);
            int Y = (int)(y * verticalLength + midPointY);
            coordinate.Add(X);
            coordinate.Add(Y);
            coordinate.Add(midPointX);
            coordinate.Add(midPointY);
            return coordinate;
        }

        /// <summary>
        /// 直线拟合算法
        /// </summary>
        /// <param name="points">点集</param>
        /// <param name="beginPoint">起始点</param>
        /// <param name="endPoint">结束点</param>
        /// <returns>成功返回 true</returns>
        public static bool FitALine(PointF[] points, ref PointF beginPoint, ref PointF endPoint)
        {

            double k = 0.0f;
            double b = 0.0f;
            // The outputs are reset first, so a false return leaves both at (0, 0).
            beginPoint = new PointF(0, 0);
            endPoint = new PointF(0, 0);

            // Fewer than two points cannot define a line.
            if (points.Length < 2)
            {
                k = 0.0f;
                b = 0.0f;
                return false;
            }
            double meanX = 0.0f;
            double meanY = 0.0f;
            for (int i = 0; i < points.Length; i++)
            {
                meanX += points[i].X;
                meanY += points[i].Y;
            }
            //均值
            meanX /= points.Length;
            meanY /= points.Length;
            // lxx and lyy are the summed squared deviations along each axis; they decide which
            // axis serves as the independent variable.
            double lxx = 0;
            double lyy = 0;
            for (int i = 0; i < points.Length; i++)
            {
                lxx += (points[i].X - meanX) * (points[i].X - meanX);
                lyy += (points[i].Y - meanY) * (points[i].Y - meanY);
            }
            //取经过均值坐标点且与方差较大方向一致的直线。
            bool flip = false;
            // When the points spread more along y, x and y are swapped in the caller's array and
            // in the means. The regression then runs x on y and stays finite for near-vertical
            // data. The array is swapped back below, before the end points are read.
            if (lyy > lxx)
            {
                flip = true;
                float temp = (float)meanX;
                meanX = meanY; meanY = temp;
                for (int i = 0; i < points.Length; i++)
                {
                    temp = points[i].X;
                    points[i].X = points[i].Y;
                    points[i].Y = temp;
                }
            }
            // This second pass works in the possibly swapped axes: lxy and lxx give the
            // least-squares slope k = lxy / lxx and the intercept b = meanY - k*meanX.
            double lxy = 0.0f;
            lxx = 0;
            double sumCos = 0.0f;
            double sumSin = 0.0f;
            for (int i = 0; i < points.Length; i++)
            {
                lxy += (points[i].X - meanX) * (points[i].Y - meanY);
                lxx += (points[i].X - meanX) * (points[i].X - meanX);
                float lx = (float)Math.Abs((points[i].X - meanX));
                float ly = (float)Math.Abs((points[i].Y - meanY));
                float length = (float)Math.Abs(lx * lx + ly * ly);
                sumCos += (lx) / length;
                sumSin += (ly) / length;
            }

            // lxx is now the larger of the two spreads, so it falls below the threshold only when
            // all points coincide.
            if ((float)Math.Abs(lxx) < float.Epsilon)
            {
                k = double.PositiveInfinity;
                b = 0.0f;
            }
            else
            {
                k = lxy / lxx;
                b = meanY - k * (meanX);
            }
            if (flip)
            {
                // This restores the caller's array to its original x, y order, so the min and max
                // below are taken on the real axes.
                for (int i = 0; i < points.Length; i++)
                {
                    float temp = points[i].X;
                    points[i].X = points[i].Y;
                    points[i].Y = temp;
                }
            }

            // The end points are the smallest and largest independent coordinate projected onto
            // the fitted line, so the segment spans the data. Example: (0,0), (1,2) and (2,4) have
            // lxx = 2 and lyy = 8, so the axes swap. In swapped form k = 4/8 = 0.5 and b = 1 -
            // 0.5*2 = 0. Taking y from 0 to 4 then gives begin (0,0) and end (2,4).
            if (!flip)
            {
                float minValue = points.Select(p => p.X).Min();
                float maxValue = points.Select(p => p.X).Max();
                beginPoint = new PointF(minValue, (float)(k * minValue + b));
                endPoint = new PointF(maxValue, (float)(k * maxValue + b));
            }
            else
            {
                // In swapped form the fit is x = k*y + b, so the fitted value becomes the X
                // coordinate and the y extremes bound the segment.
                float minValue = points.Select(p => p.Y).Min();
                float maxValue = points.Select(p => p.Y).Max();
                beginPoint = new PointF((float)(k * minValue + b), minValue);
                endPoint = new PointF((float)(k * maxValue + b), maxValue);
            }
            return true;
        }

        /// <summary>
        /// 直线拟合算法
        /// </summary>
        /// <param name="points">点集</param>
        /// <param name="beginPoint">起始点</param>
        /// <param name="endPoint">结束点</param>
        /// <returns>成功返回 true</returns>
        public static bool FitALine(PointLF[] points, ref PointLF beginPoint, ref PointLF endPoint)
        {
            // This is the double-precision counterpart of the PointF overload. Unlike that
            // overload, it leaves beginPoint and endPoint as passed in when it returns false.
            double k = 0.0f;
            double b = 0.0f;
            if (points.Length < 2)
            {
                k = 0.0f;
                b = 0.0f;
                return false;
            }
            double meanX = 0.0f;
            double meanY = 0.0f;
            for (int i = 0; i < points.Length; i++)
            {
                meanX += points[i].X;
                meanY += points[i].Y;
            }
            //均值
            meanX /= points.Length;
            meanY /= points.Length;
            double lxx = 0;
            double lyy = 0;
            for (int i = 0; i < points.Length; i++)
            {
                lxx += (points[i].X - meanX) * (points[i].X - meanX);
                lyy += (points[i].Y - meanY) * (points[i].Y - meanY);
            }
            //取经过均值坐标点且与方差较大方向一致的直线。
            bool flip = false;
            // This is the same axis swap as in the PointF overload, applied to the caller's
            // PointLF array and undone below.
            if (lyy > lxx)
            {
                flip = true;
                double temp = meanX;
                meanX = meanY; meanY = temp;
                for (int i = 0; i < points.Length; i++)
                {
                    temp = points[i].X;
                    points[i].X = points[i].Y;
                    points[i].Y = temp;
                }
            }
            double lxy = 0.0f;
            lxx = 0;
            double sumCos = 0.0f;
            double sumSin = 0.0f;
            for (int i = 0; i < points.Length; i++)
            {
                lxy += (points[i].X - meanX) * (points[i].Y - meanY);
                lxx += (points[i].X - meanX) * (points[i].X - meanX);
                double lx = Math.Abs((points[i].X - meanX));
                double ly = Math.Abs((points[i].Y - meanY));
                double length = Math.Abs(lx * lx + ly * ly);
                sumCos += (lx) / length;
                sumSin += (ly) / length;
            }

            // lxx here is the larger spread, so only coincident points take this branch.
            if (Math.Abs(lxx) < double.Epsilon)
            {
                k = double.PositiveInfinity;
                b = 0.0f;
            }
            else
            {
                k = lxy / lxx;
                b = meanY - k * (meanX);
            }
            if (flip)
            {
                for ( var i = 0; i < points.Length; i++)
                {
                    double temp = points[i].X;
                    points[i].X = points[i].Y;
                    points[i].Y = temp;
                }
            }

            if (!flip)
            {
                // As in the PointF overload, the segment spans the smallest to largest coordinate
                // along the axis with the wider spread.
                var minValue = points.Select(p => p.X).Min();
                var maxValue = points.Select(p => p.X).Max();
                beginPoint = new PointLF(minValue, k * minValue + b);
                endPoint = new PointLF(maxValue, k * maxValue + b);
            }
            else
            {
                var minValue = points.Select(p => p.Y).Min();
                var maxValue = points.Select(p => p.Y).Max();
                beginPoint = new PointLF(k * minValue + b, minValue);
                endPoint = new PointLF(k * maxValue + b, maxValue);
            }
            return true;
        }
    }
}
