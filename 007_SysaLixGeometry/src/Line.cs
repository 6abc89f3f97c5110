namespace SysaLix.Geometry
{
    /// <summary>
    /// 线（直线）
    /// </summary>
    public struct Line
    {
        /// <summary>
        /// 坐标1
        /// </summary>
        public PointLF Point1;

        /// <summary>
        /// 坐标2
        /// </summary>
        public PointLF Point2;

        /// <summary>
        /// 线
        /// </summary>
        /// <param name="p1">坐标1</param>
        /// <param name="p2">坐标2</param>
        public Line(PointLF p1, PointLF p2)
        {
            this.Point1 = p1;
            this.Point2 = p2;
        }

        /// <summary>
        /// 线
        /// </summary>
        /// <param name="lineSegment">直线段</param>
        public Line(LineSegment lineSegment)
        {
            this.Point1 = lineSegment.StartPoint;
            this.Point2 = lineSegment.EndPoint;
        }
    }
}
