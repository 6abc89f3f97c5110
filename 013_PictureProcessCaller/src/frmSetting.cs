/*
 * A dialog for building an ordered queue of image-processing steps and trying it out on a sample
 * bitmap. The constructor clones the bitmap, fills the step catalogue and parses the incoming
 * queue string into m_lstAritms, a list of BatchArithm.FuncInfo whose indices match the rows of
 * lstArithmQueue. Buttons add, reorder, enable, disable, delete or re-parameterise entries, and
 * all but the parameter edit rebuild the rows through refreshArithmList. The run buttons pass a
 * prefix of the queue to BatchArithm.Instance.exeArithms on a fresh clone and show the result
 * scaled by cmbScale. Dragging the mouse on the picture marks a region in source-image pixels,
 * which is stored on the selected entry. On OK, createXML writes the queue back into the string
 * that XMLString exposes; on Cancel that string is emptied.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Collections;
using System.Reflection;

using SysaLix.MultiLanguage;

namespace PictureProcessCaller
{
    internal partial class frmSetting : Form
    {
        /// <summary>
        /// 配置完成后算法队列的XML字符串
        /// </summary>
        public string XMLString
        {
            // m_strXML is consumed by parseXML in the constructor and rebuilt only by createXML,
            // so before OK this returns whatever text parseXML left over, and after Cancel it is
            // empty.
            get { return m_strXML; }
        }

        /// <summary>
        /// Private copy of the caller's bitmap, set only when the input is 8-bit indexed or 24-bit
        /// RGB; otherwise it stays null and the run, save, source and scale handlers do nothing. It
        /// is disposed in frmSetting_FormClosed.
        /// </summary>
        private Bitmap m_pcBmpInit = null;          //预处理的原始图片
        private string m_strXML = "";               //使用的XML字符串
        /// <summary>
        /// Region in source-image pixels for pbImg_Paint to draw; it is drawn only when both width
        /// and height are positive.
        /// </summary>
        private Rectangle m_pcROI = new Rectangle(0, 0, 0, 0);    //用户选择的ROI区域

        /// <summary>
        /// Resource lookup keyed by this assembly's name, used for message box texts and for the
        /// form resources loaded in frmSetting_Load.
        /// </summary>
        private LanguageManager languageManager = MultiLanguageManager.GetInstance(Assembly.GetExecutingAssembly().GetName().Name);

        /// <summary>
        /// Catalogue of available steps; its indices are the rows of lstArithm and the values
        /// stored in FuncInfo.m_nArithmPos.
        /// </summary>
        private PictureProcessArithm.ForSettingUI.FunInfo[] m_apcFuncInfo = PictureProcessArithm.ForSettingUI.ArithmsName; //图像处理算法

        /// <summary>
        /// Holds BatchArithm.FuncInfo entries in execution order; entry i is shown as row i of
        /// lstArithmQueue, and every handler relies on that match when it indexes this list with
        /// the queue's SelectedIndex.
        /// </summary>
        private ArrayList m_lstAritms = new ArrayList();                    //处理算法序列

        /// <summary>
        /// Font for the ROI coordinate labels drawn by pbImg_Paint.
        /// </summary>
        private Font m_pcTxtFont = new Font("Arial", 15f);

        /// <summary>
        /// 生成框的时候用鼠标的点击位置
        /// </summary>
        private bool m_bMouseDown = false;
        /// <summary>
        /// Drag start and current positions in pbImg client coordinates, that is in displayed
        /// (scaled) pixels rather than source pixels.
        /// </summary>
        private Point m_pcClick;
        private Point m_pcCur;
        

        /// <summary>
        /// Clones the caller's bitmap so the dialog owns its own copy and can dispose it on close
        /// without touching the caller's.
        /// </summary>
        public frmSetting(Bitmap pcBmp, string strXML)
        {
            InitializeComponent();

            //获取传入的初始图片
            if (pcBmp.PixelFormat == System.Drawing.Imaging.PixelFormat.Format8bppIndexed || pcBmp.PixelFormat == System.Drawing.Imaging.PixelFormat.Format24bppRgb)
                m_pcBmpInit = (Bitmap)pcBmp.Clone();
            else MessageBox.Show(languageManager.GetValueOrDefault(this, "MsgFormat", "图片必须为8位位图或24位彩图"));

            // Kept here so that parseXML can read it and consume it block by block.
            m_strXML = strXML;

            // Rows are added in catalogue order, so lstArithm.SelectedIndex can be passed straight
            // to ForSettingUI.getParams and stored as m_nArithmPos.
            for (int i = 0; i < m_apcFuncInfo.Length; i++)
                lstArithm.Items.Add(m_apcFuncInfo[i].Describe);

            // Setting the index fires cmbScale_SelectedIndexChanged, which shows the source image,
            // so m_pcBmpInit must already be assigned at this point.
            cmbScale.SelectedIndex = 0;
            
            //解析XML
            parseXML();
            
            
        }

        private void frmSetting_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (m_pcBmpInit != null)
                m_pcBmpInit.Dispose();
        }

        /// <summary>
        /// Rebuilds the parameter grid with the catalogue defaults of the chosen step, one row per
        /// parameter: column 0 holds the name, and column 1 holds a check box for boolean
        /// parameters or a text box for int and float ones. btnAddArithm later reads column 1 of
        /// these rows.
        /// </summary>
        private void lstArithm_SelectedIndexChanged(object sender, EventArgs e)
        {
            //取得选中算法对应的参数信息
            PictureProcessArithm.ForSettingUI.ParamInfo[] pwParams = PictureProcessArithm.ForSettingUI.getParams(lstArithm.SelectedIndex);

            // The description tooltip is placed 15 px to the right of the mouse, in lstArithm
            // client coordinates, and hides after 5000 ms.
            Point cursorPoint = Control.MousePosition;
            int x = lstArithm.PointToClient(cursorPoint).X;
            int y = lstArithm.PointToClient(cursorPoint).Y;

            this.toolTip.Show(PictureProcessArithm.ForSettingUI.getDescribe(lstArithm.SelectedIndex), lstArithm, x + 15, y, 5000);

            tblParams.Rows.Clear();

            for (int i = 0; i < pwParams.Length; i++)
            {
                DataGridViewRow pcRow = new DataGridViewRow();
                DataGridViewTextBoxCell pcTxtCell = new DataGridViewTextBoxCell();
                //参数名称
                pcTxtCell.Value = pwParams[i].Name;

                pcRow.Cells.Add(pcTxtCell);
                //如果是布尔类型使用checkbox 如果是其他类型输入框
                if (pwParams[i].IsBool)
                {
                    DataGridViewCheckBoxCell pcBoolCell = new DataGridViewCheckBoxCell();
                    pcBoolCell.Value = pwParams[i].DefaultBool;
                    pcRow.Cells.Add(pcBoolCell);
                }
                else if (pwParams[i].IsInt)
                {
                    DataGridViewTextBoxCell pcIntCell = new DataGridViewTextBoxCell();
                    pcIntCell.Value = pwParams[i].DefaultInt.ToString();
                    pcRow.Cells.Add(pcIntCell);
                }
                else if (pwParams[i].IsFloat)
                {
                    DataGridViewTextBoxCell pcFloatCell = new DataGridViewTextBoxCell();
                    // Floats are shown with two decimals, so 1.5 becomes "1.50", and that text is
                    // what gets stored when the step is added.
                    pcFloatCell.Value = pwParams[i].DefaultFloat.ToString("F2");
                    pcRow.Cells.Add(pcFloatCell);
                }

                int pos = tblParams.Rows.Add(pcRow);
                // Locking the name cell in each row leaves only the value column editable.
                tblParams[0, pos].ReadOnly = true;
            }
        }

        /// <summary>
        /// 添加算法
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnAddArithm_Click(object sender, EventArgs e)
        {
            // With nothing selected in the catalogue there is no parameter set to read, so nothing
            // is added.
            if (lstArithm.SelectedIndex < 0) return;

            BatchArithm.FuncInfo funcMsg = new BatchArithm.FuncInfo();
            //取得算法位置
            funcMsg.m_nArithmPos = lstArithm.SelectedIndex;
            //取得各个参数
            for (int i = 0; i < tblParams.Rows.Count; i++)
            {
                // Values are joined with commas in grid order, so three rows holding True, 3 and
                // 0.50 give "True,3,0.50"; a check box contributes its bool's ToString, "True" or
                // "False".
                if (i > 0) funcMsg.m_strParams += ",";
                funcMsg.m_strParams += tblParams[1, i].Value.ToString();
            }

            // The entry is appended at the end of the queue; its enable flag and ROI keep whatever
            // values FuncInfo gives them on creation.
            m_lstAritms.Add(funcMsg);
            //重新刷新队列显示
            refreshArithmList();
        }

        /// <summary>
        /// 刷新算法队列的显示
        /// </summary>
        private void refreshArithmList()
        {
            // Rebuilds every row from m_lstAritms, which also clears the current selection;
            // callers that want to keep a row selected set SelectedIndex again afterwards.
            lstArithmQueue.Items.Clear();

            foreach (BatchArithm.FuncInfo funcMsg in m_lstAritms)
            {
                // The handlers index m_lstAritms by lstArithmQueue.SelectedIndex; parseXML and
                // btnAddArithm keep every m_nArithmPos in range, so each entry gets its row.
                if (funcMsg.m_nArithmPos >= m_apcFuncInfo.Length) continue;

                string itemName = m_apcFuncInfo[funcMsg.m_nArithmPos].Describe;
                
                // The suffix marks the step as enabled (√) or disabled (×).
                if (funcMsg.m_bEnable) itemName += "[√]";
                else itemName += "[×]";

                lstArithmQueue.Items.Add(itemName);
            }
        }

        private void btnMoveArithmUp_Click(object sender, EventArgs e)
        {
            int sel = lstArithmQueue.SelectedIndex;

            // Row 0 cannot move up, and -1 (no selection) fails the same test.
            if (sel > 0)
            {
                //交换sel跟sel-1的位置
                Object obj = m_lstAritms[sel];
                m_lstAritms[sel] = m_lstAritms[sel-1];
                m_lstAritms[sel-1] = obj;
                
                //刷新队列
                refreshArithmList();
                // Reselecting the moved entry keeps it highlighted and, through
                // lstArithmQueue_SelectedIndexChanged, reloads its parameters and ROI.
                lstArithmQueue.SelectedIndex = sel - 1;
            }
        }

        private void btnMoveArithmDown_Click(object sender, EventArgs e)
        {
            int sel = lstArithmQueue.SelectedIndex;

            // The last row cannot move down; the bound uses the row count, which equals
            // m_lstAritms.Count.
            if (sel >= 0 && sel < lstArithmQueue.Items.Count-1)
            {
                //交换sel跟sel+1的位置
                Object obj = m_lstAritms[sel];
                m_lstAritms[sel] = m_lstAritms[sel+1];
                m_lstAritms[sel+1] = obj;
                //刷新队列
                refreshArithmList();
                lstArithmQueue.SelectedIndex = sel + 1;
            }
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            int sel = lstArithmQueue.SelectedIndex;
            if (sel >= 0)
            {
                if (MessageBox.Show(languageManager.GetValueOrDefault("frmSetting.MsgDelete", "确定需要删除吗？"), "", MessageBoxButtons.OKCancel) == DialogResult.OK)
                {
                    // After the removal and refresh no row is selected, so the parameter grid
                    // keeps the deleted entry's values until another row is chosen.
                    m_lstAritms.RemoveAt(sel);
                    refreshArithmList();
                }
            }

        }

        private void btnValidate_Click(object sender, EventArgs e)
        {
            // Only the enable flag changes; the entry keeps its place and parameters, and the
            // refresh updates its [√]/[×] marker.
            int sel = lstArithmQueue.SelectedIndex;
            if (sel >= 0)
            {
                ((BatchArithm.FuncInfo)m_lstAritms[sel]).m_bEnable = true;
                refreshArithmList();
            }
        }

        private void btnInvalid_Click(object sender, EventArgs e)
        {
            int sel = lstArithmQueue.SelectedIndex;
            if (sel >= 0)
            {
                ((BatchArithm.FuncInfo)m_lstAritms[sel]).m_bEnable = false;
                refreshArithmList();
            }
        }

        /// <summary>
        /// 清空操作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnClear_Click(object sender, EventArgs e)
        {
            // Clears the whole queue after confirmation, reusing the delete prompt.
            if (MessageBox.Show(languageManager.GetValueOrDefault("frmSetting.MsgDelete", "确定需要删除吗？"), "", MessageBoxButtons.OKCancel) == DialogResult.OK)
            {
                m_lstAritms.Clear();
                refreshArithmList();
            }
        }

        /// <summary>
        /// 队列框的选择发生变动
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lstArithmQueue_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Loads the stored step back into the grid: parameter names and types come from the
            // catalogue entry at m_nArithmPos, and values come from the entry's comma-separated
            // string, matched by position.
            int sel = lstArithmQueue.SelectedIndex;
            if (sel >= 0)
            {
                //获取算法信息
                BatchArithm.FuncInfo funcMsg = (BatchArithm.FuncInfo)m_lstAritms[sel];
                //算法编号
                int pos = funcMsg.m_nArithmPos;
                //算法各个参数
                string[] strParams = funcMsg.m_strParams.Split(new char[] { ',' });

                PictureProcessArithm.ForSettingUI.ParamInfo[] pwParams = PictureProcessArithm.ForSettingUI.getParams(pos);

                tblParams.Rows.Clear();

                for (int i = 0; i < pwParams.Length; i++)
                {
                    DataGridViewRow pcRow = new DataGridViewRow();
                    DataGridViewTextBoxCell pcTxtCell = new DataGridViewTextBoxCell();
                    //参数名称
                    pcTxtCell.Value = pwParams[i].Name;
                    pcRow.Cells.Add(pcTxtCell);

                    string strValue = "";
                    // When the stored string has fewer values than the catalogue has parameters,
                    // the remaining cells get an empty string; extra stored values are ignored.
                    if (i < strParams.Length)
                        strValue = strParams[i];
                    //如果是布尔类型使用checkbox 如果是其他类型输入框
                    if (pwParams[i].IsBool)
                    {
                        DataGridViewCheckBoxCell pcBoolCell = new DataGridViewCheckBoxCell();
                        // Booleans are matched against "True" without regard to case; any other
                        // text, including an empty one, leaves the box unchecked.
                        if (string.Compare(strValue, "True", true) == 0)
                            pcBoolCell.Value = true;
                        else
                            pcBoolCell.Value = false;
                        pcRow.Cells.Add(pcBoolCell);
                    }
                    else if (pwParams[i].IsInt)
                    {
                        DataGridViewTextBoxCell pcIntCell = new DataGridViewTextBoxCell();
                        pcIntCell.Value = strValue;
                        pcRow.Cells.Add(pcIntCell);
                    }
                    else if (pwParams[i].IsFloat)
                    {
                        DataGridViewTextBoxCell pcFloatCell = new DataGridViewTextBoxCell();
                        pcFloatCell.Value = strValue;
                        pcRow.Cells.Add(pcFloatCell);
                    }

                    tblParams.Rows.Add(pcRow);
                }

                //取得该算法的操作矩形
                m_pcROI = funcMsg.m_ROI;
                // Repainting makes the selected entry's ROI replace whatever region was drawn
                // before.
                pbImg.Invalidate();
            }
        }

        /// <summary>
        /// 修改算法参数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnModifyParam_Click(object sender, EventArgs e)
        {
            // Writes the grid values into the selected entry in the same comma-joined form that
            // btnAddArithm uses; the queue rows are not rebuilt, because their text holds no
            // parameters.
            int sel = lstArithmQueue.SelectedIndex;
            if (sel >= 0)
            {
                if (MessageBox.Show(languageManager.GetValueOrDefault("frmSetting.MsgModify", "确定需要修改参数吗？"), "", MessageBoxButtons.OKCancel) == DialogResult.OK)
                {
                    //取得各个参数
                    string strValue = "";
                    for (int i = 0; i < tblParams.Rows.Count; i++)
                    {
                        if (i > 0) strValue += ",";
                        strValue += tblParams[1, i].Value.ToString();
                    }

                    ((BatchArithm.FuncInfo)m_lstAritms[sel]).m_strParams = strValue;
                }
            }
        }

        /// <summary>
        /// Runs the first nPos + 1 queue entries on pcBmp. The count is capped at the queue length,
        /// and nPos -1 (no selection) gives an empty array. For nPos 2 in a five-entry queue,
        /// entries 0, 1 and 2 are passed, disabled ones included, together with their flags.
        /// </summary>
        private void exeArithmsTo(int nPos, ref Bitmap pcBmp)
        {
            int pos = nPos + 1;
            if (pos > m_lstAritms.Count) pos = m_lstAritms.Count;

            BatchArithm.FuncInfo[] pcFuncInfo = new BatchArithm.FuncInfo[pos];
            for (int i = 0; i < pos; i++)
            {
                pcFuncInfo[i] = (BatchArithm.FuncInfo)m_lstAritms[i];
            }

            // On failure the LastError text is shown, and the caller goes on to use pcBmp as
            // exeArithms left it.
            if (!BatchArithm.Instance.exeArithms(pcFuncInfo, ref pcBmp))
            {
                MessageBox.Show(BatchArithm.Instance.LastError);
            }
        }


        /// <summary>
        /// 执行到XXX按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnRunToSeled_Click(object sender, EventArgs e)
        {
            // A fresh clone is processed each time, so m_pcBmpInit stays the unprocessed source
            // for every run.
            if (m_pcBmpInit != null)
            {
                Bitmap pcBmp = (Bitmap)m_pcBmpInit.Clone();

                // Runs up to and including the selected row.
                exeArithmsTo(lstArithmQueue.SelectedIndex, ref pcBmp);

                displayBmp(pcBmp);
            }
        }

        private void btnRun_Click(object sender, EventArgs e)
        {
            if (m_pcBmpInit != null)
            {
                Bitmap pcBmp = (Bitmap)m_pcBmpInit.Clone();
                // Only the exeArithmsTo call is timed, in milliseconds from DateTime.Now, so
                // scaling and display are not included.
                DateTime tm0 = DateTime.Now;
                // Count - 1 is the last row, so the whole queue runs.
                exeArithmsTo(lstArithmQueue.Items.Count - 1, ref pcBmp);
                TimeSpan span = DateTime.Now - tm0;
                lblTime.Text = string.Format("{0}", span.TotalMilliseconds);
                displayBmp(pcBmp);
            }
        }

        /// <summary>
        /// 根据缩放大小重新显示图片
        /// </summary>
        /// <param name="pcBmp"></param>
        private void displayBmp(Bitmap pcBmp)
        {
            try
            {
                float fScale = (float)Convert.ToDouble(cmbScale.Text);
                Bitmap pcBmp2 = null;
                pcBmp2 = PictureProcessArithm.scale(pcBmp, fScale, fScale);
                // The input is released as soon as the scaled copy exists; it is not used again
                // below.
                pcBmp.Dispose();

                if (pcBmp2 != null)
                {
                    if (pcBmp2.PixelFormat == System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
                    {
                        //灰度图处理
                        System.Drawing.Imaging.ColorPalette pcColorSet = pcBmp2.Palette;

                        for (int i = 0; i < pcColorSet.Entries.Length; i++)
                        {
                            pcColorSet.Entries[i] = Color.FromArgb(i, i, i);
                        }

                        pcBmp2.Palette = pcColorSet;
                    }

                    //释放之前资源
                    if (pbImg.Image != null && (object)pbImg.Image != pcBmp)
                    {
                        pbImg.Image.Dispose();
                    }

                    pbImg.Image = pcBmp2;
                    // pbImg is sized to the image so that panel1, which auto-scrolls, can show
                    // scroll bars for large results.
                    pbImg.Width = pcBmp2.Width;
                    pbImg.Height = pcBmp2.Height;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Changing the scale shows the unprocessed source at the new size, not the result of the
        /// last run.
        /// </summary>
        private void cmbScale_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_pcBmpInit != null)
            {
                displayBmp((Bitmap)m_pcBmpInit.Clone());
            }
        }



        /// <summary>
        /// 鼠标按下 选择区域开始
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void pbImg_MouseDown(object sender, MouseEventArgs e)
        {
            float fScale = 1.0f;

            try
            {
                fScale = (float)Convert.ToDouble(cmbScale.Text);
            }
            catch (Exception)
            {
                
            }

            // The start point and the current point both begin at the press position, so the
            // rubber band starts as a zero-size box.
            m_pcClick.X = e.X;
            m_pcClick.Y = e.Y;
            m_pcCur.X = e.X;
            m_pcCur.Y = e.Y;

            // The flag switches pbImg_Paint to drawing the live drag box and lets MouseMove and
            // MouseUp act.
            m_bMouseDown = true;

        }

        private void pbImg_MouseUp(object sender, MouseEventArgs e)
        {
            if (m_bMouseDown)
            {
                // Falls back to 1.0 when the scale text cannot be parsed.
                float fScale = 1.0f;

                try
                {
                    fScale = (float)Convert.ToDouble(cmbScale.Text);
                }
                catch (Exception)
                {

                }

                //根据Click和Cur的大小关系来判断左右有别
                int x, y;
                x = m_pcClick.X;
                y = m_pcClick.Y;

                // The top-left corner takes the smaller coordinate on each axis, so dragging in
                // any direction yields the same rectangle.
                if (x > m_pcCur.X) x = m_pcCur.X;
                if (y > m_pcCur.Y) y = m_pcCur.Y;

                //得到矩形的宽高
                int nWid, nHei;
                nWid = Math.Abs(m_pcCur.X - m_pcClick.X);
                nHei = Math.Abs(m_pcCur.Y - m_pcClick.Y);

                
                //用户是可能进行鼠标左单击动作的
                if (nWid < 5 && nHei < 5)
                {
                    // A drag under 5 px on both axes counts as a click and clears the region.
                    m_pcROI = new Rectangle(0, 0, 0, 0);
                }
                else
                {                
                    // Display coordinates are divided by the scale to get source pixels, and the
                    // width is rounded up to a multiple of 4 while the height is not. At scale
                    // 0.5, a 51x20 drag from (40,30) gives X 80, Y 60, width (102+3)>>2<<2 = 104
                    // and height 40.
                    m_pcROI = new Rectangle((int)(x / fScale),(int)(y / fScale),
                        ((int)((nWid/fScale)+3)>>2)<<2,(int)(nHei/fScale));
                }
                //取得选中算法对应的参数信息
                int sel = lstArithmQueue.SelectedIndex;
                // The region is stored on the selected queue entry; with no selection it is only
                // drawn, and the next selection replaces it.
                if (sel >= 0)
                {
                    ((BatchArithm.FuncInfo)m_lstAritms[sel]).m_ROI = m_pcROI;
                }

                m_bMouseDown = false;
            }

            // Repainting in both cases replaces the drag box with the stored region.
            pbImg.Invalidate();
        }

        private void pbImg_MouseMove(object sender, MouseEventArgs e)
        {
            
            if (m_bMouseDown)
            {
                float fScale = 1.0f;

                try
                {
                    fScale = (float)Convert.ToDouble(cmbScale.Text);
                }
                catch (Exception)
                {

                }


                // Only the current corner moves; the start point stays at the press position.
                m_pcCur.X = e.X;
                m_pcCur.Y = e.Y;

                pbImg.Invalidate();
            }
        }

        private void pbImg_Paint(object sender, PaintEventArgs e)
        {
            float fScale = 1.0f;

            try
            {
                fScale = (float)Convert.ToDouble(cmbScale.Text);
            }
            catch (Exception)
            {

            }

            // While dragging, the box is drawn in raw display coordinates; otherwise the stored
            // ROI, which is in source pixels, is multiplied back by the scale.
            if (m_bMouseDown)
            {
                //根据Click和Cur的大小关系来判断左右有别
                int x, y;
                x = m_pcClick.X;
                y = m_pcClick.Y;

                if (x > m_pcCur.X) x = m_pcCur.X;
                if (y > m_pcCur.Y) y = m_pcCur.Y;

                //得到矩形的宽高
                int nWid, nHei;
                nWid = Math.Abs(m_pcCur.X - m_pcClick.X);
                nHei = Math.Abs(m_pcCur.Y - m_pcClick.Y);

                e.Graphics.DrawRectangle(Pens.Red, x, y, nWid, nHei);
            }
            else
            {
                if (m_pcROI.Width > 0 && m_pcROI.Height > 0)
                {
                    // With ROI (80,60,104,40) at scale 0.5, the box is drawn at (40,30) with size
                    // 52x20, and the two labels sit 10 and 30 px below its top-left corner,
                    // showing source-pixel values.
                    e.Graphics.DrawRectangle(Pens.Red, (int)(m_pcROI.X * fScale), (int)(m_pcROI.Y * fScale), (int)(m_pcROI.Width * fScale), (int)(m_pcROI.Height * fScale));
                    e.Graphics.DrawString(string.Format("startX={0} startY={1}", m_pcROI.X, m_pcROI.Y), m_pcTxtFont, Brushes.Red, (int)(m_pcROI.X * fScale) + 10, (int)(m_pcROI.Y * fScale) + 10);
                    e.Graphics.DrawString(string.Format("Width={0} Height={1}", m_pcROI.Width, m_pcROI.Height), m_pcTxtFont, Brushes.Red, (int)(m_pcROI.X * fScale) + 10, (int)(m_pcROI.Y * fScale) + 30);
                }
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // createXML runs before Close so that XMLString holds the edited queue when the caller
            // reads it.
            createXML();
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Emptying the result means callers reading XMLString after Cancel get an empty
            // string.
            m_strXML = "";
            this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.Close();
        }

        /// <summary>
        /// 先查找XML字符串里面的函数内容
        /// </summary>
        /// <param name="str"></param>
        /// <param name="strHeadTag"></param>
        /// <param name="strTailTag"></param>
        /// <returns></returns>
        private string getAndRemoveBody(ref string str, string strHeadTag, string strTailTag)
        {
            // Cuts the first head-to-tail block out of str and returns its inner text. For
            // "<Arithm>a</Arithm><Arithm>b</Arithm>", p1 is 0 and p2 is 9, so the body is
            // Substring(8, 1) = "a", and Remove(0, 18) leaves "<Arithm>b</Arithm>".
            string strBody = "";
            int p1 = str.IndexOf(strHeadTag);
            int p2 = str.IndexOf(strTailTag);

            // If either tag is missing, or the first tail comes before the first head, str is left
            // unchanged and an empty string is returned, which parseXML treats as the end.
            if (p1 < p2 && p1 >= 0 && p2 < str.Length)
            {
                strBody = str.Substring(p1 + strHeadTag.Length, p2 - p1 - strHeadTag.Length);
                str = str.Remove(p1, p2 - p1 + strTailTag.Length);
            }

            return strBody;
        }

        /// <summary>
        /// 解析XML,填充到m_lstAritms中去
        /// </summary>
        private void parseXML()
        {
            // Each pass removes one <Arithm> block from m_strXML, so the field is consumed as it
            // is parsed.
            m_lstAritms.Clear();

            while (true)
            {
                string strBody = getAndRemoveBody(ref m_strXML, "<Arithm>", "</Arithm>");

                // An empty body ends the loop, whether it comes from having no more blocks or from
                // an empty block.
                if (strBody.Length <= 0) break;

                //以分号为分隔来分解参数
                string[] strArgs = strBody.Split(new char[] { ';' });

                //有三个参数
                if (strArgs.Length >= 3)
                {
                    // The field order matches createXML: enable flag, catalogue index,
                    // comma-separated parameters, then an optional ROI. Blocks with fewer than
                    // three fields are skipped.
                    BatchArithm.FuncInfo funcMsg = new BatchArithm.FuncInfo();

                    // Any text other than "True", in any case, disables the step.
                    if (string.Compare(strArgs[0], "True", true) == 0)
                        funcMsg.m_bEnable = true;
                    else funcMsg.m_bEnable = false;

                    try
                    {
                        //算法的编号
                        funcMsg.m_nArithmPos = Convert.ToInt32(strArgs[1]);
                    }
                    catch (Exception)
                    {
                        // An index that is not an integer drops the whole block.
                        continue;
                    }
                    // A catalogue index beyond the step table is skipped too, so that every
                    // entry has its row in lstArithmQueue at the same index.
                    if (funcMsg.m_nArithmPos >= m_apcFuncInfo.Length) continue;

                    //参数
                    funcMsg.m_strParams = strArgs[2];
                    //额外可能有第四个参数为算法操作的ROI，如果存在这个ROI则转换之
                    if (strArgs.Length >= 4)
                    {
                        // The ROI is taken only when it has exactly four integer parts; otherwise
                        // the entry keeps the ROI that FuncInfo gave it.
                        string[] strRect = strArgs[3].Split(new char[] { ',' });
                        int x, y, width, height;

                        if (strRect.Length == 4 && int.TryParse(strRect[0], out x)
                            && int.TryParse(strRect[1], out y)
                            && int.TryParse(strRect[2], out width)
                            && int.TryParse(strRect[3], out height))
                        {
                            funcMsg.m_ROI.X = x;
                            funcMsg.m_ROI.Y = y;
                            funcMsg.m_ROI.Width = width;
                            funcMsg.m_ROI.Height = height;
                        }

                    }


                    m_lstAritms.Add(funcMsg);
                }

            }

            // Rebuilds the queue rows so they line up with the parsed entries.
            refreshArithmList();

        }

        /// <summary>
        /// 根据界面上的算法队列生成XML
        /// </summary>
        private void createXML()
        {
            // Each entry becomes one line in the form that parseXML reads, for example
            // "<Arithm>True;3;5,1.20;0,0,100,50</Arithm>" followed by CR LF; the ROI is always
            // written, and one cleared by a click comes out as 0,0,0,0.
            m_strXML = "";
            foreach (BatchArithm.FuncInfo funcMsg in m_lstAritms)
            {
                m_strXML += "<Arithm>";
                //算法是否起用
                if (funcMsg.m_bEnable) m_strXML += "True;";
                else m_strXML += "False;";

                //算法的编号
                m_strXML += string.Format("{0};", funcMsg.m_nArithmPos);

                //参数列表
                m_strXML += funcMsg.m_strParams + ";";

                m_strXML += string.Format("{0},{1},{2},{3}", funcMsg.m_ROI.X, funcMsg.m_ROI.Y, funcMsg.m_ROI.Width, funcMsg.m_ROI.Height);

                m_strXML += "</Arithm>\r\n";
            }
        }

        private void btnSavePic_Click(object sender, EventArgs e)
        {
            // Runs the whole queue on a fresh clone and writes the result as BMP to the chosen
            // path; nothing is shown on screen.
            if (m_pcBmpInit != null)
            {
                if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    Bitmap pcBmp = (Bitmap)m_pcBmpInit.Clone();
                    DateTime tm0 = DateTime.Now;
                    exeArithmsTo(lstArithmQueue.Items.Count - 1, ref pcBmp);
                    pcBmp.Save(saveFileDialog.FileName, System.Drawing.Imaging.ImageFormat.Bmp);
                    pcBmp.Dispose();
                }
            }
        }

        /// <summary>
        /// 显示原图
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSrcBmp_Click(object sender, EventArgs e)
        {
            // Shows the unprocessed source at the current scale.
            if (m_pcBmpInit != null)
            {
                Bitmap pcBmp = (Bitmap)m_pcBmpInit.Clone();

                displayBmp(pcBmp);
            }
        }

        private void frmSetting_Load(object sender, EventArgs e)
        {
            // Initialisation comes before LoadFormResource, which applies language resources to
            // the form and to toolTip.
            MultiLanguageManager.Init();

            languageManager.LoadFormResource(this, this.toolTip);
        }
    }
}
