/*
 * Extension methods that let a client object be used directly for the device calls, forwarding
 * each one unchanged to its Proxy. Result codes, return values and out parameters come back
 * exactly as the Proxy produces them, and no argument is checked or converted here. Each call
 * reads client.Proxy when it runs, so it uses whatever proxy the client holds at that moment.
 */
namespace SysaLix.MxComponent
{
  public static class MxActUtlTypeClientExt
  {
    /// <summary>
    /// 保活
    /// </summary>
    public static bool KeepAlive(this IMxActUtlTypeClient client)
    {
      // The bool result comes straight from the proxy, and an exception from the proxy is not
      // caught here.
      return client.Proxy.KeepAlive();
    }

    /// <summary>
    /// 设置逻辑站号
    /// </summary>
    public static void MxSetActLogicalStationNumber(this IMxActUtlTypeClient client, int num)
    {
      // Has no result; any failure can only surface as an exception from the proxy.
      client.Proxy.MxSetActLogicalStationNumber(num);
    }

    /// <summary>
    /// 设置密码
    /// </summary>
    public static void MxSetPassword(this IMxActUtlTypeClient client, string password)
    {
      // The password string is passed as given; null or empty values are not rejected here.
      client.Proxy.MxSetPassword(password);
    }

    /// <summary>
    /// 打开设备 
    /// </summary>
    public static int MxOpen(this IMxActUtlTypeClient client)
    {
      // The int result is the proxy's code; MxActUtlTypeExt treats 0 as success for the device
      // calls.
      return client.Proxy.MxOpen();
    }

    /// <summary>
    /// 关闭设备 
    /// </summary>
    public static int MxClose(this IMxActUtlTypeClient client)
    {
      // Forwards the close and returns the proxy's code unchanged.
      return client.Proxy.MxClose();
    }

    /// <summary>
    /// 读CPU型号  
    /// </summary>
    public static int MxGetCpuType(this IMxActUtlTypeClient client, out string szCpuName, out int lplCpuCode)
    {
      // Both out values are filled by the proxy call and are only as meaningful as its returned
      // code.
      return client.Proxy.MxGetCpuType(out szCpuName, out lplCpuCode);
    }

    /// <summary>
    /// 设置CPU操作状态
    /// </summary>
    public static int MxSetCpuStatus(this IMxActUtlTypeClient client, int lOperation)
    {
      // lOperation is forwarded without a range check.
      return client.Proxy.MxSetCpuStatus(lOperation);
    }

    /// <summary>
    /// (4.1.1) 批量读连续的字软元件  
    /// </summary>
    public static int MxReadDeviceBlock(this IMxActUtlTypeClient client, string szDevice, int lSize, out int[] lplData)
    {
      // lSize and the out array are not compared here, so the array length is whatever the proxy
      // returns.
      return client.Proxy.MxReadDeviceBlock(szDevice, lSize, out lplData);
    }

    /// <summary>
    /// (4.1.2) 批量写连续的字软元件  
    /// </summary>
    public static int MxWriteDeviceBlock(this IMxActUtlTypeClient client, string szDevice, int lSize, int[] lplData)
    {
      // lSize is passed separately from lplData, and nothing here checks that they agree.
      return client.Proxy.MxWriteDeviceBlock(szDevice, lSize, lplData);
    }

    /// <summary>
    /// (4.1.3) 读指定的字软元件  
    /// </summary>
    public static int MxReadDeviceRandom(this IMxActUtlTypeClient client, string szDeviceList, int lSize, out int[] lplData)
    {
      // szDeviceList is passed as one string; this method does not split or parse it.
      return client.Proxy.MxReadDeviceRandom(szDeviceList, lSize, out lplData);
    }

    /// <summary>
    /// (4.1.4) 写指定的字软元件  
    /// </summary>
    public static int MxWriteDeviceRandom(this IMxActUtlTypeClient client, string szDeviceList, int lSize, int[] lplData)
    {
      // Write counterpart of the random read, with the same unchecked size and data pairing.
      return client.Proxy.MxWriteDeviceRandom(szDeviceList, lSize, lplData);
    }

    /// <summary>
    /// (4.1.5) 读缓冲寄存器  
    /// </summary>
    public static int MxReadBuffer(this IMxActUtlTypeClient client, int lStartIO, int lAddress, int lSize, out short[] lpsData)
    {
      // lStartIO, lAddress and lSize pass through unchanged; the buffer holds shorts, unlike the
      // int-typed block reads.
      return client.Proxy.MxReadBuffer(lStartIO, lAddress, lSize, out lpsData);
    }

    /// <summary>
    /// (4.1.6) 写缓冲寄存器  
    /// </summary>
    public static int MxWriteBuffer(this IMxActUtlTypeClient client, int lStartIO, int lAddress, int lSize, short[] lpsData)
    {
      // The short data array is forwarded as is, without a length check against lSize.
      return client.Proxy.MxWriteBuffer(lStartIO, lAddress, lSize, lpsData);
    }

    /// <summary>
    /// (4.1.7) 读PLC CPU的时钟数据  
    /// </summary>
    public static int MxGetClockData(this IMxActUtlTypeClient client, out short lpsYear, out short lpsMonth, out short lpsDay, out short lpsDayOfWeek, out short lpsHour, out short lpsMinute, out short lpsSecond)
    {
      // All seven clock parts are out parameters filled by the proxy; none is range-checked here.
      return client.Proxy.MxGetClockData(out lpsYear, out lpsMonth, out lpsDay, out lpsDayOfWeek, out lpsHour, out lpsMinute, out lpsSecond);
    }

