/*
 * Holds a 3D vector as three public double fields, built from coordinates or copied component by
 * component from another Vector3D.
 */
namespace SysaLix.Geometry
{
    /// <summary>
    /// 三维数学向量
    /// </summary>
    public struct Vector3D
    {
        public double X;
        public double Y;
        public double Z;

        public Vector3D(double x, double y, double z)
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
        }

        public Vector3D(Vector3D v)
        {
            this.X = v.X;
            this.Y = v.Y;
            this.Z = v.Z;
        }
    }
}
