/*
 * Template-matching correction: templates are loaded into EVSArithm under an ID, optionally at
 * reduced resolution, and are later searched for in an image to produce a 3x3 correction matrix.
 * The nAcc level is clamped to 0..3. It divides coordinates by 2^nAcc through right shifts and
 * reduces images through scaleSmallDeg, and results are multiplied back by 2^nAcc. The two
 * concrete operators differ only in the value passed to matchGray8 (-1 or 1) and in whether the
 * template center is scaled by 2^nAcc.
 */
using System.Drawing;
using System.Drawing.Imaging;

namespace EVSArithmCaller
{
    //矫正算子基类
    public abstract class PositionCorrectMatch : PositionCorrection
    {
        #region 匹配矫正算子
        /// <summary>
        /// Implementations write a correction matrix into afMatrix and return whether the match
        /// passed. fMinMatch is read as the threshold and overwritten with the reliability actually
        /// reached.
        /// </summary>
        public abstract bool getCorrectMatrix(int nID, PointF nTemplateCenter, Bitmap pcBmp, float fMaxRot, ref float fMinMatch, Rectangle pcSearchROI, ref float[] afMatrix, int nAcc = 0);

        /// <summary>
        /// Returns the ID given back by EVSArithm.loadTemplate. When nAcc is 1..3, the template and
        /// the ROI polygons are reduced before loading.
        /// </summary>
        public int loadTemplate(int nID, Bitmap pcTemplate, int nBorderContrast, Point[] apcOKROI = null, Point[][] apcNGROI = null, int nAcc = 0)
        {
            if (nAcc < 0)
                nAcc = 0;
            if (nAcc > 3)
                nAcc = 3;
            if (nAcc > 0)
            {
                // Point is a struct, so cloning the outer array gives independent points that can
                // be shifted without changing the caller's. Point[][].Clone copies only the
                // references to the inner arrays, which is why each row is cloned again below.
                Point[] apcOKROIAcc = (Point[])apcOKROI?.Clone();
                Point[][] apcNGROIAcc = (Point[][])apcNGROI?.Clone();

                for (int i = 0; apcOKROIAcc != null && i < apcOKROIAcc.Length; i++)
                {
                    // The right shift divides by 2^nAcc and rounds down. For example, (100,37)
                    // with nAcc 2 becomes (25,9).
                    apcOKROIAcc[i].X = apcOKROI[i].X >> nAcc;
                    apcOKROIAcc[i].Y = apcOKROI[i].Y >> nAcc;
                }
                for (int i = 0; apcNGROIAcc != null && i < apcNGROIAcc.Length; i++)
                    if (null != apcNGROIAcc[i])
                    {
                        apcNGROIAcc[i] = (Point[])apcNGROI[i].Clone();
                        for (int j = 0; j < apcNGROIAcc[i].Length; j++)
                        {
                            apcNGROIAcc[i][j].X = apcNGROI[i][j].X >> nAcc;
                            apcNGROIAcc[i][j].Y = apcNGROI[i][j].Y >> nAcc;
                        }
                    }
                // The template is reduced with the same nAcc as the ROIs, and the reduced copy is
                // disposed after loading.
                Bitmap pcAccTemplate = EVSArithm.Instance.scaleSmallDeg(pcTemplate, nAcc);
                int nTemplateID = EVSArithm.Instance.loadTemplate(nID, pcAccTemplate, nBorderContrast, apcOKROIAcc, apcNGROIAcc);
                pcAccTemplate.Dispose();

                return nTemplateID;
            }
            else
                return EVSArithm.Instance.loadTemplate(nID, pcTemplate, nBorderContrast, apcOKROI, apcNGROI);
        }

        /// <summary>
        /// Reads the points stored for nID and scales them back to full resolution by 2^nAcc. For
        /// example, (25,9) with nAcc 2 becomes (100,36), so bits dropped during loading are not
        /// restored.
        /// </summary>
        public Point[] getCharactors(int nID, int nAcc = 0)
        {
            if (nAcc < 0)
                nAcc = 0;
            if (nAcc > 3)
                nAcc = 3;
            // When nAcc is above 0, the array returned by getCharactors is changed in place.
            Point[] apcCharactors = EVSArithm.Instance.getCharactors(nID);
            if (nAcc > 0)
                for (int i = 0; i < apcCharactors.Length; i++)
                {
                    apcCharactors[i].X <<= nAcc;
                    apcCharactors[i].Y <<= nAcc;
                }
            return apcCharactors;
        }

        #endregion
    }

    //模式匹配粗搜索矫正算子
    public class PositionCorrectMatchBaseShapeAndContent : PositionCorrectMatch
    {
        internal PositionCorrectMatchBaseShapeAndContent() : base() { }

