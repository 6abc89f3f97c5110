/*
 * Wraps another IMxActUtlType so that every call, along with its out results, runs inside a
 * delegate passed to a Dispatcher's Invoke. Each method captures its arguments in a lambda and
 * stores what the wrapped object returns in locals. Only after Invoke returns does it copy those
 * locals to the return value and out parameters. The class keeps no state besides its two fields,
 * so the order of calls such as open, read and close is whatever the caller follows.
 */
namespace SysaLix.MxComponent.Internal
{
  /// <summary>
  /// It implements the same interface it wraps, so it can stand in wherever an IMxActUtlType is
  /// expected.
  /// </summary>
  internal class MxActUtlTypeSafe : IMxActUtlType
  {
    /// <summary>
    /// Every call to the wrapped object goes through this dispatcher; it is set once in the
    /// constructor.
    /// </summary>
    private readonly Dispatcher _dispatcher;
    /// <summary>
    /// The wrapped implementation; it is touched only inside delegates passed to
    /// _dispatcher.Invoke.
    /// </summary>
    private readonly IMxActUtlType _mxActUtlType;

    /// <summary>
    /// Neither argument is checked here, so a null dispatcher fails at the first method call rather
    /// than at construction.
    /// </summary>
    public MxActUtlTypeSafe(Dispatcher dispatcher, IMxActUtlType mxActUtlType)
    {
      _dispatcher = dispatcher;
      _mxActUtlType = mxActUtlType;
    }

    public void MxSetActLogicalStationNumber(int num)
    {
      _dispatcher.Invoke(() =>
      {
        _mxActUtlType.MxSetActLogicalStationNumber(num);
      });
    }

    public void MxSetPassword(string password)
    {
      _dispatcher.Invoke(() =>
      {
        _mxActUtlType.MxSetPassword(password);
      });
    }

    public int MxOpen()
    {
      // ret starts at 0 and is overwritten inside the delegate; returning it after Invoke relies
      // on Invoke having run the delegate before it returns.
      int ret = 0;
      _dispatcher.Invoke(() =>
      {
        ret = _mxActUtlType.MxOpen();
      });

      return ret;
    }

    public int MxClose()
    {
      int ret = 0;
      _dispatcher.Invoke(() =>
      {
        ret = _mxActUtlType.MxClose();
      });

      return ret;
    }

    public int MxGetCpuType(out string szCpuName, out int lplCpuCode)
    {
      int ret = 0;
      // C# forbids using out parameters inside a lambda, so results go into these locals. Their
      // start values are needed because the compiler cannot see that the lambda ran, and the
      // locals are read after Invoke.
      string szCpuName0 = null;
      int lplCpuCode0 = 0;

      _dispatcher.Invoke(() =>
      {
        ret = _mxActUtlType.MxGetCpuType(out szCpuName0, out lplCpuCode0);
      });

      // Copying afterwards also assigns both out parameters on every path, as the language
      // requires.
      szCpuName = szCpuName0;
      lplCpuCode = lplCpuCode0;
      return ret;
    }
    
    public int MxSetCpuStatus(int lOperation)
    {
      int ret = 0;
      _dispatcher.Invoke(() =>
      {
        ret = _mxActUtlType.MxSetCpuStatus(lOperation);
      });

      return ret;
    }
    
    public int MxReadDeviceBlock(string szDevice, int lSize, out int[] lplData)
    {
      int ret = 0;
      // The array comes from the wrapped object; nothing is allocated or sized against lSize here.
      int[] lplData0 = null;
      _dispatcher.Invoke(() =>
      {
        ret = _mxActUtlType.MxReadDeviceBlock(szDevice, lSize, out lplData0);
      });

      lplData = lplData0;
      return ret;
    }
    
    public int MxWriteDeviceBlock(string szDevice, int lSize, int[] lplData)
    {
      int ret = 0;
      _dispatcher.Invoke(() =>
      {
        // The caller's array is handed on as is, with no copy and no check of its length against
        // lSize.
        ret = _mxActUtlType.MxWriteDeviceBlock(szDevice, lSize, lplData);
      });

      return ret;
    }
    
    public int MxReadDeviceRandom(string szDeviceList, int lSize, out int[] lplData)
    {
      int ret = 0;
      int[] lplData0 = null;
      _dispatcher.Invoke(() =>
      {
        ret = _mxActUtlType.MxReadDeviceRandom(szDeviceList, lSize, out lplData0);
      });

      lplData = lplData0;
      return ret;
    }
    
    public int MxWriteDeviceRandom(string szDeviceList, int lSize, int[] lplData)
    {
      int ret = 0;
      _dispatcher.Invoke(() =>
      {
        ret = _mxActUtlType.MxWriteDeviceRandom(szDeviceList, lSize, lplData);
      });

      return ret;
    }
    
    public int MxReadBuffer(int lStartIO, int lAddress, int lSize, out short[] lpsData)
    {
      int ret = 0;
      // Same capture-then-copy pattern as the int reads, here for a short array addressed by
      // lStartIO and lAddress.
      short[] lpsData0 = null;
      _dispatcher.Invoke(() =>
      {
        ret = _mxActUtlType.MxReadBuffer(lStartIO, lAddress, lSize, out lpsData0);
      });

      lpsData = lpsData0;
      return ret;
    }
    
    public int MxWriteBuffer(int lStartIO, int lAddress, int lSize, short[] lpsData)
    {
      int ret = 0;
      _dispatcher.Invoke(() =>
      {
        ret = _mxActUtlType.MxWriteBuffer(lStartIO, lAddress, lSize, lpsData);
      });

      return ret;
    }
    
