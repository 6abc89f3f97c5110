/*
 * Simulates the PLC. Connected is true only while DoWork runs, between start and cancellation. Two
 * pairs of panel buttons raise TrayEvent and FPCConnectEvent for tray 0 or 1. The handlers run on
 * thread-pool threads, not on the panel's UI thread. The provider creates one service per
 * container item.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using SysaLix.Common;
using SysaLix.Service;

namespace KeyboardBacklight.Modules.VirtualHardwareController
{
    /// <summary>
    /// A machine without a PLC: its panel raises the tray and FPC events by hand.
    /// </summary>
    [ServiceVersion("1.0.0.0")]
    public class VirtualHardwareService : ServiceComponentBase, IControlPanel, IHardwareController
    {
        private Form _panel;

        public VirtualHardwareService(ContainerItem containerItem)
        {
            ContainerItem = containerItem;
            RoleInterfaces = new[] { typeof(IHardwareController) };
        }

        public ContainerItem ContainerItem { get; }

        public bool Connected { get; private set; }

        /// <summary>
        /// This is a settable delegate rather than an event, so assigning it replaces any earlier
        /// handler.
        /// </summary>
        public Action<int> TrayEvent { get; set; }

        public event EventHandler<int> FPCConnectEvent;

        public override IActionResult DoWork(ServiceContext context, CancellationToken cancellationToken)
        {
            Connected = true;
            context.ReportStatus(ServiceState.Running);
            cancellationToken.WaitHandle.WaitOne();
            // Reset once cancellation arrives, so consumers see the machine as disconnected after
            // the service stops.
            Connected = false;
            return ActionResult.OK;
        }

        public override IRoleInterface GetInterface(Type interfaceType)
        {
            return this;
        }

        public void RaiseTrayEvent(int trayIndex)
        {
            // With no handler assigned this does nothing; otherwise the handler runs on the
            // caller's thread.
            TrayEvent?.Invoke(trayIndex);
        }

        public void RaiseFPCConnectEvent(int trayIndex)
        {
            FPCConnectEvent?.Invoke(this, trayIndex);
        }

        /// <summary>
        /// Shows the panel without blocking; a second call brings the open panel forward.
        /// </summary>
        public IActionResult ShowControlPanel(ServiceContext context)
        {
            // A modeless form is disposed when the user closes it, so a closed panel is rebuilt,
            // not shown again.
            if (_panel == null || _panel.IsDisposed)
            {
                _panel = new Form { Text = "虚拟机台", ClientSize = new Size(260, 90), TopMost = true };
                for (int i = 0; i < 2; i++)
                {
                    // A copy per pass is needed because the lambdas capture the variable itself;
                    // capturing i would make both buttons see 2 after the loop.
                    var index = i;
                    var tray = new Button { Text = $"转盘{i + 1}到位", Left = 10 + i * 125, Top = 10, Width = 115 };
                    // Queued to the thread pool so a slow handler does not freeze the panel;
                    // button i raises index i, so "转盘1" sends 0.
                    tray.Click += (_, __) => ThreadPool.QueueUserWorkItem(_ => RaiseTrayEvent(index));
                    var fpc = new Button { Text = $"工位{i + 1}点亮", Left = 10 + i * 125, Top = 50, Width = 115 };
                    fpc.Click += (_, __) => ThreadPool.QueueUserWorkItem(_ => RaiseFPCConnectEvent(index));
                    _panel.Controls.Add(tray);
                    _panel.Controls.Add(fpc);
                }
            }
            _panel.Show();
            _panel.Activate();
            return ActionResult.OK;
        }
    }

    [ServiceProvider("虚拟机台")]
    [ProviderVersion("1.0.0.0")]
    public class VirtualHardwareServiceProvider : ServiceProvider
    {
        public override IActionResult<IServiceComponent> CreateInstance(ContainerItem containerItem)
        {
            return new ActionResult<IServiceComponent>(new VirtualHardwareService(containerItem));
        }
    }
}
