/*
 * Shows the material held by the tray's DesignerContext: the picture of one layer with its regions
 * and frames painted over it, a layer selector and a table of region results. OnRebuild rebuilds
 * the canvas objects and the layer list, and ItemInspectionFinished only redraws. Both handlers go
 * through Ui, because those events may be raised off the UI thread. The layer selector writes
 * Context.DisplayIndex, and RenderToBitmap and the region table both read it. So the shown layer
 * lives in the shared context, not in this control.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;
using SysaLix.EasyCanvas;
using SysaLix.Imaging;
using SysaLix.Imaging.GDI;
using KeyboardBacklight.Material.Models;
using KeyboardBacklight.Material.Objects;

namespace KeyboardBacklight.Material.Views
{
    /// <summary>
    /// The main view of the loaded material and the last tray's results: the picture of the shown
    /// layer with the material's frames and their results, a layer selector and the region table.
    /// </summary>
    internal class MainDisplay : UserControl
    {
        private readonly KeyboardBacklightApp _app;
        private readonly TrayContext _trayContext;
        private readonly ComboBox _layers = new ComboBox { Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly PictureBox _picture = new PictureBox { Dock = DockStyle.Fill, SizeMode = PictureBoxSizeMode.Zoom, BackColor = Color.Black };
        private readonly ListView _regions = new ListView { Dock = DockStyle.Bottom, Height = 120, View = View.Details, FullRowSelect = true };
        /// <summary>
        /// Owned by this control: the objects are disposed on every Rebuild and in Dispose.
        /// </summary>
        private readonly List<RoiObject> _objects = new List<RoiObject>();

        public MainDisplay(KeyboardBacklightApp app, TrayContext trayContext)
        {
            _app = app;
            _trayContext = trayContext;
            foreach (var column in new[] { "分区", "MaxLv", "MinLv", "Uniformity" }) _regions.Columns.Add(column, 120);
            Controls.Add(_picture);
            Controls.Add(_regions);
            // The Fill picture is added first, so the bottom table and the top selector are docked
            // first and the picture takes the space between them.
            Controls.Add(_layers);
            _layers.SelectedIndexChanged += (_, __) =>
            {
                Context.DisplayIndex = _layers.SelectedIndex;
                RefreshView();
            };
            // Ui marshals these handlers to the control's thread when they arrive from another
            // one.
            _trayContext.OnRebuild += (_, __) => Ui(Rebuild);
            _app.ItemInspectionFinished += (_, __) => Ui(RefreshView);
            // When a material is already loaded, the view is built now; otherwise it waits for
            // OnRebuild.
            if (Context.Material != null) Rebuild();
        }

        DesignerContext Context => _trayContext.Context;

        void Ui(Action action)
        {
            // BeginInvoke queues the action without waiting for it. Without a handle, the action
            // runs directly on the calling thread.
            if (IsHandleCreated && InvokeRequired) BeginInvoke(action); else action();
        }

        /// <summary>
        /// A new material: one canvas object per frame, and the layer list.
        /// </summary>
        void Rebuild()
        {
            // Disposes the objects for the previous material before they are dropped.
            _objects.ForEach(d => d.Dispose());
            _objects.Clear();
            var material = Context.Material;
            // Objects are painted in list order, so glow frames, which are added last, are drawn
            // over masks, pins and spectrum frames.
            _objects.AddRange(material.MaskItems.SelectMany(d => d.GetRoiObjects()));
            _objects.AddRange(material.PinItems.SelectMany(d => d.GetRoiObjects(true)));
            _objects.AddRange(material.SpectrumRectItems.SelectMany(d => d.GetRoiObjects()));
            _objects.AddRange(Context.KeyItems.Select(d => new KeyItemContextObject(d)));
            // The Char glow type gets a character object, and every other type gets an indicator
            // object.
            _objects.AddRange(Context.GlowItems.Select(d => d.GlowItem.GlowType == GlowType.Char
                ? new CharGlowItemContextObject(d, true)
                : (RoiObject)new IndicatorGlowItemContextObject(d, true)));
            _layers.Items.Clear();
            // Each entry shows the layer's Light, with a suffix for disabled layers.
            _layers.Items.AddRange(Context.DetectItems.Select(d => (object)$"{d.Item.Light}{(d.Enabled ? "" : " (未启用)")}").ToArray());
            // Setting SelectedIndex fires the selector's handler, which writes DisplayIndex back
            // and redraws. Context.DisplayIndex must therefore be within the new list.
            if (_layers.Items.Count > 0) _layers.SelectedIndex = Context.DisplayIndex;
            RefreshView();
        }

        /// <summary>
        /// Draws the shown layer again and fills the region table from its results.
        /// </summary>
        void RefreshView()
        {
            var old = _picture.Image;
            _picture.Image = RenderToBitmap();
            // The old bitmap is disposed only after the picture box holds the new one.
            old?.Dispose();
            _regions.Items.Clear();
            var index = Context.DisplayIndex;
            foreach (var region in Context.RegionItems)
            {
                // Each row shows one region's result for the shown layer, so every region needs a
                // setting at DisplayIndex.
                var view = new RegionItemResultView(region, new[] { region.RegionSettings[index].Result });
                _regions.Items.Add(new ListViewItem(new[] { region.RegionItem.Name, view.MaxLv, view.MinLv, view.Uniformity }));
            }
        }

        /// <summary>
        /// The shown layer (DesignerContext.DisplayIndex) as a new bitmap in picture pixels: the Y
        /// plane of the tray's capture (of the material when the tray has none), the regions, and
        /// every frame painted by its canvas object with its result.
        /// </summary>
        public Bitmap RenderToBitmap()
        {
            var index = Context.DisplayIndex;
            // The tray's capture of the layer comes first, and the material's own picture of that
            // layer is the fallback. A missing or disposed plane counts as absent.
            var image = GetImage(_trayContext.TrayItem?.LayerItems.ElementAtOrDefault(index)?.ImagePack?.Y)
                ?? GetImage(Context.DetectItems.ElementAtOrDefault(index)?.Item.ImagePack?.Y);
            // With no picture at all, the frames are drawn on a black 640×480 canvas.
            var bitmap = new Bitmap(image?.Width ?? 640, image?.Height ?? 480, PixelFormat.Format24bppRgb);
            using (var g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.Black);
                if (image != null)
                {
                    // Disposes the temporary bitmap that GetImage made, once it has been drawn.
                    using (image)
                    using (var attributes = new ImageAttributes())
                    {
                        // The eye mode brightens the picture so that 30% of full scale is white.
                        var gain = Context.Material?.EnhanceBrightness == true ? 1 / 0.3f : 1f;
                        // The matrix starts as the identity, and only R, G and B are scaled. With
                        // gain 1/0.3 ≈ 3.33, a value of 77 of 255 becomes about 255, and brighter
                        // values clip to white.
                        attributes.SetColorMatrix(new ColorMatrix { Matrix00 = gain, Matrix11 = gain, Matrix22 = gain });
                        g.DrawImage(image, new Rectangle(0, 0, image.Width, image.Height), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, attributes);
                    }
                }
                using (var pen = new Pen(Color.DeepSkyBlue, 2))
                using (var font = new Font(FontFamily.GenericSansSerif, 16, GraphicsUnit.Pixel))
                {
                    // Polygons with fewer than three points are skipped, since they enclose no
                    // area; every drawn region has a first point for its label.
                    foreach (var region in Context.RegionItems.Where(d => d.RegionItem.PolygonData.Count > 2))
                    {
                        var points = region.RegionItem.PolygonData.ToArray();
                        var result = region.RegionSettings.ElementAtOrDefault(index)?.Result;
                        // Green means passed, red means failed, and blue means there is no result
                        // yet for this layer.
                        pen.Color = result?.HasResult == true ? (result.IsPassed ? Color.LightGreen : Color.Red) : Color.DeepSkyBlue;
                        g.DrawPolygon(pen, points);
                        using (var brush = new SolidBrush(pen.Color)) g.DrawString(region.RegionItem.Name, font, brush, points[0]);
                    }
                }
                // The canvas objects paint after the regions, so frames and their results appear
                // on top.
                var paint = new PaintContext { Graphics = g };
                foreach (var item in _objects) item.Paint(paint);
            }
            return bitmap;
        }

        static Bitmap GetImage(IBitmapData data)
        {
            // Returns null for missing or disposed data, which lets the caller fall back to the
            // next source.
            return data == null || data.IsDisposed ? null : data.ToBitmap();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Releases the canvas objects and the last rendered bitmap along with the control.
                _objects.ForEach(d => d.Dispose());
                _picture.Image?.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
