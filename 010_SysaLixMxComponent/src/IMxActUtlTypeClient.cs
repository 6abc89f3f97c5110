using System;
using System.ServiceModel;

using SysaLix.Common;

namespace SysaLix.MxComponent
{
    /// <summary>
    /// The client owns the connection to the host: Connect and Disconnect manage it, and Proxy is
    /// used for calls in between.
    /// </summary>
    public interface IMxActUtlTypeClient : IDisposable
    {
        /// <summary>
        /// 建立连接。
        /// </summary>
        /// <returns></returns>
        IActionResult Connect();

        /// <summary>
        /// 断开连接。
        /// </summary>
        void Disconnect();

        /// <summary>
        /// 获取当前调用代理
        /// </summary>
        IMxActUtlType Proxy { get; }

        /// <summary>
        /// 发生在通道状态改变时。
        /// </summary>
        event EventHandler ChannelStateChanged;

        /// <summary>
        /// 当前通道状态
        /// </summary>
        ChannelState ChannelState { get; }
    }
}
