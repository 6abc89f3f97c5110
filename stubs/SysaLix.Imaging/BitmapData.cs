// Stand-in for the maker's SysaLix.Imaging library (absent): raw pixel buffers, their pixel formats,
// and the clone, convert and copy operations the project calls.
using System;
using System.Runtime.InteropServices;
using SysaLix.Common;

namespace SysaLix.Imaging
{
    /// <summary>A pixel layout: channels in memory order and bytes per channel (0 for 1-bit).</summary>
    public sealed class PixelFormatInfo
    {
        public static readonly PixelFormatInfo Gray8 = new PixelFormatInfo("Gray8", "Y", 1);
        public static readonly PixelFormatInfo Gray16 = new PixelFormatInfo("Gray16", "Y", 2);
        public static readonly PixelFormatInfo BGR_8U = new PixelFormatInfo("BGR_8U", "BGR", 1);
        public static readonly PixelFormatInfo Bgra = new PixelFormatInfo("Bgra", "BGRA", 1);
        public static readonly PixelFormatInfo Rgba = new PixelFormatInfo("Rgba", "RGBA", 1);
        /// <summary>1 bit per pixel, most significant bit first; a set bit is 0 (black), a clear bit white.</summary>
        public static readonly PixelFormatInfo Indexed1_Reversed = new PixelFormatInfo("Indexed1_Reversed", "Y", 0);

        PixelFormatInfo(string name, string channels, int bytesPerChannel)
        {
            Name = name; Channels = channels; BytesPerChannel = bytesPerChannel;
        }

        public string Name { get; }
        public string Channels { get; }
        public int BytesPerChannel { get; }
        public int BitsPerPixel => BytesPerChannel == 0 ? 1 : Channels.Length * BytesPerChannel * 8;

        public static readonly PixelFormatInfo[] All = { Gray8, Gray16, BGR_8U, Bgra, Rgba, Indexed1_Reversed };

        public override string ToString() => Name;
    }

    public static class KnownFormat
    {
        public static readonly PixelFormatInfo Gray8 = PixelFormatInfo.Gray8;
        public static readonly PixelFormatInfo Gray16 = PixelFormatInfo.Gray16;
        public static readonly PixelFormatInfo Bgra = PixelFormatInfo.Bgra;
        public static readonly PixelFormatInfo Rgba = PixelFormatInfo.Rgba;
        public static readonly PixelFormatInfo Indexed1_Reversed = PixelFormatInfo.Indexed1_Reversed;
    }

    public interface IBitmapData : IDisposable
    {
        IntPtr Scan0 { get; }
        int Width { get; }
        int Height { get; }
        int Stride { get; }
        PixelFormatInfo PixelFormat { get; }
        bool IsDisposed { get; }
    }

    /// <summary>Turns pixels of one format into another; the built-in conversions are used when none is given.</summary>
    public interface IBitmapDataConverter { }

    public interface IImageSource : IDisposable
    {
        IBitmapData Image { get; set; }
        IBitmapDataConverter Converter { get; set; }
        void SetDirty();
        bool Check();
    }

    public interface ICamera
    {
        IActionResult<IBitmapData> FetchImage(int exposure);
    }

    /// <summary>Pixels in unmanaged memory, owned (and freed on Dispose) unless a release action is given.</summary>
    public class BitmapData : IBitmapData
    {
        readonly Action _release;

        /// <param name="alignStride">true: rows start on 4-byte boundaries; false: rows are packed.</param>
        public BitmapData(int width, int height, PixelFormatInfo pixelFormat, bool alignStride)
        {
            Width = width; Height = height; PixelFormat = pixelFormat;
            var bytes = (width * pixelFormat.BitsPerPixel + 7) / 8;
            Stride = alignStride ? (bytes + 3) & ~3 : bytes;
            Scan0 = Marshal.AllocHGlobal(Math.Max(1, Stride * height));
            var zero = new byte[Stride];
            for (int y = 0; y < height; y++) Marshal.Copy(zero, 0, Scan0 + y * Stride, Stride);
            _release = () => Marshal.FreeHGlobal(Scan0);
        }

        /// <summary>Wraps memory owned elsewhere; release runs on Dispose.</summary>
        public BitmapData(int width, int height, int stride, PixelFormatInfo pixelFormat, IntPtr scan0, Action release)
        {
            Width = width; Height = height; Stride = stride; PixelFormat = pixelFormat; Scan0 = scan0; _release = release;
        }

        public IntPtr Scan0 { get; }
        public int Width { get; }
        public int Height { get; }
        public int Stride { get; }
        public PixelFormatInfo PixelFormat { get; }
        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            if (IsDisposed) return;
            IsDisposed = true;
            _release?.Invoke();
            GC.SuppressFinalize(this);
        }

