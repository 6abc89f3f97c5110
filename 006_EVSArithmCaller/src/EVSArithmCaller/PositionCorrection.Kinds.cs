/*
 * Turns a located reference feature in a grayscale image into a 3x3 correction matrix, held as
 * nine floats, that maps template coordinates onto the current image. Four operators share the
 * PositionCorrection base and its LastError: single-mark matching, two-mark matching, gray-level
 * barycenter, and two-line intersection. The mark and barycenter operators first choose between
 * searching the whole image and searching a cloned ROI sub-bitmap, then call EVSArithm.Instance,
 * and add the ROI origin back when building the matrix. Each matrix starts from identity in
 * afMatrix and is built from translate and rotate steps, using a step matrix and a scratch matrix.
 */
using CommonFunc;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using EVSArithmCaller;

namespace EVSArithmCaller
{
    /// <summary>
    /// 矫正算子基类
    /// </summary>
    public abstract partial class PositionCorrection
    {
    }

    /// <summary>
    /// 圆夹角基准点矫正算子
    /// </summary>
    public class PositionCorrectFindMark : PositionCorrection
    {
        /// <summary>
        /// Internal constructor, so instances of this operator can only be created inside this
        /// assembly.
        /// </summary>
        internal PositionCorrectFindMark() : base() { }

        /// <summary>
        /// 逐点匹配
        /// </summary>
        /// <param name="pcGray">灰度图片</param>
        /// <param name="pcGrayTemplate">模板图片(与模型中定义的char_nums无关)</param>
        /// <param name="pcROI">搜索区域</param>
        /// <param name="pcPos">匹配上的坐标</param>
        /// <returns>返回匹配率</returns>
        public float findMark(Bitmap pcGray, Bitmap pcGrayTemplate, Rectangle pcROI, int nAcc, bool bInverseSensative, ref PointF pcPos)
        {
            float fReliability = 0.0f;

            // Any accuracy below 2 is raised to 2, and the same value is passed twice to
            // EVSArithm.findMark.
            if (nAcc < 2) nAcc = 2;

            // The whole image is searched when the ROI has the image's size (its X and Y are then
            // ignored) or has zero width or height. Any other ROI is cut out as a separate bitmap.
            if(pcROI.Width == pcGray.Width && pcROI.Height == pcGray.Height || pcROI.Width == 0  || pcROI.Height == 0 )
            {
                // A null match result is replaced by a default MatchInfo, so the method returns
                // that object's fields instead of failing.
                var info = EVSArithm.Instance.findMark(pcGray, pcGrayTemplate, nAcc, nAcc, false, false, bInverseSensative) ?? new EVSArithm.MatchInfo();
                pcPos.X = info.OffX;
                pcPos.Y = info.OffY;
                fReliability = info.Reliability;
            }
            else
            {
                // This method does not trim the ROI to the image before cloning, so the rectangle
                // must already lie inside it. The clone is disposed after matching.
                Bitmap pcClone = pcGray.Clone(pcROI, pcGray.PixelFormat);
                var info = EVSArithm.Instance.findMark(pcClone, pcGrayTemplate, nAcc, nAcc, false, false, bInverseSensative) ?? new EVSArithm.MatchInfo();
                // Matching ran on the clone, so the position written to pcPos is relative to the
                // ROI's top-left corner, not to the full image.
                pcPos.X = info.OffX;
                pcPos.Y = info.OffY;
                pcClone.Dispose();
                fReliability = info.Reliability;
            }

            return fReliability;
        }

