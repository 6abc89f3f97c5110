using SysaLix.Service;

namespace SysaLix.MxComponent
{
    /// <summary>
    /// The "三菱PLC通讯代理" role: a running service holding a connected MX client.
    /// </summary>
    public interface IMxService : IRoleInterface
    {
        ContainerItem ContainerItem { get; }
        IMxActUtlTypeClient Proxy { get; }
    }
}
