/*
 * Hardware settings dialog: a PropertyGrid edits a JSON clone of the app's AppConfig. Apply copies
 * the clone back into the live object, saves it and closes the dialog with OK.
 */
using System.Drawing;
using System.Windows.Forms;
using SysaLix.Cocoa.Utility;

namespace KeyboardBacklight
{
    /// <summary>
    /// Edits a copy of the app's settings; OK copies them back and saves them.
    /// </summary>
    class FormHardwareConfig : Form
    {
        private readonly KeyboardBacklightApp _app;
        private readonly AppConfig _copy;

        public FormHardwareConfig(KeyboardBacklightApp app)
        {
            _app = app;
            // Edits go to the clone, so closing without OK leaves the live settings unchanged.
            _copy = app.AppConfig.JsonClone();
            Text = "硬件配置";
            Size = new Size(480, 560);
            var grid = new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = _copy };
            var ok = new Button { Text = "确定", Dock = DockStyle.Bottom };
            ok.Click += (_, __) => Apply();
            Controls.Add(grid);
            Controls.Add(ok);
        }

        public AppConfig Config => _copy;

        public void Apply()
        {
            _app.AppConfig.JsonPopulateObjectFrom(_copy);
            _app.AppConfig.Save();
            DialogResult = DialogResult.OK;
        }
    }
}