        ~BitmapData() { if (!IsDisposed) { IsDisposed = true; _release?.Invoke(); } }
    }

    public static class EmptyCloneExt
    {
        /// <summary>A zeroed buffer of the same size and format.</summary>
        public static BitmapData EmptyClone(this IBitmapData source, bool alignStride)
            => new BitmapData(source.Width, source.Height, source.PixelFormat, alignStride);
    }

    public static class CloneDataExt
    {
        public static BitmapData CloneData(this IBitmapData source, bool alignStride)
            => CloneData(source, 0, 0, source.Width, source.Height, alignStride);

        /// <summary>A copy of the rectangle (clipped to the image).</summary>
        public static BitmapData CloneData(this IBitmapData source, int x, int y, int width, int height, bool alignStride)
        {
            x = Math.Max(0, x); y = Math.Max(0, y);
            width = Math.Min(width, source.Width - x); height = Math.Min(height, source.Height - y);
            var clone = new BitmapData(Math.Max(0, width), Math.Max(0, height), source.PixelFormat, alignStride);
            if (source.PixelFormat.BitsPerPixel % 8 == 0)
            {
                var bpp = source.PixelFormat.BitsPerPixel / 8;
                var row = new byte[clone.Width * bpp];
                for (int r = 0; r < clone.Height; r++)
                {
                    Marshal.Copy(source.Scan0 + (y + r) * source.Stride + x * bpp, row, 0, row.Length);
                    Marshal.Copy(row, 0, clone.Scan0 + r * clone.Stride, row.Length);
                }
            }
            else
            {
                for (int r = 0; r < clone.Height; r++)
                    for (int c = 0; c < clone.Width; c++)
                        PixelOps.Write(clone, c, r, PixelOps.Read(source, x + c, y + r));
            }
            return clone;
        }
    }

    public static class ConvertExt
    {
        /// <summary>A new buffer in the given format (16-bit values keep their high byte in 8-bit formats).</summary>
        public static BitmapData Convert(this IBitmapData source, PixelFormatInfo format)
        {
            if (source.PixelFormat == format) return source.CloneData(true);
            var target = new BitmapData(source.Width, source.Height, format, true);
            for (int y = 0; y < source.Height; y++)
                for (int x = 0; x < source.Width; x++)
                    PixelOps.Write(target, x, y, PixelOps.Read(source, x, y));
            return target;
        }

        /// <summary>The image in the given format; the built-in conversion serves when no converter is given.</summary>
        public static IBitmapData CreateConverter(this IBitmapData source, PixelFormatInfo format, IBitmapDataConverter converter = null)
            => source.Convert(format);

        /// <summary>Copies the rows into a buffer of the same size and format.</summary>
        public static void CopyPixelsTo(this IBitmapData source, IBitmapData target)
        {
            if (source.Width != target.Width || source.Height != target.Height || source.PixelFormat != target.PixelFormat)
                throw new ArgumentException("尺寸或像素格式不一致");
            var row = new byte[Math.Min(source.Stride, target.Stride)];
            for (int y = 0; y < source.Height; y++)
            {
                Marshal.Copy(source.Scan0 + y * source.Stride, row, 0, row.Length);
                Marshal.Copy(row, 0, target.Scan0 + y * target.Stride, row.Length);
            }
        }
    }

    /// <summary>Reads and writes one pixel as 16-bit R, G, B, A.</summary>
    static class PixelOps
    {
        public static ushort[] Read(IBitmapData d, int x, int y)
        {
            var f = d.PixelFormat;
            var p = d.Scan0 + y * d.Stride;
            if (f.BytesPerChannel == 0)
            {
                var bit = (Marshal.ReadByte(p + x / 8) >> (7 - x % 8)) & 1;
                var v = (ushort)(bit == 1 ? 0 : 65535);
                return new[] { v, v, v, (ushort)65535 };
            }
            p += x * f.Channels.Length * f.BytesPerChannel;
            ushort Ch(int i) => f.BytesPerChannel == 2 ? (ushort)Marshal.ReadInt16(p + i * 2) : (ushort)(Marshal.ReadByte(p + i) * 257);
            if (f.Channels == "Y") { var v = Ch(0); return new[] { v, v, v, (ushort)65535 }; }
            var rgba = new ushort[] { 0, 0, 0, 65535 };
            for (int i = 0; i < f.Channels.Length; i++) rgba["RGBA".IndexOf(f.Channels[i])] = Ch(i);
            return rgba;
        }

        public static void Write(IBitmapData d, int x, int y, ushort[] rgba)
        {
            var f = d.PixelFormat;
            var p = d.Scan0 + y * d.Stride;
            var gray = (ushort)((rgba[0] * 299 + rgba[1] * 587 + rgba[2] * 114) / 1000);
            if (f.BytesPerChannel == 0)
            {
                var b = Marshal.ReadByte(p + x / 8);
                var mask = 1 << (7 - x % 8);
                Marshal.WriteByte(p + x / 8, (byte)(gray < 32768 ? b | mask : b & ~mask));
                return;
            }
            p += x * f.Channels.Length * f.BytesPerChannel;
            for (int i = 0; i < f.Channels.Length; i++)
            {
                var v = f.Channels == "Y" ? gray : rgba["RGBA".IndexOf(f.Channels[i])];
                if (f.BytesPerChannel == 2) Marshal.WriteInt16(p + i * 2, (short)v);
                else Marshal.WriteByte(p + i, (byte)(v >> 8));
            }
        }
    }
}

namespace SysaLix.PictureProcessor
{
    // Named only by a using line in 003; holds nothing else.
    internal static class NamespaceMarker { }
}
