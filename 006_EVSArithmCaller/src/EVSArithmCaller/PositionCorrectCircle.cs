/*
 * Computes a translation-only correction from the shift between a template circle center and a
 * found circle center. The constructor is internal, so instances come only through
 * PositionCorrection.getInstance.
 */
using System.Drawing;


namespace EVSArithmCaller
{
    /// <summary>
    /// 基于抓圆的配准(无旋转)
    /// </summary>
    public class PositionCorrectCircle : PositionCorrection
    {
        /*
         * 此类无法通过构造函数被外接创建
         * */
        internal PositionCorrectCircle()
            : base()
        {
           
        }

        /// <summary>
        /// 使用圆定位进行位置矫正
        /// </summary>
        /// <param name="pcCircleTmplCenter">模板图片圆心</param>
        /// <param name="pcCircleCenter">目标图片圆心</param>
        /// <param name="afMatrix">输出矫正转换矩阵</param>
        public bool getCorrectMatrix(PointF pcCircleTmplCenter, PointF pcCircleCenter, ref float[] afMatrix)
        {
            // The offset is target minus template: template (100,50) and target (103,48) give
            // (3,-2). That offset goes to indices 6 and 7, so transform moves template points onto
            // the target.
            float offsetX = pcCircleCenter.X - pcCircleTmplCenter.X ;
              float offsetY = pcCircleCenter.Y - pcCircleTmplCenter.Y;

              if (afMatrix.Length != 9)
                  afMatrix = new float[9];

              float[] fMatrix_OUTER_BASE_IMG_TEMPLATE = new float[9] { 1.0f, 0.0f, 0.0f, 0.0f, 1.0f, 0.0f, 0.0f, 0.0f, 1.0f };
              float[] fMatrixTemp = new float[9] { 1.0f, 0.0f, 0.0f, 0.0f, 1.0f, 0.0f, 0.0f, 0.0f, 1.0f };
              Matrix.loadIdentityMatrix(fMatrix_OUTER_BASE_IMG_TEMPLATE);
              Matrix.loadIdentityMatrix(fMatrixTemp);

              Matrix.translationMatrix(offsetX, offsetY, afMatrix);
              return true;
        }
        
        public struct CircleInfo
        {
            public PointF center;
        }
    }
}