    public int MxGetClockData(out short lpsYear, out short lpsMonth, out short lpsDay, out short lpsDayOfWeek, out short lpsHour, out short lpsMinute, out short lpsSecond)
    {
      int ret = 0;
      // There is one zeroed local per out value, seven in all, so each can be read after Invoke
      // and copied to its out parameter.
      short lpsYear0 = 0;
      short lpsMonth0 = 0;
      short lpsDay0 = 0;
      short lpsDayOfWeek0 = 0;
      short lpsHour0 = 0;
      short lpsMinute0 = 0;
      short lpsSecond0 = 0;
      _dispatcher.Invoke(() =>
      {
        ret = _mxActUtlType.MxGetClockData(out lpsYear0, out lpsMonth0, out lpsDay0, out lpsDayOfWeek0, out lpsHour0, out lpsMinute0, out lpsSecond0);
      });

      lpsYear = lpsYear0;
      lpsMonth = lpsMonth0;
      lpsDay = lpsDay0;
      lpsDayOfWeek = lpsDayOfWeek0;
      lpsHour = lpsHour0;
      lpsMinute = lpsMinute0;
      lpsSecond = lpsSecond0;
      return ret;
    }
    
    public int MxSetClockData(short sYear, short sMonth, short sDay, short sDayOfWeek, short sHour, short sMinute, short sSecond)
    {
      int ret = 0;
      _dispatcher.Invoke(() =>
      {
        // The seven clock values are passed through unchanged; no range checking happens at this
        // layer.
        ret = _mxActUtlType.MxSetClockData(sYear, sMonth, sDay, sDayOfWeek, sHour, sMinute, sSecond);
      });

      return ret;
    }
    
    public int MxSetDevice(string szDevice, int lData)
    {
      int ret = 0;
      _dispatcher.Invoke(() =>
      {
        ret = _mxActUtlType.MxSetDevice(szDevice, lData);
      });

      return ret;
    }

    public int MxGetDevice(string szLabel, out int lplData)
    {
      int ret = 0;
      // A single int result still needs its own local, since the out parameter cannot be written
      // from inside the lambda.
      int lplData0 = 0;
      _dispatcher.Invoke(() =>
      {
        ret = _mxActUtlType.MxGetDevice(szLabel, out lplData0);
      });

      lplData = lplData0;
      return ret;
    }
    
    public int MxEntryDeviceStatus(string szDeviceList, int lSize, int lMonitorCycle, int lplData)
    {
      int ret = 0;
      _dispatcher.Invoke(() =>
      {
        // lplData is passed here as a plain int by value, unlike the array and out forms used by
        // the other methods.
        ret = _mxActUtlType.MxEntryDeviceStatus(szDeviceList, lSize, lMonitorCycle, lplData);
      });

      return ret;
    }
    
    public int MxFreeDeviceStatus()
    {
      int ret = 0;
      _dispatcher.Invoke(() =>
      {
        ret = _mxActUtlType.MxFreeDeviceStatus();
      });

      return ret;
    }
    
    public int MxReadDeviceBlock2(string szDevice, int lSize, out short[] lpsData)
    {
      int ret = 0;
      // The local is named value here, but it follows the same pattern as MxReadDeviceBlock with
      // short elements instead of int.
      short[] value = null;
      _dispatcher.Invoke(() =>
      {
        ret = _mxActUtlType.MxReadDeviceBlock2(szDevice, lSize, out value);
      });

      lpsData = value;
      return ret;
    }
    
    public int MxWriteDeviceBlock2(string szDevice, int lSize, short[] lpsData)
    {
      int ret = 0;
      _dispatcher.Invoke(() =>
      {
        ret = _mxActUtlType.MxWriteDeviceBlock2(szDevice, lSize, lpsData);
      });

      return ret;
    }
    
    public int MxReadDeviceRandom2(string szDeviceList, int lSize, out short[] lpsData)
    {
      int ret = 0;
      short[] value = null;
      _dispatcher.Invoke(() =>
      {
        ret = _mxActUtlType.MxReadDeviceRandom2(szDeviceList, lSize, out value);
      });

      lpsData = value;
      return ret;
    }
    
    public int MxWriteDeviceRandom2(string szDeviceList, int lSize, short[] lpsData)
    {
      int ret = 0;
      _dispatcher.Invoke(() =>
      {
        ret = _mxActUtlType.MxWriteDeviceRandom2(szDeviceList, lSize, lpsData);
      });

      return ret;
    }
    
    public int MxGetDevice2(string szDevice, out short lpsData)
    {
      int ret = 0;
      // It starts at 0 so it is definitely assigned before being copied to lpsData after Invoke.
      short value = 0;
      _dispatcher.Invoke(() =>
      {
        ret = _mxActUtlType.MxGetDevice2(szDevice, out value);
      });

      lpsData = value;
      return ret;
    }
    
    public int MxSetDevice2(string szDevice, short sData)
    {
      int ret = 0;
      _dispatcher.Invoke(() =>
      {
        ret = _mxActUtlType.MxSetDevice2(szDevice, sData);
      });

      return ret;
    }
    
    public int MxConnect()
    {
      int ret = 0;
      _dispatcher.Invoke(() =>
      {
        // Like MxOpen and MxClose, this returns the wrapped object's int code unchanged.
        ret = _mxActUtlType.MxConnect();
      });

      return ret;
    }
    
    public int MxDisconnect()
    {
      int ret = 0;
      _dispatcher.Invoke(() =>
      {
        ret = _mxActUtlType.MxDisconnect();
      });

      return ret;
    }
    
    public bool KeepAlive()
    {
      // The bool result starts false and takes the wrapped object's answer once Invoke has run the
      // delegate.
      bool ret = false;
      _dispatcher.Invoke(() =>
      {
        ret = _mxActUtlType.KeepAlive();
      });

      return ret;
    }
  }
}
