/*
 * Measures how well a point set fits a circle or a line, and finds the extreme distances of points
 * from a line. Both line helpers take the line as the first two entries of a PointF array and get
 * per-point distances from DistanceUtility. GetMaxAndMinPointToLine also records each point's
 * index and foot in PointToLine values.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace SysaLix.Geometry
{
    /// <summary>
    /// 其他几何工具类
    /// </summary>
    public class OtherUtility 
    {
        /// <summary>
        /// Holds one point's result: its index in the input array, the point itself, its foot on
        /// the line (Petal) and its perpendicular distance.
        /// </summary>
        public struct PointToLine
        {
            public int Index { get; set; }
            public PointF Point { get; set; }
            public PointF Petal { get; set; }
            public double Distance { get; set; }
        }

        /// <summary>
        /// 获得点相对于圆的均方误差
        /// </summary>
        /// <param name="center">圆心坐标</param>
        /// <param name="radius">半径</param>
        /// <param name="points">点阵数组</param>
        /// <returns>均方误差</returns>
        public static double GetMeanSquaredError4Circle(PointF center, double radius, PointF[] points)
        {
            // Each term is (d - r)² expanded as d² + r² - 2dr, where d is the distance to the
            // center. Example: center (0,0), radius 5 and point (3,4) give 25 + 25 - 50 = 0.
            // Average throws InvalidOperationException for an empty array.
            return points.Average(x => Math.Pow(center.X - x.X, 2) + Math.Pow(center.Y - x.Y, 2) + Math.Pow(radius, 2) - 2 * Math.Sqrt(Math.Pow(center.X - x.X, 2) + Math.Pow(center.Y - x.Y, 2)) * radius);
        }

        /// <summary>
        /// 获得点相对于直线的均方误差
        /// </summary>
        /// <param name="line">直线</param>
        /// <param name="points">点阵数组</param>
        /// <returns>均方误差</returns>
        public static double GetMeanSquaredError4Line(PointF[] line, PointF[] points)
        {
            // Averages the squared perpendicular distances to the infinite line through line[0]
            // and line[1]; line needs at least two points.
            return points.Average(x => Math.Pow(DistanceUtility.GetDistance4Point2Line(x, line[0], line[1]), 2));
        }

        /// <summary>
        /// 获得给定线段与给定点阵的最近距离和最远距离（距离最近和最远的点）
        /// </summary>
        /// <param name="line">直线上的两个坐标点</param>
        /// <param name="points">点阵数组</param>
        /// <returns>点阵数组最近距离和最远距离（距离最近和最远的点）</returns>
        public static PointToLine[] GetMaxAndMinPointToLine(PointF[] line, PointF[] points)
        {
            if (points == null || points.Length == 0)
            {
                return null;
            }

            List<PointToLine> list = new List<PointToLine>();
            for (int i = 0; i < points.Length; i++)
            {
                var p = points[i];
                var fd = DistanceUtility.GetDistanceAndPedal4Point2Line(p, line[0], line[1], out var petal);
                list.Add(new PointToLine 
                { 
                    Index = i, 
                    Point = p, 
                    Distance = fd, 
                    Petal = petal 
                });
            }
            // Element 0 of the result is the farthest point and element 1 the nearest. LINQ
            // ordering is stable, so ties keep the lowest index, and a single point fills both
            // slots.
            var maxPoint = list.OrderByDescending(x => x.Distance).FirstOrDefault();
            var minPoint = list.OrderBy(x => x.Distance).FirstOrDefault();

            return new PointToLine[] { maxPoint, minPoint };
        }
    }
}
