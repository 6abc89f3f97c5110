/*
 * Hosts one ActUtlTypeClass COM object behind a service and forwards each call to it, returning
 * the object's int result code unchanged. Because the service runs as a single instance, every
 * client shares that object, including its station number, password and open connection. A client
 * therefore sets the station number and password, calls MxOpen, then reads or writes, and finishes
 * with MxClose or disposal. Read methods allocate the result array themselves, and write methods
 * first check the requested count against the array they are given.
 */
using ActUtlTypeLib;
using System;
using System.ServiceModel;

namespace SysaLix.MxComponent.Host
{
    /// <summary>
    /// Single instance mode gives all clients one shared _plc. Exception details, such as the
    /// ArgumentOutOfRangeException from CheckSize, are returned to the client inside the fault.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, IncludeExceptionDetailInFaults = true)]
    public class MxActUtlType : IMxActUtlType, IDisposable
    {
        /// <summary>
        /// Holds all connection state, so settings made by one client apply to every later call.
        /// </summary>
        private readonly ActUtlTypeClass _plc;

        public MxActUtlType()
        {
            _plc = new ActUtlTypeClass();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Closes the connection whatever the value of disposing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            _plc.Close();
        }

        /// <summary>
        /// Touches no PLC state, so a successful call only shows that the host is answering.
        /// </summary>
        public bool KeepAlive()
        {
            return true;
        }

        /// <summary>
        /// Array methods pass element 0 by reference, and the COM call works on lSize consecutive
        /// elements from there. For example, lSize 5 with a 3-element array throws here, before any
        /// out-of-range access.
        /// </summary>
        private static void CheckSize(int lSize, int length)
        {
            if (lSize < 0 || lSize > length)
            {
                throw new ArgumentOutOfRangeException("lSize");
            }
        }

        public void MxSetActLogicalStationNumber(int num)
        {
            _plc.ActLogicalStationNumber = num;
        }

        public void MxSetPassword(string password)
        {
            _plc.ActPassword = password;
        }

        /// <summary>
        /// Opens using the station number and password set beforehand through the two setters
        /// above.
        /// </summary>
        public int MxOpen()
        {
            return _plc.Open();
        }

        public int MxClose()
        {
            return _plc.Close();
        }

        public int MxGetCpuType(out string szCpuName, out int lplCpuCode)
        {
            return _plc.GetCpuType(out szCpuName, out lplCpuCode);
        }

        public int MxSetCpuStatus(int lOperation)
        {
            return _plc.SetCpuStatus(lOperation);
        }

        public int MxReadDeviceBlock(string szDevice, int lSize, out int[] lplData)
        {
            // Max(lSize, 1) keeps element 0 present so it can be passed by reference. For example,
            // lSize 0 yields a one-element array, and lSize 10 yields ten slots for the COM call
            // to fill.
            lplData = new int[Math.Max(lSize, 1)];

            return _plc.ReadDeviceBlock(szDevice, lSize, out lplData[0]);
        }

        public int MxWriteDeviceBlock(string szDevice, int lSize, int[] lplData)
        {
            CheckSize(lSize, lplData.Length);
            return _plc.WriteDeviceBlock(szDevice, lSize, ref lplData[0]);
        }

        public int MxReadDeviceRandom(string szDeviceList, int lSize, out int[] lplData)
        {
            lplData = new int[Math.Max(lSize, 1)];

            return _plc.ReadDeviceRandom(szDeviceList, lSize, out lplData[0]);
        }

        public int MxWriteDeviceRandom(string szDeviceList, int lSize, int[] lplData)
        {
            CheckSize(lSize, lplData.Length);
            return _plc.WriteDeviceRandom(szDeviceList, lSize, ref lplData[0]);
        }

        public int MxReadBuffer(int lStartIO, int lAddress, int lSize, out short[] lpsData)
        {
            // Same allocation rule as the int reads, using 16-bit elements.
            lpsData = new short[Math.Max(lSize, 1)];
            return _plc.ReadBuffer(lStartIO, lAddress, lSize, out lpsData[0]);
        }

        public int MxWriteBuffer(int lStartIO, int lAddress, int lSize, short[] lpsData)
        {
            CheckSize(lSize, lpsData.Length);
            return _plc.WriteBuffer(lStartIO, lAddress, lSize, ref lpsData[0]);
        }

        public int MxGetClockData(out short lpsYear, out short lpsMonth, out short lpsDay, out short lpsDayOfWeek, out short lpsHour, out short lpsMinute, out short lpsSecond)
        {
            return _plc.GetClockData(out lpsYear, out lpsMonth, out lpsDay, out lpsDayOfWeek, out lpsHour, out lpsMinute, out lpsSecond);
        }

        public int MxSetClockData(short sYear, short sMonth, short sDay, short sDayOfWeek, short sHour, short sMinute, short sSecond)
        {
            return _plc.SetClockData(sYear, sMonth, sDay, sDayOfWeek, sHour, sMinute, sSecond);
        }

        public int MxSetDevice(string szDevice, int lData)
        {
            return _plc.SetDevice(szDevice, lData);
        }

        public int MxGetDevice(string szLabel, out int lplData)
        {
            return _plc.GetDevice(szLabel, out lplData);
        }

        public int MxEntryDeviceStatus(string szDeviceList, int lSize, int lMonitorCycle, int lplData)
        {
            // Only one int is passed by reference, so lSize is limited to 0 or 1.
            CheckSize(lSize, 1);
            return _plc.EntryDeviceStatus(szDeviceList, lSize, lMonitorCycle, ref lplData);
        }

        public int MxFreeDeviceStatus()
        {
            return _plc.FreeDeviceStatus();
        }

        public int MxReadDeviceBlock2(string szDevice, int lSize, out short[] lpsData)
        {
            // The 2-suffixed variants carry 16-bit short values and otherwise follow the same
            // allocate or check pattern as their int counterparts.
            lpsData = new short[Math.Max(lSize, 1)];
            return _plc.ReadDeviceBlock2(szDevice, lSize, out lpsData[0]);
        }

        public int MxWriteDeviceBlock2(string szDevice, int lSize, short[] lpsData)
        {
            // Same bound check as the int writes, applied against the short array length.
            CheckSize(lSize, lpsData.Length);
            return _plc.WriteDeviceBlock2(szDevice, lSize, ref lpsData[0]);
        }

        public int MxReadDeviceRandom2(string szDeviceList, int lSize, out short[] lpsData)
        {
            lpsData = new short[Math.Max(lSize, 1)];
            return _plc.ReadDeviceRandom2(szDeviceList, lSize, out lpsData[0]);
        }

        public int MxWriteDeviceRandom2(string szDeviceList, int lSize, short[] lpsData)
        {
            CheckSize(lSize, lpsData.Length);
            return _plc.WriteDeviceRandom2(szDeviceList, lSize, ref lpsData[0]);
        }

        public int MxGetDevice2(string szDevice, out short lpsData)
        {
            return _plc.GetDevice2(szDevice, out lpsData);
        }

        public int MxSetDevice2(string szDevice, short sData)
        {
            return _plc.SetDevice2(szDevice, sData);
        }

        public int MxConnect()
        {
            return _plc.Connect();
        }

        public int MxDisconnect()
        {
            return _plc.Disconnect();
        }
    }
}
