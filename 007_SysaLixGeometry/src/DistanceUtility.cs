/*
 * Measures 2D distances from a point to another point, to a line segment, or to an infinite line,
 * and finds the perpendicular foot on a line. The array forms hold the logic and read index 0 as x
 * and index 1 as y; the PointF and PointLF overloads copy coordinates into fresh two-element
 * arrays and delegate. Line and segment distances build a second line through the point along the
 * direction rotated 90 degrees by VectorUtility.RotateVector. They intersect it with the given
 * line through PointUtility.GetIntersection4Lines and measure to that foot. The segment form also
 * checks the foot with PositionUtility.IsPointAtLineSegment.
 */
using System;
using System.Drawing;

namespace SysaLix.Geometry
{
    /// <summary>
    /// 距离判断工具类
    /// </summary>
    public class DistanceUtility
    {
        /// <summary>
        /// 获得给定两点之间的距离
        /// </summary>
        /// <param name="Point2F1">第一点坐标</param>
        /// <param name="Point2F2">第二点坐标</param>
        /// <returns>距离</returns>
        public static double GetDistance4Point2Point(double[] Point2F1, double[] Point2F2)
        {
            // Plain Euclidean distance. Each array needs at least two entries, otherwise indexing
            // throws IndexOutOfRangeException.
            double x = Point2F1[0] - Point2F2[0];
            double y = Point2F1[1] - Point2F2[1];
            return Math.Sqrt(x * x + y * y);
        }

        /// <summary>
        /// 获得给定两点之间的距离
        /// </summary>
        /// <param name="p1">第一点坐标</param>
        /// <param name="p2">第二点坐标</param>
        /// <returns>距离</returns>
        public static double GetDistance4Point2Point(PointF p1, PointF p2)
        {
            // PointF floats widen to double before the shared computation, so the result carries
            // only float input precision.
            return GetDistance4Point2Point(
                new double[] { p1.X, p1.Y },
                new double[] { p2.X, p2.Y });
        }

        /// <summary>
        /// 获得给定两点之间的距离
        /// </summary>
        /// <param name="p1">第一点坐标</param>
        /// <param name="p2">第二点坐标</param>
        /// <returns>距离</returns>
        public static double GetDistance4Point2Point(PointLF p1, PointLF p2)
        {
            return GetDistance4Point2Point(
                new double[] { p1.X, p1.Y },
                new double[] { p2.X, p2.Y });
        }

        /// <summary>
        /// 获得给定点 到直线段之间的距离
        /// </summary>
        /// <param name="LineStart2F">直线段起点坐标</param>
        /// <param name="LineEnd2F">直线段终点坐标</param>
        /// <param name="Point2F">给定点坐标</param>
        /// <returns>距离</returns>
        public static double GetDistance4Point2LineSegment(double[] LineStart2F, double[] LineEnd2F, double[] Point2F)
        {
            //构造射线p0p0'
            double x = LineEnd2F[0] - LineStart2F[0];
            double y = LineEnd2F[1] - LineStart2F[1];
            // Rotating the segment direction by 90 degrees gives a perpendicular, e.g. direction
            // (2,0) becomes about (0,2). Its length does not matter, only its direction.
            VectorUtility.RotateVector(ref x, ref y, 90);

            // A second point on the perpendicular through Point2F. The pair (Point2F, LineTemp2F)
            // defines the normal line, and its intersection with the segment's carrier line is the
            // foot.
            double[] LineTemp2F = { Point2F[0] + x, Point2F[1] + y };
            double[] Point2FTemp = new double[2];
            // The foot is written into Point2FTemp by the intersection call; everything below
            // depends on that output.
            if (PointUtility.GetIntersection4Lines(LineStart2F, LineEnd2F, Point2F, LineTemp2F, Point2FTemp))
            {
                // If the foot lies on the segment within 0.0001, the perpendicular length is the
                // answer. Example: segment (0,0)-(4,0) and point (1,3) give foot (1,0) and
                // distance 3.
                if (PositionUtility.IsPointAtLineSegment(LineStart2F, LineEnd2F, Point2FTemp, 0.0001f))
                {
                    double[] XY3 = { Point2F[0] - Point2FTemp[0], Point2F[1] - Point2FTemp[1] };
                    return Math.Sqrt(XY3[0] * XY3[0] + XY3[1] * XY3[1]);
                }

                // Otherwise the nearest end point gives the distance.
                double[] XY1 = { Point2F[0] - LineStart2F[0], Point2F[1] - LineStart2F[1] };
                double dDist1 = Math.Sqrt(XY1[0] * XY1[0] + XY1[1] * XY1[1]);

                double[] XY2 = { Point2F[0] - LineEnd2F[0], Point2F[1] - LineEnd2F[1] };
                double dDist2 = Math.Sqrt(XY2[0] * XY2[0] + XY2[1] * XY2[1]);

                // When the foot falls outside the segment, the nearer endpoint wins, and a tie
                // returns dDist2. Example: segment (0,0)-(4,0) and point (6,3) give foot (6,0) off
                // the segment, endpoint distances √45 and √13, so √13 is returned.
                if (dDist1 < dDist2)
                {
                    return dDist1;
                }
                else
                {
                    return dDist2;
                }
            }
            // Reached only when the intersection call reports failure; Double.MaxValue is returned
            // instead of a distance.
            return Double.MaxValue;
        }

