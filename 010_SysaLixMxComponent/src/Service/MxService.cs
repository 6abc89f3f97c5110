/*
 * Hosts the Mitsubishi MX control in a separate program and exposes a connected client. DoWork
 * reads Config when it starts the host at Config.Uri, connects a RemoteMxClient, publishes it as
 * Proxy and reports Running, then waits for cancellation. Config changes take effect on the next
 * run; ApplyConfigData does nothing.
 */
using System;
using System.ComponentModel;
using System.Threading;
using SysaLix.Common;
using SysaLix.MxComponent.Internal;
using SysaLix.Service;

namespace SysaLix.MxComponent
{
    /// <summary>
    /// 代理配置：宿主程序在本机 Uri 上提供 MX 控件服务
    /// </summary>
    public class MxServiceConfig : ConfigDataBase
    {
        [DisplayName("服务地址")]
        public string Uri { get; set; } = "net.tcp://127.0.0.1:8736/SysaLix.MxComponent";

        [DisplayName("宿主程序")]
        public string HostPath { get; set; } = "SysaLix.MxComponent.Host.exe";
    }

    /// <summary>
    /// Starts the host program at the configured address and keeps a client connected to it while
    /// the service runs; the host ends with this process or when the service stops.
    /// </summary>
    [ServiceVersion("1.0.0.0")]
    public class MxService : ServiceComponentBase, IConfigurable, IMxService
    {
        public MxService(ContainerItem containerItem)
        {
            ContainerItem = containerItem;
            RoleInterfaces = new[] { typeof(IMxService) };
        }

        public ContainerItem ContainerItem { get; }

        public MxServiceConfig Config { get; } = new MxServiceConfig();

        /// <summary>The connected client; null while the service is not running.</summary>
        public IMxActUtlTypeClient Proxy { get; private set; }

        public override IActionResult DoWork(ServiceContext context, CancellationToken cancellationToken)
        {
            // Both are disposed on every return path, failures included; the client is disposed
            // before the host.
            using (var host = new MxComponentHost(Config.HostPath))
            using (var client = new RemoteMxClient(Config.Uri))
            {
                // The host must serve the address before the client can connect to it.
                if (!host.Start(Config.Uri))
                {
                    return new ActionResult(-1, "宿主程序启动失败->" + host.SubProcessError);
                }
                var connected = client.Connect();
                if (!connected.Success)
                {
                    // Returned before Running is reported, with Proxy still null.
                    return connected;
                }
                // Proxy is set only after a successful connect, so callers never see a client from
                // this method that failed to connect.
                Proxy = client;
                context.OutputMessage("已连接 " + Config.Uri, MessageLevel.Information);
                context.ReportStatus(ServiceState.Running);
                cancellationToken.WaitHandle.WaitOne();
                // Cleared before the using blocks dispose the client, so later readers get null
                // rather than a disposed client.
                Proxy = null;
                return ActionResult.OK;
            }
        }

        public override IRoleInterface GetInterface(Type interfaceType)
        {
            // Returns itself for any requested type.
            return this;
        }

        public IConfigData GetConfigData()
        {
            return Config;
        }

        public IActionResult ApplyConfigData()
        {
            return ActionResult.OK;
        }
    }

    [ServiceProvider("三菱PLC通讯代理")]
    [ProviderVersion("1.0.0.0")]
    public class MxServiceProvider : ServiceProvider
    {
        public override IActionResult<IServiceComponent> CreateInstance(ContainerItem containerItem)
        {
            return new ActionResult<IServiceComponent>(new MxService(containerItem));
        }
    }
}
