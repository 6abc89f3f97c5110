/*
 * Keeps a stack of image layers and paints only the selected one through a BrightnessImage.
 * AddImageLayer appends a source and its painter to two parallel lists, so one index addresses
 * both. Paint uploads a source's pixels into a Direct2D bitmap only when that source reports
 * itself dirty. It recreates the bitmap when the bitmap is missing, belongs to another factory or
 * no longer matches the source size. SetDisplayIndex chooses the layer, and Clear empties both
 * lists.
 */
using SysaLix.EasyCanvas;
using SysaLix.Imaging;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace KeyboardBacklight.Material.Objects
{
    public class MultiLayerImages : IPaint
    {
        private readonly List<BrightnessImage> _images = new();
        private readonly List<IImageSource> _imagesSrc = new();

        /// <summary>
        /// Only this layer is checked for dirty pixels, so hidden layers keep their dirty flag
        /// until they are shown.
        /// </summary>
        private int _displayIndex;


        public float Opacity { get; set; } = 1f;

        public MultiLayerImages()
        {

        }

        /// <summary>
        /// Paint copies this value into the displayed layer every time, overriding
        /// BrightnessImage's own default of true.
        /// </summary>
        public bool EnhanceBrightness { get; set; } = false;

        public void AddImageLayer(IImageSource imageSource)
        {
            _imagesSrc.Add(imageSource);
            _images.Add(new BrightnessImage());
        }

        public void Paint(PaintContext e)
        {
            if (_images.Count < 1)
            {
                return;
            }

            var img = _images[_displayIndex];

            // A bitmap made by a different Direct2D factory cannot be drawn on the current target,
            // so it is released and the source is marked dirty so that the code below rebuilds it.
            if (_images[_displayIndex].ImageD2D is not null &&
                _images[_displayIndex].ImageD2D.Factory.NativePointer != e.Factory.NativePointer)
            {
                _images[_displayIndex].ImageD2D.Dispose();
                _images[_displayIndex].ImageD2D = null;
                _imagesSrc[_displayIndex].SetDirty();
            }

            if (_imagesSrc[_displayIndex].Check())
            {
                var imgSrc = _imagesSrc[_displayIndex];

                // When the source image is null, the bitmap ends up null and no pixels are copied.
                if (img.ImageD2D is null ||
                    imgSrc.Image is null ||
                    img.ImageD2D.Size != new SharpDX.Size2F(imgSrc.Image.Width, imgSrc.Image.Height))
                {
                    // 释放之前可能存在的资源
                    img.ImageD2D?.Dispose();
                    img.ImageD2D = imgSrc.Image is null
                        ? null
                        : SharpDXExt.CreateBitmap(e.RenderTarget, new Size(imgSrc.Image.Width, imgSrc.Image.Height));
                }

                if (imgSrc.Image is not null)
                {
                    // A converter forces Bgra output; without one, non-Rgba images are converted
                    // to Rgba, and Rgba images are copied straight from their own buffer. Every
                    // copy runs under e.LockObj.
                    if (imgSrc.Converter is not null)
                    {
                        using var convert = imgSrc.Image.CreateConverter(KnownFormat.Bgra, imgSrc.Converter);
                        using var data = convert.CloneData(true);

                        lock (e.LockObj)
                        {
                            img.ImageD2D.CopyFromMemory(data.Scan0, data.Stride);
                        }
                    }
                    else if (imgSrc.Image.PixelFormat != KnownFormat.Rgba)
                    {
                        using var convert = imgSrc.Image.CreateConverter(KnownFormat.Rgba);
                        using var data = convert.CloneData(true);

                        lock (e.LockObj)
                        {
                            img.ImageD2D.CopyFromMemory(data.Scan0, data.Stride);
                        }
                    }
                    else
                    {
                        lock (e.LockObj)
                        {
                            img.ImageD2D.CopyFromMemory(imgSrc.Image.Scan0, imgSrc.Image.Stride);
                        }
                    }

                    // On the first upload the layer is sized to the image in pixels and centred at
                    // half that size, so a 640x480 image gets Location (320,240).
                    if (_images[_displayIndex].DisplaySize.IsEmpty)
                    {
                        _images[_displayIndex].Location = new PointF(imgSrc.Image.Width / 2f, imgSrc.Image.Height / 2f);
                        _images[_displayIndex].DisplaySize = new SizeF(imgSrc.Image.Width, imgSrc.Image.Height);
                    }
                }
            }

            _images[_displayIndex].Opacity = Opacity;
            _images[_displayIndex].EnhanceBrightness = EnhanceBrightness;
            _images[_displayIndex].Paint(e);
        }

        public bool SetDisplayIndex(int index)
        {
            // An out-of-range index leaves the current layer unchanged; with no layers every index
            // is rejected, because Count - 1 is -1.
            if (index < 0 || index > _images.Count - 1)
            {
                return false;
            }

            _displayIndex = index;
            return true;
        }

        /// <summary>
        /// Disposes every layer and source but leaves the lists filled; Clear also empties them and
        /// resets the index to 0.
        /// </summary>
        public void Dispose()
        {
            foreach (var item in _images)
            {
                item?.Dispose();
            }
            foreach (var item in _imagesSrc)
            {
                item?.Dispose();
            }
        }

        public void Clear()
        {
            foreach (var item in _images)
            {
                item?.Dispose();
            }
            _images.Clear();

            foreach (var item in _imagesSrc)
            {
                item?.Dispose();
            }
            _imagesSrc.Clear();
            _displayIndex = 0;
        }
    }
}
