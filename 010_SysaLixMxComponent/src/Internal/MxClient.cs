/*
 * Opens a WCF client channel to a given URI and exposes the remote service as Proxy, wrapped so
 * its calls run through one shared Dispatcher. Connect tears down any previous channel and
 * keep-alive loop, builds a new channel with timeouts taken from Config, opens it, then starts a
 * background keep-alive loop and the dispatcher. The channel's state changes are re-raised as this
 * object's own ChannelStateChanged event. Reconnect reuses the remote address of the current
 * channel.
 */
using System;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using SysaLix.Common;

namespace SysaLix.MxComponent.Internal
{
  public sealed class MxClient : IMxChannel, IDisposable
  {
    private readonly Dispatcher _dispatcher = new Dispatcher();
    
    public ClientConfig Config { get; } = new ClientConfig();
    private MxChannel _channel;
    private CancellationTokenSource _cts;
    
    public IClientChannel ClientChannel => _channel?.ClientChannel;

    public IMxActUtlType Proxy { get; private set; }
    
    public ChannelState ChannelState => _channel?.ChannelState ?? ChannelState.None;

    public bool IsDisposed { get; private set; }

    public MxClient()
    {
    }

    public ActionResult Connect(string uri)
    {
      try
      {
        if (_channel != null)
        {
          _channel.ChannelStateChanged -= OnChannelStateChanged;
          _channel.Dispose();
        }

        // Cancelling the old token ends the previous keep-alive loop, so two loops do not run
        // against different channels.
        _cts?.Cancel();
        _cts?.Dispose();
        _cts = new CancellationTokenSource();

        _channel = new MxChannel(uri, binding =>
        {
          binding.OpenTimeout = Config.ConnectTimeout;
          binding.CloseTimeout = Config.ConnectTimeout;
          binding.SendTimeout = Config.CommunicationTimeout;
          binding.ReceiveTimeout = Config.CommunicationTimeout;
        });

        _channel.ChannelStateChanged += OnChannelStateChanged;
        _channel.ClientChannel.Open();
        Proxy = new MxActUtlTypeSafe(_dispatcher, _channel.Proxy);
        // The channel's own timeout ends a call before the dispatcher stops waiting for it.
        _dispatcher.Timeout = (int)Config.CommunicationTimeout.TotalMilliseconds + 1000;
        var token = _cts.Token;
        // The token is also checked inside the loop, so the next Connect's cancel stops this loop.
        Task.Run(() => BackgroundWorker(token), token);
        _dispatcher.Start();
        return ActionResult.OK;
      }
      catch (Exception e)
      {
        // Any failure while building or opening the channel comes back as code -1 with the message
        // and exception instead of being thrown.
        return new ActionResult(-1, "创建代理失败->" + e.Message, e);
      }
    }

    /// <summary>
    /// Stops when the token is cancelled, when the channel leaves the Opened state, or on the first
    /// KeepAlive exception. The checks run between sleeps of KeepAliveInterval, so a stop can take
    /// up to one interval to be noticed.
    /// </summary>
    private void BackgroundWorker(CancellationToken token)
    {
      while (!token.IsCancellationRequested)
      {
        if (_channel.ChannelState != ChannelState.Opened)
        {
          break;
        }

        try
        {
          Proxy.KeepAlive();
          Console.WriteLine("KeepAlive");
        }
        catch
        {
          break;
        }

        Thread.Sleep(Config.KeepAliveInterval);
      }
    }

    public void Open()
    {
      _channel?.Open();
    }

    public void Close()
    {
      _channel?.Close();
    }

    private void OnChannelStateChanged(object sender, EventArgs e)
    {
      ChannelStateChanged?.Invoke(this, EventArgs.Empty);
    }

    public event EventHandler ChannelStateChanged;
    
    public ActionResult Reconnect()
    {
      // A channel with no local address counts as not connected, and -1 is returned without
      // reconnecting.
      if (_channel?.ClientChannel?.LocalAddress == null)
      {
        return new ActionResult(-1, "未连接");
      }
      
      var uri = _channel.ClientChannel.RemoteAddress.ToString();
      return Connect(uri);
    }

    public void Dispose()
    {
      // Repeated calls return at once, so resources are released only by the first call.
      if(IsDisposed)
      {
        return;
      }
      
      _channel?.Dispose();
      _cts?.Dispose();
      _dispatcher.Dispose();
      ClientChannel?.Dispose();
      IsDisposed = true;
    }
  }
}