        /// <summary>
        /// 获得给定点 到直线段之间的距离
        /// </summary>
        /// <param name="point">给定点坐标</param>
        /// <param name="lineStart">直线段起点坐标</param>
        /// <param name="lineEnd">直线段终点坐标</param>
        /// <returns>距离</returns>
        public static double GetDistance4Point2LineSegment(PointF point, PointF lineStart, PointF lineEnd)
        {
            return GetDistance4Point2LineSegment(
                new double[] { lineStart.X, lineStart.Y },
                new double[] { lineEnd.X, lineEnd.Y },
                new double[] { point.X, point.Y });
        }

        /// <summary>
        /// 获得给定点 到直线段之间的距离
        /// </summary>
        /// <param name="point">给定点坐标</param>
        /// <param name="lineStart">直线段起点坐标</param>
        /// <param name="lineEnd">直线段终点坐标</param>
        /// <returns>距离</returns>
        public static double GetDistance4Point2LineSegment(PointLF point, PointLF lineStart, PointLF lineEnd)
        {
            return GetDistance4Point2LineSegment(
                new double[] { lineStart.X, lineStart.Y },
                new double[] { lineEnd.X, lineEnd.Y },
                new double[] { point.X, point.Y });
        }

        /// <summary>
        /// 获得给定点 到直线之间的距离
        /// </summary>
        /// <param name="afLineStart">直线起点坐标</param>
        /// <param name="afLineEnd">直线终点坐标</param>
        /// <param name="afPoint">给定点坐标</param>
        /// <returns>距离</returns>
        public static double GetDistance4Point2Line(double[] afLineStart, double[] afLineEnd, double[] afPoint)
        {
            // Uses the same perpendicular construction as the segment form but does no range
            // check. The foot may lie anywhere on the infinite line through both points. Example:
            // line (0,0)-(4,0) and point (6,3) give 3, where the segment form gives √13.
            double x = afLineEnd[0] - afLineStart[0];
            double y = afLineEnd[1] - afLineStart[1];
            VectorUtility.RotateVector(ref x, ref y, 90);

            double[] afLineTemp = { afPoint[0] + x, afPoint[1] + y };
            double[] afIntersection = new double[2];
            // The foot lands in afIntersection only when the intersection call succeeds.
            if (PointUtility.GetIntersection4Lines(afLineStart, afLineEnd, afPoint, afLineTemp, afIntersection))
            {
                double[] diff = { afPoint[0] - afIntersection[0], afPoint[1] - afIntersection[1] };
                return Math.Sqrt(diff[0] * diff[0] + diff[1] * diff[1]);
            }
            // Returns 0 when the intersection call reports failure.
            return 0;
        }