    /// <summary>
    /// (4.1.8) 写PLC CPU的时钟数据  
    /// </summary>
    public static int MxSetClockData(this IMxActUtlTypeClient client, short sYear, short sMonth, short sDay, short sDayOfWeek, short sHour, short sMinute, short sSecond)
    {
      // Clock fields are forwarded as given, so invalid dates reach the proxy unchanged.
      return client.Proxy.MxSetClockData(sYear, sMonth, sDay, sDayOfWeek, sHour, sMinute, sSecond);
    }

    /// <summary>
    /// (4.2.1) 设置元件  
    /// </summary>
    public static int MxSetDevice(this IMxActUtlTypeClient client, string szDevice, int lData)
    {
      // The int value is passed through without narrowing or checking.
      return client.Proxy.MxSetDevice(szDevice, lData);
    }

    /// <summary>
    /// (4.2.2) 读元件值  
    /// </summary>
    public static int MxGetDevice(this IMxActUtlTypeClient client, string szLabel, out int lplData)
    {
      // The parameter is named szLabel here, but it goes to the same proxy method slot as the
      // device name.
      return client.Proxy.MxGetDevice(szLabel, out lplData);
    }

    /// <summary>
    /// (4.2.3) 读随意登录元件  
    /// </summary>
    public static int MxEntryDeviceStatus(this IMxActUtlTypeClient client, string szDeviceList, int lSize, int lMonitorCycle,
      int lplData)
    {
      // lplData is an int taken by value, so nothing can come back through it to the caller.
      return client.Proxy.MxEntryDeviceStatus(szDeviceList, lSize, lMonitorCycle, lplData);
    }

    /// <summary>
    /// (4.2.4) 释放登记元件  
    /// </summary>
    public static int MxFreeDeviceStatus(this IMxActUtlTypeClient client)
    {
      // Takes no arguments; the proxy alone decides what is freed.
      return client.Proxy.MxFreeDeviceStatus();
    }

    /// <summary>
    /// (4.2.5) 批量读多个连续的字软元件（16位符号）  
    /// </summary>
    public static int MxReadDeviceBlock2(this IMxActUtlTypeClient client, string szDevice, int lSize, out short[] lpsData)
    {
      // 16-bit counterpart of the block read; MxActUtlTypeExt builds its 32-bit reads on this call
      // with size 2.
      return client.Proxy.MxReadDeviceBlock2(szDevice, lSize, out lpsData);
    }

    /// <summary>
    /// (4.2.6) 批量写多个连续的字软元件（16位符号）  
    /// </summary>
    public static int MxWriteDeviceBlock2(this IMxActUtlTypeClient client, string szDevice, int lSize, short[] lpsData)
    {
      // 16-bit block write; the 32-bit writes in MxActUtlTypeExt use it with size 2.
      return client.Proxy.MxWriteDeviceBlock2(szDevice, lSize, lpsData);
    }

    /// <summary>
    /// (4.2.7) 读指定的字软元件（16位符号）  
    /// </summary>
    public static int MxReadDeviceRandom2(this IMxActUtlTypeClient client, string szDeviceList, int lSize, out short[] lpsData)
    {
      // Returns 16-bit values in an out short array instead of ints.
      return client.Proxy.MxReadDeviceRandom2(szDeviceList, lSize, out lpsData);
    }

    /// <summary>
    /// (4.2.8) 写指定的字软元件（16位符号）  
    /// </summary>
    public static int MxWriteDeviceRandom2(this IMxActUtlTypeClient client, string szDeviceList, int lSize, short[] lpsData)
    {
      // Forwards the short data unchanged, with no check that its length matches lSize.
      return client.Proxy.MxWriteDeviceRandom2(szDeviceList, lSize, lpsData);
    }

    /// <summary>
    /// (4.2.9) 读元件值（16位符号）  
    /// </summary>
    public static int MxGetDevice2(this IMxActUtlTypeClient client, string szDevice, out short lpsData)
    {
      // Single 16-bit read; MxActUtlTypeExt uses it for Int16, UInt16 and bool reads.
      return client.Proxy.MxGetDevice2(szDevice, out lpsData);
    }

    /// <summary>
    /// (4.2.10) 设置元件（16位符号）  
    /// </summary>
    public static int MxSetDevice2(this IMxActUtlTypeClient client, string szDevice, short sData)
    {
      // Single 16-bit write used by the Int16, UInt16 and bool writers.
      return client.Proxy.MxSetDevice2(szDevice, sData);
    }

    /// <summary>
    /// (5.1) 连接目标站  
    /// </summary>
    public static int MxConnect(this IMxActUtlTypeClient client)
    {
      // Returns the proxy's code without retrying.
      return client.Proxy.MxConnect();
    }

    /// <summary>
    /// (5.2) 断开目标站  
    /// </summary>
    public static int MxDisconnect(this IMxActUtlTypeClient client)
    {
      // Returns the proxy's code; no client-side state is changed here.
      return client.Proxy.MxDisconnect();
    }
  }
}
