using SysaLix.Cocoa.Vision;
using SysaLix.EasyCanvas;
using SysaLix.EasyCanvas.Objects;

namespace KeyboardBacklight.Framework.Visual
{
    /// <summary>
    /// Canvas frame of a rectangle item: it follows the item's centre and size on every paint.
    /// </summary>
    public class RectVisualObject : RectObject
    {
        public IRectData RectData { get; }

        public RectVisualObject(IRectData rectData)
        {
            RectData = rectData;
            UpdateFromData();
        }

        private void UpdateFromData()
        {
            Location = RectData.Center;
            Width = RectData.Width;
            Height = RectData.Height;
        }

        public override void Paint(PaintContext e)
        {
            UpdateFromData();
            base.Paint(e);
        }
    }

    /// <summary>
    /// A canvas object that stands for one data item.
    /// </summary>
    public interface IItemObject<out T>
    {
        T DataItem { get; }
        object GetData();
    }
}
