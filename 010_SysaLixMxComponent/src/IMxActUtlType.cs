using System.ServiceModel;

namespace SysaLix.MxComponent
{
    /// <summary>
    /// Operations served by the host process. Every int result is 0 on success and a non-zero
    /// device error code otherwise; transport faults arrive as exceptions instead.
    /// </summary>
    [ServiceContract]
    public interface IMxActUtlType
    {
        /// <summary>
        /// 指定通信对象的通道号和IP地址。
        /// </summary>
        /// <param name="num">通道号</param>
        [OperationContract]
        void MxSetActLogicalStationNumber(int num);

        /// <summary>
        /// 设置密码，解除CPU模块的锁定状态。
        /// </summary>
        /// <param name="password">解锁密码</param>
        [OperationContract]
        void MxSetPassword(string password);

        /// <summary>
        /// 打开通信通道。
        /// </summary>
        /// <returns>已完成处理时返回0.发生错误时返回错误代码（非0）。</returns>
        [OperationContract]
        int MxOpen();

        /// <summary>
        /// 关闭通信通道。
        /// </summary>
        /// <returns>已完成处理时返回0.发生错误时返回错误代码（非0）。</returns>
        [OperationContract]
        int MxClose();

        /// <summary>
        /// 读取连接目标CPU模块的CPU型号和CPU型号识别码。
        /// </summary>
        /// <param name="szCpuName">CPU型号（WORD方向）</param>
        /// <param name="lplCpuCode">CPU型号识别码（请参阅下面内容。）0000H     QnUDVCPU、LCPU(计数器功能版除外)01H     构成CPU模块的可动模块(Motion CPU部)03H     构成CPU模块的模块(PLC CPU部)FF00H    基本型QCPU、High PerformanceModel QCPU、Process CPUFF01H    冗余型CPU(控制系统CPU部)FF02H    冗余型CPU(待机系统CPU部)FF03H    冗余型CPU(系统A)FF04H    冗余型CPU(系统B)</param>
        /// <returns>已完成处理时返回0.发生错误时返回错误代码（非0）。</returns>
        [OperationContract]
        int MxGetCpuType(out string szCpuName, out int lplCpuCode);

        /// <summary>
        /// 在程序执行中解除停止状态的CPU模块和开关设置为STOP的CPU模块的锁定状态，并使其执行RUN处理
        /// </summary>
        /// <param name="lOperation">
        /// 解除锁定的CPU模块范围0x0000   将对象CPU模块是开关设置为RUN的CPU模块时  ：仅解除对象CPU模块的锁定  将对象CPU模块是开关设置为STOP的CPU模块时：解除对象CPU模块和Multiple CPU系统中所有CPU模块的锁定0x0001   解除对象CPU模块的锁定0x0002     解除Multiple CPU系统中所有CPU模块的锁定
        /// </param>
        /// <returns>已完成处理时返回0.发生错误时返回错误代码（非0）。</returns>
        [OperationContract]
        int MxSetCpuStatus(int lOperation);
        /// <summary>
        /// 按Word单位批量读取CPU中软元件的值。
        /// </summary>
        /// <param name="szDevice">要批量读取的首软元件名 (请参阅联机帮助。)</param>
        /// <param name="lSize">要批量读取的点数（Word单位）</param>
        /// <param name="lplData">返回批量读取的值。并且，以带符号（BIN值）的形式返回。</param>
        /// <returns>已完成处理时返回0.发生错误时返回错误代码（非0）。</returns>
        [OperationContract]
        int MxReadDeviceBlock(string szDevice, int lSize, out int[] lplData);

        /// <summary>
        /// 按Word单位批量写入CPU中软元件的值。
        /// </summary>
        /// <param name="szDevice">设置批量写入的首软元件名 (请参阅联机帮助。)</param>
        /// <param name="lSize">设置批量写入的点数（Word单位）</param>
        /// <param name="lplData">对存储于此处的值进行写入。并且，以带符号（BIN值）的形式进行指定。</param>
        /// <returns>已完成处理时返回0.发生错误时返回错误代码（非0）。</returns>
        [OperationContract]
        int MxWriteDeviceBlock(string szDevice, int lSize, int[] lplData);


        /// <summary>
        /// 按任意软元件号随机读取CPU中软元件的值。
        /// </summary>
        /// <param name="szDeviceList">随机做成要读取的软元件名</param>
        /// <param name="lSize">读取对象的点数（Word单位）（可设置范围：1～192点）要读取的点数的值，必须为2的倍数单位。</param>
        /// <param name="lplData">返回随机读取的值。并且，以带符号（BIN值）的形式返回。</param>
        /// <returns>已完成处理时返回0.发生错误时返回错误代码（非0）。</returns>
        [OperationContract]
        int MxReadDeviceRandom(string szDeviceList, int lSize, out int[] lplData);


