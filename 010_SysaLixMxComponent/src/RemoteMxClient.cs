/*
 * Gives the base client a fixed URI set at construction; GetUri builds that result once and then
 * keeps returning the same object.
 */
using SysaLix.Common;

namespace SysaLix.MxComponent
{
  public sealed class RemoteMxClient : AbstractClient
  {
    private readonly string _remoteUriStr;
    private ActionResult<string> _remoteUri;

    public RemoteMxClient(string remoteUriStr)
    {
      _remoteUriStr = remoteUriStr;
    }

    protected override IActionResult<string> GetUri()
    {
      return _remoteUri ?? (_remoteUri = new ActionResult<string>(_remoteUriStr));
    }
  }
}
