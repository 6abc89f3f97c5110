namespace PictureProcessCaller
{
    partial class frmSetting
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmSetting));
            this.btnMoveArithmDown = new System.Windows.Forms.Button();
            this.btnMoveArithmUp = new System.Windows.Forms.Button();
            this.btnValidate = new System.Windows.Forms.Button();
            this.btnInvalid = new System.Windows.Forms.Button();
            this.btnDelete = new System.Windows.Forms.Button();
            this.btnRun = new System.Windows.Forms.Button();
            this.lstArithmQueue = new System.Windows.Forms.ListBox();
            this.pbImg = new System.Windows.Forms.PictureBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.cmbScale = new System.Windows.Forms.ComboBox();
            this.lstArithm = new System.Windows.Forms.ListBox();
            this.tblParams = new System.Windows.Forms.DataGridView();
            this.btnAddArithm = new System.Windows.Forms.Button();
            this.btnRunToSeled = new System.Windows.Forms.Button();
            this.btnClear = new System.Windows.Forms.Button();
            this.btnModifyParam = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.lblTime = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.btnSavePic = new System.Windows.Forms.Button();
            this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.openCorrectFile = new System.Windows.Forms.OpenFileDialog();
            this.btnSrcBmp = new System.Windows.Forms.Button();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.clmName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.clmValue = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.pbImg)).BeginInit();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tblParams)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // btnMoveArithmDown
            // 
            this.btnMoveArithmDown.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnMoveArithmDown.BackColor = System.Drawing.Color.Brown;
            this.btnMoveArithmDown.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnMoveArithmDown.ForeColor = System.Drawing.Color.White;
            this.btnMoveArithmDown.Location = new System.Drawing.Point(658, 494);
            this.btnMoveArithmDown.Name = "btnMoveArithmDown";
            this.btnMoveArithmDown.Size = new System.Drawing.Size(72, 33);
            this.btnMoveArithmDown.TabIndex = 99;
            this.btnMoveArithmDown.Text = "下移";
            this.btnMoveArithmDown.UseVisualStyleBackColor = false;
            this.btnMoveArithmDown.Click += new System.EventHandler(this.btnMoveArithmDown_Click);
            // 
            // btnMoveArithmUp
            // 
            this.btnMoveArithmUp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnMoveArithmUp.BackColor = System.Drawing.Color.Brown;
            this.btnMoveArithmUp.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnMoveArithmUp.ForeColor = System.Drawing.Color.White;
            this.btnMoveArithmUp.Location = new System.Drawing.Point(585, 494);
            this.btnMoveArithmUp.Name = "btnMoveArithmUp";
            this.btnMoveArithmUp.Size = new System.Drawing.Size(72, 33);
            this.btnMoveArithmUp.TabIndex = 98;
            this.btnMoveArithmUp.Text = "上移";
            this.btnMoveArithmUp.UseVisualStyleBackColor = false;
            this.btnMoveArithmUp.Click += new System.EventHandler(this.btnMoveArithmUp_Click);
            // 
            // btnValidate
            // 
            this.btnValidate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnValidate.BackColor = System.Drawing.Color.Brown;
            this.btnValidate.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnValidate.ForeColor = System.Drawing.Color.White;
            this.btnValidate.Location = new System.Drawing.Point(585, 530);
            this.btnValidate.Name = "btnValidate";
            this.btnValidate.Size = new System.Drawing.Size(72, 33);
            this.btnValidate.TabIndex = 96;
            this.btnValidate.Text = "允许";
            this.btnValidate.UseVisualStyleBackColor = false;
            this.btnValidate.Click += new System.EventHandler(this.btnValidate_Click);
            // 
            // btnInvalid
            // 
            this.btnInvalid.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnInvalid.BackColor = System.Drawing.Color.Brown;
            this.btnInvalid.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnInvalid.ForeColor = System.Drawing.Color.White;
            this.btnInvalid.Location = new System.Drawing.Point(658, 530);
            this.btnInvalid.Name = "btnInvalid";
            this.btnInvalid.Size = new System.Drawing.Size(72, 33);
            this.btnInvalid.TabIndex = 93;
            this.btnInvalid.Text = "屏蔽";
            this.btnInvalid.UseVisualStyleBackColor = false;
            this.btnInvalid.Click += new System.EventHandler(this.btnInvalid_Click);
            // 
            // btnDelete
            // 
            this.btnDelete.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnDelete.BackColor = System.Drawing.Color.Brown;
            this.btnDelete.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnDelete.ForeColor = System.Drawing.Color.White;
            this.btnDelete.Location = new System.Drawing.Point(731, 494);
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(72, 33);
            this.btnDelete.TabIndex = 92;
            this.btnDelete.Text = "删除";
            this.btnDelete.UseVisualStyleBackColor = false;
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // btnRun
            // 
            this.btnRun.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnRun.BackColor = System.Drawing.Color.Brown;
            this.btnRun.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnRun.ForeColor = System.Drawing.Color.White;
            this.btnRun.Location = new System.Drawing.Point(584, 566);
            this.btnRun.Name = "btnRun";
            this.btnRun.Size = new System.Drawing.Size(72, 33);
            this.btnRun.TabIndex = 91;
            this.btnRun.Text = "执行";
            this.btnRun.UseVisualStyleBackColor = false;
            this.btnRun.Click += new System.EventHandler(this.btnRun_Click);
            // 
            // lstArithmQueue
            // 
            this.lstArithmQueue.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lstArithmQueue.FormattingEnabled = true;
            this.lstArithmQueue.ItemHeight = 12;
            this.lstArithmQueue.Location = new System.Drawing.Point(585, 367);
            this.lstArithmQueue.Name = "lstArithmQueue";
            this.lstArithmQueue.Size = new System.Drawing.Size(218, 124);
            this.lstArithmQueue.TabIndex = 90;
            this.lstArithmQueue.SelectedIndexChanged += new System.EventHandler(this.lstArithmQueue_SelectedIndexChanged);
            // 
            // pbImg
            // 
            this.pbImg.BackColor = System.Drawing.Color.White;
            this.pbImg.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pbImg.Location = new System.Drawing.Point(0, 0);
            this.pbImg.Name = "pbImg";
            this.pbImg.Size = new System.Drawing.Size(10, 10);
            this.pbImg.TabIndex = 100;
            this.pbImg.TabStop = false;
            this.pbImg.Paint += new System.Windows.Forms.PaintEventHandler(this.pbImg_Paint);
            this.pbImg.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pbImg_MouseDown);
            this.pbImg.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pbImg_MouseMove);
            this.pbImg.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pbImg_MouseUp);
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.AutoScroll = true;
            this.panel1.Controls.Add(this.pbImg);
            this.panel1.Location = new System.Drawing.Point(5, 5);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(574, 629);
            this.panel1.TabIndex = 103;
            // 
            // cmbScale
            // 
            this.cmbScale.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cmbScale.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.cmbScale.FormattingEnabled = true;
            this.cmbScale.Items.AddRange(new object[] {
            "1.0",
            "0.9",
            "0.8",
            "0.7",
            "0.6",
            "0.5",
            "0.4",
            "0.3",
            "0.2",
            "0.1"});
            this.cmbScale.Location = new System.Drawing.Point(585, 83);
            this.cmbScale.Name = "cmbScale";
            this.cmbScale.Size = new System.Drawing.Size(59, 24);
            this.cmbScale.TabIndex = 102;
            this.cmbScale.SelectedIndexChanged += new System.EventHandler(this.cmbScale_SelectedIndexChanged);
            // 
            // lstArithm
            // 
            this.lstArithm.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lstArithm.FormattingEnabled = true;
            this.lstArithm.ItemHeight = 12;
            this.lstArithm.Location = new System.Drawing.Point(585, 108);
            this.lstArithm.Name = "lstArithm";
            this.lstArithm.Size = new System.Drawing.Size(218, 124);
            this.lstArithm.TabIndex = 104;
            this.lstArithm.SelectedIndexChanged += new System.EventHandler(this.lstArithm_SelectedIndexChanged);
            // 
            // tblParams
            // 
            this.tblParams.AllowUserToAddRows = false;
            this.tblParams.AllowUserToDeleteRows = false;
            this.tblParams.AllowUserToResizeColumns = false;
            this.tblParams.AllowUserToResizeRows = false;
            this.tblParams.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.tblParams.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.tblParams.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.clmName,
            this.clmValue});
            this.tblParams.Location = new System.Drawing.Point(585, 232);
            this.tblParams.MultiSelect = false;
            this.tblParams.Name = "tblParams";
            this.tblParams.RowHeadersVisible = false;
            this.tblParams.RowTemplate.Height = 23;
            this.tblParams.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.tblParams.Size = new System.Drawing.Size(218, 97);
            this.tblParams.TabIndex = 105;
            // 
            // btnAddArithm
            // 
            this.btnAddArithm.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnAddArithm.BackColor = System.Drawing.Color.Brown;
            this.btnAddArithm.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnAddArithm.ForeColor = System.Drawing.Color.White;
            this.btnAddArithm.Location = new System.Drawing.Point(585, 331);
            this.btnAddArithm.Name = "btnAddArithm";
            this.btnAddArithm.Size = new System.Drawing.Size(69, 33);
            this.btnAddArithm.TabIndex = 106;
            this.btnAddArithm.Text = "加入↓";
            this.btnAddArithm.UseVisualStyleBackColor = false;
            this.btnAddArithm.Click += new System.EventHandler(this.btnAddArithm_Click);
            // 
            // btnRunToSeled
            // 
            this.btnRunToSeled.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnRunToSeled.BackColor = System.Drawing.Color.Brown;
            this.btnRunToSeled.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnRunToSeled.ForeColor = System.Drawing.Color.White;
            this.btnRunToSeled.Location = new System.Drawing.Point(658, 566);
            this.btnRunToSeled.Name = "btnRunToSeled";
            this.btnRunToSeled.Size = new System.Drawing.Size(72, 33);
            this.btnRunToSeled.TabIndex = 107;
            this.btnRunToSeled.Text = "执行到...";
            this.btnRunToSeled.UseVisualStyleBackColor = false;
            this.btnRunToSeled.Click += new System.EventHandler(this.btnRunToSeled_Click);
            // 
            // btnClear
            // 
            this.btnClear.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnClear.BackColor = System.Drawing.Color.Brown;
            this.btnClear.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnClear.ForeColor = System.Drawing.Color.White;
            this.btnClear.Location = new System.Drawing.Point(731, 530);
            this.btnClear.Name = "btnClear";
            this.btnClear.Size = new System.Drawing.Size(72, 33);
            this.btnClear.TabIndex = 108;
            this.btnClear.Text = "清空";
            this.btnClear.UseVisualStyleBackColor = false;
            this.btnClear.Click += new System.EventHandler(this.btnClear_Click);
            // 
            // btnModifyParam
            // 
            this.btnModifyParam.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnModifyParam.BackColor = System.Drawing.Color.Brown;
            this.btnModifyParam.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnModifyParam.ForeColor = System.Drawing.Color.White;
            this.btnModifyParam.Location = new System.Drawing.Point(655, 331);
            this.btnModifyParam.Name = "btnModifyParam";
            this.btnModifyParam.Size = new System.Drawing.Size(69, 33);
            this.btnModifyParam.TabIndex = 109;
            this.btnModifyParam.Text = "修改参数";
            this.btnModifyParam.UseVisualStyleBackColor = false;
            this.btnModifyParam.Click += new System.EventHandler(this.btnModifyParam_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.BackColor = System.Drawing.Color.Brown;
            this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnCancel.ForeColor = System.Drawing.Color.White;
            this.btnCancel.Location = new System.Drawing.Point(694, 602);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(109, 33);
            this.btnCancel.TabIndex = 111;
            this.btnCancel.Text = "取消";
            this.btnCancel.UseVisualStyleBackColor = false;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.BackColor = System.Drawing.Color.Brown;
            this.btnOK.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnOK.ForeColor = System.Drawing.Color.White;
            this.btnOK.Location = new System.Drawing.Point(584, 602);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(109, 33);
            this.btnOK.TabIndex = 110;
            this.btnOK.Text = "确定";
            this.btnOK.UseVisualStyleBackColor = false;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label1.AutoSize = true;
            this.label1.ForeColor = System.Drawing.Color.White;
            this.label1.Location = new System.Drawing.Point(741, 333);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(65, 12);
            this.label1.TabIndex = 112;
            this.label1.Text = "耗时(毫秒)";
            // 
            // lblTime
            // 
            this.lblTime.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblTime.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblTime.ForeColor = System.Drawing.Color.White;
            this.lblTime.Location = new System.Drawing.Point(741, 347);
            this.lblTime.Name = "lblTime";
            this.lblTime.Size = new System.Drawing.Size(60, 16);
            this.lblTime.TabIndex = 113;
            this.lblTime.Text = "0";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(585, 6);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(218, 76);
            this.pictureBox1.TabIndex = 114;
            this.pictureBox1.TabStop = false;
            // 
            // btnSavePic
            // 
            this.btnSavePic.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSavePic.BackColor = System.Drawing.Color.Brown;
            this.btnSavePic.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnSavePic.ForeColor = System.Drawing.Color.White;
            this.btnSavePic.Location = new System.Drawing.Point(731, 566);
            this.btnSavePic.Name = "btnSavePic";
            this.btnSavePic.Size = new System.Drawing.Size(72, 33);
            this.btnSavePic.TabIndex = 107;
            this.btnSavePic.Text = "保存图像";
            this.btnSavePic.UseVisualStyleBackColor = false;
            this.btnSavePic.Click += new System.EventHandler(this.btnSavePic_Click);
            // 
            // saveFileDialog
            // 
            this.saveFileDialog.Filter = "BMP|*.bmp";
            // 
            // openCorrectFile
            // 
            this.openCorrectFile.Filter = "畸变纠正文件|*.info";
            this.openCorrectFile.Title = "打开畸变纠正文件";
            // 
            // btnSrcBmp
            // 
            this.btnSrcBmp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSrcBmp.BackColor = System.Drawing.Color.Brown;
            this.btnSrcBmp.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnSrcBmp.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btnSrcBmp.ForeColor = System.Drawing.Color.White;
            this.btnSrcBmp.Location = new System.Drawing.Point(644, 84);
            this.btnSrcBmp.Margin = new System.Windows.Forms.Padding(0);
            this.btnSrcBmp.Name = "btnSrcBmp";
            this.btnSrcBmp.Size = new System.Drawing.Size(43, 22);
            this.btnSrcBmp.TabIndex = 118;
            this.btnSrcBmp.Text = "源图";
            this.btnSrcBmp.UseVisualStyleBackColor = false;
            this.btnSrcBmp.Click += new System.EventHandler(this.btnSrcBmp_Click);
            // 
            // clmName
            // 
            this.clmName.DataPropertyName = "clmName";
            this.clmName.HeaderText = "参数名";
            this.clmName.Name = "clmName";
            this.clmName.ReadOnly = true;
            this.clmName.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.clmName.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.clmName.Width = 130;
            // 
            // clmValue
            // 
            this.clmValue.DataPropertyName = "clmValue";
            this.clmValue.HeaderText = "值";
            this.clmValue.Name = "clmValue";
            this.clmValue.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.clmValue.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.clmValue.Width = 70;
            // 
            // frmSetting
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.ClientSize = new System.Drawing.Size(809, 639);
            this.ControlBox = false;
            this.Controls.Add(this.btnSrcBmp);
            this.Controls.Add(this.btnSavePic);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.lblTime);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.cmbScale);
            this.Controls.Add(this.btnModifyParam);
            this.Controls.Add(this.btnClear);
            this.Controls.Add(this.btnRunToSeled);
            this.Controls.Add(this.btnAddArithm);
            this.Controls.Add(this.tblParams);
            this.Controls.Add(this.lstArithm);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.btnMoveArithmDown);
            this.Controls.Add(this.btnMoveArithmUp);
            this.Controls.Add(this.btnValidate);
            this.Controls.Add(this.btnInvalid);
            this.Controls.Add(this.btnDelete);
            this.Controls.Add(this.btnRun);
            this.Controls.Add(this.lstArithmQueue);
            this.ForeColor = System.Drawing.Color.Black;
            this.Name = "frmSetting";
            this.Text = "算法配置-[Fabrikam预处理模块]";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.frmSetting_FormClosed);
            this.Load += new System.EventHandler(this.frmSetting_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pbImg)).EndInit();
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.tblParams)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Button btnMoveArithmDown;
        private System.Windows.Forms.Button btnMoveArithmUp;
        private System.Windows.Forms.Button btnValidate;
        private System.Windows.Forms.Button btnInvalid;
        private System.Windows.Forms.Button btnDelete;
        private System.Windows.Forms.Button btnRun;
        private System.Windows.Forms.ListBox lstArithmQueue;
        private System.Windows.Forms.PictureBox pbImg;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.ListBox lstArithm;
        private System.Windows.Forms.ComboBox cmbScale;
        private System.Windows.Forms.DataGridView tblParams;
        private System.Windows.Forms.Button btnAddArithm;
        private System.Windows.Forms.Button btnRunToSeled;
        private System.Windows.Forms.Button btnClear;
        private System.Windows.Forms.Button btnModifyParam;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label lblTime;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Button btnSavePic;
        private System.Windows.Forms.SaveFileDialog saveFileDialog;
        private System.Windows.Forms.OpenFileDialog openCorrectFile;
        private System.Windows.Forms.Button btnSrcBmp;
        private System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.DataGridViewTextBoxColumn clmName;
        private System.Windows.Forms.DataGridViewTextBoxColumn clmValue;
    }
}
