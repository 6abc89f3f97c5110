/*
 * Defines the camera abstraction: static lookups map a device position or serial-number ID to one
 * shared CameraCaller per ID, built as a MindVisionCam or HikVisionCam, and each instance runs an
 * init, start, fetch, stop, uninit cycle whose device work is delegated to abstract methods of the
 * derived class. Settings flow from the per-ID text file into CameraParams at init. When start
 * gets a callback, a background thread loops over fetchImage and hands each frame to it, and
 * fetched frames are rectified in place when a rectification string exists for the camera.
 * LastError is static and shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;

using MvCamCtrl.NET;

namespace HikVisionCameraCaller
{
    public abstract class CameraCaller
    {
        /// <summary>
        /// Return true when the callback keeps the bitmap; the fetcher then stops passing that
        /// bitmap back into the next fetch.
        /// </summary>
        public delegate bool ImageArrived(Bitmap pcBmp, UInt32 nIndex);

        [DllImport("FormatTransform.dll", EntryPoint = "YUV4222DIB", CallingConvention = CallingConvention.Cdecl)]
        protected extern static void YUV4222DIBDll(IntPtr puchYUV, IntPtr puchDIB, Int32 nWidth, Int32 nHeight);

        [DllImport("FormatTransform.dll", EntryPoint = "YUV4202DIB", CallingConvention = CallingConvention.Cdecl)]
        protected extern static void YUV4202DIBDll(IntPtr puchYUV, IntPtr puchDIB, Int32 nWidth, Int32 nHeight);

        [DllImport("FormatTransform.dll", EntryPoint = "Bayer2DIB", CallingConvention = CallingConvention.Cdecl)]
        protected extern static void Bayer2DIBDll(IntPtr puchRAW, IntPtr puchDIB, Int32 nWidth, Int32 nHeight);

        /// <summary>
        /// Caches position-to-ID results; guarded by s_pcLockerForPosID.
        /// </summary>
        static private System.Collections.Generic.Dictionary<int, string> s_pcPos2ID = new Dictionary<int, string>();
        static private object s_pcLockerForPosID = new object();
        /// <summary>
        /// One instance per ID for the whole process, guarded by s_pcLockerForIns so concurrent
        /// callers asking for the same ID get the same object.
        /// </summary>
        static private Dictionary<string, CameraCaller> s_pcCamInstances = new Dictionary<string, CameraCaller>();
        static private object s_pcLockerForIns = new object();
        protected string m_strID = "";

        private CameraParams m_pcCameraParams = new CameraParams();
        private bool m_bInited = false, m_bStarted = false;

        protected CameraCaller()
        {
            LastError = "";
        }



        /// <summary>
        /// Static and shared, so a message set by one camera can be overwritten by another; init,
        /// start and stop append tags to it rather than replace it.
        /// </summary>
        static public string LastError { get; set; }

        #region PROPERTY
        public bool Inited { get { return m_bInited; } }
        public bool Started { get { return m_bStarted; } }
        public string ID { get { return m_strID; } }
        /// <summary>
        /// This class never assigns m_nWidth or m_nHeight; they read 0 unless a derived class sets
        /// them.
        /// </summary>
        public UInt32 Width { get { return m_nWidth; } }
        public UInt32 Height { get { return m_nHeight; } }

        public static string SettingBasePath
        {
            set
            {
                Definer.StaticDefine.SettingBasePath = value;
            }
        }

        #endregion

        static public CameraCaller getInstanceByID(string strID)
        {

            CameraCaller pcInstance = null;
            // An empty ID, such as the one an out-of-range position yields, returns null and sets
            // LastError to a localized message.
            if (strID.Length > 0)
            {
                string strKey = strID;
                lock (s_pcLockerForIns)
                {
                    if (!s_pcCamInstances.ContainsKey(strKey))
                    {
                        pcInstance = getInstanceByIDEx(strID);
                        s_pcCamInstances.Add(strKey, pcInstance);
                    }
                    else
                    {
                        pcInstance = s_pcCamInstances[strKey];
                    }
                }
            }
            else
            {
                LastError = languageManager.GetValueOrDefault("CameraCaller.ErrNoCamera", "相机ID未指定或ID不存在");
            }
            return pcInstance;
        }

        internal CameraParams Params { get { return m_pcCameraParams; } }

        /// <summary>
        /// A position that resolves to a non-empty ID is cached and keeps that ID on later calls;
        /// an out-of-range position is not cached and ends in a null instance.
        /// </summary>
        static public CameraCaller getInstanceByPos(int nPos)
        {
            string strID = "";
            lock (s_pcLockerForPosID)
            {
                if (!s_pcPos2ID.ContainsKey(nPos))
                {
                    strID = getIDByPos(nPos);
                    if (strID.Length > 0)
                    {
                        s_pcPos2ID.Add(nPos, strID);
                    }
                }
                else
                {
                    strID = s_pcPos2ID[nPos];
                }
            }
            return getInstanceByID(strID);
        }

        public bool init()
        {
            if (Inited)
                return true;

            // Settings are loaded from file before initExt so the derived class can apply them
            // while opening the device; a missing or empty file leaves the current parameter
            // values.
            m_pcCameraParams.formString(Definer.StaticDefine.getCameraSetting(m_strID));
            if (initExt())
            {
               m_bInited = true;
                return true;
            }
            LastError += "[Init Fail]";

            return false;
        }

        public void uninit()
        {
            if (!Inited)
                return;
            // Stopping first ends the fetcher thread before uninitExt releases the device.
            stop();
            uninitExt();
            m_bInited = false;
        }

        protected UInt32 m_nWidth = 0, m_nHeight = 0;
        private UInt32 m_nTimeOutMS = 0;
        private object m_pcLockerForFetch = new object();
        /// <summary>
        /// Starting implies init. The callback and timeout are stored only after startEx succeeds;
        /// without a callback no thread is made and frames must be pulled with fetchImage.
        /// </summary>
        public bool start(ImageArrived fnCallBack = null, UInt32 nFetchTimeOutMS = 1000)
        {

            if (Started)
                return true;


            if (!Inited)
            {
                if (!init())
                    return false;
            }

            if (startEx())
            {
                m_nTimeOutMS = nFetchTimeOutMS;
                m_fnImageArrived = fnCallBack;
                if (m_fnImageArrived != null)
                {
                    m_pcFetcher = new System.Threading.Thread(ImageFetcher);
                    m_bStopFetcher = false;
                    m_pcFetcher.Start();
                }
                m_bStarted = true;

                // The rectify flag is taken at each start from the Rectify instance keyed by
                // string2int(ID).
                if (Rectify.Rectify.getInstance(string2int(ID)).HaveRectifyString)
                    m_bRectify = true;
                else
                    m_bRectify = false;

                return true;
            }
            LastError += "[Start Fail]";

            return false;
        }

        public bool stop()
        {
            if (!Started)
                return true;
            if (m_pcFetcher != null)
            {
                // The fetcher sets m_bFetcherStopped when its loop exits; this waits in 500 ms
                // steps, so stop continues only after the thread's current fetch and callback have
                // finished.
                m_bFetcherStopped = false;
                m_bStopFetcher = true;
                while (!m_bFetcherStopped) { System.Threading.Thread.Sleep(500); }
                m_pcFetcher = null;
            }
                
            // If stopEx fails, Started stays true, so a later start returns true at once without
            // creating a new fetcher.
            if(stopEx())
            {
                m_bStarted = false;
                return true;
            }
            LastError += "[Stop Fail]";
            return false;
        }

        protected bool m_bRectify = false;

        private ImageArrived m_fnImageArrived = null;
        private System.Threading.Thread m_pcFetcher = null;
        private bool m_bStopFetcher = false, m_bFetcherStopped = false;

        /// <summary>
        /// Builds a numeric key from a string: each character adds its code modulo 10 times 10 to
        /// the power of its index, with the power capped at 8. For "12", '1' (49) gives 9 and '2'
        /// (50) gives 0, so the result is 9; from the ninth character on every character adds at
        /// the 10^8 place.
        /// </summary>
        protected int string2int(string str)
        {
            int nInt = 0;
            for (int nIdx = 0; nIdx < str.Length; nIdx++)
            {
                int pos = nIdx;
                if (pos > 8)
                    pos = 8;

                int nChar = str[nIdx] % 10;

                nInt += (int)(nChar * Math.Pow(10, pos));
            }
            return nInt;
        }

        public bool fetchImage(ref Bitmap pcBmp, ref UInt32 nFrameIndex, UInt32 nFetchTimeOutMS = 1000)
        {
            if (!m_bStarted)
            {
                LastError = languageManager.GetValueOrDefault("CameraCaller.ErrNoStart", "相机尚未启动");
                return false;
            }
            bool ret = fetchImageExt(ref pcBmp, ref nFrameIndex, nFetchTimeOutMS);

            // Rectification runs in place on any non-null bitmap, even when fetchImageExt returned
            // false.
            if(pcBmp != null && m_bRectify)
            {
                Rectify.Rectify.getInstance(string2int(ID)).doRectify(pcBmp, false);
            }

            return ret;
        }

        protected abstract bool initExt();
        protected abstract void uninitExt();

        protected abstract bool startEx();
        protected abstract bool stopEx();
        public abstract bool trigger();
        public abstract bool setGPIOOutput(int nPos, bool bTrue);
        public abstract bool getGPIOInput(int nPos, ref bool bTrue);
        public abstract bool getGPIOOutput(int nPos, ref bool bTrue);
        protected abstract bool fetchImageExt(ref Bitmap pcBmp, ref UInt32 nFrameIndex, UInt32 nFetchTimeOutMS);

        private void ImageFetcher()
        {
            Bitmap pcBmp = null;
            UInt32 nIndex = 0;
            while(!m_bStopFetcher)
            {
                // The fetch uses the timeout stored by start, so a frame that does not arrive
                // delays the next check of m_bStopFetcher by at most that fetch.
                if(fetchImage(ref pcBmp, ref nIndex, TimeOutMS))
                {
                    // m_fnImageArrived is non-null here because the thread is only created when a
                    // callback was given.
                    if( m_fnImageArrived(pcBmp, nIndex))
                    {
                        pcBmp = null;
                    }
                }
            }
            m_bFetcherStopped = true;
        }

        public abstract void showConfigWindow();
        public abstract void saveSetting();

        /// <summary>
        /// Returns the text between the first occurrence of each tag and cuts the whole tagged
        /// block out of str; if either tag is missing or the tail comes first, str is unchanged and
        /// "" is returned. For "&lt;Gain&gt;2.5&lt;/Gain&gt;&lt;X&gt;", head is 0 and tail 9, so
        /// the body is "2.5" and 16 characters are removed, leaving "&lt;X&gt;".
        /// </summary>
        protected string getAndRemoveBody(ref string str, string strHeadTag, string strTailTag)
        {
            string body = "";

            int headPos = str.IndexOf(strHeadTag);
            int tailPos = str.IndexOf(strTailTag);

            if (headPos < tailPos && headPos >= 0 && tailPos < str.Length)
            {
                body = str.Substring(headPos + strHeadTag.Length, tailPos - headPos - strHeadTag.Length);
                str = str.Remove(headPos, tailPos - headPos + strTailTag.Length);
            }

            return body;
        }

        public UInt32 TimeOutMS { get { return m_nTimeOutMS; } }

        public abstract string[] getFormatSupported();
        public abstract string[] getTriggerSourceSupported();
        public abstract string[] getWhiteBalanceModeSupported();


        public string getSetting()
        {
            return m_pcCameraParams.toString();
        }

        /// <summary>
        /// The parsed values are pushed to the device through updateCameraSetting; nothing is
        /// written to the setting file here.
        /// </summary>
        public void setSetting(string str)
        {
            m_pcCameraParams.formString(str);
            updateCameraSetting();
        }

        public abstract void updateCameraSetting();

        #region STATIC_METHOD

        private static CameraCaller getInstanceByIDEx(string strID)
        {
            CameraCaller pcInstance = null;

            // IDs listed by the MindVision SDK are served by MindVisionCam, all others by HikVisionCam.
            if (getMindVisionIDs().Contains(strID))
                pcInstance = new SysaLix.MindVisionCaller.MindVisionCam(strID);
            else
                pcInstance = new HikVisionCam(strID);


            return pcInstance;
        }
        private static string getIDByPos(int nPos)
        {
            string strID = "";
            // Positions index the combined list from getCameraIDs, HikVision devices first in
            // enumeration order, then MindVision ones.
            string[] strArrID = getCameraIDs();
            if(nPos >= 0 && nPos < strArrID.Length)
            {
                strID = strArrID[nPos];
            }
            return strID;
        }

        public static string[] getCameraIDs()
        {
            string[] arrID = new string[0];
            LastError = "";
            try
            {
                MyCamera.MV_CC_DEVICE_INFO_LIST stDevList;
                stDevList = new MyCamera.MV_CC_DEVICE_INFO_LIST();
                // ch:枚举设备 | en:Enum device
                int nRet = MyCamera.MV_CC_EnumDevices_NET(MyCamera.MV_GIGE_DEVICE | MyCamera.MV_USB_DEVICE, ref stDevList);

                // If enumeration fails, arrID stays empty and only MindVision IDs are returned.
                if (0 == nRet)
                {
                    arrID = new string[stDevList.nDeviceNum];

                    for (int i = 0; i < stDevList.nDeviceNum; i++)
                    {
                        MyCamera.MV_CC_DEVICE_INFO device = (MyCamera.MV_CC_DEVICE_INFO)Marshal.PtrToStructure(stDevList.pDeviceInfo[i], typeof(MyCamera.MV_CC_DEVICE_INFO));
                        // Devices of any other transport layer leave a null entry at their index.
                        if (device.nTLayerType == MyCamera.MV_GIGE_DEVICE)
                        {
                            IntPtr buffer = Marshal.UnsafeAddrOfPinnedArrayElement(device.SpecialInfo.stGigEInfo, 0);
                            MyCamera.MV_GIGE_DEVICE_INFO gigeInfo = (MyCamera.MV_GIGE_DEVICE_INFO)Marshal.PtrToStructure(buffer, typeof(MyCamera.MV_GIGE_DEVICE_INFO));

                            arrID[i] = gigeInfo.chSerialNumber;

                        }
                        else if (device.nTLayerType == MyCamera.MV_USB_DEVICE)
                        {
                            IntPtr buffer = Marshal.UnsafeAddrOfPinnedArrayElement(device.SpecialInfo.stUsb3VInfo, 0);
                            MyCamera.MV_USB3_DEVICE_INFO usbInfo = (MyCamera.MV_USB3_DEVICE_INFO)Marshal.PtrToStructure(buffer, typeof(MyCamera.MV_USB3_DEVICE_INFO));

                            arrID[i] = usbInfo.chSerialNumber;
                        }
                    }
                }
                arrID = arrID.Concat(getMindVisionIDs()).ToArray();
            }
            catch(Exception e)
            {
                // On an exception the array built so far is returned, possibly empty, with the
                // message in LastError.
                LastError = e.Message;
            }

            return arrID;

        }

        /// <summary>
        /// Serial numbers of the MindVision cameras, without the NUL padding of the SDK's byte array.
        /// </summary>
        private static string[] getMindVisionIDs()
        {
            SdkInterface.MVSDK.tSdkCameraDevInfo[] list;
            // A failed enumeration or a null list yields no IDs instead of throwing.
            if (SdkInterface.MVSDK.MvApi.CameraEnumerateDevice(out list) != SdkInterface.MVSDK.CameraSdkStatus.CAMERA_STATUS_SUCCESS || list == null)
                return new string[0];
            return list.Select(dev => System.Text.Encoding.UTF8.GetString(dev.acSn).TrimEnd('\0')).ToArray();
        }

        #endregion
        /// <summary>
        /// Supplies localized error messages, looked up by key with a built-in fallback text, for
        /// this assembly's name.
        /// </summary>
        private static SysaLix.MultiLanguage.LanguageManager languageManager = SysaLix.MultiLanguage.MultiLanguageManager.GetInstance(System.Reflection.Assembly.GetExecutingAssembly().GetName().Name);


        public abstract bool GigeForceIP(string strAddress, string strSubNet, string strDefaultGateWay);
        public abstract bool GigeNetInfo(out string strAddress, out string strSubNet, out string strDefaultGateWay);

        /// <summary>
        /// Static, so it reports the same brand for every instance, MindVisionCam included.
        /// </summary>
        public static string Brand { get { return "HikVision"; } }
    }
}
