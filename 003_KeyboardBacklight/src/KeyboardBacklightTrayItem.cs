/*
 * Creates one tray layer item per layer, numbered from zero, and releases them after the base item
 * when disposed; serial number, tray index and single-run flag are plain settable properties.
 */
using SysaLix.Cocoa.SDK;
using SysaLix.Cocoa.Utility;

namespace KeyboardBacklight
{
    public class KeyboardBacklightTrayItem : TrayItem
    {
        public KeyboardBacklightTrayItem(int layers, bool localMode) : base(localMode)
        {
            // A negative layer count throws here; zero gives an empty array.
            LayerItems = new TrayLayerItem[layers];
            for (int i = 0; i < LayerItems.Length; i++)
            {
                LayerItems[i] = new TrayLayerItem(i);
            }
        }

        public TrayLayerItem[] LayerItems { get; }

        public string SerialNumber { get; set; }

        public int TrayIndex { get; set; }

        public bool SingleRun { get; set; }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // The null-conditional call skips disposal when the array is absent.
            LayerItems?.DisposeAll();
        }
    }
}
