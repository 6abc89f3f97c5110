/*
 * Static helpers for plane geometry on PointF and PointLF: finding the nearest point in a set,
 * intersecting lines, segments and rays, dropping a perpendicular foot onto a line, and laying out
 * regular polygon vertices. The real arithmetic lives in the double[] overloads, where each point
 * is a two-element array {x, y}. The PointF and PointLF overloads pack their coordinates into such
 * arrays, call the double[] version and unpack the result. Every intersection variant first calls
 * the double[] GetIntersection4Lines to find where the two infinite lines cross, then rejects
 * crossings outside a segment's extent or behind a ray's start. The class holds no state, so calls
 * can come in any order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace SysaLix.Geometry
{
    #region 


    /// <summary>
    /// PointF的数学公式归类
    /// </summary>
    public class PointUtility
    {
        /// <summary>
        /// 获取点集中距离给定的点最近的点
        /// </summary>
        /// <param name="point"></param>
        /// <param name="points"></param>
        /// <returns></returns>
        public static PointF GetNearestPoint(PointF point, IEnumerable<PointF> points)
        {
            // PointF.Empty is (0,0). It is returned unchanged when a non-null but empty set gives
            // the loop nothing to pick.
            PointF NearPoint = PointF.Empty;
            // A null set is not an error: the query point itself is returned as its own nearest
            // point.
            if (points == null)
            {
                NearPoint = point;
            }
            else
            {
                // Starting at double.MaxValue lets the first finite distance always win. Squared
                // distances are compared, so no square root is taken per point.
                double mindistance = double.MaxValue;
                double distance;
                foreach (var pt in points)
                {
                    distance = Math.Pow(pt.X - point.X, 2) + Math.Pow(pt.Y - point.Y, 2);
                    // Strict less-than keeps the earliest point on a tie. Example: from (0,0), the
                    // points (3,4) then (1,1) give 25 then 2, so (1,1) is returned.
                    if (distance < mindistance)
                    {
                        mindistance = distance;
                        NearPoint = pt;
                    }
                }
            }
            // The result is one of the input points (or the fallback above), never an interpolated
            // position.
            return NearPoint;
        }

        //求点集中距离给定的点最近的点，并计算距离
        public static PointF GetNearestPointAndDistance(PointF point, IEnumerable<PointF> points, out double distance)
        {
            // Same search as GetNearestPoint, but the winning distance is also reported through
            // the out parameter.
            PointF NearPoint = PointF.Empty;
            if (points == null)
            {
                NearPoint = point;
                // For a null set the query point is returned with distance 0, so callers can't
                // tell it apart from a set that contains the point itself.
                distance = 0;
            }
            else
            {
                double mindistance = double.MaxValue;
                double dis;
                foreach (var pt in points)
                {
                    dis = Math.Pow(pt.X - point.X, 2) + Math.Pow(pt.Y - point.Y, 2);
                    if (dis < mindistance)
                    {
                        mindistance = dis;
                        NearPoint = pt;
                    }
                }
                // The root is taken once, after the loop. Example: from (0,0) the points
                // (3,4),(1,1) leave mindistance 2, so distance is about 1.414. An empty set leaves
                // mindistance at double.MaxValue, giving a distance of about 1.34e154 and the
                // point (0,0).
                distance = Math.Sqrt(mindistance);
            }
            return NearPoint;
        }

        #region 求线与线交点

        /// <summary>
        /// 根据两点式直线方程(点集分别是两条直线的起始点和终止点)求解线与线交点
        /// </summary>
        /// <param name="LineStart2F1"></param>
        /// <param name="LineEnd2F1"></param>
        /// <param name="LineStart2F2"></param>
        /// <param name="LineEnd2F2"></param>
        /// <param name="Result2F"></param>
        /// <returns></returns>
        public static bool GetIntersection4Lines(double[] LineStart2F1, double[] LineEnd2F1, double[] LineStart2F2, double[] LineEnd2F2, double[] Result2F)
        {
            // Each line is written as a*x + b*y + c = 0 through its two points, and the pair of
            // equations is solved by Cramer's rule. Result2F must already hold at least two
            // elements; it is filled only on success.
            double a1, b1, c1, a2, b2, c2, det;
            a1 = LineStart2F1[1] - LineEnd2F1[1];
            b1 = LineEnd2F1[0] - LineStart2F1[0];
            // c1 = 0*2 - 2*0 = 0, so both given points satisfy -2x + 2y + 0 = 0.
            c1 = LineStart2F1[0] * LineEnd2F1[1] - LineEnd2F1[0] * LineStart2F1[1];
            a2 = LineStart2F2[1] - LineEnd2F2[1];
            b2 = LineEnd2F2[0] - LineStart2F2[0];
            c2 = LineStart2F2[0] * LineEnd2F2[1] - LineEnd2F2[0] * LineStart2F2[1];
            // A zero determinant means the lines are parallel or the same line. It also happens
            // when a start point equals its end point, since that line's a and b are both 0.
            det = a1 * b2 - a2 * b1;
            // float.Epsilon is about 1.4e-45, so only a determinant that is practically exactly
            // zero is treated as parallel. On false, Result2F is left untouched.
            if (Math.Abs(det) < float.Epsilon) return false;

            Result2F[0] = (b1 * c2 - b2 * c1) / det;
            Result2F[1] = (a2 * c1 - a1 * c2) / det;
            return true;
        }

        /// <summary>
        /// 根据两点式直线方程求解直线交点
        /// </summary>
        /// <param name="LineStart1"></param>
        /// <param name="LineEnd1"></param>
        /// <param name="LineStart2"></param>
        /// <param name="LineEnd2"></param>
        /// <param name="intersection"></param>
        /// <returns></returns>
        public static bool GetIntersection4Lines(PointF LineStart1, PointF LineEnd1, PointF LineStart2, PointF LineEnd2, out PointF intersection)
        {
            // A fresh array starts as {0,0}. It is read only when the solve succeeds.
            double[] Results = new double[2];
            if (GetIntersection4Lines(new double[] { LineStart1.X, LineStart1.Y }, new double[] { LineEnd1.X, LineEnd1.Y },
                new double[] { LineStart2.X, LineStart2.Y }, new double[] { LineEnd2.X, LineEnd2.Y }, Results))
            {
                intersection = new PointF((float)Results[0], (float)Results[1]);
                return true;
            }
            // On parallel input the out point is set to (0,0) because C# requires every out
            // parameter to be assigned before returning.
            intersection = new PointF(0f, 0f);
            return false;
        }

        /// <summary>
        /// Same as the PointF overload, but the coordinates stay double end to end, so there is no
        /// narrowing to float on the way out.
        /// </summary>
        public static bool GetIntersection4Lines(PointLF LineStart1, PointLF LineEnd1,
            PointLF LineStart2, PointLF LineEnd2, out PointLF intersection)
        {
            double[] Results = new double[2];
            if (GetIntersection4Lines(new double[] { LineStart1.X, LineStart1.Y }, new double[] { LineEnd1.X, LineEnd1.Y },
                new double[] { LineStart2.X, LineStart2.Y }, new double[] { LineEnd2.X, LineEnd2.Y }, Results))
            {
                intersection = new PointLF(Results[0], Results[1]);
                return true;
            }
            intersection = new PointLF(0d, 0d);
            return false;
        }
        #endregion

        #region 求线段与线段交点

        /// <summary>
        /// 根据两点式直线方程求解线与线段线间交点是否是一个线段上的点
        /// </summary>
        /// <param name="LineStart2F1"></param>
        /// <param name="LineEnd2F1"></param>
        /// <param name="LineStart2F2"></param>
        /// <param name="LineEnd2F2"></param>
        /// <param name="Result2F"></param>
        /// <returns></returns>
        public static bool GetIntersection4LineSegments(double[] LineStart2F1, double[] LineEnd2F1, double[] LineStart2F2, double[] LineEnd2F2, double[] Result2F)
        {
            // The crossing of the infinite lines is computed first. Then each coordinate must fall
            // inside the closed bounding box of both segments. Because the crossing already lies
            // on both lines, being inside a segment's box means lying on that segment.
            if (!GetIntersection4Lines(LineStart2F1, LineEnd2F1, LineStart2F2, LineEnd2F2, Result2F)) return false;
            // One margin is shared by all four range checks below.
            double tolerance = SegmentTolerance(LineStart2F1, LineEnd2F1, LineStart2F2, LineEnd2F2);
            // The endpoints are sorted per axis, so a segment given right-to-left is handled the
            // same as left-to-right. Equal X values take the else branch, which gives the same
            // range.
            if (LineStart2F1[0] < LineEnd2F1[0])
            {
                // The margin scales with the coordinates, so rounding in the crossing does not
                // reject points on the closed box.
                if (Result2F[0] < LineStart2F1[0] - tolerance || Result2F[0] > LineEnd2F1[0] + tolerance)
                {
                    return false;
                }
            }
            else
            {
                if (Result2F[0] < LineEnd2F1[0] - tolerance || Result2F[0] > LineStart2F1[0] + tolerance)
                {
                    return false;
                }
            }

            // The Y range of segment 1 is checked as well. For a vertical segment the X range has
            // zero width, so this Y check is what limits the crossing along its length.
            if (LineStart2F1[1] < LineEnd2F1[1])
            {
                if (Result2F[1] < LineStart2F1[1] - tolerance || Result2F[1] > LineEnd2F1[1] + tolerance)
                {
                    return false;
                }
            }
            else
            {
                if (Result2F[1] < LineEnd2F1[1] - tolerance || Result2F[1] > LineStart2F1[1] + tolerance)
                {
                    return false;
                }
            }

            // The same two checks are repeated for segment 2. A crossing has to be inside both
            // boxes.
            if (LineStart2F2[0] < LineEnd2F2[0])
            {
                if (Result2F[0] < LineStart2F2[0] - tolerance || Result2F[0] > LineEnd2F2[0] + tolerance)
                {
                    return false;
                }
            }
            else
            {
                if (Result2F[0] < LineEnd2F2[0] - tolerance || Result2F[0] > LineStart2F2[0] + tolerance)
                {
                    return false;
                }
            }

            if (LineStart2F2[1] < LineEnd2F2[1])
            {
                if (Result2F[1] < LineStart2F2[1] - tolerance || Result2F[1] > LineEnd2F2[1] + tolerance)
                {
                    return false;
                }
            }
            else
            {
                if (Result2F[1] < LineEnd2F2[1] - tolerance || Result2F[1] > LineStart2F2[1] + tolerance)
                {
                    return false;
                }
            }
            // Example: (0,0)-(2,2) and (0,2)-(2,0) cross at (1,1), which is inside both boxes, so
            // the result is true.
            return true;
        }

        /// <summary>
        /// Returns a margin of 1e-9 times the largest absolute coordinate among the four points,
        /// with 1 as the lowest scale. Example: points up to magnitude 2 give 2e-9, and all points
        /// inside the unit square give 1e-9.
        /// </summary>
        private static double SegmentTolerance(double[] a, double[] b, double[] c, double[] d)
        {
            double scale = 1;
            foreach (var p in new[] { a, b, c, d })
            {
                scale = Math.Max(scale, Math.Max(Math.Abs(p[0]), Math.Abs(p[1])));
            }
            return scale * 1e-9;
        }

        /// <summary>
        /// 根据两点式直线方程求解线与线段线间交点是否是一个线段上的点
        /// </summary>
        /// <param name="LineStart1"></param>
        /// <param name="LineEnd1"></param>
        /// <param name="LineStart2"></param>
        /// <param name="LineEnd2"></param>
        /// <param name="intersection"></param>
        /// <returns></returns>
        public static bool GetIntersection4LineSegments(PointF LineStart1, PointF LineEnd1,
            PointF LineStart2, PointF LineEnd2, out PointF intersection)
        {
            double[] Results = new double[2];
            // Results is copied to the out point whatever the outcome. On false it holds either
            // {0,0}, when the lines were parallel, or the crossing of the infinite lines, when it
            // fell outside a segment.
            bool result = GetIntersection4LineSegments(new double[] { LineStart1.X, LineStart1.Y }, new double[] { LineEnd1.X, LineEnd1.Y },
                new double[] { LineStart2.X, LineStart2.Y }, new double[] { LineEnd2.X, LineEnd2.Y }, Results);
            // Coordinates are narrowed to float here, so the out point carries only float
            // precision.
            intersection = new PointF((float)Results[0], (float)Results[1]);
            return result;
        }

        /// <summary>
        /// 根据两点式直线方程求解线与线段线间交点是否是一条线段上的点
        /// </summary>
        /// <param name="LineStart1"></param>
        /// <param name="LineEnd1"></param>
        /// <param name="LineStart2"></param>
        /// <param name="LineEnd2"></param>
        /// <param name="intersection"></param>
        /// <returns></returns>
        public static bool GetIntersection4LineSegments(PointLF LineStart1, PointLF LineEnd1, PointLF LineStart2, PointLF LineEnd2, out PointLF intersection)
        {
            double[] Results = new double[2];
            bool result = GetIntersection4LineSegments(new double[] { LineStart1.X, LineStart1.Y }, new double[] { LineEnd1.X, LineEnd1.Y },
                new double[] { LineStart2.X, LineStart2.Y }, new double[] { LineEnd2.X, LineEnd2.Y }, Results);
            // Same flow as the PointF overload, but the coordinates are kept as double.
            intersection = new PointLF(Results[0], Results[1]);
            return result;
        }
        #endregion

        #region 求线段与直线交点

        /// <summary>
        /// 根据两点式直线方程求解求交点是否是线段上的点
        /// </summary>
        /// <param name="LineStart2F1"></param>
        /// <param name="LineEnd2F1"></param>
        /// <param name="LineStart2F2"></param>
        /// <param name="LineEnd2F2"></param>
        /// <param name="Result2F"></param>
        /// <returns></returns>
        public static bool GetIntersection4LineAndLineSegment(double[] LineStart2F1, double[] LineEnd2F1, double[] LineStart2F2, double[] LineEnd2F2, double[] Result2F)
        {
            // The first pair of points defines an unbounded line, and only the second pair is
            // limited to its extent. So only segment 2's box is checked below.
            if (!GetIntersection4Lines(LineStart2F1, LineEnd2F1, LineStart2F2, LineEnd2F2, Result2F)) return false;
            double tolerance = SegmentTolerance(LineStart2F1, LineEnd2F1, LineStart2F2, LineEnd2F2);
            // The per-axis endpoint ordering and the scaled margin work the same way as in
            // GetIntersection4LineSegments.
            if (LineStart2F2[0] < LineEnd2F2[0])
            {
                if (Result2F[0] < LineStart2F2[0] - tolerance || Result2F[0] > LineEnd2F2[0] + tolerance)
                {
                    return false;
                }
            }
            else
            {
                if (Result2F[0] < LineEnd2F2[0] - tolerance || Result2F[0] > LineStart2F2[0] + tolerance)
                {
                    return false;
                }
            }

            if (LineStart2F2[1] < LineEnd2F2[1])
            {
                if (Result2F[1] < LineStart2F2[1] - tolerance || Result2F[1] > LineEnd2F2[1] + tolerance)
                {
                    return false;
                }
            }
            else
            {
                if (Result2F[1] < LineEnd2F2[1] - tolerance || Result2F[1] > LineStart2F2[1] + tolerance)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 根据两点式直线方程求解求交点是否是线段上的点
        /// </summary>
        /// <param name="LineStart1"></param>
        /// <param name="LineEnd1"></param>
        /// <param name="LineStart2"></param>
        /// <param name="LineEnd2"></param>
        /// <param name="intersection"></param>
        /// <returns></returns>
        public static bool GetIntersection4LineAndLineSegment(PointF LineStart1, PointF LineEnd1,
            PointF LineStart2, PointF LineEnd2, out PointF intersection)
        {
            double[] Results = new double[2];
            // As with the other wrappers, the out point gets whatever Results holds, even when the
            // method returns false.
            bool result = GetIntersection4LineAndLineSegment(new double[] { LineStart1.X, LineStart1.Y }, new double[] { LineEnd1.X, LineEnd1.Y },
                new double[] { LineStart2.X, LineStart2.Y }, new double[] { LineEnd2.X, LineEnd2.Y }, Results);
            intersection = new PointF((float)Results[0], (float)Results[1]);
            return result;
        }

        /// <summary>
        /// 根据两点式直线方程求解求交点是否是线段上的点
        /// </summary>
        /// <param name="LineStart1"></param>
        /// <param name="LineEnd1"></param>
        /// <param name="LineStart2"></param>
        /// <param name="LineEnd2"></param>
        /// <param name="intersection"></param>
        /// <returns></returns>
        public static bool GetIntersection4LineAndLineSegment(PointLF LineStart1, PointLF LineEnd1, PointLF LineStart2, PointLF LineEnd2, out PointLF intersection)
        {
            double[] Results = new double[2];
            bool result = GetIntersection4LineAndLineSegment(new double[] { LineStart1.X, LineStart1.Y }, new double[] { LineEnd1.X, LineEnd1.Y },
                new double[] { LineStart2.X, LineStart2.Y }, new double[] { LineEnd2.X, LineEnd2.Y }, Results);
            // The double-precision variant returns the crossing without converting it to float.
            intersection = new PointLF(Results[0], Results[1]);
            return result;
        }
        #endregion

        #region 求射线与线段交点

        /// <summary>
        /// 根据两点式直线方程求解射线与线段线间交点是否是一个线段上的点
        /// </summary>
        /// <param name="LineStart2F1">射线起点</param>
        /// <param name="LineEnd2F1">射线终点</param>
        /// <param name="LineStart2F2">线段起点</param>
        /// <param name="LineEnd2F2">线段终点</param>
        /// <param name="Result2F">交点(未被约束)</param>
        /// <returns></returns>
        public static bool GetIntersection4RayAndLineSegment(double[] LineStart2F1, double[] LineEnd2F1,
            double[] LineStart2F2, double[] LineEnd2F2, double[] Result2F)
        {
            // The first pair is a ray that starts at LineStart2F1 and passes through LineEnd2F1.
            // The second pair is a bounded segment. The segment box is checked first, then the ray
            // direction.
            if (!GetIntersection4Lines(LineStart2F1, LineEnd2F1, LineStart2F2, LineEnd2F2, Result2F)) return false;
            double tolerance = SegmentTolerance(LineStart2F1, LineEnd2F1, LineStart2F2, LineEnd2F2);
            // Same closed-box test on the segment's X and Y ranges as in the segment-to-segment
            // method.
            if (LineStart2F2[0] < LineEnd2F2[0])
            {
                if (Result2F[0] < LineStart2F2[0] - tolerance || Result2F[0] > LineEnd2F2[0] + tolerance)
                {
                    return false;
                }
            }
            else
            {
                if (Result2F[0] < LineEnd2F2[0] - tolerance || Result2F[0] > LineStart2F2[0] + tolerance)
                {
                    return false;
                }
            }

            if (LineStart2F2[1] < LineEnd2F2[1])
            {
                if (Result2F[1] < LineStart2F2[1] - tolerance || Result2F[1] > LineEnd2F2[1] + tolerance)
                {
                    return false;
                }
            }
            else
            {
                if (Result2F[1] < LineEnd2F2[1] - tolerance || Result2F[1] > LineStart2F2[1] + tolerance)
                {
                    return false;
                }
            }

            //射线约束
            if (LineStart2F1[0] < LineEnd2F1[0])
            {
                // If the ray heads toward larger X, any crossing with X below the start point
                // (beyond the margin) lies behind it. Example: a ray from (0,0) through (1,0)
                // against the segment (-1,-1)-(-1,1) crosses at (-1,0) and is rejected.
                if (Result2F[0] < LineStart2F1[0] - tolerance)
                {
                    return false;
                }
            }
            else
            {
                // If the ray heads toward smaller X, or is vertical, crossings with X above the
                // start are rejected. For a vertical ray every crossing has X equal to the start's
                // X, so this test passes it and the Y test decides.
                if (Result2F[0] > LineStart2F1[0] + tolerance)
                {
                    return false;
                }
            }

            // The Y axis gets the same treatment. A ray on a slant must pass both axis tests,
            // which together keep only points at or ahead of the start.
            if (LineStart2F1[1] < LineEnd2F1[1])
            {
                if (Result2F[1] < LineStart2F1[1] - tolerance)
                {
                    return false;
                }
            }
            else
            {
                if (Result2F[1] > LineStart2F1[1] + tolerance)
                {
                    return false;
                }
            }

            // Reaching here means the crossing is on the segment and not behind the ray's start.
            return true;
        }

        /// <summary>
        /// 根据两点式直线方程获得射线与线段的交点
        /// </summary>
        /// <param name="LineStart1"></param>
        /// <param name="LineEnd1"></param>
        /// <param name="LineStart2"></param>
        /// <param name="LineEnd2"></param>
        /// <param name="intersection"></param>
        /// <returns></returns>
        public static bool GetIntersection4RayAndLineSegment(PointF LineStart1, PointF LineEnd1,
            PointF LineStart2, PointF LineEnd2, out PointF intersection)
        {
            double[] Results = new double[2];
            // The ray points go first, then the segment points, matching the argument order of the
            // double[] overload.
            bool result = GetIntersection4RayAndLineSegment(new double[] { LineStart1.X, LineStart1.Y }, new double[] { LineEnd1.X, LineEnd1.Y },
                new double[] { LineStart2.X, LineStart2.Y }, new double[] { LineEnd2.X, LineEnd2.Y }, Results);
            intersection = new PointF((float)Results[0], (float)Results[1]);
            return result;
        }

        /// <summary>
        /// 根据两点式直线方程获得射线与线段的交点
        /// </summary>
        /// <param name="LineStart1"></param>
        /// <param name="LineEnd1"></param>
        /// <param name="LineStart2"></param>
        /// <param name="LineEnd2"></param>
        /// <param name="intersection"></param>
        /// <returns></returns>
        public static bool GetIntersection4RayAndLineSegment(PointLF LineStart1, PointLF LineEnd1, PointLF LineStart2, PointLF LineEnd2, out PointLF intersection)
        {
            double[] Results = new double[2];
            bool result = GetIntersection4RayAndLineSegment(new double[] { LineStart1.X, LineStart1.Y }, new double[] { LineEnd1.X, LineEnd1.Y },
                new double[] { LineStart2.X, LineStart2.Y }, new double[] { LineEnd2.X, LineEnd2.Y }, Results);
            // Double-precision counterpart: the crossing is stored without narrowing to float.
            intersection = new PointLF(Results[0], Results[1]);
            return result;
        }
        #endregion

        #region 求射线与直线交点

        /// <summary>
        /// 根据两点式直线方程获得射线与直线的交点
        /// </summary>
        /// <param name="LineStart2F1">射线起点</param>
        /// <param name="LineEnd2F1">射线终点</param>
        /// <param name="LineStart2F2">直线起点</param>
        /// <param name="LineEnd2F2">直线终点</param>
        /// <param name="Result2F">交点(未被约束)</param>
        /// <returns></returns>
        public static bool GetIntersection4RayAndLine(double[] LineStart2F1, double[] LineEnd2F1, double[] LineStart2F2, double[] LineEnd2F2, double[] Result2F)
        {
            // Only the ray side is constrained here; the second pair defines an unbounded line, so
            // there is no box check.
            if (!GetIntersection4Lines(LineStart2F1, LineEnd2F1, LineStart2F2, LineEnd2F2, Result2F)) return false;

            //射线约束
            if (LineStart2F1[0] < LineEnd2F1[0])
            {
                // The margin here is double.Epsilon, the smallest positive double, not the scaled
                // SegmentTolerance. So a crossing counts as behind the start when it is smaller
                // than the start coordinate by any representable amount.
                if (Result2F[0] < LineStart2F1[0] - double.Epsilon)
                {
                    return false;
                }
            }
            else
            {
                // For a ray heading toward smaller or equal X, any crossing to the right of the
                // start is rejected.
                if (Result2F[0] > LineStart2F1[0] + double.Epsilon)
                {
                    return false;
                }
            }

            // The Y direction is tested the same way. A horizontal ray takes the else branch, and
            // its crossings all share the start's Y, so they pass.
            if (LineStart2F1[1] < LineEnd2F1[1])
            {
                if (Result2F[1] < LineStart2F1[1] - double.Epsilon)
                {
                    return false;
                }
            }
            else
            {
                if (Result2F[1] > LineStart2F1[1] + double.Epsilon)
                {
                    return false;
                }
            }

            // On true, Result2F holds the crossing of the ray's supporting line with the other
            // line.
            return true;
        }

        /// <summary>
        /// 根据两点式直线方程获得射线与直线的交点
        /// </summary>
        /// <param name="RayStart"></param>
        /// <param name="RayEnd"></param>
        /// <param name="LineStart"></param>
        /// <param name="LineEnd"></param>
        /// <param name="intersection"></param>
        /// <returns></returns>
        public static bool GetIntersection4RayAndLine(PointF RayStart, PointF RayEnd,
            PointF LineStart, PointF LineEnd, out PointF intersection)
        {
            double[] Results = new double[2];
            // The argument order is ray start, ray end, then the two points of the line.
            bool result = GetIntersection4RayAndLine(new double[] { RayStart.X, RayStart.Y }, new double[] { RayEnd.X, RayEnd.Y },
                new double[] { LineStart.X, LineStart.Y }, new double[] { LineEnd.X, LineEnd.Y }, Results);
            // Narrowed to float, and assigned even when the result is false.
            intersection = new PointF((float)Results[0], (float)Results[1]);
            return result;
        }

        /// <summary>
        /// 根据两点式直线方程获得射线与直线的交点
        /// </summary>
        /// <param name="RayStart"></param>
        /// <param name="RayEnd"></param>
        /// <param name="LineStart"></param>
        /// <param name="LineEnd"></param>
        /// <param name="intersection"></param>
        /// <returns></returns>
        public static bool GetIntersection4RayAndLine(PointLF RayStart, PointLF RayEnd, PointLF LineStart, PointLF LineEnd, out PointLF intersection)
        {
            double[] Results = new double[2];
            bool result = GetIntersection4RayAndLine(new double[] { RayStart.X, RayStart.Y }, new double[] { RayEnd.X, RayEnd.Y },
                new double[] { LineStart.X, LineStart.Y }, new double[] { LineEnd.X, LineEnd.Y }, Results);
            // Keeps full double precision for the crossing.
            intersection = new PointLF(Results[0], Results[1]);
            return result;
        }
        #endregion

        #region 求点到线的垂足

        /// <summary>
        /// 求垂足
        /// </summary>
        /// <param name="Point2F"></param>
        /// <param name="LineStart2F"></param>
        /// <param name="LineEnd2F"></param>
        /// <param name="Result2F"></param>
        public static void GetPedal(double[] Point2F, double[] LineStart2F, double[] LineEnd2F, double[] Result2F)
        {
            // Projects the point onto the infinite line through the two points. The foot is start
            // + t*(end-start), where t = dot(point-start, end-start) / |end-start|^2.
            double[] PointVector = new double[2] { Point2F[0] - LineStart2F[0], Point2F[1] - LineStart2F[1] };
            double[] LineVector = new double[2] { LineEnd2F[0] - LineStart2F[0], LineEnd2F[1] - LineStart2F[1] };
            // numerator is the dot product of the start-to-point vector and the line direction.
            double numerator = PointVector[0] * LineVector[0] + PointVector[1] * LineVector[1];
            double denominator = LineVector[0] * LineVector[0] + LineVector[1] * LineVector[1];
            // Example: point (2,3) on the line (0,0)-(4,0) gives numerator 8, denominator 16 and
            // ratio 0.5. A ratio below 0 or above 1 puts the foot beyond an endpoint; it is not
            // clamped. If start equals end, both terms are 0 and the ratio is NaN.
            double ratio = numerator / denominator;
            // Continuing the example: 4*0.5 + 0 = 2 and 0*0.5 + 0 = 0, so the foot is (2,0).
            Result2F[0] = LineVector[0] * ratio + LineStart2F[0];
            Result2F[1] = LineVector[1] * ratio + LineStart2F[1];
        }

        /// <summary>
        /// 求垂足
        /// </summary>
        /// <param name="point"></param>
        /// <param name="LineStart"></param>
        /// <param name="LineEnd"></param>
        /// <returns></returns>
        public static PointF GetPedal(PointF point, PointF LineStart, PointF LineEnd)
        {
            // Coordinates are widened to double for the projection and narrowed back to float for
            // the returned point.
            double[] result = new double[2];
            GetPedal(new double[] { point.X, point.Y }, new double[] { LineStart.X, LineStart.Y }, new double[] { LineEnd.X, LineEnd.Y }, result);
            return new PointF((float)result[0], (float)result[1]);
        }

        /// <summary>
        /// 求垂足
        /// </summary>
        /// <param name="point"></param>
        /// <param name="LineStart"></param>
        /// <param name="LineEnd"></param>
        /// <returns></returns>
        public static PointLF GetPedal(PointLF point, PointLF LineStart, PointLF LineEnd)
        {
            double[] result = new double[2];
            GetPedal(new double[] { point.X, point.Y }, new double[] { LineStart.X, LineStart.Y }, new double[] { LineEnd.X, LineEnd.Y }, result);
            // No float narrowing here, so the foot keeps double precision.
            return new PointLF(result[0],result[1]);
        }
        #endregion

        #region 画图相关的计算

        /// <summary>
        /// 画一个正numPoints边形
        /// </summary>
        /// <param name="numPoints"></param>
        /// <param name="radius"></param>
        /// <param name="centerPoint"></param>
        /// <returns></returns>
        public static PointF[] GetRegularPolygonPoints(int numPoints = 3, double radius = 20, PointF centerPoint = default(PointF))
        {
            // Each vertex is a fixed angle step around the circle; numPoints = 4 gives a step of
            // pi/2. numPoints = 0 makes the step infinite but returns an empty array, and a
            // negative count fails when the array is created.
            double angle = 2 * Math.PI / numPoints;
            PointF[] result = new PointF[numPoints];
            for (int i = 0; i < numPoints; i++)
            {
                // Sine feeds X and cosine feeds Y, so vertex 0 sits at (cx, cy + radius). Example:
                // 4 points, radius 20, centre (0,0) give about (0,20), (20,0), (0,-20), (-20,0).
                result[i].X = (float)(centerPoint.X + radius * Math.Sin(i * angle));
                result[i].Y = (float)(centerPoint.Y + radius * Math.Cos(i * angle));
            }
            return result;
        }

        /// <summary>
        /// 画一个正numPoints边形
        /// </summary>
        /// <param name="numPoints"></param>
        /// <param name="radius"></param>
        /// <param name="centerPoint"></param>
        /// <returns></returns>
        public static PointLF[] GetRegularPolygonPoints(int numPoints, double radius, PointLF centerPoint)
        {
            // Same layout as the PointF overload. This one has no default arguments, so every
            // parameter must be passed.
            double angle = 2 * Math.PI / numPoints;
            PointLF[] result = new PointLF[numPoints];
            for (int i = 0; i < numPoints; i++)
            {
                // Vertex 0 is again at (cx, cy + radius), and later vertices follow by increasing
                // the angle, using sine for X and cosine for Y.
                result[i].X = (float)(centerPoint.X + radius * Math.Sin(i * angle));
                result[i].Y = (float)(centerPoint.Y + radius * Math.Cos(i * angle));
            }
            return result;
        }
        #endregion
    }

    #endregion
}
