// Stand-in for the camera maker's MvCamCtrl.NET SDK wrapper (absent): the members 008 calls, simulating
// one GigE colour camera (serial "SIMGIGE001", 642 x 482 sensor) that answers the GenICam nodes 008 uses.
// Frames are rendered from a fixed scene: at sensor pixel (X,Y) red = X mod 256, green = Y mod 256,
// blue and gray = (X+Y) mod 256, each times ExposureTime/10000us * 10^(Gain/20) (colours also times
// BalanceRatio/1024), plus BlackLevel/16 when BlackLevelEnable; 10/12/16-bit formats scale to their range.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace MvCamCtrl.NET
{
    public class MyCamera
    {
        public const int MV_OK = 0;
        const int MV_E_HANDLE = -1, MV_E_PARAMETER = -2, MV_E_ACCESS = -3;
        public const uint MV_GIGE_DEVICE = 0x1, MV_USB_DEVICE = 0x4;

        public enum MV_CAM_ACQUISITION_MODE { MV_ACQ_MODE_CONTINUOUS = 2 }

        /// <summary>GigE Vision pixel format codes.</summary>
        public enum MvGvspPixelType
        {
            PixelType_Gvsp_Mono8 = 0x01080001, PixelType_Gvsp_Mono10 = 0x01100003, PixelType_Gvsp_Mono12 = 0x01100005, PixelType_Gvsp_Mono16 = 0x01100007,
            PixelType_Gvsp_BayerGR8 = 0x01080008, PixelType_Gvsp_BayerRG8 = 0x01080009, PixelType_Gvsp_BayerGB8 = 0x0108000A, PixelType_Gvsp_BayerBG8 = 0x0108000B,
            PixelType_Gvsp_BayerGR10 = 0x0110000C, PixelType_Gvsp_BayerRG10 = 0x0110000D, PixelType_Gvsp_BayerGB10 = 0x0110000E, PixelType_Gvsp_BayerBG10 = 0x0110000F,
            PixelType_Gvsp_BayerGR12 = 0x01100010, PixelType_Gvsp_BayerRG12 = 0x01100011, PixelType_Gvsp_BayerGB12 = 0x01100012, PixelType_Gvsp_BayerBG12 = 0x01100013,
            PixelType_Gvsp_BayerGR16 = 0x0110002E, PixelType_Gvsp_BayerRG16 = 0x0110002F, PixelType_Gvsp_BayerGB16 = 0x01100030, PixelType_Gvsp_BayerBG16 = 0x01100031,
            PixelType_Gvsp_RGB8_Packed = 0x02180014, PixelType_Gvsp_BGR8_Packed = 0x02180015, PixelType_Gvsp_YUV422_YUYV_Packed = 0x02100032,
        }

        public struct MV_CC_DEVICE_INFO_LIST
        {
            public uint nDeviceNum;
            public IntPtr[] pDeviceInfo;
        }

        /// <summary>
        /// The SDK's device info also carries version and MAC address fields. This stub keeps only
        /// the transport type and the transport-specific bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct MV_CC_DEVICE_INFO
        {
            public uint nTLayerType;
            public SPECIAL_INFO SpecialInfo;

            /// <summary>The transport layer's info as raw bytes, read as MV_GIGE_DEVICE_INFO or MV_USB3_DEVICE_INFO.</summary>
            [StructLayout(LayoutKind.Sequential)]
            public struct SPECIAL_INFO
            {
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)] public byte[] stGigEInfo;
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)] public byte[] stUsb3VInfo;
            }
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct MV_GIGE_DEVICE_INFO
        {
            public uint nCurrentIp, nCurrentSubNetMask, nDefultGateWay;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string chSerialNumber;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct MV_USB3_DEVICE_INFO
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string chSerialNumber;
        }

        /// <summary>
        /// Only the size and pixel format are carried here. The SDK's frame info also reports
        /// values such as the frame number and frame length, which callers of this stub never
        /// receive.
        /// </summary>
        public struct MV_FRAME_OUT_INFO
        {
            public ushort nWidth, nHeight;
            public MvGvspPixelType enPixelType;
        }

        public struct MVCC_INTVALUE { public uint nCurValue, nMax, nMin, nInc; }
        public struct MVCC_FLOATVALUE { public float fCurValue, fMax, fMin; }
        public struct MVCC_ENUMVALUE { public uint nCurValue, nSupportedNum; public uint[] nSupportValue; }
        /// <summary>
        /// This struct is empty in this stub, whereas the SDK's struct holds the node's string
        /// value.
        /// </summary>
        public struct MVCC_STRINGVALUE { }

        public delegate void cbOutputdelegate(IntPtr pData, ref MV_FRAME_OUT_INFO pFrameInfo, IntPtr pUser);

        #region the simulated device
        const string SerialNumber = "SIMGIGE001";
        const int SensorWidth = 642, SensorHeight = 482;
        static readonly object s_locker = new object();
        static uint s_nIp = 0xA9FE0A14, s_nSubNetMask = 0xFFFF0000, s_nGateWay = 0; // 169.254.10.20/16, host order
        static IntPtr s_pDeviceInfo = IntPtr.Zero;
        static readonly double[] s_adBalanceRatio = { 1024, 1024, 1024 };

        enum Kind { Int, Float, Enum, Bool, Command }
        class Node
        {
            public Kind Kind;
            public double Value, Min, Max, Inc = 1;
            public uint[] Values;
            public bool ReadOnly;
        }
        static Node Int(double v, double min, double max, double inc) { return new Node { Kind = Kind.Int, Value = v, Min = min, Max = max, Inc = inc }; }
        static Node Float(double v, double min, double max) { return new Node { Kind = Kind.Float, Value = v, Min = min, Max = max }; }
        static Node Enum(uint v, params uint[] values) { return new Node { Kind = Kind.Enum, Value = v, Values = values }; }
        static Node Bool(bool v) { return new Node { Kind = Kind.Bool, Value = v ? 1 : 0 }; }

        static readonly Dictionary<string, Node> s_nodes = new Dictionary<string, Node>
        {
            { "Width", Int(SensorWidth, 32, SensorWidth, 2) }, { "Height", Int(SensorHeight, 32, SensorHeight, 2) },
            { "OffsetX", Int(0, 0, 0, 2) }, { "OffsetY", Int(0, 0, 0, 2) },
            { "PixelFormat", Enum((uint)MvGvspPixelType.PixelType_Gvsp_Mono8, Array.ConvertAll((MvGvspPixelType[])System.Enum.GetValues(typeof(MvGvspPixelType)), t => (uint)t)) },
            { "ExposureAuto", Enum(0, 0, 1, 2) }, { "ExposureTime", Float(10000, 20, 1000000) },
            { "AcquisitionMode", Enum(2, 0, 2) }, { "AcquisitionBurstFrameCount", Int(1, 1, 1023, 1) },
            { "BalanceWhiteAuto", Enum(0, 0, 1, 2) }, { "BalanceRatioSelector", Enum(0, 0, 1, 2) }, { "BalanceRatio", Int(1024, 1, 4095, 1) },
            { "Gamma", Float(1, 0.1, 4) },
            { "TriggerMode", Enum(0, 0, 1) }, { "TriggerSource", Enum(7, 0, 1, 2, 3, 7) }, { "TriggerDelay", Float(0, 0, 1000000) },
            { "TriggerSoftware", new Node { Kind = Kind.Command } },
            { "Gain", Float(0, 0, 20) }, { "GainAuto", Enum(0, 0, 1, 2) },
            { "BlackLevel", Int(0, 0, 4095, 1) }, { "BlackLevelEnable", Bool(false) },
            { "BinningHorizontal", Enum(1, 1, 2) }, { "BinningVertical", Enum(1, 1, 2) },
            { "AcquisitionFrameRateEnable", Bool(false) }, { "AcquisitionFrameRate", Float(30, 0.1, 1000) },
            { "ResultingFrameRate", new Node { Kind = Kind.Float, Max = 30, ReadOnly = true } },
        };

        /// <summary>The node, with its range brought up to date (the offsets and the size bound each other).</summary>
        static Node node(string strKey, Kind kind)
        {
            Node n;
            if (!s_nodes.TryGetValue(strKey, out n) || n.Kind != kind) return null;
            switch (strKey)
            {
                case "Width": n.Max = SensorWidth - s_nodes["OffsetX"].Value; break;
                case "Height": n.Max = SensorHeight - s_nodes["OffsetY"].Value; break;
                case "OffsetX": n.Max = SensorWidth - s_nodes["Width"].Value; break;
                case "OffsetY": n.Max = SensorHeight - s_nodes["Height"].Value; break;
                case "BalanceRatio": n.Value = s_adBalanceRatio[(int)s_nodes["BalanceRatioSelector"].Value]; break;
                case "ResultingFrameRate":
                    n.Value = Math.Min(30, 1000000 / s_nodes["ExposureTime"].Value);
                    if (s_nodes["AcquisitionFrameRateEnable"].Value != 0) n.Value = Math.Min(n.Value, s_nodes["AcquisitionFrameRate"].Value);
                    break;
            }
            return n;
        }
        static double value(string strKey) { return s_nodes[strKey].Value; }

        static MV_CC_DEVICE_INFO deviceInfo()
        {
            var gige = new MV_GIGE_DEVICE_INFO { nCurrentIp = s_nIp, nCurrentSubNetMask = s_nSubNetMask, nDefultGateWay = s_nGateWay, chSerialNumber = SerialNumber };
            var info = new MV_CC_DEVICE_INFO { nTLayerType = MV_GIGE_DEVICE };
            info.SpecialInfo.stGigEInfo = new byte[64];
            info.SpecialInfo.stUsb3VInfo = new byte[64];
            var handle = GCHandle.Alloc(info.SpecialInfo.stGigEInfo, GCHandleType.Pinned);
            Marshal.StructureToPtr(gige, handle.AddrOfPinnedObject(), false);
            handle.Free();
            return info;
        }
        #endregion

        /// <summary>
        /// The SDK lists whatever cameras it finds on the network and USB. This stub always reports
        /// exactly one device, the simulated GigE camera, when the GigE flag is set, and none when
        /// only USB is asked for.
        /// </summary>
        public static int MV_CC_EnumDevices_NET(uint nTLayerType, ref MV_CC_DEVICE_INFO_LIST stDevList)
        {
            stDevList.nDeviceNum = 0;
            stDevList.pDeviceInfo = new IntPtr[256];
            if ((nTLayerType & MV_GIGE_DEVICE) == 0) return MV_OK;
            lock (s_locker)
            {
                if (s_pDeviceInfo == IntPtr.Zero) s_pDeviceInfo = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MV_CC_DEVICE_INFO)));
                Marshal.StructureToPtr(deviceInfo(), s_pDeviceInfo, false);
            }
            stDevList.pDeviceInfo[0] = s_pDeviceInfo;
            stDevList.nDeviceNum = 1;
            return MV_OK;
        }

        bool m_bCreated, m_bOpened;
        cbOutputdelegate m_fnCallBack;
        IntPtr m_pUser, m_pFrame = IntPtr.Zero;
        int m_nFrameLen;
        Thread m_pcGrabber;
        volatile bool m_bStopGrab;
        readonly AutoResetEvent m_pcTrigger = new AutoResetEvent(false);

        /// <summary>
        /// Only device info whose GigE bytes carry the simulated serial is accepted. Any other
        /// device, including every USB device, gets MV_E_PARAMETER here.
        /// </summary>
        public int MV_CC_CreateDevice_NET(ref MV_CC_DEVICE_INFO stDevInfo)
        {
            if (stDevInfo.nTLayerType != MV_GIGE_DEVICE || stDevInfo.SpecialInfo.stGigEInfo == null) return MV_E_PARAMETER;
            var handle = GCHandle.Alloc(stDevInfo.SpecialInfo.stGigEInfo, GCHandleType.Pinned);
            var gige = (MV_GIGE_DEVICE_INFO)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(MV_GIGE_DEVICE_INFO));
            handle.Free();
            if (gige.chSerialNumber != SerialNumber) return MV_E_PARAMETER;
            m_bCreated = true;
            return MV_OK;
        }
        public int MV_CC_DestroyDevice_NET()
        {
            MV_CC_CloseDevice_NET();
            m_bCreated = false;
            return MV_OK;
        }
        public int MV_CC_OpenDevice_NET()
        {
            if (!m_bCreated) return MV_E_HANDLE;
            m_bOpened = true;
            return MV_OK;
        }
        public int MV_CC_CloseDevice_NET()
        {
            MV_CC_StopGrabbing_NET();
            m_bOpened = false;
            return MV_OK;
        }
        public int MV_GIGE_ForceIp_NET(uint nIP)
        {
            if (!m_bCreated) return MV_E_HANDLE;
            lock (s_locker) s_nIp = nIP;
            return MV_OK;
        }
        public int MV_CC_RegisterImageCallBack_NET(cbOutputdelegate cbOutput, IntPtr pUser)
        {
            if (!m_bOpened) return MV_E_HANDLE;
            m_fnCallBack = cbOutput;
            m_pUser = pUser;
            return MV_OK;
        }
        public int MV_CC_StartGrabbing_NET()
        {
            if (!m_bOpened) return MV_E_HANDLE;
            if (m_pcGrabber == null)
            {
                m_pcTrigger.Reset();
                m_bStopGrab = false;
                m_pcGrabber = new Thread(grab) { IsBackground = true };
                m_pcGrabber.Start();
            }
            return MV_OK;
        }
        public int MV_CC_StopGrabbing_NET()
        {
            if (m_pcGrabber != null)
            {
                m_bStopGrab = true;
                m_pcTrigger.Set();
                if (m_pcGrabber != Thread.CurrentThread) m_pcGrabber.Join();
                m_pcGrabber = null;
            }
            return MV_OK;
        }

        public int MV_CC_GetIntValue_NET(string strKey, ref MVCC_INTVALUE stValue)
        {
            if (!m_bOpened) return MV_E_HANDLE;
            lock (s_locker)
            {
                var n = node(strKey, Kind.Int);
                if (n == null) return MV_E_PARAMETER;
                stValue.nCurValue = (uint)n.Value; stValue.nMin = (uint)n.Min; stValue.nMax = (uint)n.Max; stValue.nInc = (uint)n.Inc;
            }
            return MV_OK;
        }
        public int MV_CC_SetIntValue_NET(string strKey, uint nValue)
        {
            if (!m_bOpened) return MV_E_HANDLE;
            lock (s_locker)
            {
                var n = node(strKey, Kind.Int);
                if (n == null || n.ReadOnly || nValue < n.Min || nValue > n.Max || (nValue - n.Min) % n.Inc != 0) return MV_E_PARAMETER;
                n.Value = nValue;
                if (strKey == "BalanceRatio") s_adBalanceRatio[(int)value("BalanceRatioSelector")] = nValue;
            }
            return MV_OK;
        }
        public int MV_CC_GetFloatValue_NET(string strKey, ref MVCC_FLOATVALUE stValue)
        {
            if (!m_bOpened) return MV_E_HANDLE;
            lock (s_locker)
            {
                var n = node(strKey, Kind.Float);
                if (n == null) return MV_E_PARAMETER;
                stValue.fCurValue = (float)n.Value; stValue.fMin = (float)n.Min; stValue.fMax = (float)n.Max;
            }
            return MV_OK;
        }
        public int MV_CC_SetFloatValue_NET(string strKey, float fValue)
        {
            if (!m_bOpened) return MV_E_HANDLE;
            lock (s_locker)
            {
                var n = node(strKey, Kind.Float);
                if (n == null || n.ReadOnly || fValue < n.Min || fValue > n.Max) return MV_E_PARAMETER;
                n.Value = fValue;
            }
            return MV_OK;
        }
        public int MV_CC_GetEnumValue_NET(string strKey, ref MVCC_ENUMVALUE stValue)
        {
            if (!m_bOpened) return MV_E_HANDLE;
            lock (s_locker)
            {
                var n = node(strKey, Kind.Enum);
                if (n == null) return MV_E_PARAMETER;
                stValue.nCurValue = (uint)n.Value;
                stValue.nSupportedNum = (uint)n.Values.Length;
                stValue.nSupportValue = new uint[64];
                n.Values.CopyTo(stValue.nSupportValue, 0);
            }
            return MV_OK;
        }
        public int MV_CC_SetEnumValue_NET(string strKey, uint nValue)
        {
            if (!m_bOpened) return MV_E_HANDLE;
            lock (s_locker)
            {
                var n = node(strKey, Kind.Enum);
                if (n == null || Array.IndexOf(n.Values, nValue) < 0) return MV_E_PARAMETER;
                n.Value = nValue;
            }
            return MV_OK;
        }
        public int MV_CC_SetBoolValue_NET(string strKey, bool bValue)
        {
            if (!m_bOpened) return MV_E_HANDLE;
            lock (s_locker)
            {
                var n = node(strKey, Kind.Bool);
                if (n == null) return MV_E_PARAMETER;
                n.Value = bValue ? 1 : 0;
            }
            return MV_OK;
        }
        /// <summary>TriggerSoftware fires one frame while grabbing with TriggerMode on and TriggerSource Software (7).</summary>
        public int MV_CC_SetCommandValue_NET(string strKey)
        {
            if (!m_bOpened) return MV_E_HANDLE;
            lock (s_locker)
            {
                if (node(strKey, Kind.Command) == null) return MV_E_PARAMETER;
                if (m_pcGrabber == null || value("TriggerMode") != 1 || value("TriggerSource") != 7) return MV_E_ACCESS;
            }
            m_pcTrigger.Set();
            return MV_OK;
        }

        /// <summary>Free run at ResultingFrameRate, or one frame per software trigger after TriggerDelay.</summary>
        void grab()
        {
            // This loop stands in for frames arriving from a real camera: a background thread
            // renders each frame itself. In free run it waits 1000/ResultingFrameRate ms per
            // frame; a 10000 us exposure gives 30 fps, about 33 ms. In trigger mode it polls in
            // 100 ms slices, so only MV_CC_SetCommandValue_NET or stop wakes it. A line or other
            // hardware trigger source never fires a frame in this stub.
            while (!m_bStopGrab)
            {
                bool bTrigger;
                double dWaitMs;
                lock (s_locker)
                {
                    bTrigger = value("TriggerMode") == 1;
                    dWaitMs = bTrigger ? value("TriggerDelay") / 1000 : 1000 / node("ResultingFrameRate", Kind.Float).Value;
                }
                if (bTrigger && !m_pcTrigger.WaitOne(100)) continue;
                Thread.Sleep((int)dWaitMs);
                if (m_bStopGrab) break;
                var info = new MV_FRAME_OUT_INFO();
                lock (s_locker) render(ref info);
                if (m_fnCallBack != null) m_fnCallBack(m_pFrame, ref info, m_pUser);
            }
        }

        /// <summary>Renders the scene for the current size, offset, format and exposure into m_pFrame (rows packed).</summary>
        void render(ref MV_FRAME_OUT_INFO info)
        {
            int w = (int)value("Width"), h = (int)value("Height"), ox = (int)value("OffsetX"), oy = (int)value("OffsetY");
            var type = (MvGvspPixelType)(uint)value("PixelFormat");
            string strFmt = type.ToString().Substring("PixelType_Gvsp_".Length);
            bool bBayer = strFmt.StartsWith("Bayer");
            int nBits = strFmt.StartsWith("Mono") ? int.Parse(strFmt.Substring(4)) : bBayer ? int.Parse(strFmt.Substring(7)) : 8;
            int nBytes = strFmt.StartsWith("RGB") || strFmt.StartsWith("BGR") ? 3 : nBits > 8 || strFmt.StartsWith("YUV") ? 2 : 1;
            double dMax = (1 << nBits) - 1;
            double k = value("ExposureTime") / 10000 * Math.Pow(10, value("Gain") / 20);
            double dBlack = value("BlackLevelEnable") != 0 ? value("BlackLevel") / 16 : 0;
            // Colour of each 2x2 Bayer cell position (0 red, 1 green, 2 blue)
            string strOrder = bBayer ? strFmt.Substring(5, 2) : "";
            int[] cell = strOrder == "GR" ? new[] { 1, 0, 2, 1 } : strOrder == "RG" ? new[] { 0, 1, 1, 2 } : strOrder == "GB" ? new[] { 1, 2, 0, 1 } : new[] { 2, 1, 1, 0 };

            var buf = new byte[w * h * nBytes];
            double[] colour(int X, int Y)
            {
                double[] rgb = { X % 256, Y % 256, (X + Y) % 256 };
                for (int c = 0; c < 3; c++) rgb[c] = rgb[c] * k * s_adBalanceRatio[c] / 1024 + dBlack;
                return rgb;
            }
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    int X = x + ox, Y = y + oy, i = (y * w + x) * nBytes;
                    double[] rgb = colour(X, Y);
                    double v = bBayer ? rgb[cell[(y & 1) * 2 + (x & 1)]] : (X + Y) % 256 * k + dBlack;
                    if (nBytes == 3)
                        for (int c = 0; c < 3; c++) buf[i + (strFmt[0] == 'R' ? c : 2 - c)] = clip(rgb[c], 255);
                    else if (strFmt.StartsWith("YUV"))
                    {
                        // YUYV: each pixel's Y, then U (even pixel) or V (odd pixel) of the pair's mean colour; BT.601 full range
                        int nFirst = X - (x & 1);
                        double[] a = colour(nFirst, Y), b = x - (x & 1) + 1 < w ? colour(nFirst + 1, Y) : a;
                        double r = (a[0] + b[0]) / 2, g = (a[1] + b[1]) / 2, bl = (a[2] + b[2]) / 2, luma = 0.299 * r + 0.587 * g + 0.114 * bl;
                        buf[i] = clip(0.299 * rgb[0] + 0.587 * rgb[1] + 0.114 * rgb[2], 255);
                        buf[i + 1] = clip((x & 1) == 0 ? (bl - luma) / 1.772 + 128 : (r - luma) / 1.402 + 128, 255);
                    }
                    else if (nBytes == 2)
                    {
                        int u = (int)Math.Max(0, Math.Min(dMax, Math.Round(v * dMax / 255)));
                        buf[i] = (byte)u;
                        buf[i + 1] = (byte)(u >> 8);
                    }
                    else buf[i] = clip(v, 255);
                }
            if (buf.Length > m_nFrameLen)
            {
                if (m_pFrame != IntPtr.Zero) Marshal.FreeHGlobal(m_pFrame);
                m_pFrame = Marshal.AllocHGlobal(buf.Length);
                m_nFrameLen = buf.Length;
            }
            Marshal.Copy(buf, 0, m_pFrame, buf.Length);
            info.nWidth = (ushort)w;
            info.nHeight = (ushort)h;
            info.enPixelType = type;
        }
        static byte clip(double v, double max) { return (byte)Math.Max(0, Math.Min(max, Math.Round(v))); }
    }
}
