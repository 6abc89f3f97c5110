/*
 * Wraps native image-analysis routines for GDI+ bitmaps. These cover flaw detection by contrast or
 * repeated pattern, cleanup and listing of connected areas, brightness statistics and an Otsu
 * threshold, colour selection from 24-bit images, pixel-length calibration, template loading and
 * matching, border-burr search and mark search. Most public methods check pixel formats and mask
 * sizes, store a message in LastError on a mismatch, then lock the bitmaps with LockBits and hand
 * Scan0 with width, stride and height to a matching ...Dll routine. Results come back through int
 * or float arrays pinned with fixed and are unpacked by fixed record strides into AreaInfo,
 * MatchInfo, FlawInfo or Point values. OK/NG point lists are turned into a vertex array and two
 * presence flags by buildOKNGInfo, and the matching methods take the template ID that was given to
 * loadTemplate.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace EVSArithmCaller
{
    public partial class EVSArithm
    {
        /// <summary>
        /// Builds a result image in pcMono from pcGray through detectFlawWithContrastDll, passing
        /// every numeric and flag parameter unchanged. It returns false with LastError set when
        /// pcGray or the mask is not 8-bit indexed, or when the mask size differs; otherwise it
        /// returns true. pcMono is passed by ref because the method may replace it with a new
        /// bitmap.
        /// </summary>
        public bool detectFlawWithContrast(Bitmap pcGray,
                                  ref Bitmap pcMono,
                                  int nFlawWidth,
                                  int nContrast,
                                  int nMinThickness,
                                  bool bBrightDetail,
                                  bool bDarkDetail,
                                  bool bX,
                                  bool bY,
                                  int nAcc,
                                  Bitmap pcMask)
        {

            // This check runs before anything is allocated or locked, so a false return leaves
            // pcMono exactly as the caller passed it.
            if (pcGray.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                LastError = "必须是8位灰度图片.";
                return false;
            }

            // The mask has to match pcGray in size because the native call receives only pcGray's
            // width, stride and height and reads the mask with that same geometry.
            if (pcMask != null)
            {
                if (pcMask.PixelFormat != PixelFormat.Format8bppIndexed)
                {
                    LastError = "遮罩必须是8位灰度图片.";
                    return false;
                }

                if (pcMask.Width != pcGray.Width || pcMask.Height != pcGray.Height)
                {
                    LastError = "遮罩尺寸必须和输入图片尺寸相同.";
                    return false;
                }
            }

            // An existing pcMono is reused only if it is already 8-bit indexed and the same size
            // as pcGray; its pixels are then overwritten. For example, a 640x480 8-bit bitmap is
            // kept for a 640x480 input, while a 24-bit or 320x240 one is disposed and replaced, so
            // any other reference to the old object becomes unusable.
            if (pcMono == null || pcMono.PixelFormat != PixelFormat.Format8bppIndexed ||
                pcMono.Width != pcGray.Width || pcMono.Height != pcGray.Height)
            {
                if (pcMono != null)
                    pcMono.Dispose();
                pcMono = new Bitmap(pcGray.Width, pcGray.Height, PixelFormat.Format8bppIndexed);
                ColorPalette palette = pcMono.Palette;
                // Each palette index i is mapped to the gray colour (i,i,i), so stored byte values
                // display as their own brightness. The palette is read, edited and assigned back
                // because Bitmap.Palette returns a copy.
                for (int i = 0; i < palette.Entries.Length; i++)
                {
                    palette.Entries[i] = System.Drawing.Color.FromArgb(i, i, i);
                }
                pcMono.Palette = palette;
            }

            // Both bitmaps are locked at the same time, so pcGray and pcMono must be different
            // Bitmap objects; GDI+ refuses to lock an already locked bitmap.
            BitmapData MonoData = pcMono.LockBits(
                new Rectangle(0, 0, pcMono.Width, pcMono.Height),
                ImageLockMode.ReadWrite,
                PixelFormat.Format8bppIndexed);

            BitmapData GrayData = pcGray.LockBits(
                new Rectangle(0, 0, pcGray.Width, pcGray.Height),
                ImageLockMode.ReadWrite,
                PixelFormat.Format8bppIndexed);

            // The mask is locked only for the duration of the native call and is unlocked right
            // after it.
            if (pcMask != null)
            {
                BitmapData MaskData = pcMask.LockBits(
                    new Rectangle(0, 0, pcMask.Width, pcMask.Height),
                    ImageLockMode.ReadWrite,
                    PixelFormat.Format8bppIndexed);

                // pcMono has pcGray's size and format, so one set of width, stride and height
                // describes both buffers.
                detectFlawWithContrastDll(GrayData.Scan0,
                                            MonoData.Scan0,
                                            GrayData.Width,
                                            GrayData.Stride,
                                            GrayData.Height,
                                            nFlawWidth,
                                            nContrast,
                                            nMinThickness,
                                            bBrightDetail,
                                            bDarkDetail,
                                            bX,
                                            bY,
                                            nAcc,
                                            MaskData.Scan0);
                pcMask.UnlockBits(MaskData);
            }
            else
            {
                detectFlawWithContrastDll(GrayData.Scan0,
                                            MonoData.Scan0,
                                            GrayData.Width,
                                            GrayData.Stride,
                                            GrayData.Height,
                                            nFlawWidth,
                                            nContrast,
                                            nMinThickness,
                                            bBrightDetail,
                                            bDarkDetail,
                                            bX,
                                            bY,
                                            nAcc,
                                            IntPtr.Zero);
            }
            // UnlockBits releases the locked pixel buffers; the native routine's writes to pcMono
            // become visible through GDI+ only after this.
            pcMono.UnlockBits(MonoData);
            pcGray.UnlockBits(GrayData);
            return true;
        }

        /// <summary>
        /// Performs the same validation, pcMono reuse, palette setup, locking and mask handling as
        /// detectFlawWithContrast, but calls detectFlawWithRepeatPatternDll with only nContrast,
        /// nAcc and fThresh as tuning values.
        /// </summary>
        public bool detectFlawWithRepeatPattern(Bitmap pcGray, ref Bitmap pcMono, int nContrast, int nAcc, float fThresh, Bitmap pcMask)
        {
            if (pcGray.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                LastError = "必须是8位灰度图片.";
                return false;
            }

            if (pcMask != null)
            {
                if (pcMask.PixelFormat != PixelFormat.Format8bppIndexed)
                {
                    LastError = "遮罩必须是8位灰度图片.";
                    return false;
                }

                if (pcMask.Width != pcGray.Width || pcMask.Height != pcGray.Height)
                {
                    LastError = "遮罩尺寸必须和输入图片尺寸相同.";
                    return false;
                }
            }

            // This uses the same reuse-or-replace rule as detectFlawWithContrast: a wrong size or
            // format disposes the old pcMono.
            if (pcMono == null || pcMono.PixelFormat != PixelFormat.Format8bppIndexed ||
                pcMono.Width != pcGray.Width || pcMono.Height != pcGray.Height)
            {
                if (pcMono != null)
                    pcMono.Dispose();
                pcMono = new Bitmap(pcGray.Width, pcGray.Height, PixelFormat.Format8bppIndexed);
                ColorPalette palette = pcMono.Palette;
                for (int i = 0; i < palette.Entries.Length; i++)
                {
                    palette.Entries[i] = System.Drawing.Color.FromArgb(i, i, i);
                }
                pcMono.Palette = palette;
            }

            BitmapData MonoData = pcMono.LockBits(
                new Rectangle(0, 0, pcMono.Width, pcMono.Height),
                ImageLockMode.ReadWrite,
                PixelFormat.Format8bppIndexed);
            BitmapData GrayData = pcGray.LockBits(
                new Rectangle(0, 0, pcGray.Width, pcGray.Height),
                ImageLockMode.ReadWrite,
                PixelFormat.Format8bppIndexed);

            // A mask is optional; without one the native routine receives IntPtr.Zero in its
            // place.
            if (pcMask != null)
            {
                BitmapData MaskData = pcMask.LockBits(
                    new Rectangle(0, 0, pcMask.Width, pcMask.Height),
                    ImageLockMode.ReadWrite,
                    PixelFormat.Format8bppIndexed);
                detectFlawWithRepeatPatternDll(GrayData.Scan0,
                                                MonoData.Scan0,
                                                GrayData.Width,
                                                GrayData.Stride,
                                                GrayData.Height,
                                                nContrast,
                                                nAcc,
                                                fThresh,
                                                MaskData.Scan0);
                pcMask.UnlockBits(MaskData);
            }
            else
            {
                detectFlawWithRepeatPatternDll(GrayData.Scan0,
                                                MonoData.Scan0,
                                                GrayData.Width,
                                                GrayData.Stride,
                                                GrayData.Height,
                                                nContrast,
                                                nAcc,
                                                fThresh,
                                                IntPtr.Zero);
            }

            pcMono.UnlockBits(MonoData);
            pcGray.UnlockBits(GrayData);
            return true;
        }

        //去掉图像边缘联通区域
        public bool removeBorderAreas(Bitmap pcMono, bool bWhiteOrBlack)
        {
            // Works in place on pcMono with no output bitmap. bWhiteOrBlack is passed through to
            // the native routine unchanged.
            if (pcMono.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                LastError = "必须是8位灰度图片.";
                return false;
            }

            BitmapData MonoData = pcMono.LockBits(
                new Rectangle(0, 0, pcMono.Width, pcMono.Height),
                ImageLockMode.ReadWrite,
                PixelFormat.Format8bppIndexed);

            // Only pcMono's own geometry is passed, and the locked buffer is both read and
            // rewritten by the native routine.
            removeBorderAreasDll(MonoData.Scan0,
                                    MonoData.Width,
                                    MonoData.Stride,
                                    MonoData.Height,
                                    bWhiteOrBlack);

            pcMono.UnlockBits(MonoData);
            return true;
        }

        //去掉小区域，区域大小小于等于 nMinSize被去掉
        public bool removeSmallAreas(Bitmap pcMono, int nMinSize, bool bWhiteOrBlack)
        {
            // Works in place like removeBorderAreas; nMinSize and bWhiteOrBlack go to the native
            // routine unchanged.
            if (pcMono.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                LastError = "必须是8位灰度图片.";
                return false;
            }

            BitmapData MonoData = pcMono.LockBits(
                new Rectangle(0, 0, pcMono.Width, pcMono.Height),
                ImageLockMode.ReadWrite,
                PixelFormat.Format8bppIndexed);

            removeSmallAreasDll(MonoData.Scan0,
                                    MonoData.Width,
                                    MonoData.Stride,
                                    MonoData.Height,
                                    nMinSize,
                                    bWhiteOrBlack);

            pcMono.UnlockBits(MonoData);
            return true;
        }

        //取得所有区域左上角坐标值和宽高.
        //nMaxAreaNum:最大区域数,当大于0时有效,小于等于0时可以找到尽可能多的区域.
        //Mask:不为null时,必须是和pcGray尺寸相同的8位灰度图,255的地方被检测,0的地方不被检测
        public bool getAreas(Bitmap pcGray,
                                int nThreash,
                                bool bWhiteOrBlack,
                                int nMinSize,
                                int nMaxSize,
                                int nMinDis,
                                out AreaInfo[] astAreas,
                                bool bFilterBorderArea,
                                Point[] apcOKROI = null,
                                Point[][] apcNGROI = null,
                                int nMaxAreaNum = 1000,
                                Bitmap Mask = null)

        {
            // astAreas is set first so that every false return still leaves the out parameter as
            // an empty array rather than null.
            astAreas = new AreaInfo[0];

            if (pcGray.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                LastError = "必须是8位灰度图片.";
                return false;
            }

            // The size is checked before the format here, the reverse of the flaw-detection
            // methods, but either failure returns false before any lock is taken.
            if (Mask != null)
            {
                if (Mask.Width != pcGray.Width || Mask.Height != pcGray.Height)
                {
                    LastError = "遮罩尺寸必须和输入灰度图相同.";
                    return false;
                }
                if (Mask.PixelFormat != PixelFormat.Format8bppIndexed)
                {
                    LastError = "遮罩必须是8位灰度图片.";
                    return false;
                }
            }

            int[] PathVerts;
            bool bOKPresence;
            bool bNGPresence;
            // The optional OK polygon and NG polygon list become one flat vertex array plus two
            // presence flags. The native routine receives that array with half its length as the
            // vertex count.
            buildOKNGInfo(out PathVerts, out bOKPresence, out bNGPresence, apcOKROI, apcNGROI);

            int num = 0;
            int[] arrArea = new int[0];

            BitmapData GrayData = pcGray.LockBits(
                new Rectangle(0, 0, pcGray.Width, pcGray.Height),
                ImageLockMode.ReadWrite,
                PixelFormat.Format8bppIndexed);

            // MaskPtr stays IntPtr.Zero when no mask is given, and MaskData stays null so the
            // unlock step below can tell whether a lock was taken.
            IntPtr MaskPtr = IntPtr.Zero;
            BitmapData MaskData = null;
            if (Mask != null)
            {
                MaskData = Mask.LockBits(
                   new Rectangle(0, 0, Mask.Width, Mask.Height),
                   ImageLockMode.ReadWrite,
                   PixelFormat.Format8bppIndexed);
                MaskPtr = MaskData.Scan0;
            }

            // With a positive limit, one call is made with room for nMaxAreaNum records of 5 ints
            // each. The native routine receives the total int length, for example 5000 for the
            // default of 1000.
            if (nMaxAreaNum > 0)
            {
                arrArea = new int[nMaxAreaNum * 5];
                unsafe
                {
                    // fixed pins the array so the garbage collector cannot move it while the
                    // native routine writes through the raw pointer.
                    fixed (int* paArea = &arrArea[0])
                    {
                        num = getAreasDll(GrayData.Scan0,
                                                GrayData.Width,
                                                GrayData.Stride,
                                                GrayData.Height,
                                                nThreash,
                                                bWhiteOrBlack,
                                                nMinSize,
                                                nMaxSize,
                                                nMinDis,
                                                new IntPtr(paArea),
                                                arrArea.Length,
                                                bFilterBorderArea,
                                                PathVerts,
                                                PathVerts.Length / 2,
                                                bOKPresence,
                                                bNGPresence,
                                                MaskPtr);
                    }
                }
            }
            else
            {
                // With no limit, the loop starts with room for 10240 records and reruns the whole
                // native search on a five-times larger buffer whenever the result may have filled
                // it.
                int arrLen = 1024 * 10;
                while (true)
                {
                    num = 0;
                    arrArea = new int[arrLen * 5];
                    unsafe
                    {
                        fixed (int* paArea = &arrArea[0])
                        {
                            num = getAreasDll(GrayData.Scan0,
                                                    GrayData.Width,
                                                    GrayData.Stride,
                                                    GrayData.Height,
                                                    nThreash,
                                                    bWhiteOrBlack,
                                                    nMinSize,
                                                    nMaxSize,
                                                    nMinDis,
                                                    new IntPtr(paArea),
                                                    arrArea.Length,
                                                    bFilterBorderArea,
                                                    PathVerts,
                                                    PathVerts.Length / 2,
                                                    bOKPresence,
                                                    bNGPresence,
                                                    MaskPtr);
                        }
                    }
                    // A count of arrLen-1 or more is treated as possibly truncated. For example,
                    // 10239 areas found with arrLen 10240 triggers a retry with 51200 records
                    // (256000 ints), while 500 areas ends the loop.
                    if (num < arrLen - 1)
                        break;
                    else
                        arrLen *= 5;
                }
            }
            // The mask is unlocked only if it was locked above, and before pcGray.
            if (MaskData != null)
            {
                Mask.UnlockBits(MaskData);
            }

            pcGray.UnlockBits(GrayData);

            // Record i sits at ints i*5 to i*5+4 in the order x, y, w, h, size. Only the first num
            // records are copied, so any unused tail of the buffer is ignored.
            astAreas = new AreaInfo[num];
            for (int i = 0; i < num; i++)
            {
                astAreas[i].x = arrArea[i * 5];
                astAreas[i].y = arrArea[i * 5 + 1];
                astAreas[i].w = arrArea[i * 5 + 2];
                astAreas[i].h = arrArea[i * 5 + 3];
                astAreas[i].size = arrArea[i * 5 + 4];
            }
            return true;
        }

        //计算平均亮度.
        //ReturnVals返回的数据依次为最小值/最大值/平均值
        public bool countAvgBrightnessGray8(Bitmap pcGray, out int[] ReturnVals, Point[] apcOKROI = null, Point[][] apcNGROI = null)
        {
            // ReturnVals is allocated before the format check, so a false return still gives the
            // caller three zeros. The native routine fills the array in place.
            ReturnVals = new int[3];

            if (pcGray.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                LastError = "必须是8位灰度图片.";
                return false;
            }

            int[] PathVerts;
            bool bOKPresence;
            bool bNGPresence;
            // The OK/NG regions are built the same way as in getAreas and passed with half the
            // vertex array's length as the count.
            buildOKNGInfo(out PathVerts, out bOKPresence, out bNGPresence, apcOKROI, apcNGROI);

            BitmapData GrayData = pcGray.LockBits(
                new Rectangle(0, 0, pcGray.Width, pcGray.Height),
                ImageLockMode.ReadWrite,
                PixelFormat.Format8bppIndexed);

            countAvgBrightnessGray8Dll(GrayData.Scan0,
                                        GrayData.Width,
                                        GrayData.Stride,
                                        GrayData.Height,
                                        ReturnVals,
                                        PathVerts,
                                        PathVerts.Length / 2,
                                        bOKPresence,
                                        bNGPresence);

            pcGray.UnlockBits(GrayData);
            return true;
        }

        //使用大津法求阈值
        //大津法:大津展之于1979年提出.它是一种自动的基于最佳灰度值进行聚类的图像分割方法
        //nThresh:传入阈值的地址,用于返回计算出来的阈值
        public bool getOSTU(Bitmap pcGray, out int nThresh)
        {
            // nThresh is 0 whenever the method returns false.
            nThresh = 0;
            if (pcGray.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                LastError = "必须是8位灰度图片.";
                return false;
            }

            BitmapData GrayData = pcGray.LockBits(
                new Rectangle(0, 0, pcGray.Width, pcGray.Height),
                ImageLockMode.ReadWrite,
                PixelFormat.Format8bppIndexed);

            // The threshold is the native routine's return value. Only pcGray's geometry is
            // passed, with no region or mask.
            nThresh = getOSTUDll(GrayData.Scan0,
                                    GrayData.Width,
                                        GrayData.Stride,
                                        GrayData.Height);

            pcGray.UnlockBits(GrayData);

            return true;
        }

        //将目标颜色提取为灰度图(可以指定3个灰度值),nSelectR,nSelectG,nSelectB指定0~255,如设定目标色为黑色,nSelectR=nSelectG=0,nXXX=255
        public bool DIB2GrayWidthSelectCr_HSV(Bitmap pcDIB, ref Bitmap pcGray, int nSelectR, int nSelectG, int nSelectB)
        {
            // Only 24bpp RGB input is accepted. The 8-bit result goes into pcGray, which is reused
            // or replaced by the same size-and-format rule as the other output bitmaps.
            if (pcDIB.PixelFormat != PixelFormat.Format24bppRgb)
            {
                LastError = "必须是24位图片.";
                return false;
            }

            // An unsuitable pcGray is disposed and set to null first, so the single allocation
            // branch below covers both a null argument and a rejected bitmap.
            if (pcGray != null)
            {
                if (pcGray.PixelFormat != PixelFormat.Format8bppIndexed ||
                    pcGray.Width != pcDIB.Width || pcGray.Height != pcDIB.Height)
                {
                    pcGray.Dispose();
                    pcGray = null;
                }
            }

            if (pcGray == null)
            {
                pcGray = new Bitmap(pcDIB.Width, pcDIB.Height, PixelFormat.Format8bppIndexed);
                ColorPalette palette = pcGray.Palette;
                for (int i = 0; i < palette.Entries.Length; i++)
                {
                    palette.Entries[i] = System.Drawing.Color.FromArgb(i, i, i);
                }
                pcGray.Palette = palette;
            }

            // The source is locked in its own 24bpp format, so its stride is at least three bytes
            // per pixel.
            BitmapData DIBData = pcDIB.LockBits(
                new Rectangle(0, 0, pcDIB.Width, pcDIB.Height),
                ImageLockMode.ReadWrite,
                pcDIB.PixelFormat);

            BitmapData GrayData = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height),
                ImageLockMode.ReadWrite,
                pcGray.PixelFormat);

            // The argument order here is width, height, source stride, gray stride, which differs
            // from the width, stride, height order used by the other calls; keep it when editing.
            DIB2GrayWidthSelectCr_HSVDll(DIBData.Scan0,
                                            GrayData.Scan0,
                                            DIBData.Width,
                                            DIBData.Height,
                                            DIBData.Stride,
                                            GrayData.Stride,
                                            nSelectR,
                                            nSelectG,
                                            nSelectB);

            pcDIB.UnlockBits(DIBData);
            pcGray.UnlockBits(GrayData);
            return true;
        }

        //挑选基准颜色.以x,y为中心,nPickBoxWidth为边长的矩形内的颜色均值返回给nR,nG,nB
        public bool pickColor(Bitmap pcDIB, int nX, int nY, int nPickBoxWidth, out int nR, out int nG, out int nB)
        {
            // The outputs start at zero, so a false return yields black. The native routine writes
            // the averages through the ref arguments.
            nR = 0;
            nG = 0;
            nB = 0;

            if (pcDIB.PixelFormat != PixelFormat.Format24bppRgb)
            {
                LastError = "必须是24位图片.";
                return false;
            }

            BitmapData DIBData = pcDIB.LockBits(
                new Rectangle(0, 0, pcDIB.Width, pcDIB.Height),
                ImageLockMode.ReadWrite,
                pcDIB.PixelFormat);

            // nX, nY and nPickBoxWidth are not checked here, so keeping the box inside the image
            // is left to the native routine.
            pickColorDll(DIBData.Scan0,
                           DIBData.Width,
                           DIBData.Stride,
                           DIBData.Height,
                           nX,
                           nY,
                           nPickBoxWidth,
                           ref nR,
                           ref nG,
                           ref nB);

            pcDIB.UnlockBits(DIBData);
            return true;
        }

        //将目标颜色提取为灰度图(只支持指定1个灰度值,其余区域为取指定灰度值的反色)
        public bool DIB2MonoWidthSelectCr_HSV(Bitmap pcDIB, ref Bitmap pcGray,
            int nSelectR, int nSelectG, int nSelectB,
            float fRangeH, float fRangeS, float fRangeV)//HSV描述的颜色域
        {
            // Applies the same 24bpp requirement and output-bitmap reuse as
            // DIB2GrayWidthSelectCr_HSV, and additionally passes the three HSV range values.
            if (pcDIB.PixelFormat != PixelFormat.Format24bppRgb)
            {
                LastError = "必须是24位图片.";
                return false;
            }

            // An unsuitable pcGray is disposed and set to null so that the allocation below
            // creates a fresh one with a gray palette.
            if (pcGray != null)
            {
                if (pcGray.PixelFormat != PixelFormat.Format8bppIndexed ||
                    pcGray.Width != pcDIB.Width || pcGray.Height != pcDIB.Height)
                {
                    pcGray.Dispose();
                    pcGray = null;
                }
            }

            if (pcGray == null)
            {
                pcGray = new Bitmap(pcDIB.Width, pcDIB.Height, PixelFormat.Format8bppIndexed);
                ColorPalette palette = pcGray.Palette;
                for (int i = 0; i < palette.Entries.Length; i++)
                {
                    palette.Entries[i] = System.Drawing.Color.FromArgb(i, i, i);
                }
                pcGray.Palette = palette;
            }

            BitmapData DIBData = pcDIB.LockBits(
                new Rectangle(0, 0, pcDIB.Width, pcDIB.Height),
                ImageLockMode.ReadWrite,
                pcDIB.PixelFormat);

            BitmapData GrayData = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height),
                ImageLockMode.ReadWrite,
                pcGray.PixelFormat);

            // This call uses the same width, height, source stride, gray stride argument order as
            // DIB2GrayWidthSelectCr_HSVDll.
            DIB2MonoWidthSelectCr_HSVDll(DIBData.Scan0,
                                            GrayData.Scan0,
                                            DIBData.Width,
                                            DIBData.Height,
                                            DIBData.Stride,
                                            GrayData.Stride,
                                            nSelectR,
                                            nSelectG,
                                            nSelectB,
                                            fRangeH,
                                            fRangeS,
                                            fRangeV);

            pcDIB.UnlockBits(DIBData);
            pcGray.UnlockBits(GrayData);
            return true;
        }

        //求最大像素长度.返回单位长,
        //只用于像素长度求解的专用图
        public float PixelLenDetection(Bitmap pcGray, out PointF pcPix1, out PointF pcPix2, int nDenoise = 5)
        {
            // The out points default to (0,0) before any exception, and they stay that way when
            // fewer than two points are found.
            pcPix1 = new PointF();
            pcPix2 = new PointF();
            // Unlike the other methods, a wrong format throws ArgumentException here instead of
            // setting LastError and returning a failure value.
            if (pcGray.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                throw new ArgumentException("图片不是8位灰度图片,位置:MatchArithm.countPosWithQR");
            }

            BitmapData BmpData = pcGray.LockBits(
                    new Rectangle(0, 0, pcGray.Width, pcGray.Height),
                    ImageLockMode.ReadWrite,
                    pcGray.PixelFormat);

            // countPosWithQRDll receives no stride, so it needs tightly packed rows. For example,
            // a width of 1001 gives a padded stride of 1004, and the rows are copied into a packed
            // unmanaged buffer first.
            IntPtr ptrWork = BmpData.Scan0;

            if (BmpData.Stride != BmpData.Width)
            {
                ptrWork = Marshal.AllocHGlobal(pcGray.Width * pcGray.Height);
                GrayAligned2GrayDll(BmpData.Scan0, ptrWork, pcGray.Width, pcGray.Height);
            }

            float[] afPhyCoords = new float[200];
            float[] afPixCoords = new float[200];
            int num = 0;
            unsafe
            {
                fixed (float* pPointX = &afPhyCoords[0])
                {
                    fixed (float* pPointY = &afPixCoords[0])
                    {
                        // The two arrays hold up to 100 points each as x,y pairs, so 200 floats
                        // apiece. The ordering of the arguments puts the matched pair from
                        // afPixCoords into pcPix1 and pcPix2, and scales it against the pair from
                        // afPhyCoords.
                        num = countPosWithQRDll(ptrWork, pcGray.Width, pcGray.Height,
                             new IntPtr(pPointX), new IntPtr(pPointY), 100, nDenoise, false);
                    }
                }
            }

            // The same stride test decides whether a buffer was allocated, so only the packed copy
            // is freed and never the locked bitmap memory.
            if (BmpData.Stride != BmpData.Width)
            {
                Marshal.FreeHGlobal(ptrWork);
            }

            pcGray.UnlockBits(BmpData);

            // num is the number of point pairs reported by the native routine. Each point occupies
            // two consecutive floats, x then y.
            PointF[] apcPhyPts = new PointF[num];
            PointF[] apcPixPts = new PointF[num];
            for (int i = 0; i < num; i++)
            {
                apcPhyPts[i].X = afPhyCoords[i * 2];
                apcPhyPts[i].Y = afPhyCoords[i * 2 + 1];
                apcPixPts[i].X = afPixCoords[i * 2];
                apcPixPts[i].Y = afPixCoords[i * 2 + 1];
            }

            // Every pair of detected points is compared, which is O(n²). The loop keeps the
            // longest pixel distance together with the physical distance between the same two
            // points.
            float dMaxLen = 0;
            float dPhyLen = 0;
            for (int i = 0; i < apcPixPts.Length; ++i)
            {
                for (int j = i + 1; j < apcPixPts.Length; ++j)
                {
                    float x = apcPixPts[i].X - apcPixPts[j].X;
                    float y = apcPixPts[i].Y - apcPixPts[j].Y;
                    float dLen = (float)Math.Sqrt(x * x + y * y);
                    if (dLen > dMaxLen)
                    {
                        dMaxLen = dLen;
                        pcPix1 = apcPixPts[i];
                        pcPix2 = apcPixPts[j];
                        x = apcPhyPts[i].X - apcPhyPts[j].X;
                        y = apcPhyPts[i].Y - apcPhyPts[j].Y;
                        dPhyLen = (float)Math.Sqrt(x * x + y * y);
                    }
                }
            }

            float retVal = 0;
            // The result is the physical length per pixel. For example, points 500 px apart that
            // are 25 units apart physically give 0.05. With fewer than two points, or a longest
            // distance of 0.1 px or less, the method returns 0 instead of dividing by a near-zero
            // length.
            if (dMaxLen > 0.1)
                retVal = dPhyLen / dMaxLen;

            return retVal;
        }

        //载入模板信息.nID:模板应用ID.返序列号
        public int loadTemplate(int nID, Bitmap pcTemplate, int nBorderContrast, Point[] apcOKROI = null, Point[][] apcNGROI = null)
        {
            // Returns nID unchanged, with LastError set, when the image cannot be used; otherwise
            // it returns whatever loadTemplateDll returns.
            int[] PathVerts;
            bool bOKPresence;
            bool bNGPresence;
            buildOKNGInfo(out PathVerts, out bOKPresence, out bNGPresence, apcOKROI, apcNGROI);

            Bitmap pcTemplateInner = pcTemplate;

            // 24bpp templates are converted to gray through Instance.DIB2Gray. Any other non-8-bit
            // format falls through to the format test below and fails.
            if (pcTemplate.PixelFormat == PixelFormat.Format24bppRgb)
            {
                pcTemplateInner = Instance.DIB2Gray(pcTemplate);
            }

            int retVal = nID;
            if (pcTemplateInner != null && pcTemplateInner.Width > 0 && pcTemplateInner.Height > 0 &&
                pcTemplateInner.PixelFormat == PixelFormat.Format8bppIndexed)
            {
                BitmapData tmplData = pcTemplateInner.LockBits(new Rectangle(0, 0, pcTemplateInner.Width, pcTemplateInner.Height),
                    ImageLockMode.ReadWrite, pcTemplateInner.PixelFormat);

                // The OK/NG regions restrict which part of the template the native routine
                // registers under nID.
                retVal = loadTemplateDll(nID, tmplData.Scan0,
                    tmplData.Width, tmplData.Stride, tmplData.Height, nBorderContrast, PathVerts, PathVerts.Length / 2, bOKPresence, bNGPresence);

                pcTemplateInner.UnlockBits(tmplData);
            }
            else
            {
                LastError = "图片只支持8位灰度图像.";
            }
            // Only the temporary gray conversion is disposed; the caller's bitmap is never
            // disposed here.
            if (pcTemplateInner != pcTemplate)
            {
                pcTemplateInner.Dispose();
            }
            return retVal;
        }

        //取得特征点坐标,需要在调用matchGray8前设定好
        public Point[] getCharactors(int nID)
        {
            // The buffer has room for 1024 points stored as x,y int pairs. The native routine is
            // told the point limit, not the int length.
            int nMaxNum = 1024;

            Point[] retVal = new Point[0];

            int[] tmplCharactor = new int[2 * nMaxNum];
            unsafe
            {
                fixed (int* pTmplCharactor = &tmplCharactor[0])
                {
                    IntPtr ptrTmplCharactor = new IntPtr(pTmplCharactor);

                    // num is the number of points the native routine reports for template nID, and
                    // the array is sized to exactly that count.
                    int num = getCharactorsDll(nID, ptrTmplCharactor, nMaxNum);

                    retVal = new Point[num];
                    for (int i = 0; i < num; i++)
                    {
                        retVal[i] = new Point(tmplCharactor[i * 2], tmplCharactor[i * 2 + 1]);
                    }
                }
            }
            return retVal;
        }

        //灰度图匹配.
        //fMaxRot:最大允许的旋转角度值.小于0.1度时不旋转.
        //fMinShapeMatch:识别的最小可信度
        //nMaxObjectNum:搜索的最大的匹配个数,小于1时不受限制,但会影响速度
        //pcSearchROI:匹配结果可能出现的范围,传入Rectangle.Empty表示全图
        public MatchInfo matchGray8(int nID, Bitmap pcGray, float fMaxRot, float fMinShapeMatch, int nMaxObjectNum, Rectangle pcSearchROI)
        {
            // The method returns null when the image is unsuitable or when the native call throws
            // before a result is built.
            MatchInfo retVal = null;

            if (pcGray != null && pcGray.Width > 0 && pcGray.Height > 0 &&
                pcGray.PixelFormat == PixelFormat.Format8bppIndexed)
            {
                Bitmap srcImg = pcGray;

                // An ROI with area 10 or less, including Rectangle.Empty, means the full image is
                // searched. In that case the ROI is reset to Empty so its X and Y cannot shift the
                // offsets. For example, a 3x3 ROI (area 9) searches the whole image.
                if (pcSearchROI.Width * pcSearchROI.Height > 10)//太小的区域对算法没有任何意义
                {
                    srcImg = pcGray.Clone(pcSearchROI, pcGray.PixelFormat);
                }
                else
                {
                    pcSearchROI = Rectangle.Empty;
                }

                BitmapData srcData = srcImg.LockBits(new Rectangle(0, 0, srcImg.Width, srcImg.Height),
                    ImageLockMode.ReadWrite, srcImg.PixelFormat);

                float fScore = 0;

                float rPhi = 0;
                float fOffX = 0;
                float fOffY = 0;
                try
                {
                    // The native routine receives twice nMaxObjectNum as well as nMaxObjectNum
                    // itself, and IntPtr.Zero as its last argument.
                    fScore = countMatchGray8Dll(nID, srcData.Scan0,
                        srcData.Width, srcData.Stride, srcData.Height,
                        fMaxRot, fMinShapeMatch, ref rPhi, ref fOffX, ref fOffY, nMaxObjectNum * 2, nMaxObjectNum, IntPtr.Zero);

                    retVal = new MatchInfo();
                    retVal.Angle = rPhi;
                    // This converts an offset measured from the crop's centre into one measured
                    // from pcGray's centre. For example, with a 1000-wide image, an ROI at X=200
                    // of width 400 and a native fOffX of 10, the result is 10+200+200-500 = -90.
                    retVal.OffX = fOffX + srcImg.Width / 2.0f + pcSearchROI.X - pcGray.Width / 2.0f;
                    retVal.OffY = fOffY + srcImg.Height / 2.0f + pcSearchROI.Y - pcGray.Height / 2.0f;
                    retVal.Reliability = fScore;

                    // The angle is folded into the range -180 to 180. For example, 270 becomes -90
                    // and -190 becomes 170.
                    while (retVal.Angle < -180)
                    {
                        retVal.Angle += 360;
                    }
                    while (retVal.Angle > 180)
                    {
                        retVal.Angle -= 360;
                    }

                }
                catch (Exception e)
                {
                    // A native failure is recorded as the exception message. If the throw happened
                    // before retVal was assigned, the method returns null.
                    LastError = e.Message;
                }

                // The lock is released after the try block, so an exception never leaves srcImg
                // locked, and the temporary crop is disposed.
                srcImg.UnlockBits(srcData);
                if (srcImg != pcGray)
                {
                    srcImg.Dispose();//释放掉临时使用的内存 
                }
            }
            else
            {
                LastError = "图片只支持8位灰度图像.";
            }
            return retVal;
        }

        //同matchGray8,在pcGray region of interest 里找最多nObjectNum个匹配的图像块
        public bool matchGray8Ext(int nID, Bitmap pcGray, float fMaxRot, float fMinShapeMatch, float fMinMatchRatio,
            int nMaxObjectNum, Rectangle pcSearchROI,
            out MatchInfo[] apcMIs)
        {
            // apcMIs stays an empty array on every failure path, including a native exception.
            apcMIs = new MatchInfo[0];

            if (pcGray != null && pcGray.Width > 0 && pcGray.Height > 0
                && pcGray.PixelFormat == PixelFormat.Format8bppIndexed)
            {
                Bitmap srcImg = pcGray;

                if (pcSearchROI.Width * pcSearchROI.Height > 10)//太小的区域对算法没有任何意义
                {
                    srcImg = pcGray.Clone(pcSearchROI, pcGray.PixelFormat);
                }
                else
                {
                    pcSearchROI = Rectangle.Empty;
                }

                BitmapData srcData = srcImg.LockBits(new Rectangle(0, 0, srcImg.Width, srcImg.Height),
                       ImageLockMode.ReadWrite, srcImg.PixelFormat);

                // The buffer has room for 1024 floats at 4 per match, so at most 256 records. Its
                // length is passed so the native routine can respect that limit.
                float[] pfRetVal = new float[1024];
                int num = 0;

                try
                {
                    unsafe
                    {
                        fixed (float* pRetVal = &pfRetVal[0])
                        {
                            num = countMatchGray8ExtDll(nID,
                                srcData.Scan0, srcData.Width, srcData.Stride, srcData.Height,
                                fMaxRot, fMinShapeMatch, fMinMatchRatio, new IntPtr(pRetVal), pfRetVal.Length, nMaxObjectNum * 2, nMaxObjectNum, IntPtr.Zero);
                        }
                    }

                    // Record i sits at floats i*4 to i*4+3 as offX, offY, angle, reliability. The
                    // offsets are rebased from the crop centre and the angles folded into -180 to
                    // 180, the same way as in matchGray8.
                    apcMIs = new MatchInfo[num];
                    for (int i = 0; i < apcMIs.Length; i++)
                    {
                        apcMIs[i] = new MatchInfo();
                        apcMIs[i].OffX = pfRetVal[i * 4] + srcImg.Width / 2.0f + pcSearchROI.X - pcGray.Width / 2.0f;
                        apcMIs[i].OffY = pfRetVal[i * 4 + 1] + srcImg.Height / 2.0f + pcSearchROI.Y - pcGray.Height / 2.0f;
                        apcMIs[i].Angle = pfRetVal[i * 4 + 2];
                        apcMIs[i].Reliability = pfRetVal[i * 4 + 3];

                        while (apcMIs[i].Angle < -180)
                        {
                            apcMIs[i].Angle += 360;
                        }
                        while (apcMIs[i].Angle > 180)
                        {
                            apcMIs[i].Angle -= 360;
                        }
                    }
                }
                catch (Exception e)
                {
                    // After a native exception the method still returns true with an empty array;
                    // only an unsuitable image makes it return false.
                    LastError = e.Message;
                }

                srcImg.UnlockBits(srcData);
                if (srcImg != pcGray)
                {
                    srcImg.Dispose();//释放掉临时使用的内存 
                }
            }
            else
            {
                LastError = "图片只支持8位灰度图像.";
                return false;
            }
            return true;
        }

        //查找轮廓毛刺
        public bool detectBorderBurrs(Bitmap pcGray, PointF[] acPathVerts,
            int nFlawMinThickness, int nFlawMinSize,
            int nFlawMaxWidth, int nFlawMaxHeight, int nContrast,
            out FlawInfo[] acFlawInfo,
            Bitmap Mask = null)
        {
            // acFlawInfo is set to an empty array before the checks so every false return gives a
            // non-null result. retVal stays true on every path that reaches the native call.
            acFlawInfo = new FlawInfo[0];
            bool retVal = true;

            if (pcGray.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                LastError = "必须是8位灰度图片.";
                return false;
            }

            if (Mask != null)
            {
                if (Mask.Width != pcGray.Width || Mask.Height != pcGray.Height)
                {
                    LastError = "遮罩尺寸必须和输入灰度图相同.";
                    return false;
                }
                if (Mask.PixelFormat != PixelFormat.Format8bppIndexed)
                {
                    LastError = "遮罩必须是8位灰度图片.";
                    return false;
                }
            }

            // Each PointF is flattened into consecutive x,y floats. The vertex count passed below
            // is acPathVerts.Length, not the float count.
            float[] afPathVerts = new float[acPathVerts.Length * 2];
            for (int i = 0; i < acPathVerts.Length; i++)
            {
                afPathVerts[i * 2] = acPathVerts[i].X;
                afPathVerts[i * 2 + 1] = acPathVerts[i].Y;
            }

            BitmapData GrayData = pcGray.LockBits(
                new Rectangle(0, 0, pcGray.Width, pcGray.Height),
                ImageLockMode.ReadWrite,
                pcGray.PixelFormat);

            int nFlawNum = 0;
            // The buffer holds 1000 ints at 6 per flaw, so at most 166 complete records fit. The
            // native routine receives the int length of 1000.
            int[] arrFlawInfo = new int[1000];

            IntPtr MaskPtr = IntPtr.Zero;
            BitmapData MaskData = null;
            if (Mask != null)
            {
                MaskData = Mask.LockBits(
                    new Rectangle(0, 0, Mask.Width, Mask.Height),
                    ImageLockMode.ReadWrite,
                    PixelFormat.Format8bppIndexed);
                MaskPtr = MaskData.Scan0;
            }

            unsafe
            {
                // An empty acPathVerts pins as a null pointer with a vertex count of 0.
                fixed (float* paPathVerts = afPathVerts)
                {
                    fixed (int* paFlawInfo = &arrFlawInfo[0])
                    {
                        nFlawNum = detectBorderBurrDll(GrayData.Scan0,
                            GrayData.Width,
                            GrayData.Stride,
                            GrayData.Height,
                            new IntPtr(paPathVerts), acPathVerts.Length,
                            nFlawMinThickness,
                            nFlawMinSize,
                            nFlawMaxWidth,
                            nFlawMaxHeight,
                            nContrast,
                            new IntPtr(paFlawInfo), arrFlawInfo.Length, MaskPtr);
                    }
                }
            }
            if (MaskData != null)
            {
                Mask.UnlockBits(MaskData);
            }
            pcGray.UnlockBits(GrayData);
            // Flaw i sits at ints i*6 to i*6+5 as x, y, width, height, angle, size. Only nFlawNum
            // records are copied.
            acFlawInfo = new FlawInfo[nFlawNum];
            for (int i = 0; i < acFlawInfo.Length; i++)
            {
                acFlawInfo[i].x = arrFlawInfo[i * 6];
                acFlawInfo[i].y = arrFlawInfo[i * 6 + 1];
                acFlawInfo[i].width = arrFlawInfo[i * 6 + 2];
                acFlawInfo[i].height = arrFlawInfo[i * 6 + 3];
                acFlawInfo[i].angle = arrFlawInfo[i * 6 + 4];
                acFlawInfo[i].size = arrFlawInfo[i * 6 + 5];
            }
            return retVal;
        }

        //找规定九宫格的mark点
        //nAccDeg:缩小图片以提升性能 2 too cruel 3 to slow 4 just right. 
        //nInaccuracyDeg:用于修正搜索范围的偏移量,使改请求的值大于需要的值
        public MatchInfo findMark(Bitmap pcGray, Bitmap pcTmpl,
            int nAccDeg, int nInaccuracyDeg,
            bool bUseMaskSrc,
            bool bUseMaskTmpl,
            bool bInverseSensative)
        {
            //图像缩小
            while (nAccDeg < 2) nAccDeg = 2;
            // nAccDeg is first raised to at least 2, then lowered until the template shrunk by
            // that many bit shifts covers at least 25 pixels. For example, a 20x20 template stops
            // at 2 (5x5=25), while a 12x12 template drops to 1 (6x6=36).
            while (nAccDeg > 0 && (pcTmpl.Width >> nAccDeg) * (pcTmpl.Height >> nAccDeg) < 25)
            {
                --nAccDeg;
            }
            //图像缩小 end

            MatchInfo retVal = null;

            // Both images must be non-empty 8-bit indexed bitmaps; otherwise the method returns
            // null with LastError set.
            if (pcGray != null && pcGray.Width > 0 && pcGray.Height > 0 && pcGray.PixelFormat == PixelFormat.Format8bppIndexed
               && pcTmpl != null && pcTmpl.Width > 0 && pcTmpl.Height > 0 && pcTmpl.PixelFormat == PixelFormat.Format8bppIndexed
                 )
            {
                retVal = new MatchInfo();//有些情况下不识别行为识别度0
                retVal.Reliability = 0;
                retVal.Angle = 0;

                BitmapData grayData = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height),
                  ImageLockMode.ReadWrite, pcGray.PixelFormat);
                BitmapData tmplData = pcTmpl.LockBits(new Rectangle(0, 0, pcTmpl.Width, pcTmpl.Height),
                  ImageLockMode.ReadWrite, pcTmpl.PixelFormat);

                int offX = 0;
                int offY = 0;
                // The native return value becomes the reliability, and the integer offsets are
                // stored as the routine writes them, without the centre rebasing that matchGray8
                // applies. The angle is always 0.
                retVal.Reliability = findMarkDll(grayData.Scan0, grayData.Width,
                grayData.Stride, grayData.Height,
                tmplData.Scan0, tmplData.Width,
                tmplData.Stride, tmplData.Height,
                nAccDeg, nInaccuracyDeg, bUseMaskSrc, bUseMaskTmpl, bInverseSensative, ref offX, ref offY);
                retVal.OffX = offX;
                retVal.OffY = offY;

                pcGray.UnlockBits(grayData);
                pcTmpl.UnlockBits(tmplData);
            }
            else
            {
                LastError = "图片只支持8位灰度图像.";
            }

            return retVal;

        }//findMark
    }//class
}//namespace
