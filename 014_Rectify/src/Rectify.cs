/*
 * Holds the per-instance state of Rectify and the QR-dot board operations. The static methods
 * forward to DotRectifyArithm and copy its LastError into the shared static LastError when they
 * return false. The fast path takes two steps. First, buildEnvForRectifyWithQRDotBoardFast fills
 * an unmanaged map for a fixed destination size. Then RectifyWithQRDotBoardFast applies that map
 * to each source image. The map lives until the next build replaces or frees it.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Rectify
{
    public partial class Rectify
    {
        /// <summary>
        /// Pixel count the cached matrix m_ipMtx was built for; doRectify rebuilds the matrix when
        /// the image size differs.
        /// </summary>
        int m_nMtxLen;
        int m_nGridSize;
        /// <summary>
        /// Set once the string has been loaded or assigned, so the file is read at most once per
        /// instance.
        /// </summary>
        bool m_bRectifyStringGot;
        /// <summary>
        /// Result of the last matrix build; only meaningful while m_ipMtx is non-zero.
        /// </summary>
        bool m_bMtxCreatedOK;
        int m_nID;
        IntPtr m_ipMtx = IntPtr.Zero;
        /// <summary>
        /// Cached calibration text; an empty string means no calibration.
        /// </summary>
        string m_strRectifyString = "";
        /// <summary>
        /// Guards m_ipMtx, m_nMtxLen and m_bMtxCreatedOK between doRectify and setRectifyString.
        /// </summary>
        object m_pcLocker = new object();

        /// <summary>
        /// Raw block copy used by doRectify to snapshot locked pixels; the size is a byte count as
        /// uint.
        /// </summary>
        [DllImport("ntdll.dll", EntryPoint = "memcpy", CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr memcpy(IntPtr dest, IntPtr src, uint _Size);

        //定义新的纠正算法.
        #region 新算法:基于纯软件纠正过程.
        public static string LastError { get; set; }

        //获取分辨率(宽度, 高度) 单位毫米/像素.
        public static double getResolution(string CalibrationString)
        {
            return DotRectifyArithm.getResolution(CalibrationString);
        }
        //获取物理视野范围.
        public static System.Drawing.RectangleF getPhysicalViewRange(string CalibrationString)
        {
            return DotRectifyArithm.getPhysicalViewRange(CalibrationString);
        }
        //通过二维码阵列解析标定信息.
        public static bool getCalibrationStringOfQRDot(System.Drawing.Bitmap Gray8, out string str, int IntevalMM)
        {
            if (!DotRectifyArithm.getCalibrationStringOfQRDot(Gray8, out str, IntevalMM))
            {
                LastError = DotRectifyArithm.LastError;
                return false;
            }
            return true;
        }
        //使用二维码阵列标定板纠正图片.
        public static bool RectifyWithQRDotBoard(System.Drawing.Bitmap Gray, string CalibrationString, double Resolution = 0)
        {
            if (!DotRectifyArithm.RectifyWithQRDotBoard(Gray, CalibrationString, Resolution))
            {
                LastError = DotRectifyArithm.LastError;
                return false;
            }
            return true;
        }
        //使用二维码阵列标定板纠正图片.
        public static bool RectifyWithQRDotBoard(System.Drawing.Bitmap Gray, string CalibrationString, System.Drawing.RectangleF PhysicalViewRange, double Resolution = 0)
        {
            if (!DotRectifyArithm.RectifyWithQRDotBoard(Gray, CalibrationString, PhysicalViewRange, Resolution))
            {
                LastError = DotRectifyArithm.LastError;
                return false;
            }
            return true;
        }
        //建立纠正地图...
        public bool buildEnvForRectifyWithQRDotBoardFast(string CalibrationString, System.Drawing.Size SrcBmpSize, System.Drawing.Size DstBmpSize, System.Drawing.PointF StartPhyPos, bool LeftTopBase, double Resolution)
        {
            // Checked before the old map is freed, so an empty string leaves any existing map in
            // place.
            if (CalibrationString.Length == 0)
            {
                LastError = "标定字符串为空";
                return false;
            }
            if (m_MapData != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(m_MapData);
                m_MapData = IntPtr.Zero;
            }
            // A resolution of 0 or less asks for one derived from the calibration string; if that
            // still gives nothing, the string is treated as malformed.
            if (Resolution < float.Epsilon)
            {
                Resolution = getResolution(CalibrationString);
            }
            if (Resolution < float.Epsilon)
            {
                LastError = "标定字符串格式错误";
                return false;
            }
            m_DstBmpSize = DstBmpSize;
            // Two 4-byte values per destination pixel: 1000 by 800 needs 800000 × 8 = 6400000
            // bytes.
            m_MapData = Marshal.AllocHGlobal(DstBmpSize.Width * DstBmpSize.Height * 2 * 4);
            if (!DotRectifyArithm.buildGray2GlobalGrayMap(CalibrationString, m_MapData, StartPhyPos.X, StartPhyPos.Y, Resolution, 
                LeftTopBase, DstBmpSize.Width, DstBmpSize.Height, SrcBmpSize.Width, SrcBmpSize.Height))
            {
                // On failure the map is released, so RectifyWithQRDotBoardFast refuses to run with
                // a half-filled map.
                Marshal.FreeHGlobal(m_MapData);
                m_MapData = IntPtr.Zero;
                LastError = DotRectifyArithm.LastError;
                return false;
            }
            return true;
        }
        //快速纠正, 需要先通过buildEnvForRectifyWithQRDotBoardFast建立好环境.
        //DstGray8是新建位图，因此下面需要用Dispose释放
        public bool RectifyWithQRDotBoardFast(System.Drawing.Bitmap SrcGray8, out System.Drawing.Bitmap DstGray8)
        {
            DstGray8 = null;
            if (m_MapData == IntPtr.Zero)
            {
                LastError = "请先调用buildEnvForRectifyWithQRDotBoardFast";
                return false;
            }
            // The output size comes from the last successful build, not from SrcGray8.
            DstGray8 = new System.Drawing.Bitmap(m_DstBmpSize.Width, m_DstBmpSize.Height, System.Drawing.Imaging.PixelFormat.Format8bppIndexed);
            //修改图像的调色板
            System.Drawing.Imaging.ColorPalette p = DstGray8.Palette;
            // Sets each palette entry to the gray level equal to its index, so pixel value v shows
            // as (v,v,v).
            for (int i = 0; i < p.Entries.Length; i++)
            {
                p.Entries[i] = System.Drawing.Color.FromArgb(i, i, i);
            }
            DstGray8.Palette = p;
            if (!DotRectifyArithm.stitchGray2GlobalGrayWidthMap(m_MapData, SrcGray8, DstGray8))
            {
                // The new bitmap is disposed on failure, so the caller gets null and owns nothing.
                DstGray8.Dispose();
                DstGray8 = null;
                LastError = DotRectifyArithm.LastError;
                return false;
            }
            return true;
        }
        #endregion
    }
}
