using System.Drawing;
using HikVisionCameraCaller;
using SysaLix.Common;
using SysaLix.Imaging;
using SysaLix.Imaging.GDI;

namespace KeyboardBacklight.Common.Hardware
{
    /// <summary>
    /// The inspection camera at a device index, through part 008's cameras.
    /// </summary>
    public class Camera : ICamera
    {
        private readonly object _lock = new object();
        private Bitmap _bitmap;

        public Camera(int index)
        {
            Index = index;
        }

        public int Index { get; }

        /// <summary>
        /// Opens and starts the camera on first use; an exposure above 0 is set in microseconds
        /// before the frame is taken, 0 keeps the camera's own. The frame is returned as a copy.
        /// </summary>
        public IActionResult<IBitmapData> FetchImage(int exposure)
        {
            lock (_lock)
            {
                var camera = Index >= 0 ? CameraCaller.getInstanceByPos(Index) : null;
                if (camera == null) return new ActionResult<IBitmapData>(-1, $"相机{Index}不存在");
                if (!camera.init() || !camera.start()) return new ActionResult<IBitmapData>(-1, CameraCaller.LastError);
                if (exposure > 0)
                {
                    var param = new CameraParams();
                    param.formString(camera.getSetting());
                    if (param.m_nExposureUs != exposure)
                    {
                        param.m_nExposureUs = exposure;
                        camera.setSetting(param.toString());
                    }
                }

                uint frameIndex = 0;
                if (!camera.fetchImage(ref _bitmap, ref frameIndex, camera.TimeOutMS)) return new ActionResult<IBitmapData>(-1, CameraCaller.LastError);
                using (var adapter = _bitmap.CreateAdapter())
                {
                    return new ActionResult<IBitmapData>(adapter.CloneData(true));
                }
            }
        }
    }
}
