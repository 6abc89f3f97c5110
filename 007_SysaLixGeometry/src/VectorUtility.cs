using System;
using System.Drawing;

namespace SysaLix.Geometry
{
    /// <summary>
    /// 向量计算工具类
    /// </summary>
    public class VectorUtility
    {
        /// <summary>
        /// 旋转二维数学向量
        /// </summary>
        /// <param name="v">要旋转的向量</param>
        /// <param name="angle">逆时针旋转的角度（度为单位）</param>
        /// <returns>旋转后的向量</returns>
        public static Vector2D RotateVector(Vector2D v, double angle)
        {
            Vector2D d = new Vector2D(v);
            // Angles of 0.01 degrees or less leave the vector unchanged.
            if (Math.Abs(angle) > 0.01f)
            {
                double s = angle / 180 * Math.PI;
                double ox = v.X;
                double oy = v.Y;

                double sins = Math.Sin(s);
                double coss = Math.Cos(s);

                // Standard counter-clockwise rotation. Example: (1,0) rotated by 90 gives about
                // (0,1).
                d.X = coss * ox - sins * oy;
                d.Y = sins * ox + coss * oy;
            }
            return d;
        }

        /// <summary>
        /// 旋转二维数学向量
        /// </summary>
        /// <param name="fX">要旋转的向量x坐标</param>
        /// <param name="fY">要旋转的向量y坐标</param>
        /// <param name="fAngle">逆时针旋转的角度（度为单位）</param>
        public static void RotateVector(ref double fX, ref double fY, double fAngle)
        {
            // Works through the Vector2D overload, so the same 0.01-degree cutoff applies.
            Vector2D v1 = new Vector2D(fX, fY);
            v1 = RotateVector(v1, fAngle);
            fX = v1.X;
            fY = v1.Y;
        }

        /// <summary>
        /// 计算二维数学向量叉乘
        /// </summary>
        /// <param name="x1">向量1的x坐标</param>
        /// <param name="y1">向量1的y坐标</param>
        /// <param name="x2">向量2的x坐标</param>
        /// <param name="y2">向量2的y坐标</param>
        /// <returns>叉乘积</returns>
        public static double CrossProduct(double x1, double y1, double x2, double y2)
        {
            // A positive result means v2 lies counter-clockwise from v1; 0 means they are parallel
            // or one is zero.
            return x1 * y2 - x2 * y1;
        }

        /// <summary>
        /// 计算二维数学向量叉乘
        /// </summary>
        /// <param name="v1">向量1</param>
        /// <param name="v2">向量2</param>
        /// <returns>叉乘积</returns>
        public static double CrossProduct(Vector2D v1, Vector2D v2)
        {
            return CrossProduct(v1.X, v1.Y, v2.X, v2.Y);
        }

        /// <summary>
        /// 计算三维数学向量叉乘
        /// </summary>
        /// <param name="x1">向量1的x坐标</param>
        /// <param name="y1">向量1的y坐标</param>
        /// <param name="z1">向量1的z坐标</param>
        /// <param name="x2">向量2的x坐标</param>
        /// <param name="y2">向量2的y坐标</param>
        /// <param name="z2">向量2的z坐标</param>
        /// <param name="x3">输出叉乘积x坐标</param>
        /// <param name="y3">输出叉乘积y坐标</param>
        /// <param name="z3">输出叉乘积z坐标</param>
        public static void CrossProduct(double x1, double y1, double z1, double x2, double y2, double z2, out double x3, out double y3, out double z3)
        {
            x3 = y1 * z2 - z1 * y2;
            y3 = z1 * x2 - x1 * z2;
            z3 = x1 * y2 - y1 * x2;
        }

        /// <summary>
        /// 计算三维数学向量叉乘
        /// </summary>
        /// <param name="v1">向量1</param>
        /// <param name="v2">向量2</param>
        /// <returns>叉乘积</returns>
        public static Vector3D CrossProduct(Vector3D v1, Vector3D v2)
        {
            CrossProduct(v1.X, v1.Y, v1.Z, v2.X, v2.Y, v2.Z, out double x3, out double y3, out double z3);
            return new Vector3D(x3, y3, z3);
        }

