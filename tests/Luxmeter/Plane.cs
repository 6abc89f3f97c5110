using System;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Tests.Luxmeter
{
    // A pinned 16-bit grey buffer with padded rows: libgdiplus under Mono cannot create
    // Format16bppGrayScale bitmaps, so the native work is fed with these.
    sealed class Plane : IDisposable
    {
        public readonly int W, H, Stride;
        readonly ushort[] _px;
        GCHandle _pin;

        public Plane(int w, int h, Func<int, int, int> f = null)
        {
            W = w; H = h; Stride = (w + 2) * 2;
            _px = new ushort[(w + 2) * h];
            _pin = GCHandle.Alloc(_px, GCHandleType.Pinned);
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++) this[x, y] = f?.Invoke(x, y) ?? 0;
        }

        public IntPtr Scan0 => _pin.AddrOfPinnedObject();
        public int this[int x, int y] { get => _px[y * (W + 2) + x]; set => _px[y * (W + 2) + x] = (ushort)value; }
        public BitmapData Data => new BitmapData { Width = W, Height = H, Stride = Stride, PixelFormat = PixelFormat.Format16bppGrayScale, Scan0 = Scan0 };
        public void Dispose() => _pin.Free();
    }
}
