/*
 * Registers the barcode reader provider, which wraps each container item in a new
 * BarcodeReaderService and returns it as a successful result.
 */
using SysaLix.Common;
using SysaLix.Service;

namespace KeyboardBacklight.Modules.BarcodeReader
{
    [ServiceProvider("串口扫码器")]
    [ProviderVersion("1.0.0.0")]
    public class BarcodeReaderProvider : ServiceProvider
    {
        public override IActionResult<IServiceComponent> CreateInstance(ContainerItem containerItem)
        {
            return new ActionResult<IServiceComponent>(new BarcodeReaderService(containerItem));
        }
    }
}
