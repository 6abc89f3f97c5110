using SysaLix.Common;
using SysaLix.Service;

namespace KeyboardBacklight.Modules.DarkenCorrectCamera
{
    /// <summary>
    /// Registers the multispectral darken-correct camera with the service container.
    /// </summary>
    [ServiceProvider("多光谱暗角纠正相机")]
    [ProviderVersion("1.0.0.0")]
    public class DarkenCorrectCameraProvider : ServiceProvider
    {
        public override IActionResult<IServiceComponent> CreateInstance(ContainerItem containerItem)
        {
            return new ActionResult<IServiceComponent>(new DarkenCorrectCameraService(containerItem));
        }
    }
}
