namespace KeyboardBacklight.Modules.DarkenCalibration.Views;

partial class FormDarkenRatio
{
    private System.ComponentModel.IContainer components = null;

    private System.Windows.Forms.Button button5;

    private System.Windows.Forms.TabControl tabControl1;

    private System.Windows.Forms.TabPage tabPage1;

    private System.Windows.Forms.Button button1;

    private System.Windows.Forms.Button button4;

    private System.Windows.Forms.Button button3;

    private BrightIdeasSoftware.TreeListView treeListView1;

    private BrightIdeasSoftware.OLVColumn olvColumn1;

    private System.Windows.Forms.Button button2;

    private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;

    private System.Windows.Forms.TabPage tabPage2;

    private System.Windows.Forms.Label label1;

    private System.Windows.Forms.Button button6;

    private System.Windows.Forms.TextBox textBox1;

    private System.Windows.Forms.CheckBox checkBox1;

    private System.Windows.Forms.ContextMenuStrip contextMenuStrip2;

    private System.Windows.Forms.ToolStripMenuItem 导入离线图像ToolStripMenuItem;

    private System.Windows.Forms.Button button7;

    private System.Windows.Forms.Label label4;

    private System.Windows.Forms.Label label3;

    private System.Windows.Forms.Label label2;

    private System.Windows.Forms.NumericUpDown numericUpDown1;

    private System.Windows.Forms.ComboBox comboBox2;

    private System.Windows.Forms.ComboBox comboBox1;

    private System.Windows.Forms.TabPage tabPage3;

    private System.Windows.Forms.Button button8;

    private System.Windows.Forms.Button button9;

    private System.Windows.Forms.DataGridView dataGridView1;

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    #region Windows 窗体设计器生成的代码