        /// <summary>
        /// 获得给定点 到直线之间的距离
        /// </summary>
        /// <param name="point">给定点坐标</param>
        /// <param name="startPoint">直线起点坐标</param>
        /// <param name="endPoint">直线终点坐标</param>
        /// <returns>距离</returns>
        public static double GetDistance4Point2Line(PointF point, PointF startPoint, PointF endPoint)
        {
            return GetDistance4Point2Line(
                new double[] { startPoint.X, startPoint.Y },
                new double[] { endPoint.X, endPoint.Y },
                new double[] { point.X, point.Y });
        }

        /// <summary>
        /// 获得给定点 到直线之间的距离
        /// </summary>
        /// <param name="point">给定点坐标</param>
        /// <param name="startPoint">直线起点坐标</param>
        /// <param name="endPoint">直线终点坐标</param>
        /// <returns>距离</returns>
        public static double GetDistance4Point2Line(PointLF point, PointLF startPoint, PointLF endPoint)
        {
            return GetDistance4Point2Line(
                new double[] { startPoint.X, startPoint.Y },
                new double[] { endPoint.X, endPoint.Y },
                new double[] { point.X, point.Y });
        }

        /// <summary>
        /// 获得给定点 到直线之间的距离，以及该点投影到该直线上的垂线坐标
        /// </summary>
        /// <param name="afLineStart">直线起点坐标</param>
        /// <param name="afLineEnd">直线终点坐标</param>
        /// <param name="afPoint">给定点坐标</param>
        /// <param name="pedal">垂点坐标</param>
        /// <returns>距离</returns>
        public static double GetDistanceAndPedal4Point2Line(double[] afLineStart, double[] afLineEnd, double[] afPoint, double[] pedal)
        {
            double x = afLineEnd[0] - afLineStart[0];
            double y = afLineEnd[1] - afLineStart[1];
            VectorUtility.RotateVector(ref x, ref y, 90);

            double[] afLineTemp = { afPoint[0] + x, afPoint[1] + y };
            // pedal is passed straight to the intersection call as its output buffer, so the
            // caller's array receives the foot; it must hold at least two elements. Example: line
            // (0,0)-(0,5) and point (2,1) give pedal (0,1) and distance 2.
            if (PointUtility.GetIntersection4Lines(afLineStart, afLineEnd, afPoint, afLineTemp, pedal))
            {
                double[] diff = { afPoint[0] - pedal[0], afPoint[1] - pedal[1] };
                return Math.Sqrt(diff[0] * diff[0] + diff[1] * diff[1]);
            }
            // Returns 0 on intersection failure; pedal then holds whatever the intersection call
            // left in it.
            return 0;
        }

        /// <summary>
        /// 获得给定点 到直线之间的距离，以及该点投影到该直线上的垂线坐标
        /// </summary>
        /// <param name="point">给定点坐标</param>
        /// <param name="startPoint">直线起点坐标</param>
        /// <param name="endPoint">直线终点坐标</param>
        /// <param name="pedal">垂点坐标</param>
        /// <returns>距离</returns>
        public static double GetDistanceAndPedal4Point2Line(PointF point, PointF startPoint, PointF endPoint, out PointF pedal)
        {
            // A scratch buffer collects the foot from the array overload and is then narrowed to
            // float for the PointF out value, so precision finer than a float is lost.
            double[] point2d1 = new double[2];
            double result = GetDistanceAndPedal4Point2Line(
                new double[] { startPoint.X, startPoint.Y },
                new double[] { endPoint.X, endPoint.Y },
                new double[] { point.X, point.Y },
                point2d1);
            pedal = new PointF((float)point2d1[0], (float)point2d1[1]);
            return result;
        }

        /// <summary>
        /// The PointLF counterpart runs the same computation, but the foot keeps full double
        /// precision in the returned PointLF.
        /// </summary>
        public static double GetDistanceAndPedal4Point2Line(PointLF point, PointLF startPoint, PointLF endPoint, out PointLF pedal)
        {
            double[] point2d1 = new double[2];
            var result = GetDistanceAndPedal4Point2Line(
                new double[] { startPoint.X, startPoint.Y },
                new double[] { endPoint.X, endPoint.Y },
                new double[] { point.X, point.Y },
                point2d1);
            pedal = new PointLF(point2d1[0], point2d1[1]);
            return result;
        }
    }
}
