/*
 * Wraps one MxClient per instance: subclasses supply the connection URI via GetUri, Connect passes
 * it to the inner client, and the inner client's state changes are re-raised as
 * ChannelStateChanged with this object as sender.
 */
using SysaLix.Common;
using SysaLix.MxComponent.Internal;
using System;

namespace SysaLix.MxComponent
{
    public abstract class AbstractClient : IMxActUtlTypeClient, IDisposable
    {
        private readonly MxClient _mxClient;

        public IMxActUtlType Proxy { get => _mxClient?.Proxy; }
        public event EventHandler ChannelStateChanged;
        public ChannelState ChannelState { get => _mxClient.ChannelState; }
        public ClientConfig Config { get => _mxClient.Config; }

        protected AbstractClient()
        {
            _mxClient = new MxClient();
            // Routes through a virtual hook so a subclass can react to, or suppress, the
            // notification.
            _mxClient.ChannelStateChanged += (_, __) => OnConnectionStateChanged();
        }

        public virtual IActionResult Connect()
        {
            var uri = GetUri();
            // A failed URI result is returned unchanged, so the inner client is never asked to
            // connect without a URI.
            if (!uri.Success)
            {
                return uri;
            }
            return _mxClient.Connect(uri.Data);
        }

        public void Disconnect()
        {
            _mxClient.Close();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Closes the connection before disposing the inner client, whatever the value of
            // disposing.
            Disconnect();
            _mxClient.Dispose();
        }

        protected abstract IActionResult<string> GetUri();

        protected virtual void OnConnectionStateChanged()
        {
            ChannelStateChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
