/*
 * Draws a mask item as a rectangle with a dark gray outline and exposes the item as its data.
 */
using System.Drawing;
using KeyboardBacklight.Framework.Visual;
using KeyboardBacklight.Material.Models;

namespace KeyboardBacklight.Material.Objects
{
    internal class MaskItemObject : RectVisualObject, IItemObject<MaskItem>
    {
        public MaskItem DataItem { get; }

        public object GetData()
        {
            return DataItem;
        }

        public MaskItemObject(MaskItem dataItem) : base(dataItem)
        {
            DataItem = dataItem;
            Style.Stroke.Color = Color.DarkGray;
        }
    }
}
