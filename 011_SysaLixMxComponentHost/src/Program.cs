using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using SysaLix.MxComponent.Internal;

namespace SysaLix.MxComponent.Host
{
    /// <summary>
    /// The host process that MxComponentHost starts: serves MxActUtlType at one address, writes
    /// "Ready" and then that address on standard output, and ends with the process given by -pid.
    /// Arguments: -pid N, -p NamedPipe|Tcp, -port N, -all (Tcp on the machine's name, not only
    /// 127.0.0.1), -nocheck (does not watch the -pid process), -uri U (serve at U instead).
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            int pid = 0, port = 0;
            var protocol = Protocol.NamedPipe;
            string uri = null;
            bool allowLan = false, noCheck = false;
            for (var i = 0; i < args.Length; i++)
            {
                switch (args[i].ToLowerInvariant())
                {
                    case "-pid": pid = int.Parse(args[++i]); break;
                    case "-p": protocol = (Protocol)Enum.Parse(typeof(Protocol), args[++i], true); break;
                    case "-port": port = int.Parse(args[++i]); break;
                    case "-all": allowLan = true; break;
                    case "-nocheck": noCheck = true; break;
                    case "-uri": uri = args[++i]; break;
                }
            }

            try
            {
                if (uri == null && protocol == Protocol.Tcp)
                    uri = $"net.tcp://{(allowLan ? Dns.GetHostName() : "127.0.0.1")}:{(port > 0 ? port : FreePort())}/SysaLix.MxComponent";
                else if (uri == null)
                    uri = $"net.pipe://localhost/SysaLix.MxComponent/{Process.GetCurrentProcess().Id}";

                using (var service = new MxActUtlType())
                {
                    var host = new ServiceHost(service);
                    host.AddServiceEndpoint(typeof(IMxActUtlType), MxChannel.GetBinding(uri), uri);
                    host.Open();
                    Console.WriteLine("Ready");
                    Console.WriteLine(uri);
                    Console.Out.Flush();

                    // Polled: under Mono, waiting on a process that is not a child returns at once.
                    while (noCheck || pid == 0 || IsRunning(pid))
                        Thread.Sleep(500);
                    host.Abort();
                }
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
        }

        private static bool IsRunning(int pid)
        {
            try
            {
                return !Process.GetProcessById(pid).HasExited;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
