namespace SysaLix.Geometry
{
    /// <summary>
    /// 直线段
    /// </summary>
    public struct LineSegment
    {
        /// <summary>
        /// 起点
        /// </summary>
        public PointLF StartPoint;

        /// <summary>
        /// 终点
        /// </summary>
        public PointLF EndPoint;

        /// <summary>
        /// 直线段
        /// </summary>
        /// <param name="p1">坐标1</param>
        /// <param name="p2">坐标2</param>
        public LineSegment(PointLF p1, PointLF p2)
        {
            this.StartPoint = p1;
            this.EndPoint = p2;
        }

        /// <summary>
        /// 直线段
        /// </summary>
        /// <param name="line">线</param>
        public LineSegment(Line line)
        {
            this.StartPoint = line.Point1;
            this.EndPoint = line.Point2;
        }
    }
}
