/*
 * Area, circumcircle, line-fit and circle-fit calculations for 2-D point sets. The area and
 * fitting calculations each have an overload taking a flat array of alternating x and y values.
 * Their PointF and PointLF overloads flatten the points into a new array, forward to it, and treat
 * a null input as failure (an area of 0, or false). Area is the sum of a fan of triangles from the
 * first vertex, each sized by Heron's formula from DistanceUtility distances and signed by a cross
 * product. The double[] fitting overloads shift or swap the passed array in place and restore it
 * before returning.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace SysaLix.Geometry
{
    /// <summary>
    /// 形状计算工具
    /// </summary>
    public class ShapeUtility
    {
        /// <summary>
        /// 面积计算
        /// </summary>
        /// <param name="Vert2Fs">不闭合多边形的顶点集合，第0位和第1位分别为第0个顶点的x，y坐标，以此类推</param>
        /// <param name="VertNum">顶点集合中元素个数的2倍</param>
        /// <returns>逆时针方向多边形面积值为正，顺时针方向多边形面积值为负</returns>
        public static double GetArea(double[] Vert2Fs, int VertNum)
        {
            // VertNum is the count of array elements, twice the vertex count, and must not exceed
            // Vert2Fs.Length; an odd value drops the trailing half pair. Fewer than three vertices
            // enclose no area.
            int n = VertNum / 2;
            if (n < 3)
            {
                return 0;
            }
            double area = 0.0f;
            double[] vert1 = new double[] { Vert2Fs[0], Vert2Fs[1] };
            double[] vert2 = new double[2];
            double[] vert3 = new double[2];
            // This is a fan triangulation: vertex 0 with each consecutive pair (i, i+1), giving n
            // - 2 triangles.
            for (int i = 1; i < n - 1; i++)
            {
                vert2[0] = Vert2Fs[i * 2];
                vert2[1] = Vert2Fs[i * 2 + 1];
                vert3[0] = Vert2Fs[i * 2 + 2];
                vert3[1] = Vert2Fs[i * 2 + 3];
                double a = DistanceUtility.GetDistance4Point2Point(vert1, vert2);
                double b = DistanceUtility.GetDistance4Point2Point(vert1, vert3);
                double c = DistanceUtility.GetDistance4Point2Point(vert2, vert3);
                // Heron's formula is applied to the three side lengths. A product at or below
                // double.Epsilon (a degenerate triangle, or a slightly negative value from
                // rounding) is kept as is rather than square-rooted.
                double p = (a + b + c) / 2;
                double triArea = p * (p - a) * (p - b) * (p - c);
                if (triArea > double.Epsilon) triArea = Math.Sqrt(triArea);
                double[] edge1 = new double[2];
                edge1[0] = vert2[0] - vert1[0];
                edge1[1] = vert2[1] - vert1[1];
                double[] edge2 = new double[2];
                edge2[0] = vert3[0] - vert1[0];
                edge2[1] = vert3[1] - vert1[1];
                // The cross product of the two edges from vertex 0 signs each triangle: a positive
                // value adds, and anything below double.Epsilon, zero included, subtracts.
                // Example: the square (0,0), (1,0), (1,1), (0,1) gives two triangles of 0.5, each
                // with cross product 1, so the area is 1; the reversed vertex order gives -1.
                if ((edge1[0] * edge2[1] - edge2[0] * edge1[1]) < double.Epsilon)
                {
                    area = area - triArea;
                }
                else
                {
                    area = area + triArea;
                }
            }
            return area;
        }

        ///<summary>
        ///面积计算
        ///</summary>
        ///<param name="points">不闭合多边形的顶点集合，第0位和第1位分别为第0个顶点的x，y坐标，以此类推</param>
        ///<returns>逆时针方向多边形面积值为正，顺时针方向多边形面积值为负</returns>
        public static double GetArea(PointF[] points)
        {
            // A null array yields 0. The points are flattened to x, y pairs, and the element count
            // is passed as VertNum.
            if (points == null) return 0.0;
            List<double> vertex = new List<double>();
            foreach (PointF point in points)
            {
                vertex.Add(point.X);
                vertex.Add(point.Y);
            }
            return GetArea(vertex.ToArray(), vertex.Count);
        }


        ///<summary>
        ///面积计算
        ///</summary>
        ///<param name="points">不闭合多边形的顶点集合，第0位和第1位分别为第0个顶点的x，y坐标，以此类推</param>
        ///<returns>逆时针方向多边形面积值为正，顺时针方向多边形面积值为负</returns>
        public static double GetArea(PointLF[] points)
        {
            // This is the same flattening as the PointF overload, without the float-to-double
            // widening.
            if (points == null) return 0.0;
            List<double> vertex = new List<double>();
            foreach (PointLF point in points)
            {
                vertex.Add(point.X);
                vertex.Add(point.Y);
            }
            return GetArea(vertex.ToArray(), vertex.Count);
        }

        /// <summary>
        /// 获取坐标三点外接圆坐标和半径
        /// </summary>
        /// <param name="pt1">第1个点坐标</param>
        /// <param name="pt2">第2个点坐标</param>
        /// <param name="pt3">第3个点坐标</param>
        /// <param name="center">获得的外接圆圆心</param>
        /// <param name="radius">获得的外接圆半径</param>
        /// <returns>返回求取结果，true表示求取成功，否则表示求取失败</returns>
        public static bool GetCircle(PointF pt1, PointF pt2, PointF pt3, out PointF center, out double radius)
        {
            // The center (x0, y0) is equidistant from all three points. That gives the linear
            // system a*x0 + b*y0 = e and c*x0 + d*y0 = f, which is solved below by Cramer's rule
            // with det as the negated determinant.
            double x1 = (double)pt1.X, x2 = (double)pt2.X, x3 = (double)pt3.X, y1 = (double)pt1.Y, y2 = (double)pt2.Y, y3 = (double)pt3.Y;

            double a = x1 - x2;
            double b = y1 - y2;
            double c = x1 - x3;
            double d = y1 - y3;
            double e = ((x1 * x1 - x2 * x2) + (y1 * y1 - y2 * y2)) / 2.0;
            double f = ((x1 * x1 - x3 * x3) + (y1 * y1 - y3 * y3)) / 2.0;
            double det = b * c - a * d;
            // Collinear or coincident points make det vanish. The 1e-5 limit is absolute while det
            // scales with the square of the coordinates, so very small triangles can also be
            // rejected. Failure returns radius 0 and PointF.Empty.
            if (Math.Abs(det) < 1e-5)
            {
                radius = 0;
                center = PointF.Empty;
                return false;
            }

            // Example: (0,0), (2,0) and (0,2) give a = -2, b = 0, c = 0, d = -2, e = f = -2 and
            // det = -4, so the center is (1, 1) and the radius is sqrt(2).
            double x0 = -(d * e - b * f) / det;
            double y0 = -(a * f - c * e) / det;
            radius = Math.Sqrt(Math.Pow(x1 - x0, 2) + Math.Pow(y1 - y0, 2));
            center = new PointF((float)x0, (float)y0);
            return true;
        }

        /// <summary>
        /// 直线拟合，最小二乘法
        /// </summary>
        /// <param name="Point2F2f">数组内有顺序依次存储 x,y，x,y....这样xy表示一个坐标</param>
        /// <param name="k">返回直线斜率参数</param>
        /// <param name="b">返回直线截距参数</param>
        public static void GetLineByFitting(double[] Point2F2f, out double k, out double b)
        {
            // An odd trailing element is ignored. Fewer than two points give k = b = 0.
            int n = Point2F2f.Length / 2;
            if (n < 2)
            {
                k = 0;
                b = 0;
                return;
            }
            double meanX = 0.0;
            double meanY = 0.0;
            for (int i = 0; i < n; i++)
            {
                meanX += Point2F2f[i * 2];
                meanY += Point2F2f[i * 2 + 1];
            }
            //均值
            meanX /= n;
            meanY /= n;

            double lxx = 0;
            double lyy = 0;
            for (int i = 0; i < n; i++)
            {
                lxx += (Point2F2f[i * 2] - meanX) * (Point2F2f[i * 2] - meanX);
                lyy += (Point2F2f[i * 2 + 1] - meanY) * (Point2F2f[i * 2 + 1] - meanY);
            }
            //取经过均值坐标点且与方差较大方向一致的直线。
            bool flip = false;
            // The axes are swapped in the caller's array when y varies more, so the regression
            // runs x on y; the array is swapped back further down.
            if (lyy > lxx)
            {
                flip = true;
                var temp = meanX;
                meanX = meanY;
                meanY = temp;
                for (int i = 0; i < n; i++)
                {
                    temp = Point2F2f[i * 2];
                    Point2F2f[i * 2] = Point2F2f[i * 2 + 1];
                    Point2F2f[i * 2 + 1] = temp;
                }
            }
            double lxy = 0.0f;
            lxx = 0.0;
            double sumCos = 0.0;
            double sumSin = 0.0;
            for (int i = 0; i < n; i++)
            {
                lxy += (Point2F2f[i * 2] - meanX) * (Point2F2f[i * 2 + 1] - meanY);
                lxx += (Point2F2f[i * 2] - meanX) * (Point2F2f[i * 2] - meanX);
                double lx = Math.Abs((Point2F2f[i * 2] - meanX));
                double ly = Math.Abs((Point2F2f[i * 2 + 1] - meanY));
                double length = Math.Sqrt(lx * lx + ly * ly);
                sumCos += (lx) / length;
                sumSin += (ly) / length;
            }
            // lxx is the larger spread here, so only coincident points reach this branch, which
            // reports slope 10000000 and intercept 0.
            if (Math.Abs(lxx) < 1e-7)
            {
                k = 10000000;
                b = 0;
            }
            else
            {
                k = (lxy) / (lxx);
                b = meanY - k * (meanX);
            }

            // The swapped fit is x = k*y + b, and inverting k turns it into the slope of y over x.
            // A near-zero k, meaning a vertical line, is given the large slope 10000000. The means
            // are swapped back and b is recomputed so the line passes through the mean point.
            // Example: (0,0), (1,2) and (2,4) fit k = 0.5 in swapped axes, which becomes k = 2 and
            // b = 2 - 2*1 = 0.
            if (flip)
            {
                if (Math.Abs(k) < 1e-7)
                {
                    k = 10000000;
                }
                else
                {
                    k = 1 / k;
                }
                var temp = meanX;
                meanX = meanY;
                meanY = temp;
                for (int i = 0; i < n; i++)
                {
                    temp = Point2F2f[i * 2];
                    Point2F2f[i * 2] = Point2F2f[i * 2 + 1];
                    Point2F2f[i * 2 + 1] = temp;
                }
                b = meanY - k * (meanX);
            }
        }

        /// <summary>
        /// 直线拟合，最小二乘法
        /// </summary>
        /// <param name="points">坐标集合</param>
        /// <param name="k">返回直线斜率参数</param>
        /// <param name="b">返回直线截距参数</param>
        /// <returns>拟合结果，true表示成功，false表示拟合失败，输入点为null</returns>
        public static bool GetLineByFitting(PointF[] points, out double k, out double b)
        {
            if (points == null)
            {
                k = 0;
                b = 0;
                return false;
            }
            // This is a fresh flattened array, so the in-place swapping of the double[] overload
            // never touches the caller's points.
            double[] Point2F2f = new double[points.Length * 2];
            for (int i = 0; i < points.Length; i++)
            {
                Point2F2f[2 * i] = points[i].X;
                Point2F2f[2 * i + 1] = points[i].Y;
            }

            // The method returns true for any non-null array, including one with fewer than two
            // points, where k and b come back as 0.
            GetLineByFitting(Point2F2f, out k, out b);
            return true;
        }

        /// <summary>
        /// 直线拟合，最小二乘法
        /// </summary>
        /// <param name="points">坐标集合</param>
        /// <param name="k">返回直线斜率参数</param>
        /// <param name="b">返回直线截距参数</param>
        /// <returns>拟合结果，true表示成功，false表示拟合失败，输入点为null</returns>
        public static bool GetLineByFitting(PointLF[] points, out double k, out double b)
        {
            if (points == null)
            {
                k = 0;
                b = 0;
                return false;
            }
            // This works the same as the PointF overload; the flattened copy keeps the caller's
            // points unchanged.
            double[] Point2F2f = new double[points.Length * 2];
            for (int i = 0; i < points.Length; i++)
            {
                Point2F2f[2 * i] = points[i].X;
                Point2F2f[2 * i + 1] = points[i].Y;
            }

            GetLineByFitting(Point2F2f, out k, out b);
            return true;
        }

        /// <summary>
        /// 圆拟合
        /// </summary>
        /// <param name="Point2F2f">数组内有顺序依次存储 x,y，x,y....这样xy表示一个坐标</param>
        /// <param name="fCenX">返回拟合圆中心点x坐标</param>
        /// <param name="fCenY">返回拟合圆中心点y坐标</param>
        /// <param name="fRadius">返回拟合圆半径</param>
        public static void GetCircleByFitting(double[] Point2F2f, out double fCenX, out double fCenY, out double fRadius)
        {
            // Fewer than three points give a zero center and radius.
            int n = Point2F2f.Length / 2;
            if (n < 3)
            {
                fRadius = 0;
                fCenX = 0;
                fCenY = 0;
                return;
            }
            double meanX = 0.0f, meanY = 0.0f;
            for (int i = 0; i < n; i++)
            {
                meanX += Point2F2f[i * 2];
                meanY += Point2F2f[i * 2 + 1];
            }

            meanX /= n;
            meanY /= n;

            // The points are shifted so their mean is the origin. This keeps the power sums small
            // and makes sumX and sumY zero up to rounding; the shift is undone at the end.
            for (int i = 0; i < n; i++)
            {
                Point2F2f[i * 2] -= meanX;
                Point2F2f[i * 2 + 1] -= meanY;
            }

            double sumX = 0.0, sumY = 0.0, sumXX = 0.0, sumYY = 0.0;
            double sumXXX = 0.0, sumYYY = 0.0, sumXY = 0.0, sumXYY = 0.0, sumXXY = 0.0;
            for (int i = 0; i < n; i++)
            {
                double a = Point2F2f[2 * i];
                double b = Point2F2f[2 * i + 1];
                sumX += a;
                sumY += b;
                sumXX += a * a;
                sumYY += b * b;
                sumXXX += a * a * a;
                sumYYY += b * b * b;
                sumXY += a * b;
                sumXYY += a * b * b;
                sumXXY += a * a * b;
            }
            // This is an algebraic least-squares fit of x^2 + y^2 + D*x + E*y + F = 0, where ind6
            // is D, ind7 is E and ind8 is F, solved from 2x2 normal equations built from the power
            // sums. The center is (-D/2, -E/2) and the radius is sqrt(D^2 + E^2 - 4F)/2.
            double ind0 = n, ind1 = ind0 * sumXX - sumX * sumX, ind2 = ind0 * sumXY - sumX * sumY, ind3 = ind0 * sumXXX + ind0 * sumXYY - (sumXX + sumYY) * sumX;
            double ind4 = ind0 * sumYY - sumY * sumY, ind5 = ind0 * sumXXY + ind0 * sumYYY - (sumXX + sumYY) * sumY;
            double ind6 = (ind5 * ind2 - ind3 * ind4) / (ind1 * ind4 - ind2 * ind2);
            double ind7 = (ind5 * ind1 - ind3 * ind2) / (ind2 * ind2 - ind4 * ind1);
            double ind8 = -(ind6 * sumX + ind7 * sumY + sumXX + sumYY) / ind0;
            // Example: (1,0), (0,1), (-1,0) and (0,-1) give ind1 = ind4 = 8 with ind2, ind3 and
            // ind5 zero. That yields D = E = 0 and F = -1, so the center is (0,0) and the radius
            // is 1.
            double xCen = ind6 / -2.0, yCen = ind7 / -2.0, radius = Math.Sqrt(ind6 * ind6 + ind7 * ind7 - 4 * ind8) / 2.0;
            // The center is moved back by the mean into the caller's coordinates, and the loop
            // below restores the array itself.
            fCenX = xCen + meanX;
            fCenY = yCen + meanY;
            fRadius = radius;
            for (int i = 0; i < n; i++)
            {
                Point2F2f[i * 2] += meanX;
                Point2F2f[i * 2 + 1] += meanY;
            }
        }

        /// <summary>
        /// 圆拟合
        /// </summary>
        /// <param name="points">坐标集合</param>
        /// <param name="center">返回拟合圆中心点</param>
        /// <param name="fRadius">返回拟合圆半径</param>
        /// <returns>拟合结果，true表示成功，false表示拟合失败，输入点为null</returns>
        public static bool GetCircleByFitting(PointF[] points, out PointF center, out double fRadius)
        {
            // Null gives false with an empty center. Any other array returns true, even with fewer
            // than three points, where the radius comes back as 0.
            if (points == null)
            {
                center = PointF.Empty;
                fRadius = 0.0;
                return false;
            }
            // The points are flattened into a new list, so the in-place shift of the double[]
            // overload never reaches the caller's points.
            List<double> vertex = new List<double>();
            foreach (PointF point in points)
            {
                vertex.Add(point.X);
                vertex.Add(point.Y);
            }
            double x, y, r;
            GetCircleByFitting(vertex.ToArray(), out x, out y, out r);
            center = new PointF((float)x, (float)y);
            fRadius = r;
            return true;
        }

        /// <summary>
        /// 圆拟合
        /// </summary>
        /// <param name="points">坐标集合</param>
        /// <param name="center">返回拟合圆中心点</param>
        /// <param name="fRadius">返回拟合圆半径</param>
        /// <returns>拟合结果，true表示成功，false表示拟合失败，输入点为null</returns>
        public static bool GetCircleByFitting(PointLF[] points, out PointLF center, out double fRadius)
        {
            if (points == null)
            {
                // This follows the same contract as the PointF overload, with the center kept in
                // double precision.
                center = new PointLF(0.0,0.0);
                fRadius = 0.0;
                return false;
            }
            List<double> vertex = new List<double>();
            foreach (var point in points)
            {
                vertex.Add(point.X);
                vertex.Add(point.Y);
            }
            GetCircleByFitting(vertex.ToArray(), out double x, out double y, out double r);
            center = new PointLF(x, y);
            fRadius = r;
            return true;
        }
    }
}
