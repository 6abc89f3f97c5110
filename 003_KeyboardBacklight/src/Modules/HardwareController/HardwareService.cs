/*
 * Runs the PLC handshake for the backlight fixture as a hosted service. Once the MX communication
 * role keyed "0" is running, DoWork starts three polling tasks that share its client and waits for
 * all of them. One task writes an alternating heartbeat word and tracks link state. One waits for
 * the tray-ready words, runs TrayEvent, then writes the finished flag and clears the tray words.
 * One watches two station words and raises FPCConnectEvent with index 0 or 1 before clearing them.
 * All addresses and the heartbeat period are read from Config on every pass.
 */
using SysaLix.Common;
using SysaLix.MxComponent;
using SysaLix.Service;
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;

namespace KeyboardBacklight.Modules.HardwareController
{
    /// <summary>
    /// 点灯治具机械同步服务主体；负责与三菱 PLC 建立握手、交互触发转盘与工位事件
    /// 使用前需完成 <see cref="IMxService"/> 连接配置，并通过 <see cref="Config"/> 设置交互地址。
    /// </summary>
    internal sealed class HardwareService : ServiceComponentBase, IConfigurable, IHardwareController, IRoleInterface
    {
        /// <summary>
        /// PLC 连通状态缓存；避免重复输出状态日志
        /// </summary>
        private bool _connected;

        /// <summary>
        /// 获取已连接的 MX 服务代理；未连接时返回 null
        /// </summary>
        public IMxService Proxy { get; private set; }

        /// <summary>
        /// 容器内部服务项指针
        /// </summary>
        public ContainerItem ContainerItem { get; }

        /// <summary>
        /// 当前 PLC 四线交互是否连通；经心跳地址持续验证
        /// </summary>
        public bool Connected => _connected;

        /// <summary>
        /// 机械交互配置；可在注册服务前调整地址，用于适配不同机型
        /// </summary>
        public HardwareServiceConfig Config { get; } = new HardwareServiceConfig();

        /// <summary>
        /// Only stores the container item and declares roles; no PLC access happens until DoWork
        /// runs.
        /// </summary>
        public HardwareService(ContainerItem containerItem)
        {
            ContainerItem = containerItem;
            // The dependency slot is keyed "0", and DoWork looks it up with the same key, so the
            // two strings must stay equal.
            DependencyInterface = new[]
            {
                new RoleDependent("0", "三菱PLC通讯代理", "三菱PLC通讯代理", typeof(IMxService))
            };
            // Advertises IHardwareController as the role other services can request; GetInterface
            // answers every request with this instance.
            RoleInterfaces = new[]
            {
                typeof(IHardwareController)
            };
        }