    /// <summary>
    /// 设计器支持所需的方法 - 不要修改
    /// 使用代码编辑器修改此方法的内容。
    /// </summary>
    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        tabControl1 = new System.Windows.Forms.TabControl();
        tabPage1 = new System.Windows.Forms.TabPage();
        label4 = new System.Windows.Forms.Label();
        label3 = new System.Windows.Forms.Label();
        label2 = new System.Windows.Forms.Label();
        numericUpDown1 = new System.Windows.Forms.NumericUpDown();
        comboBox2 = new System.Windows.Forms.ComboBox();
        comboBox1 = new System.Windows.Forms.ComboBox();
        button7 = new System.Windows.Forms.Button();
        contextMenuStrip2 = new System.Windows.Forms.ContextMenuStrip(components);
        导入离线图像ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        button2 = new System.Windows.Forms.Button();
        treeListView1 = new BrightIdeasSoftware.TreeListView();
        olvColumn1 = new BrightIdeasSoftware.OLVColumn();
        button5 = new System.Windows.Forms.Button();
        button1 = new System.Windows.Forms.Button();
        tabPage2 = new System.Windows.Forms.TabPage();
        button10 = new System.Windows.Forms.Button();
        checkBox1 = new System.Windows.Forms.CheckBox();
        label1 = new System.Windows.Forms.Label();
        button6 = new System.Windows.Forms.Button();
        textBox1 = new System.Windows.Forms.TextBox();
        tabPage3 = new System.Windows.Forms.TabPage();
        dataGridView1 = new System.Windows.Forms.DataGridView();
        button9 = new System.Windows.Forms.Button();
        button8 = new System.Windows.Forms.Button();
        button4 = new System.Windows.Forms.Button();
        button3 = new System.Windows.Forms.Button();
        contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(components);
        ((System.ComponentModel.ISupportInitialize)splitContainer1).BeginInit();
        splitContainer1.Panel2.SuspendLayout();
        splitContainer1.SuspendLayout();
        tabControl1.SuspendLayout();
        tabPage1.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)numericUpDown1).BeginInit();
        contextMenuStrip2.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)treeListView1).BeginInit();
        tabPage2.SuspendLayout();
        tabPage3.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)dataGridView1).BeginInit();
        SuspendLayout();
        // 
        // splitContainer1.Panel2
        // 
        splitContainer1.Panel2.Controls.Add(button4);
        splitContainer1.Panel2.Controls.Add(button3);
        splitContainer1.Panel2.Controls.Add(tabControl1);
        splitContainer1.Size = new System.Drawing.Size(1275, 789);
        splitContainer1.SplitterDistance = 855;
        // 
        // tabControl1
        // 
        tabControl1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        tabControl1.Controls.Add(tabPage1);
        tabControl1.Controls.Add(tabPage2);
        tabControl1.Controls.Add(tabPage3);
        tabControl1.Location = new System.Drawing.Point(5, 12);
        tabControl1.Name = "tabControl1";
        tabControl1.SelectedIndex = 0;
        tabControl1.Size = new System.Drawing.Size(408, 719);
        tabControl1.TabIndex = 70;
        // 
        // tabPage1
        // 
        tabPage1.Controls.Add(label4);
        tabPage1.Controls.Add(label3);
        tabPage1.Controls.Add(label2);
        tabPage1.Controls.Add(numericUpDown1);
        tabPage1.Controls.Add(comboBox2);
        tabPage1.Controls.Add(comboBox1);
        tabPage1.Controls.Add(button7);
        tabPage1.Controls.Add(button2);
        tabPage1.Controls.Add(treeListView1);
        tabPage1.Controls.Add(button5);
        tabPage1.Controls.Add(button1);
        tabPage1.Location = new System.Drawing.Point(4, 22);
        tabPage1.Name = "tabPage1";
        tabPage1.Padding = new System.Windows.Forms.Padding(3);
        tabPage1.Size = new System.Drawing.Size(400, 693);
        tabPage1.TabIndex = 0;
        tabPage1.Text = "图像采集";
        tabPage1.UseVisualStyleBackColor = true;
        // 
        // label4
        // 
        label4.AutoSize = true;
        label4.Location = new System.Drawing.Point(42, 121);
        label4.Name = "label4";
        label4.Size = new System.Drawing.Size(29, 12);
        label4.TabIndex = 30;
        label4.Text = "通道";
        // 
        // label3
        // 
        label3.AutoSize = true;
        label3.Location = new System.Drawing.Point(42, 95);
        label3.Name = "label3";
        label3.Size = new System.Drawing.Size(29, 12);
        label3.TabIndex = 31;
        label3.Text = "光源";
        // 
        // label2
        // 
        label2.AutoSize = true;
        label2.Location = new System.Drawing.Point(18, 67);
        label2.Name = "label2";
        label2.Size = new System.Drawing.Size(53, 12);
        label2.TabIndex = 32;
        label2.Text = "字体大小";
        // 
        // numericUpDown1
        // 
        numericUpDown1.Increment = new decimal(new int[] { 10, 0, 0, 0 });
        numericUpDown1.Location = new System.Drawing.Point(77, 63);
        numericUpDown1.Maximum = new decimal(new int[] { 200, 0, 0, 0 });
        numericUpDown1.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
        numericUpDown1.Name = "numericUpDown1";
        numericUpDown1.Size = new System.Drawing.Size(88, 21);
        numericUpDown1.TabIndex = 29;
        numericUpDown1.Value = new decimal(new int[] { 100, 0, 0, 0 });
        // 
        // comboBox2
        // 
        comboBox2.FormattingEnabled = true;
        comboBox2.Location = new System.Drawing.Point(77, 117);
        comboBox2.Name = "comboBox2";
        comboBox2.Size = new System.Drawing.Size(89, 20);
        comboBox2.TabIndex = 28;
        // 
        // comboBox1
        // 
        comboBox1.FormattingEnabled = true;
        comboBox1.Location = new System.Drawing.Point(77, 91);
        comboBox1.Name = "comboBox1";
        comboBox1.Size = new System.Drawing.Size(89, 20);
        comboBox1.TabIndex = 27;
        // 
        // button7
        // 
        button7.ContextMenuStrip = contextMenuStrip2;
        button7.Location = new System.Drawing.Point(187, 63);
        button7.Name = "button7";
        button7.Size = new System.Drawing.Size(80, 66);
        button7.TabIndex = 22;
        button7.Text = "计算";
        button7.UseVisualStyleBackColor = true;
        button7.Click += Button7_Click;
        // 
        // contextMenuStrip2
        // 
        contextMenuStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { 导入离线图像ToolStripMenuItem });
        contextMenuStrip2.Name = "contextMenuStrip1";
        contextMenuStrip2.Size = new System.Drawing.Size(149, 26);
        // 
        // 导入离线图像ToolStripMenuItem
        // 
        导入离线图像ToolStripMenuItem.Name = "导入离线图像ToolStripMenuItem";
        导入离线图像ToolStripMenuItem.Size = new System.Drawing.Size(148, 22);
        导入离线图像ToolStripMenuItem.Text = "导入离线图像";
        导入离线图像ToolStripMenuItem.Click += 导入离线图像ToolStripMenuItem_Click;
        // 
        // button2
        // 
        button2.Location = new System.Drawing.Point(187, 17);
        button2.Name = "button2";
        button2.Size = new System.Drawing.Size(80, 32);
        button2.TabIndex = 21;
        button2.Text = "切换光源";
        button2.UseVisualStyleBackColor = true;
        button2.Click += Button2_Click;
        // 
        // treeListView1
        // 
        treeListView1.AllColumns.Add(olvColumn1);
        treeListView1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        treeListView1.CellEditUseWholeCell = false;
        treeListView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { olvColumn1 });
        treeListView1.Cursor = System.Windows.Forms.Cursors.Default;
        treeListView1.FullRowSelect = true;
        treeListView1.HideSelection = false;
        treeListView1.Location = new System.Drawing.Point(6, 143);
        treeListView1.Name = "treeListView1";
        treeListView1.ShowGroups = false;
        treeListView1.Size = new System.Drawing.Size(388, 544);
        treeListView1.TabIndex = 19;
        treeListView1.UseCompatibleStateImageBehavior = false;
        treeListView1.View = System.Windows.Forms.View.Details;
        treeListView1.VirtualMode = true;
        // 
        // olvColumn1
        // 
        olvColumn1.Width = 84;
        // 
        // button5
        // 
        button5.ContextMenuStrip = contextMenuStrip2;
        button5.Location = new System.Drawing.Point(15, 17);
        button5.Name = "button5";
        button5.Size = new System.Drawing.Size(80, 32);
        button5.TabIndex = 18;
        button5.Text = "光斑检测";
        button5.UseVisualStyleBackColor = true;
        button5.Click += Button5_Click;
        // 
        // button1
        // 
        button1.Location = new System.Drawing.Point(101, 17);
        button1.Name = "button1";
        button1.Size = new System.Drawing.Size(80, 32);
        button1.TabIndex = 16;
        button1.Text = "清除全部";
        button1.UseVisualStyleBackColor = true;
        button1.Click += Button1_Click;
        // 
        // tabPage2
        // 
        tabPage2.Controls.Add(button10);
        tabPage2.Controls.Add(checkBox1);
        tabPage2.Controls.Add(label1);
        tabPage2.Controls.Add(button6);
        tabPage2.Controls.Add(textBox1);
        tabPage2.Location = new System.Drawing.Point(4, 22);
        tabPage2.Name = "tabPage2";
        tabPage2.Padding = new System.Windows.Forms.Padding(3);
        tabPage2.Size = new System.Drawing.Size(400, 501);
        tabPage2.TabIndex = 1;
        tabPage2.Text = "采集设置";
        tabPage2.UseVisualStyleBackColor = true;
        // 
        // button10
        // 
        button10.Location = new System.Drawing.Point(17, 104);
        button10.Name = "button10";
        button10.Size = new System.Drawing.Size(95, 35);
        button10.TabIndex = 4;
        button10.Text = "导出文本数据";
        button10.UseVisualStyleBackColor = true;
        button10.Click += button10_Click;
        // 
        // checkBox1
        // 
        checkBox1.AutoSize = true;
        checkBox1.Location = new System.Drawing.Point(20, 68);
        checkBox1.Name = "checkBox1";
        checkBox1.Size = new System.Drawing.Size(48, 16);
        checkBox1.TabIndex = 3;
        checkBox1.Text = "启用";
        checkBox1.UseVisualStyleBackColor = true;
        // 
        // label1
        // 
        label1.AutoSize = true;
        label1.Location = new System.Drawing.Point(15, 20);
        label1.Name = "label1";
        label1.Size = new System.Drawing.Size(53, 12);
        label1.TabIndex = 2;
        label1.Text = "图像存储";
        // 
        // button6
        // 
        button6.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
        button6.Location = new System.Drawing.Point(348, 41);
        button6.Name = "button6";
        button6.Size = new System.Drawing.Size(41, 23);
        button6.TabIndex = 1;
        button6.Text = "...";
        button6.UseVisualStyleBackColor = true;
        button6.Click += Button6_Click;
        // 
        // textBox1
        // 
        textBox1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        textBox1.Location = new System.Drawing.Point(17, 41);
        textBox1.Name = "textBox1";
        textBox1.Size = new System.Drawing.Size(325, 21);
        textBox1.TabIndex = 0;
        // 
        // tabPage3
        // 
        tabPage3.Controls.Add(dataGridView1);
        tabPage3.Controls.Add(button9);
        tabPage3.Controls.Add(button8);
        tabPage3.Location = new System.Drawing.Point(4, 22);
        tabPage3.Name = "tabPage3";
        tabPage3.Padding = new System.Windows.Forms.Padding(3);
        tabPage3.Size = new System.Drawing.Size(400, 693);
        tabPage3.TabIndex = 2;
        tabPage3.Text = "反校验";
        tabPage3.UseVisualStyleBackColor = true;
        // 
        // dataGridView1
        // 
        dataGridView1.AllowUserToAddRows = false;
        dataGridView1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        dataGridView1.Location = new System.Drawing.Point(7, 60);
        dataGridView1.Name = "dataGridView1";
        dataGridView1.RowTemplate.Height = 23;
        dataGridView1.Size = new System.Drawing.Size(388, 1011);
        dataGridView1.TabIndex = 24;
        // 
        // button9
        // 
        button9.Location = new System.Drawing.Point(131, 15);
        button9.Name = "button9";
        button9.Size = new System.Drawing.Size(108, 39);
        button9.TabIndex = 23;
        button9.Text = "反校验（光谱）";
        button9.UseVisualStyleBackColor = true;
        button9.Click += Button9_Click;
        // 
        // button8
        // 
        button8.ContextMenuStrip = contextMenuStrip2;
        button8.Location = new System.Drawing.Point(17, 15);
        button8.Name = "button8";
        button8.Size = new System.Drawing.Size(108, 39);
        button8.TabIndex = 23;
        button8.Text = "反校验";
        button8.UseVisualStyleBackColor = true;
        button8.Click += Button8_Click;
        // 
        // button4
        // 
        button4.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
        button4.Location = new System.Drawing.Point(304, 737);
        button4.Name = "button4";
        button4.Size = new System.Drawing.Size(100, 40);
        button4.TabIndex = 74;
        button4.Text = "取消";
        button4.UseVisualStyleBackColor = true;
        button4.Click += Button4_Click;
        // 
        // button3
        // 
        button3.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
        button3.Location = new System.Drawing.Point(198, 737);
        button3.Name = "button3";
        button3.Size = new System.Drawing.Size(100, 40);
        button3.TabIndex = 73;
        button3.Text = "保存";
        button3.UseVisualStyleBackColor = true;
        button3.Click += Button3_Click;
        // 
        // contextMenuStrip1
        // 
        contextMenuStrip1.Name = "contextMenuStrip1";
        contextMenuStrip1.Size = new System.Drawing.Size(61, 4);
        // 
        // FormDarkenRatio
        // 
        AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
        AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        ClientSize = new System.Drawing.Size(1275, 789);
        Name = "FormDarkenRatio";
        Text = "暗角标定";
        WindowState = System.Windows.Forms.FormWindowState.Maximized;
        Controls.SetChildIndex(splitContainer1, 0);
        splitContainer1.Panel2.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)splitContainer1).EndInit();
        splitContainer1.ResumeLayout(false);
        tabControl1.ResumeLayout(false);
        tabPage1.ResumeLayout(false);
        tabPage1.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)numericUpDown1).EndInit();
        contextMenuStrip2.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)treeListView1).EndInit();
        tabPage2.ResumeLayout(false);
        tabPage2.PerformLayout();
        tabPage3.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)dataGridView1).EndInit();
        ResumeLayout(false);
    }

    private System.Windows.Forms.Button button10;
    #endregion
}