        /// <summary>
        /// 按任意软元件号随机写入CPU中软元件的值。
        /// </summary>
        /// <param name="szDeviceList">随机做成要写入的软元件名</param>
        /// <param name="lSize">设置随机写入的点数（Word单位）（可设置范围：1～188点）对要写入的点数的值，必须为2的倍数。</param>
        /// <param name="lplData">写入随机写入的值。并且，以带符号（BIN值）的形式进行指定。</param>
        /// <returns>已完成处理时返回0.发生错误时返回错误代码（非0）。</returns>
        [OperationContract]
        int MxWriteDeviceRandom(string szDeviceList, int lSize, int[] lplData);

        /// <summary>
        /// 从CPU模块的缓冲存储器读取1个字节单位的数据。
        /// </summary>
        /// <param name="lStartIO">指定智能功能模块的起始I/O编号（修改高速缓冲存储器时，指定起始I/O编号（所有站点共通）。）</param>
        /// <param name="lAddress">指定要批量读取的起始缓冲存储器地址</param>
        /// <param name="lSize">指定要批量读取的点数（Word单位）（要读取的点数的值必须为2的倍数。）</param>
        /// <param name="lpsData">返回从批量读取的缓冲存储器中读取的值。</param>
        /// <returns>已完成处理时返回0.发生错误时返回错误代码（非0）。</returns>
        [OperationContract]
        int MxReadBuffer(int lStartIO, int lAddress, int lSize, out short[] lpsData);


        /// <summary>
        /// 向CPU模块的缓冲存储器写入1个字节单位的数据。
        /// </summary>
        /// <param name="lStartIO">指定智能功能模块的起始I/O编号（修改高速缓冲存储器时，指定起始I/O编号（所有站点共通）。）</param>
        ///<param name="lAddress">指定要批量写入的起始缓冲存储器地址</param>
        /// <param name="lSize">指定要批量写入的点数（Word单位）（要写入的点数的值必须为2的倍数。）</param>
        /// <param name="lpsData">指定存储了要向缓冲存储器写入的值的变量。</param>
        /// <returns>已完成处理时返回0.发生错误时返回错误代码（非0）。</returns>
        [OperationContract]
        int MxWriteBuffer(int lStartIO, int lAddress, int lSize, short[] lpsData);
        /// <summary>
        /// 读取时钟数据。
        /// </summary>
        /// <param name="lpsYear">返回年份</param>
        /// <param name="lpsMonth">返回月份</param>
        /// <param name="lpsDay">返回日期</param>
        /// <param name="lpsDayOfWeek">返回星期</param>
        /// <param name="lpsHour">返回时间</param>
        /// <param name="lpsMinute">返回分钟</param>
        /// <param name="lpsSecond">返回秒</param>
        /// <returns>已完成处理时返回0.发生错误时返回错误代码（非0）。</returns>
        [OperationContract]
        int MxGetClockData(out short lpsYear, out short lpsMonth, out short lpsDay, out short lpsDayOfWeek, out short lpsHour, out short lpsMinute, out short lpsSecond);


        /// <summary>
        /// 写入时钟数据。
        /// </summary>
        /// <param name="sYear">年份（4位BCD格式）</param>
        /// <param name="sMonth">月份（1～12）</param>
        /// <param name="sDay">日期（1～31）</param>
        /// <param name="sDayOfWeek">星期（0～6）</param>
        /// <param name="sHour">时间（0～23）</param>
        /// <param name="sMinute">分钟（0～59）</param>
        /// <param name="sSecond">秒（0～59）</param>
        /// <returns>已完成处理时返回0.发生错误时返回错误代码（非0）。</returns>
        [OperationContract]
        int MxSetClockData(short sYear, short sMonth, short sDay, short sDayOfWeek, short sHour, short sMinute, short sSecond);

        /// <summary>
        /// 向指定的软元件写入值。
        /// </summary>
        /// <param name="szDevice">写入目的地软元件名 (更多说明请参考源组件对应文档: Device specificationRefer to the PLC CPU Reference Manual.</param>
        /// <param name="lData">要写入软元件的数值</param>
        /// <returns>已完成处理时返回0.发生错误时返回错误代码（非0）。</returns>
        [OperationContract]
        int MxSetDevice(string szDevice, int lData);

        /// <summary>
        /// 读取指定的软元件数据。
        /// </summary>
        /// <param name="szLabel">Device name for which data is read. Refer to the PLC CPU Reference Manual.>要读取数据的软元件名 (请参阅联机帮助。)</param>
        /// <param name="lplData">要读取数据的软元件名</param>
        /// <returns>已完成处理时返回0.发生错误时返回错误代码（非0）。</returns>
        [OperationContract]
        int MxGetDevice(string szLabel, out int lplData);

