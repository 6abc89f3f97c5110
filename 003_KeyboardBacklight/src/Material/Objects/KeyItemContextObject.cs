/*
 * Draws a key as a rectangle in the base default style, taking its geometry from the context's
 * KeyItem and exposing the whole context as data.
 */
using KeyboardBacklight.Framework.Visual;
using KeyboardBacklight.Material.Models;

namespace KeyboardBacklight.Material.Objects
{
    internal class KeyItemContextObject : RectVisualObject, IItemObject<KeyItemContext>
    {
        public KeyItemContext DataItem { get; }

        public KeyItemContextObject(KeyItemContext context) : base(context.KeyItem)
        {
            DataItem = context;
        }

        public object GetData()
        {
            return DataItem;
        }
    }
}