        /// <summary>
        /// 获取旋转缩放矩阵
        /// </summary>
        public bool getCorrectMatrix(Bitmap pcGray, Bitmap pcGrayTemplate, PointF pcTemplateBasePos, Rectangle pcROI, int nAcc, bool bInverseSensative, ref float[] afMatrix, out float Reliability, bool SmallAngle = false)
        {
            // A ref array of any other length is replaced by a new nine-element array, and the
            // caller receives it. The matrix is reset to identity in both cases.
            if (afMatrix.Length != 9)
            {
                afMatrix = new float[9];
            }

            Matrix.loadIdentityMatrix(afMatrix);

            if (nAcc < 2) nAcc = 2;

            EVSArithm.MatchInfo info = new EVSArithm.MatchInfo();
            if(pcROI.Width == pcGray.Width && pcROI.Height == pcGray.Height || pcROI.Width == 0 || pcROI.Height == 0)
            {
                if (SmallAngle)
                {
                    // SmallAngle selects findMarkWithSmallAngle, and its Angle is used in the
                    // rotation step below. Results from plain findMark only feed the offset-based
                    // translation.
                    info = EVSArithm.Instance.findMarkWithSmallAngle(pcGray, pcGrayTemplate, nAcc, nAcc, false, false, bInverseSensative) ?? new EVSArithm.MatchInfo();
                }
                else
                {
                    info = EVSArithm.Instance.findMark(pcGray, pcGrayTemplate, nAcc, nAcc, false, false, bInverseSensative) ?? new EVSArithm.MatchInfo();
                }

                Reliability = info.Reliability;
            }
            else
            {
                // Trims the ROI so it ends at the image's right and bottom edges before cloning.
                // For example, image width 640, X 600 and Width 100 give Width 40. The trimmed ROI
                // is the one used later for the matrix offsets.
                if (pcROI.Width + pcROI.X > pcGray.Width)
                    pcROI.Width = pcGray.Width - pcROI.X;

                if (pcROI.Height + pcROI.Y > pcGray.Height)
                    pcROI.Height = pcGray.Height - pcROI.Y;

                Bitmap pcClone = pcGray.Clone(pcROI, pcGray.PixelFormat);
                if (SmallAngle)
                {
                    info = EVSArithm.Instance.findMarkWithSmallAngle(pcClone, pcGrayTemplate, nAcc, nAcc, false, false, bInverseSensative) ?? new EVSArithm.MatchInfo();
                }
                else
                {
                    info = EVSArithm.Instance.findMark(pcClone, pcGrayTemplate, nAcc, nAcc, false, false, bInverseSensative) ?? new EVSArithm.MatchInfo();
                }
                pcClone.Dispose();

                Reliability = info.Reliability;
            }

            // The step matrix holds one transform at a time. Each product is written into the
            // scratch matrix and then copied back into afMatrix, because the multiply writes to a
            // separate array.
            var afStepMtx = new float[] { 1, 0, 0, 0,
                                          1, 0, 0, 0,
                                          1 };

            var afTmpMtx = new float[] { 1, 0, 0, 0,
                                         1, 0, 0, 0,
                                         1 };

            Matrix.loadIdentityMatrix(afStepMtx);
            Matrix.loadIdentityMatrix(afTmpMtx);
            if (SmallAngle)
            {
                // The small-angle chain has three steps. First it moves the template base point,
                // placed in image coordinates by adding the ROI origin, to the origin. Then it
                // rotates by the match angle. Last it moves to the matched offset, which is also
                // shifted by the ROI origin.
                Matrix.translationMatrix(
                    -(pcTemplateBasePos.X + pcROI.X),
                    -(pcTemplateBasePos.Y + pcROI.Y),
                    afStepMtx);
                Matrix.multiplyMatrix(afStepMtx, afMatrix, afTmpMtx);
                Matrix.copyMatrix(afTmpMtx, afMatrix);

                Matrix.rotationMatrix(info.Angle, afStepMtx);
                Matrix.multiplyMatrix(afStepMtx, afMatrix, afTmpMtx);
                Matrix.copyMatrix(afTmpMtx, afMatrix);

                Matrix.translationMatrix(info.OffX + pcROI.X, info.OffY + pcROI.Y, afStepMtx);
                Matrix.multiplyMatrix(afStepMtx, afMatrix, afTmpMtx);
                Matrix.copyMatrix(afTmpMtx, afMatrix);
            }
            else
            {
                // The translation-only case shifts by (OffX - baseX, OffY - baseY), using the
                // offset exactly as returned. For example, base (100,50) and offset (110,45) give
                // a shift of (10,-5).
                var x = pcTemplateBasePos.X - info.OffX;
                var y = pcTemplateBasePos.Y - info.OffY;
                Matrix.translationMatrix(-x, -y, afMatrix);
            }

            // Returns true on every path, including when the match result was defaulted.
            // Reliability is the value that shows whether the match succeeded.
            return true;
        }
    }

