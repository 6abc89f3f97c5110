/*
 * Computes angles in degrees: the direction angles of one 3D vector, and the angle between two
 * vectors. The six-coordinate GetAngle4Vector is the core and returns an unsigned angle from the
 * dot product. The 2D, Vector2D, Vector3D and line overloads all lead into it, and the 2D path
 * adds a sign from VectorUtility.CrossProduct. GetAngle4Lines first normalizes its inputs with
 * VectorUtility.Normalize.
 */
using System;
using System.Drawing;

namespace SysaLix.Geometry
{
    /// <summary>
    /// 角度计算工具类
    /// </summary>
    public class AngleUtility
    {
        /// <summary>
        /// 获得给定向量的水平角和垂直角
        /// </summary>
        /// <param name="X">向量x坐标</param>
        /// <param name="Y">向量y坐标</param>
        /// <param name="Z">向量z坐标</param>
        /// <param name="AngleH">水平角（度为单位）</param>
        /// <param name="AngleV">垂直角（度为单位）</param>
        public static void GetAngle4Vector(double X, double Y, double Z, out double AngleH, out double AngleV)
        {
            // The length only feeds the vertical angle; a zero vector gives AngleV 0 instead of a
            // division by zero.
            double fVectorLength = Math.Sqrt(X * X + Y * Y + Z * Z);
            if (fVectorLength < double.Epsilon)
            {
                AngleV = 0.0f;
            }
            else
            {
                // Asin of Y over the length gives an elevation in [-90, 90] degrees, e.g. (0,1,0)
                // gives 90 and (1,1,0) gives 45.
                AngleV = Math.Asin(Y / fVectorLength) * (180.0 / Math.PI);
            }

            // The horizontal angle is measured from +Z toward +X. When Z is about zero, atan(X/Z)
            // cannot be used, so the sign of X picks 90 or 270 degrees, held in radians until the
            // conversion below. A zero vector takes the X >= 0 branch and gets 90.
            if (Math.Abs(Z) < double.Epsilon)
            {
                if (X >= 0)
                {
                    AngleH = Math.PI / 2.0;
                }
                else
                {
                    AngleH = 3.0 * Math.PI / 2.0;
                }
            }
            else
            {
                // Atan covers only (-90, 90) degrees, so adding π for Z < 0 moves the angle to the
                // back half. Example X=1, Z=-1: atan(-1) = -π/4, plus π gives 3π/4, which is 135
                // degrees.
                AngleH = Math.Atan(X / Z);
                if (Z < 0)
                {
                    AngleH = AngleH + Math.PI;
                }
            }

            AngleH = AngleH * (180.0 / Math.PI);
            // Wraps the result into [0, 360). Example X=-1, Z=1: atan gives -45 degrees, and one
            // pass adds 360 to give 315.
            while (AngleH < 0.0f)
            {
                AngleH = AngleH + 360.0f;
            }

            while (AngleH >= 360.0f)
            {
                AngleH = AngleH - 360.0f;
            }
        }

        /// <summary>
        /// 获得给定两个二维向量之间的夹角
        /// </summary>
        /// <param name="x1">向量1的x坐标</param>
        /// <param name="y1">向量1的y坐标</param>
        /// <param name="x2">向量2的x坐标</param>
        /// <param name="y2">向量2的y坐标</param>
        /// <returns>夹角（度为单位）</returns>
        public static double GetAngle4Vector(double x1, double y1, double x2, double y2)
        {
            // The 3D form with z=0 gives an unsigned angle in [0, 180]. The cross-product sign
            // then marks direction: it is negative when v2 is clockwise from v1. For v1=(1,0),
            // v2=(0,-1) the cross product is -1 and the result is -90, so the range is [-180,
            // 180].
            double angle = GetAngle4Vector(x1, y1, 0, x2, y2, 0);
            if (VectorUtility.CrossProduct(x1, y1, x2, y2) < 0)
            {
                angle = -angle;
            }
            return angle;
        }

        /// <summary>
        /// 获得给定两个二维向量之间的夹角
        /// </summary>
        /// <param name="v1">向量1</param>
        /// <param name="v2">向量2</param>
        /// <returns>夹角（度为单位）</returns>
        public static double GetAngle4Vector(Vector2D v1, Vector2D v2)
        {
            return GetAngle4Vector(v1.X, v1.Y, v2.X, v2.Y);
        }

