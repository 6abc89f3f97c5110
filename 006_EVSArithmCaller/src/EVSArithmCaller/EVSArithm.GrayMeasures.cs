/*
 * Wraps native image-measurement routines for System.Drawing bitmaps. Most public methods first
 * check the pixel format, and on a mismatch they set LastError and return false or null. Otherwise
 * they lock the bitmap, pass Scan0 with width, stride and height to a matching ...Dll routine,
 * unlock the bitmap, and unpack the flat int or float buffers that routine filled into points,
 * rectangles or structs. Include (OK) and exclude (NG) polygons are first flattened into one
 * coordinate array by buildOKNGInfo. New 8-bit outputs get a 256-entry gray palette, and LastError
 * is static, so all callers share the latest failure message.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using CommonFunc;

namespace EVSArithmCaller
{
    public partial class EVSArithm
    {
        /// <summary>
        /// Set by the failing branches below just before they return false or null. No method here
        /// clears it on success, so it is only meaningful right after a call that failed.
        /// </summary>
        public static string LastError { get; set; }

        /// <summary>
        /// Protected, so code outside the class hierarchy obtains the object through Instance
        /// instead of constructing one.
        /// </summary>
        protected EVSArithm()
        {
        }

        /// <summary>
        /// Returns the shared object held in s_pcThis; the getter itself creates nothing.
        /// </summary>
        public static EVSArithm Instance
        {
            get
            {
                return s_pcThis;
            }
        }

        /// <summary>
        /// Converts a 24-bit RGB bitmap into a new 8-bit indexed bitmap of the same size. Any other
        /// input format returns null without setting LastError. The source is left untouched, and
        /// the caller owns and must dispose the returned bitmap.
        /// </summary>
        public Bitmap DIB2Gray(Bitmap pcBmp24)
        {
            if (pcBmp24.PixelFormat != PixelFormat.Format24bppRgb)
            {
                return null;
            }
            Bitmap pcBmp8 = new Bitmap(pcBmp24.Width, pcBmp24.Height, PixelFormat.Format8bppIndexed);
            ColorPalette pcPalette8 = pcBmp8.Palette;
            int i;
            // Palette index i maps to the color (i, i, i), so a byte value of 128 written by the
            // native routine displays as mid gray.
            for (i = 0; i < pcPalette8.Entries.Length; i++)
            {
                pcPalette8.Entries[i] = Color.FromArgb(i, i, i);
            }
            pcBmp8.Palette = pcPalette8;
            // Both bitmaps stay locked while the native call reads and writes through their Scan0
            // pointers, which are only valid until UnlockBits.
            BitmapData bmpData24 = pcBmp24.LockBits(new System.Drawing.Rectangle(0, 0, pcBmp24.Width, pcBmp24.Height), ImageLockMode.ReadWrite, pcBmp24.PixelFormat);
            BitmapData bmpData8 = pcBmp8.LockBits(new System.Drawing.Rectangle(0, 0, pcBmp8.Width, pcBmp8.Height), ImageLockMode.ReadWrite, pcBmp8.PixelFormat);
            DIB2GrayDll(bmpData24.Scan0, bmpData8.Scan0, pcBmp24.Width, pcBmp24.Height);
            pcBmp24.UnlockBits(bmpData24);
            pcBmp8.UnlockBits(bmpData8);
            return pcBmp8;
        }

        /// <summary>
        /// In-place variant. A null bitmap, or a format other than 8-bit or 24-bit, fails with
        /// LastError set. An 8-bit image is accepted as it is and returns true. A 24-bit image is
        /// converted and the reference is replaced with the converted bitmap.
        /// </summary>
        public bool DIB2Gray(ref Bitmap pcBmp)
        {
            if (pcBmp == null)
            {
                LastError = "图片不能为空";
                return false;
            }
            if (pcBmp.PixelFormat != PixelFormat.Format24bppRgb)
            {
                if (pcBmp.PixelFormat == PixelFormat.Format8bppIndexed)
                    return true;
                else
                {
                    LastError = "图片必须为8位或24位";
                    return false;
                }
            }
            Bitmap pcGray = DIB2Gray(pcBmp);
            if (pcGray != null)
            {
                // The original bitmap is disposed before the reference is repointed, so any other
                // reference the caller still holds to it becomes unusable.
                pcBmp.Dispose();
                pcBmp = pcGray;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes a thresholded copy of an 8-bit gray bitmap into pcMono. The caller's bitmap is
        /// reused when it is already 8-bit indexed and the same size as pcGray.
        /// </summary>
        private bool Gray2Mono(Bitmap pcGray, int nThreshold, ref Bitmap pcMono)
        {
            if (pcGray.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                LastError = "必须是8位灰度图片.";
                return false;
            }
            // A null output, or any mismatch in format, width or height, disposes the old output
            // and allocates a fresh bitmap with a gray palette sized like pcGray.
            if (pcMono == null || pcMono.PixelFormat != PixelFormat.Format8bppIndexed || pcMono.Width != pcGray.Width || pcMono.Height != pcGray.Height)
            {
                if (pcMono != null)
                    pcMono.Dispose();
                pcMono = new Bitmap(pcGray.Width, pcGray.Height, PixelFormat.Format8bppIndexed);
                ColorPalette pcPaletteMono = pcMono.Palette;
                for (int i = 0; i < pcPaletteMono.Entries.Length; i++)
                {
                    pcPaletteMono.Entries[i] = Color.FromArgb(i, i, i);
                }
                pcMono.Palette = pcPaletteMono;
            }
            BitmapData bmpDataGray = pcGray.LockBits(new System.Drawing.Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite, pcGray.PixelFormat);
            BitmapData bmpDataMono = pcMono.LockBits(new System.Drawing.Rectangle(0, 0, pcMono.Width, pcMono.Height), ImageLockMode.ReadWrite, pcMono.PixelFormat);
            // Only the gray image's stride is passed. It also fits the mono image because both are
            // 8-bit and equally wide, which the check above guarantees.
            Gray2MonoDll(bmpDataGray.Scan0, bmpDataMono.Scan0,
                bmpDataGray.Width, bmpDataGray.Stride, bmpDataGray.Height, nThreshold);
            pcGray.UnlockBits(bmpDataGray);
            pcMono.UnlockBits(bmpDataMono);
            return true;
        }

        /// <summary>
        /// Flattens one OK polygon and any NG polygons into X,Y pairs, ending each polygon with the
        /// pair (65535, 65535). Polygons with fewer than three points are skipped, and NG polygons
        /// are only used when a valid OK polygon exists. Example: an OK triangle plus one NG
        /// quadrilateral give (3 + 4 + 2) * 2 = 18 ints, i.e. 9 pairs, with the sentinels at pairs
        /// 3 and 8.
        /// </summary>
        private static void buildOKNGInfo(out int[] verts, out bool HaveOKROI, out bool HaveNGROI, Point[] apcOKROI = null, Point[][] apcNGROI = null)
        {
            // With no valid OK polygon these defaults are what callers receive: an empty array, so
            // a vertex count of zero, and both flags false.
            verts = new int[0];
            HaveOKROI = false;
            HaveNGROI = false;
            int vertNum = 0, ngvertNum = 0, nRegionCount = 0;
            if ((apcOKROI != null) && (apcOKROI.Length >= 3))   //OKROI
            {
                HaveOKROI = true;
                vertNum = apcOKROI.Length;
                nRegionCount++;
                if (apcNGROI != null)                           //NGROI
                {
                    for (int i=0; i<apcNGROI.Length; i++)
                    {
                        if ((apcNGROI[i] != null) && (apcNGROI[i].Length >= 3))
                        {
                            HaveNGROI = true;
                            ngvertNum += apcNGROI[i].Length;
                            nRegionCount++;
                        }
                    }
                }
            }
            // Each accepted region adds one extra pair for its 65535 sentinel, which is why
            // nRegionCount is part of the size.
            verts = new int[(vertNum + ngvertNum + nRegionCount) * 2];
            int j = 0;
            if (HaveOKROI)
            {
                for (int i = 0; i < apcOKROI.Length; i++)
                {
                    verts[j * 2] = apcOKROI[i].X;
                    verts[j * 2 + 1] = apcOKROI[i].Y;
                    j++;
                }
                // Terminator pair closing the OK polygon.
                verts[j * 2] = verts[j * 2 + 1] = 65535;
                j++;
            }
            if (HaveNGROI)
            {
                // Repeats the same null and three-point test as the counting pass, so the fill
                // writes exactly as many pairs as were allocated.
                for (int i = 0; i < apcNGROI.Length; i++)
                {
                    if ((apcNGROI[i] != null) && (apcNGROI[i].Length >= 3))
                    {
                        for (int k = 0; k < apcNGROI[i].Length; k++)
                        {
                            verts[j * 2] = apcNGROI[i][k].X;
                            verts[j * 2 + 1] = apcNGROI[i][k].Y;
                            j++;
                        }
                        verts[j * 2] = verts[j * 2 + 1] = 65535;
                        j++;
                    }
                }
            }
        }

        /// <summary>
        /// Returns through nAverageVal the value the native routine computes over the 8-bit gray
        /// pixels, passing the OK/NG region data alongside. Without a valid OK polygon, the empty
        /// vertex array and false flags are passed instead.
        /// </summary>
        public bool getGrayAverage(Bitmap pcGray, out int nAverageVal, Point[] apcOKROI=null, Point[][] apcNGROI=null)
        {
            nAverageVal = 0;
            if (pcGray.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                LastError = "必须是8位灰度图片.";
                return false;
            }
            int[] verts;
            bool HaveOKROI;
            bool HaveNGROI;
            buildOKNGInfo(out verts, out HaveOKROI, out HaveNGROI, apcOKROI, apcNGROI);
            BitmapData bmpDataGray = pcGray.LockBits(new System.Drawing.Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite, pcGray.PixelFormat);
            // verts.Length / 2 is the number of X,Y pairs including sentinels, e.g. 9 for the
            // triangle-plus-quadrilateral case.
            nAverageVal = getGrayAverageDll(bmpDataGray.Scan0, bmpDataGray.Width, bmpDataGray.Stride, bmpDataGray.Height,
                verts, verts.Length / 2, HaveOKROI, HaveNGROI);
            pcGray.UnlockBits(bmpDataGray);
            return true;
        }

        /// <summary>
        /// Fills Vals with one double per rectangle from a 16-bit grayscale bitmap. Type is
        /// forwarded unchanged to the native routine, and on a format mismatch Vals stays empty.
        /// </summary>
        public bool getApproximateValue(Bitmap gray16, Rectangle[] ROIs, out double[] Vals, int Type)
        {
            Vals = new double[0];
            if (gray16.PixelFormat != PixelFormat.Format16bppGrayScale)
            {
                LastError = "仅支持16位灰度图像";
                return false;
            }
            double[] values = new double[ROIs.Length];
            // Rectangles are packed as X, Y, Width, Height, four ints per ROI, so two ROIs give an
            // 8-int array.
            int[] rects = new int[ROIs.Length * 4];
            for (int i = 0; i < ROIs.Length; i++)
            {
                rects[i * 4] = ROIs[i].X;
                rects[i * 4 + 1] = ROIs[i].Y;
                rects[i * 4 + 2] = ROIs[i].Width;
                rects[i * 4 + 3] = ROIs[i].Height;
            }
            // Returning here also keeps &rects[0] below from being evaluated, since that would
            // throw on a zero-length array; Vals stays empty and the call still succeeds.
            if (ROIs.Length == 0)
            {
                return true;
            }
            BitmapData bits = gray16.LockBits(new System.Drawing.Rectangle(0, 0, gray16.Width, gray16.Height), ImageLockMode.ReadWrite, gray16.PixelFormat);
            // The fixed statements pin both arrays so the garbage collector cannot move them while
            // the native routine uses the raw pointers.
            unsafe
            {
                fixed (int* groups = &rects[0])
                {
                    fixed (double* vals = &values[0])
                    {
                        getApproximateValueDll(bits.Scan0, bits.Width, bits.Stride, bits.Height, new IntPtr((void*)groups), new IntPtr((void*)vals), ROIs.Length, Type);
                    }
                }
            }
            gray16.UnlockBits(bits);

            // values holds one result per ROI in the same order as the ROIs argument.
            Vals = values;
            return true;
        }

        /// <summary>
        /// Passes an 8-bit image, size limits, distance, smoothing, border and inverse options and
        /// the OK/NG region data to the native routine. It returns one AreaRoundness per region the
        /// routine reports.
        /// </summary>
        public bool getAreaRoundness(Bitmap Mono8, out AreaRoundness[] Areas, int MinSize, int MaxSize, 
            int MinDis, int SmoothEdge, bool RemoveBorder, bool Inverse, Point[] apcOKROI = null, Point[][] apcNGROI = null)
        {
            Areas = new AreaRoundness[0];
            int[] verts;
            bool HaveOKROI;
            bool HaveNGROI;
            buildOKNGInfo(out verts, out HaveOKROI, out HaveNGROI, apcOKROI, apcNGROI);
            if (Mono8.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                LastError = "仅支持8位灰度图像";
                return false;
            }
            // The fixed buffer of 1024 floats has room for 170 six-float records (1024 / 6,
            // rounded down). Its length is passed along, and the return value is used as the
            // record count.
            float[] infos = new float[1024];
            BitmapData bits = Mono8.LockBits(new System.Drawing.Rectangle(0, 0, Mono8.Width, Mono8.Height), ImageLockMode.ReadWrite, Mono8.PixelFormat);
            int sum = getAreaRoundnessDll(bits.Scan0, bits.Width, bits.Stride, bits.Height, MinSize, MaxSize,
                MinDis, SmoothEdge, RemoveBorder, Inverse, verts, verts.Length / 2, HaveOKROI, HaveNGROI, infos, infos.Length);
            Mono8.UnlockBits(bits);
            // A zero or negative count leaves Areas empty while the method still returns true.
            if (sum > 0)
            {
                Areas = new AreaRoundness[sum];
                for (int i = 0; i < sum; i++)
                {
                    // Each record is x, y, w, h, size, roundness. Adding 0.001 before truncating
                    // keeps a value like 11.9999 from dropping to 11, since 11.9999 + 0.001 =
                    // 12.0009 becomes 12.
                    Areas[i].x = (int)(infos[i * 6] + 0.001);
                    Areas[i].y = (int)(infos[i * 6 + 1] + 0.001);
                    Areas[i].w = (int)(infos[i * 6 + 2] + 0.001);
                    Areas[i].h = (int)(infos[i * 6 + 3] + 0.001);
                    Areas[i].size = (int)(infos[i * 6 + 4] + 0.001);
                    Areas[i].roundness = infos[i * 6 + 5];
                }
            }     
            return true;
        }

        /// <summary>
        /// Unpacks the five floats written by the native routine into ROI as center X, center Y,
        /// width, height and angle. LargeWidth is forwarded unchanged.
        /// </summary>
        public bool getMinOutBox(Bitmap Mono8, bool LargeWidth, out ROI Rect)
        {
            // On a format mismatch the caller still receives this default ROI.
            Rect = new ROI();
            if (Mono8.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                LastError = "仅支持8位灰度图像";
                return false;
            }
            float[] box = new float[5];
            BitmapData bits = Mono8.LockBits(new Rectangle(0, 0, Mono8.Width, Mono8.Height), ImageLockMode.ReadWrite, Mono8.PixelFormat);
            getMinOutBoxDll(bits.Scan0, bits.Width, bits.Stride, bits.Height, LargeWidth, box);
            Mono8.UnlockBits(bits);
            Rect.CenX = box[0];
            Rect.CenY = box[1];
            Rect.Width = box[2];
            Rect.Height = box[3];
            Rect.Angle = box[4];
            return true;
        }

        /// <summary>
        /// Same pattern as getAreaRoundness with three-float records. At most MaxAreaNum records
        /// fit, and a zero or negative count leaves Attributes empty.
        /// </summary>
        public bool getAreasAttributes(Bitmap Mono8, int MinArea, out AreaAttributes[] Attributes, int MaxAreaNum = 999)
        {
            Attributes = new AreaAttributes[0];
            if (Mono8.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                LastError = "仅支持8位灰度图像";
                return false;
            }
            
            // The buffer is sized for MaxAreaNum records of 3 floats each: caliper ratio, rectangularity
            // and compactness.
            float[] infos = new float[MaxAreaNum * 3];
            BitmapData bits = Mono8.LockBits(new System.Drawing.Rectangle(0, 0, Mono8.Width, Mono8.Height), ImageLockMode.ReadWrite, Mono8.PixelFormat);
            int sum = getAreasAttributesDll(bits.Scan0, bits.Width, bits.Stride, bits.Height, MinArea, infos, infos.Length);
            Mono8.UnlockBits(bits);
            if (sum > 0)
            {
                Attributes = new AreaAttributes[sum];
                for (int i = 0; i < sum; i++)
                {
                    // Record i occupies infos[3i] to infos[3i + 2]; the third float is stored in
                    // Pactness.
                    Attributes[i].CaliperRatio = infos[i * 3];
                    Attributes[i].Rectangularity = infos[i * 3 + 1];
                    Attributes[i].Pactness = infos[i * 3 + 2];
                }
            }     
            return true;
        }

        /// <summary>
        /// Requires a 24-bit bitmap and returns per-channel integers through the ref arguments the
        /// native routine fills. nThresh defaults to 0 and is forwarded together with the OK/NG
        /// region data.
        /// </summary>
        public bool getDIBChannelAverage(Bitmap pcDIB, out int nAvgR, out int nAvgG, out int nAvgB, int nThresh = 0, Point[] apcOKROI=null, Point[][] apcNGROI=null)
        {
            nAvgR = 0;
            nAvgG = 0;
            nAvgB = 0;
            if (pcDIB.PixelFormat != PixelFormat.Format24bppRgb)
            {
                LastError = "必须是24位灰度图片.";
                return false;
            }
            int[] verts;
            bool HaveOKROI;
            bool HaveNGROI;
            buildOKNGInfo(out verts, out HaveOKROI, out HaveNGROI, apcOKROI, apcNGROI);
            BitmapData bmpDataDIB = pcDIB.LockBits(new System.Drawing.Rectangle(0, 0, pcDIB.Width, pcDIB.Height), ImageLockMode.ReadWrite, pcDIB.PixelFormat);
            getDIBChannelAverageDll(bmpDataDIB.Scan0, bmpDataDIB.Width, bmpDataDIB.Stride, bmpDataDIB.Height, nThresh,
                verts, verts.Length / 2, HaveOKROI, HaveNGROI, ref nAvgR, ref nAvgG, ref nAvgB);
            pcDIB.UnlockBits(bmpDataDIB);
            return true;
        }

        /// <summary>
        /// Same flow as getGrayAverage, but the native routine's return value lands in nMidVal.
        /// </summary>
        public bool getGrayMidVal(Bitmap pcGray, out int nMidVal, Point[] apcOKROI=null, Point[][] apcNGROI=null)
        {
            nMidVal = 0;
            if (pcGray.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                LastError = "必须是8位灰度图片.";
                return false;
            }
            int[] verts;
            bool HaveOKROI;
            bool HaveNGROI;
            buildOKNGInfo(out verts, out HaveOKROI, out HaveNGROI, apcOKROI, apcNGROI);
            BitmapData bmpDataGray = pcGray.LockBits(new System.Drawing.Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite, pcGray.PixelFormat);
            nMidVal = getGrayMidValDll(bmpDataGray.Scan0, bmpDataGray.Width, bmpDataGray.Stride, bmpDataGray.Height,
                verts, verts.Length / 2, HaveOKROI, HaveNGROI);
            pcGray.UnlockBits(bmpDataGray);
            return true;
        }

        /// <summary>
        /// The 256-bin array is allocated before the native call fills it, one bin per 8-bit gray
        /// level. On a format failure Histogram256 stays empty.
        /// </summary>
        public bool getHistogram(Bitmap pcGray, out int[] Histogram256, Point[] apcOKROI = null, Point[][] apcNGROI = null)
        {
            Histogram256 = new int[0];
            if (pcGray.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                LastError = "必须是8位灰度图片.";
                return false;
            }
            int[] verts;
            bool HaveOKROI;
            bool HaveNGROI;
            buildOKNGInfo(out verts, out HaveOKROI, out HaveNGROI, apcOKROI, apcNGROI);
            BitmapData bmpDataGray = pcGray.LockBits(new System.Drawing.Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite, pcGray.PixelFormat);
            Histogram256 = new int[256];
            getHistogramDll(bmpDataGray.Scan0, bmpDataGray.Width, bmpDataGray.Stride, bmpDataGray.Height, verts, verts.Length / 2, HaveOKROI, HaveNGROI, Histogram256);
            pcGray.UnlockBits(bmpDataGray);
            return true;
        }

        /// <summary>
        /// Produces an 8-bit output from pcGray relative to nBackVal, forwarding bBright and bDark.
        /// The output bitmap is reused, or disposed and reallocated, under the same rules as in
        /// Gray2Mono.
        /// </summary>
        public bool Gray2BackContrast(Bitmap pcGray, int nBackVal, bool bBright, bool bDark, ref Bitmap pcBackContrast)
        {
            if (pcGray.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                LastError = "必须是8位灰度图片.";
                return false;
            }
            if (pcBackContrast == null || pcBackContrast.PixelFormat != PixelFormat.Format8bppIndexed
                || pcBackContrast.Width != pcGray.Width || pcBackContrast.Height != pcGray.Height)
            {
                if (pcBackContrast != null)
                    pcBackContrast.Dispose();
                pcBackContrast = new Bitmap(pcGray.Width, pcGray.Height, PixelFormat.Format8bppIndexed);
                ColorPalette pcPaletteContrast = pcBackContrast.Palette;
                for (int i = 0; i < pcPaletteContrast.Entries.Length; i++)
                {
                    pcPaletteContrast.Entries[i] = Color.FromArgb(i, i, i);
                }
                pcBackContrast.Palette = pcPaletteContrast;
            }
            BitmapData bmpDataGray = pcGray.LockBits(new System.Drawing.Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite, pcGray.PixelFormat);
            BitmapData bmpDataContrast = pcBackContrast.LockBits(new System.Drawing.Rectangle(0, 0, pcBackContrast.Width, pcBackContrast.Height), ImageLockMode.ReadWrite, pcBackContrast.PixelFormat);
            Gray2BackContrastDll(bmpDataGray.Scan0, bmpDataContrast.Scan0,
                bmpDataGray.Width, bmpDataGray.Stride, bmpDataGray.Height, nBackVal, bBright, bDark);
            pcGray.UnlockBits(bmpDataGray);
            pcBackContrast.UnlockBits(bmpDataContrast);
            return true;
        }

        /// <summary>
        /// Scans a rotated rectangle ROI given by half-sizes, center and angle, split into nSegNum
        /// segments. It returns a line as two points, the segment points that were found, and
        /// fStraightness as filled by the native routine.
        /// </summary>
        public bool getStraightness(Bitmap pcBmp, int nROIHalfWidth, int nROIHalfHeight, int nROICenterX, int nROICenterY, float fROIRotateAngle,
            int nSegNum, int nDenoiseWidth, int nContrastThreshold, int nScanType, out PointF[] apcLine, out PointF[] apcVerts, out float fStraightness)
        {
            apcVerts = new PointF[0];
            apcLine = new PointF[0];
            fStraightness = 0;
            if (pcBmp.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                LastError = "图片非8位灰度图片.";
                return false;
            }
            BitmapData bmpDataBack = pcBmp.LockBits(new Rectangle(0, 0, pcBmp.Width, pcBmp.Height), ImageLockMode.ReadWrite, pcBmp.PixelFormat);
            float[] fInLine = new float[4];
            // Two floats per segment. Any segment whose X or Y comes back negative is treated
            // below as having no point and is dropped.
            float[] fVert = new float[nSegNum * 2];
            bool bResult = getStraightnessDll(bmpDataBack.Scan0, bmpDataBack.Width, bmpDataBack.Stride, bmpDataBack.Height,
                nROIHalfWidth, nROIHalfHeight, nROICenterX, nROICenterY, fROIRotateAngle, nSegNum, nDenoiseWidth, 1, nContrastThreshold,
                nScanType, 0, fInLine, fVert, ref fStraightness);

            pcBmp.UnlockBits(bmpDataBack);

            if (bResult)
            {
                apcLine = new PointF[2];
                apcLine[0].X = fInLine[0];
                apcLine[0].Y = fInLine[1];
                apcLine[1].X = fInLine[2];
                apcLine[1].Y = fInLine[3];

                // Two passes: the first counts valid points, the second allocates exactly that
                // many and copies them in segment order. Example: nSegNum 5 with one segment at
                // (-1, -1) yields 4 points.
                int nResultPoint = 0;
                for (int i = 0; i < nSegNum; i++)
                {
                    if ((fVert[i * 2] >= 0) && (fVert[i * 2 + 1] >= 0))
                        nResultPoint++;
                }
                apcVerts = new PointF[nResultPoint];
                nResultPoint = 0;
                for (int i = 0; i < nSegNum; i++)
                {
                    if ((fVert[i * 2] >= 0) && (fVert[i * 2 + 1] >= 0))
                    {
                        apcVerts[nResultPoint].X = fVert[i * 2];
                        apcVerts[nResultPoint].Y = fVert[i * 2 + 1];
                        nResultPoint++;
                    }
                }
                return true;
            }
            else
            {
                // On failure both output arrays are empty and LastError is set.
                apcLine = new PointF[0];
                LastError = "抓边失败.";
                return false;
            }
        }

        /// <summary>
        /// Finds a circle edge within an annulus and unrolls a ring around it into a strip bitmap.
        /// It then finds flaw regions in that strip and maps each one back to image coordinates. An
        /// optional Mask, which must be 8-bit and the same size as pcGray, keeps only flaws lying
        /// on a non-zero mask pixel.
        /// </summary>
        public bool DetectCircleBorderFlaws(Bitmap pcGray, int nCenterX, int nCenterY, int nOuterRadius, int nInnerRadius, float fStartAngle, float fEndAngle,
            bool bInnerToOuter, int nScanType, int nGraspContrast, int nSectorNum, int nDenoiseWidth, bool bStabilize, int nStabilizeWidth, int nSubPixDeg,
            int nMaxHeight, int nFlawContrast, int nScanWidth, bool bWhite, bool bBlack, bool bInOrOut, bool bSetRadius, float fRadius,
            out Point[] apcPosition, out Point[] apcAreaAndHeight, out PointF pcRtCenter, out float fRtRadius, Bitmap Mask=null)
        {
            apcPosition = new Point[0];
            apcAreaAndHeight = new Point[0];
            pcRtCenter = new Point();
            fRtRadius = 0f;
            if (pcGray.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                LastError = "图片必须为8位灰度图片";
                return false;
            }
            if (Mask != null)
            {
                if (Mask.PixelFormat != PixelFormat.Format8bppIndexed)
                {
                    LastError = "遮罩必须为8位灰度图片";
                    return false;
                }
                if (Mask.Width != pcGray.Width || Mask.Height != pcGray.Height)
                {
                    LastError = "遮罩必须和输入图片的尺寸相同";
                    return false;
                }
            }

            // The input is locked for the circle search and unlocked afterwards. It is locked
            // again for spreading and released at the end of the success path.
            BitmapData bmpDataBack = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite, pcGray.PixelFormat);
            float[] fCRTInfo = new float[3];
            // Two floats per sector for edge points. Only the circle data in fCRTInfo is read back
            // afterwards.
            float[] fEdgePoint = new float[nSectorNum * 2];
            bool bResult;
            unsafe
            {
                fixed (float* pfCRTInfo = &fCRTInfo[0])
                {
                    fixed (float* pfEdgePoint = &fEdgePoint[0])
                    {
                        IntPtr pcCRTInfo = new IntPtr((void*)pfCRTInfo);
                        IntPtr pcEdgePoint = new IntPtr((void*)pfEdgePoint);
                        // Radii given in reverse order are swapped so the native call always
                        // receives outer >= inner; e.g. 40 and 60 become outer 60 and inner 40.
                        if (nOuterRadius < nInnerRadius)
                        {
                            int nTmpValue = nOuterRadius;
                            nOuterRadius = nInnerRadius;
                            nInnerRadius = nTmpValue;
                        }
                        //抓边和抓圆
                        bResult = GraspCircleDll(bmpDataBack.Scan0, bmpDataBack.Width, bmpDataBack.Stride, bmpDataBack.Height,
                            nCenterX, nCenterY, nOuterRadius, nInnerRadius, fStartAngle, fEndAngle, bInnerToOuter, nScanType, nGraspContrast, nSectorNum,
                            nDenoiseWidth, 1, 0, bStabilize, nStabilizeWidth, nSubPixDeg, pcCRTInfo, pcEdgePoint);
                    }
                }
            }
            pcGray.UnlockBits(bmpDataBack);

            if (bResult)
            {
                // fCRTInfo holds the found circle's center X, center Y and radius, which are also
                // returned to the caller.
                pcRtCenter.X = fCRTInfo[0];
                pcRtCenter.Y = fCRTInfo[1];
                fRtRadius = fCRTInfo[2];

                // The unrolling radius is the found radius plus fRadius, or fRadius alone when
                // bSetRadius is true; e.g. radius 100 with fRadius 5 gives 105.
                float fBaseRadius = fCRTInfo[2] + fRadius;
                if (bSetRadius)
                    fBaseRadius = fRadius;

                // Strip width is the circumference in pixels, so a radius of 105 gives (int)(2 *
                // 3.1415926 * 105) = 659 columns. The height is nMaxHeight but at least 10 rows.
                int nSpreadWidth = (int)(2 * 3.1415926f * fBaseRadius);
                int nSpreadHeight = nMaxHeight;
                if (nSpreadHeight < 10)
                    nSpreadHeight = 10;

                //展开到图
                Bitmap pcBmpSpread = new Bitmap(nSpreadWidth, nSpreadHeight, PixelFormat.Format8bppIndexed);
                BitmapData bmpSpread = pcBmpSpread.LockBits(new Rectangle(0, 0, pcBmpSpread.Width, pcBmpSpread.Height), ImageLockMode.ReadWrite, pcBmpSpread.PixelFormat);
                bmpDataBack = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite, pcGray.PixelFormat);
                float fInnerRadius = 0;
                float fOuterRadius = 0;
                // bInOrOut puts the band inside the base circle, capping its height so the inner
                // radius does not go below zero; otherwise the band lies outside the circle. With
                // base 105 and height 20, inside gives radii 85 to 105 and outside gives 105 to
                // 125.
                if (bInOrOut)
                {
                    if (nSpreadHeight > fBaseRadius)
                    {
                        nSpreadHeight = (int)(fBaseRadius);
                    }

                    fInnerRadius = fBaseRadius - nSpreadHeight;
                    if (fInnerRadius < 0)
                        fInnerRadius = 0;
                    fOuterRadius = fBaseRadius;
                }
                else
                {
                    fInnerRadius = fBaseRadius;
                    fOuterRadius = fBaseRadius + nSpreadHeight;
                }

                SectorSpreadDll(bmpDataBack.Scan0, bmpDataBack.Width, bmpDataBack.Stride, bmpDataBack.Height,
                    bmpSpread.Scan0, bmpSpread.Width, bmpSpread.Stride, bmpSpread.Height,
                    fCRTInfo[0], fCRTInfo[1], fInnerRadius, fOuterRadius, fStartAngle, fEndAngle);

                int nFlawNo;
                int[] nInfo = new int[1024];
                unsafe
                {
                    fixed (int* pnInfo = &nInfo[0])
                    {
                        // The strip is scanned from the base radius toward the band's other edge.
                        // That is inward to fInnerRadius, or outward to fOuterRadius when the
                        // inner radius equals the base, as in the outside band.
                        float fStartRadius = fBaseRadius;
                        float fEndRadius = fInnerRadius;
                        if (Math.Abs(fInnerRadius - fStartRadius) < 0.01)
                        {
                            fEndRadius = fOuterRadius;
                        }
                        // The native routine returns the flaw count and writes five ints per flaw
                        // into nInfo, so 1024 ints leave room for 204 records. Below, offsets 0
                        // and 1 are used as the box origin, 2 and 3 as its width and height, and 4
                        // as the area.
                        nFlawNo = getAreasInRingStripDll(bmpSpread.Scan0, bmpSpread.Width, bmpSpread.Stride, bmpSpread.Height,
                            nFlawContrast, nScanWidth, bWhite, bBlack, 0, 999999999, new IntPtr((void*)pnInfo), nInfo.Length, false, fStartRadius, fEndRadius, new int[0], 0, false, false);
                    }
                }
                apcPosition = new Point[nFlawNo];
                apcAreaAndHeight = new Point[nFlawNo];
                // Angles are normalised so that start <= end and the span is at most 360; e.g.
                // start 350 and end 10 become start -10 with a span of 20.
                while (fStartAngle > fEndAngle)
                {
                    fStartAngle = fStartAngle - 360;
                }
                while (fEndAngle - fStartAngle > 360)
                {
                    fEndAngle = fEndAngle - 360;
                }
                float fAngleSpan = fEndAngle - fStartAngle;
                for (int i = 0; i < nFlawNo; i++)
                {
                    apcAreaAndHeight[i].X = nInfo[i*5+4];
                    apcAreaAndHeight[i].Y = nInfo[i * 5 + 3];
                    // Box center in strip coordinates. The column maps linearly onto the angle
                    // span, e.g. column 329 of 659 with span 20 from -10 gives about 0 degrees,
                    // and the row is added to the inner radius.
                    int nTempX = nInfo[i * 5] + nInfo[i * 5 + 2] / 2;
                    int nTempY = nInfo[i * 5 + 1] + nInfo[i * 5 + 3] / 2;
                    float fFlawAngle = (float)nTempX / (float)bmpSpread.Width * fAngleSpan + fStartAngle;
                    float fOffsetX = fInnerRadius + nTempY;
                    float fOffsetY = 0;
                    // The radial offset (r, 0) is rotated by the flaw angle, added to the circle
                    // center, and truncated to integer pixels.
                    Geometry.rotateVector2D(ref fOffsetX, ref fOffsetY, fFlawAngle);
                    apcPosition[i].X = (int)(fCRTInfo[0] + fOffsetX);
                    apcPosition[i].Y = (int)(fCRTInfo[1] + fOffsetY);
                }

                if (Mask != null)
                {
                    // Kept flaws are compacted to the front of both arrays in their original
                    // order, so each position stays paired with its area and height.
                    int inRangeFlawCount = 0;

                    BitmapData maskBmpData = Mask.LockBits(new Rectangle(0, 0, Mask.Width, Mask.Height), ImageLockMode.ReadWrite, Mask.PixelFormat);
                    unsafe
                    {
                        byte* maskArray = (byte*)maskBmpData.Scan0.ToPointer();

                        for (int i = 0; i < apcPosition.Length; i++)
                        {
                            int tempX = apcPosition[i].X;
                            int tempY = apcPosition[i].Y;
                            // Positions outside the mask are dropped without reading it. Stride is
                            // used for the row offset because 8-bit rows can be padded beyond
                            // Width.
                            if (tempX >= 0 && tempX < maskBmpData.Width && tempY >= 0 && tempY < maskBmpData.Height)   //防止越界
                            {
                                if (maskArray[tempY * maskBmpData.Stride + tempX] > 0)
                                {
                                    if (inRangeFlawCount != i)
                                    {
                                        apcPosition[inRangeFlawCount].X = apcPosition[i].X;
                                        apcPosition[inRangeFlawCount].Y = apcPosition[i].Y;
                                        apcAreaAndHeight[inRangeFlawCount] = apcAreaAndHeight[i];
                                    }
                                    inRangeFlawCount++;
                                }
                            }
                        } 
                    }
                    Mask.UnlockBits(maskBmpData);

                    // Both arrays are trimmed to the kept count only when at least one flaw was
                    // removed.
                    if (inRangeFlawCount != apcPosition.Length)
                    {
                        Point[] tempInfo = new Point[inRangeFlawCount];
                        Point[] tempSize = new Point[inRangeFlawCount];
                        for (int i = 0; i < inRangeFlawCount; i++)
                        {
                            tempInfo[i] = apcPosition[i];
                            tempSize[i] = apcAreaAndHeight[i];
                        }
                        apcPosition = tempInfo;
                        apcAreaAndHeight = tempSize;
                    }
                }

                //释放图片
                pcGray.UnlockBits(bmpDataBack);
                pcBmpSpread.UnlockBits(bmpSpread);
                pcBmpSpread.Dispose();
                return true;
            }
            else
            {
                LastError = "抓圆失败.";
                return false;
            }
        }

        /// <summary>
        /// Passes the threshold, noise width and background flag to the native routine and unpacks
        /// four floats: center X, center Y, minimum radius and maximum radius. It returns true
        /// whenever the format check passes.
        /// </summary>
        public bool getRoundness(Bitmap pcGray, int nThresh, int nMaxNoiseWidth, bool bBlackBack,
            out PointF pcCenter, out float fMinRadius, out float fMaxRadius)
        {
            pcCenter = new PointF();
            fMinRadius = 0;
            fMaxRadius = 0;
            if (pcGray.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                LastError = "图片非8位灰度图片.";
                return false;
            }
            BitmapData bmpDataBack = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite, pcGray.PixelFormat);
            float[] fCenterAndMinMaxRadius = new float[4];
            unsafe
            {
                fixed (float* pfCenterAndMinMaxRadius = &fCenterAndMinMaxRadius[0])
                {
                    IntPtr pCenterAndMinMaxRadius = new IntPtr((void*)pfCenterAndMinMaxRadius);

                    getRoundnessDll(bmpDataBack.Scan0, bmpDataBack.Width, bmpDataBack.Stride, bmpDataBack.Height,
                        nThresh, nMaxNoiseWidth, bBlackBack, pCenterAndMinMaxRadius);
                }
            }
            pcCenter.X = fCenterAndMinMaxRadius[0];
            pcCenter.Y = fCenterAndMinMaxRadius[1];
            fMinRadius = fCenterAndMinMaxRadius[2];
            fMaxRadius = fCenterAndMinMaxRadius[3];

            //释放图片
            pcGray.UnlockBits(bmpDataBack);
            return true;
        }

        /// <summary>
        /// Resizes an 8-bit image by fScale into a new gray-palette bitmap owned by the caller.
        /// Results wider or taller than 10000 pixels are refused with LastError set.
        /// </summary>
        public Bitmap scaleGray(Bitmap pcBmpSrc, float fScale)
        {
            if (pcBmpSrc.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                LastError = "图片非8位灰度图片.";
                return null;
            }
            int nNewWidth = (int)(pcBmpSrc.Width * fScale);
            int nNewHeight = (int)(pcBmpSrc.Height * fScale);
            if (nNewWidth > 10000 || nNewHeight > 10000)
            {
                LastError = "缩放后图片宽高不大于10000.";
                return null;
            }
            // Width is rounded up to a multiple of 4, height is not. Example: 101 * 0.5 truncates
            // to 50, then ((50 + 3) >> 2) << 2 = 52.
            nNewWidth = (((nNewWidth + 3) >> 2) << 2);
            Bitmap newBmp = new Bitmap(nNewWidth, nNewHeight, PixelFormat.Format8bppIndexed);
            ColorPalette pcPalette8 = newBmp.Palette;
            int i;
            for (i = 0; i < pcPalette8.Entries.Length; i++)
            {
                pcPalette8.Entries[i] = Color.FromArgb(i, i, i);
            }
            newBmp.Palette = pcPalette8;
            BitmapData bmpDataBack = pcBmpSrc.LockBits(new System.Drawing.Rectangle(0, 0, pcBmpSrc.Width, pcBmpSrc.Height), ImageLockMode.ReadWrite, pcBmpSrc.PixelFormat);
            BitmapData newBmpDataBack = newBmp.LockBits(new System.Drawing.Rectangle(0, 0, newBmp.Width, newBmp.Height), ImageLockMode.ReadWrite, newBmp.PixelFormat);

            scaleGrayDll(bmpDataBack.Scan0, bmpDataBack.Width, bmpDataBack.Stride, bmpDataBack.Height,
                newBmpDataBack.Scan0, newBmpDataBack.Width, newBmpDataBack.Stride, newBmpDataBack.Height);

            pcBmpSrc.UnlockBits(bmpDataBack);
            newBmp.UnlockBits(newBmpDataBack);
            return newBmp;
        }

        /// <summary>
        /// Shrinks an 8-bit image by a power of two, shifting each dimension right by nDeg; e.g.
        /// 640 x 480 with nDeg 2 gives 160 x 120. An nDeg of zero or less returns a clone the
        /// caller must dispose, and a result under 1 pixel on either side fails.
        /// </summary>
        public Bitmap scaleSmallDeg(Bitmap pcBmpSrc, int nDeg)
        {
            if (pcBmpSrc.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                LastError = "图片非8位灰度图片.";
                return null;
            }
            if (nDeg <= 0)
            {
                return (Bitmap)pcBmpSrc.Clone();
            }
            int nNewWidth = (pcBmpSrc.Width >> nDeg);
            int nNewHeight = (pcBmpSrc.Height >> nDeg);
            if (nNewWidth < 1 || nNewHeight < 1)
            {
                LastError = "缩放后图片长或宽小于1.";
                return null;
            }
            Bitmap newBmp = new Bitmap(nNewWidth, nNewHeight, PixelFormat.Format8bppIndexed);
            ColorPalette pcPalette8 = newBmp.Palette;
            for (int i = 0; i < pcPalette8.Entries.Length; i++)
            {
                pcPalette8.Entries[i] = Color.FromArgb(i, i, i);
            }
            newBmp.Palette = pcPalette8;
            BitmapData bmpDataBack = pcBmpSrc.LockBits(new System.Drawing.Rectangle(0, 0, pcBmpSrc.Width, pcBmpSrc.Height), ImageLockMode.ReadWrite, pcBmpSrc.PixelFormat);
            BitmapData newBmpDataBack = newBmp.LockBits(new System.Drawing.Rectangle(0, 0, newBmp.Width, newBmp.Height), ImageLockMode.ReadWrite, newBmp.PixelFormat);

            // Argument order differs from scaleGrayDll: the new bitmap's pointer and geometry come
            // first, followed by the source, then nDeg.
            scaleSmallDegDll(newBmpDataBack.Scan0, newBmpDataBack.Width, newBmpDataBack.Stride, newBmpDataBack.Height,
                bmpDataBack.Scan0, bmpDataBack.Width, bmpDataBack.Stride, bmpDataBack.Height,
                nDeg);

            pcBmpSrc.UnlockBits(bmpDataBack);
            newBmp.UnlockBits(newBmpDataBack);
            return newBmp;
        }
    };
}
