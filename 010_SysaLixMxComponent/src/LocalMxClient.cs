/*
 * Gets the base client's URI by starting a local host process that listens on a named pipe. Each
 * GetUri call disposes and unhooks any previous host before starting a new one, and the host's
 * exit calls Disconnect.
 */
using System;
using SysaLix.Common;
using SysaLix.MxComponent.Internal;

namespace SysaLix.MxComponent
{
  public sealed class LocalMxClient : AbstractClient
  {
    private readonly string _mxHostPath;

    private MxComponentHost _host;

    public bool NoCheck { get; set; }

    public LocalMxClient() : this(@"SysaLix.MxComponent.Host.exe")
    {
    }

    public LocalMxClient(string mxHostPath)
    {
      _mxHostPath = mxHostPath;
    }
    
    protected override IActionResult<string> GetUri()
    {
      if (_host != null)
      {
        _host.ProcessExited -= HostProcessExited;
        _host?.Dispose();
        _host = null;
      }

      _host = new MxComponentHost(_mxHostPath)
      {
        NoCheck = NoCheck,
      };
      _host.ProcessExited += HostProcessExited;
      var uri = _host.Start(Protocol.NamedPipe);
      // A null URI means the host did not start; its SubProcessError becomes the message with code
      // -1.
      if (uri == null)
      {
        return new ActionResult<string>(-1, _host.SubProcessError);
      }
      return new ActionResult<string>(uri);
    }

    protected override void Dispose(bool disposing)
    {
      _host?.Dispose();
      base.Dispose(disposing);
    }

    private void HostProcessExited(object sender, EventArgs e)
    {
      Disconnect();
    }
  }
}