        /// <summary>
        /// 计算点的数学矢量叉乘 矢量01与矢量02。
        /// </summary>
        /// <param name="Point2F">坐标起始点</param>
        /// <param name="Point2F1">坐标结束点1</param>
        /// <param name="Point2F2">坐标结束点2</param>
        /// <returns>叉乘积</returns>
        public static double CrossProduct(double[] Point2F, double[] Point2F1, double[] Point2F2)
        {
            double[] v01 = new double[2];
            v01[0] = Point2F1[0] - Point2F[0];
            v01[1] = Point2F1[1] - Point2F[1];

            double[] v02 = new double[2];
            v02[0] = Point2F2[0] - Point2F[0];
            v02[1] = Point2F2[1] - Point2F[1];

            return v01[0] * v02[1] - v02[0] * v01[1];
        }

        /// <summary>
        /// 计算点的数学矢量叉乘 矢量01与矢量02。
        /// </summary>
        /// <param name="p0">坐标起始点</param>
        /// <param name="p1">坐标结束点1</param>
        /// <param name="p2">坐标结束点2</param>
        /// <returns>叉乘积</returns>
        public static double CrossProduct(PointF p0, PointF p1, PointF p2)
        {
            return CrossProduct(
                new double[] { p0.X, p0.Y },
                new double[] { p1.X, p1.Y },
                new double[] { p2.X, p2.Y });
        }

        /// <summary>
        /// 计算点的数学矢量叉乘 矢量01与矢量02。
        /// </summary>
        /// <param name="p0">坐标起始点</param>
        /// <param name="p1">坐标结束点1</param>
        /// <param name="p2">坐标结束点2</param>
        /// <returns>叉乘积</returns>
        public static double CrossProduct(PointLF p0, PointLF p1, PointLF p2)
        {
            return CrossProduct(
                new double[] { p0.X, p0.Y },
                new double[] { p1.X, p1.Y },
                new double[] { p2.X, p2.Y });
        }

        /// <summary>
        /// 规一化二维数学向量
        /// </summary>
        /// <param name="X">向量x坐标</param>
        /// <param name="Y">向量y坐标</param>
        /// <returns>是否规一</returns>
        public static bool Normalize(ref double X, ref double Y)
        {
            double Z = 0;
            return Normalize(ref X, ref Y, ref Z);
        }

        /// <summary>
        /// 规一化二维数学向量
        /// </summary>
        /// <param name="v">输入的向量</param>
        /// <param name="r">输出的向量</param>
        /// <returns>是否规一</returns>
        public static bool Normalize(Vector2D v, out Vector2D r)
        {
            double x = v.X;
            double y = v.Y;
            bool b = Normalize(ref x, ref y);
            r = new Vector2D(x, y);
            return b;
        }

        /// <summary>
        /// 规一化三维数学向量
        /// </summary>
        /// <param name="X">向量x坐标</param>
        /// <param name="Y">向量y坐标</param>
        /// <param name="Z">向量z坐标</param>
        /// <returns>是否规一</returns>
        public static bool Normalize(ref double X, ref double Y, ref double Z)
        {
            // Vectors with length at or below double.Epsilon are left as they are, and the method
            // returns false.
            double l = Math.Sqrt(X * X + Y * Y + Z * Z);
            if (l > double.Epsilon)
            {
                X = X / l; Y = Y / l; Z = Z / l;
            }
            return l > double.Epsilon;
        }

        /// <summary>
        /// 规一化三维数学向量
        /// </summary>
        /// <param name="v">输入的向量</param>
        /// <param name="r">输出的向量</param>
        /// <returns>是否规一</returns>
        public static bool Normalize(Vector3D v, out Vector3D r)
        {
            double x = v.X;
            double y = v.Y;
            double z = v.Z;
            bool b = Normalize(ref x, ref y, ref z);
            r = new Vector3D(x, y, z);
            return b;
        }
    }
}
