/*
 * Draws an indicator item as a rectangle with a light sea green outline and exposes the item as
 * its data.
 */
using System.Drawing;
using KeyboardBacklight.Framework.Visual;
using KeyboardBacklight.Material.Models;

namespace KeyboardBacklight.Material.Objects
{
    internal class IndicatorItemObject : RectVisualObject, IItemObject<IndicatorItem>
    {
        public IndicatorItem DataItem { get; }

        public object GetData()
        {
            return DataItem;
        }

        public IndicatorItemObject(IndicatorItem dataItem) : base(dataItem)
        {
            DataItem = dataItem;
            Style.Stroke.Color = Color.LightSeaGreen;
        }
    }
}
