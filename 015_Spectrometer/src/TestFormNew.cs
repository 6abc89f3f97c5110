/*
 * Defines the wavelength-intensity record used by Tools, and a test window driving
 * CNISDK.Instance. btnInit calls init, then shows the device count and the serial number and name
 * of device 0. btnDestroy calls destroy and clears those fields. btnGetData reads device 0 and
 * reports the point count, the wavelength range and the highest intensity. Failures show
 * CNISDK.Instance.LastError in a message box.
 */
using System;
using System.Windows.Forms;

namespace Spectrometer
{
    /// <summary>
    /// 波长光强数据结构
    /// </summary>
    public struct WaveData
    {
        public float WaveLen; //波长
        /// <summary>
        /// Integer, so Tools methods that rescale it truncate the result toward zero.
        /// </summary>
        public int Intensity; //强度
    };
    /// <summary>
    /// Test window over CNISDK: connect, disconnect and read one spectrum of device 0.
    /// </summary>
    class TestForm : Form
    {
        private System.ComponentModel.IContainer components;
        private Label label1;
        private TextBox edtNum;
        private Label label2;
        private TextBox edtSN;
        private Label label3;
        private TextBox edtName;
        private System.Windows.Forms.Button btnInit;
        private System.Windows.Forms.Button btnDestroy;
        private System.Windows.Forms.Button btnGetData;
        public TestForm()
        {
            InitializeComponent();
        }

        private void btnInit_Click(object sender, EventArgs e)
        {
            if (!CNISDK.Instance.init())
            {
                MessageBox.Show(CNISDK.Instance.LastError);
                return;
            }
            edtNum.Text = CNISDK.Instance.getDeviceCount().ToString();
            CNISDK.Instance.getSerialNumber(0, out string SN);
            CNISDK.Instance.getDeviceName(0, out string Name);
            edtSN.Text = SN;
            edtName.Text = Name;
        }

        private void btnDestroy_Click(object sender, EventArgs e)
        {
            CNISDK.Instance.destroy();
            edtNum.Text = edtSN.Text = edtName.Text = "";
        }

        private void btnGetData_Click(object sender, EventArgs e)
        {
            // Data.Length is read only after getData succeeds, and an empty result is reported
            // like a failure.
            if (!CNISDK.Instance.getData(0, 0, out WaveData[] Data) || Data.Length == 0)
            {
                MessageBox.Show(CNISDK.Instance.LastError);
                return;
            }
            // The strict comparison keeps the first sample when several share the highest
            // intensity.
            WaveData Max = Data[0];
            foreach (WaveData Wave in Data)
                if (Wave.Intensity > Max.Intensity) Max = Wave;
            // The range comes from the first and last elements as returned, without sorting.
            MessageBox.Show(string.Format("{0} points, {1:F1}-{2:F1} nm, max {3} at {4:F1} nm", Data.Length, Data[0].WaveLen, Data[Data.Length - 1].WaveLen, Max.Intensity, Max.WaveLen));
        }

        /// <summary>
        /// 释放资源函数
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out three read-only text boxes with labels, and three buttons whose Click events go
        /// to the handlers above.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.edtNum = new TextBox();
            this.label2 = new Label();
            this.edtSN = new TextBox();
            this.label3 = new Label();
            this.edtName = new TextBox();
            this.btnInit = new System.Windows.Forms.Button();
            this.btnDestroy = new System.Windows.Forms.Button();
            this.btnGetData = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(32, 15);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(29, 12);
            this.label1.TabIndex = 0;
            this.label1.Text = "数量";
            // 
            // edtNum
            // 
            this.edtNum.Location = new System.Drawing.Point(79, 12);
            this.edtNum.Name = "edtNum";
            this.edtNum.ReadOnly = true;
            this.edtNum.Size = new System.Drawing.Size(100, 21);
            this.edtNum.TabIndex = 1;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(32, 42);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(41, 12);
            this.label2.TabIndex = 0;
            this.label2.Text = "序列号";
            // 
            // edtSN
            // 
            this.edtSN.Location = new System.Drawing.Point(79, 39);
            this.edtSN.Name = "edtSN";
            this.edtSN.ReadOnly = true;
            this.edtSN.Size = new System.Drawing.Size(100, 21);
            this.edtSN.TabIndex = 1;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(32, 69);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(29, 12);
            this.label3.TabIndex = 0;
            this.label3.Text = "名称";
            // 
            // edtName
            // 
            this.edtName.Location = new System.Drawing.Point(79, 66);
            this.edtName.Name = "edtName";
            this.edtName.ReadOnly = true;
            this.edtName.Size = new System.Drawing.Size(100, 21);
            this.edtName.TabIndex = 1;
            // 
            // btnInit
            // 
            this.btnInit.Location = new System.Drawing.Point(34, 191);
            this.btnInit.Name = "btnInit";
            this.btnInit.Size = new System.Drawing.Size(75, 23);
            this.btnInit.TabIndex = 2;
            this.btnInit.Text = "连接";
            this.btnInit.UseVisualStyleBackColor = true;
            this.btnInit.Click += new System.EventHandler(this.btnInit_Click);
            // 
            // btnDestroy
            // 
            this.btnDestroy.Location = new System.Drawing.Point(115, 191);
            this.btnDestroy.Name = "btnDestroy";
            this.btnDestroy.Size = new System.Drawing.Size(75, 23);
            this.btnDestroy.TabIndex = 2;
            this.btnDestroy.Text = "断开";
            this.btnDestroy.UseVisualStyleBackColor = true;
            this.btnDestroy.Click += new System.EventHandler(this.btnDestroy_Click);
            // 
            // btnGetData
            // 
            this.btnGetData.Location = new System.Drawing.Point(79, 131);
            this.btnGetData.Name = "btnGetData";
            this.btnGetData.Size = new System.Drawing.Size(75, 23);
            this.btnGetData.TabIndex = 2;
            this.btnGetData.Text = "获取数据";
            this.btnGetData.UseVisualStyleBackColor = true;
            this.btnGetData.Click += new System.EventHandler(this.btnGetData_Click);
            // 
            // TestForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(308, 243);
            this.Controls.Add(this.btnDestroy);
            this.Controls.Add(this.btnGetData);
            this.Controls.Add(this.btnInit);
            this.Controls.Add(this.edtName);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.edtSN);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.edtNum);
            this.Controls.Add(this.label1);
            this.Name = "TestForm";
            this.Text = "TestForm";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
