/*
 * Lays out label and control pairs for the camera settings, with labels taken from the language
 * manager or the Chinese defaults. showParams copies the camera's Params into the controls,
 * clamping numbers to each control's range. applyParams writes the controls back into the same
 * Params object, calls updateCameraSetting and then refreshes the controls. Apply runs this and
 * stays open, OK runs it and closes, and Cancel closes without touching Params. Because Apply
 * edits Params in place, a later Cancel in this form does not undo it.
 */
using System;
using System.Reflection;
using System.Windows.Forms;

namespace HikVisionCameraCaller
{
    /// <summary>
    /// Camera settings dialog of HikVisionCam and MindVisionCam over the camera's Params. Apply and OK
    /// send the edited values to the camera and show what it accepted; the caller saves them on OK and
    /// restores its backup on Cancel.
    /// </summary>
    class frmConfig : Form
    {
        /// <summary>
        /// One manager for all instances, keyed by this assembly's name; the text keys are
        /// "frmConfig." plus a control name.
        /// </summary>
        static SysaLix.MultiLanguage.LanguageManager languageManager = SysaLix.MultiLanguage.MultiLanguageManager.GetInstance(Assembly.GetExecutingAssembly().GetName().Name);

        CameraCaller m_pcCamera;
        /// <summary>
        /// With two columns, each addRow call fills one row, label on the left and control on the
        /// right, so the rows follow the order of the add calls below.
        /// </summary>
        TableLayoutPanel tblParams = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoScroll = true };
        ComboBox cmbPixFmt, cmbTriggerSource, cmbWBAuto;
        CheckBox chkTrigger;
        NumericUpDown numExposure, numGain, numBlackLevel, numTriggerDelay, numGammaR, numGammaG, numGammaB, numWBR, numWBG, numWBB, numBinningH, numBinningV;

        public frmConfig(CameraCaller pcCamera)
        {
            m_pcCamera = pcCamera;
            Name = "frmConfig";
            Text = languageManager.GetValueOrDefault("frmConfig.Title", "相机设置") + " - " + pcCamera.ID;
            Width = 380;
            Height = 560;
            StartPosition = FormStartPosition.CenterParent;

            // The combo lists come from the camera once, at construction; a value outside them is
            // shown with nothing selected.
            cmbPixFmt = addCombo("cmbPixFmt", "像素格式", pcCamera.getFormatSupported());
            numExposure = addNumber("numExposure", "曝光(us)", 0, 10000000, 0);
            numGain = addNumber("numGain", "增益", 0, 100, 2);
            // Black level is edited as a fraction from 0 to 1 with four decimals.
            numBlackLevel = addNumber("numBlackLevel", "黑电平(0~1)", 0, 1, 4);
            numGammaR = addNumber("numGammaR", "Gamma R", 0, 4, 2);
            numGammaG = addNumber("numGammaG", "Gamma G", 0, 4, 2);
            numGammaB = addNumber("numGammaB", "Gamma B", 0, 4, 2);
            chkTrigger = new CheckBox { Name = "chkTrigger" };
            addRow("chkTrigger", "触发模式", chkTrigger);
            cmbTriggerSource = addCombo("cmbTriggerSource", "触发源", pcCamera.getTriggerSourceSupported());
            numTriggerDelay = addNumber("numTriggerDelay", "触发延时(us)", 0, 10000000, 0);
            cmbWBAuto = addCombo("cmbWBAuto", "白平衡模式", pcCamera.getWhiteBalanceModeSupported());
            numWBR = addNumber("numWBR", "白平衡R", 0, 4, 3);
            numWBG = addNumber("numWBG", "白平衡G", 0, 4, 3);
            numWBB = addNumber("numWBB", "白平衡B", 0, 4, 3);
            // The minimum is 1, so a binning of 0 in Params is shown as 1 and is written back as 1
            // on the next apply.
            numBinningH = addNumber("numBinningH", "水平合并", 1, 16, 0);
            numBinningV = addNumber("numBinningV", "垂直合并", 1, 16, 0);

            var btnApply = new Button { Name = "btnApply", Text = languageManager.GetValueOrDefault("frmConfig.btnApply", "应用") };
            var btnOK = new Button { Name = "btnOK", Text = languageManager.GetValueOrDefault("frmConfig.btnOK", "确 定") };
            // The Cancel button's DialogResult closes a modal dialog without any handler, so
            // applyParams is never called on cancel.
            var btnCancel = new Button { Name = "btnCancel", Text = languageManager.GetValueOrDefault("frmConfig.btnCancel", "取 消"), DialogResult = DialogResult.Cancel };
            btnApply.Click += (s, e) => applyParams();
            // DialogResult is set only after applyParams returns; if applyParams throws, the
            // dialog stays open.
            btnOK.Click += (s, e) => { applyParams(); DialogResult = DialogResult.OK; };
            var pnlButtons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
            // With RightToLeft flow the first control added sits at the right, so the buttons read
            // Apply, OK, Cancel from left to right.
            pnlButtons.Controls.AddRange(new Control[] { btnCancel, btnOK, btnApply });
            // The table is added first, which puts it in front in the z-order; WinForms docks from
            // the back, so the button panel takes the bottom 36 px and the table fills the rest.
            Controls.Add(tblParams);
            Controls.Add(pnlButtons);
            AcceptButton = btnOK;
            CancelButton = btnCancel;

            // Runs last because it needs every control created above.
            showParams();
        }

