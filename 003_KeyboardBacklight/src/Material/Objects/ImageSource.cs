/*
 * Holds a bitmap, an optional converter and a dirty flag that tells the painter when to upload the
 * pixels again.
 */
using SysaLix.Imaging;
using System;

namespace KeyboardBacklight.Material.Objects
{
    public class ImageSource : IImageSource
    {
        private bool _isDirty;

        public IBitmapData? Image { get; set; }
        public IBitmapDataConverter? Converter { get; set; }

        public ImageSource()
        {
        }

        public void SetDirty()
        {
            _isDirty = true;
        }

        /// <summary>
        /// Consumes the flag: it returns true once after each SetDirty, then false until the source
        /// is marked again.
        /// </summary>
        public bool Check()
        {
            if (_isDirty)
            {
                _isDirty = false;
                return true;
            }
            return false;
        }

        public void Dispose()
        {
            Image?.Dispose();
        }
    }
}
