/*
 * Dialog that edits device parameters of a CNISDK.SettingInfo. The constructor copies the caller's
 * values into Settings, lays out four numeric fields and two check boxes, and loads them. The OK
 * handler writes the controls back into Settings. Cancel leaves the copy as it was loaded.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Spectrometer
{
    /// <summary>
    /// 光谱仪参数设置窗口: edits a copy of CNISDK.SettingInfo; Settings holds the values after OK.
    /// </summary>
    public class DeviceSetting : Form
    {
        private NumericUpDown edtIndex = new NumericUpDown { Maximum = 99 };
        private NumericUpDown edtExposure = new NumericUpDown { Minimum = 1, Maximum = 60000 };
        private NumericUpDown edtExposureTimes = new NumericUpDown { Minimum = 1, Maximum = 100 };
        private NumericUpDown edtBlackLevel = new NumericUpDown { Maximum = 65535 };
        private CheckBox chkMidVal = new CheckBox { Text = "中值平均算法", AutoSize = true };
        private CheckBox chkSoftTrigger = new CheckBox { Text = "软件触发", AutoSize = true };
        private Button btnOK = new Button { Text = "确 定", DialogResult = DialogResult.OK };
        private Button btnCancel = new Button { Text = "取 消", DialogResult = DialogResult.Cancel };

        /// <summary>
        /// 设置参数
        /// </summary>
        public CNISDK.SettingInfo Settings { get; } = new CNISDK.SettingInfo();

        public DeviceSetting(CNISDK.SettingInfo Settings)
        {
            // Settings is its own instance created by the property initializer, and only this copy
            // is edited.
            this.Settings.copyFrom(Settings);
            Text = "光谱仪设置";
            ClientSize = new Size(260, 240);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            // Rows are 30 pixels apart starting at y = 12. After the four rows y is 132, so the
            // check boxes sit at 132 and 158 and the buttons at 194, inside the 240-pixel-high
            // client area.
            int y = 12;
            foreach (var (label, edit) in new (string, NumericUpDown)[] { ("设备索引", edtIndex), ("曝光时间(ms)", edtExposure), ("累积次数", edtExposureTimes), ("黑电平", edtBlackLevel) })
            {
                // The label is moved 3 pixels down to line up with the text of the numeric field.
                Controls.Add(new Label { Text = label, Location = new Point(12, y + 3), AutoSize = true });
                edit.Location = new Point(120, y);
                Controls.Add(edit);
                y += 30;
            }
            chkMidVal.Location = new Point(12, y);
            chkSoftTrigger.Location = new Point(12, y + 26);
            btnOK.Location = new Point(60, y + 62);
            btnCancel.Location = new Point(150, y + 62);
            Controls.AddRange(new Control[] { chkMidVal, chkSoftTrigger, btnOK, btnCancel });
            // Inside the constructor, Settings names the parameter, not the property, so these
            // values come from the caller's object. NumericUpDown.Value throws outside
            // Minimum..Maximum, which is why the values are clamped: an exposure of 0 shows as 1,
            // and one of 70000 shows as 60000.
            edtIndex.Value = Math.Max(0, Settings.Index);
            edtExposure.Value = Math.Min(Math.Max(1, Settings.Exposure), 60000);
            edtExposureTimes.Value = Math.Min(Math.Max(1, Settings.ExposureTimes), 100);
            edtBlackLevel.Value = Math.Min(Math.Max(0, Settings.BlackLevel), 65535);
            chkMidVal.Checked = Settings.MidVal;
            chkSoftTrigger.Checked = Settings.SoftTrigger;
            btnOK.Click += btnOK_Click;
        }

        /// <summary>
        /// Runs before the dialog closes, because btnOK carries DialogResult.OK, so Settings is
        /// filled by the time ShowDialog returns. The decimal values of the fields are cast to int.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            Settings.Index = (int)edtIndex.Value;
            Settings.Exposure = (int)edtExposure.Value;
            Settings.ExposureTimes = (int)edtExposureTimes.Value;
            Settings.BlackLevel = (int)edtBlackLevel.Value;
            Settings.MidVal = chkMidVal.Checked;
            Settings.SoftTrigger = chkSoftTrigger.Checked;
        }
    }
}