        public override bool getCorrectMatrix(int nID, PointF nTemplateCenter, Bitmap pcBmp, float fMaxRot, ref float fMinMatch, Rectangle pcSearchROI, ref float[] afMatrix, int nAcc = 0)
        {
            if (nAcc < 0)
                nAcc = 0;
            if (nAcc > 3)
                nAcc = 3;
            Bitmap pcBmp8 = pcBmp;
            // Only 24bpp RGB input is converted, and the conversion runs on a clone so the
            // caller's bitmap is not altered. Any other format goes to the matcher unchanged.
            if (pcBmp.PixelFormat == PixelFormat.Format24bppRgb)
            {
                pcBmp8 = (Bitmap)pcBmp.Clone();
                if (!EVSArithm.Instance.DIB2Gray(ref pcBmp8))
                {
                    // If conversion fails, the matrix becomes identity, the clone is disposed and
                    // false is returned.
                    if (afMatrix.Length != 9)
                        afMatrix = new float[9] { 1, 0, 0, 0, 1, 0, 0, 0, 1 };
                    else
                        Matrix.loadIdentityMatrix(afMatrix);
                    LastError = EVSArithm.LastError;
                    pcBmp8.Dispose();
                    return false;
                }
            }
            // At nAcc 1..3 the image is reduced and the search ROI is shifted by the same amount.
            // The full-size gray clone is disposed, but the caller's bitmap never is.
            if (nAcc > 0)
            {
                Bitmap pcAccBmp8 = EVSArithm.Instance.scaleSmallDeg(pcBmp8, nAcc);
                if (pcBmp8 != pcBmp)
                    pcBmp8.Dispose();
                pcBmp8 = pcAccBmp8;
                pcSearchROI = new Rectangle(pcSearchROI.X >> nAcc, pcSearchROI.Y >> nAcc, pcSearchROI.Width >> nAcc, pcSearchROI.Height >> nAcc);
            }

            bool bRetCorrect;
            // The -1 argument is the only difference from the matchGray8 call in
            // PositionCorrectMatchBaseShape, which passes 1.
            EVSArithm.MatchInfo stMatchInfo = EVSArithm.Instance.matchGray8(nID, pcBmp8, fMaxRot, fMinMatch, -1, pcSearchROI);

            if (stMatchInfo != null)
            {   //获取目标坐标信息成功
                // The comparison is strict, so a reliability exactly equal to fMinMatch counts as
                // a failure.
                if (stMatchInfo.Reliability > fMinMatch)
                {   //匹配率大于最低匹配率
                    if (afMatrix.Length != 9)
                        afMatrix = new float[9];
                    var afStepMtx = new float[] { 1, 0, 0, 0, 1, 0, 0, 0, 1 };
                    var afTmpMtx = new float[] { 1, 0, 0, 0, 1, 0, 0, 0, 1 };
                    Matrix.loadIdentityMatrix(afStepMtx);
                    Matrix.loadIdentityMatrix(afTmpMtx);
                    Matrix.loadIdentityMatrix(afMatrix);
                    // Here the template center is used unscaled, then rotated by the match angle.
                    Matrix.translationMatrix(
                        -nTemplateCenter.X,
                        -nTemplateCenter.Y,
                        afStepMtx);
                    Matrix.multiplyMatrix(afStepMtx, afMatrix, afTmpMtx);
                    Matrix.copyMatrix(afTmpMtx, afMatrix);
                    Matrix.rotationMatrix(stMatchInfo.Angle, afStepMtx);
                    Matrix.multiplyMatrix(afStepMtx, afMatrix, afTmpMtx);
                    Matrix.copyMatrix(afTmpMtx, afMatrix);
                    // Match offsets are measured from the center of the reduced image, so half its
                    // size is added and the sum is scaled by 2^nAcc. For example, width 320, OffX
                    // 10 and nAcc 1 give (10 + 160) * 2 = 340.
                    Matrix.translationMatrix((stMatchInfo.OffX + (pcBmp8.Width >> 1)) * (1 << nAcc), (stMatchInfo.OffY + (pcBmp8.Height >> 1)) * (1 << nAcc), afStepMtx);
                    Matrix.multiplyMatrix(afStepMtx, afMatrix, afTmpMtx);
                    Matrix.copyMatrix(afTmpMtx, afMatrix);
                    bRetCorrect = true;
                }
                else
                {   //匹配率小于最低匹配率
                    if (afMatrix.Length != 9)
                        afMatrix = new float[9] { 1, 0, 0, 0, 1, 0, 0, 0, 1 };
                    else
                        Matrix.loadIdentityMatrix(afMatrix);
                    LastError = "匹配失败";
                    bRetCorrect = false;
                }
                // fMinMatch is overwritten with the reliability reached, whether or not the match
                // passed. When stMatchInfo is null, neither fMinMatch nor afMatrix is changed.
                fMinMatch = stMatchInfo.Reliability;
            }
            else
            {   //获取目标坐标信息失败
                LastError = EVSArithm.LastError;
                bRetCorrect = false;
            }

            // Only a bitmap created by this method is disposed; the caller's bitmap is left alone.
            if (pcBmp8 != pcBmp)
                pcBmp8.Dispose();
            return bRetCorrect;
        }
    }

