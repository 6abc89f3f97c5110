/*
 * Exercises the MxComponent remote-call stack end to end: a host executable runs as a child
 * process, a client connects to the URI it reports, and each test checks the results of PLC calls
 * made through the proxy. The TCP fixture is created once for the test class and shared, so device
 * values written by one test stay in that host for later tests. Tests that need their own host
 * start and dispose one locally. Calls report status as integer return codes, with 0 for success,
 * while a dead host surfaces as an exception.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using SysaLix.MxComponent;
using SysaLix.MxComponent.Internal;
using Xunit;

namespace Tests.MxComponent
{
    // The host program (011) is copied beside the tests; MxComponentHost starts it as the library does.
    public sealed class TcpHostFixture : IDisposable
    {
        /// <summary>
        /// Resolved by the host class and, in the parent-exit test, against the test base
        /// directory, so the executable must sit beside the test assembly.
        /// </summary>
        public const string HostExe = "SysaLix.MxComponent.Host.exe";
        internal MxComponentHost Host { get; } = new MxComponentHost(HostExe);
        public RemoteMxClient Client { get; }

        /// <summary>
        /// Any failed assertion here fails construction, so every test in the class fails before
        /// running if the host cannot start or accept a connection.
        /// </summary>
        public TcpHostFixture()
        {
            var uri = Host.Start(Protocol.Tcp);
            Assert.StartsWith("net.tcp://127.0.0.1:", uri);
            Client = new RemoteMxClient(uri);
            Assert.True(Client.Connect().Success);
        }

        /// <summary>
        /// The client is disposed before the host it talks to.
        /// </summary>
        public void Dispose()
        {
            Client.Dispose();
            Host.Dispose();
        }
    }

    public class MxComponentTests : IClassFixture<TcpHostFixture>
    {
        private readonly TcpHostFixture _fixture;
        public MxComponentTests(TcpHostFixture fixture) { _fixture = fixture; }

        /// <summary>
        /// Binds port 0 so the OS picks an unused port, reads it back and releases it for the host
        /// to bind.
        /// </summary>
        internal static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void EveryCallFamilyRoundTripsOverNetTcp()
        {
            var plc = _fixture.Client.Proxy;
            plc.MxSetActLogicalStationNumber(1);
            plc.MxSetPassword("");
            Assert.Equal(0, plc.MxOpen());
            Assert.Equal(0, plc.MxConnect());

            // Block calls address consecutive devices, so this fills D100, D101 and D102 with 1,
            // -2 and 3.
            Assert.Equal(0, plc.MxWriteDeviceBlock("D100", 3, new[] { 1, -2, 3 }));
            Assert.Equal(0, plc.MxReadDeviceBlock("D100", 3, out var block));
            Assert.Equal(new[] { 1, -2, 3 }, block);
            // Random calls take device names separated by newlines, one value per name in the same
            // order.
            Assert.Equal(0, plc.MxWriteDeviceRandom("D300\nM7", 2, new[] { 8, 1 }));
            // Reads back values from both earlier writes: D102 and D100 from the block, M7 from
            // the random write.
            Assert.Equal(0, plc.MxReadDeviceRandom("D102\nD100\nM7", 3, out var random));
            Assert.Equal(new[] { 3, 1, 1 }, random);

            Assert.Equal(0, plc.MxWriteDeviceBlock2("D110", 2, new short[] { 4, 5 }));
            // This rewrites D300 from 8 to 9, which the random read below confirms.
            Assert.Equal(0, plc.MxWriteDeviceRandom2("D112\nD300", 2, new short[] { 6, 9 }));
            // Reads D110 to D112, joining the two block words with the word written by the random
            // call.
            Assert.Equal(0, plc.MxReadDeviceBlock2("D110", 3, out var block2));
            Assert.Equal(new short[] { 4, 5, 6 }, block2);
            Assert.Equal(0, plc.MxReadDeviceRandom2("D300\nD111", 2, out var random2));
            Assert.Equal(new short[] { 9, 5 }, random2);

            // Writes 7 and 8 at offsets 4 and 5, so reading one word from offset 5 returns 8.
            Assert.Equal(0, plc.MxWriteBuffer(0x10, 4, 2, new short[] { 7, 8 }));
            Assert.Equal(0, plc.MxReadBuffer(0x10, 5, 1, out var buffer));
            Assert.Equal(new short[] { 8 }, buffer);

            Assert.Equal(0, plc.MxSetDevice("D200", -5));
            Assert.Equal(0, plc.MxGetDevice("D200", out var single));
            Assert.Equal(-5, single);
            Assert.Equal(0, plc.MxSetDevice2("D201", 12));
            Assert.Equal(0, plc.MxGetDevice2("D201", out var single2));
            Assert.Equal(12, single2);

            Assert.Equal(0, plc.MxSetClockData(2024, 5, 17, 5, 8, 30, 0));
            // Only the first four fields are compared; the time fields are discarded.
            Assert.Equal(0, plc.MxGetClockData(out var year, out var month, out var day, out var dayOfWeek, out _, out _, out _));
            Assert.Equal(new short[] { 2024, 5, 17, 5 }, new[] { year, month, day, dayOfWeek });

            Assert.Equal(0, plc.MxGetCpuType(out var cpuName, out _));
            Assert.False(string.IsNullOrEmpty(cpuName));
            Assert.Equal(0, plc.MxSetCpuStatus(0));
            Assert.Equal(0, plc.MxEntryDeviceStatus("D0", 1, 1, 0));
            Assert.Equal(0, plc.MxFreeDeviceStatus());
            Assert.True(plc.KeepAlive());

            // A read of no points gets the PLC's size error instead of a fault from the host.
            Assert.Equal(unchecked((int)0xF1000005), plc.MxReadDeviceBlock("D100", 0, out _));
            Assert.Equal(unchecked((int)0xF1000005), plc.MxReadDeviceBlock2("D100", 0, out _));
            Assert.Equal(0, plc.MxDisconnect());
            Assert.Equal(0, plc.MxClose());
        }

        [Fact]
        public void TypedHelpersKeepTheLowWordFirst()
        {
            var client = _fixture.Client;
            // The two words land as low word 1 in D400 and high word 2 in D401, as the raw read
            // shows.
            Assert.Equal(0, client.WriteInt32("D400", 0x00020001));
            Assert.Equal(0, client.Proxy.MxReadDeviceBlock2("D400", 2, out var words));
            Assert.Equal(new short[] { 1, 2 }, words);
            Assert.Equal(0, client.ReadInt32("D400", out var i32));
            Assert.Equal(0x00020001, i32);
            // A 32-bit value takes D402 and D403, so the next helper starts at D404.
            Assert.Equal(0, client.WriteUInt32("D402", 0xFFFF0001));
            Assert.Equal(0, client.ReadUInt32("D402", out var u32));
            Assert.Equal(0xFFFF0001, u32);
            // The float also fills two words, D404 and D405, which leaves D406 free for the 16-bit
            // write.
            Assert.Equal(0, client.WriteSingle("D404", -1.5f));
            Assert.Equal(0, client.ReadSingle("D404", out var f));
            Assert.Equal(-1.5f, f);
            Assert.Equal(0, client.WriteInt16("D406", -7));
            Assert.Equal(0, client.ReadInt16("D406", out var i16));
            Assert.Equal(-7, i16);
            // 65535 fills a whole 16-bit word and must read back as the same unsigned value, not
            // as a negative number.
            Assert.Equal(0, client.WriteUint16("D407", 65535));
            Assert.Equal(0, client.ReadUint16("D407", out var u16));
            Assert.Equal(65535, u16);
            Assert.Equal(0, client.WriteBool("M1", true));
            Assert.Equal(0, client.ReadBool("M1", out var bit));
            Assert.True(bit);
        }

        [Fact]
        public void ErrorCodesGetTheirText()
        {
            // A code with an exact entry returns text that starts with that code in hex and a
            // space.
            Assert.StartsWith("0xF1000005 ", ErrorCodeHelper.GetCodeMessage(unchecked((int)0xF1000005)));
            // A code inside a listed range gets the range's text, which starts with both bounds.
            Assert.StartsWith("0xF2020000~0xF202FFFF ", ErrorCodeHelper.GetCodeMessage(unchecked((int)0xF2021234)));
            // A code matching no entry or range gets the fixed fallback text.
            Assert.Equal("未知错误", ErrorCodeHelper.GetCodeMessage(-1));
        }

        [Fact]
        public void HostServesBasicHttpAtAGivenUri()
        {
            // Uses the HTTP binding at a caller-chosen address instead of a protocol the host
            // picks an address for.
            var uri = $"http://127.0.0.1:{FreePort()}/SysaLix.MxComponent";
            using (var host = new MxComponentHost(TcpHostFixture.HostExe))
            using (var client = new RemoteMxClient(uri))
            {
                // Starting with a given URI returns a bool, unlike the protocol overload, which
                // returns the URI it chose.
                Assert.True(host.Start(uri));
                Assert.True(client.Connect().Success);
                Assert.Equal(0, client.Proxy.MxWriteDeviceBlock2("D1", 2, new short[] { 3, 4 }));
                Assert.Equal(0, client.Proxy.MxReadDeviceBlock2("D1", 2, out var data));
                Assert.Equal(new short[] { 3, 4 }, data);
                // A second connect closes the channel that it replaces.
                using (var mx = new MxClient())
                {
                    Assert.True(mx.Connect(uri).Success);
                    var replaced = mx.ClientChannel;
                    Assert.True(mx.Connect(uri).Success);
                    Assert.Equal(System.ServiceModel.CommunicationState.Closed, replaced.State);
                }
            }
        }

        [Fact]
        public void ACallToADeadHostFails()
        {
            using (var host = new MxComponentHost(TcpHostFixture.HostExe))
            using (var client = new RemoteMxClient(host.Start(Protocol.Tcp)))
            {
                Assert.True(client.Connect().Success);
                Assert.Equal(0, client.WriteUint16("D5000", 1));
                // Kills the child process directly, bypassing the host's own shutdown.
                host.SubProcessInstance.Kill();
                // After the host dies the call throws, so no return code comes back from it.
                Assert.ThrowsAny<Exception>(() => client.WriteUint16("D5000", 0));
            }
        }

        [Fact]
        public void LocalHostStartsOverNamedPipeAndEndsWithItsParent()
        {
            // The named-pipe channel itself needs .NET on Windows; here the start and handshake run.
            using (var host = new MxComponentHost(TcpHostFixture.HostExe))
                Assert.StartsWith("net.pipe://localhost/", host.Start(Protocol.NamedPipe));

            // A host path that does not exist fails the connect with code -1 and a message,
            // without throwing.
            var result = new LocalMxClient("missing.exe").Connect();
            Assert.Equal(-1, result.Code);
            Assert.Equal("HostPath Invalidated", result.Message);

            // Starts the host with the id of a short-lived parent and the Tcp protocol, so the
            // host has a parent process to watch.
            using (var parent = Process.Start("sleep", "1"))
            using (var child = Process.Start(new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, TcpHostFixture.HostExe), $"-pid {parent.Id} -p Tcp") { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                parent.WaitForExit();
                // The host must exit within ten seconds of its parent ending; the kill keeps a
                // failing run from leaving the host process running.
                try { Assert.True(child.WaitForExit(10000)); }
                finally { if (!child.HasExited) child.Kill(); }
            }
        }
    }
}