    /// <summary>
    /// 双基站点支撑圆平面内矫正算子
    /// </summary>
    public class PositionCorrectDoubleFindMark : PositionCorrection
    {
        internal PositionCorrectDoubleFindMark() : base() { }

        /// <summary>
        /// 逐点匹配
        /// </summary>
        /// <param name="pcGray">灰度图片</param>
        /// <param name="pcGrayTemplate">模板图片(与模型中定义的char_nums无关)</param>
        /// <param name="pcROI">搜索区域</param>
        /// <param name="pcPos">匹配上的坐标</param>
        /// <returns>返回匹配率</returns>
        public float findMark(Bitmap pcGray, Bitmap pcGrayTemplate, Rectangle pcROI, int nAcc, bool bInverseSensative, ref PointF pcPos)
        {
            float fReliability = 0.0f;

            if (nAcc < 2) nAcc = 2;

            // Same search as PositionCorrectFindMark.findMark: either the whole image or an
            // untrimmed ROI clone, with the position returned relative to the ROI.
            if (pcROI.Width == pcGray.Width && pcROI.Height == pcGray.Height || pcROI.Width == 0 || pcROI.Height == 0)
            {
                var info = EVSArithm.Instance.findMark(pcGray, pcGrayTemplate, nAcc, nAcc, false, false, bInverseSensative) ?? new EVSArithm.MatchInfo();
                pcPos.X = info.OffX;
                pcPos.Y = info.OffY;
                fReliability = info.Reliability;
            }
            else
            {
                Bitmap pcClone = pcGray.Clone(pcROI, pcGray.PixelFormat);
                var info = EVSArithm.Instance.findMark(pcClone, pcGrayTemplate, nAcc, nAcc, false, false, bInverseSensative) ?? new EVSArithm.MatchInfo();
                pcPos.X = info.OffX;
                pcPos.Y = info.OffY;
                pcClone.Dispose();
                fReliability = info.Reliability;
            }

            return fReliability;
        }

