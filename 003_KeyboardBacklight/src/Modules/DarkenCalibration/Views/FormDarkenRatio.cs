/*
 * Runs dark-corner calibration for each light source through a view model, and shows its context
 * as a three-level tree of positions, lights and channels. ROI objects are drawn on a canvas and
 * read from the shared DisplaySetting. The light, channel and font-size controls change that
 * setting and invalidate the canvas, so the ROI objects are redrawn with the new values. Button
 * handlers disable their button, await the view model's background task, report failures in a
 * message box, and re-enable the button in finally. Config values are loaded in the constructor
 * and written back only by Save. Offline validation results are summarized into a BindingList
 * shown in the grid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using BrightIdeasSoftware;
using KeyboardBacklight.Modules.DarkenCalibration.Contexts;
using KeyboardBacklight.Modules.DarkenCalibration.ViewModel;
using KeyboardBacklight.Modules.DarkenCorrect.Common;
using SysaLix.Cocoa.WindowsForms;
using SysaLix.Common;
using SysaLix.EasyCanvas;

namespace KeyboardBacklight.Modules.DarkenCalibration.Views;

public partial class FormDarkenRatio : FormBase
{
    private readonly KeyboardBacklight.Modules.DarkenCorrect.Common.CalibrationData _data;
    private readonly KeyboardBacklight.Modules.DarkenCalibration.Contexts.DarkenCalibrationContext _context;
    private readonly ConfigData _configData;
    private readonly KeyboardBacklight.Modules.DarkenCalibration.ViewModel.DarkenRatioViewModel _viewModel;
    /// <summary>
    /// Shared by reference with the ROI objects built in InitCanvas, so changing a field and
    /// invalidating the canvas redraws with the new value.
    /// </summary>
    private readonly DisplaySetting _setting = new DisplaySetting();
    /// <summary>
    /// Assigned only in InitCanvas; the combo box and numeric handlers dereference it, so they rely
    /// on InitCanvas having run before the user changes those controls.
    /// </summary>
    private Canvas _canvas;

    public FormDarkenRatio(ConfigData configData, DarkenRatioViewModel viewModel) : base(viewModel.Camera)
    {
        InitializeComponent();
        this._configData = configData;
        _viewModel = viewModel;
        _data = viewModel.Data;
        _context = viewModel.Context;
        // Must follow the _context assignment, because the tree takes _context.Items as its roots.
        InitTreeListView();

        // Each menu item carries its light data in Tag, which is how Button_Click recovers the
        // light index.
        foreach (var light in _data.LightData)
        {
            var button = new ToolStripButton(light.Name);
            button.Tag = light;
            button.Click += Button_Click;
            contextMenuStrip1.Items.Add(button);
        }

        _viewModel.DataUpdated += OnViewModelDataUpdated;
        // The default is written into configData itself, not just into the text box.
        if (string.IsNullOrWhiteSpace(configData.SaveDarkenImageFolder))
        {
            configData.SaveDarkenImageFolder = @"Data\Calibration\Darken";
        }

        textBox1.Text = configData.SaveDarkenImageFolder;
        checkBox1.Checked = configData.EnableSaveDarkenImageFolder;
        // NumericUpDown throws ArgumentOutOfRangeException if FontSize falls outside the Minimum 1
        // to Maximum 200 range set in the designer.
        numericUpDown1.Value = configData.FontSize;

        comboBox1.DropDownStyle = ComboBoxStyle.DropDownList;
        foreach (var d in _data.LightData)
        {
            comboBox1.Items.Add(d.Name);
        }

        // Throws if LightData is empty. It runs before the handler is attached, so the initial
        // selection does not invalidate a canvas that is still null.
        comboBox1.SelectedIndex = 0;
        comboBox1.SelectedIndexChanged += (sender, args) =>
        {
            _setting.LightIndex = comboBox1.SelectedIndex;
            _canvas.Invalidate();
        };

        // Indexes 0 to 3 match the four channel slots that the validation handlers read with z
        // from 0 to 3.
        comboBox2.DropDownStyle = ComboBoxStyle.DropDownList;
        comboBox2.Items.Add("R");
        comboBox2.Items.Add("G");
        comboBox2.Items.Add("B");
        comboBox2.Items.Add("Y");

        comboBox2.SelectedIndex = 0;
        comboBox2.SelectedIndexChanged += (sender, args) =>
        {
            _setting.Channel = comboBox2.SelectedIndex;
            _canvas.Invalidate();
        };

        _setting.FontSize = (float)numericUpDown1.Value;
        numericUpDown1.ValueChanged += (sender, args) =>
        {
            _setting.FontSize = (float)numericUpDown1.Value;
            _canvas.Invalidate();
        };

        // Because _list is a BindingList, the validation handlers' Clear and Add calls refresh the
        // grid without rebinding.
        dataGridView1.DataSource = _list;
    }

    /// <summary>
    /// Replaces the designer's columns with three columns. Each aspect getter switches on the row
    /// type: position rows are DarkenContextItem, light rows are DarkenContextLightItem, and
    /// channel leaves are DarkenContextChannelItem. Any other type shows an empty cell.
    /// </summary>
    private void InitTreeListView()
    {
        treeListView1.TreeColumnRenderer.LinePen.Color = Color.Gray;
        treeListView1.Columns.Clear();
        {
            var column = new OLVColumn("位置/光源", "项目");
            column.AspectGetter = rowObject =>
            {
                if (rowObject is KeyboardBacklight.Modules.DarkenCalibration.Contexts.DarkenContextItem item) return item.PositionName ?? "";
                if (rowObject is KeyboardBacklight.Modules.DarkenCalibration.Contexts.DarkenContextLightItem lightItem) return lightItem.LightData.Name ?? "";
                if (rowObject is KeyboardBacklight.Modules.DarkenCalibration.Contexts.DarkenContextChannelItem channelItem) return $"{channelItem.Channel}";
                return "";
            };
            column.Width = 85;
            treeListView1.Columns.Add(column);
        }
        {
            var column = new OLVColumn("亮度", "亮度");
            column.TextAlign = HorizontalAlignment.Right;
            column.AspectGetter = rowObject =>
            {
                // One decimal place, so a PixelValue of 123.46 shows as "123.5".
                if (rowObject is KeyboardBacklight.Modules.DarkenCalibration.Contexts.DarkenContextChannelItem channelItem) return $"{channelItem.PixelValue:f1}";
                return "";
            };
            column.Width = 60;
            treeListView1.Columns.Add(column);
        }
        {
            var column = new OLVColumn("状态", "状态");
            column.AspectGetter = rowObject =>
            {
                if (rowObject is KeyboardBacklight.Modules.DarkenCalibration.Contexts.DarkenContextItem item) return item.StatusText ?? "";
                if (rowObject is KeyboardBacklight.Modules.DarkenCalibration.Contexts.DarkenContextChannelItem channelItem) return channelItem.StatusText ?? "";
                return "";
            };

            column.TextAlign = HorizontalAlignment.Center;
            column.FillsFreeSpace = true;
            treeListView1.Columns.Add(column);
        }

        // Channels are leaves. ChildrenGetter throws for anything other than positions and lights,
        // so this getter must return false for every model that ChildrenGetter cannot expand.
        treeListView1.CanExpandGetter = model =>
        {
            if (model is KeyboardBacklight.Modules.DarkenCalibration.Contexts.DarkenContextItem { LightItems.Length: > 0 })
                return true;
            if (model is KeyboardBacklight.Modules.DarkenCalibration.Contexts.DarkenContextLightItem)
                return true;
            return false;
        };
        treeListView1.ChildrenGetter = model =>
        {
            if (model is KeyboardBacklight.Modules.DarkenCalibration.Contexts.DarkenContextItem item) return item.LightItems;
            if (model is KeyboardBacklight.Modules.DarkenCalibration.Contexts.DarkenContextLightItem lightItem) return lightItem.Channels;
            throw new InvalidOperationException("ChildrenGetter Not Matched");
        };
        // Roots are set once. Later data changes only repaint through OnViewModelDataUpdated and
        // do not rebuild the tree.
        treeListView1.Roots = _context.Items;
        treeListView1.ExpandAll();
    }

    private void OnViewModelDataUpdated(object sender, EventArgs e)
    {
        // BeginInvoke queues the repaint onto the UI thread, so the view model can raise
        // DataUpdated from any thread without touching controls directly.
        BeginInvoke(new Action(() =>
        {
            treeListView1.Invalidate();
        }));
    }

    /// <summary>
    /// Handles the light menu items built in the constructor. It disables button2, the button that
    /// opens the menu, rather than the sender while SetLight runs. Senders whose Tag is not a
    /// StandardLightData are ignored.
    /// </summary>
    private async void Button_Click(object sender, EventArgs e)
    {
        Button ctrl = button2;
        if (sender is ToolStripButton { Tag: KeyboardBacklight.Modules.DarkenCorrect.StandardLightData data })
        {
            ctrl.Enabled = false;
            try
            {
                var result = await _viewModel.SetLight(data.Index);
                if (!result.Success)
                {
                    MessageBox.Show("光源切换失败");
                }
            }
            finally
            {
                ctrl.Enabled = true;
            }
        }
    }

    protected override void InitCanvas(Canvas canvas)
    {
        _canvas = canvas;
        // The ROI objects go on layer 0 and all read the same _setting instance.
        _canvas.Layers[0].Objects.AddRange(_context.GetRoiObjects(_setting));
    }

    protected override void OnShown(EventArgs e)
    {
        base.OnShown(e);
        // Fits the view to a rectangle that starts at the origin and has the calibration image's
        // size.
        _canvas.ViewPort.FitContentView(new RectangleF(new PointF(), _data.ImageSize));
    }

    private async void Button5_Click(object sender, EventArgs e)
    {
        button5.Enabled = false;
        try
        {
            // Preview is stopped before detection starts.
            await this.StopPreview();

            // Reads the folder and enable flag from _configData, not from the text box and
            // checkbox. Edits on the settings tab take effect only after Save.
            _viewModel.EnableSaveImage = _configData.EnableSaveDarkenImageFolder;
            _viewModel.SavePath = _configData.SaveDarkenImageFolder;

            var r1 = _viewModel.StartDetect();
            if (!r1.Success)
            {
                MessageBox.Show(r1.Message);
            }

            // The task is awaited even when StartDetect reports failure. The task's own result
            // decides between the error message and the completion message.
            ActionResult r2 = await _viewModel.GetTask();
            if (!r2.Success)
            {
                MessageBox.Show(r2.Message);
                return;
            }

            MessageBox.Show("完成");
        }
        finally
        {
            button5.Enabled = true;
        }
    }

    private void Button1_Click(object sender, EventArgs e)
    {
        _viewModel.ClearAll();
    }

    private void Button3_Click(object sender, EventArgs e)
    {
        // Copies the settings-tab controls into the config before SaveData, then closes the form
        // with an OK result.
        this._configData.SaveDarkenImageFolder = textBox1.Text;
        this._configData.EnableSaveDarkenImageFolder = checkBox1.Checked;
        this._configData.FontSize = (int)numericUpDown1.Value;
        _viewModel.SaveData();
        DialogResult = DialogResult.OK;
        Close();
    }

    private void Button4_Click(object sender, EventArgs e)
    {
        DialogResult = DialogResult.Cancel;
        Close();
    }

    private void Button2_Click(object sender, EventArgs e)
    {
        // Opens the light menu just below button2's bottom edge.
        contextMenuStrip1.Show(button2, new Point(0, button2.Height));
    }

    private void Button6_Click(object sender, EventArgs e)
    {
        using FolderBrowserDialog dialog = new FolderBrowserDialog();
        // Only the text box is changed here; the config is updated from it on Save.
        dialog.SelectedPath = Environment.CurrentDirectory;
        if (dialog.ShowDialog() == DialogResult.OK)
        {
            textBox1.Text = dialog.SelectedPath;
        }
    }

    /// <summary>
    /// Runs detection on images from the saved folder without stopping preview. It disables
    /// button5, the same button the live detection uses, rather than the menu item.
    /// </summary>
    private async void 导入离线图像ToolStripMenuItem_Click(object sender, EventArgs e)
    {
        button5.Enabled = false;
        try
        {
            var r1 = _viewModel.StartDetectOffline(_configData.SaveDarkenImageFolder);
            if (!r1.Success)
            {
                MessageBox.Show(r1.Message);
            }

            ActionResult r2 = await _viewModel.GetTask();
            if (!r2.Success)
            {
                MessageBox.Show(r2.Message);
                return;
            }

            MessageBox.Show("完成");
        }
        finally
        {
            button5.Enabled = true;
        }
    }

    private async void Button7_Click(object sender, EventArgs e)
    {
        try
        {
            // If Control is held when the button is clicked, the method returns at once; finally
            // still runs and re-enables the button.
            if (ModifierKeys == Keys.Control) return;
            button7.Enabled = false;

            await this.StopPreview();

            var result = await _viewModel.StatCalc();
            if (!result.Success)
            {
                MessageBox.Show(result.Message);
                return;
            }

            MessageBox.Show("完成");
        }
        finally
        {
            button7.Enabled = true;
        }
    }

    private async void Button8_Click(object sender, EventArgs e)
    {
        try
        {
            button8.Enabled = false;

            // false selects the non-spectral validation; Button9_Click passes true and is
            // otherwise identical.
            var r1 = _viewModel.StartValidateOffline(_configData.SaveDarkenImageFolder, false);
            if (!r1.Success)
            {
                MessageBox.Show(r1.Message);
            }

            ActionResult r2 = await _viewModel.GetTask();
            if (!r2.Success)
            {
                MessageBox.Show(r2.Message);
                return;
            }

            _list.Clear();

            foreach (var light in _data.LightData)
            {
                for (int z = 0; z < 4; z++)
                {
                    // Gathers one channel's ValidatedPixelValue across every position, with
                    // LightItems indexed by light.Index. Each light item needs at least four
                    // channels. Max, Min and Average throw if there are no positions.
                    var values = _viewModel.Context.Items.Select(d => d.LightItems[light.Index].Channels[z].ValidatedPixelValue).ToArray();
                    var item = new ValidateItem
                    {
                        Light = $"{light.WaveLength} nm",
                        Channel = $"{(Channel)z}",
                        Max = values.Max(),
                        Min = values.Min(),
                        Avg = values.Average()
                    };
                    // Spread relative to the mean: Max 110, Min 90 and Avg 100 give 20/100 = 0.2,
                    // shown as "20.00%".
                    item.Stable = $"{(item.Max - item.Min) / item.Avg:P2}";
                    _list.Add(item);
                }
            }

            MessageBox.Show("完成");
        }
        finally
        {
            button8.Enabled = true;
        }
    }

    /// <summary>
    /// Rebuilt from scratch after each successful validation and bound to dataGridView1 in the
    /// constructor.
    /// </summary>
    private readonly BindingList<ValidateItem> _list = new();

    /// <summary>
    /// One grid row per light and channel. The grid builds its columns from these public
    /// properties.
    /// </summary>
    internal class ValidateItem
    {
        public string Light { get; set; }

        public string Channel { get; set; }

        public float Max { get; set; }

        public float Min { get; set; }

        public float Avg { get; set; }

        public string Stable { get; set; }
    }

    private async void Button9_Click(object sender, EventArgs e)
    {
        try
        {
            button9.Enabled = false;

            var r1 = _viewModel.StartValidateOffline(_configData.SaveDarkenImageFolder, true);
            if (!r1.Success)
            {
                MessageBox.Show(r1.Message);
            }

            ActionResult r2 = await _viewModel.GetTask();
            if (!r2.Success)
            {
                MessageBox.Show(r2.Message);
                return;
            }

            _list.Clear();

            foreach (var light in _data.LightData)
            {
                for (int z = 0; z < 4; z++)
                {
                    // Same summary as in Button8_Click, built from the spectral validation
                    // results.
                    var values = _viewModel.Context.Items.Select(d => d.LightItems[light.Index].Channels[z].ValidatedPixelValue).ToArray();
                    var item = new ValidateItem
                    {
                        Light = $"{light.WaveLength} nm",
                        Channel = $"{(Channel)z}",
                        Max = values.Max(),
                        Min = values.Min(),
                        Avg = values.Average()
                    };
                    item.Stable = $"{(item.Max - item.Min) / item.Avg:P2}";
                    _list.Add(item);
                }
            }

            MessageBox.Show("完成");
        }
        finally
        {
            button9.Enabled = true;
        }
    }

    private void button10_Click(object sender, EventArgs e)
    {
        // Returns without writing anything if the folder dialog is cancelled.
        if (!DialogHelper.SelectFolderDialog(this, out var folderPath))
        {
            return;
        }

        var sb = new StringBuilder();

        foreach (var light in _data.LightData)
        {
            // Exports channel indexes 0 to 2, so each light gets three files.
            for (int z = 0; z < 3; z++)
            {
                // The builder is reused across iterations, so it is cleared to keep each file to
                // one channel's rows.
                sb.Clear();
                var current = light.GetChannelData((Channel)z);
                foreach (var d in current.DarkenRatioDataList)
                {
                    // Each line is "X,Y,PixelValue" for one entry of the channel's
                    // DarkenRatioDataList.
                    sb.AppendLine($"{d.LightPosition.X},{d.LightPosition.Y},{d.PixelValue}");
                }

                // Named "{light.Name}_{channel}.txt" in the chosen folder.
                JsonHelper.SaveToTxtFile(sb, Path.Combine(folderPath, $"{light.Name}_{(Channel)z}.txt"));
            }
        }
    }
}
