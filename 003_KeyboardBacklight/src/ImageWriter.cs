/*
 * Saves one tray's inspection images to disk under a dated folder tree built from the
 * configuration and the tray's material, result and serial number. WriteData builds that folder
 * first. For every enabled detect item it can then save a rendered bitmap from the caller's
 * delegate and the item's R, G, B and Y channel images, either converted to JPEG or written as raw
 * files. Separate passed and failed switches in AppConfig decide which outputs are written. The
 * display index is switched per item while rendering and set back at the end.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using SysaLix.Cocoa.SDK;
using SysaLix.Common;
using SysaLix.Imaging;
using SysaLix.Imaging.Files;
using SysaLix.Imaging.GDI;
using KeyboardBacklight.Modules;

namespace KeyboardBacklight
{
    class ImageWriter
    {
        /// <summary>
        /// Source of the configuration and of the host that receives the progress messages.
        /// </summary>
        readonly KeyboardBacklightApp _app;
        AppConfig AppConfig => _app.AppConfig;

        public ImageWriter(KeyboardBacklightApp app)
        {
            this._app = app;
        }

        /// <summary>
        /// Returns a -1 result when no root path is configured and ActionResult.OK otherwise. The
        /// render delegate may be null, in which case no rendered bitmap is saved and only channel
        /// images can be written.
        /// </summary>
        public ActionResult WriteData(TrayContext trayContext, Func<Bitmap> renderImageFunc)
        {
            // The tray's in-tray time, not the current clock, dates both the day folder and the
            // tray folder, so repeated writes for one tray land in the same place.
            DateTime now = trayContext.TrayItem.InTrayTime;
            if (string.IsNullOrWhiteSpace(AppConfig.ImageWritePath))
            {
                return new ActionResult(-1, "未指定存图路径");
            }
            // Resulting layout is root\yyyy-MM-dd\material, then PASSED or FAILED when that option
            // is on, then yyyyMMdd_HHmmss_serial. Any result other than Passed goes to FAILED.
            var path = System.IO.Path.Combine(AppConfig.ImageWritePath, string.Format("{0:yyyy-MM-dd}", now), trayContext.MaterialName);
            if (AppConfig.EnableImageOKNGFolder)
            {
                path = System.IO.Path.Combine(path, trayContext.TrayItem.ResultType == ResultType.Passed ? "PASSED" : "FAILED");
            }
            var trayCode = trayContext.TrayItem.SerialNumber;
            path = System.IO.Path.Combine(path, string.Format("{0:yyyyMMdd_HHmmss}_{1}", now, trayCode));

            bool isPassed = trayContext.TrayItem.ResultType == ResultType.Passed;

            // Creates every missing level of the tree in one call, and reuses a folder that
            // already exists.
            System.IO.Directory.CreateDirectory(path);

            // The item index, not the loop position, names the files and picks the layer, so
            // LayerItems must hold an entry at every enabled index. The shown layer is restored
            // afterwards.
            var shown = trayContext.Context.DisplayIndex;
            foreach (var i in trayContext.Context.DetectItems.Where(d => d.Enabled).Select(d => d.Index))
            {
                // Rendered output needs the switch that matches the tray result, so a passed tray
                // with only the failed switch on writes nothing here.
                if ((AppConfig.EnableSaveImagePassed && isPassed)
                    || (AppConfig.EnableSaveImageFailed && !isPassed))
                {
                    _app.Host.OutputMessage("输出渲染图像");
                    // The display shows layer i while the render delegate draws it; each bitmap it
                    // returns is disposed here after saving.
                    trayContext.Context.DisplayIndex = i;
                    using (var renderImage = renderImageFunc?.Invoke())
                    {
                        if (renderImage != null)
                        {
                            // Files are named by item index, so item 2 yields 2.jpg, next to
                            // 2_R.jpg through 2_Y.jpg from the channel step.
                            renderImage.Save(System.IO.Path.Combine(path, string.Format("{0}.jpg", i)), ImageFormat.Jpeg);
                        }
                    }
                }
                if ((AppConfig.EnableSaveImagePassedRaw && isPassed)
                    || (AppConfig.EnableSaveImageFailedRaw && !isPassed))
                {
                    _app.Host.OutputMessage("输出原图");
                    // Indexed by item index, not by position in the list. A null ImagePack or a
                    // missing channel only skips that file.
                    var ip = trayContext.TrayItem.LayerItems[i].ImagePack;
                    if (_app.AppConfig.SaveImageFormat == SaveImageFormat.Jpeg)
                    {
                        // Each channel is converted to 8-bit BGR before JPEG encoding, and the
                        // converted image is disposed after saving. A channel that is null or
                        // already disposed is skipped.
                        using (var r = ip?.R?.Convert(PixelFormatInfo.BGR_8U))
                        {
                            if (r != null && !r.IsDisposed)
                            {
                                r.SaveToImageFile(System.IO.Path.Combine(path, string.Format("{0}_R.jpg", i)), ImageFormat.Jpeg);
                            }
                        }
                        using (var g = ip?.G?.Convert(PixelFormatInfo.BGR_8U))
                        {
                            if (g != null && !g.IsDisposed)
                            {
                                g.SaveToImageFile(System.IO.Path.Combine(path, string.Format("{0}_G.jpg", i)), ImageFormat.Jpeg);
                            }
                        }
                        using (var b = ip?.B?.Convert(PixelFormatInfo.BGR_8U))
                        {
                            if (b != null && !b.IsDisposed)
                            {
                                b.SaveToImageFile(System.IO.Path.Combine(path, string.Format("{0}_B.jpg", i)), ImageFormat.Jpeg);
                            }
                        }
                        using (var y = ip?.Y?.Convert(PixelFormatInfo.BGR_8U))
                        {
                            if (y != null && !y.IsDisposed)
                            {
                                y.SaveToImageFile(System.IO.Path.Combine(path, string.Format("{0}_Y.jpg", i)), ImageFormat.Jpeg);
                            }
                        }
                    }
                    else // Raw
                    {
                        // Channels are written as they are, without conversion, and are not
                        // disposed here, so the layer's image pack keeps them.
                        if (ip?.R is SysaLix.Imaging.BitmapData r && !r.IsDisposed)
                        {
                            r.SaveLORVILORRawFile(System.IO.Path.Combine(path, string.Format("{0}_R.raw", i)), false);
                        }
                        if (ip?.G is SysaLix.Imaging.BitmapData g && !g.IsDisposed)
                        {
                            g.SaveLORVILORRawFile(System.IO.Path.Combine(path, string.Format("{0}_G.raw", i)), false);
                        }
                        if (ip?.B is SysaLix.Imaging.BitmapData b && !b.IsDisposed)
                        {
                            b.SaveLORVILORRawFile(System.IO.Path.Combine(path, string.Format("{0}_B.raw", i)), false);
                        }
                        if (ip?.Y is SysaLix.Imaging.BitmapData y && !y.IsDisposed)
                        {
                            y.SaveLORVILORRawFile(System.IO.Path.Combine(path, string.Format("{0}_Y.raw", i)), false);
                        }
                    }
                    // Sent after the channel step even when no channel file was written.
                    _app.Host.OutputMessage("输出原图完成");
                }
            }
            // Puts back the layer that was shown before the loop, once all items are processed.
            trayContext.Context.DisplayIndex = shown;

            return ActionResult.OK;
        }
    }
}