        /// <summary>
        /// 获取旋转缩放矩阵
        /// </summary>
        public bool getCorrectMatrix(
            Bitmap pcGray,
            Bitmap pcGrayTemplate1, PointF pcTemplateBasePos1, Rectangle pcROI1,
            Bitmap pcGrayTemplate2, PointF pcTemplateBasePos2, Rectangle pcROI2,
            int nAcc, bool bInverseSensative, ref float[] afMatrix, out float Reliability1, out float Reliability2)
        {
            if (afMatrix.Length != 9)
            {
                afMatrix = new float[9];
            }

            Matrix.loadIdentityMatrix(afMatrix);

            if (nAcc < 2) nAcc = 2;

            // Position of mark 1, relative to ROI1 whenever a sub-bitmap is searched.
            PointF pcMarkPos1 = new PointF();

            if (pcROI1.Width == pcGray.Width && pcROI1.Height == pcGray.Height || pcROI1.Width == 0 || pcROI1.Height == 0)
            {
                var info = EVSArithm.Instance.findMark(pcGray, pcGrayTemplate1, nAcc, nAcc, false, false, bInverseSensative) ?? new EVSArithm.MatchInfo();
                pcMarkPos1.X = info.OffX;
                pcMarkPos1.Y = info.OffY;

                Reliability1 = info.Reliability;
            }
            else
            {
                // Trims ROI1 at the right and bottom edges, as the single-mark operator does. The
                // trimmed ROI1 is also used below to convert positions to image coordinates.
                if (pcROI1.Width + pcROI1.X > pcGray.Width)
                    pcROI1.Width = pcGray.Width - pcROI1.X;

                if (pcROI1.Height + pcROI1.Y > pcGray.Height)
                    pcROI1.Height = pcGray.Height - pcROI1.Y;

                Bitmap pcClone = pcGray.Clone(pcROI1, pcGray.PixelFormat);
                var info = EVSArithm.Instance.findMark(pcClone, pcGrayTemplate1, nAcc, nAcc, false, false, bInverseSensative) ?? new EVSArithm.MatchInfo();

                pcMarkPos1.X = info.OffX;
                pcMarkPos1.Y = info.OffY;
                pcClone.Dispose();

                Reliability1 = info.Reliability;
            }

            // Mark 2 is found the same way with its own template and ROI, independently of mark 1.
            PointF pcMarkPos2 = new PointF();
            if (pcROI2.Width == pcGray.Width && pcROI2.Height == pcGray.Height || pcROI2.Width == 0 || pcROI2.Height == 0)
            {
                var info = EVSArithm.Instance.findMark(pcGray, pcGrayTemplate2, nAcc, nAcc, false, false, bInverseSensative) ?? new EVSArithm.MatchInfo();
                pcMarkPos2.X = info.OffX;
                pcMarkPos2.Y = info.OffY;

                Reliability2 = info.Reliability;
            }
            else
            {
                if (pcROI2.Width + pcROI2.X > pcGray.Width)
                    pcROI2.Width = pcGray.Width - pcROI2.X;

                if (pcROI2.Height + pcROI2.Y > pcGray.Height)
                    pcROI2.Height = pcGray.Height - pcROI2.Y;

                Bitmap pcClone = pcGray.Clone(pcROI2, pcGray.PixelFormat);
                var info = EVSArithm.Instance.findMark(pcClone, pcGrayTemplate2, nAcc, nAcc, false, false, bInverseSensative) ?? new EVSArithm.MatchInfo();
                pcMarkPos2.X = info.OffX;
                pcMarkPos2.Y = info.OffY;
                pcClone.Dispose();

                Reliability2 = info.Reliability;
            }

            // Vector from template base point 1 to template base point 2 in image coordinates,
            // where each base point has its ROI origin added. For example, bases (10,20) and
            // (210,20) with zero ROI origins give (200,0).
            var tmplxy = new float[] { pcTemplateBasePos2.X + pcROI2.X - (pcTemplateBasePos1.X + pcROI1.X),
                                       pcTemplateBasePos2.Y + pcROI2.Y - (pcTemplateBasePos1.Y + pcROI1.Y) };

            // Vector between the two found marks, also converted by adding each ROI origin. The
            // angle between the two vectors becomes the rotation; any difference in their lengths
            // is not used.
            var xy = new float[] { pcMarkPos2.X + pcROI2.X - (pcMarkPos1.X + pcROI1.X),
                                   pcMarkPos2.Y + pcROI2.Y - (pcMarkPos1.Y + pcROI1.Y) };

            //配准角度
            var angle = Geometry.Angle2D(tmplxy[0], tmplxy[1], xy[0], xy[1]);

            var afStepMtx = new float[] { 1, 0, 0, 0,
                                          1, 0, 0, 0,
                                          1 };

            var afTmpMtx = new float[] { 1, 0, 0, 0,
                                         1, 0, 0, 0,
                                         1 };

            Matrix.loadIdentityMatrix(afStepMtx);
            Matrix.loadIdentityMatrix(afTmpMtx);
            // afMatrix is reset again here, so the chain starts from identity.
            Matrix.loadIdentityMatrix(afMatrix);

            // Moves template base point 1 to the origin, rotates about it by the angle between the
            // vectors, then places it on found mark 1. Mark 2 only contributes to the angle.
            Matrix.translationMatrix(
                -(pcTemplateBasePos1.X + pcROI1.X),
                -(pcTemplateBasePos1.Y + pcROI1.Y),
                afStepMtx);
            Matrix.multiplyMatrix(afStepMtx, afMatrix, afTmpMtx);
            Matrix.copyMatrix(afTmpMtx, afMatrix);



            Matrix.rotationMatrix(angle, afStepMtx);
            Matrix.multiplyMatrix(afStepMtx, afMatrix, afTmpMtx);
            Matrix.copyMatrix(afTmpMtx, afMatrix);

            Matrix.translationMatrix(pcMarkPos1.X + pcROI1.X, pcMarkPos1.Y + pcROI1.Y, afStepMtx);
            Matrix.multiplyMatrix(afStepMtx, afMatrix, afTmpMtx);
            Matrix.copyMatrix(afTmpMtx, afMatrix);

            // Returns true even when a match result was defaulted. The two reliabilities are the
            // values that show whether the matches succeeded.
            return true;
        }

    }

