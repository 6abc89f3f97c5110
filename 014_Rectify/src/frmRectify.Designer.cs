namespace Rectify
{
    partial class frmRectify
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.btnUndo = new System.Windows.Forms.Button();
            this.btnDelPoints = new System.Windows.Forms.Button();
            this.edtThresh = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.edtPointWidth = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.btnSaveRectifyInfo = new System.Windows.Forms.Button();
            this.btnDetectGrid = new System.Windows.Forms.Button();
            this.pbView = new System.Windows.Forms.PictureBox();
            this.popupMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.tsmiSavePic = new System.Windows.Forms.ToolStripMenuItem();
            this.btnNext = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.label3 = new System.Windows.Forms.Label();
            this.btnSetCenter = new System.Windows.Forms.Button();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.cmbScale = new System.Windows.Forms.ComboBox();
            this.pnlView = new System.Windows.Forms.Panel();
            this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.btnAddPoints = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.edtGridSize = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.edtOutMsg = new System.Windows.Forms.TextBox();
            this.btnInitPic = new System.Windows.Forms.Button();
            this.btnTest = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.pbView)).BeginInit();
            this.popupMenuStrip.SuspendLayout();
            this.pnlView.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnUndo
            // 
            this.btnUndo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnUndo.BackColor = System.Drawing.Color.Brown;
            this.btnUndo.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnUndo.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btnUndo.ForeColor = System.Drawing.Color.White;
            this.btnUndo.Location = new System.Drawing.Point(762, 333);
            this.btnUndo.Margin = new System.Windows.Forms.Padding(4);
            this.btnUndo.Name = "btnUndo";
            this.btnUndo.Size = new System.Drawing.Size(168, 41);
            this.btnUndo.TabIndex = 22;
            this.btnUndo.Text = "恢复删除";
            this.btnUndo.UseVisualStyleBackColor = false;
            this.btnUndo.Click += new System.EventHandler(this.btnUndo_Click);
            // 
            // btnDelPoints
            // 
            this.btnDelPoints.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnDelPoints.BackColor = System.Drawing.Color.Brown;
            this.btnDelPoints.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnDelPoints.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btnDelPoints.ForeColor = System.Drawing.Color.White;
            this.btnDelPoints.Location = new System.Drawing.Point(762, 287);
            this.btnDelPoints.Margin = new System.Windows.Forms.Padding(4);
            this.btnDelPoints.Name = "btnDelPoints";
            this.btnDelPoints.Size = new System.Drawing.Size(168, 41);
            this.btnDelPoints.TabIndex = 21;
            this.btnDelPoints.Text = "删除点";
            this.btnDelPoints.UseVisualStyleBackColor = false;
            this.btnDelPoints.Click += new System.EventHandler(this.btnDelPoints_Click);
            // 
            // edtThresh
            // 
            this.edtThresh.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.edtThresh.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.edtThresh.ForeColor = System.Drawing.Color.Black;
            this.edtThresh.Location = new System.Drawing.Point(861, 81);
            this.edtThresh.Margin = new System.Windows.Forms.Padding(4);
            this.edtThresh.Name = "edtThresh";
            this.edtThresh.Size = new System.Drawing.Size(68, 26);
            this.edtThresh.TabIndex = 20;
            this.edtThresh.Text = "20";
            // 
            // label2
            // 
            this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label2.ForeColor = System.Drawing.Color.White;
            this.label2.Location = new System.Drawing.Point(763, 88);
            this.label2.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(88, 16);
            this.label2.TabIndex = 19;
            this.label2.Text = "对比度阈值";
            // 
            // edtPointWidth
            // 
            this.edtPointWidth.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.edtPointWidth.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.edtPointWidth.ForeColor = System.Drawing.Color.Black;
            this.edtPointWidth.Location = new System.Drawing.Point(861, 50);
            this.edtPointWidth.Margin = new System.Windows.Forms.Padding(4);
            this.edtPointWidth.Name = "edtPointWidth";
            this.edtPointWidth.Size = new System.Drawing.Size(68, 26);
            this.edtPointWidth.TabIndex = 18;
            this.edtPointWidth.Text = "10";
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label1.ForeColor = System.Drawing.Color.White;
            this.label1.Location = new System.Drawing.Point(762, 57);
            this.label1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(104, 16);
            this.label1.TabIndex = 17;
            this.label1.Text = "点宽度(像素)";
            // 
            // btnSaveRectifyInfo
            // 
            this.btnSaveRectifyInfo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSaveRectifyInfo.BackColor = System.Drawing.Color.Brown;
            this.btnSaveRectifyInfo.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnSaveRectifyInfo.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btnSaveRectifyInfo.ForeColor = System.Drawing.Color.White;
            this.btnSaveRectifyInfo.Location = new System.Drawing.Point(762, 425);
            this.btnSaveRectifyInfo.Margin = new System.Windows.Forms.Padding(4);
            this.btnSaveRectifyInfo.Name = "btnSaveRectifyInfo";
            this.btnSaveRectifyInfo.Size = new System.Drawing.Size(168, 41);
            this.btnSaveRectifyInfo.TabIndex = 15;
            this.btnSaveRectifyInfo.Text = "生成校准信息";
            this.btnSaveRectifyInfo.UseVisualStyleBackColor = false;
            this.btnSaveRectifyInfo.Click += new System.EventHandler(this.btnSaveRectifyInfo_Click);
            // 
            // btnDetectGrid
            // 
            this.btnDetectGrid.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnDetectGrid.BackColor = System.Drawing.Color.Brown;
            this.btnDetectGrid.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnDetectGrid.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btnDetectGrid.ForeColor = System.Drawing.Color.White;
            this.btnDetectGrid.Location = new System.Drawing.Point(762, 241);
            this.btnDetectGrid.Margin = new System.Windows.Forms.Padding(4);
            this.btnDetectGrid.Name = "btnDetectGrid";
            this.btnDetectGrid.Size = new System.Drawing.Size(168, 41);
            this.btnDetectGrid.TabIndex = 14;
            this.btnDetectGrid.Text = "侦测网格黑点";
            this.btnDetectGrid.UseVisualStyleBackColor = false;
            this.btnDetectGrid.Click += new System.EventHandler(this.btnDetectGrid_Click);
            // 
            // pbView
            // 
            this.pbView.BackColor = System.Drawing.Color.White;
            this.pbView.ContextMenuStrip = this.popupMenuStrip;
            this.pbView.Location = new System.Drawing.Point(0, 0);
            this.pbView.Margin = new System.Windows.Forms.Padding(4);
            this.pbView.Name = "pbView";
            this.pbView.Size = new System.Drawing.Size(20, 16);
            this.pbView.TabIndex = 13;
            this.pbView.TabStop = false;
            this.pbView.Paint += new System.Windows.Forms.PaintEventHandler(this.pbView_Paint);
            this.pbView.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pbView_MouseDown);
            this.pbView.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pbView_MouseMove);
            this.pbView.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pbView_MouseUp);
            // 
            // popupMenuStrip
            // 
            this.popupMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiSavePic});
            this.popupMenuStrip.Name = "popupMenuStrip";
            this.popupMenuStrip.Size = new System.Drawing.Size(125, 26);
            // 
            // tsmiSavePic
            // 
            this.tsmiSavePic.Name = "tsmiSavePic";
            this.tsmiSavePic.Size = new System.Drawing.Size(124, 22);
            this.tsmiSavePic.Text = "保存图片";
            this.tsmiSavePic.Click += new System.EventHandler(this.tsmiSavePic_Click);
            // 
            // btnNext
            // 
            this.btnNext.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnNext.BackColor = System.Drawing.Color.Brown;
            this.btnNext.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnNext.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btnNext.ForeColor = System.Drawing.Color.White;
            this.btnNext.Location = new System.Drawing.Point(761, 567);
            this.btnNext.Margin = new System.Windows.Forms.Padding(4);
            this.btnNext.Name = "btnNext";
            this.btnNext.Size = new System.Drawing.Size(168, 70);
            this.btnNext.TabIndex = 12;
            this.btnNext.Text = "确  定";
            this.btnNext.UseVisualStyleBackColor = false;
            this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
            // 
            // label3
            // 
            this.label3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label3.ForeColor = System.Drawing.Color.White;
            this.label3.Location = new System.Drawing.Point(763, 119);
            this.label3.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(88, 16);
            this.label3.TabIndex = 29;
            this.label3.Text = "点阵格尺寸";
            this.toolTip1.SetToolTip(this.label3, "0表示自动计算");
            // 
            // btnSetCenter
            // 
            this.btnSetCenter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSetCenter.BackColor = System.Drawing.Color.Brown;
            this.btnSetCenter.Enabled = false;
            this.btnSetCenter.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnSetCenter.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btnSetCenter.ForeColor = System.Drawing.Color.White;
            this.btnSetCenter.Location = new System.Drawing.Point(761, 195);
            this.btnSetCenter.Margin = new System.Windows.Forms.Padding(4);
            this.btnSetCenter.Name = "btnSetCenter";
            this.btnSetCenter.Size = new System.Drawing.Size(168, 41);
            this.btnSetCenter.TabIndex = 15;
            this.btnSetCenter.Text = "调整中心位置";
            this.toolTip1.SetToolTip(this.btnSetCenter, "在希望作为中心位置的地方左击鼠标");
            this.btnSetCenter.UseVisualStyleBackColor = false;
            this.btnSetCenter.Click += new System.EventHandler(this.btnSetCenter_Click);
            // 
            // openFileDialog
            // 
            this.openFileDialog.Filter = "Info|*.info";
            // 
            // cmbScale
            // 
            this.cmbScale.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cmbScale.FormattingEnabled = true;
            this.cmbScale.Items.AddRange(new object[] {
            "缩放",
            "原始"});
            this.cmbScale.Location = new System.Drawing.Point(762, 5);
            this.cmbScale.Name = "cmbScale";
            this.cmbScale.Size = new System.Drawing.Size(89, 24);
            this.cmbScale.TabIndex = 26;
            this.cmbScale.SelectedIndexChanged += new System.EventHandler(this.cmbScale_SelectedIndexChanged);
            // 
            // pnlView
            // 
            this.pnlView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlView.AutoScroll = true;
            this.pnlView.Controls.Add(this.pbView);
            this.pnlView.Location = new System.Drawing.Point(4, 7);
            this.pnlView.Name = "pnlView";
            this.pnlView.Size = new System.Drawing.Size(736, 629);
            this.pnlView.TabIndex = 27;
            // 
            // saveFileDialog
            // 
            this.saveFileDialog.Filter = "PNG|*.png";
            // 
            // btnAddPoints
            // 
            this.btnAddPoints.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnAddPoints.BackColor = System.Drawing.Color.Brown;
            this.btnAddPoints.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnAddPoints.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btnAddPoints.ForeColor = System.Drawing.Color.White;
            this.btnAddPoints.Location = new System.Drawing.Point(762, 379);
            this.btnAddPoints.Margin = new System.Windows.Forms.Padding(4);
            this.btnAddPoints.Name = "btnAddPoints";
            this.btnAddPoints.Size = new System.Drawing.Size(168, 41);
            this.btnAddPoints.TabIndex = 28;
            this.btnAddPoints.Text = "添加点";
            this.btnAddPoints.UseVisualStyleBackColor = false;
            this.btnAddPoints.Click += new System.EventHandler(this.btnAddPoints_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.BackColor = System.Drawing.Color.Brown;
            this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnCancel.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btnCancel.ForeColor = System.Drawing.Color.White;
            this.btnCancel.Location = new System.Drawing.Point(761, 495);
            this.btnCancel.Margin = new System.Windows.Forms.Padding(4);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(168, 70);
            this.btnCancel.TabIndex = 23;
            this.btnCancel.Text = "取  消";
            this.btnCancel.UseVisualStyleBackColor = false;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // edtGridSize
            // 
            this.edtGridSize.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.edtGridSize.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.edtGridSize.ForeColor = System.Drawing.Color.Black;
            this.edtGridSize.Location = new System.Drawing.Point(861, 115);
            this.edtGridSize.Margin = new System.Windows.Forms.Padding(4);
            this.edtGridSize.Name = "edtGridSize";
            this.edtGridSize.Size = new System.Drawing.Size(68, 26);
            this.edtGridSize.TabIndex = 30;
            this.edtGridSize.Text = "0";
            // 
            // label4
            // 
            this.label4.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label4.ForeColor = System.Drawing.Color.White;
            this.label4.Location = new System.Drawing.Point(1, 650);
            this.label4.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(88, 16);
            this.label4.TabIndex = 17;
            this.label4.Text = "提示消息：";
            // 
            // edtOutMsg
            // 
            this.edtOutMsg.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.edtOutMsg.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.edtOutMsg.ForeColor = System.Drawing.Color.Black;
            this.edtOutMsg.Location = new System.Drawing.Point(96, 645);
            this.edtOutMsg.Margin = new System.Windows.Forms.Padding(4);
            this.edtOutMsg.Name = "edtOutMsg";
            this.edtOutMsg.ReadOnly = true;
            this.edtOutMsg.Size = new System.Drawing.Size(644, 26);
            this.edtOutMsg.TabIndex = 18;
            // 
            // btnInitPic
            // 
            this.btnInitPic.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnInitPic.BackColor = System.Drawing.Color.Brown;
            this.btnInitPic.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnInitPic.Font = new System.Drawing.Font("宋体", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btnInitPic.ForeColor = System.Drawing.Color.White;
            this.btnInitPic.Location = new System.Drawing.Point(861, 5);
            this.btnInitPic.Margin = new System.Windows.Forms.Padding(4);
            this.btnInitPic.Name = "btnInitPic";
            this.btnInitPic.Size = new System.Drawing.Size(68, 24);
            this.btnInitPic.TabIndex = 14;
            this.btnInitPic.Text = "原始图";
            this.btnInitPic.UseVisualStyleBackColor = false;
            this.btnInitPic.Click += new System.EventHandler(this.btnInitPic_Click);
            // 
            // btnTest
            // 
            this.btnTest.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnTest.BackColor = System.Drawing.Color.Brown;
            this.btnTest.Enabled = false;
            this.btnTest.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnTest.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btnTest.ForeColor = System.Drawing.Color.White;
            this.btnTest.Location = new System.Drawing.Point(761, 149);
            this.btnTest.Margin = new System.Windows.Forms.Padding(4);
            this.btnTest.Name = "btnTest";
            this.btnTest.Size = new System.Drawing.Size(168, 41);
            this.btnTest.TabIndex = 15;
            this.btnTest.Text = "测试畸变效果";
            this.btnTest.UseVisualStyleBackColor = false;
            this.btnTest.Click += new System.EventHandler(this.btnTest_Click);
            // 
            // frmRectify
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.ClientSize = new System.Drawing.Size(944, 704);
            this.ControlBox = false;
            this.Controls.Add(this.edtGridSize);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.btnAddPoints);
            this.Controls.Add(this.pnlView);
            this.Controls.Add(this.cmbScale);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnUndo);
            this.Controls.Add(this.btnDelPoints);
            this.Controls.Add(this.edtThresh);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.edtOutMsg);
            this.Controls.Add(this.edtPointWidth);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnTest);
            this.Controls.Add(this.btnSetCenter);
            this.Controls.Add(this.btnSaveRectifyInfo);
            this.Controls.Add(this.btnInitPic);
            this.Controls.Add(this.btnDetectGrid);
            this.Controls.Add(this.btnNext);
            this.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MinimumSize = new System.Drawing.Size(960, 720);
            this.Name = "frmRectiry";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "镜头纠正";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmRectiry_FormClosing);
            this.Shown += new System.EventHandler(this.frmRectiry_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.pbView)).EndInit();
            this.popupMenuStrip.ResumeLayout(false);
            this.pnlView.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button btnUndo;
        private System.Windows.Forms.Button btnDelPoints;
        private System.Windows.Forms.TextBox edtThresh;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox edtPointWidth;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btnSaveRectifyInfo;
        private System.Windows.Forms.Button btnDetectGrid;
        private System.Windows.Forms.PictureBox pbView;
        private System.Windows.Forms.Button btnNext;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.OpenFileDialog openFileDialog;
        private System.Windows.Forms.ComboBox cmbScale;
        private System.Windows.Forms.Panel pnlView;
        private System.Windows.Forms.ContextMenuStrip popupMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem tsmiSavePic;
        private System.Windows.Forms.SaveFileDialog saveFileDialog;
        private System.Windows.Forms.Button btnAddPoints;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.TextBox edtGridSize;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button btnSetCenter;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox edtOutMsg;
        private System.Windows.Forms.Button btnInitPic;
        private System.Windows.Forms.Button btnTest;
    }
}
