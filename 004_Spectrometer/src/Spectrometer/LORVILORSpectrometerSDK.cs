/*
 * Wraps camera-based spectrometers behind one process-wide singleton. Devices are reached through
 * the "LORVILORSpectrometer" instance of CameraMgr.Environment, and each grayscale frame is turned
 * into intensity data by native routines in CamSpecArithm.dll. The expected order is init, which
 * counts devices, opens each one and applies stored per-camera settings; then refreshData, which
 * captures a frame into m_Bmp for one camera index; then one of the getData variants, which
 * converts that stored frame. Per-camera SettingInfo records live in m_SettingsLst and are kept as
 * one string in StaticDefine.Settings. Failures return false and leave a message in LastError.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Spectrometer
{
    public class LORVILORSpectrometerSDK
    {
        /// <summary>
        /// Created eagerly when the type is first used; the private constructor makes Instance the
        /// only way to reach the object.
        /// </summary>
        private static LORVILORSpectrometerSDK s_Ins = new LORVILORSpectrometerSDK();
        private LORVILORSpectrometerSDK()
        {
            // Field initializers run before this body, so m_Bmp already holds its 21 slots here. A
            // null slot is what getData and its variants read as "no frame captured yet".
            for (int i = 0; i < m_Bmp.Length; i++)
            {
                m_Bmp[i] = null;
            }
        }
        public static LORVILORSpectrometerSDK Instance
        {
            get
            {
                return s_Ins;
            }
        }
        /// <summary>
        /// True only between a successful init and the next destroy; useSettings refuses to act
        /// while it is false.
        /// </summary>
        public bool Inited
        {
            get
            {
                return m_Inited;
            }
        }

        /// <summary>
        /// getData fills WaveLen with the pixel column index and Intensity with the converted value
        /// for that column.
        /// </summary>
        public struct WaveData
        {
            public float WaveLen;
            public float Intensity;
        }

        /// <summary>
        /// One record per camera index in m_SettingsLst, read by the getData variants on every call
        /// and persisted through toString and fromString.
        /// </summary>
        public class SettingInfo
        {
            public float ExposureMS = 1;
            public bool SoftTrigger = true;
            public int BlackLevel = 0;
            /// <summary>
            /// Vertical positions, one per channel, handed to the native conversion as fYPos;
            /// getData picks one by ChannelIndex and uses -1 when the index is out of range.
            /// </summary>
            public float[] ChannelPos = new float[0];
            /// <summary>
            /// Written by updateSkew and passed to the native conversion as nSkew.
            /// </summary>
            public int Skew = 0;
            /// <summary>
            /// Passed to the native conversion as nSampleLineNum.
            /// </summary>
            public int SampleLine = 5;
            /// <summary>
            /// Allocates a new ChannelPos array and copies element by element, so later changes to
            /// the source's array do not reach this instance.
            /// </summary>
            public void copyFrom(SettingInfo Settings)
            {
                ExposureMS = Settings.ExposureMS;
                SoftTrigger = Settings.SoftTrigger;
                BlackLevel = Settings.BlackLevel;
                ChannelPos = new float[Settings.ChannelPos.Length];
                for (int i = 0; i < ChannelPos.Length; i++)
                {
                    ChannelPos[i] = Settings.ChannelPos[i];
                }
                Skew = Settings.Skew;
                SampleLine = Settings.SampleLine;
            }
            /// <summary>
            /// Expects "ExposureMS,SoftTrigger,BlackLevel,pos|pos|...,Skew,SampleLine". Fields are
            /// assigned one by one, so when a parse throws, earlier fields keep their new values,
            /// later fields keep their old ones, and the exception is swallowed. Example:
            /// "2.5,True,10,120.000|240.000,3,5" gives ExposureMS 2.5, soft trigger, BlackLevel 10,
            /// two channel positions, Skew 3 and SampleLine 5.
            /// </summary>
            public void fromString(string str)
            {
                try
                {
                    string[] strs = str.Split(',');
                    ExposureMS = float.Parse(strs[0]);
                    SoftTrigger = bool.Parse(strs[1]);
                    BlackLevel = int.Parse(strs[2]);
                    // An empty fourth field means no channels; splitting it would yield one empty
                    // string that float.Parse rejects, and that would skip Skew and SampleLine.
                    if (strs[3].Length == 0)
                    {
                        ChannelPos = new float[0];
                    }
                    else
                    {
                        string[] posStrs = strs[3].Split('|');
                        ChannelPos = new float[posStrs.Length];
                        for (int i = 0; i < ChannelPos.Length; i++)
                        {
                            ChannelPos[i] = float.Parse(posStrs[i]);
                        }
                    }
                    // Strings with only four fields leave Skew and SampleLine at their current
                    // values.
                    if (strs.Length > 4) Skew = int.Parse(strs[4]);
                    if (strs.Length > 5) SampleLine = int.Parse(strs[5]);
                }
                catch (Exception)
                {
                    //nop
                }
            }

            /// <summary>
            /// Writes the fields in the order fromString reads them, with channel positions in
            /// three decimals joined by '|'. Example: ExposureMS 1, soft trigger, BlackLevel 0,
            /// ChannelPos {12.5} gives "1,True,0,12.500,0,5". Both directions use the current
            /// culture's number format.
            /// </summary>
            public string toString()
            {
                string posStr = "";
                for (int i = 0; i < ChannelPos.Length; i++)
                {
                    if (i > 0) posStr += "|";
                    posStr += ChannelPos[i].ToString("F3");
                }
                return ExposureMS.ToString() + "," + SoftTrigger.ToString() + "," +
                    BlackLevel.ToString() + "," + posStr + "," + Skew.ToString() + "," + SampleLine.ToString();
            }
        }

        private bool m_Inited = false;
        /// <summary>
        /// Counted once in init; destroy closes this many cameras.
        /// </summary>
        private int m_CamNum;
        int m_IntegralTimeMS = 100;
        /// <summary>
        /// A single flag shared by all cameras, set only when the device accepts a trigger change;
        /// refreshData sends a software trigger only while it is true.
        /// </summary>
        bool m_SoftTrigger = true;
        /// <summary>
        /// Frame counter passed by ref to every fetchImage call, shared across all cameras.
        /// </summary>
        uint m_FrameIdx;
        /// <summary>
        /// Latest captured frame per camera index 0 to 20, which is why start, stop and refreshData
        /// reject indices above 20.
        /// </summary>
        System.Drawing.Bitmap[] m_Bmp = new System.Drawing.Bitmap[21];
        /// <summary>
        /// Indexed by camera index and may be shorter than the camera count; readers then fall back
        /// to built-in defaults.
        /// </summary>
        private List<SettingInfo> m_SettingsLst = new List<SettingInfo>();

        /// <summary>
        /// 初始化使用
        /// </summary>
        /// <returns>初始化状态，是否成功</returns>
        public bool init()
        {
            // Repeated calls after a successful init return at once without reopening devices.
            if (m_Inited) return true;
            // A count of zero, from an empty serial number at index 0, means nothing to open.
            m_CamNum = getDeviceCount();
            if (m_CamNum <= 0)
            {
                LastError = "No device found";
                return false;
            }
            // Stops at the first camera that fails to open; cameras opened before it are left open
            // while m_Inited stays false.
            for (int i = 0; i < m_CamNum; i++)
            {
                if (CameraMgr.Environment.getInstance("LORVILORSpectrometer").initCamera(i) == false)
                {
                    LastError = string.Format("Init device {0} failed, camera SN = {1}.", i,
                        CameraMgr.Environment.getInstance("LORVILORSpectrometer").getCameraSN(i));
                    return false;
                }
            }
            // Set before applying settings because useSettings does nothing unless the SDK is
            // inited.
            m_Inited = true;

            // Rebuilds m_SettingsLst from StaticDefine.Settings, replacing any earlier list.
            loadSettings();
            // Cameras with no stored entry get null from getSettings and keep whatever parameters
            // the device already has.
            for (int i = 0; i < m_CamNum; i++)
            {
                SettingInfo info = LORVILORSpectrometerSDK.Instance.getSettings(i);
                if (info != null)
                {
                    LORVILORSpectrometerSDK.Instance.useSettings(i, info);
                }
            }
            return true;
        }
        /// <summary>
        /// 销毁不再使用
        /// </summary>
        public void destroy()
        {
            // Without a successful init there is nothing to close.
            if (false == m_Inited) return;
            for (int i = 0; i < m_CamNum; i++)
            {
                CameraMgr.Environment.getInstance("LORVILORSpectrometer").uninitCamera(i);
            }
            // After this, init will count and open the devices again.
            m_Inited = false;
        }

        /// <summary>
        /// 获取设备数
        /// </summary>
        /// <returns>设备数</returns>
        public int getDeviceCount()
        {
            // Probes indices from 0 upward and stops at the first empty serial number. Example:
            // serials at 0 and 1 and an empty string at 2 give a count of 2.
            int idx = 0;
            while (true)
            {
                string sn = CameraMgr.Environment.getInstance("LORVILORSpectrometer").getCameraSN(idx);
                if (0 == sn.Length) break;
                idx++;
            }
            return idx;
        }
        /// <summary>
        /// 返回错误信息(固有属性，会被本文档接口函数修改)
        /// </summary>
        public string LastError { get; set; } = "";
        /// <summary>
        /// 获取设备序列号
        /// </summary>
        /// <param name="CameraIndex">设备索引</param>
        /// <param name="SN">设备序列号，输出参数</param>
        /// <returns>获取状态，是否成功</returns>
        public bool getSerialNumber(int CameraIndex, out string SN)
        {
            // An empty serial number is taken to mean there is no camera at this index.
            SN = CameraMgr.Environment.getInstance("LORVILORSpectrometer").getCameraSN(CameraIndex);
            if (SN.Length == 0)
            {
                LastError = "相机不存在";
                return false;
            }
            return true;
        }
        /// <summary>
        /// 获取设备名称
        /// </summary>
        /// <param name="CameraIndex">设备索引</param>
        /// <param name="Name">设备名称，输出参数</param>
        /// <returns>获取状态，是否成功</returns>
        public bool getDeviceName(int CameraIndex, out string Name)
        {
            string sn = CameraMgr.Environment.getInstance("LORVILORSpectrometer").getCameraSN(CameraIndex);
            // Name is built before the check, so a failed call still returns the prefix with an
            // empty serial.
            Name = "LORVILOR CamSpec - " + sn;
            if (sn.Length == 0)
            {
                LastError = "相机不存在";
                return false;
            }
            return true;
        }
        /// <summary>
        /// 获取版本信息
        /// </summary>
        /// <param name="CameraIndex">设备索引</param>
        /// <param name="VerInfo">版本信息，输出参数</param>
        /// <returns>获取状态，是否成功</returns>
        public bool getVersionInfo(int CameraIndex, out string VerInfo)
        {
            // A fixed string, whatever the camera index.
            VerInfo = "V 1.0";
            return true;
        }
        /// <summary>
        /// 设置积分时间
        /// </summary>
        /// <param name="CameraIndex">设备索引</param>
        /// <param name="TimeMS">积分时间(ms)</param>
        /// <returns>设置状态，是否成功</returns>
        public bool setIntegralTimeMS(int CameraIndex, float TimeMS)
        {
            // Converts milliseconds to the device's microseconds, truncating. Example: 2.5 ms
            // gives 2500 µs; 0.0004 ms gives 0, which the next line raises to 1 µs.
            int expo = (int)(TimeMS * 1000);
            if (expo < 1) expo = 1;
            // Reads the current parameters first so that only the changed fields differ when they
            // are written back.
            HikVisionCameraCaller.CameraParams cp = new HikVisionCameraCaller.CameraParams();
            if (CameraMgr.Environment.getInstance("LORVILORSpectrometer").getParam(CameraIndex, ref cp))
            {
                cp.m_nExposureUs = expo;
                // Gain and the first gamma value are reset to 1 on every exposure change.
                cp.m_fGain = 1;
                cp.m_afGamma[0] = 1;
                if (CameraMgr.Environment.getInstance("LORVILORSpectrometer").setParam(CameraIndex, cp))
                {
                    return true;
                }
                else
                {
                    LastError = CameraMgr.Environment.getInstance("LORVILORSpectrometer").LastError;
                    return false;
                }
            }
            else
            {
                LastError = CameraMgr.Environment.getInstance("LORVILORSpectrometer").LastError;
                return false;
            }
        }
        /// <summary>
        /// 获取积分时间
        /// </summary>
        /// <param name="CameraIndex">设备索引</param>
        /// <returns>返回积分时间(ms)</returns>
        public float getIntegralTimeMS(int CameraIndex)
        {
            float ret = 0;
            HikVisionCameraCaller.CameraParams cp = new HikVisionCameraCaller.CameraParams();
            if (CameraMgr.Environment.getInstance("LORVILORSpectrometer").getParam(CameraIndex, ref cp))
            {
                // Microseconds back to milliseconds, e.g. 2500 gives 2.5. If the read fails the
                // result is 0 and LastError is not touched.
                ret = cp.m_nExposureUs / 1000f;
            }
            return ret;
        }
        /// <summary>
        /// 获取波长范围
        /// </summary>
        /// <param name="CameraIndex">设备索引</param>
        /// <param name="MinWavelength">最小波长，输出参数</param>
        /// <param name="MaxWavelength">最大波长，输出参数</param>
        /// <returns>获取状态，是否成功</returns>
        public bool getDevWavelengthRange(int CameraIndex, out double MinWavelength, out double MaxWavelength)
        {
            // The range is reported in pixel units: 0 up to the ROI width. This matches the
            // WaveLen column index that getData writes; a width of 2048 gives 0 to 2048.
            MinWavelength = 0;
            MaxWavelength = 0;
            int PixNum;
            if (getDevPixelCount(CameraIndex, out PixNum))
            {
                MaxWavelength = PixNum;
                return true;
            }
            return false;
        }
        /// <summary>
        /// 获取光照强度范围
        /// </summary>
        /// <param name="CameraIndex">设备索引</param>
        /// <param name="MinIntensity">最小强度，输出参数</param>
        /// <param name="MaxIntensity">最大强度，输出参数</param>
        /// <returns>获取状态，是否成功</returns>
        public bool getIntensityRange(int CameraIndex, out double MinIntensity, out double MaxIntensity)
        {
            MinIntensity = 0;
            // Fixed bounds, independent of camera and pixel format.
            MaxIntensity = 65535;
            return true;
        }
        /// <summary>
        /// 获取设备像素个数
        /// </summary>
        /// <param name="CameraIndex">设备索引</param>
        /// <param name="PixNum">设备像素个数，输出参数</param>
        /// <returns>获取状态，是否成功</returns>
        public bool getDevPixelCount(int CameraIndex, out int PixNum)
        {
            PixNum = 0;
            HikVisionCameraCaller.CameraParams cp = new HikVisionCameraCaller.CameraParams();
            if (CameraMgr.Environment.getInstance("LORVILORSpectrometer").getParam(CameraIndex, ref cp))
            {
                // The pixel count is the width of the camera's region of interest, which is also
                // the length of the arrays the getData variants produce.
                PixNum = cp.m_pcROI.Width;
                return true;
            }
            else
            {
                LastError = CameraMgr.Environment.getInstance("LORVILORSpectrometer").LastError;
                return false;
            }
        }
        /// <summary>
        /// 软件触发模式
        /// </summary>
        /// <param name="CameraIndex">设备索引</param>
        /// <returns>设置是否成功</returns>
        public bool setSoftTrigger(int CameraIndex)
        {
            // Read-modify-write of the camera parameters; m_SoftTrigger changes only once the
            // device accepts the new trigger source.
            HikVisionCameraCaller.CameraParams cp = new HikVisionCameraCaller.CameraParams();
            if (CameraMgr.Environment.getInstance("LORVILORSpectrometer").getParam(CameraIndex, ref cp))
            {
                cp.m_bTrigger = true;
                cp.m_strTriggerSource = "Software";
                if (CameraMgr.Environment.getInstance("LORVILORSpectrometer").setParam(CameraIndex, cp))
                {
                    m_SoftTrigger = true;
                    return true;
                }
                else
                {
                    LastError = CameraMgr.Environment.getInstance("LORVILORSpectrometer").LastError;
                    return false;
                }
            }
            else
            {
                LastError = CameraMgr.Environment.getInstance("LORVILORSpectrometer").LastError;
                return false;
            }
        }
        /// <summary>
        /// 尝试设置硬触发模式(Line0-2)，无需理会底层使用哪个Line
        /// </summary>
        /// <param name="CameraIndex">设备索引</param>
        /// <returns>设置是否成功</returns>
        public bool setHardTrigger(int CameraIndex)
        {
            HikVisionCameraCaller.CameraParams cp = new HikVisionCameraCaller.CameraParams();
            if (CameraMgr.Environment.getInstance("LORVILORSpectrometer").getParam(CameraIndex, ref cp))
            {
                cp.m_bTrigger = true;
                // Tries Line0, Line1 and Line2 in turn with otherwise unchanged parameters, and
                // the first one the device accepts wins. If all three fail, LastError holds the
                // message from the last attempt.
                for (int i = 0; i < 3; i++)
                {
                    cp.m_strTriggerSource = string.Format("Line{0}", i);
                    if (CameraMgr.Environment.getInstance("LORVILORSpectrometer").setParam(CameraIndex, cp))
                    {
                        m_SoftTrigger = false;
                        return true;
                    }
                }
                LastError = CameraMgr.Environment.getInstance("LORVILORSpectrometer").LastError;
                return false;
            }
            else
            {
                LastError = CameraMgr.Environment.getInstance("LORVILORSpectrometer").LastError;
                return false;
            }
        }

        /// <summary>
        /// Native routines use the cdecl convention. Each bool is marshalled as one byte, and the
        /// ref bool reports over-exposure back to the caller.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("CamSpecArithm.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        static extern int GetSkew(System.IntPtr puchGray, int nWidth, int nStride, int nHeight, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I1)]ref bool pbOverExposed);
        /// <summary>
        /// The float[] is passed as a pointer to its elements, so it must hold nWidth values;
        /// processBmp checks Data.Length against the bitmap width before calling.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("CamSpecArithm.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        static extern void Bmp8ToData(System.IntPtr puchGray8, int nWidth, int nStride,
            int nHeight, 
            float fYPos,
            int nSkew, int BlackLevel, float[] pfData,
            int nSampleLineNum,
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I1)]ref bool pbOverExposed);
        [System.Runtime.InteropServices.DllImport("CamSpecArithm.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        static extern void Bmp16ToData(System.IntPtr puchGray16, int nWidth, int nStride,
            int nHeight,
            float fYPos,
            int nSkew, int BlackLevel, float[] pfData,
            int nSampleLineNum,
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I1)]ref bool pbOverExposed);
        /// <summary>
        /// Line-frame variants take one pointer per image row, each to a float row of nWidth
        /// values.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("CamSpecArithm.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        static extern void Bmp8ToDataLineFrame(System.IntPtr puchGray8, int nWidth, int nStride,
            int nHeight,
            int BlackLevel, System.IntPtr[] ppfData,
             [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I1)]ref bool pbOverExposed);
        [System.Runtime.InteropServices.DllImport("CamSpecArithm.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        static extern void Bmp16ToDataLineFrame(System.IntPtr puchGray16, int nWidth, int nStride,
            int nHeight,
            int BlackLevel, System.IntPtr[] ppfData,
             [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I1)]ref bool pbOverExposed);


        /// <summary>
        /// Accepts only 16-bit grayscale or 8-bit indexed bitmaps. The whole bitmap is locked so
        /// Scan0 and Stride stay valid for the native call, which returns the skew and sets the
        /// over-exposure flag.
        /// </summary>
        public bool GetSkew(System.Drawing.Bitmap Bmp, out bool OverExposed, out int Skew)
        {
            OverExposed = false;
            Skew = 0;
            if (Bmp.PixelFormat == System.Drawing.Imaging.PixelFormat.Format16bppGrayScale || Bmp.PixelFormat == System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
            {
                System.Drawing.Imaging.BitmapData bmpData = Bmp.LockBits(new System.Drawing.Rectangle(0, 0,
                    Bmp.Width, Bmp.Height),
                    System.Drawing.Imaging.ImageLockMode.ReadWrite,
                    Bmp.PixelFormat);
                Skew = GetSkew(bmpData.Scan0, bmpData.Width, bmpData.Stride, bmpData.Height, ref OverExposed);
                // Unlocked straight after the native call; the bitmap stays in m_Bmp for later
                // conversions.
                Bmp.UnlockBits(bmpData);
            }
            else
            {
                LastError = "仅支持8位灰度或16位灰度";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Converts the stored frame for one channel into the Intensity fields of Data. WaveLen
        /// values set by the caller are left untouched.
        /// </summary>
        private bool processBmp(System.Drawing.Bitmap Bmp, float ChannelPos, int Skew, int BlackLevel, WaveData[] Data, int SampleLineNum, out bool OverExposed)
        {
            OverExposed = false;
            // Checked before locking, so a size mismatch leaves the bitmap unlocked.
            if (Data.Length != Bmp.Width) {
                LastError = "返回数组Data长度必须等于图片宽度";
                return false;
            }
            if (Bmp.PixelFormat == System.Drawing.Imaging.PixelFormat.Format16bppGrayScale ||
                Bmp.PixelFormat == System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
            {
                // An array of WaveData structs is not a plain float array, so the native code
                // writes into this temporary array and the values are copied afterwards.
                float[] Intensity = new float[Bmp.Width];
                System.Drawing.Imaging.BitmapData bmpData = Bmp.LockBits(new System.Drawing.Rectangle(0, 0,
                    Bmp.Width, Bmp.Height),
                    System.Drawing.Imaging.ImageLockMode.ReadWrite,
                    Bmp.PixelFormat);
                if (Bmp.PixelFormat == System.Drawing.Imaging.PixelFormat.Format16bppGrayScale)
                {
                    Bmp16ToData(bmpData.Scan0, bmpData.Width, bmpData.Stride, bmpData.Height,
                    ChannelPos, Skew, BlackLevel, Intensity, SampleLineNum, ref OverExposed);
                }
                else
                {
                    Bmp8ToData(bmpData.Scan0, bmpData.Width, bmpData.Stride, bmpData.Height,
                    ChannelPos, Skew, BlackLevel, Intensity, SampleLineNum, ref OverExposed);
                }
                // Unlocked before the copy, which only touches managed arrays.
                Bmp.UnlockBits(bmpData);
                for (int i = 0; i < Intensity.Length; i++)
                {
                    Data[i].Intensity = Intensity[i];
                }
            }
            else
            {
                LastError = "仅支持8位灰度或16位灰度";
                return false;
            }
            return true;
        }
        /// <summary>
        /// Same as the WaveData overload, except the native code writes straight into the caller's
        /// array.
        /// </summary>
        private bool processBmp(System.Drawing.Bitmap Bmp, float ChannelPos, int Skew, int BlackLevel, float[] Data, int SampleLineNum, out bool OverExposed)
        {
            OverExposed = false;
            if (Data.Length != Bmp.Width)
            {
                LastError = "返回数组Data长度必须等于图片宽度";
                return false;
            }
            if (Bmp.PixelFormat == System.Drawing.Imaging.PixelFormat.Format16bppGrayScale ||
                Bmp.PixelFormat == System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
            {
                System.Drawing.Imaging.BitmapData bmpData = Bmp.LockBits(new System.Drawing.Rectangle(0, 0,
                    Bmp.Width, Bmp.Height),
                    System.Drawing.Imaging.ImageLockMode.ReadWrite,
                    Bmp.PixelFormat);
                if (Bmp.PixelFormat == System.Drawing.Imaging.PixelFormat.Format16bppGrayScale)
                {
                    Bmp16ToData(bmpData.Scan0, bmpData.Width, bmpData.Stride, bmpData.Height,
                    ChannelPos, Skew, BlackLevel, Data, SampleLineNum, ref OverExposed);
                }
                else
                {
                    Bmp8ToData(bmpData.Scan0, bmpData.Width, bmpData.Stride, bmpData.Height,
                    ChannelPos, Skew, BlackLevel, Data, SampleLineNum, ref OverExposed);
                }
                Bmp.UnlockBits(bmpData);
            }
            else
            {
                LastError = "仅支持8位灰度或16位灰度";
                return false;
            }
            return true;
        }
        /// <summary>
        /// Converts every image row: Data must have one row per image row and one column per pixel.
        /// Only the first row's length is checked here.
        /// </summary>
        private bool processBmp(System.Drawing.Bitmap Bmp, int BlackLevel, float[][] Data, out bool OverExposed)
        {
            OverExposed = false;
            if (Data.Length != Bmp.Height)
            {
                LastError = "返回二维数组Data行数必须等于图片高度";
                return false;
            }
            if (Data[0].Length != Bmp.Width)
            {
                LastError = "返回二维数组Data的列数必须等于图片宽度";
                return false;
            }
            if (Bmp.PixelFormat == System.Drawing.Imaging.PixelFormat.Format16bppGrayScale ||
                Bmp.PixelFormat == System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
            {
                System.Drawing.Imaging.BitmapData bmpData = Bmp.LockBits(new System.Drawing.Rectangle(0, 0,
                    Bmp.Width, Bmp.Height),
                    System.Drawing.Imaging.ImageLockMode.ReadWrite,
                    Bmp.PixelFormat);
                // A jagged array cannot be marshalled: each row is pinned and its address passed.
                System.Runtime.InteropServices.GCHandle[] hRows = new System.Runtime.InteropServices.GCHandle[Data.Length];
                // Holds the pinned row addresses in the same order as Data, which is the array the
                // native code receives.
                System.IntPtr[] pRows = new System.IntPtr[Data.Length];
                for (int i = 0; i < Data.Length; i++)
                {
                    // Pinning keeps each row in place while the native code writes through its
                    // address.
                    hRows[i] = System.Runtime.InteropServices.GCHandle.Alloc(Data[i], System.Runtime.InteropServices.GCHandleType.Pinned);
                    pRows[i] = hRows[i].AddrOfPinnedObject();
                }
                if (Bmp.PixelFormat == System.Drawing.Imaging.PixelFormat.Format16bppGrayScale)
                {
                    Bmp16ToDataLineFrame(bmpData.Scan0, bmpData.Width, bmpData.Stride, bmpData.Height,
                        BlackLevel, pRows, ref OverExposed);
                }
                else
                {
                    Bmp8ToDataLineFrame(bmpData.Scan0, bmpData.Width, bmpData.Stride, bmpData.Height,
                        BlackLevel, pRows, ref OverExposed);
                }
                // Handles are freed only after the native call has returned, since the rows must
                // not move while it writes.
                for (int i = 0; i < hRows.Length; i++) hRows[i].Free();
                Bmp.UnlockBits(bmpData);
            }
            else
            {
                LastError = "仅支持8位灰度或16位灰度";
                return false;
            }
            return true;
        }

        /// <summary>
        /// 开始相机
        /// </summary>
        /// <param name="CameraIndex">设备索引</param>
        /// <returns></returns>
        public bool start(int CameraIndex)
        {
            // m_Bmp has 21 slots, so indices above 20 could not hold a frame.
            if (CameraIndex > 20)
            {
                LastError = "相机索引不得超过20";
                return false;
            }
            if (CameraMgr.Environment.getInstance("LORVILORSpectrometer").startCamera(CameraIndex) == false)
            {
                LastError = CameraMgr.Environment.getInstance("LORVILORSpectrometer").LastError;
                return false;
            }
            return true;
        }
        /// <summary>
        /// 停止相机
        /// </summary>
        /// <param name="CameraIndex">设备索引</param>
        public void stop(int CameraIndex)
        {
            if (CameraIndex > 20)
            {
                return;
            }
            // Indices above 20 are ignored silently, matching the bound in start.
            CameraMgr.Environment.getInstance("LORVILORSpectrometer").stopCamera(CameraIndex);
        }
        /// <summary>
        /// 刷新测量数据
        /// </summary>
        /// <param name="CameraIndex">设备索引</param>
        /// <param name="TimeOutMS">超时等待帧(ms)</param>
        /// <returns></returns>
        public bool refreshData(int CameraIndex, uint TimeOutMS = 3000)
        {
            // Starts the camera, fires a software trigger if software trigger mode is active, then
            // waits up to TimeOutMS for a frame. The frame replaces the one in m_Bmp[CameraIndex],
            // where the getData variants read it.
            if (CameraIndex > 20)
            {
                LastError = "相机索引不得超过20";
                return false;
            }
            // startCamera is called on every refresh, so callers need not call start first.
            if (CameraMgr.Environment.getInstance("LORVILORSpectrometer").startCamera(CameraIndex) == false)
            {
                LastError = CameraMgr.Environment.getInstance("LORVILORSpectrometer").LastError;
                return false;
            }
            // In hardware trigger mode no trigger is sent; the fetch waits for an external signal
            // within the timeout.
            if (m_SoftTrigger)
            {
                CameraMgr.Environment.getInstance("LORVILORSpectrometer").triggerCamera(CameraIndex);
            }
            // The slot is passed by ref so fetchImage can store a new bitmap in it.
            if (CameraMgr.Environment.getInstance("LORVILORSpectrometer").fetchImage(CameraIndex, ref m_Bmp[CameraIndex], ref m_FrameIdx, TimeOutMS) == false)
            {
                LastError = CameraMgr.Environment.getInstance("LORVILORSpectrometer").LastError;
                return false;
            }
            return true;
        }
        /// <summary>
        /// 获取测量数据
        /// </summary>
        /// <param name="CameraIndex">设备索引</param>
        /// <param name="Data">测量数据，输出参数</param>
        /// <returns>获取状态，是否成功</returns>
        public bool getData(int CameraIndex, int ChannelIndex, ref WaveData[] Data, out bool OverExposed)
        {
            // Defaults when the camera has no settings entry: no black level, channel position -1,
            // no skew, 5 sample lines.
            OverExposed = false;
            int BlackLevel = 0;
            float ChannelPos = -1;
            int Skew = 0;
            int SampleLine = 5;
            float[] Pos = new float[0];
            if (CameraIndex < m_SettingsLst.Count)
            {
                BlackLevel = m_SettingsLst[CameraIndex].BlackLevel;
                Pos = m_SettingsLst[CameraIndex].ChannelPos;
                Skew = m_SettingsLst[CameraIndex].Skew;
                SampleLine = m_SettingsLst[CameraIndex].SampleLine;
            }
            // An out-of-range channel index leaves ChannelPos at -1, which is what the native
            // conversion receives.
            if (ChannelIndex >= 0 && ChannelIndex < Pos.Length)
            {
                ChannelPos = Pos[ChannelIndex];
            }
            if (CameraMgr.Environment.getInstance("LORVILORSpectrometer").startCamera(CameraIndex) == false)
            {
                LastError = CameraMgr.Environment.getInstance("LORVILORSpectrometer").LastError;
                return false;
            }
            // A frame exists only after a successful refreshData for this camera index.
            if (m_Bmp[CameraIndex] != null)
            {
                // The caller's array is reused when it already matches the frame width; otherwise
                // it is replaced, which is why Data is passed by ref.
                if (Data == null || Data.Length != m_Bmp[CameraIndex].Width)
                {
                    Data = new WaveData[m_Bmp[CameraIndex].Width];
                }
                // WaveLen is the pixel column index, e.g. 0 to 2047 for a 2048-wide frame, and
                // Intensity starts at 0 before conversion.
                for (int i = 0; i < Data.Length; i++)
                {
                    Data[i].Intensity = 0;
                    Data[i].WaveLen = i;
                }
                if (processBmp(m_Bmp[CameraIndex], ChannelPos, Skew, BlackLevel, Data, SampleLine, out OverExposed) == false)
                {
                    //LastError在处理过程中被设置过
                    return false;
                }
                return true;
            }
            else
            {
                LastError = "图像不存在，请先运行refreshData";
                return false;
            }
        }
        /// <summary>
        /// 获取测量数据
        /// </summary>
        /// <param name="CameraIndex">设备索引</param>
        /// <param name="Data">测量数据，输出参数</param>
        /// <returns>获取状态，是否成功</returns>
        public bool getData(int CameraIndex, int ChannelIndex, ref float[] Data, out bool OverExposed)
        {
            // Same lookup and capture checks as the WaveData overload, but returns only
            // intensities.
            OverExposed = false;
            int BlackLevel = 0;
            float ChannelPos = -1;
            int Skew = 0;
            int SampleLine = 5;
            float[] Pos = new float[0];
            if (CameraIndex < m_SettingsLst.Count)
            {
                BlackLevel = m_SettingsLst[CameraIndex].BlackLevel;
                Pos = m_SettingsLst[CameraIndex].ChannelPos;
                Skew = m_SettingsLst[CameraIndex].Skew;
                SampleLine = m_SettingsLst[CameraIndex].SampleLine;
            }
            if (ChannelIndex >= 0 && ChannelIndex < Pos.Length)
            {
                ChannelPos = Pos[ChannelIndex];
            }
            if (CameraMgr.Environment.getInstance("LORVILORSpectrometer").startCamera(CameraIndex) == false)
            {
                LastError = CameraMgr.Environment.getInstance("LORVILORSpectrometer").LastError;
                return false;
            }
            if (m_Bmp[CameraIndex] != null)
            {
                if (Data == null || Data.Length != m_Bmp[CameraIndex].Width)
                {
                    Data = new float[m_Bmp[CameraIndex].Width];
                }
                if (processBmp(m_Bmp[CameraIndex], ChannelPos, Skew, BlackLevel, Data, SampleLine, out OverExposed) == false)
                {
                    //LastError在处理过程中被设置过
                    return false;
                }
                return true;
            }
            else
            {
                LastError = "图像不存在，请先运行refreshData";
                return false;
            }
        }
        /// <summary>
        /// 获取线阵帧结果
        /// </summary>
        /// <param name="CameraIndex">设备索引</param>
        /// <param name="Data">返回数据，需要传遍图片高度的二维数组</param>
        /// <returns></returns>
        public bool getLineFrameData(int CameraIndex, ref float[][] Data, out bool OverExposed)
        {
            // Only the black level is taken from settings; channel position, skew and sample lines
            // do not apply to a line frame.
            OverExposed = false;
            int BlackLevel = 0;
            if (CameraIndex < m_SettingsLst.Count)
            {
                BlackLevel = m_SettingsLst[CameraIndex].BlackLevel;
            }
            if (CameraMgr.Environment.getInstance("LORVILORSpectrometer").startCamera(CameraIndex) == false)
            {
                LastError = CameraMgr.Environment.getInstance("LORVILORSpectrometer").LastError;
                return false;
            }
            if (m_Bmp[CameraIndex] != null)
            {
                // A new jagged array of Height rows by Width columns is built when the caller's
                // shape differs. Data[0] is read only once the row count has matched.
                if (Data == null || Data.Length != m_Bmp[CameraIndex].Height || Data[0].Length != m_Bmp[CameraIndex].Width)
                {
                    Data = new float[m_Bmp[CameraIndex].Height][];
                    for (int i = 0; i < Data.Length; i++)
                    {
                        Data[i] = new float[m_Bmp[CameraIndex].Width];
                    }
                }
                if (processBmp(m_Bmp[CameraIndex], BlackLevel, Data, out OverExposed) == false)
                {
                    //LastError在处理过程中被设置过
                    return false;
                }
                return true;
            }
            else
            {
                LastError = "图像不存在，请先运行refreshData";
                return false;
            }
        }
        /// <summary>
        /// 获取线阵(模拟信号模式)结果，无参数畸变校正
        /// </summary>
        /// <param name="CameraIndex">设备索引</param>
        /// <param name="Data">返回数据</param>
        /// <returns></returns>
        public bool getIntensityData(int CameraIndex, int ChannelIndex, ref float[] Data, out bool OverExposed)
        {
            // Performs the same steps with the same arguments as the float[] getData overload.
            OverExposed = false;
            int BlackLevel = 0;
            float ChannelPos = -1;
            int Skew = 0;
            int SampleLine = 5;
            float[] Pos = new float[0];
            if (CameraIndex < m_SettingsLst.Count)
            {
                BlackLevel = m_SettingsLst[CameraIndex].BlackLevel;
                Pos = m_SettingsLst[CameraIndex].ChannelPos;
                Skew = m_SettingsLst[CameraIndex].Skew;
                SampleLine = m_SettingsLst[CameraIndex].SampleLine;
            }
            if (ChannelIndex >= 0 && ChannelIndex < Pos.Length)
            {
                ChannelPos = Pos[ChannelIndex];
            }
            if (CameraMgr.Environment.getInstance("LORVILORSpectrometer").startCamera(CameraIndex) == false)
            {
                LastError = CameraMgr.Environment.getInstance("LORVILORSpectrometer").LastError;
                return false;
            }
            if (m_Bmp[CameraIndex] != null)
            {
                if (Data == null || Data.Length != m_Bmp[CameraIndex].Width)
                {
                    Data = new float[m_Bmp[CameraIndex].Width];
                }
                if (processBmp(m_Bmp[CameraIndex], ChannelPos, Skew, BlackLevel, Data, SampleLine, out OverExposed) == false)
                {
                    //LastError在处理过程中被设置过
                    return false;
                }
                return true;
            }
            else
            {
                LastError = "图像不存在，请先运行refreshData";
                return false;
            }
        }
        /// <summary>
        /// 获取波长数据(自动计算黑电平)
        /// </summary>
        /// <param name="CameraIndex">设备索引</param>
        /// <param name="ChannelIndex">通道索引</param>
        /// <param name="BlackLevelRatio">估算的黑电平区域占总测量区域的比例(0-0.5)</param>
        /// <param name="Data">测量数据，输出参数</param>
        /// <param name="OverExposed">是否过曝，输出参数</param>
        /// <returns>获取状态，是否成功</returns>
        public bool getDataAutoBlackLevel(int CameraIndex, int ChannelIndex, float BlackLevelRatio, 
             ref WaveData[] Data, out bool OverExposed)
        {
            OverExposed = false;
            // Clamps the ratio into 0 to 0.5 before it sizes the dark window.
            if( BlackLevelRatio > 0.5f) BlackLevelRatio = 0.5f;
            if(BlackLevelRatio < 0) BlackLevelRatio = 0;
            // getData already subtracts the stored BlackLevel in native code; this method then
            // removes a further level estimated from the data.
            if (getData(CameraIndex, ChannelIndex, ref Data, out OverExposed))
            {
                // Half-width of the dark window. Example: 2048 points with ratio 0.1 give 2048 ×
                // 0.1 / 2 = 102.4, truncated to 102, for a window of 205 points. Ratio 0 gives 0,
                // which is raised to 3, for a window of 7 points.
                int nHalfWidth = (int)(Data.Length * BlackLevelRatio / 2);
                if (nHalfWidth < 3) nHalfWidth = 3;
                float DarkLevel = 0;
                int nMark = 0;
                // The strict comparison keeps the first index of the lowest intensity when several
                // are equal.
                float MinIntensity = Data[0].Intensity;
                //寻找MinIntensity最小的nMark下标
                for (int i = 1; i < Data.Length; i++)
                {
                    if (Data[i].Intensity < MinIntensity)
                    {
                        MinIntensity = Data[i].Intensity;
                        nMark = i;
                    }
                }
                // The window is clipped at the array ends. Example: a minimum at index 10 with
                // half-width 102 gives indices 0 to 112.
                int min = nMark - nHalfWidth;
                int max = nMark + nHalfWidth;
                if (min < 0) min = 0;
                if (max >= Data.Length) max = Data.Length - 1;
                List<float> darkLst = new List<float>();
                for (int i = min; i <= max; i++)
                {
                    darkLst.Add(Data[i].Intensity);
                }
                // The dark level is the median of the window; with an even count, Count / 2 picks
                // the upper of the two middle values.
                darkLst.Sort();
                DarkLevel = darkLst[darkLst.Count / 2];
                for (int i = 0; i < Data.Length; i++)
                {
                    // Subtracts the dark level, truncates toward zero and clamps negatives to 0.
                    // Example: 105.7 - 100.2 = 5.5 becomes 5.
                    int ret = (int)(Data[i].Intensity - DarkLevel);
                    Data[i].Intensity = (ret > 0 ? ret : 0);
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        private void loadSettings()
        {
            // An empty stored string gives an empty list. Otherwise each ';' segment becomes one
            // entry in camera-index order, and a segment that fails to parse keeps default values
            // for its unparsed fields.
            m_SettingsLst = new List<SettingInfo>();
            string str = StaticDefine.Settings;
            if (str.Length > 0)
            {
                string[] strs = str.Split(';');
                for (int i = 0; i < strs.Length; i++)
                {
                    SettingInfo info = new SettingInfo();
                    info.fromString(strs[i]);
                    m_SettingsLst.Add(info);
                }
            }
        }
        /// <summary>
        /// Joins each entry's toString with ';', the format loadSettings splits.
        /// </summary>
        private void saveSettings()
        {
            string str = "";
            for (int i = 0; i < m_SettingsLst.Count; i++)
            {
                if (i > 0) str += ";";
                str += m_SettingsLst[i].toString();
            }
            StaticDefine.Settings = str;
        }
        /// <summary>
        /// Returns the stored object itself, so changes to it affect later getData calls; null when
        /// the camera has no entry.
        /// </summary>
        public SettingInfo getSettings(int CameraIndex)
        {
            if (CameraIndex < m_SettingsLst.Count)
            {
                return m_SettingsLst[CameraIndex];
            }
            return null;
        }
        /// <summary>
        /// Sends exposure and trigger mode to the device, then stores Settings as this camera's
        /// entry. The result depends only on the index and init checks; any failure from the device
        /// calls is left in LastError.
        /// </summary>
        public bool useSettings(int CameraIndex, SettingInfo Settings, bool Save = false)
        {
            if (CameraIndex >= 0 && LORVILORSpectrometerSDK.Instance.m_Inited)
            {
                Instance.setIntegralTimeMS(CameraIndex, Settings.ExposureMS);
                if (Settings.SoftTrigger)
                {
                    Instance.setSoftTrigger(CameraIndex);
                }
                else
                {
                    Instance.setHardTrigger(CameraIndex);
                }
                // Pads the list with default entries so CameraIndex becomes a valid slot.
                while (CameraIndex >= m_SettingsLst.Count)
                {
                    m_SettingsLst.Add(new SettingInfo());
                }
                // Stores the caller's object, not a copy, so the caller's later changes show up in
                // getData.
                m_SettingsLst[CameraIndex] = Settings;
                // Without Save, the change lasts only until the list is reloaded from
                // StaticDefine.Settings.
                if (Save) saveSettings();
                return true;
            }
            else if(CameraIndex < 0)
            {
                this.LastError = "No spectrometer is selected.";
                return false;
            }
            else
            {
                this.LastError = "Spectrometer is not inited.";
                return false;
            }
        }
        /// <summary>
        /// 开启程序设置窗口
        /// </summary>
        /// <returns></returns>
        public bool showConfig()
        {
            // Reloads from the stored string first, so entries applied without Save are dropped
            // before the dialog opens. On OK, the dialog's list replaces m_SettingsLst and is
            // saved.
            loadSettings();
            FendeLor.DeviceSetting form = new FendeLor.DeviceSetting(m_SettingsLst);
            if (form.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                m_SettingsLst = form.Settings;
                saveSettings();
                return true;
            }
            return false;
        }
        /// <summary>
        /// Measures skew from a fresh software-triggered frame, saves it into this camera's
        /// settings, then restores the original exposure, trigger source and trigger flag.
        /// </summary>
        public bool updateSkew(int CameraIndex)
        {
            if (CameraIndex >= 0 && CameraIndex < m_SettingsLst.Count)
            {
                bool ret = false;
                try
                {
                    string trigger = "";
                    int expRaw = 0;
                    HikVisionCameraCaller.CameraParams cp = new HikVisionCameraCaller.CameraParams();
                    if (CameraMgr.Environment.getInstance("LORVILORSpectrometer").getParam(CameraIndex, ref cp))
                    {
                        expRaw = cp.m_nExposureUs;
                        trigger = cp.m_strTriggerSource;
                        // Starts at 1,000,000 µs and halves after each over-exposed frame:
                        // 1,000,000, then 500,000, then 250,000, and so on until a frame is not
                        // over-exposed or a step fails.
                        cp.m_nExposureUs = 1000000;
                        cp.m_strTriggerSource = "Software";
                        // refreshData triggers only in software mode, which lasts until the trigger
                        // source is put back.
                        bool softTrigger = m_SoftTrigger;
                        m_SoftTrigger = true;
                        while (true)
                        {
                            // The parameters are rewritten on every pass so each capture uses the
                            // halved exposure.
                            if (CameraMgr.Environment.getInstance("LORVILORSpectrometer").setParam(CameraIndex, cp) == false)
                            {
                                LastError = CameraMgr.Environment.getInstance("LORVILORSpectrometer").LastError;
                                break;
                            }
                            bool overExposed;
                            int skew;
                            if (refreshData(CameraIndex) == false || GetSkew(m_Bmp[CameraIndex], out overExposed, out skew) == false)
                            {
                                break;
                            }
                            else
                            {
                                // Skew is stored only from a frame that is not over-exposed.
                                if (overExposed == false)
                                {
                                    m_SettingsLst[CameraIndex].Skew = skew;
                                    saveSettings();
                                    ret = true;
                                    break;
                                }
                                else
                                {
                                    cp.m_nExposureUs = cp.m_nExposureUs / 2;
                                }
                            }
                        }
                        // Reached after success or failure alike, so the camera gets back its
                        // earlier exposure and trigger source.
                        cp.m_nExposureUs = expRaw;
                        cp.m_strTriggerSource = trigger;
                        m_SoftTrigger = softTrigger;
                        CameraMgr.Environment.getInstance("LORVILORSpectrometer").setParam(CameraIndex, cp);
                    }
                    else
                    {
                        LastError = CameraMgr.Environment.getInstance("LORVILORSpectrometer").LastError;
                    }
                }
                catch (Exception ex)
                {
                    // An exception makes the method return false, with its message in LastError.
                    LastError = ex.Message;
                }
                return ret;
            }
            else
            {
                this.LastError = "The device setting is not exists.";
                return false;
            }
        }

        /// <summary>
        /// Captures a frame at a chosen exposure and stores the mean raw intensity as this camera's
        /// BlackLevel, then restores the camera's exposure, trigger source and trigger flag.
        /// </summary>
        public bool updateBlackLevel(int CameraIndex, int ExposureUs = 0)
        {
            if (CameraIndex >= 0 && CameraIndex < m_SettingsLst.Count)
            {
                try
                {
                    string trigger = "";
                    int expRaw = 0;
                    HikVisionCameraCaller.CameraParams cp = new HikVisionCameraCaller.CameraParams();
                    if (CameraMgr.Environment.getInstance("LORVILORSpectrometer").getParam(CameraIndex, ref cp))
                    {
                        expRaw = cp.m_nExposureUs;
                        // A non-positive ExposureUs falls back to the camera's stored exposure,
                        // e.g. 2.5 ms gives 2500 µs.
                        if(ExposureUs <= 0) ExposureUs = (int)(m_SettingsLst[CameraIndex].ExposureMS * 1000);
                        trigger = cp.m_strTriggerSource;
                        cp.m_nExposureUs = ExposureUs;
                        cp.m_strTriggerSource = "Software";
                        if (CameraMgr.Environment.getInstance("LORVILORSpectrometer").setParam(CameraIndex, cp))
                        {
                            bool overExposed;
                            int bak = m_SettingsLst[CameraIndex].BlackLevel;
                            // Zeroed so getData returns intensities with no black level
                            // subtracted; the old value is kept in bak.
                            m_SettingsLst[CameraIndex].BlackLevel = 0;
                            bool success = false;
                            // refreshData triggers only in software mode, which lasts until the
                            // trigger source is put back.
                            bool softTrigger = m_SoftTrigger;
                            m_SoftTrigger = true;
                            // 第一帧数据KKPSpec无法更新，先刷新一次数据再取
                            WaveData[] darkData = new WaveData[] { };
                            // Captures twice and converts only the second frame, using channel
                            // index 0.
                            if (refreshData(CameraIndex) && refreshData(CameraIndex) && getData(CameraIndex, 0, ref darkData, out overExposed))
                            {
                                double sum = 0;
                                for(int i=0;i<darkData.Length;i++)
                                {
                                    sum += darkData[i].Intensity;
                                }
                                // The mean is truncated to an integer, e.g. a sum of 204,800 over
                                // 2048 points gives 100.
                                m_SettingsLst[CameraIndex].BlackLevel = (int)(sum / darkData.Length);
                                saveSettings();
                                success = true;
                            }
                            // A failed capture or conversion puts the previous black level back.
                            if (false == success) m_SettingsLst[CameraIndex].BlackLevel = bak;
                            cp.m_nExposureUs = expRaw;
                            cp.m_strTriggerSource = trigger;
                            m_SoftTrigger = softTrigger;
                            CameraMgr.Environment.getInstance("LORVILORSpectrometer").setParam(CameraIndex, cp);
                            // A failed capture or getData keeps its LastError and the old black level.
                            return success;
                        }
                        // Reached only when writing the capture parameters failed; nothing has
                        // been changed on the device or in settings.
                        LastError = CameraMgr.Environment.getInstance("LORVILORSpectrometer").LastError;
                        return false;
                    }
                    else
                    {
                        // The read failure falls through to the final return false.
                        LastError = CameraMgr.Environment.getInstance("LORVILORSpectrometer").LastError;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception skips the restore steps and returns false with its message.
                    LastError = ex.Message;
                    return false;
                }
            }
            else
            {
                this.LastError = "The device setting is not exists.";
            }
            return false;
        }
    }
}