    //模式匹配粗搜索矫正算子
    public class PositionCorrectMatchBaseShape : PositionCorrectMatch
    {
        internal PositionCorrectMatchBaseShape() : base() { }

        public override bool getCorrectMatrix(int nID, PointF nTemplateCenter, Bitmap pcBmp, float fMaxRot, ref float fMinMatch, Rectangle pcSearchROI, ref float[] afMatrix, int nAcc = 0)
        {
            if (nAcc < 0)
                nAcc = 0;
            if (nAcc > 3)
                nAcc = 3;
            Bitmap pcBmp8 = pcBmp;
            if (pcBmp.PixelFormat == PixelFormat.Format24bppRgb)
            {
                pcBmp8 = (Bitmap)pcBmp.Clone();
                if (!EVSArithm.Instance.DIB2Gray(ref pcBmp8))
                {
                    if (afMatrix.Length != 9)
                        afMatrix = new float[9] { 1, 0, 0, 0, 1, 0, 0, 0, 1 };
                    else
                        Matrix.loadIdentityMatrix(afMatrix);
                    LastError = EVSArithm.LastError;
                    pcBmp8.Dispose();
                    return false;
                }
            }
            if (nAcc > 0)
            {
                Bitmap pcAccBmp8 = EVSArithm.Instance.scaleSmallDeg(pcBmp8, nAcc);
                if (pcBmp8 != pcBmp)
                    pcBmp8.Dispose();
                pcBmp8 = pcAccBmp8;
                pcSearchROI = new Rectangle(pcSearchROI.X >> nAcc, pcSearchROI.Y >> nAcc, pcSearchROI.Width >> nAcc, pcSearchROI.Height >> nAcc);
            }
            bool bRetCorrect;
            // Same flow as PositionCorrectMatchBaseShapeAndContent, except that this call passes 1
            // to matchGray8.
            EVSArithm.MatchInfo stMatchInfo = EVSArithm.Instance.matchGray8(nID, pcBmp8, fMaxRot, fMinMatch, 1, pcSearchROI);

            if (stMatchInfo != null)
            {
                if (stMatchInfo.Reliability > fMinMatch)
                {   //匹配率大于最低匹配率
                    if (afMatrix.Length != 9)
                        afMatrix = new float[9];
                    var afStepMtx = new float[] { 1, 0, 0, 0, 1, 0, 0, 0, 1 };
                    var afTmpMtx = new float[] { 1, 0, 0, 0, 1, 0, 0, 0, 1 };
                    Matrix.loadIdentityMatrix(afStepMtx);
                    Matrix.loadIdentityMatrix(afTmpMtx);
                    Matrix.loadIdentityMatrix(afMatrix);
                    // Unlike the shape-and-content operator, this one multiplies the template
                    // center by 2^nAcc, so the center is expected in reduced-resolution
                    // coordinates.
                    Matrix.translationMatrix(
                        -nTemplateCenter.X * (1 << nAcc),
                        -nTemplateCenter.Y * (1 << nAcc),
                        afStepMtx);
                    Matrix.multiplyMatrix(afStepMtx, afMatrix, afTmpMtx);
                    Matrix.copyMatrix(afTmpMtx, afMatrix);
                    Matrix.rotationMatrix(stMatchInfo.Angle, afStepMtx);
                    Matrix.multiplyMatrix(afStepMtx, afMatrix, afTmpMtx);
                    Matrix.copyMatrix(afTmpMtx, afMatrix);
                    Matrix.translationMatrix((stMatchInfo.OffX + (pcBmp8.Width >> 1)) * (1 << nAcc), (stMatchInfo.OffY + (pcBmp8.Height >> 1)) * (1 << nAcc), afStepMtx);
                    Matrix.multiplyMatrix(afStepMtx, afMatrix, afTmpMtx);
                    Matrix.copyMatrix(afTmpMtx, afMatrix);
                    bRetCorrect = true;
                }
                else
                {   //匹配率小于最低匹配率
                    if (afMatrix.Length != 9)
                        afMatrix = new float[9] { 1, 0, 0, 0, 1, 0, 0, 0, 1 };
                    else
                        Matrix.loadIdentityMatrix(afMatrix);
                    LastError = "匹配失败";
                    bRetCorrect = false;
                }
                // Overwritten with the reliability reached whether the match passed or not. On a
                // null match, afMatrix is left as the caller passed it.
                fMinMatch = stMatchInfo.Reliability;
            }
            else
            {   //获取目标坐标信息失败
                bRetCorrect = false;
                LastError = EVSArithm.LastError;
            }
            if (pcBmp8 != pcBmp)
                pcBmp8.Dispose();
            return bRetCorrect;
        }
    }
}
