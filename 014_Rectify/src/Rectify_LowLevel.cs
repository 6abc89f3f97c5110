/*
 * Loads, stores and applies the calibration string of one Rectify instance. The string is read
 * lazily from StaticDefine by ID and cached, and setRectifyString persists a new one and frees the
 * cached pixel matrix. doRectify corrects a bitmap in place. A string with the QR-dot marker is
 * split into a physical view range, a resolution and the remaining board data, which go to
 * RectifyWithQRDotBoard. Any other string becomes an unmanaged mapping matrix, built once per
 * image size under m_pcLocker and then applied to the pixel buffer. Failures are reported through
 * the static LastError and a false return.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;

namespace Rectify
{
    public partial class Rectify
    {
        //读取纠正参数.
        public string getRectifyString()
        {
            // After the first call the flag stays set, so a later change to the file by other code
            // is not seen by this instance.
            if (!m_bRectifyStringGot)
            {
                m_bRectifyStringGot = true;
                m_strRectifyString = Definer.StaticDefine.getRectifyString(m_nID);
            }
            return m_strRectifyString;
        }
        public void setRectifyString(string str)
        {
            if (str == null)
            {
                str = "";
            }
            m_strRectifyString = str;
            Definer.StaticDefine.setRectifyString(str, m_nID);
            m_bRectifyStringGot = true;

            //防止修改纠正参数后，纠正失效.//及时重新计算影射矩阵
            {
                lock (m_pcLocker)
                {
                    // The matrix was computed from the old string; freeing it makes the next
                    // non-QR-dot doRectify rebuild it from the new one.
                    if (m_ipMtx != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(m_ipMtx);
                        m_ipMtx = IntPtr.Zero;
                        m_nMtxLen = 0;
                    }
                }
            }
        }
        //判断是否正常读入了纠正字符串.true正常 false 为空
        public bool HaveRectifyString
        {
            get
            {
                // Runs the same lazy load as getRectifyString, so reading this property can hit
                // the disk once.
                if (!m_bRectifyStringGot)
                {
                    m_bRectifyStringGot = true;
                    m_strRectifyString = Definer.StaticDefine.getRectifyString(m_nID);
                }
                if (m_strRectifyString.Length > 0)
                    return true;
                else
                    return false;
            }
        }

        //执行纠正.
        public bool doRectify(System.Drawing.Bitmap pcBmp, bool bUseCuda = false)
        {
            // Only these two formats have correction routines below; 32-bit ARGB, for example, is
            // rejected before any string is loaded.
            if (pcBmp.PixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed
                && pcBmp.PixelFormat != System.Drawing.Imaging.PixelFormat.Format24bppRgb)
            {
                LastError = "仅支持8位灰度和24位彩图.";
                return false;
            }

            if (!m_bRectifyStringGot)
            {
                m_bRectifyStringGot = true;
                m_strRectifyString = Definer.StaticDefine.getRectifyString(m_nID);
            }
            if (m_strRectifyString.Length == 0)
            {
                LastError = "纠正字符串为空.";
                return false;
            }
            //使用新算法.
            //<QRDOT>1</QRDOT>
            if (m_strRectifyString.Contains("<QRDOT>1</QRDOT>"))
            {
                //<PhyViewRange>0,0,100,100</PhyViewRange>
                //<QRDOT>1</QRDOT>
                //<Resolution>0</Resolution>
                string CalibrationInfo = m_strRectifyString;
                // Only the marker is thrown away here; what remains after cutting out the view
                // range and resolution is the board data passed on.
                getAndRemoveBody(ref CalibrationInfo, "<QRDOT>", "</QRDOT>");
                string strDPV = getAndRemoveBody(ref CalibrationInfo, "<PhyViewRange>", "</PhyViewRange>");
                string strRes = getAndRemoveBody(ref CalibrationInfo, "<Resolution>", "</Resolution>");
                // Expected as "x,y,width,height" in invariant culture, such as "0,0,100,100". A
                // different part count, a parse error, or a width or height of zero or less falls
                // back to a range computed from the board data.
                string[] vs = strDPV.Split(new char[]{','});
                System.Drawing.RectangleF rcPhy = System.Drawing.RectangleF.Empty;
                if (vs.Length == 4)
                {
                    try
                    {
                        rcPhy.X = float.Parse(vs[0], CultureInfo.InvariantCulture);
                        rcPhy.Y = float.Parse(vs[1], CultureInfo.InvariantCulture);
                        rcPhy.Width = float.Parse(vs[2], CultureInfo.InvariantCulture);
                        rcPhy.Height = float.Parse(vs[3], CultureInfo.InvariantCulture);
                    }
                    catch (Exception)
                    {
                        rcPhy = getPhysicalViewRange(CalibrationInfo);
                    }
                }
                else
                {
                    rcPhy = getPhysicalViewRange(CalibrationInfo);
                }
                if (rcPhy.Width <= 0 || rcPhy.Height <= 0)
                {
                    rcPhy = getPhysicalViewRange(CalibrationInfo);
                }
                double dblRes= 0;
                if (strRes.Length > 0)
                {
                    try
                    {
                        // Parsed with the current culture, the same culture the edit dialog writes
                        // it with; unparsable or negative values become 0.
                        dblRes = double.Parse(strRes);
                    }
                    catch(Exception)
                    {
                        dblRes = 0;
                    }
                }
                if (dblRes < 0)
                {
                    dblRes = 0;
                }
                if (!RectifyWithQRDotBoard(pcBmp, CalibrationInfo, rcPhy, dblRes))
                {
                    // Replaces the LastError set by RectifyWithQRDotBoard with a prefixed copy of
                    // the same message.
                    LastError = "畸变纠正失败。错误信息：" + DotRectifyArithm.LastError;
                    return false;
                }
            }
            //使用旧算法.
            else
            {
                lock (m_pcLocker)
                {
                    //如果尺寸变了.则重新走加载顺序.
                    if (m_nMtxLen != pcBmp.Width * pcBmp.Height && m_ipMtx != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(m_ipMtx);
                        m_ipMtx = IntPtr.Zero;
                    }
                    if (m_ipMtx == IntPtr.Zero)
                    {
                        m_nMtxLen = pcBmp.Width * pcBmp.Height;
                        // Two 4-byte values per pixel, so 2457600 bytes for 640×480.
                        m_ipMtx = Marshal.AllocHGlobal(m_nMtxLen * 2 * 4);
                        //计算MAT。
                        string CalibrationString = m_strRectifyString;
                        // Grid size and centre offset tags are cut out before the rest goes to
                        // countRectifyMatrix; a missing tag gives an empty body.
                        string GridSizeStr = getAndRemoveBody(ref CalibrationString, "<GridSize>", "</GridSize>");
                        string CenOffStr = getAndRemoveBody(ref CalibrationString, "<CenOff>", "</CenOff>");
                        //去除QRDot的信息
                        getAndRemoveBody(ref CalibrationString, "<QRDOT>", "</QRDOT>");
                        int GridSize = 0;
                        float CenOffX = 0, CenOffY = 0;//这两个参数先保留. 
                        try
                        {
                            // A missing or bad GridSize throws here and also skips the offset
                            // parse, leaving GridSize and both offsets at 0.
                            GridSize =  Convert.ToInt32(GridSizeStr);
                            string[] vs = CenOffStr.Split(new char[] { ',' });
                            if (vs.Length == 2)
                            { 
                                CenOffX = float.Parse(vs[0], CultureInfo.InvariantCulture);
                                CenOffY = float.Parse(vs[1], CultureInfo.InvariantCulture);
                            }
                        }
                        catch (Exception)
                        {
                        }
                        // A failed build leaves the buffer allocated with m_bMtxCreatedOK false.
                        // Later calls at the same size then return the error below without
                        // recomputing, until setRectifyString or a size change frees the buffer.
                        m_bMtxCreatedOK = DotRectifyArithm.countRectifyMatrix(
                            CalibrationString, m_ipMtx, pcBmp.Width, pcBmp.Height, ref GridSize, CenOffX, CenOffY);
                    }
                    if (m_bMtxCreatedOK)
                    {
                        //纠正也在锁内, 防止另一线程或setRectifyString同时释放影射矩阵.
                        System.Drawing.Imaging.BitmapData bmpdata = pcBmp.LockBits(
                            new System.Drawing.Rectangle(0, 0, pcBmp.Width, pcBmp.Height),
                            System.Drawing.Imaging.ImageLockMode.ReadWrite, pcBmp.PixelFormat);
                        // The original pixels are copied out first, so the correction can read
                        // from the copy while writing its result into the bitmap itself.
                        IntPtr pcTmpMem = Marshal.AllocHGlobal(bmpdata.Stride * bmpdata.Height);
                        memcpy(pcTmpMem, bmpdata.Scan0, (uint)(bmpdata.Stride * bmpdata.Height));
                        if (pcBmp.PixelFormat == System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
                        {
                            // Width must be a multiple of 4: 642 gives 160*4 = 640 and is
                            // rejected, with both buffers released before returning.
                            if (pcBmp.Width / 4 * 4 == pcBmp.Width)
                            {
                                DotRectifyArithm.correctFromMtxGray8(pcTmpMem, bmpdata.Scan0, m_ipMtx, pcBmp.Width, pcBmp.Height, bUseCuda);
                            }
                            else
                            {
                                Marshal.FreeHGlobal(pcTmpMem);
                                pcBmp.UnlockBits(bmpdata);
                                LastError = "8位灰度图像必须4字节对齐";
                                return false;
                            }
                        }
                        else
                        {
                            // 24-bit images go straight to the DIB routine with no width check.
                            DotRectifyArithm.correctFromMtxDIB(pcTmpMem, bmpdata.Scan0, m_ipMtx, pcBmp.Width, pcBmp.Height, bUseCuda);
                        }
                        Marshal.FreeHGlobal(pcTmpMem);
                        pcBmp.UnlockBits(bmpdata);
                    }
                    else
                    {
                        LastError = "创建畸变影射信息失败.";
                        return false;
                    }
                }
            }
           return true;
        }

    }
}
