using SysaLix.Common;

namespace KeyboardBacklight
{
    /// <summary>
    /// Writes one tray's results as CSV under a root folder.
    /// </summary>
    interface ICsvWriter
    {
        ActionResult WriteCsvData(TrayContext trayContext, string folder);
    }
}
