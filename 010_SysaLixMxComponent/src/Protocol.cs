namespace SysaLix.MxComponent
{
    /// <summary>
    /// 通信协议
    /// </summary>
    public enum Protocol
    {
        /// <summary>
        /// 命名管道
        /// </summary>
        NamedPipe = 0,
        /// <summary>
        /// Tcp/Ip
        /// </summary>
        Tcp = 1
    }
}
