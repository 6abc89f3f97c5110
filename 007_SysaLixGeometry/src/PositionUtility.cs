/*
 * Tests 2D positional relations: a point on a line, ray or segment, segments crossing, a point in
 * a triangle or polygon, and polygon orientation. The array overloads carry the logic and read x
 * at even indexes and y at odd ones. The PointF and PointLF overloads copy into double arrays and
 * delegate. IsPointAtLine measures perpendicular distance via VectorUtility.RotateVector and
 * PointUtility.GetIntersection4Lines, IsPointAtRay adds a direction test on top of it, and
 * IsPointAtLineSegment needs the ray test to pass from both ends. The crossing and triangle tests
 * use VectorUtility.CrossProduct signs, the polygon test sums AngleUtility angles, and orientation
 * comes from ShapeUtility.GetArea.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace SysaLix.Geometry
{
    /// <summary>
    /// 位置关系判断工具类
    /// </summary>
    public class PositionUtility
    {
        /// <summary>
        /// 判定给定点是否在给定射线上面
        /// </summary>
        /// <param name="LineStart2F">射线起点坐标</param>
        /// <param name="LineEnd2F">射线终点坐标</param>
        /// <param name="Point2F">给定点坐标</param>
        /// <param name="Err">误差值</param>
        /// <returns>true：给定点在给定射线上</returns>
        public static bool IsPointAtRay(double[] LineStart2F, double[] LineEnd2F, double[] Point2F, double Err)
        {
            // A point Err or more off the carrier line cannot be on the ray, so the direction test
            // runs only after this check passes.
            if (IsPointAtLine(LineStart2F, LineEnd2F, Point2F, Err))
            {
                // A point within Err of the start on both axes counts as on the ray, even where
                // the dot product below would be zero or slightly negative.
                if (Math.Abs(Point2F[0] - LineStart2F[0]) < Err && Math.Abs(Point2F[1] - LineStart2F[1]) < Err)
                {
                    return true;
                }

                double[] v1 = { LineEnd2F[0] - LineStart2F[0], LineEnd2F[1] - LineStart2F[1] };
                double[] v2 = { Point2F[0] - LineStart2F[0], Point2F[1] - LineStart2F[1] };

                // A positive dot product means the point lies on the same side of the start as the
                // end. Example: start (0,0) and end (1,0) give a product of 3 for point (3,0),
                // which is true, and -2 for point (-2,0), which is false.
                if (v1[0] * v2[0] + v1[1] * v2[1] > 0)
                {
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// 判定给定点是否在给定射线上面
        /// </summary>
        /// <param name="point">给定点</param>
        /// <param name="rayStart">射线起点</param>
        /// <param name="rayEnd">射线终点</param>
        /// <param name="tolerance">容差</param>
        /// <returns>true：给定点在给定射线上</returns>
        public static bool IsPointAtRay(PointF point, PointF rayStart, PointF rayEnd, double tolerance)
        {
            return IsPointAtRay(
                new double[] { rayStart.X, rayStart.Y },
                new double[] { rayEnd.X, rayEnd.Y },
                new double[] { point.X, point.Y },
                tolerance);
        }

        /// <summary>
        /// 判定给定点是否在给定射线上面
        /// </summary>
        /// <param name="point">给定点</param>
        /// <param name="rayStart">射线起点</param>
        /// <param name="rayEnd">射线终点</param>
        /// <param name="tolerance">容差</param>
        /// <returns>true：给定点在给定射线上</returns>
        public static bool IsPointAtRay(PointLF point, PointLF rayStart, PointLF rayEnd, double tolerance)
        {
            return IsPointAtRay(
                new double[] { rayStart.X, rayStart.Y },
                new double[] { rayEnd.X, rayEnd.Y },
                new double[] { point.X, point.Y },
                tolerance);
        }

        /// <summary>
        /// 判定给定点 是否在给定线段上
        /// </summary>
        /// <param name="LineStart2F">线段起点坐标</param>
        /// <param name="LineEnd2F">线段终点坐标</param>
        /// <param name="Point2F">给定点坐标</param>
        /// <param name="Err">误差值</param>
        /// <returns>true：给定点在给定线段上</returns>
        public static bool IsPointAtLineSegment(double[] LineStart2F, double[] LineEnd2F, double[] Point2F, double Err)
        {
            // Being on the ray from start through end and on the ray from end through start means
            // lying between the two, within Err. Example (0,0)-(4,0): (2,0) passes both, while
            // (5,0) fails the second, because (-4,0)·(1,0) = -4.
            return IsPointAtRay(LineStart2F, LineEnd2F, Point2F, Err) && IsPointAtRay(LineEnd2F, LineStart2F, Point2F, Err);
        }

        /// <summary>
        /// 判定给定点 是否在给定线段上
        /// </summary>
        /// <param name="point">给定点</param>
        /// <param name="lineStart">线段起点</param>
        /// <param name="lineEnd">线段终点</param>
        /// <param name="tolerance">容差</param>
        /// <returns>true：给定点在给定线段上</returns>
        public static bool IsPointAtLineSegment(PointF point, PointF lineStart, PointF lineEnd, double tolerance)
        {
            // The same two-ray test is written out for PointF, with floats widened to double.
            return IsPointAtRay(
                new double[] { lineStart.X, lineStart.Y },
                new double[] { lineEnd.X, lineEnd.Y },
                new double[] { point.X, point.Y },
                tolerance) &&
                IsPointAtRay(
                new double[] { lineEnd.X, lineEnd.Y },
                new double[] { lineStart.X, lineStart.Y },
                new double[] { point.X, point.Y },
                tolerance);
        }

        /// <summary>
        /// 判定给定点 是否在给定线段上
        /// </summary>
        /// <param name="point">给定点</param>
        /// <param name="lineStart">线段起点</param>
        /// <param name="lineEnd">线段终点</param>
        /// <param name="tolerance">容差</param>
        /// <returns>true：给定点在给定线段上</returns>
        public static bool IsPointAtLineSegment(PointLF point, PointLF lineStart, PointLF lineEnd, double tolerance)
        {
            return IsPointAtRay(
                new double[] { lineStart.X, lineStart.Y },
                new double[] { lineEnd.X, lineEnd.Y },
                new double[] { point.X, point.Y },
                tolerance) &&
                IsPointAtRay(
                new double[] { lineEnd.X, lineEnd.Y },
                new double[] { lineStart.X, lineStart.Y },
                new double[] { point.X, point.Y },
                tolerance);
        }

        /// <summary>
        /// 判定给定点是否在给定直线上面
        /// </summary>
        /// <param name="LineStart2F">直线起点坐标</param>
        /// <param name="LineEnd2F">直线终点坐标</param>
        /// <param name="Point2F">给定点坐标</param>
        /// <param name="Err">误差值</param>
        /// <returns>true：给定点在给定直线上</returns>
        public static bool IsPointAtLine(double[] LineStart2F, double[] LineEnd2F, double[] Point2F, double Err)
        {
            double x = LineEnd2F[0] - LineStart2F[0];
            double y = LineEnd2F[1] - LineStart2F[1];
            // The direction rotated 90 degrees gives a perpendicular. The line through Point2F
            // along it meets the carrier line at the foot of Point2F.
            VectorUtility.RotateVector(ref x, ref y, 90.0);

            double[] Temp2F = { Point2F[0] + x, Point2F[1] + y };
            double[] Point = new double[2];
            if (PointUtility.GetIntersection4Lines(LineStart2F, LineEnd2F, Point2F, Temp2F, Point))
            {
                double[] XY = { Point2F[0] - Point[0], Point2F[1] - Point[1] };

                // Comparing the squared distance with Err² avoids a square root. The test is
                // strict, so a point exactly Err away is off the line. Example: line (0,0)-(4,0),
                // point (1,0.5) and Err 1 give 0.25 < 1, so true.
                if (XY[0] * XY[0] + XY[1] * XY[1] < Err * Err)
                {
                    return true;
                }
                return false;
            }
            // Returns false when the intersection call reports failure.
            return false;
        }

        /// <summary>
        /// 判定给定点是否在给定直线上面
        /// </summary>
        /// <param name="point">给定点</param>
        /// <param name="lineStart">直线起点</param>
        /// <param name="lineEnd">直线终点</param>
        /// <param name="tolerance">容差</param>
        /// <returns>true：给定点在给定直线上</returns>
        public static bool IsPointAtLine(PointF point, PointF lineStart, PointF lineEnd, double tolerance)
        {
            return IsPointAtLine(
                new double[] { lineStart.X, lineStart.Y },
                new double[] { lineEnd.X, lineEnd.Y },
                new double[] { point.X, point.Y },
                tolerance);
        }

        /// <summary>
        /// 判定给定点是否在给定直线上面
        /// </summary>
        /// <param name="point">给定点</param>
        /// <param name="lineStart">直线起点</param>
        /// <param name="lineEnd">直线终点</param>
        /// <param name="tolerance">容差</param>
        /// <returns>true：给定点在给定直线上</returns>
        public static bool IsPointAtLine(PointLF point, PointLF lineStart, PointLF lineEnd, double tolerance)
        {
            return IsPointAtLine(
                new double[] { lineStart.X, lineStart.Y },
                new double[] { lineEnd.X, lineEnd.Y },
                new double[] { point.X, point.Y },
                tolerance);
        }

        /// <summary>
        /// 给定线段是否相交
        /// </summary>
        /// <param name="LineStart2F1">第一条线段起点坐标</param>
        /// <param name="LineEnd2F1">第一条线段终点坐标</param>
        /// <param name="LineStart2F2">第二条线段起点坐标</param>
        /// <param name="LineEnd2F2">第二条线段终点坐标</param>
        /// <returns>true：相交</returns>
        public static bool IsLineSegmentsIntersected(double[] LineStart2F1, double[] LineEnd2F1, double[] LineStart2F2, double[] LineEnd2F2)
        {
            double ax = LineStart2F1[0];
            double ay = LineStart2F1[1];
            double bx = LineEnd2F1[0];
            double by = LineEnd2F1[1];
            double cx = LineStart2F2[0];
            double cy = LineStart2F2[1];
            double dx = LineEnd2F2[0];
            double dy = LineEnd2F2[1];

            // First rejects pairs whose x or y extents do not overlap. Each straddle test then
            // needs the two cross products to share a sign, so C and D lie on opposite sides of AB
            // or on it, and A and B likewise for CD. Using >= counts touching endpoints and
            // collinear overlaps as intersecting. Example: AB (0,0)-(2,2) and CD (0,2)-(2,0) give
            // cross products -4 and -4 for the first test, a product of 16, so true.
            return Math.Max(ax, bx) >= Math.Min(cx, dx) && Math.Max(cx, dx) >= Math.Min(ax, bx)
                       && Math.Max(ay, by) >= Math.Min(cy, dy) && Math.Max(cy, dy) >= Math.Min(ay, by)
                       && VectorUtility.CrossProduct(cx - ax, cy - ay, bx - ax, by - ay) * VectorUtility.CrossProduct(bx - ax, by - ay, dx - ax, dy - ay) >= 0
                       && VectorUtility.CrossProduct(ax - cx, ay - cy, dx - cx, dy - cy) * VectorUtility.CrossProduct(dx - cx, dy - cy, bx - cx, by - cy) >= 0;
        }

        /// <summary>
        /// 给定线段是否相交
        /// </summary>
        /// <param name="LineStart1">第一条线段起点坐标</param>
        /// <param name="LineEnd1">第一条线段终点坐标</param>
        /// <param name="LineStart2">第二条线段起点坐标</param>
        /// <param name="LineEnd2">第二条线段终点坐标</param>
        /// <returns>true：相交</returns>
        public static bool IsLineSegmentsIntersected(PointF LineStart1, PointF LineEnd1, PointF LineStart2, PointF LineEnd2)
        {
            return IsLineSegmentsIntersected(
                new double[] { LineStart1.X, LineStart1.Y },
                new double[] { LineEnd1.X, LineEnd1.Y },
                new double[] { LineStart2.X, LineStart2.Y },
                new double[] { LineEnd2.X, LineEnd2.Y });
        }

        /// <summary>
        /// 给定线段是否相交
        /// </summary>
        /// <param name="LineStart1">第一条线段起点坐标</param>
        /// <param name="LineEnd1">第一条线段终点坐标</param>
        /// <param name="LineStart2">第二条线段起点坐标</param>
        /// <param name="LineEnd2">第二条线段终点坐标</param>
        /// <returns>true：相交</returns>
        public static bool IsLineSegmentsIntersected(PointLF LineStart1, PointLF LineEnd1, PointLF LineStart2, PointLF LineEnd2)
        {
            return IsLineSegmentsIntersected(
                new double[] { LineStart1.X, LineStart1.Y },
                new double[] { LineEnd1.X, LineEnd1.Y },
                new double[] { LineStart2.X, LineStart2.Y },
                new double[] { LineEnd2.X, LineEnd2.Y });
        }

        /// <summary>
        /// 判定给定点是否在三角形内
        /// </summary>
        /// <param name="Point2F">给定点坐标</param>
        /// <param name="Vert2F1">三角形第一个顶点坐标</param>
        /// <param name="Vert2F2">三角形第二个顶点坐标</param>
        /// <param name="Vert2F3">三角形第三个顶点坐标</param>
        /// <returns>true：点在三角形内</returns>
        public static bool IsPointInTriangle(double[] Point2F, double[] Vert2F1, double[] Vert2F2, double[] Vert2F3)
        {
            // t1, t2 and t3 are each edge's cross product with the vector from that edge's start
            // to the point; the sign of each tells which side of that edge the point is on.
            double t1 = VectorUtility.CrossProduct(Vert2F2[0] - Vert2F1[0], Vert2F2[1] - Vert2F1[1], Point2F[0] - Vert2F1[0], Point2F[1] - Vert2F1[1]);
            double t2 = VectorUtility.CrossProduct(Vert2F3[0] - Vert2F2[0], Vert2F3[1] - Vert2F2[1], Point2F[0] - Vert2F2[0], Point2F[1] - Vert2F2[1]);
            double t3 = VectorUtility.CrossProduct(Vert2F1[0] - Vert2F3[0], Vert2F1[1] - Vert2F3[1], Point2F[0] - Vert2F3[0], Point2F[1] - Vert2F3[1]);
            // All non-negative means the point is inside for one vertex order, and the all
            // non-positive check below covers the other order, so winding does not matter. A zero
            // from a point on an edge counts as inside. Example: triangle (0,0),(4,0),(0,4) and
            // point (1,1) give t1=4, t2=8 and t3=4, so true.
            if (t1 >= 0 && t2 >= 0 && t3 >= 0)
            {
                return true;
            }

            if (t1 <= 0 && t2 <= 0 && t3 <= 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 判定给定点是否在三角形内
        /// </summary>
        /// <param name="point">给定点坐标</param>
        /// <param name="p1">三角形第一个顶点坐标</param>
        /// <param name="p2">三角形第二个顶点坐标</param>
        /// <param name="p3">三角形第三个顶点坐标</param>
        /// <returns>true：点在三角形内</returns>
        public static bool IsPointInTriangle(PointF point, PointF p1, PointF p2, PointF p3)
        {
            // Float vertices widen to double, and vertex order passes through unchanged, which the
            // two sign checks accept either way.
            return IsPointInTriangle(
                new double[] { point.X, point.Y },
                new double[] { p1.X, p1.Y },
                new double[] { p2.X, p2.Y },
                new double[] { p3.X, p3.Y });
        }

        /// <summary>
        /// 判定给定点是否在三角形内
        /// </summary>
        /// <param name="point">给定点坐标</param>
        /// <param name="p1">三角形第一个顶点坐标</param>
        /// <param name="p2">三角形第二个顶点坐标</param>
        /// <param name="p3">三角形第三个顶点坐标</param>
        /// <returns>true：点在三角形内</returns>
        public static bool IsPointInTriangle(PointLF point, PointLF p1, PointLF p2, PointLF p3)
        {
            return IsPointInTriangle(
                new double[] { point.X, point.Y },
                new double[] { p1.X, p1.Y },
                new double[] { p2.X, p2.Y },
                new double[] { p3.X, p3.Y });
        }

        /// <summary>
        /// 判定给定点是否在多边形内
        /// </summary>
        /// <param name="Point2F">给定点坐标</param>
        /// <param name="Vert2Fs">多边形顶点数组，格式为：x, y, x, y, x, y, ···</param>
        /// <param name="VertNum">顶点个数</param>
        /// <returns>true：点在多边形内</returns>
        public static bool IsPointInPolygon(double[] Point2F, double[] Vert2Fs, int VertNum)
        {
            // Fewer than three vertices cannot enclose an area, so the result is false. Vert2Fs
            // must hold at least 2*VertNum entries.
            if (VertNum < 3)
            {
                return false;
            }

            double fAngle = 0;
            for (int i = 0; i < VertNum; i++)
            {
                // j2 wraps to 0 on the last vertex, which closes the polygon without repeating the
                // first vertex in the array.
                int j2 = (i + 1) % VertNum;
                double dx1 = Vert2Fs[i * 2] - Point2F[0];
                double dy1 = Vert2Fs[i * 2 + 1] - Point2F[1];
                double dx2 = Vert2Fs[j2 * 2] - Point2F[0];
                double dy2 = Vert2Fs[j2 * 2 + 1] - Point2F[1];
                // Adds the signed angle in degrees that edge i to j2 spans as seen from the point.
                // A vertex equal to the point gives a zero vector and adds 0.
                fAngle += AngleUtility.GetAngle4Vector(dx1, dy1, dx2, dy2);
            }

            if (Math.Abs(fAngle) > Math.PI * 2 - 0.01)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 判定给定点是否在多边形内
        /// </summary>
        /// <param name="point">给定点坐标</param>
        /// <param name="points">多边形顶点数组</param>
        /// <returns>true：点在多边形内</returns>
        public static bool IsPointInPolygon(PointF point, PointF[] points)
        {
            // A null array returns false, and an empty or two-vertex array is rejected by the
            // VertNum < 3 check.
            if (points == null)
            {
                return false;
            }

            // Flattens the vertices into x,y pairs in vertex order, as the array overload expects.
            List<double> coords = new List<double>();
            foreach (var p in points)
            {
                coords.Add(p.X);
                coords.Add(p.Y);
            }

            return IsPointInPolygon(
                new double[] { point.X, point.Y },
                coords.ToArray(),
                points.Length);
        }

        /// <summary>
        /// 判定给定点是否在多边形内
        /// </summary>
        /// <param name="point">给定点坐标</param>
        /// <param name="points">多边形顶点数组</param>
        /// <returns>true：点在多边形内</returns>
        public static bool IsPointInPolygon(PointLF point, PointLF[] points)
        {
            if (points == null)
            {
                return false;
            }

            // PointLF vertices are flattened the same way, and their doubles go in without
            // narrowing.
            List<double> coords = new List<double>();
            foreach (var p in points)
            {
                coords.Add(p.X);
                coords.Add(p.Y);
            }

            return IsPointInPolygon(
                new double[] { point.X, point.Y },
                coords.ToArray(),
                points.Length);
        }

        /// <summary>
        /// 判定给定多边形顶点数组是否为顺时针
        /// </summary>
        /// <param name="Vert2Fs">多边形顶点数组，格式：x, y, x, y, x, y, ···</param>
        /// <param name="VertNum">多边形顶点个数</param>
        /// <returns>true：顺时针</returns>
        public static bool IsPolygonCountClockwise(double[] Vert2Fs, int VertNum)
        {
            // Only the sign of ShapeUtility.GetArea decides the result: positive area returns
            // true, and zero or negative area, including degenerate polygons, returns false.
            // GetArea counts the doubles, two per vertex.
            if (ShapeUtility.GetArea(Vert2Fs, VertNum * 2) > double.Epsilon)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 判定给定多边形顶点数组是否为顺时针
        /// </summary>
        /// <param name="points">多边形顶点数组</param>
        /// <returns>true：顺时针</returns>
        public static bool IsPolygonCountClockwise(PointF[] points)
        {
            if (points == null)
            {
                return false;
            }
            List<double> coords = new List<double>();
            foreach (var p in points)
            {
                coords.Add(p.X);
                coords.Add(p.Y);
            }

            // Passes the vertex count, not the double count; the array overload doubles it for
            // GetArea.
            return IsPolygonCountClockwise(coords.ToArray(), points.Length);
        }

        /// <summary>
        /// 判定给定多边形顶点数组是否为顺时针
        /// </summary>
        /// <param name="points">多边形顶点数组</param>
        /// <returns>true：顺时针</returns>
        public static bool IsPolygonCountClockwise(PointLF[] points)
        {
            if (points == null)
            {
                return false;
            }
            List<double> coords = new List<double>();
            foreach (var p in points)
            {
                coords.Add(p.X);
                coords.Add(p.Y);
            }

            // The PointLF form passes the vertex count in the same way, after the same null check
            // and flattening.
            return IsPolygonCountClockwise(coords.ToArray(), points.Length);
        }
    }
}
