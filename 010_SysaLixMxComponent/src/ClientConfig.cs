/*
 * Holds a client's timing settings, defaulting to 5 seconds for connecting, 5 seconds per
 * communication and 1 minute between keep-alives.
 */
using System;

namespace SysaLix.MxComponent
{
    public class ClientConfig
    {
        /// <summary>
        /// 连接超时时间
        /// </summary>
        public TimeSpan ConnectTimeout { get; set; } = TimeSpan.FromSeconds(5);
        /// <summary>
        /// 通讯超时时间
        /// </summary>
        public TimeSpan CommunicationTimeout { get; set; } = TimeSpan.FromSeconds(5);
        /// <summary>
        /// 保持连接频率
        /// </summary>
        public TimeSpan KeepAliveInterval { get; set; } = TimeSpan.FromMinutes(1);
    }
}
