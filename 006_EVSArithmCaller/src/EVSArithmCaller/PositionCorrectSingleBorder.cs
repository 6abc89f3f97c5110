/*
 * Computes a translation-only correction from one border line by aligning the midpoint of the
 * template line with the midpoint of the found line. The lines' directions are not used, so any
 * rotation between them is ignored. The constructor is internal, so instances come from
 * PositionCorrection.getInstance.
 */
using System.Drawing;

namespace EVSArithmCaller
{
    /// <summary>
    /// 基于单边界配准
    /// </summary>
    public class PositionCorrectSingleBorder : PositionCorrection
    {
        internal PositionCorrectSingleBorder()
            : base()
        {
          
        }

        /// <summary>
        /// 通过线的起止点计算矫正数据
        /// </summary>
        /// <param name="pcLineTmpl">模板图的线</param>
        /// <param name="pcLine">实际图的线</param>
        /// <param name="afMatrix">返回的矫正变换矩阵</param>
        /// <returns>true：成功</returns>
        public bool getCorrectMatrix(LineInfo pcLineTmpl, LineInfo pcLine, ref float[] afMatrix)
        {
            float[] afMidTmpl = new float[2];
            float[] afMid = new float[2];

            // Each midpoint is the average of start and end: template (0,0)-(10,0) gives (5,0) and
            // found (2,3)-(12,5) gives (7,4), so the offset below is (2,4).
            afMidTmpl[0] = (pcLineTmpl.end.X + pcLineTmpl.start.X) / 2;
            afMidTmpl[1] = (pcLineTmpl.end.Y + pcLineTmpl.start.Y) / 2;
            afMid[0] = (pcLine.end.X + pcLine.start.X) / 2;
            afMid[1] = (pcLine.end.Y + pcLine.start.Y) / 2;


            float offsetX = afMid[0] - afMidTmpl[0];
            float offsetY = afMid[1] - afMidTmpl[1];

            if (afMatrix.Length != 9)
                afMatrix = new float[9];

            float[] fMatrix_OUTER_BASE_IMG_TEMPLATE = new float[9] { 1.0f, 0.0f, 0.0f, 0.0f, 1.0f, 0.0f, 0.0f, 0.0f, 1.0f };
            float[] fMatrixTemp = new float[9] { 1.0f, 0.0f, 0.0f, 0.0f, 1.0f, 0.0f, 0.0f, 0.0f, 1.0f };
            Matrix.loadIdentityMatrix(fMatrix_OUTER_BASE_IMG_TEMPLATE);
            Matrix.loadIdentityMatrix(fMatrixTemp);

            Matrix.translationMatrix(offsetX, offsetY, afMatrix);

            return true;
        }
        
        public struct LineInfo
        {
            public PointF start;
            public PointF end;
        }
    }
}
