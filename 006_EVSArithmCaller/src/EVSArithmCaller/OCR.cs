/*
 * Provides one shared OCR object that finds character regions in 8-bit gray images and recognizes
 * them by template matching in a native library. LoadTemplates registers template sets under
 * integer IDs and clones their bitmaps. The first RecognizeString call for an ID copies that set
 * into unmanaged buffers held by a Templates object, and reloading the same ID frees those
 * buffers. getAreas returns rectangles that GetBmps can crop or RecognizeString can match, giving
 * one byte and one reliability per rectangle, and every method reports failure by returning false
 * with a message in LastError.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;

namespace EVSArithmCaller
{
    public class OCR
    {
        /// <summary>
        /// The private constructor keeps Instance as the only OCR object, so all callers share one
        /// template dictionary.
        /// </summary>
        private OCR() { }

        /// <summary>
        /// 从图片上获取字符区域
        /// </summary>
        /// <param name="puchGray">8位灰度图片的Scan0</param>
        /// <param name="nWidth">图片的宽度</param>
        /// <param name="nStride">每行的内存字节数</param>
        /// <param name="nHeight">图片的高度</param>
        /// <param name="bHer">true选择横向切割，false选择纵向切割</param>
        /// <param name="nCharSegThresh">切割亮暗区域时的灰度边界</param>
        /// <param name="nMainAreaThresh">切割主区域时的灰度边界</param>
        /// <param name="nMinWidth">图片上非字符的最小宽度</param>
        /// <param name="nMaxWidth">图片上非字符的最大宽度</param>
        /// <param name="nMinHeight">图片上非字符的最小高度</param>
        /// <param name="nMargin">所有字符ROI左右上下扩展的边界</param>
        /// <param name="nBlurRadius">模糊平滑的半径</param>
        /// <param name="bDeviationProject">对于投影法产生的错误是否进行纠正</param>
        /// <param name="pnResult">输出数据缓冲区</param>
        /// <param name="nBuffLen">输出数据缓冲区长度</param>
        /// <returns>找到的ROI个数</returns>
        [DllImport("EVSArithm.dll", EntryPoint = "getCharAreas", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        protected static extern int getCharAreasDll(IntPtr puchGray, int nWidth, int nStride, int nHeight
                                                        , [MarshalAs(UnmanagedType.I1)] bool bHer, int nCharSegThresh, int nMainAreaThresh, int nMinWidth, int nMaxWidth, int nMinHeight, int nMargin, int nBlurRadius, [MarshalAs(UnmanagedType.I1)] bool bDeviationProject
                                                        ,int nSegLen, IntPtr pnResult, int nBuffLen);

        /// <summary>
        /// 模板匹配识别字符串
        /// </summary>
        /// <param name="puchGray">8位灰度图片的Scan0</param>
        /// <param name="nWidth">图片的宽度</param>
        /// <param name="nStride">图片的每行内存字节数</param>
        /// <param name="nHeight">图片的高度</param>
        /// <param name="ppuchCharTmplBmp">模板二进制数据</param>
        /// <param name="pnCharTmplWidth">模板宽度</param>
        /// <param name="pnCharTmplStride">模板每行内存字节数</param>
        /// <param name="pnCharTmplHeight">模板高度</param>
        /// <param name="pchTmplChars">模板字符内容</param>
        /// <param name="nCharTmplNum">模板数量</param>
        /// <param name="nCompareSize">模板压缩尺寸,各种不同模板以及图片的ROI尺寸尽量相近</param>
        /// <param name="nSearchRange">允许每个ROI上下左右移动的最大距离,真实尺寸</param>
        /// <param name="pnROIs">每个ROI的X,Y,Width,Height</param>
        /// <param name="pchResult">输出字符缓存,须预先定义好,长度和ROI数量相同</param>
        /// <param name="pfResultReliability">输出匹配度,长度和ROI数量相同</param>
        /// <param name="nROINum">ROI数量</param>
        [DllImport("EVSArithm.dll", EntryPoint = "RecognizeString", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void RecognizeStringDll(IntPtr puchGray, int nWidth, int nStride, int nHeight
                                                    , IntPtr ppuchCharTmplBmp, IntPtr pnCharTmplWidth, IntPtr pnCharTmplStride, IntPtr pnCharTmplHeight, IntPtr pchTmplChars, int nCharTmplNum
                                                    , int nCompareSize, int nSearchRange
                                                    , IntPtr pnROIs, IntPtr pchResult, IntPtr pfResultReliability, int nROINum);

        /// <summary>
        /// 内存复制
        /// </summary>
        /// <param name="dest">目标地址</param>
        /// <param name="src">源地址</param>
        /// <param name="_Size">数量大小</param>
        /// <returns>目标地址</returns>
        [DllImport("ntdll.dll", EntryPoint = "memcpy", CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr memcpy(IntPtr dest, IntPtr src, uint _Size);

        /// <summary>
        /// Owns one template set: the managed clones in bmps and chars, and, after ensureValid, the
        /// unmanaged copies the native matcher reads. The five IntPtr fields stay zero until
        /// ensureValid builds them.
        /// </summary>
        private class Templates
        {
            public IntPtr ppuchCharTmplBmp = IntPtr.Zero;
            public IntPtr pnCharTmplWidth = IntPtr.Zero;
            public IntPtr pnCharTmplStride = IntPtr.Zero;
            public IntPtr pnCharTmplHeight = IntPtr.Zero;
            public IntPtr pchTmplChars = IntPtr.Zero;
            public Bitmap[] bmps = new Bitmap[0];
            public byte[] chars = new byte[0];

            private object m_pcLocker = new object();
            /// <summary>
            /// Builds the unmanaged arrays at most once using double-checked locking. For each
            /// template it allocates Stride*Height bytes, copies in the locked pixels and stores
            /// the address in a pointer array. It then fills parallel width, stride and height int
            /// arrays and a byte array of characters. The memory barrier before the final
            /// assignment makes all these writes visible before ppuchCharTmplBmp turns non-zero,
            /// because threads test only that field outside the lock.
            /// </summary>
            public unsafe void ensureValid()
            {
                if (ppuchCharTmplBmp == IntPtr.Zero)
                {
                    lock (m_pcLocker)
                    {
                        if (ppuchCharTmplBmp == IntPtr.Zero)
                        {
                            BitmapData[] ds = new BitmapData[bmps.Length];
                            for (int i = 0; i < ds.Length; i++)
                            {
                                ds[i] = bmps[i].LockBits(new Rectangle(0, 0, bmps[i].Width, bmps[i].Height)
                                                                        , ImageLockMode.ReadWrite, bmps[i].PixelFormat);
                            }
                            // One pointer slot per template; sizeof(int*) makes each slot 4 or 8
                            // bytes depending on the process.
                            IntPtr pBmps = System.Runtime.InteropServices.Marshal.AllocHGlobal(sizeof(int*) * bmps.Length);
                            int** ppnTmplBmps = (int**)pBmps.ToPointer();
                            for (int i = 0; i < bmps.Length; i++)
                            {
                                // Stride includes any row padding, so copying Stride*Height bytes
                                // keeps the native side's row addressing identical to the locked
                                // bitmap.
                                ppnTmplBmps[i] = (int*)(Marshal.AllocHGlobal(ds[i].Stride * bmps[i].Height)).ToPointer();
                                OCR.memcpy((IntPtr)ppnTmplBmps[i], ds[i].Scan0, (uint)(ds[i].Stride * bmps[i].Height));
                            }

                            pnCharTmplWidth = System.Runtime.InteropServices.Marshal.AllocHGlobal(sizeof(int) * bmps.Length);
                            pnCharTmplStride = System.Runtime.InteropServices.Marshal.AllocHGlobal(sizeof(int) * bmps.Length);
                            pnCharTmplHeight = System.Runtime.InteropServices.Marshal.AllocHGlobal(sizeof(int) * bmps.Length);
                            // One byte per template holds its character.
                            pchTmplChars = System.Runtime.InteropServices.Marshal.AllocHGlobal(bmps.Length);
                            int* pnWidths = (int*)pnCharTmplWidth.ToPointer();
                            int* pnStrides = (int*)pnCharTmplStride.ToPointer();
                            int* pnHeights = (int*)pnCharTmplHeight.ToPointer();
                            byte* pchChars = (byte*)pchTmplChars.ToPointer();
                            for (int i = 0; i < bmps.Length; i++)
                            {
                                pnWidths[i] = ds[i].Width;
                                pnStrides[i] = ds[i].Stride;
                                pnHeights[i] = ds[i].Height;
                                pchChars[i] = chars[i];
                            }
                            // The bitmaps are unlocked only after all sizes have been read from
                            // their BitmapData.
                            for (int i = 0; i < ds.Length; i++)
                                bmps[i].UnlockBits(ds[i]);
                            System.Threading.Thread.MemoryBarrier();
                            ppuchCharTmplBmp = pBmps;
                        }
                    }
                }
            }

            /// <summary>
            /// Frees every unmanaged block that ensureValid created, the per-template buffers first
            /// and then the pointer array; nothing is freed if the set was never built.
            /// </summary>
            public unsafe void dump()
            {
                lock (m_pcLocker)
                {
                    if (ppuchCharTmplBmp != IntPtr.Zero)
                    {
                        int** ppnTmplBmps = (int**)ppuchCharTmplBmp.ToPointer();
                        for (int i = 0; i < bmps.Length; i++)
                        {
                            Marshal.FreeHGlobal((IntPtr)ppnTmplBmps[i]);
                        }
                        Marshal.FreeHGlobal(ppuchCharTmplBmp);
                        Marshal.FreeHGlobal(pnCharTmplWidth);
                        Marshal.FreeHGlobal(pnCharTmplStride);
                        Marshal.FreeHGlobal(pnCharTmplHeight);
                        Marshal.FreeHGlobal(pchTmplChars);
                    }
                }
            }
        }
        /// <summary>
        /// Template sets keyed by a caller-chosen ID; LoadTemplates replaces an existing entry with
        /// the same ID.
        /// </summary>
        private Dictionary<int, Templates> m_mapTemplates = new Dictionary<int, Templates>();


        private static OCR s_pcOCR = new OCR();
        public static OCR Instance { get { return s_pcOCR; } }

        private string m_strLastError = "";
        public string LastError { get { return m_strLastError; } }

        /// <summary>
        /// 加载模板
        /// </summary>
        /// <param name="ID">模板的ID</param>
        /// <param name="Templates">模板字符图片</param>
        /// <param name="TemplateChars">模板字符内容</param>
        public bool LoadTemplates(int ID, Bitmap[] Templates, byte[] TemplateChars)
        {
            // An empty set or a count mismatch is rejected before any cloning; a null array throws
            // here, outside the try.
            if (Templates.Length == 0)
            {
                m_strLastError = "模板图片数为0";
                return false;
            }
            if (Templates.Length != TemplateChars.Length)
            {
                m_strLastError = "模板图片数量和对应字符数量必须相同";
                return false;
            }
            try
            {
                // Everything is built into a fresh Templates object, so a failure partway through
                // leaves any existing set for this ID in the dictionary.
                Templates pcTmpls = new Templates();
                pcTmpls.bmps = new Bitmap[Templates.Length];
                pcTmpls.chars = new byte[Templates.Length];
                for (int i = 0; i < pcTmpls.bmps.Length; i++)
                {
                    pcTmpls.chars[i] = TemplateChars[i];
                    // Each template is cloned so the caller may dispose its own bitmaps afterward,
                    // and any non-8-bit template aborts the whole load.
                    if (Templates[i].PixelFormat == PixelFormat.Format8bppIndexed)
                        pcTmpls.bmps[i] = (Bitmap)Templates[i].Clone();
                    else
                    {
                        m_strLastError = "模板图片必须为8位灰度";
                        return false;
                    }
                }

                // On reload, the old clones are disposed and the old unmanaged buffers freed
                // before the new set replaces them; the new set is built lazily on its first
                // recognition.
                if (m_mapTemplates.ContainsKey(ID))
                {
                    for (int i = 0; i < m_mapTemplates[ID].bmps.Length; i++)
                    {
                        m_mapTemplates[ID].bmps[i].Dispose();
                    }
                    m_mapTemplates[ID].dump();
                    m_mapTemplates[ID] = pcTmpls;
                }
                else
                    m_mapTemplates.Add(ID, pcTmpls);
            }
            catch (Exception exp)
            {
                // Exceptions from cloning or disposal become the LastError message.
                m_strLastError = exp.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// 从图片上获取字符区域
        /// </summary>
        /// <param name="gray">8位灰度图片</param>
        /// <param name="ROIs">输出的ROI</param>
        /// <param name="bHer">true选择横向切割，false选择纵向切割</param>
        /// <param name="nAreaSegThresh">切割亮暗区域时的灰度边界</param>
        /// <param name="nMainAreaThresh">切割主区域时的灰度边界</param>
        /// <param name="nMinWidth">图片上非字符的最小宽度</param>
        /// <param name="nMaxWidth">图片上非字符的最大宽度</param>
        /// <param name="nMinHeight">图片上非字符的最小高度</param>
        /// <param name="nMargin">所有字符ROI左右上下扩展的边界</param>
        /// <param name="nBlurRadius">模糊平滑的半径</param>
        /// <param name="bDeviationProject">对于投影法产生的错误是否进行纠正</param>
        /// <param name="nSegLen">和编码有关的设置，应该给定为合适的大小，典型值15</param>
        public bool getAreas(Bitmap gray, out Rectangle[] ROIs, bool bHer
                                        , int nAreaSegThresh = 20, int nMainAreaThresh = 20, int nMinWidth = 10, int nMaxWidth = 0, int nMinHeight = 0, int nMargin = 0, int nBlurRadius = 3, bool bDeviationProject=false, int nSegLen=15)
        {
            // ROIs starts empty, so early failures still return a non-null array.
            ROIs = new Rectangle[0];
            if (gray == null)
            {
                m_strLastError = "图片不能为null";
                return false;
            }
            if (gray.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                m_strLastError = "图片不为8位";
                return false;
            }
            int nRet=0;
            // Room for 256 rectangles of four ints each; the int count 1024 is passed as the
            // buffer length.
            int[] nROIs = new int[4*256];
            BitmapData data = gray.LockBits(new Rectangle(0, 0, gray.Width, gray.Height), ImageLockMode.ReadWrite, gray.PixelFormat);
            unsafe
            {
                // The fixed block pins the array, so the garbage collector cannot move it while
                // the native code writes through the pointer.
                fixed (int* ppnROIs = &(nROIs[0]))
                {
                    nRet = getCharAreasDll(data.Scan0, data.Width, data.Stride, data.Height
                                                    , bHer, nAreaSegThresh, nMainAreaThresh, nMinWidth, nMaxWidth, nMinHeight, nMargin, nBlurRadius, bDeviationProject
                                                    , nSegLen, (IntPtr)ppnROIs, nROIs.Length);
                }
            }

            // Result i is read from ints i*4 to i*4+3 as X, Y, Width, Height, so nRet 3 covers
            // indices 0..11. The image stays locked until after this copy.
            ROIs = new Rectangle[nRet];
            for (int i = 0; i < ROIs.Length; i++)
            {
                ROIs[i].X = nROIs[i * 4 + 0];
                ROIs[i].Y = nROIs[i * 4 + 1];
                ROIs[i].Width = nROIs[i * 4 + 2];
                ROIs[i].Height = nROIs[i * 4 + 3];
            }
            gray.UnlockBits(data);
            return true;
        }
        /// <summary>
        /// 获取ROI对应的图片
        /// </summary>
        /// <param name="gray">图片(8位灰度)</param>
        /// <param name="ROIs">ROI</param>
        /// <param name="bmps">输出的图片(8位灰度)</param>
        public bool GetBmps(Bitmap gray, Rectangle[] ROIs, out Bitmap[] bmps)
        {
            // bmps starts empty, so the early returns still give a non-null array.
            bmps = new Bitmap[0];
            if (gray == null)
            {
                m_strLastError = "图片不能为null";
                return false;
            }
            if (gray.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                m_strLastError = "图片不为8位";
                return false;
            }
            try
            {
                bmps = new Bitmap[ROIs.Length];
                for (int i = 0; i < bmps.Length; i++)
                {
                    // Each ROI becomes a new bitmap in the source's pixel format. If one rectangle
                    // throws, its message goes to LastError and bmps keeps the clones made before
                    // it, with the later slots null.
                    bmps[i] = gray.Clone(ROIs[i], gray.PixelFormat);
                }
            }
            catch (Exception exp)
            {
                m_strLastError = exp.Message;
                return false;
            }
            return true;

        }
        /// <summary>
        /// 模板匹配识别字符串
        /// </summary>
        /// <param name="gray">8位灰度图片</param>
        /// <param name="ROIs">需要识别的ROI</param>
        /// <param name="nTemplateID">模板的ID</param>
        /// <param name="results">结果的长度和ROI的长度相同</param>
        /// <param name="matching">匹配度,浮点数,最大值是255,图像越相似值越大</param>
        /// <param name="nSearchRange">允许每个ROI上下左右移动的最大距离,真实尺寸</param>
        /// <param name="nCompareSize">模板压缩尺寸,各种不同模板以及图片的ROI尺寸尽量相近</param>
        public bool RecognizeString(int nTemplateID, Bitmap gray, Rectangle[] ROIs, out byte[] results, out float[] matching
                                            , int nSearchRange, int nCompareSize = 28)
        {
            // Both outputs start empty, so every early return leaves them non-null.
            results = new byte[0];
            matching = new float[0];
            if (gray == null)
            {
                m_strLastError = "图片不能为null";
                return false;
            }
            if (gray.PixelFormat != PixelFormat.Format8bppIndexed)
            {
                m_strLastError = "图片不为8位";
                return false;
            }
            if (!m_mapTemplates.ContainsKey(nTemplateID))
            {
                m_strLastError = "模板不存在";
                return false;
            }
            Templates pcTmpls = m_mapTemplates[nTemplateID];
            // Builds the unmanaged template buffers on the first recognition with this ID, and
            // later calls reuse them.
            pcTmpls.ensureValid();

            if (results.Length != matching.Length)
            {
                m_strLastError = "匹配结果长度和匹配度长度不同";
                return false;
            }

            // The outputs are sized to one character and one matching value per ROI.
            results = new byte[ROIs.Length];
            matching = new float[ROIs.Length];
            // The early return for no ROIs is also needed because the fixed statements below take
            // the address of element 0, which an empty array does not have.
            if (ROIs.Length == 0)
                return true;
            // The ROIs are flattened into X, Y, Width, Height ints in the order the native routine
            // reads them.
            int[] pnROIs = new int[ROIs.Length * 4];
            for (int i = 0; i < ROIs.Length; i++)
            {
                pnROIs[i * 4] = ROIs[i].X;
                pnROIs[i * 4 + 1] = ROIs[i].Y;
                pnROIs[i * 4 + 2] = ROIs[i].Width;
                pnROIs[i * 4 + 3] = ROIs[i].Height;
            }

            BitmapData data = gray.LockBits(new Rectangle(0, 0, gray.Width, gray.Height), ImageLockMode.ReadWrite, gray.PixelFormat);
            unsafe
            {
                // All three arrays are pinned for the call. The native side writes results and
                // matching in place, one entry per ROI, and the template count passed is
                // chars.Length.
                fixed (int* ppnROIs = &(pnROIs[0]))
                fixed (byte* ppnResults = &(results[0]))
                fixed (float* ppfMatching = &(matching[0]))
                {
                    RecognizeStringDll(data.Scan0, data.Width, data.Stride, data.Height
                                        , pcTmpls.ppuchCharTmplBmp, pcTmpls.pnCharTmplWidth, pcTmpls.pnCharTmplStride, pcTmpls.pnCharTmplHeight, pcTmpls.pchTmplChars, pcTmpls.chars.Length
                                        , nCompareSize, nSearchRange
                                        , (IntPtr)ppnROIs, (IntPtr)ppnResults, (IntPtr)ppfMatching, ROIs.Length);
                }
            }
            gray.UnlockBits(data);
            return true;
        }
    }
}
