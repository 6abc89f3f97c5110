namespace SysaLix.MxComponent
{
    /// <summary>
    /// 通信通道状态
    /// </summary>
    public enum ChannelState
    {
        /// <summary>
        /// 通道已创建。
        /// </summary>
        Created,
        /// <summary>
        /// 通道正在打开。
        /// </summary>
        Opening,
        /// <summary>
        /// 已打开通道。这是可以使用 通道的状态。
        /// </summary>
        Opened,
        /// <summary>
        /// 关闭超时值已到达，并且通道正在关闭。
        /// </summary>
        Closing,
        /// <summary>
        /// 通道已关闭。这是 IChannel 对象的最终状态。
        /// </summary>
        Closed,
        /// <summary>
        /// 通道处于致命错误状态。应当放弃它并且不再尝试使用它。通常需要重新创建 ChannelFactory 才可尝试恢复发生故障的通道。
        /// </summary>
        Faulted,
        /// <summary>
        /// 不兼容的值。主要在内部使用。
        /// </summary>
        None
    }
}
