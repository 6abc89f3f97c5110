/*
 * Wraps native image-processing entry points for System.Drawing bitmaps. Each public method first
 * checks the pixel format, locks the whole bitmap, and passes the raw scan pointer and size to a
 * native call, then unlocks it. For 8-bit calls that take no stride, a width that is not a
 * multiple of four is handled by copying the padded rows into a packed unmanaged buffer, running
 * the call there and copying the result back. Format failures set LastError and return false or
 * null, and nothing is changed. The matching methods turn native results (ref outputs or a flat
 * float array) into MatchInfo objects.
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
        /// Finds one placement of pcTmpl inside pcGray, with offset, angle and reliability, and
        /// returns null if either image is not an 8-bit indexed bitmap. nAccDeg is adjusted here
        /// before it reaches the native search.
        /// </summary>
        public MatchInfo findMarkWithSmallAngle(Bitmap pcGray, Bitmap pcTmpl, int nAccDeg, int nInaccuracyDeg, bool bUseMaskSrc, bool bUseMaskTmpl, bool bInverseSensative)
        {

            // Acts as a one-time floor: any value below 2 becomes 2, and the loop then exits
            // because the condition no longer holds.
            while (nAccDeg < 2)
            {
                nAccDeg = 2;
            }

            // Lowers nAccDeg until the template, shrunk by 2^nAccDeg on each side, still has at
            // least 25 pixels. For a 40x40 template starting at 4: 40>>4 = 2 gives 4 pixels, so it
            // drops to 3, and 40>>3 = 5 gives 25, so it stops at 3. An 8x8 template falls through
            // 2 and 1 to 0, below the earlier floor of 2. pcTmpl is read here before the null
            // check below.
            while (nAccDeg > 0)
            {
                if ((pcTmpl.Width >> nAccDeg) * (pcTmpl.Height >> nAccDeg) < 25)
                {
                    nAccDeg--;
                }
                else
                {
                    break;
                }
            }
            
            // Stays null when the format check fails, so callers must test the result before use.
            MatchInfo pmi = null;

            if (pcGray != null && pcGray.Width > 0 && pcGray.Height > 0 && pcGray.PixelFormat == PixelFormat.Format8bppIndexed
                && pcTmpl != null && pcTmpl.Width > 0 && pcTmpl.Height > 0 && pcTmpl.PixelFormat == PixelFormat.Format8bppIndexed)
            {
                // Reliability and Angle start at zero and are overwritten after the native call,
                // so a returned object always carries the native result.
                pmi = new MatchInfo();
                pmi.Reliability = 0.0f;
                pmi.Angle = 0.0f;

                BitmapData swSrc, swTmp;

                // Both bitmaps stay locked for the whole native call, because Scan0 is only valid
                // while the lock is held.
                swSrc = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite, pcGray.PixelFormat);
                swTmp = pcTmpl.LockBits(new Rectangle(0, 0, pcTmpl.Width, pcTmpl.Height), ImageLockMode.ReadWrite, pcTmpl.PixelFormat);

                Int32 n32OffX = 0, n32OffY = 0;
                Single fAngle = 0.0f;
                // The native function's return value becomes Reliability, and the offset and angle
                // come back through the three ref variables.
                pmi.Reliability = findMarkWidthSmallAngleDll(swSrc.Scan0, swSrc.Width, swSrc.Stride, swSrc.Height,
                    swTmp.Scan0, swTmp.Width, swTmp.Stride, swTmp.Height,
                    nAccDeg, nInaccuracyDeg, bUseMaskSrc, bUseMaskTmpl, bInverseSensative,
                    ref n32OffX, ref n32OffY, ref fAngle);
                // The integer offsets are widened into the MatchInfo fields.
                pmi.OffX = n32OffX;
                pmi.OffY = n32OffY;
                pmi.Angle = fAngle;

                // Unlocking after the results are copied releases the pixel buffers back to GDI+.
                pcGray.UnlockBits(swSrc);
                pcTmpl.UnlockBits(swTmp);
            }
            else
            {
                // The format error is reported only through LastError, and the method returns
                // null.
                LastError = "图片只支持8位灰度图像.";
            }
            return pmi;
        }

        /// <summary>
        /// Finds every placement of pcTmpl in pcGray scoring at least fMinMatch, with no angle
        /// search. It returns true with the matches in apcMIs, or false with an empty array when a
        /// format is wrong.
        /// </summary>
        public bool findMarkExt(Bitmap pcGray, Bitmap pcTmpl, int nAccDeg, int nInaccuracyDeg, float fMinMatch, bool bUseMaskSrc, bool bUseMaskTmpl, bool bInverseSensative, out MatchInfo[] apcMIs)
        {
            // Unlike the single-match search, nAccDeg is clamped to 2..5 and is not reduced for
            // small templates.
            if (nAccDeg < 2)
            {
                nAccDeg = 2;
            }
            if (nAccDeg > 5)
            {
                nAccDeg = 5;
            }
            // The out parameter gets an empty array first, so callers see zero matches rather than
            // null on the failure path.
            apcMIs = new MatchInfo[0];
            if (pcGray != null && pcGray.Width > 0 && pcGray.Height > 0 && pcGray.PixelFormat == PixelFormat.Format8bppIndexed
                && pcTmpl != null && pcTmpl.Width > 0 && pcTmpl.Height > 0 && pcTmpl.PixelFormat == PixelFormat.Format8bppIndexed)
            {
                BitmapData swSrc, swTmp;

                swSrc = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite, pcGray.PixelFormat);
                swTmp = pcTmpl.LockBits(new Rectangle(0, 0, pcTmpl.Width, pcTmpl.Height), ImageLockMode.ReadWrite, pcTmpl.PixelFormat);

                // The native call writes up to 1024 results of three floats each (x, y, score)
                // into one flat buffer of 3072 floats.
                const int nMaxCoupleCount = 1024;
                const int nSingleCoupleDataCount = 3;
                float[] afResult = new float[nMaxCoupleCount * nSingleCoupleDataCount];

                int nResultCoupleCount;

                unsafe
                {
                    // Pinning the array keeps the garbage collector from moving it while native
                    // code writes through the pointer.
                    fixed (float* p32fResult = &afResult[0])
                    {
                        // The return value is the number of triples written, and nMaxCoupleCount
                        // tells the native side the buffer's capacity.
                        nResultCoupleCount = findMarkExtDll(swSrc.Scan0, swSrc.Width, swSrc.Stride, swSrc.Height,
                            swTmp.Scan0, swTmp.Width, swTmp.Stride, swTmp.Height,
                            nAccDeg, nInaccuracyDeg, fMinMatch,
                            bUseMaskSrc, bUseMaskTmpl, bInverseSensative,
                            (IntPtr)p32fResult, nMaxCoupleCount);
                    }
                }
                // The result array is sized from the native count, so a count of zero yields an
                // empty array and still returns true.
                apcMIs = new MatchInfo[nResultCoupleCount];
                for (int i = 0; i < apcMIs.Length; i++)
                {
                    apcMIs[i] = new MatchInfo();
                    // Result i occupies floats 3i..3i+2. For example, i = 2 reads afResult[6] as
                    // X, [7] as Y and [8] as reliability.
                    apcMIs[i].OffX = afResult[i * nSingleCoupleDataCount + 0];
                    apcMIs[i].OffY = afResult[i * nSingleCoupleDataCount + 1];
                    // This search reports no rotation, so Angle is fixed at zero.
                    apcMIs[i].Angle = 0.0f;
                    apcMIs[i].Reliability = afResult[i * nSingleCoupleDataCount + 2];
                }

                pcGray.UnlockBits(swSrc);
                pcTmpl.UnlockBits(swTmp);
                return true;
            }
            else
            {
                LastError = "图片只支持8位灰度图像.";
                return false;
            }
        }

        /// <summary>
        /// Runs a native step over an 8-bit image using an 8-bit mask. Both images are passed with
        /// their strides, so no repacking is done. It returns false and sets LastError if either
        /// image is null, empty or not 8-bit indexed.
        /// </summary>
        public bool applyMask2Bmp(Bitmap pcGray, Bitmap pcMask)
        {
            bool bRet = false;

            if (pcGray != null && pcGray.Width > 0 && pcGray.Height > 0 && pcGray.PixelFormat == PixelFormat.Format8bppIndexed
                && pcMask != null && pcMask.Width > 0 && pcMask.Height > 0 && pcMask.PixelFormat == PixelFormat.Format8bppIndexed)
            {
                BitmapData swSrc = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite, pcGray.PixelFormat);
                BitmapData swMask = pcMask.LockBits(new Rectangle(0, 0, pcMask.Width, pcMask.Height), ImageLockMode.ReadWrite, pcMask.PixelFormat);

                applyMask2BmpDll(swSrc.Scan0, swSrc.Width, swSrc.Stride, swSrc.Height, swMask.Scan0, swMask.Width, swMask.Stride, swMask.Height);

                pcGray.UnlockBits(swSrc);
                pcMask.UnlockBits(swMask);

                bRet = true;

            }
            else
            {
                LastError = "图片只支持8位灰度图像.";
            }

            return bRet;
        }

        /// <summary>
        /// Passes polygon regions, one OK outline and several NG outlines, to a native step over an
        /// 8-bit image. pcGray is not null-checked, and it always returns true once the format
        /// check passes.
        /// </summary>
        public bool applyROI2Bmp(Bitmap pcGray, Point[] apcOKROI = null, Point[][] apcNGROI = null)
        {
            if (pcGray.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                LastError = "必须是8位灰度图片.";
                return false;
            }

            int[] aryntInfo;
            bool bUseOK, bUseNG;
            // buildOKNGInfo flattens the optional polygons into one int array, plus flags telling
            // the native side which region kinds are present.
            buildOKNGInfo(out aryntInfo, out bUseOK, out bUseNG, apcOKROI, apcNGROI);

            BitmapData bitmapData = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite, PixelFormat.Format8bppIndexed);

            // The element count is halved before passing, so the array is treated as pairs. Ten
            // ints, for example, are sent as a count of 5.
            applyROI2BmpDll(bitmapData.Scan0, bitmapData.Width, bitmapData.Stride, bitmapData.Height, aryntInfo, aryntInfo.Length / 2, bUseOK, bUseNG);

            pcGray.UnlockBits(bitmapData);

            return true;
        }

        /// <summary>
        /// Builds a new 24-bit RGB bitmap of the same size from an 8-bit image and returns it, or
        /// returns null with LastError set if the source is not 8-bit indexed.
        /// </summary>
        public Bitmap Gray2DIB(Bitmap pcGray)
        {
            if (pcGray.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                LastError = "图片非8位彩图.";
                return null;
            }

            Bitmap pc24bpp = new Bitmap(pcGray.Width, pcGray.Height, PixelFormat.Format24bppRgb);

            BitmapData pcGraday = pcGray.LockBits(new Rectangle(0, 0, pcGray.Width, pcGray.Height), ImageLockMode.ReadWrite, pcGray.PixelFormat);
            BitmapData pc24bppd = pc24bpp.LockBits(new Rectangle(0, 0, pc24bpp.Width, pc24bpp.Height), ImageLockMode.ReadWrite, pc24bpp.PixelFormat);
            IntPtr yData = pcGraday.Scan0;
            IntPtr dDIBData = pc24bppd.Scan0;

            // (Width + 3) >> 2 << 2 rounds the width up to a multiple of four, because + binds
            // tighter than the shifts. A width of 10 gives 12, which differs, so the packed path
            // runs. A width of 12 gives 12, so the locked rows are passed directly.
            if (pcGray.Width + 3 >> 2 << 2 != pcGray.Width)
            {
                // The temporary buffer holds exactly Width*Height bytes, one unpadded row after
                // another, and is freed right after the conversion.
                IntPtr hw8PackedY = Marshal.AllocHGlobal(pcGray.Width * pcGray.Height);
                GrayAligned2GrayDll(yData, hw8PackedY, pcGray.Width, pcGray.Height);
                Gray2DIBDll(hw8PackedY, dDIBData, pcGray.Width, pcGray.Height);
                Marshal.FreeHGlobal(hw8PackedY);
            }
            else
            {
                Gray2DIBDll(yData, dDIBData, pcGray.Width, pcGray.Height);
            }

            pc24bpp.UnlockBits(pc24bppd);
            pcGray.UnlockBits(pcGraday);

            return pc24bpp;
        }

        /// <summary>
        /// Creates a new 8-bit bitmap holding one channel of a 24-bit image, or returns null if the
        /// input is not 24-bit RGB.
        /// </summary>
        public Bitmap DIBGetRChannel(Bitmap pcBmp)
        {
            if (pcBmp.PixelFormat != PixelFormat.Format24bppRgb)
            {
                LastError = "图片非24位彩图.";
                return null;
            }
            Bitmap pcR = new Bitmap(pcBmp.Width, pcBmp.Height, PixelFormat.Format8bppIndexed);
            BitmapData pcBmpd = pcBmp.LockBits(new Rectangle(0, 0, pcBmp.Width, pcBmp.Height), ImageLockMode.ReadWrite, pcBmp.PixelFormat);
            BitmapData pcRd = pcR.LockBits(new Rectangle(0, 0, pcR.Width, pcR.Height), ImageLockMode.ReadWrite, pcR.PixelFormat);
            IntPtr dDIBData = pcBmpd.Scan0;
            IntPtr rData = pcRd.Scan0;

            // The native call writes packed rows, so for widths that are not multiples of four it
            // fills a temporary buffer. That buffer is then spread into the destination's padded
            // rows.
            if (pcBmp.Width + 3 >> 2 << 2 != pcBmp.Width)
            {
                IntPtr hw8PackedR = Marshal.AllocHGlobal(pcBmp.Width * pcBmp.Height);
                DIBGetRChannelDll(dDIBData, hw8PackedR, pcBmp.Width, pcBmp.Height);
                Gray2GrayAlignedDll(hw8PackedR, rData, pcBmp.Width, pcBmp.Height);
                Marshal.FreeHGlobal(hw8PackedR);
            }
            else
            {
                DIBGetRChannelDll(dDIBData, rData, pcBmp.Width, pcBmp.Height);
            }

            pcR.UnlockBits(pcRd);
            pcBmp.UnlockBits(pcBmpd);

            return pcR;
        }

        /// <summary>
        /// Same flow as DIBGetRChannel, but the native call extracts the green channel.
        /// </summary>
        public Bitmap DIBGetGChannel(Bitmap pcBmp)
        {
            if (pcBmp.PixelFormat != PixelFormat.Format24bppRgb)
            {
                LastError = "图片非24位彩图.";
                return null;
            }
            Bitmap pcG = new Bitmap(pcBmp.Width, pcBmp.Height, PixelFormat.Format8bppIndexed);
            BitmapData pcBmpd = pcBmp.LockBits(new Rectangle(0, 0, pcBmp.Width, pcBmp.Height), ImageLockMode.ReadWrite, pcBmp.PixelFormat);
            BitmapData pcGd = pcG.LockBits(new Rectangle(0, 0, pcG.Width, pcG.Height), ImageLockMode.ReadWrite, pcG.PixelFormat);
            IntPtr dDIBData = pcBmpd.Scan0;
            IntPtr gData = pcGd.Scan0;

            // The width check and packed round-trip match the red-channel version.
            if (pcBmp.Width + 3 >> 2 << 2 != pcBmp.Width)
            {
                IntPtr hw8PackedG = Marshal.AllocHGlobal(pcBmp.Width * pcBmp.Height);
                DIBGetGChannelDll(dDIBData, hw8PackedG, pcBmp.Width, pcBmp.Height);
                Gray2GrayAlignedDll(hw8PackedG, gData, pcBmp.Width, pcBmp.Height);
                Marshal.FreeHGlobal(hw8PackedG);
            }
            else
            {
                DIBGetGChannelDll(dDIBData, gData, pcBmp.Width, pcBmp.Height);
            }

            pcG.UnlockBits(pcGd);
            pcBmp.UnlockBits(pcBmpd);

            return pcG;
        }

        /// <summary>
        /// Same flow as DIBGetRChannel, but the native call extracts the blue channel.
        /// </summary>
        public Bitmap DIBGetBChannel(Bitmap pcBmp)
        {
            if (pcBmp.PixelFormat != PixelFormat.Format24bppRgb)
            {
                LastError = "图片非24位彩图.";
                return null;
            }
            Bitmap pcB = new Bitmap(pcBmp.Width, pcBmp.Height, PixelFormat.Format8bppIndexed);
            BitmapData pcBmpd = pcBmp.LockBits(new Rectangle(0, 0, pcBmp.Width, pcBmp.Height), ImageLockMode.ReadWrite, pcBmp.PixelFormat);
            BitmapData pcBd = pcB.LockBits(new Rectangle(0, 0, pcB.Width, pcB.Height), ImageLockMode.ReadWrite, pcB.PixelFormat);
            IntPtr dDIBData = pcBmpd.Scan0;
            IntPtr bData = pcBd.Scan0;

            // The width check and packed round-trip match the red-channel version.
            if (pcBmp.Width + 3 >> 2 << 2 != pcBmp.Width)
            {
                IntPtr hw8PackedB = Marshal.AllocHGlobal(pcBmp.Width * pcBmp.Height);
                DIBGetBChannelDll(dDIBData, hw8PackedB, pcBmp.Width, pcBmp.Height);
                Gray2GrayAlignedDll(hw8PackedB, bData, pcBmp.Width, pcBmp.Height);
                Marshal.FreeHGlobal(hw8PackedB);
            }
            else
            {
                DIBGetBChannelDll(dDIBData, bData, pcBmp.Width, pcBmp.Height);
            }

            pcB.UnlockBits(pcBd);
            pcBmp.UnlockBits(pcBmpd);

            return pcB;
        }

        /// <summary>
        /// Shifts the content of an 8-bit image in place by nOffX and nOffY in native code. The
        /// stride is passed, so any width works without repacking.
        /// </summary>
        public bool moveGray(Bitmap pcBmp, int nOffX, int nOffY)
        {
            if (pcBmp.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                LastError = "图片非8位灰度图片.";
                return false;
            }

            BitmapData swSrc = pcBmp.LockBits(new Rectangle(0, 0, pcBmp.Width, pcBmp.Height), ImageLockMode.ReadWrite, pcBmp.PixelFormat);
            moveGrayDll(swSrc.Scan0, swSrc.Width, swSrc.Stride, swSrc.Height, nOffX, nOffY);
            pcBmp.UnlockBits(swSrc);

            return true;
        }

        /// <summary>
        /// Runs a native neighbourhood operation nTimes on an 8-bit image in place. The image goes
        /// through the packed round-trip when its width is not a multiple of four.
        /// </summary>
        public bool expand(Bitmap pcBmp, int nTimes)
        {
            if (pcBmp.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                LastError = "图片非8位灰度图片.";
                return false;
            }

            BitmapData bitmapSrc = pcBmp.LockBits(new Rectangle(0, 0, pcBmp.Width, pcBmp.Height), ImageLockMode.ReadWrite, pcBmp.PixelFormat);
            IntPtr pY = bitmapSrc.Scan0;

            // In the packed path the result is copied back into pY before unlocking. Skipping that
            // copy would leave the bitmap unchanged.
            if (pcBmp.Width + 3 >> 2 << 2 != pcBmp.Width)
            {
                IntPtr hw8PackedY = Marshal.AllocHGlobal(pcBmp.Width * pcBmp.Height);
                GrayAligned2GrayDll(pY, hw8PackedY, pcBmp.Width, pcBmp.Height);
                expandDll(hw8PackedY, pcBmp.Width, pcBmp.Height, nTimes);
                Gray2GrayAlignedDll(hw8PackedY, pY, pcBmp.Width, pcBmp.Height);
                Marshal.FreeHGlobal(hw8PackedY);
            }
            else
            {
                expandDll(pY, pcBmp.Width, pcBmp.Height, nTimes);
            }

            pcBmp.UnlockBits(bitmapSrc);

            return true;
        }

        /// <summary>
        /// Same in-place pattern as expand, calling the native erode routine with the unchanged
        /// nTimes.
        /// </summary>
        public bool erode(Bitmap pcBmp, int nTimes)
        {
            if (pcBmp.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                LastError = "图片非8位灰度图片.";
                return false;
            }

            BitmapData swSrc = pcBmp.LockBits(new Rectangle(0, 0, pcBmp.Width, pcBmp.Height), ImageLockMode.ReadWrite, pcBmp.PixelFormat);
            IntPtr pY = swSrc.Scan0;

            // The native routine takes no stride, so unaligned widths are packed, processed and
            // written back.
            if (pcBmp.Width + 3 >> 2 << 2 != pcBmp.Width)
            {
                IntPtr hw8PackedY = Marshal.AllocHGlobal(pcBmp.Width * pcBmp.Height);
                GrayAligned2GrayDll(pY, hw8PackedY, pcBmp.Width, pcBmp.Height);
                erodeDll(hw8PackedY, pcBmp.Width, pcBmp.Height, nTimes);
                Gray2GrayAlignedDll(hw8PackedY, pY, pcBmp.Width, pcBmp.Height);
                Marshal.FreeHGlobal(hw8PackedY);
            }
            else
            {
                erodeDll(pY, pcBmp.Width, pcBmp.Height, nTimes);
            }

            pcBmp.UnlockBits(swSrc);

            return true;
        }

        /// <summary>
        /// Applies a native automatic threshold to an 8-bit image in place. It takes no parameters
        /// beyond the pixels and size.
        /// </summary>
        public bool AutoThreshold(Bitmap pcBmp)
        {
            if (pcBmp.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                LastError = "图片非8位灰度图片.";
                return false;
            }

            BitmapData swSrc = pcBmp.LockBits(new Rectangle(0, 0, pcBmp.Width, pcBmp.Height), ImageLockMode.ReadWrite, pcBmp.PixelFormat);
            IntPtr pY = swSrc.Scan0;

            // For unaligned widths, the packed buffer lets the native routine treat the image as
            // one continuous Width*Height block.
            if (pcBmp.Width + 3 >> 2 << 2 != pcBmp.Width)
            {
                IntPtr hw8PackedY = Marshal.AllocHGlobal(pcBmp.Width * pcBmp.Height);
                GrayAligned2GrayDll(pY, hw8PackedY, pcBmp.Width, pcBmp.Height);
                AutoThresholdDll(hw8PackedY, pcBmp.Width, pcBmp.Height);
                Gray2GrayAlignedDll(hw8PackedY, pY, pcBmp.Width, pcBmp.Height);
                Marshal.FreeHGlobal(hw8PackedY);
            }
            else
            {
                AutoThresholdDll(pY, pcBmp.Width, pcBmp.Height);
            }
            pcBmp.UnlockBits(swSrc);

            return true;
        }

        /// <summary>
        /// Private in-place native pass over an 8-bit image, using the same format check and packed
        /// round-trip as the public filters.
        /// </summary>
        private bool inverseGray(Bitmap pcBmp)
        {
            if (pcBmp.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                LastError = "图片非8位灰度图片.";
                return false;
            }

            BitmapData swSrc = pcBmp.LockBits(new Rectangle(0, 0, pcBmp.Width, pcBmp.Height), ImageLockMode.ReadWrite, pcBmp.PixelFormat);
            IntPtr pY = swSrc.Scan0;

            // The round-trip order is pack, process, then unpack into the locked rows. The free
            // comes last, after the data is copied back.
            if (pcBmp.Width + 3 >> 2 << 2 != pcBmp.Width)
            {
                IntPtr hw8PackedY = Marshal.AllocHGlobal(pcBmp.Width * pcBmp.Height);
                GrayAligned2GrayDll(pY, hw8PackedY, pcBmp.Width, pcBmp.Height);
                inverseGrayDll(hw8PackedY, pcBmp.Width, pcBmp.Height);
                Gray2GrayAlignedDll(hw8PackedY, pY, pcBmp.Width, pcBmp.Height);
                Marshal.FreeHGlobal(hw8PackedY);
            }
            else
            {
                inverseGrayDll(pY, pcBmp.Width, pcBmp.Height);
            }
            pcBmp.UnlockBits(swSrc);

            return true;
        }

        /// <summary>
        /// Private in-place native pass that forwards fGamma unchanged, using the shared packing
        /// pattern.
        /// </summary>
        private bool Gamma(Bitmap pcBmp, float fGamma)
        {
            if (pcBmp.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                LastError = "图片非8位灰度图片.";
                return false;
            }

            BitmapData swSrc = pcBmp.LockBits(new Rectangle(0, 0, pcBmp.Width, pcBmp.Height), ImageLockMode.ReadWrite, pcBmp.PixelFormat);
            IntPtr pY = swSrc.Scan0;

            // Widths that are multiples of four have no row padding, so the locked buffer is used
            // directly.
            if (pcBmp.Width + 3 >> 2 << 2 != pcBmp.Width)
            {
                IntPtr hw8PackedY = Marshal.AllocHGlobal(pcBmp.Width * pcBmp.Height);
                GrayAligned2GrayDll(pY, hw8PackedY, pcBmp.Width, pcBmp.Height);
                GammaDll(hw8PackedY, pcBmp.Width, pcBmp.Height, fGamma);
                Gray2GrayAlignedDll(hw8PackedY, pY, pcBmp.Width, pcBmp.Height);
                Marshal.FreeHGlobal(hw8PackedY);
            }
            else
            {
                GammaDll(pY, pcBmp.Width, pcBmp.Height, fGamma);
            }
            pcBmp.UnlockBits(swSrc);

            return true;
        }

        /// <summary>
        /// Private in-place native pass that forwards the two cut fractions unchanged to the native
        /// histogram routine.
        /// </summary>
        private bool fitHistogram(Bitmap pcBmp, float fBlackCut, float fWhiteCut)
        {
            if (pcBmp.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                LastError = "图片非8位灰度图片.";
                return false;
            }

            BitmapData swSrc = pcBmp.LockBits(new Rectangle(0, 0, pcBmp.Width, pcBmp.Height), ImageLockMode.ReadWrite, pcBmp.PixelFormat);
            IntPtr pY = swSrc.Scan0;

            // Packing keeps the native routine from seeing the padding bytes at row ends as
            // pixels.
            if (pcBmp.Width + 3 >> 2 << 2 != pcBmp.Width)
            {
                IntPtr hw8PackedY = Marshal.AllocHGlobal(pcBmp.Width * pcBmp.Height);
                GrayAligned2GrayDll(pY, hw8PackedY, pcBmp.Width, pcBmp.Height);
                fitHistogramDll(hw8PackedY, pcBmp.Width, pcBmp.Height, fBlackCut, fWhiteCut);
                Gray2GrayAlignedDll(hw8PackedY, pY, pcBmp.Width, pcBmp.Height);
                Marshal.FreeHGlobal(hw8PackedY);
            }
            else
            {
                fitHistogramDll(pY, pcBmp.Width, pcBmp.Height, fBlackCut, fWhiteCut);
            }
            pcBmp.UnlockBits(swSrc);

            return true;
        }

        /// <summary>
        /// Public in-place native pass that forwards nAddBrightNess unchanged. It returns false
        /// only on a wrong format.
        /// </summary>
        public bool AdjustGray(Bitmap pcBmp, int nAddBrightNess)
        {
            if (pcBmp.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                LastError = "图片非8位灰度图片.";
                return false;
            }

            BitmapData swSrc = pcBmp.LockBits(new Rectangle(0, 0, pcBmp.Width, pcBmp.Height), ImageLockMode.ReadWrite, pcBmp.PixelFormat);
            IntPtr pY = swSrc.Scan0;

            // The unaligned path copies out, processes and copies back, as in the other
            // single-image filters.
            if (pcBmp.Width + 3 >> 2 << 2 != pcBmp.Width)
            {
                IntPtr hw8PackedY = Marshal.AllocHGlobal(pcBmp.Width * pcBmp.Height);
                GrayAligned2GrayDll(pY, hw8PackedY, pcBmp.Width, pcBmp.Height);
                AdjustGrayDll(hw8PackedY, pcBmp.Width, pcBmp.Height, nAddBrightNess);
                Gray2GrayAlignedDll(hw8PackedY, pY, pcBmp.Width, pcBmp.Height);
                Marshal.FreeHGlobal(hw8PackedY);
            }
            else
            {
                AdjustGrayDll(pY, pcBmp.Width, pcBmp.Height, nAddBrightNess);
            }
            pcBmp.UnlockBits(swSrc);

            return true;
        }

        /// <summary>
        /// Private in-place native pass with a detail width and three flags, forwarded in the same
        /// order to the native call.
        /// </summary>
        private bool findDetail(Bitmap pcBmp, int nMaxDetailWidth, bool bHer, bool bVer, bool bBorderCut)
        {
            if (pcBmp.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                LastError = "图片非8位灰度图片.";
                return false;
            }
            BitmapData swSrc = pcBmp.LockBits(new Rectangle(0, 0, pcBmp.Width, pcBmp.Height), ImageLockMode.ReadWrite, pcBmp.PixelFormat);
            IntPtr pY = swSrc.Scan0;

            // The same four-byte alignment test chooses between the packed buffer and direct
            // processing.
            if (pcBmp.Width + 3 >> 2 << 2 != pcBmp.Width)
            {
                IntPtr hw8PackedY = Marshal.AllocHGlobal(pcBmp.Width * pcBmp.Height);
                GrayAligned2GrayDll(pY, hw8PackedY, pcBmp.Width, pcBmp.Height);
                findDetailDll(hw8PackedY, pcBmp.Width, pcBmp.Height, nMaxDetailWidth, bHer, bVer, bBorderCut);
                Gray2GrayAlignedDll(hw8PackedY, pY, pcBmp.Width, pcBmp.Height);
                Marshal.FreeHGlobal(hw8PackedY);
            }
            else
            {
                findDetailDll(pY, pcBmp.Width, pcBmp.Height, nMaxDetailWidth, bHer, bVer, bBorderCut);
            }

            pcBmp.UnlockBits(swSrc);

            return true;
        }

        /// <summary>
        /// Public counterpart taking the same arguments as findDetail, but calling filterDetailDll
        /// in place.
        /// </summary>
        public bool filterDetail(Bitmap pcBmp, int nMaxDetailWidth, bool bHer, bool bVer, bool bBorderCut)
        {
            if (pcBmp.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                LastError = "图片非8位灰度图片.";
                return false;
            }
            BitmapData swSrc = pcBmp.LockBits(new Rectangle(0, 0, pcBmp.Width, pcBmp.Height), ImageLockMode.ReadWrite, pcBmp.PixelFormat);
            IntPtr pY = swSrc.Scan0;

            // Unaligned widths go through the packed buffer, so the native call sees Width*Height
            // contiguous bytes.
            if (pcBmp.Width + 3 >> 2 << 2 != pcBmp.Width)
            {
                IntPtr hw8PackedY = Marshal.AllocHGlobal(pcBmp.Width * pcBmp.Height);
                GrayAligned2GrayDll(pY, hw8PackedY, pcBmp.Width, pcBmp.Height);
                filterDetailDll(hw8PackedY, pcBmp.Width, pcBmp.Height, nMaxDetailWidth, bHer, bVer, bBorderCut);
                Gray2GrayAlignedDll(hw8PackedY, pY, pcBmp.Width, pcBmp.Height);
                Marshal.FreeHGlobal(hw8PackedY);
            }
            else
            {
                filterDetailDll(pY, pcBmp.Width, pcBmp.Height, nMaxDetailWidth, bHer, bVer, bBorderCut);
            }

            pcBmp.UnlockBits(swSrc);

            return true;
        }

        /// <summary>
        /// Public in-place native pass over an 8-bit image with an area range, nMinArea to
        /// nMaxArea, forwarded unchanged.
        /// </summary>
        public bool filterArea(Bitmap pcBmp, int nMinArea, int nMaxArea)
        {
            if (pcBmp.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                LastError = "图片非8位灰度图片.";
                return false;
            }
            BitmapData swSrc = pcBmp.LockBits(new Rectangle(0, 0, pcBmp.Width, pcBmp.Height), ImageLockMode.ReadWrite, pcBmp.PixelFormat);
            IntPtr pY = swSrc.Scan0;

            // The packed round-trip is the same as the other filters, and the bitmap is unlocked
            // only after the write-back.
            if (pcBmp.Width + 3 >> 2 << 2 != pcBmp.Width)
            {
                IntPtr hw8PackedY = Marshal.AllocHGlobal(pcBmp.Width * pcBmp.Height);
                GrayAligned2GrayDll(pY, hw8PackedY, pcBmp.Width, pcBmp.Height);
                filterAreaDll(hw8PackedY, pcBmp.Width, pcBmp.Height, nMinArea, nMaxArea);
                Gray2GrayAlignedDll(hw8PackedY, pY, pcBmp.Width, pcBmp.Height);
                Marshal.FreeHGlobal(hw8PackedY);
            }
            else
            {
                filterAreaDll(pY, pcBmp.Width, pcBmp.Height, nMinArea, nMaxArea);
            }

            pcBmp.UnlockBits(swSrc);

            return true;
        }

        /// <summary>
        /// Static helper returning a new bitmap with the same size, format and pixel bytes as
        /// pcBmp. It does no format check and does not set LastError.
        /// </summary>
        public static Bitmap copyBmp(Bitmap pcBmp)
        {
            Bitmap pcCopy = new Bitmap(pcBmp.Width, pcBmp.Height, pcBmp.PixelFormat);
            BitmapData pcBmpd = pcBmp.LockBits(new Rectangle(0, 0, pcBmp.Width, pcBmp.Height), ImageLockMode.ReadOnly, pcBmp.PixelFormat);
            BitmapData pcCopyd = pcCopy.LockBits(new Rectangle(0, 0, pcCopy.Width, pcCopy.Height), ImageLockMode.WriteOnly, pcCopy.PixelFormat);

            // One block copy of Stride*Height bytes works because the copy has the same width and
            // format, and therefore the same stride. For a 10x5 8-bit image with stride 12, that
            // is 60 bytes.
            memcpy(pcCopyd.Scan0, pcBmpd.Scan0, (uint)(pcBmpd.Stride * pcBmpd.Height));

            pcBmp.UnlockBits(pcBmpd);
            pcCopy.UnlockBits(pcCopyd);

            // 8-bit copies get a grey palette where index i maps to grey level i. The palette is
            // read, edited and assigned back, because edits to the object returned by Palette do
            // not reach the bitmap until it is set again.
            if (pcCopy.PixelFormat == PixelFormat.Format8bppIndexed)
            {
                ColorPalette palette = pcCopy.Palette;
                for (int i = 0; i < palette.Entries.Length; i++)
                {
                    palette.Entries[i] = Color.FromArgb(i, i, i);
                }
                pcCopy.Palette = palette;
            }

            return pcCopy;
        }

        /// <summary>
        /// Copies a nWidth x nHeight region starting at (nStartX, nStartY) into pcSubBmp. It reuses
        /// the caller's bitmap when it fits, otherwise it disposes it and creates a new one. It
        /// accepts 8-bit indexed, 16-bit greyscale and 24-bit RGB images only.
        /// </summary>
        public bool getSub(Bitmap pcBmp, int nStartX, int nStartY, int nWidth, int nHeight, ref Bitmap pcSubBmp)
        {
            if (pcBmp.PixelFormat != PixelFormat.Format24bppRgb && pcBmp.PixelFormat != PixelFormat.Format8bppIndexed && pcBmp.PixelFormat != PixelFormat.Format16bppGrayScale)
            {
                LastError = "图片必须为8位或16位或24位.";
                return false;
            }

            // A zero or negative size is rejected before any bitmap is touched, so pcSubBmp is
            // left as passed in.
            if (nWidth <= 0 || nHeight <= 0)
            {
                LastError = "子图尺寸不得小于1";
                return false;
            }

            // A wrong format or size disposes the caller's bitmap and clears the reference.
            // Callers must not keep another reference to the old object.
            if (pcSubBmp != null)
            {
                if (pcBmp.PixelFormat != pcSubBmp.PixelFormat)
                {
                    pcSubBmp.Dispose();
                    pcSubBmp = null;
                }
                if (pcSubBmp != null && (pcSubBmp.Width != nWidth || pcSubBmp.Height != nHeight))
                {
                    pcSubBmp.Dispose();
                    pcSubBmp = null;
                }
            }

            // A freshly created 8-bit target gets the grey palette. A reused target keeps whatever
            // palette it already had.
            if (pcSubBmp == null)
            {
                pcSubBmp = new Bitmap(nWidth, nHeight, pcBmp.PixelFormat);
                if (pcBmp.PixelFormat == PixelFormat.Format8bppIndexed)
                {
                    ColorPalette palette = pcSubBmp.Palette;
                    for (int i = 0; i < palette.Entries.Length; i++)
                    {
                        palette.Entries[i] = Color.FromArgb(i, i, i);
                    }
                    pcSubBmp.Palette = palette;
                }
            }

            BitmapData swSrc = pcBmp.LockBits(new Rectangle(0, 0, pcBmp.Width, pcBmp.Height), ImageLockMode.ReadWrite, pcBmp.PixelFormat);
            BitmapData swSub = pcSubBmp.LockBits(new Rectangle(0, 0, pcSubBmp.Width, pcSubBmp.Height), ImageLockMode.ReadWrite, pcSubBmp.PixelFormat);

            // Dispatch is by source format. The 24-bit native call receives no strides, while the
            // 16-bit and 8-bit calls receive both strides.
            if (pcBmp.PixelFormat == PixelFormat.Format24bppRgb)
            {
                getSubDIBDll(swSrc.Scan0, swSrc.Width, swSrc.Height, swSub.Scan0, swSub.Width, swSub.Height, nStartX, nStartY);
            }
            else if (pcBmp.PixelFormat == PixelFormat.Format16bppGrayScale)
            {
                getSubGray16Dll(swSrc.Scan0, swSrc.Width, swSrc.Stride, swSrc.Height, swSub.Scan0, swSub.Width, swSub.Stride, swSub.Height, nStartX, nStartY);
            }
            else
            {
                getSubGrayDll(swSrc.Scan0, swSrc.Width, swSrc.Stride, swSrc.Height, swSub.Scan0, swSub.Width, swSub.Stride, swSub.Height, nStartX, nStartY);
            }

            pcBmp.UnlockBits(swSrc);
            pcSubBmp.UnlockBits(swSub);

            // Returns true whenever the format and size checks pass. The region position is
            // forwarded without being checked here.
            return true;
        }
    }
}