    /// <summary>
    /// 块重心矫正算子
    /// </summary>
    public class PositionCorrectBaryCenter : PositionCorrection
    {
        internal PositionCorrectBaryCenter() : base() { }

        /// <summary>
        /// 计算灰度区域的重心坐标:Sum(Gray*(X,Y))/Sum(Gray)
        /// </summary>
        /// <param name="bInverse">设定是否划定后暗前亮</param>
        public bool getBaryCenter(
            /*[IN]*/ Bitmap pcGray,
            /*[IN]*/ bool bInverse,
            /*[IN]*/ Rectangle pcROI,
            /*[OUT]*/ out PointF pcCenter)
        {
            // ret starts as true and is cleared only when getBarycenter reports failure. In that
            // case EVSArithm's static LastError is copied into this operator.
            var ret = true;
            pcCenter = new PointF();


            if (pcROI.Width == pcGray.Width && pcROI.Height == pcGray.Height || pcROI.Width == 0 || pcROI.Height == 0)
            {
                if (false == EVSArithm.Instance.getBarycenter(pcGray, 20, bInverse, out pcCenter))
                {
                    this.LastError = EVSArithm.LastError;
                    ret = false;
                }
            }
            else
            {
                // The clone is not trimmed to the image, and the returned center is relative to
                // the ROI's top-left corner.
                Bitmap pcClone = pcGray.Clone(pcROI, pcGray.PixelFormat);
                if (false == EVSArithm.Instance.getBarycenter(pcClone, 20, bInverse, out pcCenter))
                {
                    this.LastError = EVSArithm.LastError;
                    ret = false;
                }
                pcClone.Dispose();

            }

            return ret;
        }

        /// <summary>
        /// 根据灰度重心算重心差，来获取仿射矩阵
        /// </summary>
        public bool getCorrectMatrix(Bitmap pcGray, bool bInverse, PointF pcTemplateBaryCenter, Rectangle pcROI, ref float[] afMatrix)
        {
            if (afMatrix.Length != 9)
            {
                afMatrix = new float[9];
            }

            Matrix.loadIdentityMatrix(afMatrix);

            PointF GrayBaryCenter = new PointF();

            if (pcROI.Width == pcGray.Width && pcROI.Height == pcGray.Height || pcROI.Width == 0 || pcROI.Height == 0)
            {
                if (false == EVSArithm.Instance.getBarycenter(pcGray, 20, bInverse, out GrayBaryCenter))
                {
                    this.LastError = EVSArithm.LastError;
                    return false;
                }
            }
            else
            {
                Bitmap pcClone = pcGray.Clone(pcROI, pcGray.PixelFormat);
                if (false == EVSArithm.Instance.getBarycenter(pcClone, 20, bInverse, out GrayBaryCenter))
                {
                    this.LastError = EVSArithm.LastError;
                    // The clone is disposed on the failure path as well before returning, and
                    // afMatrix stays identity.
                    pcClone.Dispose();
                    return false;
                }
                pcClone.Dispose();
            }

            // The shift runs from the found center to the template center, and the matrix
            // translates by its negation (found minus template). For example, template (50,50) and
            // found (53,48) give a shift of (-3,2) and a translation of (3,-2). When an ROI is cut
            // out, the found center is relative to that ROI.
            float xshift = pcTemplateBaryCenter.X - GrayBaryCenter.X;
            float yshift = pcTemplateBaryCenter.Y - GrayBaryCenter.Y;

            var afStepMtx = new float[] { 1, 0, 0, 0,
                                          1, 0, 0, 0,
                                          1 };

            var afTmpMtx = new float[] { 1, 0, 0, 0,
                                         1, 0, 0, 0,
                                         1 };


            Matrix.loadIdentityMatrix(afStepMtx);
            Matrix.loadIdentityMatrix(afTmpMtx);

            Matrix.translationMatrix(-xshift, -yshift, afMatrix);


            return true;
        }
    }

