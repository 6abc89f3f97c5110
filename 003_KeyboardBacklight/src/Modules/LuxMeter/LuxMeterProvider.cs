using SysaLix.Common;
using SysaLix.Service;

namespace KeyboardBacklight.Modules.LuxMeter
{
    /// <summary>
    /// Registers the luminance and colour service with the service container.
    /// </summary>
    [ServiceProvider("亮度色度检测")]
    [ProviderVersion("1.0.0.0")]
    public class LuxMeterProvider : ServiceProvider
    {
        public override IActionResult<IServiceComponent> CreateInstance(ContainerItem containerItem)
        {
            return new ActionResult<IServiceComponent>(new LuxMeterService(containerItem));
        }
    }
}
