// Stand-in for the maker's SysaLix.Imaging.GDI library (absent): bridges between pixel buffers and
// System.Drawing bitmaps.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using GdiPixelFormat = System.Drawing.Imaging.PixelFormat;

namespace SysaLix.Imaging.GDI
{
    public static class FormatOperations
    {
        public static GdiPixelFormat GetGDIFormat(IBitmapData data) => GetGDIFormat(data.PixelFormat);

        public static GdiPixelFormat GetGDIFormat(PixelFormatInfo format)
        {
            if (format == PixelFormatInfo.Gray8) return GdiPixelFormat.Format8bppIndexed;
            if (format == PixelFormatInfo.Gray16) return GdiPixelFormat.Format16bppGrayScale;
            if (format == PixelFormatInfo.BGR_8U) return GdiPixelFormat.Format24bppRgb;
            if (format == PixelFormatInfo.Bgra) return GdiPixelFormat.Format32bppArgb;
            if (format == PixelFormatInfo.Indexed1_Reversed) return GdiPixelFormat.Format1bppIndexed;
            return GdiPixelFormat.Undefined;
        }

        public static PixelFormatInfo FromGDIFormat(GdiPixelFormat format)
        {
            switch (format)
            {
                case GdiPixelFormat.Format8bppIndexed: return PixelFormatInfo.Gray8;
                case GdiPixelFormat.Format16bppGrayScale: return PixelFormatInfo.Gray16;
                case GdiPixelFormat.Format24bppRgb: return PixelFormatInfo.BGR_8U;
                case GdiPixelFormat.Format32bppArgb: return PixelFormatInfo.Bgra;
                case GdiPixelFormat.Format1bppIndexed: return PixelFormatInfo.Indexed1_Reversed;
                default: throw new NotSupportedException(format.ToString());
            }
        }
    }

    public static class BitmapHelper
    {
        public static Size GetSize(this IBitmapData data) => new Size(data.Width, data.Height);

        /// <summary>The bitmap's pixels, locked until the adapter is disposed.</summary>
        public static IBitmapData CreateAdapter(this Bitmap bitmap)
        {
            var locked = bitmap.LockBits(new Rectangle(Point.Empty, bitmap.Size), ImageLockMode.ReadWrite, bitmap.PixelFormat);
            return new BitmapData(locked.Width, locked.Height, locked.Stride, FormatOperations.FromGDIFormat(bitmap.PixelFormat),
                locked.Scan0, () => bitmap.UnlockBits(locked));
        }

        /// <summary>A bitmap holding a copy of the pixels (formats without a GDI form are shown as BGR).</summary>
        public static Bitmap ToBitmap(this IBitmapData data)
        {
            var gdi = FormatOperations.GetGDIFormat(data);
            if (gdi == GdiPixelFormat.Undefined || gdi == GdiPixelFormat.Format16bppGrayScale)
            {
                using (var bgr = data.Convert(PixelFormatInfo.BGR_8U)) return bgr.ToBitmap();
            }
            var bitmap = new Bitmap(data.Width, data.Height, gdi);
            if (gdi == GdiPixelFormat.Format8bppIndexed)
            {
                var palette = bitmap.Palette;
                for (int i = 0; i < 256; i++) palette.Entries[i] = Color.FromArgb(i, i, i);
                bitmap.Palette = palette;
            }
            else if (gdi == GdiPixelFormat.Format1bppIndexed)
            {
                var palette = bitmap.Palette;
                palette.Entries[0] = Color.White;
                palette.Entries[1] = Color.Black;
                bitmap.Palette = palette;
            }
            using (var adapter = bitmap.CreateAdapter()) data.CopyPixelsTo(adapter);
            return bitmap;
        }

        public static void SaveToImageFile(this IBitmapData data, string fileName, ImageFormat format)
        {
            using (var bitmap = data.ToBitmap()) bitmap.Save(fileName, format);
        }

        public static Point GetCenter(this Rectangle rect) => new Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2);
    }
}
