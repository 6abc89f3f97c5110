/*
 * Wraps a native spectrometer control library behind a single shared instance that loads
 * per-device wavelength tables and returns averaged, black-level-corrected spectra. The private
 * constructor copies the DLL matching the process bitness next to the program. Then init opens all
 * devices and caches each device's wavelength list by index. Configuration calls (integral time,
 * trigger mode, read count, averaging mode) change native or instance state that getData and
 * getDataAutoBlackLevel read on each acquisition. Native failures come back as negative codes,
 * which become text in LastError rather than exceptions, and init must succeed before the
 * acquisition methods can return data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;


namespace Spectrometer
{
    /// <summary>
    /// Only one instance exists, created by the static field and reached through Instance, so all
    /// state below is shared by every caller.
    /// </summary>
    public class CNISDK
    {
        #region 封装的DLL接口

        /// <summary>
        /// The wrapper methods treat a negative result from these entry points as an error code for
        /// updateLastError; the void init and release calls give no status at all.
        /// </summary>
        [DllImport("Spectrometers Control LT G.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern void LTs_InitAllSpectrometers();//初始化所有光谱仪

        [DllImport("Spectrometers Control LT G.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern void LTs_ReleaseAllSpectrometers();//释放所有光谱仪对象

        [DllImport("Spectrometers Control LT G.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int LTs_GetSpectrometerCount();//已连接光谱仪数量

        [DllImport("Spectrometers Control LT G.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int LTs_GetSerialNumber(int specIndex,[MarshalAs(UnmanagedType.LPArray)] byte[] serialNumber);//已连接光谱仪序列号

        [DllImport("Spectrometers Control LT G.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int LTs_GetDeviceName(int specIndex,[MarshalAs(UnmanagedType.LPArray)] byte[] deviceName);//已连接光谱仪设备名称

        [DllImport("Spectrometers Control LT G.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int LTs_GetVersionInfo(int specIndex, [MarshalAs(UnmanagedType.LPArray)] byte[] verInfo);//已连接光谱仪版本信息

        [DllImport("Spectrometers Control LT G.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int LTs_SetIntegralTimeMS2(int specIndex, double msTime);//设置积分时间(指定设备)

        [DllImport("Spectrometers Control LT G.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int LTs_GetDevWavelengthRangeNm(int specIndex, ref double minWavelength, ref double maxWavelength);//获取光谱仪波长范围

        [DllImport("Spectrometers Control LT G.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int LTs_GetDevPixelCount(int specIndex);//获取光谱仪有效像素数目

        [DllImport("Spectrometers Control LT G.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int LTs_GetIntensityRange(int specIndex, ref double minIntensity, ref double maxIntensity);//获取光谱仪光强范围

        [DllImport("Spectrometers Control LT G.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int LTs_SetFreeRun(int specIndex);//软件触发模式

        [DllImport("Spectrometers Control LT G.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int LTs_SetExtTrigger(int specIndex);//外部触发模式

        [DllImport("Spectrometers Control LT G.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int LTs_GetWavelengthNmData(int specIndex, [MarshalAs(UnmanagedType.LPArray)] Double[] pWavelengthData);//指定设备，获取波长数据

        [DllImport("Spectrometers Control LT G.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int LTs_GetIntensityData(int specIndex, [MarshalAs(UnmanagedType.LPArray)] Int32[] pIntensityData);//指定设备，获取光强数据


        #endregion

        //控制器对象
        private static CNISDK        s_Ins = new CNISDK();
       

        //波长数据
        Dictionary<int, float[]> m_mapWaveLen = new Dictionary<int, float[]>();

        //上一次操作错误信息
        public string           LastError { get; set; } = "";

        //积分时间
        private int             m_IntegralTimeMS = 100;
        //采集次数
        private int             m_IntegralTimes = 1;
        //中值平均算法 还是 简易平均算法
        public bool             MidValue { get; set; } = true;

        /// <summary>
        /// 控制器对象
        /// </summary>
        public static CNISDK Instance { get { return s_Ins; } }


 
        /// <summary>
        /// Set only after init finds at least one device and cleared by destroy; it blocks a second
        /// init and lets useSettings refuse to configure hardware before init.
        /// </summary>
        private bool m_Inited = false;
        /// <summary>
        /// 控制器是否初始化
        /// </summary>
        public bool Inited
        {
            get
            {
                return m_Inited;
            }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        private CNISDK()
        {
            //根据程序位数, 将相应版本的DLL(x64, x86)复制到程序运行目录
            try
            {
                if (IntPtr.Size == 8)
                {
                    // The native entry points are private and reached only through this instance,
                    // so this copy runs before the first native call loads the DLL. The target
                    // file is overwritten each time, and any copy failure is ignored, so it
                    // surfaces only later if a native call cannot find a usable library.
                    System.IO.File.Copy(System.Windows.Forms.Application.StartupPath + "\\x64\\Spectrometers Control LT G.dll", AppDomain.CurrentDomain.BaseDirectory + "\\Spectrometers Control LT G.dll", true);
                }
                else
                {
                    System.IO.File.Copy(System.Windows.Forms.Application.StartupPath + "\\x86\\Spectrometers Control LT G.dll", AppDomain.CurrentDomain.BaseDirectory + "\\Spectrometers Control LT G.dll", true);
                }
            }
            catch (Exception)
            {
               
            }     
        }



        /// <summary>
        /// 初始化
        /// </summary>
        /// <returns>是否成功</returns>
        public bool init()
        {
            // A second init is refused rather than reopening devices; call destroy first to start
            // over.
            if (m_Inited)
            {
                LastError = "Have inited";
                return false;
            }
            // Cached tables are dropped before the library is re-initialised, so tables from an
            // earlier session cannot remain under a reused index.
            m_mapWaveLen.Clear();
            LTs_InitAllSpectrometers();
            int DevCount = getDeviceCount();
            if (DevCount <= 0)
            {
                LastError = "No device found";
                return false;
            }
            // A fixed 4000-entry buffer is reused for every device and zeroed before each read, so
            // entries beyond the device's data stay at 0.
            double[] arrWaveLen = new double[4000];
            //读取设备的波长数据
            for (int i = 0; i < DevCount;i++)
            {
                for (int j = 0; j < 4000; j++)
                {
                    arrWaveLen[j] = 0.0;
                }
                if (LTs_GetWavelengthNmData(i, arrWaveLen) > 0)
                {
                    for(int j=0;j<4000;j++)
                    {
                        // The first value below 1.0 is taken as the end of the real data; a device
                        // that fills 2048 entries gives j = 2048 and a 2048-element table. If none
                        // of the 4000 entries is below 1.0, or the read fails, no table is stored
                        // for that index, and getData then reports the reinit error for it.
                        if (arrWaveLen[j] < 1.0)
                        {
                            float[] arr = new float[j];
                            for(int k=0;k<j;k++)
                            {
                                arr[k] = (float)arrWaveLen[k];
                            }
                            m_mapWaveLen.Add(i, arr);
                            break;
                        }
                    }
                }
            }
            // Init succeeds once at least one device exists, even if some devices got no
            // wavelength table.
            m_Inited = true;
            return true;
        }
        /// <summary>
        /// 销毁对象
        /// </summary>
        public void destroy()
        {
            // Without a successful init this does nothing, so repeated calls are harmless. The
            // cached wavelength tables are kept until the next init clears them.
            if (!m_Inited)
            {
                return;
            }
            LTs_ReleaseAllSpectrometers();
            m_Inited = false;
        }


        /// <summary>
        /// 更新状态
        /// </summary>
        /// <param name="ErrNO">错误代码</param>
        private void updateLastError(int ErrNO)
        {
            // Codes -1 to -5 map to fixed messages; any other value, including a positive one,
            // becomes Unknown.
            switch (ErrNO)
            {
                case -1:
                    LastError = "Bad spectrometer index";
                    break;
                case -2:
                    LastError = "Integral time out of range";
                    break;
                case -3:
                    LastError = "Spectrometer not open";
                    break;
                case -4:
                    LastError = "Data transport exception";
                    break;
                case -5:
                    LastError = "No algorithm Dll exists";
                    break;
                default:
                    LastError = "Unknown";
                    break;
            }
        }

        /// <summary>
        /// 获取连接的光谱仪数量
        /// </summary>
        /// <returns>光谱仪数量</returns>
        public int getDeviceCount()
        {
            // init also uses this count to bound the device indexes it reads wavelength tables
            // for, from 0 to count - 1.
            return LTs_GetSpectrometerCount();
        }
        /// <summary>
        /// 获取光谱仪序列号
        /// </summary>
        /// <param name="Index">设备索引</param>
        /// <param name="SN">光谱仪序列号</param>
        /// <returns>[成功 / 失败]</returns>
        public bool getSerialNumber(int Index, out string SN)
        {
            SN = "";
            // The native call writes into a fixed 100-byte buffer; the zero bytes after the text
            // are dropped.
            byte[] bytSN = new byte[100];
            int ErrNO = LTs_GetSerialNumber(Index, bytSN);
            if (ErrNO < 0)
            {
                updateLastError(ErrNO);
                return false;
            }
            SN = Encoding.GetEncoding("utf-8").GetString(bytSN).TrimEnd('\0');
            return true;
        }

        public bool getDeviceName(int Index, out string Name)
        {
            Name = "";
            // Same scheme as getSerialNumber: a zero-filled 100-byte buffer decoded as UTF-8, with
            // the unused trailing zero bytes trimmed.
            byte[] bytName = new byte[100];
            int ErrNO = LTs_GetDeviceName(Index, bytName);
            if (ErrNO < 0)
            {
                updateLastError(ErrNO);
                return false;
            }
            Name = Encoding.GetEncoding("utf-8").GetString(bytName).TrimEnd('\0');
            return true;
        }
        public bool getVersionInfo(int Index, out string VerInfo)
        {
            VerInfo = "";
            // Version text is read the same way as the serial number and device name.
            byte[] bytVerInfo = new byte[100];
            int ErrNO = LTs_GetVersionInfo(Index, bytVerInfo);
            if (ErrNO < 0)
            {
                updateLastError(ErrNO);
                return false;
            }
            VerInfo = Encoding.GetEncoding("utf-8").GetString(bytVerInfo).TrimEnd('\0');
            return true;
        }
        public bool setIntegralTimeMS(int Index,int TimeMS)
        {
            // The millisecond value goes to the native call as a double. The cached value changes
            // only when the device accepts it, so the pause in getData matches the last accepted
            // time.
            int ErrNO = LTs_SetIntegralTimeMS2(Index, TimeMS);
            if (ErrNO < 0)
            {
                updateLastError(ErrNO);
                return false;
            }
            m_IntegralTimeMS = TimeMS;
            return true;
        }
        public bool getDevWavelengthRange(int Index, out double MinWavelength, out double MaxWavelength)
        {
            MinWavelength = 0.0;
            MaxWavelength = 0.0;
            // Both outputs start at 0.0 and are meaningful only when the method returns true.
            int ErrNO = LTs_GetDevWavelengthRangeNm(Index, ref MinWavelength, ref MaxWavelength);
            if (ErrNO < 0)
            {
                updateLastError(ErrNO);
                return false;
            }
            return true;
        }
        public bool getIntensityRange(int Index, out double MinIntensity, out double MaxIntensity)
        {
            MinIntensity = 0.0;
            MaxIntensity = 0.0;
            int ErrNO = LTs_GetIntensityRange(Index, ref MinIntensity, ref MaxIntensity);
            if (ErrNO < 0)
            {
                updateLastError(ErrNO);
                return false;
            }
            return true;
        }
        public bool getDevPixelCount(int Index, out int PixNum)
        {
            PixNum = 0;
            // A non-negative result is the pixel count itself, so one value carries either the
            // count or an error code.
            int ErrNO = LTs_GetDevPixelCount(Index);
            if (ErrNO < 0)
            {
                updateLastError(ErrNO);
                return false;
            }
            PixNum = ErrNO;
            return true;
        }
        public bool setSoftTrigger(int Index)
        {
            // Free run and external trigger are alternative modes; useSettings picks one from the
            // SoftTrigger flag.
            int ErrNO = LTs_SetFreeRun(Index);
            if (ErrNO < 0)
            {
                updateLastError(ErrNO);
                return false;
            }
            return true;
        }
        public bool setHardTrigger(int Index)
        {
            int ErrNO = LTs_SetExtTrigger(Index);
            if (ErrNO < 0)
            {
                updateLastError(ErrNO);
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// 采样次数
        /// </summary>
        public int IntegralTimes
        {
            get { return m_IntegralTimes; }
            set
            {
                // Values are clamped to 1..100, so 0 becomes 1 and 250 becomes 100; this keeps the
                // per-read buffer list in getData non-empty and bounded.
                m_IntegralTimes = value;
                if (m_IntegralTimes < 1)
                {
                    m_IntegralTimes = 1;
                }
                if (m_IntegralTimes > 100)
                {
                    m_IntegralTimes = 100;
                }
            }
        }
        public bool getData(int Index, int BlackLevel, out WaveData[] Data)
        {
            Data = new WaveData[0];
            // Only indexes that got a wavelength table in init can be read; a missing entry means
            // the last init did not load one for this device.
            if (!m_mapWaveLen.ContainsKey(Index))
            {
                LastError = "Read wave length failed, please reinit";
                return false;
            }
            float[] arrWaveLen = m_mapWaveLen[Index];
            // There is one intensity buffer per repeated read, each sized to the cached wavelength
            // table, so intensities line up with wavelengths by position.
            int[][] arrResult = new int[m_IntegralTimes][];
            for (int i = 0; i < m_IntegralTimes; i++)
            {
                arrResult[i] = new int[arrWaveLen.Length];
                // The pause before each read lasts one integral time, so 5 reads at 100 ms take at
                // least 500 ms.
                System.Threading.Thread.Sleep(m_IntegralTimeMS);
                int rc = LTs_GetIntensityData(Index, arrResult[i]);
                // A zero or negative result aborts the whole acquisition; Data stays an empty
                // array and any earlier reads are discarded.
                if (rc <= 0)
                {
                    if (rc == 0)
                    {
                        LastError = "device wrong";
                    }
                    else
                    {
                        updateLastError(rc);
                    }
                    return false;
                }
            }
            Data = new WaveData[arrWaveLen.Length];
            for (int i = 0; i < arrWaveLen.Length; i++)
            {
                Data[i].WaveLen = arrWaveLen[i];
            }

            // The averaging step depends on the read count: one read is copied as is, two are
            // averaged, and three or more use the median or the mean depending on MidValue.
            if (m_IntegralTimes == 1)
            {
                for (int i = 0; i < arrWaveLen.Length; i++)
                {
                    Data[i].Intensity = arrResult[0][i];
                }
            }
            else if (m_IntegralTimes == 2)
            {
                for (int i = 0; i < arrWaveLen.Length; i++)
                {
                    // With two reads the integer average truncates, so 101 and 104 give 102.
                    Data[i].Intensity = (arrResult[0][i] + arrResult[1][i])/2;
                }
            }
            else if(MidValue)
            {   //中值平均算法
                List<int> arrVal = new List<int>();
                for (int i = 0; i < arrWaveLen.Length; i++)
                {
                    arrVal.Clear();
                    for (int j = 0; j < m_IntegralTimes; j++)
                    {
                        arrVal.Add(arrResult[j][i]);
                    }
                    arrVal.Sort();
                    // After sorting, index n/2 is the middle value for odd n. For example, 5 reads
                    // of 10, 12, 50, 11, 13 sort to 10, 11, 12, 13, 50 and give 12, dropping the
                    // outlier. For an even n such as 4, it is the upper of the two middle values.
                    Data[i].Intensity = arrVal[m_IntegralTimes / 2];
                }
            }
            else
            {   //简易平均算法
                for (int i = 0; i < arrWaveLen.Length; i++)
                {
                    int Sum = 0;
                    for (int j = 0; j < m_IntegralTimes; j++)
                    {
                        Sum += arrResult[j][i];
                    }
                    // Integer division truncates the mean, so a sum of 307 over 3 reads gives 102.
                    Data[i].Intensity = Sum / m_IntegralTimes;
                }
            }
            // A fixed black level is subtracted and results are clipped at 0, so 30 with level 40
            // gives 0; a zero or negative level leaves the data unchanged.
            if (BlackLevel > 0)
            {
                for (int i = 0; i < Data.Length; i++)
                {
                    int Intensity = Data[i].Intensity - BlackLevel;
                    Data[i].Intensity = Intensity < 0 ? 0 : Intensity; 
                }
            }
            return true;
        }

        public bool getDataAutoBlackLevel(int Index, float BlackLevelRatio, out WaveData[] Data)
        {
            // The ratio is clamped to 0..0.5, so at most half of the points count as background.
            if (BlackLevelRatio > 0.5f)
            {
                BlackLevelRatio = 0.5f;
            }
            if (BlackLevelRatio < 0.0f)
            {
                BlackLevelRatio = 0.0f;
            }
            Data = new WaveData[0];
            if (!m_mapWaveLen.ContainsKey(Index))
            {
                LastError = "Read wave length failed, please reinit";
                return false;
            }
            float[] arrWaveLen = m_mapWaveLen[Index];
            // Acquisition and averaging up to the black-level step work the same as in getData.
            int[][] arrResult = new int[m_IntegralTimes][];
            for (int i = 0; i < m_IntegralTimes; i++)
            {
                arrResult[i] = new int[arrWaveLen.Length];
                System.Threading.Thread.Sleep(m_IntegralTimeMS);
                int rc = LTs_GetIntensityData(Index, arrResult[i]);
                if (rc <= 0)
                {
                    if (rc == 0)
                    {
                        LastError = "device wrong";
                    }
                    else
                    {
                        updateLastError(rc);
                    }
                    return false;
                }
            }
            Data = new WaveData[arrWaveLen.Length];
            for (int i = 0; i < arrWaveLen.Length; i++)
            {
                Data[i].WaveLen = arrWaveLen[i];
            }

            if (m_IntegralTimes == 1)
            {
                for (int i = 0; i < arrWaveLen.Length; i++)
                {
                    Data[i].Intensity = arrResult[0][i];
                }
            }
            else if (m_IntegralTimes == 2)
            {
                for (int i = 0; i < arrWaveLen.Length; i++)
                {
                    Data[i].Intensity = (arrResult[0][i] + arrResult[1][i]) / 2;
                }
            }
            else if (MidValue)
            {   //中值平均算法
                List<int> arrVal = new List<int>();
                for (int i = 0; i < arrWaveLen.Length; i++)
                {
                    arrVal.Clear();
                    for (int j = 0; j < m_IntegralTimes; j++)
                    {
                        arrVal.Add(arrResult[j][i]);
                    }
                    arrVal.Sort();
                    Data[i].Intensity = arrVal[m_IntegralTimes / 2];
                }
            }
            else
            {   //简易平均算法
                for (int i = 0; i < arrWaveLen.Length; i++)
                {
                    int Sum = 0;
                    for (int j = 0; j < m_IntegralTimes; j++)
                    {
                        Sum += arrResult[j][i];
                    }
                    Data[i].Intensity = Sum / m_IntegralTimes;
                }
            }
            // The black level is the mean of the lowest SampleCount intensities, with at least 3
            // used. For example, 2048 points and a ratio of 0.1 give 204 samples, while a ratio of
            // 0 still uses the lowest 3.
            int SampleCount = (int)(Data.Length * BlackLevelRatio);
            if (SampleCount < 3)
            {
                SampleCount = 3;
            }
            float BlackLevel = 0;
            List<float> arrVal2 = new List<float>();
            for(int i=0;i<Data.Length;i++)
            {
                arrVal2.Add(Data[i].Intensity);
            }
            // Sorting a separate copy leaves Data in wavelength order while the dimmest points are
            // taken from the front of the copy.
            arrVal2.Sort();
            for (int i=0;i<SampleCount;i++)
            {
                BlackLevel += arrVal2[i];
            }
            BlackLevel /= SampleCount;
            for (int i = 0; i < Data.Length; i++)
            {
                // The float level is subtracted before truncation to int, and negative results are
                // clipped to 0, so intensity 100 with level 37.6 gives 62.
                int Intensity = (int)(Data[i].Intensity - BlackLevel);
                Data[i].Intensity = Intensity < 0 ? 0 : Intensity;
            }
            return true;
        }

        /// <summary>
        /// Holds one device's acquisition settings and round-trips them through a comma-separated
        /// string.
        /// </summary>
        public  class SettingInfo
        {
            public int Index;
            public int Exposure;         //曝光时间
            public int ExposureTimes;    //累积次数
            public bool MidVal;             //中值平均算法
            public bool SoftTrigger;        //软件触发
            public int BlackLevel;       //黑电平
            public void copyFrom(SettingInfo Settings)
            {
                Index = Settings.Index;
                Exposure = Settings.Exposure;
                ExposureTimes = Settings.ExposureTimes;
                MidVal = Settings.MidVal;
                SoftTrigger = Settings.SoftTrigger;
                BlackLevel =  Settings.BlackLevel;
            }
            /// <summary>
            /// Expects six comma-separated fields in the order written by toString, such as
            /// 0,100,5,True,False,20. Parsing stops at the first bad or missing field: fields
            /// before it keep their new values, the rest keep their old ones, and no error is
            /// reported.
            /// </summary>
            public void fromString(string str)
            {
                try
                {
                    string[] arrSettings = str.Split(new char[] { ','});
                    Index = int.Parse(arrSettings[0]);
                    Exposure = int.Parse(arrSettings[1]);
                    ExposureTimes = int.Parse(arrSettings[2]);
                    MidVal = bool.Parse(arrSettings[3]);
                    SoftTrigger = bool.Parse(arrSettings[4]);
                    BlackLevel = int.Parse(arrSettings[5]);
                }
                catch(Exception)
                {
                }
            }
            public string toString()
            {
                // bool.ToString writes True or False, which bool.Parse in fromString reads back.
                return Index.ToString() + "," + Exposure.ToString() + "," + ExposureTimes.ToString() + "," + MidVal.ToString() + "," + SoftTrigger.ToString() + "," + BlackLevel.ToString();
            }
        }
        public bool showConfig(SettingInfo Settings)
        {
            DeviceSetting f = new DeviceSetting(Settings);
            // The dialog's settings are copied back into the caller's object only when the dialog
            // closes with OK.
            if (f.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                Settings.copyFrom(f.Settings);
                return true;
            }
            return false;
        }

        public bool useSettings(SettingInfo Settings)
        {
            // With a single instance, Instance here is the same object as this; a negative index
            // means no device was chosen.
            if (Settings.Index >= 0 && Instance.m_Inited)
            {
                // The results of these calls are not checked, so a true result means only that the
                // index and init checks passed, and any device-side failure is left in LastError.
                // The BlackLevel field is not applied here.
                Instance.setIntegralTimeMS(Settings.Index, Settings.Exposure);
                Instance.IntegralTimes = Settings.ExposureTimes;
                Instance.MidValue = Settings.MidVal;
                if (Settings.SoftTrigger)
                {
                    Instance.setSoftTrigger(Settings.Index);
                }
                else
                {
                    Instance.setHardTrigger(Settings.Index);
                }
                return true;
            }
            else if(Settings.Index >= 0)
            {
                LastError = "Spectrometer is not inited.";
            }
            else
            {
                LastError = "No spectrometer is selected.";
            }
            return false;
        }
    }
}
