using System.IO;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using KeyboardBacklight.Modules.KeyboardLight;
using KeyboardLightFixture;
using SysaLix.Common;
using SysaLix.Service;

namespace Tests.KeyboardBacklight.Services
{
    /// <summary>
    /// The light service with its serial port replaced by an in-process loopback socket whose other
    /// end is the fixture stand-in (Mono's SerialPort cannot open a pseudo-terminal).
    /// </summary>
    public class FixtureLightService : KeyboardLightService
    {
        public FixtureLightService(ContainerItem item) : base(item) { }

        /// <summary>The peer of the last service started.</summary>
        public static LightFixture Fixture { get; private set; }

        protected override Stream OpenPort(SerialPort port)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var client = new TcpClient();
            client.Connect((IPEndPoint)listener.LocalEndpoint);
            Fixture = new LightFixture(listener.AcceptTcpClient().GetStream());
            listener.Stop();
            return client.GetStream();
        }
    }

    [ServiceProvider("点灯治具(测试)")]
    public class FixtureLightProvider : ServiceProvider
    {
        public override IActionResult<IServiceComponent> CreateInstance(ContainerItem containerItem)
            => new ActionResult<IServiceComponent>(new FixtureLightService(containerItem));
    }
}