        /// <inheritdoc/>
        /// <remarks>
        /// 服务生命周期内部流程：连接依赖 IMxService -> 启动心跳轮询 -> 启动来料交互轮询
        /// -> 启动工位 FPC 事件轮询 -> 等待全部轮询结束。
        /// </remarks>
        public override IActionResult DoWork(ServiceContext context, CancellationToken cancellationToken)
        {
            // The finally clears Proxy however DoWork leaves: early return, exception, or after
            // all polling tasks end.
            try
            {
                //等待 MX 控件代理
                var mxServiceResult = context.GetRole<IMxService>("0");
                // A failed role lookup is returned unchanged, so the caller sees the dependency's
                // own code and message.
                if (!mxServiceResult.Success)
                {
                    return mxServiceResult;
                }
                // Waits up to 10000 ms for the MX service to reach Running; on timeout DoWork
                // returns -1 without starting any polling.
                if (!mxServiceResult.Data.ContainerItem.WaitingForStatus(ServiceState.Running, 10000))
                {
                    context.OutputMessage("等待MX控件代理超时", MessageLevel.Error);
                    return new ActionResult(-1, "等待MX控件代理超时");
                }
                // This one client object is shared by all three polling tasks below.
                var mxClient = mxServiceResult.Data.Proxy;
                if (mxClient == null)
                {
                    context.OutputMessage("MX控件代理未运行", MessageLevel.Error);
                    return new ActionResult(-1, "MX控件代理未运行");
                }

                // The heartbeat alternates 0 and 1 only after a successful write, so the PLC sees
                // no change while writes fail.
                var heartbeatTask = Task.Run(() =>
                {
                    // Starts at 0, so the written sequence is 0, 1, 0, 1 and so on, with the first
                    // write one HeartbeatInterval after start (1000 ms by default).
                    var heartBitValue = (ushort)0;
                    while (!cancellationToken.IsCancellationRequested)
                    {
                        // Sleeping before the write means cancellation is noticed up to one
                        // interval late, and a changed HeartbeatInterval applies from the next
                        // pass.
                        Thread.Sleep(Config.HeartbeatInterval);
                        var beatResult = mxClient.WriteUint16(Config.HeartbeatAddress, heartBitValue);
                        // A return code of 0 counts as success; any other code marks the link
                        // down.
                        if (beatResult == 0)
                        {
                            SetConnected(context, true);
                            // (n + 1) % 2 flips 0 to 1 and 1 to 0.
                            heartBitValue = (ushort)((heartBitValue + 1) % 2);
                        }
                        else
                        {
                            SetConnected(context, false);
                        }
                    }
                });

                var event1 = Task.Run(() =>
                {
                    // The PLC raises TrayReady, this side runs the handler, then reports finished
                    // and clears the ready words, which ends the handshake for that signal.
                    while (!cancellationToken.IsCancellationRequested)
                    {
                        var readResult = mxClient.ReadUint16(Config.TrayReady, out var value);
                        // Only a successful read of exactly 1 goes on; a read error or any other
                        // value retries after 500 ms.
                        if (readResult != 0 || value != 1)
                        {
                            Thread.Sleep(500);
                            continue;
                        }
                        // A read error here also retries, and TrayReady stays 1, so the same
                        // signal is picked up on the next pass.
                        var readResult1 = mxClient.ReadUint16(Config.TrayReady1, out var value1);
                        if (readResult1 != 0)
                        {
                            Thread.Sleep(500);
                            continue;
                        }
                        // value is already 1 here, so the index depends only on TrayReady1. A
                        // value of 1 gives tray 0, while 0, 2 or any other value gives tray 1.
                        var trayIndex = (value == 1 && value1 == 1) ? 0 : 1;
                        // An exception from the tray handler is logged and tray polling goes on,
                        // and the finally writes still reach the PLC.
                        try
                        {
                            context.OutputMessage($"进料信号事件{trayIndex}", MessageLevel.Information);
                            // The callback runs on this polling thread, so tray polling waits
                            // until it returns.
                            OnTrayEvent(trayIndex);
                            context.OutputMessage($"事件完成{trayIndex}", MessageLevel.Information);
                        }
                        catch (Exception ex)
                        {
                            context.OutputMessage($"转盘 {trayIndex} 进料事件处理失败->{ex.Message}", MessageLevel.Error);
                        }
                        finally
                        {
                            // Runs after every handled signal in this order: InspectionFinished
                            // set to 1, then TrayReady, TrayReady1 and TrayReady2 cleared to 0. A
                            // failing write marks the link down, but the following writes are
                            // still tried. Clearing TrayReady is what stops the next pass from
                            // handling the same signal again.
                            if (mxClient.WriteUint16(Config.InspectionFinished, 1) != 0)
                            {
                                SetConnected(context, false);
                            }
                            if (mxClient.WriteUint16(Config.TrayReady, 0) != 0)
                            {
                                SetConnected(context, false);
                            }
                            if (mxClient.WriteUint16(Config.TrayReady1, 0) != 0)
                            {
                                SetConnected(context, false);
                            }
                            if (mxClient.WriteUint16(Config.TrayReady2, 0) != 0)
                            {
                                SetConnected(context, false);
                            }
                           
                        }
                    }
                });

                var event2 = Task.Run(() =>
                {
                    // Each pass checks station 0, then station 1, then sleeps 200 ms, so both
                    // stations can fire in the same pass.
                    while (!cancellationToken.IsCancellationRequested)
                    {
                        var readResult = mxClient.ReadUint16(Config.FPCEvent1, out var value1);
                        // A read error is treated like no signal, and the word is read again on
                        // the next pass.
                        if (readResult == 0 && value1 == 1)
                        {
                            var trayIndex1 = 0;
                            context.OutputMessage($"点亮通知事件{trayIndex1}", MessageLevel.Information);
                            try
                            {
                                // Handlers run synchronously on this task, so a slow handler
                                // delays polling of both stations.
                                OnFpcConnectEvent(trayIndex1);
                            }
                            catch (Exception ex)
                            {
                                context.OutputMessage($"工位 {trayIndex1} FPC事件处理失败->{ex.Message}", MessageLevel.Error);
                            }
                            // The word is cleared even if the handler threw, so a failed handler
                            // is not retried for the same signal. If the write fails, the word
                            // stays 1 and the event is raised again on the next pass.
                            var writeResult = mxClient.WriteUint16(Config.FPCEvent1, 0);
                            if (writeResult != 0)
                            {
                                SetConnected(context, false);
                            }
                            else
                            {
                                context.OutputMessage($"点亮通知事件完成{trayIndex1}", MessageLevel.Information);
                            }
                        }
                        // Same handling as station 0, using the FPCEvent2 word and index 1.
                        var readResult2 = mxClient.ReadUint16(Config.FPCEvent2, out var value2);
                        if (readResult2 == 0 && value2 == 1)
                        {
                            int trayIndex2 = 1;
                            context.OutputMessage($"点亮通知事件{trayIndex2}", MessageLevel.Information);
                            try
                            {
                                OnFpcConnectEvent(trayIndex2);
                            }
                            catch (Exception ex)
                            {
                                context.OutputMessage($"工位 {trayIndex2} FPC事件处理失败->{ex.Message}", MessageLevel.Error);
                            }
                            var writeResult = mxClient.WriteUint16(Config.FPCEvent2, 0);
                            if (writeResult != 0)
                            {
                                SetConnected(context, false);
                            }
                            else
                            {
                                context.OutputMessage($"点亮通知事件完成{trayIndex2}", MessageLevel.Information);
                            }
                        }
                        Thread.Sleep(200);
                    }
                });
                //报告服务已运行
                context.ReportStatus(ServiceState.Running);

                // Each loop exits only after cancellation is requested, so DoWork blocks here for
                // the service's whole running life and only then returns OK.
                Task.WaitAll(event2, event1, heartbeatTask);
                return ActionResult.OK;
            }
            finally
            {
                //释放相关资源 
                Proxy = null;
            }
        }

