/*
 * Dialog for editing the view range and resolution inside a QR-dot calibration string. The
 * constructor parses the string into five text boxes, and btnAutoComputer recomputes both values
 * from the board data alone. btnOK writes the boxes back as new PhyViewRange and Resolution tags
 * in front of the rest. Callers read CalibrationInfo after ShowDialog. It holds the original text
 * unless OK succeeded, and stays empty if the string lacked the marker.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace Rectify
{
    internal partial class frmEditQRDotRectifyInfo : Form
    {
        public frmEditQRDotRectifyInfo(string CalibrationInfo)
        {
            InitializeComponent();
            // Without the marker the text boxes stay empty, so OK fails to parse and only
            // cancelling closes the dialog.
            if (!CalibrationInfo.Contains("<QRDOT>1</QRDOT>"))
            {
                MessageBox.Show("非QR二维码阵列标定信息");
                return;
            }
            m_CalibrationInfo = CalibrationInfo;
            analyse();
        }
        string m_CalibrationInfo = "";

        /// <summary>
        /// Same tag search as getAndRemoveBody, but leaves str unchanged.
        /// </summary>
        string getBody(string str, string strHeadTag, string strTailTag)
        {
            string strret = "";
            int n1 = str.IndexOf(strHeadTag);
            int n2 = str.IndexOf(strTailTag);
            if (n1 < n2 && n1 >= 0 && n2 < str.Length)
            {
                strret = str.Substring(n1 + strHeadTag.Length, n2 - n1 - strHeadTag.Length);
            }
            return strret;
        }

        /// <summary>
        /// Returns the first tagged body and cuts the whole block, tags included, out of str; no
        /// match leaves str as it was and returns "".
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
        //解析纠正字符串.
        void analyse()
        {
            // Works on a copy, so m_CalibrationInfo keeps its tags until OK rewrites them.
            string CalibrationInfo = m_CalibrationInfo;
            getAndRemoveBody(ref CalibrationInfo, "<QRDOT>", "</QRDOT>");
            string strDPV = getAndRemoveBody(ref CalibrationInfo, "<PhyViewRange>", "</PhyViewRange>");
            string strRes = getAndRemoveBody(ref CalibrationInfo, "<Resolution>", "</Resolution>");
            string[] vs = strDPV.Split(new char[] { ',' });
            RectangleF rcPhy = RectangleF.Empty;
            // Same fallback as doRectify: a bad, incomplete or empty range is replaced by one
            // computed from the board data.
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
                    rcPhy = Rectify.getPhysicalViewRange(CalibrationInfo);
                }
            }
            else
            {
                rcPhy = Rectify.getPhysicalViewRange(CalibrationInfo);
            }
            if (rcPhy.Width <= 0 || rcPhy.Height <= 0)
            {
                rcPhy = Rectify.getPhysicalViewRange(CalibrationInfo);
            }
            // Up shows Bottom (Y + Height) and Down shows Top (Y); btnOK reverses this. A stored
            // range of 0,0,100,100 appears as Up 100, Down 0, Left 0, Right 100.
            edtUp.Text = rcPhy.Bottom.ToString();
            edtDown.Text = rcPhy.Top.ToString();
            edtLeft.Text = rcPhy.Left.ToString();
            edtRight.Text = rcPhy.Right.ToString();

            double dblRes = 0;
            if (strRes.Length > 0)
            {
                try
                {
                    dblRes = double.Parse(strRes);
                }
                catch (Exception)
                {
                    dblRes = 0;
                }
            }
            // Unlike doRectify, a zero or missing resolution is replaced by the computed value for
            // display.
            if (dblRes <= 0)
            {
                dblRes = Rectify.getResolution(CalibrationInfo);
            }
            edtResolution.Text = dblRes.ToString();
        }

        private void btnAutoComputer_Click(object sender, EventArgs e)
        {
            string CalibrationInfo = m_CalibrationInfo;
            // Existing tags are stripped so the computed values depend only on the board data.
            getAndRemoveBody(ref CalibrationInfo, "<QRDOT>", "</QRDOT>");
            getAndRemoveBody(ref CalibrationInfo, "<PhyViewRange>", "</PhyViewRange>");
            getAndRemoveBody(ref CalibrationInfo, "<Resolution>", "</Resolution>");
            RectangleF rcPhy = Rectify.getPhysicalViewRange(CalibrationInfo);
            edtUp.Text = rcPhy.Bottom.ToString();
            edtDown.Text = rcPhy.Top.ToString();
            edtLeft.Text = rcPhy.Left.ToString();
            edtRight.Text = rcPhy.Right.ToString();

            double dblRes = Rectify.getResolution(CalibrationInfo);
            edtResolution.Text = dblRes.ToString();
        }

        //取新的标定字符串. 
        public string CalibrationInfo
        {
            get { return m_CalibrationInfo; }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            try
            {
                float fvLeft = float.Parse(edtLeft.Text);
                float fvRight = float.Parse(edtRight.Text);
                float fvUp = float.Parse(edtUp.Text);
                float fvDown = float.Parse(edtDown.Text);
                float fvRes = float.Parse(edtResolution.Text);
                // All five boxes are parsed before anything is removed, so a bad entry leaves
                // m_CalibrationInfo unchanged and the dialog open.
                getAndRemoveBody(ref m_CalibrationInfo, "<PhyViewRange>", "</PhyViewRange>");
                getAndRemoveBody(ref m_CalibrationInfo, "<Resolution>", "</Resolution>");
                // With Left 0, Right 100, Up 100 and Down 0 this writes
                // "<PhyViewRange>0,0,100,100</PhyViewRange>". The range uses invariant culture,
                // while Resolution uses the current culture, the same one analyse and doRectify
                // parse it with.
                m_CalibrationInfo = string.Format(CultureInfo.InvariantCulture, "<PhyViewRange>{0},{1},{2},{3}</PhyViewRange>",
                    fvLeft, fvDown, fvRight - fvLeft, fvUp - fvDown) + string.Format("<Resolution>{0}</Resolution>", fvRes) + m_CalibrationInfo;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // m_CalibrationInfo is not touched, so CalibrationInfo still returns the text passed
            // to the constructor.
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }
    }
}
