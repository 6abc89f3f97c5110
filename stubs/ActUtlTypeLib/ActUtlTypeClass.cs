// Stand-in for the PLC control's COM interop ActUtlTypeLib (absent): a simulated PLC whose word devices
// live in memory. Device names are letters plus a decimal number; block calls walk consecutive numbers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ActUtlTypeLib
{
    public class ActUtlTypeClass
    {
        private const int DeviceError = 0x01802001;
        private const int SizeError = unchecked((int)0xF1000005);
        private const int OperationError = unchecked((int)0xF1000006);
        private const int ClockError = unchecked((int)0xF1000007);
        private const int MonitorCountError = unchecked((int)0xF1000008);
        private const int MonitorCycleError = unchecked((int)0xF1000012);

        private readonly Dictionary<string, short> _memory = new Dictionary<string, short>();
        private TimeSpan _clockOffset;

        public int ActLogicalStationNumber { get; set; }
        public string ActPassword { get; set; }

        /// <summary>
        /// In this stub these always return 0 and ActLogicalStationNumber and ActPassword are
        /// ignored; the real control opens and closes a link to the station and reports failures.
        /// </summary>
        public int Open() => 0;
        public int Close() => 0;
        public int Connect() => 0;
        public int Disconnect() => 0;

        public int GetCpuType(out string szCpuName, out int lplCpuCode)
        {
            // The CPU name and code are fixed here, unlike the real control, which reports the
            // connected CPU.
            szCpuName = "SIMULATED CPU";
            lplCpuCode = 1;
            return 0;
        }

        public int SetCpuStatus(int lOperation)
        {
            // Only the operation code is checked here; the real control switches the PLC CPU to
            // run, stop or pause.
            if (lOperation < 0 || lOperation > 2)
                return OperationError;
            return 0;
        }

        private static bool Parse(string device, out string kind, out int number)
        {
            device = (device ?? "").Trim().ToUpperInvariant();
            kind = new string(device.TakeWhile(char.IsLetter).ToArray());
            return int.TryParse(device.Substring(kind.Length), out number) && kind.Length > 0 && number >= 0;
        }

        private static string[] Block(string device, int size)
        {
            return Parse(device, out var kind, out var number) ? Block(kind, number, size) : null;
        }

        private static string[] Block(string kind, int number, int size)
        {
            // Each name holds one 16-bit word here, bit devices included; the real control reads
            // and writes a bit device in block calls as 16 points per word.
            return Enumerable.Range(number, Math.Max(size, 0)).Select(n => kind + n).ToArray();
        }

        private static string[] List(string deviceList, int size)
        {
            var names = (deviceList ?? "").Split('\n').Select(s => s.Trim()).Where(s => s.Length > 0).Take(size).ToArray();
            if (names.Length < size || names.Any(n => !Parse(n, out _, out _)))
                return null;
            return names.Select(n => { Parse(n, out var k, out var i); return k + i; }).ToArray();
        }

        private unsafe int Read(string[] names, int size, short* data)
        {
            if (size <= 0)
                return SizeError;
            if (names == null)
                return DeviceError;
            lock (_memory)
                for (var i = 0; i < size; i++)
                    data[i] = _memory.TryGetValue(names[i], out var v) ? v : (short)0;
            return 0;
        }

        private unsafe int Write(string[] names, int size, short* data)
        {
            if (size <= 0)
                return SizeError;
            if (names == null)
                return DeviceError;
            lock (_memory)
                for (var i = 0; i < size; i++)
                    _memory[names[i]] = data[i];
            return 0;
        }

        private unsafe int ReadInts(string[] names, int size, int* data)
        {
            var words = new short[Math.Max(size, 0)];
            fixed (short* w = words)
            {
                var ret = Read(names, size, w);
                for (var i = 0; ret == 0 && i < size; i++)
                    data[i] = w[i];
                return ret;
            }
        }

        private unsafe int WriteInts(string[] names, int size, int* data)
        {
            var words = new short[Math.Max(size, 0)];
            for (var i = 0; i < words.Length; i++)
                words[i] = unchecked((short)data[i]);
            fixed (short* w = words)
                return Write(names, size, w);
        }

        public unsafe int ReadDeviceBlock(string szDevice, int lSize, out int lplData)
        {
            lplData = 0;
            fixed (int* p = &lplData) return ReadInts(Block(szDevice, lSize), lSize, p);
        }

        public unsafe int WriteDeviceBlock(string szDevice, int lSize, ref int lplData)
        {
            fixed (int* p = &lplData) return WriteInts(Block(szDevice, lSize), lSize, p);
        }

        public unsafe int ReadDeviceRandom(string szDeviceList, int lSize, out int lplData)
        {
            lplData = 0;
            fixed (int* p = &lplData) return ReadInts(List(szDeviceList, lSize), lSize, p);
        }

        public unsafe int WriteDeviceRandom(string szDeviceList, int lSize, ref int lplData)
        {
            fixed (int* p = &lplData) return WriteInts(List(szDeviceList, lSize), lSize, p);
        }

        public unsafe int ReadDeviceBlock2(string szDevice, int lSize, out short lpsData)
        {
            lpsData = 0;
            fixed (short* p = &lpsData) return Read(Block(szDevice, lSize), lSize, p);
        }

        public unsafe int WriteDeviceBlock2(string szDevice, int lSize, ref short lpsData)
        {
            fixed (short* p = &lpsData) return Write(Block(szDevice, lSize), lSize, p);
        }

        public unsafe int ReadDeviceRandom2(string szDeviceList, int lSize, out short lpsData)
        {
            lpsData = 0;
            fixed (short* p = &lpsData) return Read(List(szDeviceList, lSize), lSize, p);
        }

        public unsafe int WriteDeviceRandom2(string szDeviceList, int lSize, ref short lpsData)
        {
            fixed (short* p = &lpsData) return Write(List(szDeviceList, lSize), lSize, p);
        }

        // Buffer memory of the module at lStartIO, kept under the names "U<startIO>\\G<address>".
        public unsafe int ReadBuffer(int lStartIO, int lAddress, int lSize, out short lpsData)
        {
            lpsData = 0;
            fixed (short* p = &lpsData) return Read(Block($"U{lStartIO}\\G", lAddress, lSize), lSize, p);
        }

        public unsafe int WriteBuffer(int lStartIO, int lAddress, int lSize, ref short lpsData)
        {
            fixed (short* p = &lpsData) return Write(Block($"U{lStartIO}\\G", lAddress, lSize), lSize, p);
        }

        public unsafe int GetDevice(string szDevice, out int lplData)
        {
            lplData = 0;
            fixed (int* p = &lplData) return ReadInts(Block(szDevice, 1), 1, p);
        }

        public unsafe int SetDevice(string szDevice, int lData) => WriteInts(Block(szDevice, 1), 1, &lData);

        public unsafe int GetDevice2(string szDevice, out short lpsData)
        {
            lpsData = 0;
            fixed (short* p = &lpsData) return Read(Block(szDevice, 1), 1, p);
        }

        public unsafe int SetDevice2(string szDevice, short sData) => Write(Block(szDevice, 1), 1, &sData);

        public int GetClockData(out short lpsYear, out short lpsMonth, out short lpsDay, out short lpsDayOfWeek, out short lpsHour, out short lpsMinute, out short lpsSecond)
        {
            var t = DateTime.Now + _clockOffset;
            lpsYear = (short)t.Year; lpsMonth = (short)t.Month; lpsDay = (short)t.Day; lpsDayOfWeek = (short)t.DayOfWeek;
            lpsHour = (short)t.Hour; lpsMinute = (short)t.Minute; lpsSecond = (short)t.Second;
            return 0;
        }

        public int SetClockData(short sYear, short sMonth, short sDay, short sDayOfWeek, short sHour, short sMinute, short sSecond)
        {
            try
            {
                // Only shifts this object's clock offset; the real control sets the PLC's clock.
                _clockOffset = new DateTime(sYear, sMonth, sDay, sHour, sMinute, sSecond) - DateTime.Now;
                return 0;
            }
            catch (ArgumentOutOfRangeException)
            {
                return ClockError;
            }
        }

        // Monitoring only registers the devices; the status event is not raised by this stand-in.
        public int EntryDeviceStatus(string szDeviceList, int lSize, int lMonitorCycle, ref int lplData)
        {
            if (lSize <= 0 || lSize > 20)
                return MonitorCountError;
            if (lMonitorCycle < 1 || lMonitorCycle > 3600)
                return MonitorCycleError;
            return List(szDeviceList, lSize) == null ? DeviceError : 0;
        }

        public int FreeDeviceStatus() => 0;
    }
}
