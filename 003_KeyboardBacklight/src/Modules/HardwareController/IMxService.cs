// Placed here until part 010 carries the PLC proxy service (issue 11); it belongs to 010's namespace.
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
