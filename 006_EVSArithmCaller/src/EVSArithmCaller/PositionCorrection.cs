/*
 * Serves as the base for position-correction algorithms: it defines the algorithm kinds, keeps one
 * lazily created shared instance per kind, and supplies static helpers that build and apply 3x3
 * transforms through Matrix. Callers get a subclass object from getInstance, produce a
 * nine-element matrix with a subclass or with the static getCorrectMatrix, and map coordinates
 * with transform. The display name for each kind comes from a fixed table.
 */
using System.Collections.Generic;
using System.Drawing;

namespace EVSArithmCaller
{
    public abstract partial class PositionCorrection
    {
        /// <summary>
        /// The numeric values are explicit, and each one selects a concrete class in getInstance.
        /// </summary>
        public enum ArithmType
        {
            AT_SHAPE_CONTENT = 0,   // 基于图像轮廓和内容的配准
            AT_SHAPE = 1,   // 基于图像轮廓的配准
            AT_GRASP_DUAL_BORDER = 2,//交叉边界配准
            AT_POINT_BARYCENTER = 3, // 重心配准(无旋转)
            AT_FINDMARK = 4,    // 基于标记配准(无旋转)
            AT_GRASP_SINGLE_BORDER = 5,   // 单边界配准 
            AT_GRASP_CIRCLE = 6, //基于抓圆的配准
            AT_DOUBLE_FINDMARK=7//基于双标记配准
        };
              
        /// <summary>
        /// Protected, so only subclasses construct instances; LastError starts as an empty string.
        /// </summary>
        protected PositionCorrection()
        {
            LastError = "";
        }
        public string LastError { get; set; }
        
        //获得矫正的旋转角度和平移以计算转换矩阵
        public static void getCorrectMatrix( PointF BaseRefPoint, PointF Offset, float Angle, ref float[] afMatrix)
        {
            // afMatrix must be non-null. Any length other than nine is replaced by a new array,
            // which the ref parameter hands back to the caller.
            if (afMatrix.Length != 9)
                afMatrix = new float[9];

            float[] fMatrix_OUTER_BASE_IMG_TEMPLATE = new float[9] { 1.0f, 0.0f, 0.0f, 0.0f, 1.0f, 0.0f, 0.0f, 0.0f, 1.0f };
            float[] fMatrixTemp = new float[9] { 1.0f, 0.0f, 0.0f, 0.0f, 1.0f, 0.0f, 0.0f, 0.0f, 1.0f };
            Matrix.loadIdentityMatrix(fMatrix_OUTER_BASE_IMG_TEMPLATE);
            Matrix.loadIdentityMatrix(fMatrixTemp);
            // Starting from identity, each step left-multiplies a new transform into a temporary
            // and copies it back, because multiplyMatrix cannot write into one of its own inputs.
            Matrix.loadIdentityMatrix(afMatrix);
            // The steps build T(Offset+Base)·R(Angle)·T(-Base), so points are rotated about
            // BaseRefPoint and then shifted by Offset. With Base (10,0), Offset (5,5) and Angle
            // 90, the point (20,0) goes to (10,0), rotates to about (0,10) and lands near (15,15).
            Matrix.translationMatrix(-BaseRefPoint.X, -BaseRefPoint.Y, fMatrix_OUTER_BASE_IMG_TEMPLATE);
            Matrix.multiplyMatrix(fMatrix_OUTER_BASE_IMG_TEMPLATE, afMatrix, fMatrixTemp);
            Matrix.copyMatrix(fMatrixTemp, afMatrix);

            Matrix.rotationMatrix(Angle, fMatrix_OUTER_BASE_IMG_TEMPLATE);
            Matrix.multiplyMatrix(fMatrix_OUTER_BASE_IMG_TEMPLATE, afMatrix, fMatrixTemp);
            Matrix.copyMatrix(fMatrixTemp, afMatrix);

            Matrix.translationMatrix(Offset.X + BaseRefPoint.X, Offset.Y + BaseRefPoint.Y, fMatrix_OUTER_BASE_IMG_TEMPLATE);
            Matrix.multiplyMatrix(fMatrix_OUTER_BASE_IMG_TEMPLATE, afMatrix, fMatrixTemp);
            Matrix.copyMatrix(fMatrixTemp, afMatrix);

        }


        /// <summary>
        /// Display names per kind; getArithmName returns an empty string for any kind missing from
        /// this table.
        /// </summary>
        static private Dictionary<ArithmType, string> s_mapArithmName = new Dictionary<ArithmType, string>()
        {
            { ArithmType.AT_SHAPE, "轮廓" }, { ArithmType.AT_SHAPE_CONTENT, "轮廓和内容" },{ ArithmType.AT_GRASP_DUAL_BORDER, "交叉边界配准" },
            { ArithmType.AT_POINT_BARYCENTER, "重心配准(无旋转)" }, { ArithmType.AT_FINDMARK, "基于标记配准(无旋转)" },{ ArithmType.AT_GRASP_SINGLE_BORDER, "基于单边界配准(单方向)" },{ ArithmType.AT_GRASP_CIRCLE, "基于抓圆的配准(无旋转)" }, { ArithmType.AT_DOUBLE_FINDMARK, "基于双标记配准" }
        };

