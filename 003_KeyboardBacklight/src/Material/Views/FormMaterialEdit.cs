using System.Drawing;
using System.Windows.Forms;

namespace KeyboardBacklight.Material.Views
{
    /// <summary>
    /// Edits a material's settings.
    /// </summary>
    internal class FormMaterialEdit : Form
    {
        private readonly KeyboardBacklightApp _app;

        public FormMaterialEdit(KeyboardBacklightApp app, BrightnessMaterial material)
        {
            _app = app;
            Material = material;
            Text = "物料编辑 - " + material.Name;
            Size = new Size(600, 700);
            var grid = new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = material };
            var ok = new Button { Text = "确定", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            Controls.Add(grid);
            Controls.Add(ok);
            AcceptButton = ok;
        }

        public BrightnessMaterial Material { get; }
    }
}
