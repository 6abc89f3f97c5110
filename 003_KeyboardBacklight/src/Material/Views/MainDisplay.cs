using System.Drawing;
using System.Windows.Forms;

namespace KeyboardBacklight.Material.Views
{
    /// <summary>
    /// The main view of the loaded material and the last tray's results.
    /// </summary>
    internal class MainDisplay : UserControl
    {
        private readonly KeyboardBacklightApp _app;
        private readonly TrayContext _trayContext;

        public MainDisplay(KeyboardBacklightApp app, TrayContext trayContext)
        {
            _app = app;
            _trayContext = trayContext;
        }

        /// <summary>
        /// The view as it is shown now, as a new bitmap.
        /// </summary>
        public Bitmap RenderToBitmap()
        {
            var bitmap = new Bitmap(System.Math.Max(1, Width), System.Math.Max(1, Height));
            DrawToBitmap(bitmap, new Rectangle(0, 0, bitmap.Width, bitmap.Height));
            return bitmap;
        }
    }
}