        /// <summary>
        /// 统一更新连通状态并输出状态变更日志
        /// </summary>
        private void SetConnected(ServiceContext context, bool connected)
        {
            // Called from all three polling tasks. Only a change of state is logged, so repeated
            // failures give one disconnect message until a heartbeat write succeeds again.
            if (_connected == connected)
            {
                return;
            }

            _connected = connected;
            if (connected)
            {
                context.OutputMessage("PLC 已连接", MessageLevel.Information);
            }
            else
            {
                context.OutputMessage("PLC 已断开", MessageLevel.Error);
            }
        }
        /// <inheritdoc/>
        public override IRoleInterface GetInterface(Type interfaceType)
        {
            // Ignores interfaceType and returns this instance for any request.
            return this;
        }

        #region 实现 IConfigurable 接口
        public IConfigData GetConfigData()
        {
            // Returns the live Config object, so edits made through it reach the running loops on
            // their next pass.
            return Config;
        }

        public IActionResult ApplyConfigData()
        {
            // Nothing is applied here because the loops read Config directly on each pass.
            return ActionResult.OK;
        }
        #endregion

        #region 硬件机台事件回报
        /// <summary>
        /// FPC点灯通知事件事件
        /// </summary>
        public event EventHandler<int> FPCConnectEvent;

