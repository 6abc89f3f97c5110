/*
 * Wraps a PinItem as a rectangle canvas object with a DodgerBlue stroke, keeps the item so GetData
 * returns it, and passes the optional flag to the base Disable property.
 */
using System.Drawing;
using KeyboardBacklight.Framework.Visual;

namespace KeyboardBacklight.Material.Objects
{
    /// <summary>
    /// Frame for a locating hole.
    /// </summary>
    internal class PinItemObject : RectVisualObject, IItemObject<PinItem>
    {
        public PinItem DataItem { get; }

        public object GetData()
        {
            return DataItem;
        }

        public PinItemObject(PinItem dataItem, bool disabled = false) : base(dataItem)
        {
            DataItem = dataItem;
            Style.Stroke.Color = Color.DodgerBlue;
            Disable = disabled;
        }
    }
}
