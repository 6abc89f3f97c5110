using System.Drawing;

namespace SysaLix.Geometry
{
    /// <summary>
    /// 基于double的浮点点坐标
    /// </summary>
    public struct PointLF
    {
        /// <summary>
        /// Public mutable fields let array elements be set in place, as GetRegularPolygonPoints
        /// does.
        /// </summary>
        public double X;
        public double Y;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public PointLF(double x, double y)
        {
            this.X = x;
            this.Y = y;
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public PointLF(PointF point)
        {
            // float widens to double exactly, so no precision is lost here.
            this.X = point.X;
            this.Y = point.Y;
        }

        #region 转换

        /// <summary>
        /// 转换成单精度点坐标
        /// </summary>
        /// <returns></returns>
        private PointF ToPointF()
        {
            // Narrowing to float rounds to single precision.
            return new PointF((float)X, (float)Y);
        }
        #endregion
    }
}