        /// <summary>
        /// 转盘来料信号回调入口
        /// </summary>
        public Action<int> TrayEvent
        {
            get;
            set;
        }

        /// <summary>
        /// 触发 <see cref="TrayEvent"/> 回调入口
        /// </summary>
        /// <param name="trayIndex">转盘序号（0 或 1）</param>
        private void OnTrayEvent(int trayIndex)
        {
            // With no callback set nothing is invoked, but the tray loop still writes the finished
            // flag and clears the tray words.
            TrayEvent?.Invoke(trayIndex);
        }

        /// <summary>
        /// 触发 <see cref="FPCConnectEvent"/> 事件通知
        /// </summary>
        /// <param name="trayIndex">工位序号（0 或 1）</param>
        private void OnFpcConnectEvent(int trayIndex)
        {
            // Raised with this service as sender and the station index as argument: 0 for
            // FPCEvent1, 1 for FPCEvent2.
            FPCConnectEvent?.Invoke(this, trayIndex);
        }
        #endregion
    }
    #region 配置
    /// <summary>
    /// 机台交互配置；描述与三菱 PLC 握手所需的地址与间隔
    /// </summary>
    public class HardwareServiceConfig : ConfigDataBase
    {
        /// <summary>
        /// 心跳写入地址；每秒交替写入 <c>0</c> 与 <c>1</c>
        /// </summary>
        [DisplayName("心跳地址")]
        public string HeartbeatAddress { get; set; } = "D5000";

        /// <summary>
        /// 心跳轮询间隔，单位毫秒
        /// </summary>
        [DisplayName("心跳间隔(ms)")]
        public int HeartbeatInterval { get; set; } = 1000;

        /// <summary>
        /// 进料转盘信号交互地址；PLC 在转盘到位时写入 <c>1</c>
        /// </summary>
        [DisplayName("转盘到位信号地址")]
        public string TrayReady { get; set; } = "D6000";
        /// <summary>
        /// 转盘1到位信号交互地址；值为 <c>1</c> 时对应转盘序号 0
        /// </summary>
        [DisplayName("转盘1到位信号地址")]
        public string TrayReady1 { get; set; } = "D6002";
        /// <summary>
        /// 转盘2到位信号交互地址；事件处理后清零
        /// </summary>
        [DisplayName("转盘2到位信号地址")]
        public string TrayReady2 { get; set; } = "D6004";

        /// <summary>
        /// 工位 1（序号 0）来料完成通知交互地址；PLC 侧写入 <c>1</c> 代表点亮测量体准备完成
        /// </summary>
        [DisplayName("点亮通知工位1地址")]
        public string FPCEvent1 { get; set; } = "D6008";

        /// <summary>
        /// 工位 2（序号 1）来料完成通知交互地址；PLC 侧写入 <c>1</c> 代表点亮测量体准备完成
        /// </summary>
        [DisplayName("点亮通知工位2地址")]
        public string FPCEvent2 { get; set; } = "D6010";

        /// <summary>
        /// 检测结果输出交互地址；客户端写入 <c>1</c> 表示结果输出完成
        /// </summary>
        [DisplayName("检测完成信号输出地址")]
        public string InspectionFinished { get; set; } = "D5002";
    }
    #endregion

    /// <summary>
    /// 点灯治具机械同步服务提供器
    /// </summary>
    [ServiceProvider("机台交互服务")]
    [ProviderVersion("1.0.0.0")]
    public class HardwareServiceProvider : ServiceProvider
    {
        /// <inheritdoc/>
        /// <remarks>
        /// 服务提供器职能：根据配置创建机台交互服务实例。
        /// </remarks>
        public override IActionResult<IServiceComponent> CreateInstance(ContainerItem containerItem)
        {
            // Each call creates a new, not yet started service bound to the given container item.
            return new ActionResult<IServiceComponent>(new HardwareService(containerItem));
        }
    }
}
