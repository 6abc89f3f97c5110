/*
 * A dialog that edits the BrightnessMaterial it is given, in place: the property grids and
 * controls write straight into the material and its DetectItems, so there is no copy to commit and
 * the OK button only closes the dialog. The layer tab's combo box picks an entry of
 * Material.DetectItems, and Layer follows that choice. Capture, LoadImages and GetSpectrum each
 * read and replace data on the current Layer. The item tab lists the glow items and then the
 * region items, and FillItems rebuilds that list after every add, remove or property edit.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SysaLix.Cocoa.WindowsForms;
using SysaLix.Imaging.Files;
using KeyboardBacklight.Modules;

namespace KeyboardBacklight.Material.Views
{
    /// <summary>
    /// Edits a material: its settings, each layer (enabled, exposure, picture, spectrum, limits)
    /// and its glow frames and regions.
    /// </summary>
    internal class FormMaterialEdit : Form
    {
        private readonly KeyboardBacklightApp _app;
        /// <summary>
        /// Holds each DetectItem's Light in DetectItems order, so its SelectedIndex is also the
        /// index into DetectItems that Layer uses.
        /// </summary>
        private readonly ComboBox _layer = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 120 };
        private readonly CheckBox _enabled = new CheckBox { Text = "启用", AutoSize = true };
        /// <summary>
        /// Minimum keeps the NumericUpDown default of 0, which is why the layer's exposure is
        /// clamped with Math.Max before it is shown.
        /// </summary>
        private readonly NumericUpDown _exposure = new NumericUpDown { Maximum = 10000000, Width = 90 };
        private readonly PropertyGrid _layerGrid = new PropertyGrid { Dock = DockStyle.Fill };
        private readonly ListBox _items = new ListBox { Dock = DockStyle.Left, Width = 200 };
        private readonly PropertyGrid _itemGrid = new PropertyGrid { Dock = DockStyle.Fill };

        public FormMaterialEdit(KeyboardBacklightApp app, BrightnessMaterial material)
        {
            _app = app;
            Material = material;
            Text = "物料编辑 - " + material.Name;
            Size = new Size(800, 700);
            var tabs = new TabControl { Dock = DockStyle.Fill };

            var general = new TabPage("物料");
            general.Controls.Add(new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = material });
            tabs.TabPages.Add(general);

            var layers = new TabPage("检测层");
            var layerBar = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 34 };
            layerBar.Controls.AddRange(new Control[]
            {
                _layer, _enabled, new Label { Text = "曝光", AutoSize = true, Padding = new Padding(0, 6, 0, 0) }, _exposure,
                Button("采集图像", Capture), Button("加载图像", LoadImages), Button("采集光谱", GetSpectrum)
            });
            layers.Controls.Add(_layerGrid);
            // The Fill grid is added before the Top bar so that the bar is docked first and the
            // grid takes only the space left below it.
            layers.Controls.Add(layerBar);
            tabs.TabPages.Add(layers);
            // The material needs at least one detect item, because setting SelectedIndex to 0
            // further down throws on an empty list.
            _layer.Items.AddRange(material.DetectItems.Select(d => (object)d.Light).ToArray());
            // Loads the controls from the newly picked layer. Setting _enabled and _exposure fires
            // their own handlers, which write the same values back to Layer. A negative exposure
            // is shown as 0 and is therefore stored back as 0.
            _layer.SelectedIndexChanged += (_, __) =>
            {
                _enabled.Checked = Layer.Enabled;
                _exposure.Value = Math.Max(0, Layer.Exposure);
                _layerGrid.SelectedObject = Layer;
            };
            _enabled.CheckedChanged += (_, __) => Layer.Enabled = _enabled.Checked;
            _exposure.ValueChanged += (_, __) => Layer.Exposure = (int)_exposure.Value;
            // Runs after all three handlers are attached, so the first layer fills the checkbox,
            // the exposure box and the grid.
            _layer.SelectedIndex = 0;

            var items = new TabPage("检测项");
            var itemBar = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 34 };
            itemBar.Controls.AddRange(new Control[] { Button("添加发光区", AddGlow), Button("添加分区", AddRegion), Button("删除", RemoveItem) });
            items.Controls.Add(_itemGrid);
            // The list docks Left and the bar docks Top, and both are added after the Fill grid.
            // The bar spans the top, the list sits below it on the left, and the grid fills the
            // rest.
            items.Controls.Add(_items);
            items.Controls.Add(itemBar);
            tabs.TabPages.Add(items);
            _items.DisplayMember = "Name";
            _items.SelectedIndexChanged += (_, __) => _itemGrid.SelectedObject = _items.SelectedItem;
            // Rebuilds the list after an edit so that a renamed item shows its new name, then
            // selects the same object again by reference.
            _itemGrid.PropertyValueChanged += (_, __) =>
            {
                var selected = _items.SelectedItem;
                FillItems();
                _items.SelectedItem = selected;
            };
            FillItems();

            // DialogResult.OK lets a caller of ShowDialog see how the dialog was closed; the edits
            // are already in the material either way.
            var ok = new Button { Text = "确定", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            Controls.Add(tabs);
            Controls.Add(ok);
            AcceptButton = ok;
        }

        public BrightnessMaterial Material { get; }

        /// <summary>
        /// The layer being edited.
        /// </summary>
        public DetectItem Layer => Material.DetectItems[_layer.SelectedIndex];

        public ComboBox LayerBox => _layer;

        public ListBox ItemBox => _items;

        /// <summary>
        /// Wraps a parameterless action as a Click handler, so each toolbar button is one line in
        /// the constructor.
        /// </summary>
        static Button Button(string text, Action action)
        {
            var button = new Button { Text = text, AutoSize = true };
            button.Click += (_, __) => action();
            return button;
        }

        void FillItems()
        {
            _items.Items.Clear();
            // Cast<object> lets the glow list and the region list, which have different item
            // types, be joined by Concat; the glows come first.
            _items.Items.AddRange(Material.GlowItems.Cast<object>().Concat(Material.RegionItems).ToArray());
        }

        void Alert(SysaLix.Common.IActionResult result)
        {
            // Only failures are shown, titled with the form's caption; a success passes silently.
            if (!result.Success) DialogHelper.Alert(result.Message, Text);
        }

        /// <summary>
        /// Lights the layer's light (when the material names a keyboard light) and takes the
        /// layer's picture with its exposure and spectrum.
        /// </summary>
        public void Capture()
        {
            // A blank KeyboardLightCtrl, or a name for which GetKeyboardLight returns null, leaves
            // light null, and the capture then goes ahead without lighting anything.
            var light = string.IsNullOrWhiteSpace(Material.KeyboardLightCtrl) ? null : _app.GetKeyboardLight(Material.KeyboardLightCtrl);
            if (light != null)
            {
                var lit = light.SetLight(0, Layer.Light, KeyboardLightEnv.Inspection, "");
                if (!lit.Success)
                {
                    Alert(lit);
                    return;
                }
            }
            // Takes the picture with the layer's exposure and spectrum wave data.
            var result = _app.FetchImagePack(Layer.Exposure, Layer.SpectrumWaveData);
            Alert(result);
            if (!result.Success) return;
            // The old pack is disposed only after a successful fetch; on failure the layer keeps
            // its previous pack.
            Layer.ImagePack?.Dispose();
            Layer.ImagePack = result.Data;
        }

        /// <summary>
        /// Loads the layer's saved planes {index}_R/G/B/Y.raw from a folder.
        /// </summary>
        public void LoadImages()
        {
            // Cancelling the folder dialog leaves the layer unchanged.
            if (!DialogHelper.SelectFolderDialog(this, out var folder)) return;
            try
            {
                // For example, Layer.Index 2 reads 2_R.raw, 2_G.raw, 2_B.raw and 2_Y.raw. The
                // layer's pack is replaced only after all four files have loaded, so a failed load
                // keeps the previous pack.
                var pack = new ImagePack();
                pack.R = FileHelper.LoadLORVILORRawFile(Path.Combine(folder, $"{Layer.Index}_R.raw"));
                pack.G = FileHelper.LoadLORVILORRawFile(Path.Combine(folder, $"{Layer.Index}_G.raw"));
                pack.B = FileHelper.LoadLORVILORRawFile(Path.Combine(folder, $"{Layer.Index}_B.raw"));
                pack.Y = FileHelper.LoadLORVILORRawFile(Path.Combine(folder, $"{Layer.Index}_Y.raw"));
                Layer.ImagePack?.Dispose();
                Layer.ImagePack = pack;
            }
            catch (Exception ex)
            {
                DialogHelper.Alert("加载图片出错：" + ex.Message, Text);
            }
        }

        /// <summary>
        /// Takes the layer's spectrum in the spectrometer's window (from a spectrum file when offline).
        /// </summary>
        public void GetSpectrum()
        {
            // Asks for the offline or the online spectrum service, depending on the host's offline
            // flag.
            var service = _app.GetSpectrumService(_app.Host.IsOffline);
            if (!service.Success)
            {
                Alert(service);
                return;
            }
            // Seeds the window with the layer's current spectrum exposure, black level and wave
            // data.
            var result = service.Data.ShowGetValueWindow(new SpectrumData
            {
                Exposure = Layer.SpectrumExposure,
                BlackLevel = Layer.SpectrumBlackLevel,
                WaveData = Layer.SpectrumWaveData
            });
            // A failed or empty result leaves the layer unchanged. Otherwise all three values are
            // replaced together.
            if (!result.Success || result.Data == null) return;
            Layer.SpectrumExposure = result.Data.Exposure;
            Layer.SpectrumBlackLevel = result.Data.BlackLevel;
            Layer.SpectrumWaveData = result.Data.WaveData;
        }

        /// <summary>
        /// A new key glow frame in the middle of the first picture.
        /// </summary>
        public void AddGlow()
        {
            // Uses the first layer in DetectItems order that has a Y plane, which need not be the
            // layer selected on the layer tab.
            var y = Material.DetectItems.Select(d => d.ImagePack?.Y).FirstOrDefault(d => d != null);
            var glow = new GlowItem
            {
                Id = Guid.NewGuid(),
                Name = Material.AutoGenName ? $"Key{Material.GlowItems.Count + 1}" : null,
                Center = new PointF((y?.Width ?? 100) / 2f, (y?.Height ?? 100) / 2f),
                Width = 50,
                Height = 50
            };
            Material.GlowItems.Add(glow);
            FillItems();
            // Selecting the new item fires SelectedIndexChanged, which shows it in the property
            // grid.
            _items.SelectedItem = glow;
        }

        /// <summary>
        /// A new region covering the whole first picture.
        /// </summary>
        public void AddRegion()
        {
            var y = Material.DetectItems.Select(d => d.ImagePack?.Y).FirstOrDefault(d => d != null);
            // With no picture the region falls back to a 100×100 square.
            float w = y?.Width ?? 100, h = y?.Height ?? 100;
            // The corners run (0,0), (w,0), (w,h), (0,h), so the polygon outlines the whole
            // picture.
            var region = new RegionItem(new[] { new PointF(0, 0), new PointF(w, 0), new PointF(w, h), new PointF(0, h) })
            {
                Id = Guid.NewGuid(),
                Name = $"分区{Material.RegionItems.Count + 1}"
            };
            Material.RegionItems.Add(region);
            FillItems();
            _items.SelectedItem = region;
        }

        public void RemoveItem()
        {
            // At most one of the two checks matches. With nothing selected, no item is removed and
            // the list is only refilled.
            if (_items.SelectedItem is GlowItem glow) Material.GlowItems.Remove(glow);
            if (_items.SelectedItem is RegionItem region) Material.RegionItems.Remove(region);
            FillItems();
        }
    }
}
