/*
 * Wraps a SpectrumRectItem as a rectangle canvas object with a Gold stroke, which sets it apart
 * from the blue pin frames, and GetData returns the same item the constructor received.
 */
using System.Drawing;
using KeyboardBacklight.Framework.Visual;

namespace KeyboardBacklight.Material.Objects
{
    /// <summary>
    /// Frame for the spot the spectrometer measures.
    /// </summary>
    internal class SpectrumRectItemObject : RectVisualObject, IItemObject<SpectrumRectItem>
    {
        public SpectrumRectItem DataItem { get; }

        public object GetData()
        {
            return DataItem;
        }

        public SpectrumRectItemObject(SpectrumRectItem dataItem) : base(dataItem)
        {
            DataItem = dataItem;
            Style.Stroke.Color = Color.Gold;
        }
    }
}
