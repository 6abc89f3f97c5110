/*
 * Wraps a native image library for System.Drawing bitmaps. Most methods check pixel formats, plus
 * sizes or nulls where it matters, then lock the whole bitmap read-write with LockBits. They pass
 * the row pointer with width, height and usually stride to a matching *Dll routine, then unlock. A
 * failed managed check returns false with a message in LastError, while several methods return
 * true without looking at the native result. The filters whose native routine takes no stride
 * route padded rows through a temporary unmanaged buffer. The ROI-aware searches share
 * buildOKNGInfo, and DetectFlaws and detectEdgePositionXY turn native text or float output into
 * managed arrays.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections.Generic;

namespace EVSArithmCaller
{
    public partial class EVSArithm
    {
        /// <summary>
        /// Cuts a nROIWidth by nROIHeight sub-image centred at nCenX, nCenY and rotated by fAngle
        /// out of pcBmp into pcSubBmp. The caller may pass an existing pcSubBmp to reuse it; it is
        /// disposed and replaced when its format or size does not match, so any reference the
        /// caller held to the old bitmap must not be used afterwards. The native result is ignored,
        /// so true means only that the managed checks passed.
        /// </summary>
        public bool getSub(Bitmap pcBmp, int nCenX, int nCenY, int nROIWidth, int nROIHeight, float fAngle, ref Bitmap pcSubBmp)
        {
            if (pcBmp.PixelFormat != System.Drawing.Imaging.PixelFormat.Format24bppRgb
                && pcBmp.PixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed
                && pcBmp.PixelFormat != System.Drawing.Imaging.PixelFormat.Format16bppGrayScale)
            {
                LastError = "图片必须为8位或16位或24位.";
                return false;
            }
            if (nROIWidth <= 0 || nROIHeight <= 0)
            {
                LastError = "子图尺寸不得小于1";
                return false;
            }
            // Reuse rule: the destination survives only if it has the source's pixel format and
            // exactly the requested size. Otherwise the two checks below dispose it and fall
            // through to allocation.
            if (pcSubBmp != null)
            {
                if (pcBmp.PixelFormat != pcSubBmp.PixelFormat)
                {
                    pcSubBmp.Dispose();
                    pcSubBmp = null;
                }
                if (pcSubBmp != null && (pcSubBmp.Width != nROIWidth || pcSubBmp.Height != nROIHeight))
                {
                    pcSubBmp.Dispose();
                    pcSubBmp = null;
                }
            }
            if (pcSubBmp == null)
            {
                pcSubBmp = new Bitmap(nROIWidth, nROIHeight, pcBmp.PixelFormat);
                // A new 8bpp indexed bitmap gets a 256-entry palette mapping index i to gray
                // (i,i,i), so byte values read as gray levels. The Palette getter hands back a
                // copy, which is why the edited palette has to be assigned back.
                if (pcBmp.PixelFormat == PixelFormat.Format8bppIndexed)
                {
                    ColorPalette pcPal = pcSubBmp.Palette;
                    for (int i = 0; i < pcPal.Entries.Length; i++)
                    {
                        pcPal.Entries[i] = Color.FromArgb(i, i, i);
                    }
                    pcSubBmp.Palette = pcPal;
                }
            }

            BitmapData bmpData;
            BitmapData bmpDataSub;
            bmpData = pcBmp.LockBits(new System.Drawing.Rectangle(0, 0, pcBmp.Width, pcBmp.Height),
                                    System.Drawing.Imaging.ImageLockMode.ReadWrite, pcBmp.PixelFormat);
            bmpDataSub = pcSubBmp.LockBits(new System.Drawing.Rectangle(0, 0, pcSubBmp.Width, pcSubBmp.Height),
                                    System.Drawing.Imaging.ImageLockMode.ReadWrite, pcSubBmp.PixelFormat);
            // The 24bpp routine receives widths and heights but no strides, whereas the 8bpp and
            // 16bpp gray routines also get each bitmap's Stride.
            if (pcBmp.PixelFormat == PixelFormat.Format24bppRgb)
            {
                getSubDIBExtDll(bmpData.Scan0, bmpData.Width, bmpData.Height, bmpDataSub.Scan0, bmpDataSub.Width, bmpDataSub.Height, nCenX, nCenY, fAngle);
            }
            else if (pcBmp.PixelFormat == PixelFormat.Format16bppGrayScale)
            {
                getSubGray16ExtDll(bmpData.Scan0, bmpData.Width, bmpData.Stride, bmpData.Height, bmpDataSub.Scan0, bmpDataSub.Width,bmpDataSub.Stride, bmpDataSub.Height, nCenX, nCenY, fAngle);
            }
            else
            {
                getSubGrayExtDll(bmpData.Scan0, bmpData.Width, bmpData.Stride, bmpData.Height, bmpDataSub.Scan0, bmpDataSub.Width, bmpDataSub.Stride, bmpDataSub.Height, nCenX, nCenY, fAngle);
            }
            pcBmp.UnlockBits(bmpData);
            pcSubBmp.UnlockBits(bmpDataSub);
            
            return true;
        }

        /// <summary>
        /// Writes pcBmpSub into pcBmp at nStartX, nStartY without rotation. Because pcBmp is passed
        /// by ref, the caller's bitmap can be swapped for a new one (see the conversion below).
        /// Only 8bpp indexed and 24bpp RGB are accepted after that step.
        /// </summary>
        public bool setSub(ref Bitmap pcBmp, Bitmap pcBmpSub, int nStartX, int nStartY)
        {
            if (pcBmp == null || pcBmpSub == null)
            {
                LastError = "子图和图片都不能为null.";
                return false;
            }
            BitmapData bmpData;
            BitmapData bmpDataSub;
            // An 8bpp sub-image pasted into a 24bpp image first converts the whole target to gray
            // with DIB2Gray. The original is disposed and the caller's reference now points at the
            // new 8bpp bitmap, so the format check that follows passes.
            if (pcBmpSub.PixelFormat == System.Drawing.Imaging.PixelFormat.Format8bppIndexed && pcBmp.PixelFormat == System.Drawing.Imaging.PixelFormat.Format24bppRgb)
            {
                Bitmap pcBmptemp = DIB2Gray(pcBmp);
                pcBmp.Dispose();
                pcBmp = pcBmptemp;
            }

            if (pcBmp.PixelFormat != pcBmpSub.PixelFormat)
            {
                LastError = "子图和图片的格式必须相同.";
                return false;
            }
            if (pcBmp.PixelFormat != System.Drawing.Imaging.PixelFormat.Format24bppRgb
                && pcBmp.PixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
            {
                LastError = "图片必须为8位或24位.";
                return false;
            }

            bmpData = pcBmp.LockBits(new System.Drawing.Rectangle(0, 0, pcBmp.Width, pcBmp.Height),
                                    System.Drawing.Imaging.ImageLockMode.ReadWrite, pcBmp.PixelFormat);
            bmpDataSub = pcBmpSub.LockBits(new System.Drawing.Rectangle(0, 0, pcBmpSub.Width, pcBmpSub.Height),
                                    System.Drawing.Imaging.ImageLockMode.ReadWrite, pcBmpSub.PixelFormat);
            if (pcBmp.PixelFormat == PixelFormat.Format24bppRgb)
            {
                // As in getSub, the 24bpp routine is called without strides, and the 8bpp routine
                // receives both strides.
                setSubDIBDll(bmpData.Scan0, bmpData.Width, bmpData.Height, bmpDataSub.Scan0, bmpDataSub.Width, bmpDataSub.Height, nStartX, nStartY);
            }
            else
            {
                setSubGrayDll(bmpData.Scan0, bmpData.Width, bmpData.Stride, bmpData.Height, bmpDataSub.Scan0, bmpDataSub.Width, bmpDataSub.Stride, bmpDataSub.Height, nStartX, nStartY);
            }
            pcBmp.UnlockBits(bmpData);
            pcBmpSub.UnlockBits(bmpDataSub);

            return true;
        }
        /// <summary>
        /// Rotated variant of setSub: it places pcBmpSub around nCenterX, nCenterY at fAngle. Both
        /// bitmaps must be 8bpp indexed. Unlike the other overload, it never converts pcBmp, so the
        /// ref parameter is not reassigned here.
        /// </summary>
        public bool setSub(ref Bitmap pcBmp, Bitmap pcBmpSub, int nCenterX, int nCenterY, float fAngle)
        {
            if (pcBmp == null || pcBmpSub == null)
            {
                LastError = "子图和图片都不能为null.";
                return false;
            }
            if (pcBmp.PixelFormat != pcBmpSub.PixelFormat)
            {
                LastError = "子图和图片的格式必须相同.";
                return false;
            }
            
            if (pcBmp.PixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
            {
                LastError = "图片必须为8位";
                return false;
            }

            BitmapData bmpData = pcBmp.LockBits(new System.Drawing.Rectangle(0, 0, pcBmp.Width, pcBmp.Height),
                                    System.Drawing.Imaging.ImageLockMode.ReadWrite, pcBmp.PixelFormat);
            BitmapData bmpDataSub = pcBmpSub.LockBits(new System.Drawing.Rectangle(0, 0, pcBmpSub.Width, pcBmpSub.Height),
                                    System.Drawing.Imaging.ImageLockMode.ReadWrite, pcBmpSub.PixelFormat);

            setSubGrayExtDll(bmpData.Scan0, bmpData.Width, bmpData.Stride, bmpData.Height, bmpDataSub.Scan0, bmpDataSub.Width, bmpDataSub.Stride, bmpDataSub.Height, nCenterX, nCenterY, fAngle);
            pcBmp.UnlockBits(bmpData);
            pcBmpSub.UnlockBits(bmpDataSub);

            return true;
        }

        /// <summary>
        /// Runs the native box-style blur of radius nRadius in place on an 8bpp image.
        /// </summary>
        private bool FastBlur(Bitmap pcBmp, int nRadius)
        {
            if (pcBmp.PixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
            {
                LastError = "图片非8位灰度图片.";
                return false;
            }
            BitmapData bmpData = pcBmp.LockBits(new System.Drawing.Rectangle(0, 0, pcBmp.Width, pcBmp.Height),
                                    System.Drawing.Imaging.ImageLockMode.ReadWrite, pcBmp.PixelFormat);
            IntPtr AlignedPtr = bmpData.Scan0;
            // Rounds the width up to a multiple of 4. For example, width 10 gives (13>>2)<<2 = 12,
            // while width 12 stays 12. When the values differ, the width is not a multiple of 4.
            int nAligned = ((pcBmp.Width + 3) >> 2) << 2;
            if (nAligned != pcBmp.Width)
            {
                // The buffer holds exactly Width*Height bytes, one per pixel with no row padding,
                // because FastBlurDll takes only width and height. The locked rows go through
                // GrayAligned2GrayDll into the buffer, the blur runs there, and
                // Gray2GrayAlignedDll returns the result to the bitmap. The buffer is freed before
                // unlocking.
                IntPtr tmpBuf = Marshal.AllocHGlobal(pcBmp.Width * pcBmp.Height);
                GrayAligned2GrayDll(AlignedPtr, tmpBuf, pcBmp.Width, pcBmp.Height);
                FastBlurDll(tmpBuf, pcBmp.Width, pcBmp.Height, nRadius);
                Gray2GrayAlignedDll(tmpBuf, AlignedPtr, pcBmp.Width, pcBmp.Height);
                Marshal.FreeHGlobal(tmpBuf);
            }
            else
            {
                // When the width is already a multiple of 4, the native blur works directly on the
                // locked bits.
                FastBlurDll(AlignedPtr, pcBmp.Width, pcBmp.Height, nRadius);
            }
            pcBmp.UnlockBits(bmpData);
            return true;
        }
        /// <summary>
        /// Same layout handling as FastBlur, with fSigma passed to the native Gaussian blur.
        /// </summary>
        private bool GaussianBlur(Bitmap pcBmp, float fSigma)
        {
            if (pcBmp.PixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
            {
                LastError = "图片非8位灰度图片.";
                return false;
            }
            BitmapData bmpData = pcBmp.LockBits(new System.Drawing.Rectangle(0, 0, pcBmp.Width, pcBmp.Height),
                                    System.Drawing.Imaging.ImageLockMode.ReadWrite, pcBmp.PixelFormat);
            IntPtr AlignedPtr = bmpData.Scan0;
            // Same rounding as FastBlur, so width 10 goes through the temporary Width*Height
            // buffer and width 12 is processed in place.
            int nAligned = ((pcBmp.Width + 3) >> 2) << 2;
            if (nAligned != pcBmp.Width)
            {
                IntPtr tmpBuf = Marshal.AllocHGlobal(pcBmp.Width * pcBmp.Height);
                GrayAligned2GrayDll(AlignedPtr, tmpBuf, pcBmp.Width, pcBmp.Height);
                GaussianBlurDll(tmpBuf, pcBmp.Width, pcBmp.Height, fSigma);
                Gray2GrayAlignedDll(tmpBuf, AlignedPtr, pcBmp.Width, pcBmp.Height);
                Marshal.FreeHGlobal(tmpBuf);
            }
            else
            {
                GaussianBlurDll(AlignedPtr, pcBmp.Width, pcBmp.Height, fSigma);
            }
            pcBmp.UnlockBits(bmpData);
            return true;
        }

        /// <summary>
        /// Mirrors an 8bpp image in place. bHer and bVer select the two flip axes, and both can be
        /// set in one call. It uses the same compact-buffer route as FastBlur when the width is not
        /// a multiple of 4.
        /// </summary>
        public bool flip(Bitmap pcBmp, bool bHer, bool bVer)
        {
            if (pcBmp.PixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
            {
                LastError = "图片非8位灰度图片.";
                return false;
            }
            BitmapData bmpData = pcBmp.LockBits(new System.Drawing.Rectangle(0, 0, pcBmp.Width, pcBmp.Height),
                                    System.Drawing.Imaging.ImageLockMode.ReadWrite, pcBmp.PixelFormat);
            IntPtr AlignedPtr = bmpData.Scan0;
            int nAligned = ((pcBmp.Width + 3) >> 2) << 2;
            if (nAligned != pcBmp.Width)
            {
                IntPtr tmpBuf = Marshal.AllocHGlobal(pcBmp.Width * pcBmp.Height);
                GrayAligned2GrayDll(AlignedPtr, tmpBuf, pcBmp.Width, pcBmp.Height);
                flipDll(tmpBuf, pcBmp.Width, pcBmp.Height, bHer, bVer);
                Gray2GrayAlignedDll(tmpBuf, AlignedPtr, pcBmp.Width, pcBmp.Height);
                Marshal.FreeHGlobal(tmpBuf);
            }
            else
            {
                flipDll(AlignedPtr, pcBmp.Width, pcBmp.Height, bHer, bVer);
            }
            pcBmp.UnlockBits(bmpData);
            return true;
        }

        /// <summary>
        /// Calls expandBorderDll on the 8bpp image in place with direction code nDir, repeated per
        /// nTimes. Stride is passed, so no repacking is done.
        /// </summary>
        private bool expandBorder(Bitmap pcMono, int nDir, int nTimes)
        {
            if (pcMono.PixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
            {
                LastError = "图片非8位灰度图片.";
                return false;
            }
            BitmapData bmpData = pcMono.LockBits(new System.Drawing.Rectangle(0, 0, pcMono.Width, pcMono.Height),
                                    System.Drawing.Imaging.ImageLockMode.ReadWrite, pcMono.PixelFormat);
            expandBorderDll(bmpData.Scan0, bmpData.Width, bmpData.Stride, bmpData.Height, nDir, nTimes);
            pcMono.UnlockBits(bmpData);

            return true;
        }

        /// <summary>
        /// Calls erodeBorderDll on the 8bpp image in place with the same nDir and nTimes arguments
        /// as expandBorder. Unlike expandBorder, it is public.
        /// </summary>
        public bool erodeBorder(Bitmap pcMono, int nDir, int nTimes)
        {
            if (pcMono.PixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
            {
                LastError = "图片非8位灰度图片.";
                return false;
            }
            BitmapData bmpData = pcMono.LockBits(new System.Drawing.Rectangle(0, 0, pcMono.Width, pcMono.Height),
                                    System.Drawing.Imaging.ImageLockMode.ReadWrite, pcMono.PixelFormat);
            erodeBorderDll(bmpData.Scan0, bmpData.Width, bmpData.Stride, bmpData.Height, nDir, nTimes);
            pcMono.UnlockBits(bmpData);

            return true;
        }

        /// <summary>
        /// Calls adjustContrastDll in place on the 8bpp image with fRatio.
        /// </summary>
        private bool adjustContrast(Bitmap pcGray, float fRatio)
        {
            if (pcGray.PixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
            {
                LastError = "图片非8位灰度图片.";
                return false;
            }
            BitmapData bmpData = pcGray.LockBits(new System.Drawing.Rectangle(0, 0, pcGray.Width, pcGray.Height),
                                    System.Drawing.Imaging.ImageLockMode.ReadWrite, pcGray.PixelFormat);
            adjustContrastDll(bmpData.Scan0, bmpData.Width, bmpData.Stride, bmpData.Height, fRatio);
            pcGray.UnlockBits(bmpData);

            return true;
        }
        /// <summary>
        /// Calls MiddleValueExtDll in place on the 8bpp image, with bHer and bVer choosing the axes
        /// and nRadius the window.
        /// </summary>
        private bool MiddleValueExt(Bitmap pcGray, bool bHer, bool bVer, int nRadius)
        {
            if (pcGray.PixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
            {
                LastError = "图片非8位灰度图片.";
                return false;
            }
            BitmapData bmpData = pcGray.LockBits(new System.Drawing.Rectangle(0, 0, pcGray.Width, pcGray.Height),
                                    System.Drawing.Imaging.ImageLockMode.ReadWrite, pcGray.PixelFormat);
            MiddleValueExtDll(bmpData.Scan0, bmpData.Width, bmpData.Stride, bmpData.Height,bHer,bVer,nRadius);
            pcGray.UnlockBits(bmpData);

            return true;
        }

        /// <summary>
        /// Public wrapper for MiddleValueXYOrDll on an 8bpp image in place, with bKeepBright and
        /// nRadius passed through unchanged.
        /// </summary>
        public bool MiddleValueXYOr(Bitmap pcGray, bool bKeepBright, int nRadius)
        {
            if (pcGray.PixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
            {
                LastError = "图片非8位灰度图片.";
                return false;
            }
            BitmapData bmpData = pcGray.LockBits(new System.Drawing.Rectangle(0, 0, pcGray.Width, pcGray.Height),
                                    System.Drawing.Imaging.ImageLockMode.ReadWrite, pcGray.PixelFormat);
            MiddleValueXYOrDll(bmpData.Scan0, bmpData.Width, bmpData.Stride, bmpData.Height, bKeepBright, nRadius);
            pcGray.UnlockBits(bmpData);

            return true;
        }

        /// <summary>
        /// Calls offsetGrayDll with nOffset on every row of the 8bpp image in place.
        /// </summary>
        private bool offsetGray(Bitmap pcGray, int nOffset)
        {
            if (pcGray.PixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
            {
                LastError = "图片非8位灰度图片.";
                return false;
            }
            BitmapData bmpData = pcGray.LockBits(new System.Drawing.Rectangle(0, 0, pcGray.Width, pcGray.Height),
                                    System.Drawing.Imaging.ImageLockMode.ReadWrite, pcGray.PixelFormat);
            offsetGrayDll(bmpData.Scan0, bmpData.Width, bmpData.Stride, bmpData.Height, nOffset);
            pcGray.UnlockBits(bmpData);

            return true;
        }
        /// <summary>
        /// Calls extractBorderDll in place, with bHer and bVer forwarded.
        /// </summary>
        private bool extractBorder(Bitmap pcGray, bool bHer, bool bVer)
        {
            if (pcGray.PixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
            {
                LastError = "图片非8位灰度图片.";
                return false;
            }
            BitmapData bmpData = pcGray.LockBits(new System.Drawing.Rectangle(0, 0, pcGray.Width, pcGray.Height),
                                    System.Drawing.Imaging.ImageLockMode.ReadWrite, pcGray.PixelFormat);
            extractBorderDll(bmpData.Scan0, bmpData.Width, bmpData.Stride, bmpData.Height, bHer, bVer);
            pcGray.UnlockBits(bmpData);

            return true;
        }

        /// <summary>
        /// Calls strengthBorderDll in place with fRatio.
        /// </summary>
        private bool strengthBorder(Bitmap pcGray, float fRatio)
        {
            if (pcGray.PixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
            {
                LastError = "图片非8位灰度图片.";
                return false;
            }
            BitmapData bmpData = pcGray.LockBits(new System.Drawing.Rectangle(0, 0, pcGray.Width, pcGray.Height),
                                    System.Drawing.Imaging.ImageLockMode.ReadWrite, pcGray.PixelFormat);
            strengthBorderDll(bmpData.Scan0, bmpData.Width, bmpData.Stride, bmpData.Height, fRatio);
            pcGray.UnlockBits(bmpData);

            return true;
        }

        /// <summary>
        /// Calls findBorderDll in place with the nType selector and fStrengthRatio.
        /// </summary>
        private bool findBorder(Bitmap pcGray, int nType, float fStrengthRatio)
        {
            if (pcGray.PixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
            {
                LastError = "图片非8位灰度图片.";
                return false;
            }
            BitmapData bmpData = pcGray.LockBits(new System.Drawing.Rectangle(0, 0, pcGray.Width, pcGray.Height),
                                    System.Drawing.Imaging.ImageLockMode.ReadWrite, pcGray.PixelFormat);
            findBorderDll(bmpData.Scan0, bmpData.Width, bmpData.Stride, bmpData.Height,nType,fStrengthRatio);
            pcGray.UnlockBits(bmpData);

            return true;
        }

        /// <summary>
        /// Calls expandBrightAreaDll in place, nTimes forwarded.
        /// </summary>
        private bool expandBrightArea(Bitmap pcGray, int nTimes)
        {
            if (pcGray.PixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
            {
                LastError = "图片非8位灰度图片.";
                return false;
            }
            BitmapData bmpData = pcGray.LockBits(new System.Drawing.Rectangle(0, 0, pcGray.Width, pcGray.Height),
                                    System.Drawing.Imaging.ImageLockMode.ReadWrite, pcGray.PixelFormat);
            expandBrightAreaDll(bmpData.Scan0, bmpData.Width, bmpData.Stride, bmpData.Height,nTimes);
            pcGray.UnlockBits(bmpData);

            return true;
        }

        /// <summary>
        /// Calls erodeBrightAreaDll in place, nTimes forwarded.
        /// </summary>
        private bool erodeBrightArea(Bitmap pcGray, int nTimes)
        {
            if (pcGray.PixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
            {
                LastError = "图片非8位灰度图片.";
                return false;
            }
            BitmapData bmpData = pcGray.LockBits(new System.Drawing.Rectangle(0, 0, pcGray.Width, pcGray.Height),
                                    System.Drawing.Imaging.ImageLockMode.ReadWrite, pcGray.PixelFormat);
            erodeBrightAreaDll(bmpData.Scan0, bmpData.Width, bmpData.Stride, bmpData.Height, nTimes);
            pcGray.UnlockBits(bmpData);

            return true;
        }

        /// <summary>
        /// Combines pcGraySrc into pcGrayDst through subtractGrayDll, writing into the destination
        /// bits. Both must be 8bpp and the same size.
        /// </summary>
        private bool subtractGray(Bitmap pcGrayDst, Bitmap pcGraySrc)
        {
            if (pcGrayDst.PixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed
                || pcGraySrc.PixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
            {
                LastError = "图片非8位灰度图片.";
                return false;
            }
            // Equal size and equal format also mean equal stride, so the source's Width, Stride
            // and Height below describe both buffers.
            if (pcGrayDst.Width != pcGraySrc.Width || pcGrayDst.Height != pcGraySrc.Height)
            {
                LastError = "图片尺寸必须相同.";
                return false;
            }
            BitmapData bmpDataSrc = pcGraySrc.LockBits(new System.Drawing.Rectangle(0, 0, pcGraySrc.Width, pcGraySrc.Height),
                                    System.Drawing.Imaging.ImageLockMode.ReadWrite, pcGraySrc.PixelFormat);
            BitmapData bmpDataDst = pcGrayDst.LockBits(new System.Drawing.Rectangle(0, 0, pcGrayDst.Width, pcGrayDst.Height),
                                    System.Drawing.Imaging.ImageLockMode.ReadWrite, pcGrayDst.PixelFormat);
            // Destination pointer first, then source. Only the source's geometry is passed, which
            // the size check above makes valid for the destination too.
            subtractGrayDll(bmpDataDst.Scan0, bmpDataSrc.Scan0, bmpDataSrc.Width,bmpDataSrc.Stride,bmpDataSrc.Height);
            pcGrayDst.UnlockBits(bmpDataDst);
            pcGraySrc.UnlockBits(bmpDataSrc);
            return true;
        }

        /// <summary>
        /// Calls findThreadObjectsDll on the 8bpp image in place with the contrast, gap and scale
        /// arguments.
        /// </summary>
        private bool findThreadObjects(Bitmap pcGray, int nMinContrast, int nMaxThreadGap, float fScale)
        {
            if (pcGray.PixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
            {
                LastError = "图片非8位灰度图片.";
                return false;
            }
            BitmapData bmpData = pcGray.LockBits(new System.Drawing.Rectangle(0, 0, pcGray.Width, pcGray.Height),
                                    System.Drawing.Imaging.ImageLockMode.ReadWrite, pcGray.PixelFormat);
            findThreadObjectsDll(bmpData.Scan0, bmpData.Width, bmpData.Stride, bmpData.Height,nMinContrast,nMaxThreadGap,fScale);
            pcGray.UnlockBits(bmpData);
            return true;
        }

        /// <summary>
        /// Calls ShadingCorrectionDll on the 8bpp image in place with nRadius.
        /// </summary>
        private bool ShadingCorrection(Bitmap pcGray, int nRadius)
        {
            if (pcGray.PixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
            {
                LastError = "图片非8位灰度图片.";
                return false;
            }
            BitmapData bmpData = pcGray.LockBits(new System.Drawing.Rectangle(0, 0, pcGray.Width, pcGray.Height),
                                    System.Drawing.Imaging.ImageLockMode.ReadWrite, pcGray.PixelFormat);
            ShadingCorrectionDll(bmpData.Scan0, bmpData.Width, bmpData.Stride, bmpData.Height, nRadius);
            pcGray.UnlockBits(bmpData);

            return true;
        }

        /// <summary>
        /// Returns through pcCen the point found by getBarycenterDll for contrast nContrast,
        /// searching bright or dark areas per bFindBright. The search is limited by the optional OK
        /// and NG point sets. pcCen is (0,0) on the format error path, and true is returned
        /// whatever the native call reports.
        /// </summary>
        public bool getBarycenter(Bitmap pcGray, int nContrast, bool bFindBright, out PointF pcCen,
            Point[] apcOKROI = null, Point[][] apcNGROI = null)
        {
            // The out parameter has to be assigned before the early return, so it starts at the
            // default point (0,0).
            pcCen = new PointF();
            if (pcGray.PixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
            {
                LastError = "图片非8位灰度图片.";
                return false;
            }
            int[] acOKAndNGPoints;
            bool bHaveNG;
            bool bHaveOK;
            // Flattens the optional OK and NG ROI points into one int array. Half its length is
            // passed as the point count, so it holds x,y pairs: 3 OK points and a 4-point NG
            // polygon give 14 ints and a count of 7.
            buildOKNGInfo(out acOKAndNGPoints, out bHaveOK, out bHaveNG, apcOKROI, apcNGROI);

            BitmapData bmpData = pcGray.LockBits(new System.Drawing.Rectangle(0, 0, pcGray.Width, pcGray.Height),
                                    System.Drawing.Imaging.ImageLockMode.ReadWrite, pcGray.PixelFormat);
            float fX = 0, fY = 0;
            // The native routine writes the centre into fX and fY by ref, and those values are
            // then copied into pcCen.
            getBarycenterDll(bmpData.Scan0, bmpData.Width, bmpData.Stride, bmpData.Height, nContrast, bFindBright, 
                ref fX, ref fY, acOKAndNGPoints,(acOKAndNGPoints.Length / 2),bHaveOK,bHaveNG);
            pcCen.X = fX;pcCen.Y = fY;
            pcGray.UnlockBits(bmpData);

            return true;
        }
        /// <summary>
        /// Like getBarycenter, but the native routine compares pixels to the background level
        /// nBackVal. bBright and bDark choose which side of it counts, and nMinContrast sets the
        /// threshold. It uses the same OK/NG flattening and the same (0,0) result on the format
        /// error path.
        /// </summary>
        public bool getBarycenterOfBrightOrDarkArea(Bitmap pcGray,  
            int nBackVal, bool bBright, bool bDark, int nMinContrast, out PointF pcCen,
            Point[] apcOKROI = null, Point[][] apcNGROI = null)
        {
            pcCen = new PointF();
            if (pcGray.PixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
            {
                LastError = "图片非8位灰度图片.";
                return false;
            }
            int[] acOKAndNGPoints;
            bool bHaveNG;
            bool bHaveOK;
            buildOKNGInfo(out acOKAndNGPoints, out bHaveOK, out bHaveNG, apcOKROI, apcNGROI);

            BitmapData bmpData = pcGray.LockBits(new System.Drawing.Rectangle(0, 0, pcGray.Width, pcGray.Height),
                                    System.Drawing.Imaging.ImageLockMode.ReadWrite, pcGray.PixelFormat);
            float fX = 0, fY = 0;
            getBarycenterOfBrightOrDarkAreaDll(bmpData.Scan0, bmpData.Width, bmpData.Stride, bmpData.Height,
                nBackVal, bBright, bDark, nMinContrast,
                ref fX, ref fY, acOKAndNGPoints, (acOKAndNGPoints.Length / 2), bHaveOK, bHaveNG);
            pcCen.X = fX; pcCen.Y = fY;
            pcGray.UnlockBits(bmpData);

            return true;
        }



        /// <summary>
        /// Compares pcGray against the template pcGrayTmpl, allowing rotation up to fMaxRot and a
        /// match score of at least fMinMatch. It returns the flaws the native routine reports as x,
        /// y and size triples. acFlaws is empty on any false return, and both images must be 8bpp
        /// indexed.
        /// </summary>
        public bool DetectFlaws(Bitmap pcGray, Bitmap pcGrayTmpl, float fMaxRot,
            int nFlawSize,int nFlawContrast,int nMaxFlawWidth,float fMinMatch, out FlawInfo[] acFlaws,
            Point[] apcOKROI = null, Point[][] apcNGROI = null)
        {
            acFlaws = new FlawInfo[0];
            if (pcGray.PixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed
                || pcGrayTmpl.PixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
            {
                LastError = "图片非8位灰度图片.";
                return false;
            }
            int[] acOKAndNGPoints;
            bool bHaveNG;
            bool bHaveOK;
            buildOKNGInfo(out acOKAndNGPoints, out bHaveOK, out bHaveNG, apcOKROI, apcNGROI);
            BitmapData bmpData = pcGray.LockBits(new System.Drawing.Rectangle(0, 0, pcGray.Width, pcGray.Height),
                                    System.Drawing.Imaging.ImageLockMode.ReadWrite, pcGray.PixelFormat);
            BitmapData bmpTmplData = pcGrayTmpl.LockBits(new System.Drawing.Rectangle(0, 0, pcGrayTmpl.Width, pcGrayTmpl.Height),
                                    System.Drawing.Imaging.ImageLockMode.ReadWrite, pcGrayTmpl.PixelFormat);
            // The native routine writes its ANSI result text into this 1024-byte unmanaged buffer,
            // and the same 1024 is passed as the capacity. Every exit path after this point frees
            // it.
            IntPtr strFlaws =  Marshal.AllocHGlobal(1024);
            // The template's bits go first and the inspected image's second. On failure the buffer
            // is freed and both bitmaps are unlocked before returning false.
            if(!DetectFlawsDll(bmpTmplData.Scan0, bmpTmplData.Width, bmpTmplData.Stride, bmpTmplData.Height,
                bmpData.Scan0, bmpData.Width, bmpData.Stride, bmpData.Height, fMaxRot, 
                nFlawSize, nFlawContrast, nMaxFlawWidth, fMinMatch,
                strFlaws, 1024,acOKAndNGPoints, (acOKAndNGPoints.Length / 2), bHaveOK, bHaveNG))
            {
                LastError = "匹配失败.";
                Marshal.FreeHGlobal(strFlaws);
                pcGrayTmpl.UnlockBits(bmpTmplData);
                pcGray.UnlockBits(bmpData);
                return false;
            }
            // Reads the native output as a zero-terminated ANSI string from the buffer.
            string str = Marshal.PtrToStringAnsi(strFlaws);
            // The text holds entries of the form "x,y,size" separated by ';'. An entry without
            // exactly three fields, or whose numbers fail to parse, stays at its default values,
            // so the array length always equals the number of non-empty ';'-separated pieces.
            string[] flaws = str.Split(new char[]{';'}, StringSplitOptions.RemoveEmptyEntries);
            acFlaws = new FlawInfo[flaws.Length];
            for(int i = 0; i < acFlaws.Length; i++)
            {
                string[] item = flaws[i].Split(new char[] { ',' });
                // Entries with any field count other than 3, for example "5,7", are skipped and
                // keep the zeroed default.
                if(item.Length == 3) //0,0,0
                {
                    try
                    {
                        acFlaws[i].x = int.Parse(item[0]);
                        acFlaws[i].y = int.Parse(item[1]);
                        acFlaws[i].size = int.Parse(item[2]);
                    } catch(Exception e) { }
                }
            }
            Marshal.FreeHGlobal(strFlaws);
            pcGrayTmpl.UnlockBits(bmpTmplData);
            pcGray.UnlockBits(bmpData);

            return true;
        }
        /// <summary>
        /// Converts strFormatedString to an unmanaged ANSI copy for the native call and frees it
        /// afterwards. countRectifyMatrixDll fills the caller-supplied pfMatrix2f buffer for an
        /// nWidth by nHeight image. The native result is returned as is, and LastError is set only
        /// when it is false.
        /// </summary>
        public bool countRectifyMatrix(string strFormatedString ,IntPtr pfMatrix2f, int nWidth,int nHeight)
        {
            IntPtr pBuf = Marshal.StringToHGlobalAnsi(strFormatedString);
            bool bRet = countRectifyMatrixDll(pBuf, pfMatrix2f, nWidth, nHeight);
            if(!bRet)
            {
                LastError = "待纠正图片尺寸小于畸变标定图片.";
            }
            Marshal.FreeHGlobal(pBuf);
            return bRet;
        }

        /// <summary>
        /// Direct pass-through to the native correction with no checks. The caller owns all three
        /// pointers and must size them for nWidth by nHeight. bUseCuda is forwarded to the native
        /// routine unchanged.
        /// </summary>
        public void correctFromMtxGray8(IntPtr puchGray, IntPtr puchDstGray, IntPtr pfCorrectMatrix, int nWidth, int nHeight, bool bUseCuda)
        {
            correctFromMtxGray8Dll(puchGray, puchDstGray, pfCorrectMatrix, nWidth, nHeight, bUseCuda);
        }

        /// <summary>
        /// Repeatedly detects straight edges inside pcROI, scanning in direction nDir. After each
        /// edge is found, the search window shrinks to the part of the ROI beyond that edge.
        /// pcPosition holds the midpoint of each edge in the order found, and it is empty on the
        /// format error path or when nothing is found.
        /// </summary>
        public bool detectEdgePositionXY(Bitmap pcGray,Rectangle pcROI, int nScanType, int nDir, int nContrast, int nDenoiseWidth, out PointF[] pcPosition)
        {
            pcPosition = new PointF[0];
            // A ROI with zero or negative width or height means the whole image.
            if(pcROI.Width < 1 || pcROI.Height < 1)
            {
                pcROI.X = 0;
                pcROI.Y = 0;
                pcROI.Width = pcGray.Width;pcROI.Height = pcGray.Height;
            }
            if (pcGray.PixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
            {
                LastError = "图片非8位灰度图片.";
                return false;
            }
            int nPointsNum = 0;
            // The number of sample points is a third of the ROI side crossed by the scan lines,
            // with a floor of 10. For example, a ROI 90 wide with nDir 0 gives 30, and a ROI 20
            // wide gives 6, which is raised to 10.
            if(nDir == 0 || nDir == 1)
            {
                nPointsNum = pcROI.Width / 3;
            }
            else
            {
                nPointsNum = pcROI.Height / 3;
            }
            if (nPointsNum < 10) nPointsNum = 10;
            BitmapData bmpData = pcGray.LockBits(new System.Drawing.Rectangle(0, 0, pcGray.Width, pcGray.Height),
                                    System.Drawing.Imaging.ImageLockMode.ReadWrite, pcGray.PixelFormat);
            // pfLine receives the edge's two end points as x0,y0,x1,y1. pfTemp has room for
            // nPointsNum x,y pairs of sample positions. Both arrays are pinned with fixed so the
            // native call can write into them through IntPtr.
            float[] pfLine = new float[4];
            float[] pfTemp = new float[nPointsNum * 2];
            List<PointF> pcPositionTemp = new List<PointF>();
            unsafe
            {
                fixed (float* pfLineAddr = &pfLine[0])
                {
                    fixed (float* pfPositionsAddr = &pfTemp[0])
                    {
                        IntPtr pfGraspLine = new IntPtr(pfLineAddr);
                        IntPtr pfEdgePositions = new IntPtr(pfPositionsAddr);

                        
                        float fAngle = 0;
                        int nWidth = pcROI.Width;
                        int nHeight = pcROI.Height;
                        int nCenterX = pcROI.X + (pcROI.Width / 2);
                        int nCenterY = pcROI.Y + (pcROI.Height / 2);
                        // Directions 0 and 1 rotate the scan box by -90 and 90 degrees and swap
                        // its width and height, so nWidth then runs along the image Y axis.
                        // Direction 2 uses 180 degrees, and any other value keeps 0 degrees.
                        switch (nDir)
                        {
                            case 0: fAngle = -90; nWidth = pcROI.Height; nHeight = pcROI.Width;break;
                            case 1: nWidth = pcROI.Height; nHeight = pcROI.Width;fAngle = 90;break;
                            case 2: fAngle = 180;break;
                        }
                        while (true)
                        {
                            // Stops once the remaining window is narrower than 10 pixels in either
                            // dimension.
                            if (nWidth < 10 || nHeight < 10)break;
                            // The box is passed as half-extents around nCenterX, nCenterY. The
                            // loop also ends as soon as GraspLineDll reports no edge.
                            if (GraspLineDll(bmpData.Scan0, bmpData.Width, bmpData.Stride, bmpData.Height,
                                nWidth / 2, nHeight / 2, nCenterX, nCenterY, fAngle, nPointsNum, nDenoiseWidth, 1, 
                                nContrast, nScanType, 0, false, 0, 0, pfGraspLine, pfEdgePositions))
                            {
                                PointF tmpPoint = new PointF();
                                // The stored position is the midpoint of the two returned end
                                // points.
                                tmpPoint.X = (pfLine[0] + pfLine[2]) / 2;
                                tmpPoint.Y = (pfLine[1] + pfLine[3]) / 2;
                                float fScanExtPixel = 0;
                                // Moves the window past the found edge by taking the edge end
                                // nearest the side being approached, offset by one pixel. For
                                // example, with nDir 0, ROI top 100 and end-point Y values 160 and
                                // 158: fScanExtPixel = 157, nCenterY = 257/2 = 128 and nWidth =
                                // 57. The next search then covers only the band between the ROI
                                // top and the edge.
                                switch(nDir)
                                {
                                    case 0: fScanExtPixel = pfLine[1] - 1;if (pfLine[1] > pfLine[3])fScanExtPixel = pfLine[3] - 1;nCenterY = (int)(fScanExtPixel + pcROI.Top) / 2; nWidth = (int)(fScanExtPixel - pcROI.Top); break;
                                    case 1: fScanExtPixel = pfLine[1] + 1; if (pfLine[1] < pfLine[3])fScanExtPixel = pfLine[3] + 1; nWidth = (int)(pcROI.Bottom - fScanExtPixel); nCenterY = (int)(pcROI.Bottom + fScanExtPixel) / 2; break;
                                    case 2: fScanExtPixel = pfLine[0] - 1; if (pfLine[0] > pfLine[2])fScanExtPixel = pfLine[2] - 1;nCenterX = (int)(fScanExtPixel + pcROI.Left) / 2; nWidth = (int)(fScanExtPixel - pcROI.Left); break;
                                    default: fScanExtPixel = pfLine[0] + 1; if (pfLine[0] < pfLine[2])fScanExtPixel = pfLine[2] + 1; nCenterX = (int)(pcROI.Right  + fScanExtPixel) / 2; nWidth = (int)(pcROI.Right - fScanExtPixel); break;
                                }
                                pcPositionTemp.Add(tmpPoint);
                            }
                            else break;
                        }
                    }
                }
            }
            pcGray.UnlockBits(bmpData);
            // Copies the collected midpoints into the output array in detection order.
            pcPosition = new PointF[pcPositionTemp.Count];
            for(int i = 0; i < pcPosition.Length; i++)
            {
                pcPosition[i] = pcPositionTemp[i];
            }

            return true;
        }
    }//end class
}
