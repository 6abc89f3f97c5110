using System;
using System.Threading;
using System.Windows.Forms;
using SysaLix.Common;
using SysaLix.Imaging;
using SysaLix.Imaging.Files;

namespace KeyboardBacklight.Common
{
    /// <summary>
    /// Camera for local mode: each fetch asks the operator for a saved raw image file.
    /// </summary>
    public class LocalFileCamera : ICamera
    {
        private readonly SynchronizationContext _context;

        public LocalFileCamera(SynchronizationContext context)
        {
            _context = context;
        }

        /// <summary>
        /// The file dialog runs on the UI context; the exposure is not used.
        /// </summary>
        public IActionResult<IBitmapData> FetchImage(int exposure)
        {
            string fileName = null;
            _context.Send(_ =>
            {
                using var dialog = new OpenFileDialog { Filter = "原始图像|*.raw|所有文件|*.*" };
                if (dialog.ShowDialog() == DialogResult.OK) fileName = dialog.FileName;
            }, null);
            if (fileName == null) return new ActionResult<IBitmapData>(-1, "用户取消");
            try
            {
                return new ActionResult<IBitmapData>(FileHelper.LoadLORVILORRawFile(fileName));
            }
            catch (Exception ex)
            {
                return new ActionResult<IBitmapData>(-1, "加载图片出错", ex);
            }
        }
    }
}