        /// <summary>
        /// One shared instance per kind, created on first request and reused by every later caller.
        /// </summary>
        static private Dictionary<ArithmType, PositionCorrection> s_mapArithm = new Dictionary<ArithmType, PositionCorrection>();
        static public string getArithmName(ArithmType enumType)
        {
            if (s_mapArithmName.ContainsKey(enumType)) return s_mapArithmName[enumType];
            return "";
        }

        static private object s_pcLocker = new object();
        /// <summary>
        /// Every case repeats the same double-checked pattern: test without the lock, take
        /// s_pcLocker, test again, then add, so only one object is ever stored per kind. A value
        /// not named in the switch falls through and returns null.
        /// </summary>
        static public PositionCorrection getInstance(ArithmType enumType)
        {
            PositionCorrection pc = null;
            switch (enumType)
            {
                case ArithmType.AT_SHAPE_CONTENT:
                    if (!s_mapArithm.ContainsKey(enumType))
                    {
                        lock (s_pcLocker)
                        {
                            if (!s_mapArithm.ContainsKey(enumType))
                                s_mapArithm.Add(enumType, new PositionCorrectMatchBaseShapeAndContent());
                        }
                    }
                    pc = s_mapArithm[enumType];
                    break;
                case ArithmType.AT_SHAPE:
                    if (!s_mapArithm.ContainsKey(enumType))
                    {
                        lock (s_pcLocker)
                        {
                            if (!s_mapArithm.ContainsKey(enumType))
                                s_mapArithm.Add(enumType, new PositionCorrectMatchBaseShape());
                        }
                    }
                    pc = s_mapArithm[enumType];
                    break;
                case ArithmType.AT_GRASP_DUAL_BORDER:
                    if (!s_mapArithm.ContainsKey(enumType))
                    {
                        lock (s_pcLocker)
                        {
                            if (!s_mapArithm.ContainsKey(enumType))
                                s_mapArithm.Add(enumType, new PositionCorrectGeometry());
                        }
                    }
                    pc = s_mapArithm[enumType];
                    break;
                case ArithmType.AT_POINT_BARYCENTER:
                    if (!s_mapArithm.ContainsKey(enumType))
                    {
                        lock (s_pcLocker)
                        {
                            if (!s_mapArithm.ContainsKey(enumType))
                                s_mapArithm.Add(enumType, new PositionCorrectBaryCenter());
                        }
                    }
                    pc = s_mapArithm[enumType];
                    break;
                case ArithmType.AT_FINDMARK:
                    if (!s_mapArithm.ContainsKey(enumType))
                    {
                        lock (s_pcLocker)
                        {
                            if (!s_mapArithm.ContainsKey(enumType))
                                s_mapArithm.Add(enumType, new PositionCorrectFindMark());
                        }
                    }
                    pc = s_mapArithm[enumType];
                    break;
                case ArithmType.AT_GRASP_SINGLE_BORDER:
                    if (!s_mapArithm.ContainsKey(enumType))
                    {
                        lock (s_pcLocker)
                        {
                            if (!s_mapArithm.ContainsKey(enumType))
                                s_mapArithm.Add(enumType, new PositionCorrectSingleBorder());
                        }
                    }
                    pc = s_mapArithm[enumType];
                    break;
                case ArithmType.AT_GRASP_CIRCLE:
                    if (!s_mapArithm.ContainsKey(enumType))
                    {
                        lock (s_pcLocker)
                        {
                            if (!s_mapArithm.ContainsKey(enumType))
                                s_mapArithm.Add(enumType, new PositionCorrectCircle());
                        }
                    }
                    pc = s_mapArithm[enumType];
                    break;
                case ArithmType.AT_DOUBLE_FINDMARK:
                    if (!s_mapArithm.ContainsKey(enumType))
                    {
                        lock (s_pcLocker)
                        {
                            if (!s_mapArithm.ContainsKey(enumType))
                                s_mapArithm.Add(enumType, new PositionCorrectDoubleFindMark());
                        }
                    }
                    pc = s_mapArithm[enumType];
                    break;
            }
            return pc;
        }

        /// <summary>
        /// Applies the matrix to one point in place using the column-major layout: x' = m0·x + m3·y
        /// + m6 and y' = m1·x + m4·y + m7, with the bottom row ignored. A translation with 3 and -2
        /// at indices 6 and 7 maps (10,10) to (13,8).
        /// </summary>
        public static void transform(float[] afMatrix, ref float fX, ref float fY)
        {
            float dX = afMatrix[0] * fX + afMatrix[3] * fY + afMatrix[6];
            float dY = afMatrix[1] * fX + afMatrix[4] * fY + afMatrix[7];
            fX = dX;
            fY = dY;
        }     
    }

    
}
