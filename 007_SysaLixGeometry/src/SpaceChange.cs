namespace SysaLix.Geometry
{
    /// <summary>
    /// Maps points from frame A to frame B. Each frame is given by a base point and two points
    /// whose offsets from it act as the X and Y axis vectors.
    /// </summary>
    public class SpaceChange
    {
        public struct SpaceCoordInfo
        {
            public PointLF BasePoint;
            public PointLF PointX;
            public PointLF PointY;

            /// <summary>
            /// The two axis points need not be at unit distance or at right angles to the base
            /// point; the transform scales and skews to match them.
            /// </summary>
            public SpaceCoordInfo(PointLF BasePoint, PointLF PointX, PointLF PointY)
            {
                this.BasePoint = BasePoint;
                this.PointX = PointX;
                this.PointY = PointY;
            }
        }

        /// <summary>
        /// 仿射矩阵
        /// </summary>
        public struct Matrix
        {
            public double a;
            public double b;
            public double c;
            public double d;
            public double e;
            public double f;
            public double g;
            public double h;
            public double i;
            public double j;
            public double k;
            public double l;
        }

        /// <summary>
        /// 根据两组空间坐标，获取空间转换矩阵
        /// </summary>
        /// <param name="A">原空间坐标</param>
        /// <param name="B">新空间坐标</param>
        /// <returns>转换矩阵</returns>
        public static Matrix SpaceA2SpaceB(SpaceCoordInfo A, SpaceCoordInfo B)
        {
            // Field layout of M: a,b hold A's origin; c..f hold the inverse of A's axis matrix;
            // g..j hold B's axis vectors; k,l hold B's origin.
            Matrix M = new Matrix();
			double[] AX = { A.PointX.X - A.BasePoint.X, A.PointX.Y - A.BasePoint.Y };
			double[] AY = { A.PointY.X - A.BasePoint.X, A.PointY.Y - A.BasePoint.Y };
			double[] BX = { B.PointX.X - B.BasePoint.X, B.PointX.Y - B.BasePoint.Y };
			double[] BY = { B.PointY.X - B.BasePoint.X, B.PointY.Y - B.BasePoint.Y };

			double a0 = AX[0];
			double a1 = AX[1];
			double a2 = AY[0];
			double a3 = AY[1];

			// Reciprocal of the determinant of A's axis vectors. If they are parallel or zero this
			// is infinite and every transformed point becomes NaN or infinity. Example: AX=(2,0),
			// AY=(0,1) gives dInvDet = 0.5.
			double dInvDet = 1 / (a0 * a3 - a2 * a1);

			// Inverse of [[a0,a2],[a1,a3]] is dInvDet*[[a3,-a2],[-a1,a0]]; M.c..M.f below hold that
			// inverse.
			M.a = A.BasePoint.X;
			M.b = A.BasePoint.Y;
			M.c = a3 * dInvDet;
			M.d = -a2 * dInvDet;
			M.e = -a1 * dInvDet;
			M.f = a0 * dInvDet;
			M.g = BX[0];
			M.h = BX[1];
			M.i = BY[0];
			M.j = BY[1];
			M.k = B.BasePoint.X;
			M.l = B.BasePoint.Y;
            return M;
        }

        /// <summary>
        /// 使用仿射矩阵转换点坐标
        /// </summary>
        /// <param name="p">点坐标</param>
        /// <param name="M">仿射矩阵</param>
        public static void transformPoint(ref PointLF p, Matrix M)
        {
			// Order matters: subtract A's origin, express the offset in A's axes, rebuild it from
			// B's axes, then add B's origin.
			double[] p0 = { p.X - M.a, p.Y - M.b };
			// Example with A axes (2,0),(0,1) at origin: the point (4,3) gives axis coordinates
			// p1=2, p2=3.
			double p1 = M.c * p0[0] + M.d * p0[1];
			double p2 = M.e * p0[0] + M.f * p0[1];
			double[] p3 = { M.g * p1 + M.i * p2, M.h * p1 + M.j * p2 };

            // The point is changed in place through ref; the caller's value is overwritten.
            p.X = p3[0] + M.k;
            p.Y = p3[1] + M.l;
        }
    }
}