    /// <summary>
    /// 几何矫正算子
    /// </summary>
    public class PositionCorrectGeometry : PositionCorrection
    {
        /// <summary>
        /// 线信息
        /// </summary>
        public struct LineInfo
        {
            /// <summary>
            /// 起始坐标
            /// </summary>
            public PointF start;
            /// <summary>
            /// 结束坐标
            /// </summary>
            public PointF end;
        }


        internal PositionCorrectGeometry() : base() { }

        /// <summary>
        /// 两对线段确定的矫正算子
        /// </summary>
        public bool getCorrectMatrix(
            /*[IN]*/LineInfo pcLine1Tmpl, LineInfo pcLine2Tmpl,
            /*[IN]*/LineInfo pcLine1, LineInfo pcLine2,
            /*[OUT ref]*/ref float[] afMatrix)
        {

            if (afMatrix.Length != 9)
            {
                afMatrix = new float[9];
            }

            Matrix.loadIdentityMatrix(afMatrix);

            //计算角度差

            var vector1Tmpl = new float[] { pcLine1Tmpl.end.X - pcLine1Tmpl.start.X, pcLine1Tmpl.end.Y - pcLine1Tmpl.start.Y };
            var vector1 = new float[] { pcLine1.end.X - pcLine1.start.X, pcLine1.end.Y - pcLine1.start.Y };

            var fAngle = Geometry.Angle2D(vector1Tmpl[0], vector1Tmpl[1], vector1[0], vector1[1]);


            //计算交点差
            //line1 line2
            var lineA = new float[] { pcLine1Tmpl.start.X, pcLine1Tmpl.start.Y };
            // Each line is given by its two endpoints. The template pair's intersection goes into
            // lineI1 and the measured pair's into lineI2.
            var lineB = new float[] { pcLine1Tmpl.end.X, pcLine1Tmpl.end.Y };
            var lineC = new float[] { pcLine2Tmpl.start.X, pcLine2Tmpl.start.Y };
            var lineD = new float[] { pcLine2Tmpl.end.X, pcLine2Tmpl.end.Y };
            var lineI1 = new float[2];
            //图上的
            var lineA1 = new float[] { pcLine1.start.X, pcLine1.start.Y };
            var lineB1 = new float[] { pcLine1.end.X, pcLine1.end.Y };
            var lineC1 = new float[] { pcLine2.start.X, pcLine2.start.Y };
            var lineD1 = new float[] { pcLine2.end.X, pcLine2.end.Y };
            var lineI2 = new float[2];

            // Both intersections must exist. If either call returns false, afMatrix stays
            // identity, LastError is set and the method returns false.
            if (Geometry.getLine2DIntersection(lineA, lineB, lineC, lineD, lineI1) &&
                 Geometry.getLine2DIntersection(lineA1, lineB1, lineC1, lineD1, lineI2))
            {

                var afStepMtx = new float[] { 1, 0, 0, 0,
                                          1, 0, 0, 0,
                                          1 };

                var afTmpMtx = new float[] { 1, 0, 0, 0,
                                         1, 0, 0, 0,
                                         1 };

                Matrix.loadIdentityMatrix(afStepMtx);
                Matrix.loadIdentityMatrix(afTmpMtx);

                // The chain moves the template intersection to the origin, rotates by the line-1
                // angle, then moves to the measured intersection, so the template corner lands on
                // the measured one.
                Matrix.translationMatrix(-lineI1[0], -lineI1[1], afStepMtx);
                Matrix.multiplyMatrix(afStepMtx, afMatrix, afTmpMtx);
                Matrix.copyMatrix(afTmpMtx, afMatrix);

                //旋转角
                Matrix.rotationMatrix(fAngle, afStepMtx);
                Matrix.multiplyMatrix(afStepMtx, afMatrix, afTmpMtx);
                Matrix.copyMatrix(afTmpMtx, afMatrix);

                //回到测量交点
                Matrix.translationMatrix(lineI2[0], lineI2[1], afStepMtx);
                Matrix.multiplyMatrix(afStepMtx, afMatrix, afTmpMtx);
                Matrix.copyMatrix(afTmpMtx, afMatrix);
                return true;
            }
            else
            {
                this.LastError = "交点不存在";
                return false;
            };


        }
    }

}
