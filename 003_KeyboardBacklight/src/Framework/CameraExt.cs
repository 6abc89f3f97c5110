/*
 * Fetches a camera frame into a bitmap the caller owns. If the existing bitmap matches the frame's
 * size and pixel format, it is reused; otherwise it is replaced. The fetched frame is disposed
 * once copied.
 */
using SysaLix.Common;
using SysaLix.Imaging;
using SysaLix.Imaging.GDI;
using System.Drawing;

namespace KeyboardBacklight.Framework
{
    public static class CameraExt
    {
        public static bool FetchImageExt(
            this ICamera camera,
            ref Bitmap bitmap,
            int exposure = 0)
        {
            var result = camera.FetchImage(exposure);
            // A failed fetch or empty data returns false and leaves the caller's bitmap untouched.
            if (!result.Success || result.Data == null)
                return false;

            using (var srcBitmap = result.Data)
            {
                if (bitmap != null &&
                    bitmap.Size == BitmapHelper.GetSize(srcBitmap) &&
                    bitmap.PixelFormat == FormatOperations.GetGDIFormat(srcBitmap))
                {
                    using(var dstBitmapData = BitmapHelper.CreateAdapter(bitmap))
                    {
                        srcBitmap.CopyPixelsTo(dstBitmapData);
                        return true;
                    }
                }

                // On a mismatch or a null bitmap, the old bitmap is disposed before replacement,
                // so any other reference to it becomes unusable.
                bitmap?.Dispose();
                bitmap = BitmapHelper.ToBitmap(srcBitmap);
                return true;
            }
        }
    }
}
