/*
 * Creates a WCF client proxy for IMxActUtlType at a given URI, choosing the binding from the URI
 * scheme, and republishes the underlying channel's lifecycle events as ChannelStateChanged with a
 * cached ChannelState. The constructor builds the proxy and subscribes to the channel events, and
 * Open and Close then drive the channel. Dispose closes the channel before marking the object
 * disposed, so later Open and Close calls do nothing.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace SysaLix.MxComponent.Internal
{
  internal sealed class MxChannel : IMxChannel, IDisposable
  {
    public IClientChannel ClientChannel { get; }
    private readonly IMxActUtlType _proxy;
    public IMxActUtlType Proxy => _proxy;

    private ChannelState _channelState = ChannelState.None;
    public ChannelState ChannelState
    {
      get => _channelState;
      private set
      {
        // Repeated events with the same state are dropped, so subscribers see only actual
        // transitions.
        if (_channelState == value)
        {
          return;
        }

        _channelState = value;
        ChannelStateChanged?.Invoke(this, EventArgs.Empty);
      }
    }

    public bool IsDisposed { get; private set; }

    public MxChannel(string uri, Action<Binding> configBinding = null)
    {
      var binding = GetBinding(uri);
      // The caller's callback runs before the factory is built, so its changes to the binding
      // apply to the created channel.
      configBinding?.Invoke(binding);

      var factory = new ChannelFactory<IMxActUtlType>(binding, new EndpointAddress(uri));
      _proxy = factory.CreateChannel();

      // The cast gives access to Open, Close and the lifecycle events. If it yields null, Open
      // does nothing and no state events are raised.
      ClientChannel = _proxy as IClientChannel;
      if (ClientChannel != null)
      {
        RegisterChannelEvents(ClientChannel);
      }
    }
    
    public void Open()
    {
      if (IsDisposed ||ClientChannel == null)
      {
        return;
      }

      ClientChannel.Open();
    }

    public void Close()
    {
      if (IsDisposed)
      {
        return;
      }

      try
      {
        ClientChannel.Close();
      }
      catch
      {
        // If closing throws, for example on a faulted channel, the channel is aborted so it is
        // still torn down.
        ClientChannel.Abort();
      }
    }

    public void Dispose()
    { 
      Close();
      IsDisposed = true;
    }

    public event EventHandler ChannelStateChanged;
    
    internal static Binding GetBinding(string uri)
    {
      if (uri.StartsWith("net.pipe", StringComparison.OrdinalIgnoreCase))
      {
        return new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
      }
      if (uri.StartsWith("http", StringComparison.OrdinalIgnoreCase))
      {
        return new BasicHttpBinding(BasicHttpSecurityMode.None);
      }
      if (uri.StartsWith("net.tcp", StringComparison.OrdinalIgnoreCase))
      {
        return new NetTcpBinding(SecurityMode.None);
      }
      throw new NotSupportedException("uri not supported");
    }

    private void RegisterChannelEvents(IClientChannel channel)
    {
      channel.Opening += EventCallback;
      channel.Opened += EventCallback;
      channel.Closing += EventCallback;
      channel.Closed += EventCallback;
      channel.Faulted += EventCallback;
    }
    
    private void EventCallback(object sender, EventArgs e)
    {
      // On each of the five subscribed events, the state is read from the channel and cast to
      // ChannelState by its numeric value.
      ChannelState = ClientChannel == null ? ChannelState.None : (ChannelState) ClientChannel.State;
    }
  }
}
