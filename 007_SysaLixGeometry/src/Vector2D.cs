/*
 * Holds a 2D vector as two public double fields. It can be built from coordinates, from another
 * Vector2D, or from a System.Drawing PointF whose floats widen to double.
 */
using System.Drawing;

namespace SysaLix.Geometry
{
    /// <summary>
    /// 二维数学向量
    /// </summary>
    public struct Vector2D
    {
        public double X;
        public double Y;

        public Vector2D(double x, double y)
        {
            this.X = x;
            this.Y = y;
        }

        public Vector2D(Vector2D v)
        {
            this.X = v.X;
            this.Y = v.Y;
        }

        public Vector2D(PointF point)
        {
            this.X = point.X;
            this.Y = point.Y;
        }

        /// <summary>
        /// Narrows both components to float for a PointF.
        /// </summary>
        private PointF ToPointF()
        {
            return new PointF((float)this.X, (float)this.Y);
        }
    }
}