        void addRow(string strName, string strText, Control pcControl)
        {
            tblParams.Controls.Add(new Label { Text = languageManager.GetValueOrDefault("frmConfig." + strName, strText), AutoSize = true, Anchor = AnchorStyles.Left });
            tblParams.Controls.Add(pcControl);
        }
        ComboBox addCombo(string strName, string strText, string[] arrItems)
        {
            var cmb = new ComboBox { Name = strName, DropDownStyle = ComboBoxStyle.DropDownList, Width = 160 };
            cmb.Items.AddRange(arrItems);
            addRow(strName, strText, cmb);
            return cmb;
        }
        NumericUpDown addNumber(string strName, string strText, decimal dMin, decimal dMax, int nDecimals)
        {
            var num = new NumericUpDown { Name = strName, Minimum = dMin, Maximum = dMax, DecimalPlaces = nDecimals, Width = 160 };
            addRow(strName, strText, num);
            return num;
        }
        static void setNumber(NumericUpDown num, double dValue)
        {
            // Clamped because an out-of-range NumericUpDown.Value throws; for example, an exposure
            // of 20000000 us is shown as 10000000.
            num.Value = Math.Min(num.Maximum, Math.Max(num.Minimum, (decimal)dValue));
        }

        /// <summary>Fills the controls from the camera's Params; a value not in a list leaves nothing selected.</summary>
        void showParams()
        {
            var p = m_pcCamera.Params;
            cmbPixFmt.SelectedItem = p.m_strPixFmt;
            setNumber(numExposure, p.m_nExposureUs);
            setNumber(numGain, p.m_fGain);
            setNumber(numBlackLevel, p.m_fBlackLevel);
            // Index 0, 1 and 2 of the gamma and white-balance arrays are red, green and blue.
            setNumber(numGammaR, p.m_afGamma[0]);
            setNumber(numGammaG, p.m_afGamma[1]);
            setNumber(numGammaB, p.m_afGamma[2]);
            chkTrigger.Checked = p.m_bTrigger;
            cmbTriggerSource.SelectedItem = p.m_strTriggerSource;
            setNumber(numTriggerDelay, p.m_nTriggerDelayUs);
            cmbWBAuto.SelectedItem = p.m_strWhiteBalanceAuto;
            setNumber(numWBR, p.m_afWhiteBalance[0]);
            setNumber(numWBG, p.m_afWhiteBalance[1]);
            setNumber(numWBB, p.m_afWhiteBalance[2]);
            setNumber(numBinningH, p.m_nBinningHer);
            setNumber(numBinningV, p.m_nBinningVer);
        }

        /// <summary>Writes the controls into Params, sends them to the camera and shows what it kept.</summary>
        void applyParams()
        {
            var p = m_pcCamera.Params;
            // An empty selection keeps the previous Params value, so a camera value that is
            // missing from the list survives an apply.
            if (cmbPixFmt.SelectedItem != null) p.m_strPixFmt = (string)cmbPixFmt.SelectedItem;
            // Casting decimal to int truncates; the integer fields use zero-decimal controls, so
            // nothing is lost.
            p.m_nExposureUs = (int)numExposure.Value;
            p.m_fGain = (float)numGain.Value;
            p.m_fBlackLevel = (float)numBlackLevel.Value;
            p.m_afGamma[0] = (float)numGammaR.Value;
            p.m_afGamma[1] = (float)numGammaG.Value;
            p.m_afGamma[2] = (float)numGammaB.Value;
            p.m_bTrigger = chkTrigger.Checked;
            if (cmbTriggerSource.SelectedItem != null) p.m_strTriggerSource = (string)cmbTriggerSource.SelectedItem;
            p.m_nTriggerDelayUs = (int)numTriggerDelay.Value;
            if (cmbWBAuto.SelectedItem != null) p.m_strWhiteBalanceAuto = (string)cmbWBAuto.SelectedItem;
            p.m_afWhiteBalance[0] = (float)numWBR.Value;
            p.m_afWhiteBalance[1] = (float)numWBG.Value;
            p.m_afWhiteBalance[2] = (float)numWBB.Value;
            p.m_nBinningHer = (int)numBinningH.Value;
            p.m_nBinningVer = (int)numBinningV.Value;
            // Every field is written before this one call, so the camera gets the whole set at
            // once; the refresh after it shows any value the camera changed.
            m_pcCamera.updateCameraSetting();
            showParams();
        }
    }
}