        /// <summary>
        /// 为随机读取软元件获取（登陆）向CPU写入监视软元件名、读取周期、读取软元件数据。
        /// </summary>
        /// <param name="szDeviceList">设置首软元件名的字符串指针（请参阅联机帮助。)</param>
        /// <param name="lSize">点数</param>
        /// <param name="lMonitorCycle">读取周期(ms)</param>
        /// <param name="lplData">读取软元件数据</param>
        /// <returns>已完成处理时返回0.发生错误时返回错误代码（非0）。</returns>
        [OperationContract]
        int MxEntryDeviceStatus(string szDeviceList, int lSize, int lMonitorCycle, int lplData);



        /// <summary>
        /// 释放随机批量读取软元件所使用的监视软元件登陆。
        /// </summary>
        /// <returns>已完成处理时返回0.发生错误时返回错误代码（非0）。</returns>
        [OperationContract]
        int MxFreeDeviceStatus();

        /// <summary>
        /// 批量读取CPU中软元件的值
        /// </summary>
        /// <param name="szDevice">要批量读取的首软元件名  (请参阅联机帮助)</param>
        /// <param name="lSize">要批量读取的点数（Word单位）。</param>
        /// <param name="lpsData">返回批量读取的值。并且，以带符号（BIN值）的形式返回。</param>
        /// <returns>已完成处理时返回0.发生错误时返回错误代码（非0）。</returns>
        [OperationContract]
        int MxReadDeviceBlock2(string szDevice, int lSize, out short[] lpsData);


        /// <summary>
        /// 批量写入CPU中软元件的值。
        /// </summary>
        /// <param name="szDevice">要批量写入的首软元件名 (请参阅联机帮助。)</param>
        /// <param name="lSize">要批量写入的点数（Word单位）。</param>
        /// <param name="lpsData">设置指向批量写入的值存储位置的指针。并且，以带符号（BIN值）的形式进行指定。</param>
        /// <returns>已完成处理时返回0.发生错误时返回错误代码（非0）。</returns>
        [OperationContract]
        int MxWriteDeviceBlock2(string szDevice, int lSize, short[] lpsData);

        /// <summary>     
        /// 按任意软元件号随机读取CPU中软元件的值。
        /// </summary>
        /// <param name="szDeviceList">随机做成要读取的软元件名。</param>
        /// <param name="lSize">读取对象的点数。设置随机读取的点数（Word单位）。（可设置范围：1～192点）要读取的点数的值，必须为2的倍数。</param>
        /// <param name="lpsData">返回随机读取的值。并且，以带符号（BIN值）的形式返回。</param>
        /// <returns>已完成处理时返回0.发生错误时返回错误代码（非0）。</returns>
        [OperationContract]
        int MxReadDeviceRandom2(string szDeviceList, int lSize, out short[] lpsData);

        /// <summary>
        /// 按任意软元件号随机写入CPU中软元件的值。
        /// </summary>
        /// <param name="szDeviceList">随机做成要写入的软元件名。</param>
        /// <param name="lSize">设置随机写入的点数（Word单位）（可设置：1～188）对要写入的点数的值，必须为2的倍数。</param>
        /// <param name="lpsData">写入随机写入的值。并且，以带符号（BIN值）的形式进行指定。</param>
        /// <returns>已完成处理时返回0.发生错误时返回错误代码（非0）。</returns>
        [OperationContract]
        int MxWriteDeviceRandom2(string szDeviceList, int lSize, short[] lpsData);

        /// <summary>
        /// 从指定的软元件中读取数据。
        /// </summary>
        /// <param name="szDevice">要读取的软元件名 (更多说明请参考源组件对应文档: Device specificationRefer to the PLC CPU Reference Manual.</param>
        /// <param name="lpsData">要进行读取的软元件（以带符号 (BIN) 形式存储数据。）</param>
        /// <returns>已完成处理时返回0.发生错误时返回错误代码（非0）。</returns>
        [OperationContract]
        int MxGetDevice2(string szDevice, out short lpsData);

        /// <summary>
        /// 将值写入到指定的软元件。
        /// </summary>
        /// <param name="szDevice">要写入的软元件名 (更多说明请参考源组件对应文档: Device specificationRefer to the PLC CPU Reference Manual.</param>
        /// <param name="sData">要写入到软元件的值</param>
        /// <returns>已完成处理时返回0.发生错误时返回错误代码（非0）。</returns>
        [OperationContract]
        int MxSetDevice2(string szDevice, short sData);

        /// <summary>
        /// 连接指定的CPU模块。
        /// </summary>
        /// <returns>已完成处理时返回0.发生错误时返回错误代码（非0）。</returns>
        [OperationContract]
        int MxConnect();

        /// <summary>
        /// 切断与指定的CPU模块的连接。
        /// </summary>
        /// <returns>已完成处理时返回0.发生错误时返回错误代码（非0）。</returns>
        [OperationContract]
        int MxDisconnect();

        /// <summary>
        /// 检查连接状态。
        /// </summary>
        /// <returns>如果正常连接了通信对象则返回true，否则返回false。</returns>
        [OperationContract]
        bool KeepAlive();
    }
}
