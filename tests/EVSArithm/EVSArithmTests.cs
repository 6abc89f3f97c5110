/*
 * Tests the managed wrappers of the vision library against a native side that finds nothing. Calls
 * on supported images succeed with empty, zero or -1 results, while a wrong format, size or mask
 * fails and leaves its message in LastError. Inputs are built in memory from two helpers: a blank
 * 8-bit gray bitmap, and a 32-bit ARGB one that gray-only calls reject. Shared Ok and Ng polygons
 * serve as ROI arguments. RunMain drives the library's own entry point on a temporary PNG and
 * captures what it prints, and the last test checks exact numbers for matrices, geometry and ROI
 * shapes in managed code alone.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using CommonFunc;
using EVSArithmCaller;
using Xunit;

namespace Tests.Vision
{
    // Part 006 through the plain EVSArithm.dll stand-in (it finds nothing): each job answers
    // through its own managed code: format checks, ROI packing, result parsing.
    public class EVSArithmTests
    {
        /// <summary>
        /// One shared instance serves every test; LastError is static and holds the message of the
        /// last failure.
        /// </summary>
        static readonly EVSArithm A = EVSArithm.Instance;
        /// <summary>
        /// Ok is one four-point polygon and Ng a list holding one triangle; the ROI-taking calls
        /// receive them together.
        /// </summary>
        static readonly Point[] Ok = { new Point(1, 1), new Point(30, 1), new Point(30, 30), new Point(1, 30) };
        static readonly Point[][] Ng = { new[] { new Point(5, 5), new Point(9, 5), new Point(9, 9) } };

        /// <summary>
        /// A blank 24-bit bitmap converted to 8-bit indexed gray by DIB2Gray.
        /// </summary>
        static Bitmap Gray(int w = 40, int h = 40) => A.DIB2Gray(new Bitmap(w, h, PixelFormat.Format24bppRgb));
        static Bitmap Argb() => new Bitmap(40, 40, PixelFormat.Format32bppArgb);

        static string RunMain(Bitmap image)
        {
            // The image goes through a temporary PNG because the entry point takes a file path.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            TextWriter old = Console.Out;
            var sw = new StringWriter();
            try
            {
                image.Save(path, ImageFormat.Png);
                // Console output is captured so the printed result can be checked; finally
                // restores the console and deletes the file even when the entry point throws.
                Console.SetOut(sw);
                typeof(EVSArithm).Assembly.EntryPoint.Invoke(null, new object[] { new[] { path } });
            }
            finally { Console.SetOut(old); File.Delete(path); }
            return sw.ToString();
        }

        [Fact]
        public void TestEntry_PrintsFlawCountForColourAndGrayImages_AndLastErrorOtherwise()
        {
            Assert.StartsWith("Flaws: 0", RunMain(new Bitmap(320, 320, PixelFormat.Format24bppRgb)));
            Assert.StartsWith("Flaws: 0", RunMain(Gray(320, 320)));
            // For a 32-bit image the entry point prints the format error instead of a flaw count.
            Assert.StartsWith("图片必须为8位或24位", RunMain(Argb()));
        }

        [Fact]
        public void ImageHandling_ConvertsCopiesAndCutsOnlySupportedFormats()
        {
            Bitmap g = Gray();
            Assert.Equal(PixelFormat.Format8bppIndexed, g.PixelFormat);
            // Palette entry i is the gray (i, i, i), so a gray byte reads back through GetPixel as
            // R = G = B = that byte.
            Assert.Equal(Color.FromArgb(200, 200, 200).ToArgb(), g.Palette.Entries[200].ToArgb());
            Assert.Null(A.DIB2Gray(Argb()));

            // copyBmp goes through ntdll memcpy, mapped to the C library.
            BitmapData d = g.LockBits(new Rectangle(0, 0, 40, 40), ImageLockMode.WriteOnly, g.PixelFormat);
            // Writes 123 at row 3, column 7, addressed through Stride; the copy's GetPixel(7, 3)
            // reads it back through the gray palette as R = 123.
            Marshal.WriteByte(d.Scan0, d.Stride * 3 + 7, 123);
            g.UnlockBits(d);
            Assert.Equal(123, EVSArithm.copyBmp(g).GetPixel(7, 3).R);

            Bitmap sub = null;
            // getSub takes x, y, width, height; the overload with an angle of 30 still gives the
            // requested 8 x 6.
            Assert.True(A.getSub(g, 2, 3, 10, 12, ref sub));
            Assert.Equal(new Size(10, 12), sub.Size);
            Assert.True(A.getSub(g, 20, 20, 8, 6, 30f, ref sub));
            Assert.Equal(new Size(8, 6), sub.Size);
            Assert.False(A.getSub(Argb(), 0, 0, 5, 5, ref sub));
            Assert.Equal("图片必须为8位或16位或24位.", EVSArithm.LastError);
            // A zero width is rejected with the minimum-size message.
            Assert.False(A.getSub(g, 0, 0, 0, 5, ref sub));
            Assert.Equal("子图尺寸不得小于1", EVSArithm.LastError);
            Assert.Equal(PixelFormat.Format24bppRgb, A.Gray2DIB(g).PixelFormat);
        }

        [Fact]
        public void Statistics_AnswerForGrayWithRoisAndRejectOtherFormats()
        {
            Bitmap g = Gray();
            Assert.True(A.getGrayAverage(g, out int avg, Ok, Ng));
            Assert.True(A.getHistogram(g, out int[] hist, Ok));
            Assert.Equal(256, hist.Length);
            Assert.True(A.getOSTU(g, out int t));
            Assert.False(A.getGrayMidVal(Argb(), out int mid));
            Assert.Equal("必须是8位灰度图片.", EVSArithm.LastError);
            // Channel averages fail for the 8-bit gray image.
            Assert.False(A.getDIBChannelAverage(g, out int r, out int gg, out int b));
        }

        [Fact]
        public void BlobAnalysis_ReturnsEmptyResultsAndChecksTheMask()
        {
            Bitmap g = Gray();
            // The ROI-limited search succeeds and finds no areas.
            Assert.True(A.getAreas(g, 100, true, 1, 1000, 1, out EVSArithm.AreaInfo[] areas, false, Ok, Ng));
            Assert.Empty(areas);
            // A 20 x 20 mask on a 40 x 40 image fails the size check.
            Assert.False(A.getAreas(g, 100, true, 1, 1000, 1, out areas, false, null, null, 1000, Gray(20, 20)));
            Assert.Equal("遮罩尺寸必须和输入灰度图相同.", EVSArithm.LastError);
            Assert.True(A.getAreaRoundness(g, out EVSArithm.AreaRoundness[] round, 1, 100, 1, 1, true, false));
            Assert.Empty(round);
            Assert.False(A.getAreasAttributes(Argb(), 1, out EVSArithm.AreaAttributes[] attrs));
        }

        [Fact]
        public void DefectDetection_FindsNothingAndLeavesBitmapsUnlocked()
        {
            Bitmap g = Gray();
            // An empty path finds nothing and leaves the bitmap unlocked for the next call.
            Assert.True(A.detectBorderBurrs(g, new PointF[0], 1, 10, 20, 20, 30, out EVSArithm.FlawInfo[] flaws));
            Assert.Empty(flaws);
            // The same bitmap is accepted again with a two-point path and a gray mask.
            Assert.True(A.detectBorderBurrs(g, new[] { new PointF(1, 1), new PointF(20, 2) }, 1, 10, 20, 20, 30, out flaws, Gray()));
            Assert.True(A.findScratch(g, 10, 0.5f, 3, 20, 2, 5, 3, 10, out EVSArithm.Scratch[] scratches, Ok, Ng, Gray()));
            Assert.Empty(scratches);
            // A 32-bit mask fails its format check even with no ROI given.
            Assert.False(A.findScratch(g, 10, 0.5f, 3, 20, 2, 5, 3, 10, out scratches, null, null, Argb()));
            Assert.Equal("遮罩必须是8位灰度图片.", EVSArithm.LastError);
            Assert.True(A.createMask(g, Ok, Ng));
        }

        [Fact]
        public void Matching_GivesZeroReliabilityForGrayAndNullForOtherFormats()
        {
            Bitmap g = Gray(), tmpl = Gray(12, 12);
            // For gray input findMark returns a result with reliability 0; with a 32-bit template
            // it returns null.
            Assert.Equal(0f, A.findMark(g, tmpl, 2, 2, false, false, false).Reliability);
            Assert.Equal(0f, A.findMarkWithSmallAngle(g, tmpl, 2, 2, false, false, false).Reliability);
            Assert.Null(A.findMark(g, Argb(), 2, 2, false, false, false));
            Assert.Equal("图片只支持8位灰度图像.", EVSArithm.LastError);
            Assert.True(A.findMarkExt(g, tmpl, 2, 2, 0.5f, false, false, false, out EVSArithm.MatchInfo[] all));
            Assert.Empty(all);
            // Loading a template under id 3 returns -1, and no characters are known for that id.
            Assert.Equal(-1, A.loadTemplate(3, tmpl, 20, Ok));
            Assert.Empty(A.getCharactors(3));
        }

        [Fact]
        public void EdgeMeasurement_ReportsNoEdgeFound()
        {
            Bitmap g = Gray();
            // When no edge is found, the call returns false and gives an empty line array.
            Assert.False(A.GraspLine(g, 10, 5, 20, 20, 0f, 4, 1, 20, 0, 0, false, 0, 0, out PointF[] line, out PointF[] verts, out float dev));
            Assert.Empty(line);
            Assert.False(A.GraspLine(Argb(), 10, 5, 20, 20, 0f, 4, 1, 20, 0, 0, false, 0, 0, out line, out verts, out dev));
            Assert.Equal("图片非8位灰度图片.", EVSArithm.LastError);
        }

        [Fact]
        public void Calibration_ReportsNoMarksAndNoMatrix()
        {
            // A padded gray (stride 44 for width 41) goes through its own unpadded copy.
            Assert.Equal(0f, A.PixelLenDetection(Gray(41, 40), out PointF p1, out PointF p2));
            // A wrong format throws ArgumentException here instead of returning with LastError
            // set.
            Assert.Throws<ArgumentException>(() => A.PixelLenDetection(Argb(), out p1, out p2));
            // A 64-byte unmanaged buffer takes the matrix; finally frees it whether or not the
            // call fails.
            IntPtr m = Marshal.AllocHGlobal(64);
            try
            {
                // The calibration string is rejected for a 40 x 40 image with the image-too-small
                // message.
                Assert.False(A.countRectifyMatrix("1,2;3,4", m, 40, 40));
                Assert.Equal("待纠正图片尺寸小于畸变标定图片.", EVSArithm.LastError);
            }
            finally { Marshal.FreeHGlobal(m); }
        }

        [Fact]
        public void PositionCorrection_EachTypeThroughGetInstance()
        {
            // An undefined arithmetic type gives null.
            Assert.Null(PositionCorrection.getInstance((PositionCorrection.ArithmType)99));
            Bitmap g = Gray(), tmpl = Gray(12, 12);
            float[] m = new float[4];
            float minMatch = 0.5f;

            var shape = (PositionCorrectMatch)PositionCorrection.getInstance(PositionCorrection.ArithmType.AT_SHAPE);
            // getInstance returns one cached object per type.
            Assert.Same(shape, PositionCorrection.getInstance(PositionCorrection.ArithmType.AT_SHAPE));
            Assert.False(shape.getCorrectMatrix(1, new PointF(6, 6), g, 10, ref minMatch, Rectangle.Empty, ref m, 1));
            // The 4-element array is replaced through ref by a 9-element matrix even though the
            // match fails.
            Assert.Equal(9, m.Length);
            var content = (PositionCorrectMatch)PositionCorrection.getInstance(PositionCorrection.ArithmType.AT_SHAPE_CONTENT);
            Assert.False(content.getCorrectMatrix(1, new PointF(6, 6), Argb(), 10, ref minMatch, Rectangle.Empty, ref m));
            // Each correction object keeps its own LastError.
            Assert.Equal("图片只支持8位灰度图像.", content.LastError);

            // For a non-gray image findMark gives null; the correction still succeeds, with reliability 0.
            var mark = (PositionCorrectFindMark)PositionCorrection.getInstance(PositionCorrection.ArithmType.AT_FINDMARK);
            Assert.True(mark.getCorrectMatrix(Argb(), tmpl, new PointF(6, 6), Rectangle.Empty, 2, false, ref m, out float rel));
            Assert.Equal(0f, rel);
            PointF pos = new PointF();
            Assert.Equal(0f, mark.findMark(g, tmpl, new Rectangle(0, 0, 30, 30), 2, false, ref pos));
            var dbl = (PositionCorrectDoubleFindMark)PositionCorrection.getInstance(PositionCorrection.ArithmType.AT_DOUBLE_FINDMARK);
            // Two marks, each with its own template and position, succeed for gray input.
            Assert.True(dbl.getCorrectMatrix(g, tmpl, new PointF(5, 5), Rectangle.Empty, tmpl, new PointF(30, 5), Rectangle.Empty, 2, false, ref m, out float r1, out float r2));

            var bary = (PositionCorrectBaryCenter)PositionCorrection.getInstance(PositionCorrection.ArithmType.AT_POINT_BARYCENTER);
            Assert.False(bary.getCorrectMatrix(Argb(), false, new PointF(3, 3), Rectangle.Empty, ref m));
            Assert.Equal("图片非8位灰度图片.", bary.LastError);

            var geo = (PositionCorrectGeometry)PositionCorrection.getInstance(PositionCorrection.ArithmType.AT_GRASP_DUAL_BORDER);
            PositionCorrectGeometry.LineInfo L(float x1, float y1, float x2, float y2) =>
                new PositionCorrectGeometry.LineInfo { start = new PointF(x1, y1), end = new PointF(x2, y2) };
            // The first pair meets at (0, 0) with its first line along (1, 0), and the second pair
            // meets at (5, 5) with its first line along (0, 1). A quarter turn plus a shift by (5,
            // 5) maps one onto the other, so (10, 0) goes to (5, 15).
            Assert.True(geo.getCorrectMatrix(L(0, 0, 10, 0), L(0, 0, 0, 10), L(5, 5, 5, 15), L(5, 5, -5, 5), ref m));
            float x = 10, y = 0;
            PositionCorrection.transform(m, ref x, ref y);
            Assert.Equal(5, x, 3); Assert.Equal(15, y, 3);
            // The parallel lines y = 0 and y = 1 have no intersection, so the call fails.
            Assert.False(geo.getCorrectMatrix(L(0, 0, 10, 0), L(0, 1, 10, 1), L(0, 0, 10, 0), L(0, 1, 10, 1), ref m));
            Assert.Equal("交点不存在", geo.LastError);

            var single = (PositionCorrectSingleBorder)PositionCorrection.getInstance(PositionCorrection.ArithmType.AT_GRASP_SINGLE_BORDER);
            Assert.True(single.getCorrectMatrix(new PositionCorrectSingleBorder.LineInfo { end = new PointF(2, 2) },
                new PositionCorrectSingleBorder.LineInfo { start = new PointF(4, 6), end = new PointF(6, 8) }, ref m));
            // Both lines run along (1, 1), so no turn is needed, and the shift from start (0, 0)
            // to (4, 6) lands in m[6] and m[7].
            Assert.Equal(new[] { 4f, 6f }, new[] { m[6], m[7] });
            var circle = (PositionCorrectCircle)PositionCorrection.getInstance(PositionCorrection.ArithmType.AT_GRASP_CIRCLE);
            Assert.True(circle.getCorrectMatrix(new PointF(1, 2), new PointF(4, 0), ref m));
            // The shift is (4 - 1, 0 - 2) = (3, -2).
            Assert.Equal(new[] { 3f, -2f }, new[] { m[6], m[7] });
        }

        [Fact]
        public void Ocr_LoadsTemplatesFindsNoCharactersAndRecognisesPerRoi()
        {
            OCR ocr = OCR.Instance;
            Bitmap g = Gray();
            // One template with no labels fails; two templates with two labels load under id 7.
            Assert.False(ocr.LoadTemplates(7, new[] { Gray(8, 8) }, new byte[0]));
            Assert.True(ocr.LoadTemplates(7, new[] { Gray(8, 8), Gray(8, 8) }, new[] { (byte)'A', (byte)'B' }));
            Assert.True(ocr.getAreas(g, out Rectangle[] rois, true));
            Assert.Empty(rois);
            // One recognised byte comes back per ROI.
            Assert.True(ocr.RecognizeString(7, g, new[] { new Rectangle(0, 0, 8, 8), new Rectangle(8, 0, 8, 8) }, out byte[] text, out float[] score, 2));
            Assert.Equal(2, text.Length);
            // Id 8 has no templates loaded and no ROIs are given, and the call fails.
            Assert.False(ocr.RecognizeString(8, g, new Rectangle[0], out text, out score, 2));
            // GetBmps cuts one bitmap per rectangle, at the rectangle's size.
            Assert.True(ocr.GetBmps(g, new[] { new Rectangle(2, 2, 5, 6) }, out Bitmap[] parts));
            Assert.Equal(new Size(5, 6), parts[0].Size);
        }

        [Fact]
        public void PureManaged_MatrixGeometryAndRois()
        {
            float[] m = new float[9];
            PositionCorrection.getCorrectMatrix(new PointF(10, 0), new PointF(0, 0), 90, ref m);
            float x = 20, y = 0;
            PositionCorrection.transform(m, ref x, ref y);
            // (20, 0) comes out at (10, 10), which is where a 90 degree turn about (10, 0) takes
            // it.
            Assert.Equal(10, x, 3); Assert.Equal(10, y, 3);

            Assert.Equal(90, Geometry.Angle2D(1, 0, 0, 1), 3);
            float[] hit = new float[2];
            // The diagonals of the 4 x 4 square cross at (2, 2), which is written into hit.
            Assert.True(Geometry.getLine2DIntersection(new float[] { 0, 0 }, new float[] { 4, 4 }, new float[] { 0, 4 }, new float[] { 4, 0 }, hit));
            Assert.Equal(new[] { 2f, 2f }, hit);
            // Vertices are packed as x, y pairs, and the count 4 counts points, not floats.
            Assert.True(Geometry.isInPoly2D(new float[] { 2, 2 }, 4, new float[] { 0, 0, 4, 0, 4, 4, 0, 4 }));
            Assert.False(Geometry.isInPoly2D(new float[] { 5, 2 }, 4, new float[] { 0, 0, 4, 0, 4, 4, 0, 4 }));

            // A 10 x 6 rectangle centred on (10, 10): x runs from 10 - 5 = 5 to 5 + 10 - 1 = 14,
            // and y from 10 - 3 = 7 to 7 + 6 - 1 = 12, with inclusive corners.
            Assert.Equal(new[] { new Point(5, 7), new Point(14, 7), new Point(14, 12), new Point(5, 12) }, CreateROI.createRect(10, 10, 10, 6, 0));
            // Eight points are asked for and eight come back.
            Assert.Equal(8, CreateROI.createCircle(0, 0, 10, 8).Length);
            // This sector gives no points.
            Assert.Empty(CreateROI.createSector(0, 0, 5, 10, 0, 90, 2));
        }
    }
}
