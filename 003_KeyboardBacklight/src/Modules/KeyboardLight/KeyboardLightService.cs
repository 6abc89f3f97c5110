/*
 * Drives a lighting fixture on a serial port. DoWork opens the port, starts a GOODiXProtocol on
 * its stream and publishes it in _protocol until cancellation, then clears it, closes the stream
 * and stops the protocol. Each fixture command goes through Send, which takes a snapshot of
 * _protocol and holds _lock while it waits for the reply, so this service never has two commands
 * in flight at once. GetCurrent also waits for the fixture's notification and acknowledges it.
 * CommandData builds each command body as the attributes of one param element.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Security;
using System.Threading;
using System.Xml;
using KeyboardBacklight.Modules.Goodix;
using SysaLix.Cocoa.SDK;
using SysaLix.Common;
using SysaLix.Service;

namespace KeyboardBacklight.Modules.KeyboardLight
{
    /// <summary>
    /// PortName, BaudRate and Timeout are read only when DoWork starts, so a changed value takes
    /// effect on the next run; ApplyConfigData does nothing with them.
    /// </summary>
    public class KeyboardLightConfig : ConfigDataBase
    {
        [DisplayName("端口名称")]
        public string PortName { get; set; } = "COM2";

        [DisplayName("比特率")]
        public int BaudRate { get; set; } = 115200;

        [DisplayName("应答超时(ms)")]
        public int Timeout { get; set; } = 10000;

        /// <summary>
        /// Not used by this service itself; it is only handed out through the AutoTuneTimes
        /// property. The default is 0.
        /// </summary>
        [DisplayName("不达标复测次数")]
        public int AutoTuneTimes { get; set; }
    }

    /// <summary>
    /// Attributes of a command body, sent as &lt;param name="value" …/&gt;.
    /// </summary>
    public class CommandData : ICommandData
    {
        /// <summary>
        /// Keyed by attribute name, so setting the same name again replaces its value and each
        /// attribute is written once.
        /// </summary>
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public object this[string name]
        {
            set => _values[name] = value;
        }

        public string ToXml()
        {
            // Values are formatted with the invariant culture, so 1.5 never becomes 1,5, and then
            // escaped for use inside quotes. For example, light=2 and sn="A&B" give <param
            // light="2" sn="A&amp;B"/>. An empty body gives <param />. An enum value is written as
            // its name.
            return "<param " + string.Join(" ", _values.Select(d =>
                $"{d.Key}=\"{SecurityElement.Escape(Convert.ToString(d.Value, CultureInfo.InvariantCulture))}\"")) + "/>";
        }
    }

    [ServiceProvider("GOODiX点灯治具"), ProviderVersion("1.0.0.0")]
    public class KeyboardLightProvider : ServiceProvider
    {
        public override IActionResult<IServiceComponent> CreateInstance(ContainerItem containerItem)
        {
            return new ActionResult<IServiceComponent>(new KeyboardLightService(containerItem));
        }
    }

    /// <summary>
    /// The lighting fixture on a serial port, driven with GOODiXProtocol commands; devId is the
    /// tray (station) index. A reply's result 0 is success, any other value is passed on as the
    /// code (204: the fixture stops the tries of a layer).
    /// </summary>
    [ServiceVersion("1.0.0.0")]
    public class KeyboardLightService : ServiceComponentBase, IConfigurable, IKeyboardLight
    {
        public const int CmdPrepare = 1;
        public const int CmdSetLight = 2;
        public const int CmdLightUpTest = 3;
        public const int CmdReadCurrent = 4;
        public const int CmdReportResult = 5;
        public const int CmdStop = 6;
        /// <summary>Sent by the fixture after CmdReadCurrent: current="mA".</summary>
        public const int NotifyCurrent = 1;

        private readonly object _lock = new object();
        private GOODiXProtocol _protocol;

        public KeyboardLightService(ContainerItem containerItem)
        {
            ContainerItem = containerItem;
            RoleInterfaces = new[] { typeof(IKeyboardLight) };
        }

        public ContainerItem ContainerItem { get; }

        public KeyboardLightConfig Config { get; } = new KeyboardLightConfig();

        /// <summary>The name a material's KeyboardLightCtrl selects: the service's own name.</summary>
        public string Name => ContainerItem?.Name;

        public int AutoTuneTimes => Config.AutoTuneTimes;

        public override IActionResult DoWork(ServiceContext context, CancellationToken cancellationToken)
        {
            try
            {
                // The try block also covers port and protocol construction, so a port that cannot
                // open ends DoWork with a failed result instead of throwing.
                using (var port = new SerialPort(Config.PortName, Config.BaudRate))
                {
                    // Virtual, so a subclass can supply a different stream.
                    var stream = OpenPort(port);
                    using (var protocol = new GOODiXProtocol(stream) { Timeout = Config.Timeout })
                    {
                        protocol.Start();
                        // Published only after Start, so a command sent earlier gets the
                        // not-running result.
                        _protocol = protocol;
                        context.ReportStatus(ServiceState.Running);
                        cancellationToken.WaitHandle.WaitOne();
                        // Cleared before shutdown, so new calls fail at once with not-running. A
                        // call that already took its snapshot may still hit the closing protocol;
                        // its exception is caught in Send or GetCurrent.
                        _protocol = null;
                        // Closing the stream first ends the receive loop's blocking read.
                        stream.Close();
                        protocol.Stop();
                    }
                }
                return ActionResult.OK;
            }
            catch (Exception ex)
            {
                // Also cleared on failure, so later commands report not-running rather than use a
                // broken protocol.
                _protocol = null;
                return new ActionResult(-1, ex);
            }
        }

        /// <summary>
        /// Opens the port and returns the stream the protocol runs on.
        /// </summary>
        protected virtual Stream OpenPort(SerialPort port)
        {
            port.Open();
            return port.BaseStream;
        }

        public IActionResult BeforeStartInspection(int trayIndex)
        {
            return Send(CmdPrepare, trayIndex, null);
        }

        public IActionResult SetLight(int trayIndex, Light light, KeyboardLightEnv env, string serialNumber)
        {
            // The light is sent as its number and env as its enum name.
            return Send(CmdSetLight, trayIndex, new CommandData { ["light"] = (int)light, ["env"] = env, ["sn"] = serialNumber });
        }

        public IActionResult LightUpTest(int trayIndex, string serialNumber)
        {
            return Send(CmdLightUpTest, trayIndex, new CommandData { ["sn"] = serialNumber });
        }

        public IActionResult ReportResult(ResultType result, KeyboardBacklightTrayItem trayItem)
        {
            return Send(CmdReportResult, trayItem.TrayIndex, new CommandData { ["result"] = (int)result, ["sn"] = trayItem.SerialNumber });
        }

        public IActionResult Stop(int trayIndex)
        {
            return Send(CmdStop, trayIndex, null);
        }

        /// <summary>
        /// Asks for a reading and waits for the fixture's notification; -1 on any failure.
        /// </summary>
        public float GetCurrent(int trayIndex)
        {
            // A local copy, so DoWork clearing _protocol mid-call cannot turn this reference null.
            var protocol = _protocol;
            if (protocol == null) return -1;
            try
            {
                lock (_lock)
                {
                    // A missing reply or any nonzero result gives -1, the same value as every
                    // other failure here.
                    if (!protocol.SendCommand(CmdReadCurrent, trayIndex, out var code) || code != 0) return -1;
                    // Matches only the current notification from this tray, and waits at most the
                    // protocol's reply timeout.
                    if (!protocol.WaitNotify(NotifyCurrent, trayIndex, out var notify, protocol.Timeout)) return -1;
                    // Acknowledges the notification by echoing its id, device and uid; the
                    // acknowledgement's own result is ignored.
                    protocol.ReplyNotify(notify.NotifyId, notify.DevId, notify.Uid, out _);
                    var doc = new XmlDocument();
                    doc.LoadXml(notify.Xml);
                    // For example, current="12.5" gives 12.5. A missing or unparsable attribute
                    // gives -1.
                    return float.TryParse(doc.DocumentElement?.GetAttribute("current"), NumberStyles.Float,
                        CultureInfo.InvariantCulture, out var current) ? current : -1;
                }
            }
            catch (Exception)
            {
                return -1;
            }
        }

        private IActionResult Send(int cmdId, int trayIndex, CommandData data)
        {
            var protocol = _protocol;
            if (protocol == null)
            {
                return new ActionResult(-1, $"点灯治具[{Name}]未运行");
            }
            try
            {
                lock (_lock)
                {
                    // A null body, as with CmdPrepare and CmdStop, selects the SendCommand
                    // overload without a body.
                    var replied = data == null
                        ? protocol.SendCommand(cmdId, trayIndex, out var code)
                        : protocol.SendCommand(cmdId, trayIndex, data, out code);
                    if (!replied)
                    {
                        return new ActionResult(-1, $"点灯治具[{Name}]无应答");
                    }
                    // A nonzero result is passed on as the code; for example, 204 returns a failed
                    // result with code 204.
                    return code == 0 ? ActionResult.OK : new ActionResult(code, $"点灯治具[{Name}]返回{code}");
                }
            }
            catch (Exception ex)
            {
                return new ActionResult(-1, ex);
            }
        }

        public override IRoleInterface GetInterface(Type interfaceType)
        {
            // Returns the service itself for any requested interface type.
            return this;
        }

        public IConfigData GetConfigData()
        {
            return Config;
        }

        public IActionResult ApplyConfigData()
        {
            // Nothing to apply here; settings are read when DoWork next opens the port.
            return ActionResult.OK;
        }
    }
}
