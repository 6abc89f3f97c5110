using System;
using System.ServiceModel;

namespace SysaLix.MxComponent.Internal
{
    /// <summary>
    /// Wraps one client channel together with the proxy built on it. ChannelState follows the
    /// channel's own states, and IsDisposed turns true when the channel is released in the
    /// background, after which it should not be reused.
    /// </summary>
    internal interface IMxChannel
    {
        /// <summary>
        /// 当前客户端通信通道
        /// </summary>
        IClientChannel ClientChannel { get; }

        /// <summary>
        /// 当前调用代理对象
        /// </summary>
        IMxActUtlType Proxy { get; }

        /// <summary>
        /// 当前通道状态
        /// </summary>
        ChannelState ChannelState { get; }

        /// <summary>
        /// 通信通道在后台异常释放
        /// </summary>
        bool IsDisposed { get; }

        /// <summary>
        /// 打开通信通道。
        /// </summary>
        void Open();

        /// <summary>
        /// 关闭通信通道。
        /// </summary>
        void Close();

        /// <summary>
        /// Raised whenever ChannelState changes.
        /// </summary>
        event EventHandler ChannelStateChanged;
    }
}