        /// <summary>
        /// 获得给定两个三维向量之间的夹角
        /// </summary>
        /// <param name="x1">向量1的x坐标</param>
        /// <param name="y1">向量1的y坐标</param>
        /// <param name="z1">向量1的z坐标</param>
        /// <param name="x2">向量2的x坐标</param>
        /// <param name="y2">向量2的y坐标</param>
        /// <param name="z2">向量2的z坐标</param>
        /// <returns>夹角（度为单位）</returns>
        public static double GetAngle4Vector(double x1, double y1, double z1, double x2, double y2, double z2)
        {
            double dot = x1 * x2 + y1 * y2 + z1 * z2;
            double mod1 = Math.Sqrt(x1 * x1 + y1 * y1 + z1 * z1);
            double mod2 = Math.Sqrt(x2 * x2 + y2 * y2 + z2 * z2);
            // If either vector is about zero length the angle is undefined, and 0 is returned
            // instead of dividing by zero.
            if (Math.Abs(mod1) < double.Epsilon || Math.Abs(mod2) < double.Epsilon)
            {
                return 0;
            }
            double r = dot / (mod1 * mod2);
            // Rounding can push the cosine slightly outside [-1, 1], where Math.Acos returns NaN.
            // Clamping keeps parallel and opposite vectors at exactly 0 and 180.
            if (r > 1)
            {
                r = 1;
            }
            if (r < -1)
            {
                r = -1;
            }
            return Math.Acos(r) * 180 / Math.PI;
        }

        /// <summary>
        /// 获得给定两个三维向量之间的夹角
        /// </summary>
        /// <param name="v1">向量1</param>
        /// <param name="v2">向量2</param>
        /// <returns>夹角（度为单位）</returns>
        public static double GetAngle4Vector(Vector3D v1, Vector3D v2)
        {
            return GetAngle4Vector(v1.X, v1.Y, v1.Z, v2.X, v2.Y, v2.Z);
        }
        /// <summary>
        /// 获得给定两条直线之间的夹角，起点坐标由线段终点坐标计算得到
        /// </summary>
        /// <param name="x1">直线1起点x坐标</param>
        /// <param name="y1">直线1起点y坐标</param>
        /// <param name="x2">直线2起点x坐标</param>
        /// <param name="y2">直线2起点y坐标</param>
        /// <returns>夹角（度为单位）</returns>
        public static double GetAngle4Lines(double x1, double y1, double x2, double y2)
        {
            // Each coordinate pair is treated as a direction vector from the origin. Copies are
            // normalized, so the caller's values stay untouched. Normalize leaves a zero vector as
            // it is, and the angle call then returns 0 for it.
            double x1_1 = x1;
            double y1_1 = y1;
            double x2_2 = x2;
            double y2_2 = y2;

            VectorUtility.Normalize(ref x1_1, ref y1_1);
            VectorUtility.Normalize(ref x2_2, ref y2_2);

            return AngleUtility.GetAngle4Vector(x1_1, y1_1, x2_2, y2_2);
        }

        /// <summary>
        /// 获得给定两条直线之间的夹角，起点坐标由线段终点坐标计算得到
        /// </summary>
        /// <param name="lineStart">直线1起点坐标</param>
        /// <param name="lineEnd">直线2起点坐标</param>
        /// <returns>夹角（度为单位）</returns>
        public static double GetAngle4Lines(PointF lineStart, PointF lineEnd)
        {
            return GetAngle4Lines(
                (double)lineStart.X,
                (double)lineStart.Y,
                (double)lineEnd.X,
                (double)lineEnd.Y);
        }

        /// <summary>
        /// 获得给定两条直线之间的夹角，起点坐标由线段终点坐标计算得到
        /// </summary>
        /// <param name="lineStart">直线1起点坐标</param>
        /// <param name="lineEnd">直线2起点坐标</param>
        /// <returns>夹角（度为单位）</returns>
        public static double GetAngle4Lines(PointLF lineStart, PointLF lineEnd)
        {
            return GetAngle4Lines(
                lineStart.X,
                lineStart.Y,
                lineEnd.X,
                lineEnd.Y);
        }
    }
}
