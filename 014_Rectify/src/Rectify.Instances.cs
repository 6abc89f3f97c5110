/*
 * Keeps one Rectify object per integer ID and provides the interactive ways to create, edit and
 * clear its calibration string. A caller's bitmap is cloned, and a 24-bit clone is turned into
 * 8-bit gray. That working copy goes to a dialog or to getCalibrationStringOfQRDot and is disposed
 * at the end; the caller's own bitmap is left alone. Most results are stored through
 * setRectifyString, which persists them by ID and drops the cached mapping matrix used by
 * doRectify.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Rectify
{
    public partial class Rectify
    {
        #region    定义新的纠正功能.
        /// <summary>
        /// Registry of instances by ID, guarded by s_pcLocker; entries are never removed, so an
        /// instance lives as long as the process.
        /// </summary>
        static Dictionary<int, Rectify> s_mapThis = new Dictionary<int, Rectify>();
        static object s_pcLocker = new object();

        /// <summary>
        /// Returns the same object for the same ID on every call; the lock makes the check and the
        /// add atomic, so two threads cannot create two instances for one ID.
        /// </summary>
        public static Rectify getInstance(int nID)
        {
            Rectify pcThis = null;
            lock (s_pcLocker)
            {
                if (!s_mapThis.ContainsKey(nID))
                {
                    s_mapThis.Add(nID, new Rectify(nID));
                }
                pcThis = s_mapThis[nID];
            }
            return pcThis;
        }
        //增加构造函数.
        private Rectify(int nID)
        {
            m_nID = nID;
        }
        //分辨率.
        System.Drawing.Size m_DstBmpSize = new System.Drawing.Size(0, 0);
        /// <summary>
        /// Unmanaged map built by buildEnvForRectifyWithQRDotBoardFast and sized from m_DstBmpSize;
        /// zero means no map is ready.
        /// </summary>
        IntPtr m_MapData = IntPtr.Zero;

        //显示参数配置窗口.
        public void showConfigWindow(System.Drawing.Bitmap pcBmp)
        {
            System.Drawing.Bitmap pcBmpTrain = (System.Drawing.Bitmap)pcBmp.Clone();
            if (pcBmp.PixelFormat == System.Drawing.Imaging.PixelFormat.Format24bppRgb)
            {
                System.Drawing.Bitmap pcBmpTmp = pcBmpTrain;
                // DIB2Gray returns a new bitmap, so the 24-bit clone is disposed here and
                // pcBmpTrain now refers to the gray copy.
                pcBmpTrain = DotRectifyArithm.DIB2Gray(pcBmpTrain);
                pcBmpTmp.Dispose();
            }
            // Any format other than 8-bit indexed is rejected at this point, for example 32-bit
            // input, which skips the conversion above.
            if (pcBmpTrain.PixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
            {
                MessageBox.Show("仅支持8位灰度和24位彩图.");
            }
            else
            {
                frmRectify pcWnd = new frmRectify(pcBmpTrain);
                pcWnd.RectifyString = this.getRectifyString();
                if (pcWnd.ShowDialog() == DialogResult.OK)
                {
                    //做最后的修改.
                    setRectifyString(pcWnd.RectifyString);
                }
            }
            pcBmpTrain.Dispose();
        }

        //利用定位用二维码自动产生标定字符串.
        public void genRectifyStringWidthQRDOT(System.Drawing.Bitmap pcBmp)
        {
            System.Drawing.Bitmap pcBmpTrain = (System.Drawing.Bitmap)pcBmp.Clone();
            if (pcBmp.PixelFormat == System.Drawing.Imaging.PixelFormat.Format24bppRgb)
            {
                System.Drawing.Bitmap pcBmpTmp = pcBmpTrain;
                pcBmpTrain = DotRectifyArithm.DIB2Gray(pcBmpTrain);
                pcBmpTmp.Dispose();
            }
            if (pcBmpTrain.PixelFormat != System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
            {
                MessageBox.Show("仅支持8位灰度和24位彩图.");
            }
            else
            {
                string cstrInfo = "";
                // An interval of 0 is passed through unchanged to
                // DotRectifyArithm.getCalibrationStringOfQRDot.
                if (getCalibrationStringOfQRDot(pcBmpTrain, out cstrInfo, 0))
                {
                    //<QRDOT>1</QRDOT>
                    cstrInfo = "<QRDOT>1</QRDOT>" + cstrInfo;
                    // The marker added above is what doRectify and this dialog test for to choose
                    // the QR-dot path.
                    frmEditQRDotRectifyInfo wnd = new frmEditQRDotRectifyInfo(cstrInfo);
                    if (!wnd.IsDisposed && wnd.ShowDialog() == DialogResult.OK)
                    {
                        cstrInfo = wnd.CalibrationInfo;
                    }
                    // The string is saved even when the dialog is cancelled, then without edits.
                    // It is written to the file and field directly rather than through
                    // setRectifyString, so the cached matrix and m_bRectifyStringGot are left as
                    // they were.
                    Definer.StaticDefine.setRectifyString(cstrInfo, m_nID);
                    m_strRectifyString = cstrInfo;
                }
                else
                {
                    MessageBox.Show("标定板图片解析失败.");
                }
            }
            pcBmpTrain.Dispose();
        }

        public void editQRDotRectifyInfo()
        {
            // Reads the stored file rather than the cached field. If that text lacks the QR-dot
            // marker, the dialog only shows a message and OK cannot succeed, so nothing is saved.
            string s = Definer.StaticDefine.getRectifyString(m_nID);
            frmEditQRDotRectifyInfo wnd = new frmEditQRDotRectifyInfo(s);
            if (!wnd.IsDisposed && wnd.ShowDialog() == DialogResult.OK)
            {
                setRectifyString(wnd.CalibrationInfo);
            }
        }

        //清除参数.
        public void cleanRecifyString()
        {
            // After this HaveRectifyString is false and doRectify fails with an empty-string
            // error.
            setRectifyString("");
        }

        /// <summary>
        /// Cuts the first strHeadTag...strTailTag block out of str and returns its body. Example:
        /// "&lt;QRDOT&gt;1&lt;/QRDOT&gt;&lt;A&gt;" gives n1 0 and n2 8, returns "1" and leaves
        /// "&lt;A&gt;". If a tag is missing or the tail comes first, str is untouched and "" is
        /// returned.
        /// </summary>
        string getAndRemoveBody(ref string str, string strHeadTag, string strTailTag)
        {
            string strret = "";
            int n1 = str.IndexOf(strHeadTag);
            int n2 = str.IndexOf(strTailTag);
            if (n1 < n2 && n1 >= 0 && n2 < str.Length)
            {
                strret = str.Substring(n1 + strHeadTag.Length, n2 - n1 - strHeadTag.Length);
                str = str.Remove(n1, n2 - n1 + strTailTag.Length);
            }
            return strret;
        }
        #endregion

    }
}
