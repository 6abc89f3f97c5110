using SysaLix.Common;
using SysaLix.Imaging;

namespace KeyboardBacklight.Common.Hardware
{
    /// <summary>
    /// The inspection camera at a device index.
    /// </summary>
    public class Camera : ICamera
    {
        public Camera(int index)
        {
            Index = index;
        }

        public int Index { get; }

        public IActionResult<IBitmapData> FetchImage(int exposure)
        {
            return new ActionResult<IBitmapData>(-1, $"相机{Index}未接入");
        }
    }
}
