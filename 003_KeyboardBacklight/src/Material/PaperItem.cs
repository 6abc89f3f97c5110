/*
 * A rectangle carrying a bitmap and display options. Image is skipped by JSON, so DeepCopy and
 * UpdateFrom copy the other properties through JSON and clone the image separately; Dispose
 * releases it.
 */
using SysaLix.Cocoa;
using SysaLix.Cocoa.Utility;
using SysaLix.Cocoa.Vision;
using SysaLix.EasyCanvas;
using SysaLix.Imaging;
using Newtonsoft.Json;
using System;

namespace KeyboardBacklight.Material
{
    internal class PaperItem : RectData, IDeepCopy, IDisposable
    {
        public float Opacity { get; set; } = 1;

        public bool InvertColor { get; set; }

        public bool Lock { get; set; } = true;

        public bool WhiteBg { get; set; } = true;

        public int Thresh { get; set; } = 128;

        [JsonIgnore]
        public BitmapData Image { get; set; }

        public void Dispose()
        {
            Image?.Dispose();
        }


        public object DeepCopy()
        {
            var newItem = this.JsonClone<PaperItem>();
            newItem.Image = Image?.CloneData(true);
            return newItem;
        }

        /// <summary>
        /// Disposes only this item's old image; the source item keeps its own, and this item gets a
        /// separate clone.
        /// </summary>
        public void UpdateFrom(PaperItem item)
        {
            this.JsonPopulateObjectFrom(item);
            Image?.Dispose();
            Image = item.Image?.CloneData(true);
        }
    }
}
