// Stand-in for the MindVision camera SDK's C# wrapper (absent): the members 009 calls, simulating one
// camera (serial "SIMMV001", 650 x 490 sensor, a GR Bayer colour sensor, or a mono one when MonoSensor is set
// before CameraInit). Frames are rendered from a fixed scene: at sensor pixel (X,Y) red = X mod 256,
// green = Y mod 256, blue and gray = (X+Y) mod 256, each times exposure/10000us * analog gain.
// One exposure line lasts 1 us, so the exposure range of the capability is in microseconds too.
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace SdkInterface.MVSDK
{
    /// <summary>
    /// Keeps one simulated camera as static state shared by all calls, guarded by s_locker.
    /// CameraInit accepts only the enumerated serial, and only once until CameraUnInit, and the
    /// setters check ranges and store values that the next frame reads. CameraPlay starts one
    /// background grab thread, which waits according to the trigger mode and renders a raw MONO8 or
    /// GR Bayer frame into a single unmanaged buffer that is reused and only grows. The thread then
    /// calls the callback set by CameraSetCallbackFunction, outside the lock, and
    /// CameraImageProcess turns that raw buffer into BGR24. CameraSoftTrigger and CameraStop signal
    /// the same AutoResetEvent; CameraStop also sets the stop flag and joins the thread unless it
    /// is called from that thread.
    /// </summary>
    public enum CameraSdkStatus { CAMERA_STATUS_SUCCESS = 0, CAMERA_STATUS_FAILED = -1 }

    /// <summary>Media types: bit 24 mono (Bayer raw included), bit 25 colour; bits 16-23 the bits per pixel.</summary>
    public enum emImageFormat : uint
    {
        CAMERA_MEDIA_TYPE_MONO8 = 0x01080001, CAMERA_MEDIA_TYPE_BAYGR8 = 0x01080008,
        CAMERA_MEDIA_TYPE_COLOR = 0x02000000, CAMERA_MEDIA_TYPE_BGR8 = 0x02180015,
    }

    public enum emSdkSnapMode { CONTINUATION = 0, SOFT_TRIGGER = 1, EXTERNAL_TRIGGER = 2 }

    public struct tSdkCameraDevInfo { public byte[] acSn; }
    public struct tSdkResolutionRange { public int iWidthMax, iHeightMax, iWidthMin, iHeightMin; }
    public struct tSdkExpose { public uint uiAnalogGainMin, uiAnalogGainMax, uiExposeTimeMin, uiExposeTimeMax; }
    public struct tSdkCameraCapbility { public tSdkResolutionRange sResolutionRange; public tSdkExpose sExposeDesc; }
    public struct tSdkImageResolution { public int iWidth, iHeight, iHOffsetFOV, iVOffsetFOV; }
    public struct tSdkFrameHead { public uint uiMediaType; public int iWidth, iHeight; }

    public delegate void CAMERA_SNAP_PROC(int hCamera, IntPtr pFrameBuffer, ref tSdkFrameHead pFrameHead, IntPtr pContext);

    public static class MvApi
    {
        const string SerialNumber = "SIMMV001";
        const int SensorWidth = 650, SensorHeight = 490, Handle = 1;

        /// <summary>Stand-in only: the simulated camera has a mono sensor instead of a colour one.</summary>
        public static bool MonoSensor { get; set; }

        static readonly object s_locker = new object();
        static bool s_bInited, s_bMono;
        static int s_nTriggerMode, s_nAnalogGain = 1;
        static uint s_nTriggerDelayUs;
        static double s_dExposureUs = 10000;
        static tSdkImageResolution s_sResolution = new tSdkImageResolution { iWidth = SensorWidth, iHeight = SensorHeight };
        static CAMERA_SNAP_PROC s_fnCallback;
        static IntPtr s_pContext, s_pFrame = IntPtr.Zero;
        static int s_nFrameLen;
        static Thread s_pcGrabber;
        static volatile bool s_bStopGrab;
        static readonly AutoResetEvent s_pcTrigger = new AutoResetEvent(false);

        static CameraSdkStatus status(bool bOK) { return bOK ? CameraSdkStatus.CAMERA_STATUS_SUCCESS : CameraSdkStatus.CAMERA_STATUS_FAILED; }

        public static CameraSdkStatus CameraEnumerateDevice(out tSdkCameraDevInfo[] list)
        {
            var sn = new byte[32];
            System.Text.Encoding.ASCII.GetBytes(SerialNumber).CopyTo(sn, 0);
            list = new[] { new tSdkCameraDevInfo { acSn = sn } };
            return CameraSdkStatus.CAMERA_STATUS_SUCCESS;
        }
        public static CameraSdkStatus CameraInit(ref tSdkCameraDevInfo devInfo, int iParamLoadMode, int emTeam, ref int hCamera)
        {
            lock (s_locker)
            {
                if (s_bInited || devInfo.acSn == null || System.Text.Encoding.ASCII.GetString(devInfo.acSn).TrimEnd('\0') != SerialNumber)
                    return CameraSdkStatus.CAMERA_STATUS_FAILED;
                s_bInited = true;
                s_bMono = MonoSensor;
            }
            hCamera = Handle;
            return CameraSdkStatus.CAMERA_STATUS_SUCCESS;
        }
        public static CameraSdkStatus CameraUnInit(int hCamera)
        {
            if (hCamera != Handle || !s_bInited) return CameraSdkStatus.CAMERA_STATUS_FAILED;
            CameraStop(hCamera);
            lock (s_locker) { s_bInited = false; s_fnCallback = null; }
            return CameraSdkStatus.CAMERA_STATUS_SUCCESS;
        }
        public static CameraSdkStatus CameraGetCapability(int hCamera, out tSdkCameraCapbility cap)
        {
            cap = new tSdkCameraCapbility
            {
                sResolutionRange = new tSdkResolutionRange { iWidthMax = SensorWidth, iHeightMax = SensorHeight, iWidthMin = 16, iHeightMin = 16 },
                sExposeDesc = new tSdkExpose { uiAnalogGainMin = 1, uiAnalogGainMax = 16, uiExposeTimeMin = 1, uiExposeTimeMax = 1000000 },
            };
            return status(hCamera == Handle && s_bInited);
        }

        public static CameraSdkStatus CameraSetCallbackFunction(int hCamera, CAMERA_SNAP_PROC fnCallback, IntPtr pContext, ref CAMERA_SNAP_PROC fnOld)
        {
            if (hCamera != Handle || !s_bInited) return CameraSdkStatus.CAMERA_STATUS_FAILED;
            lock (s_locker)
            {
                fnOld = s_fnCallback;
                s_fnCallback = fnCallback;
                s_pContext = pContext;
            }
            return CameraSdkStatus.CAMERA_STATUS_SUCCESS;
        }
        public static CameraSdkStatus CameraPlay(int hCamera)
        {
            if (hCamera != Handle || !s_bInited) return CameraSdkStatus.CAMERA_STATUS_FAILED;
            if (s_pcGrabber == null)
            {
                s_pcTrigger.Reset();
                s_bStopGrab = false;
                s_pcGrabber = new Thread(grab) { IsBackground = true };
                s_pcGrabber.Start();
            }
            return CameraSdkStatus.CAMERA_STATUS_SUCCESS;
        }
        public static CameraSdkStatus CameraStop(int hCamera)
        {
            if (hCamera != Handle || !s_bInited) return CameraSdkStatus.CAMERA_STATUS_FAILED;
            if (s_pcGrabber != null)
            {
                s_bStopGrab = true;
                s_pcTrigger.Set();
                if (s_pcGrabber != Thread.CurrentThread) s_pcGrabber.Join();
                s_pcGrabber = null;
            }
            return CameraSdkStatus.CAMERA_STATUS_SUCCESS;
        }
        /// <summary>Fires one frame while playing in SOFT_TRIGGER mode.</summary>
        public static CameraSdkStatus CameraSoftTrigger(int hCamera)
        {
            if (hCamera != Handle || s_pcGrabber == null || s_nTriggerMode != (int)emSdkSnapMode.SOFT_TRIGGER) return CameraSdkStatus.CAMERA_STATUS_FAILED;
            s_pcTrigger.Set();
            return CameraSdkStatus.CAMERA_STATUS_SUCCESS;
        }
        /// <summary>The image processor: turns a raw frame (MONO8 or GR Bayer, rows packed) into BGR24 with packed
        /// rows of iWidth*3 bytes; a Bayer cell's four pixels take its R and B and the mean of its two G.</summary>
        public static CameraSdkStatus CameraImageProcess(int hCamera, IntPtr pRaw, IntPtr pOut, ref tSdkFrameHead head)
        {
            if (hCamera != Handle || pRaw == IntPtr.Zero || pOut == IntPtr.Zero) return CameraSdkStatus.CAMERA_STATUS_FAILED;
            int w = head.iWidth, h = head.iHeight;
            var raw = new byte[w * h];
            var bgr = new byte[w * h * 3];
            Marshal.Copy(pRaw, raw, 0, raw.Length);
            bool bBayer = head.uiMediaType == (uint)emImageFormat.CAMERA_MEDIA_TYPE_BAYGR8;
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    int i = (y * w + x) * 3;
                    if (!bBayer) { bgr[i] = bgr[i + 1] = bgr[i + 2] = raw[y * w + x]; continue; }
                    int cx = Math.Min(x & ~1, w - 2), cy = Math.Min(y & ~1, h - 2), c = cy * w + cx;
                    bgr[i] = raw[c + w];
                    bgr[i + 1] = (byte)((raw[c] + raw[c + w + 1]) / 2);
                    bgr[i + 2] = raw[c + 1];
                }
            Marshal.Copy(bgr, 0, pOut, bgr.Length);
            head.uiMediaType = (uint)emImageFormat.CAMERA_MEDIA_TYPE_BGR8;
            return CameraSdkStatus.CAMERA_STATUS_SUCCESS;
        }

        public static CameraSdkStatus CameraGetTriggerMode(int hCamera, ref int iMode) { iMode = s_nTriggerMode; return status(hCamera == Handle && s_bInited); }
        public static CameraSdkStatus CameraSetTriggerMode(int hCamera, int iMode)
        {
            if (hCamera != Handle || !s_bInited || !Enum.IsDefined(typeof(emSdkSnapMode), iMode)) return CameraSdkStatus.CAMERA_STATUS_FAILED;
            s_nTriggerMode = iMode;
            return CameraSdkStatus.CAMERA_STATUS_SUCCESS;
        }
        public static CameraSdkStatus CameraGetTriggerDelayTime(int hCamera, ref uint uDelayUs) { uDelayUs = s_nTriggerDelayUs; return status(hCamera == Handle && s_bInited); }
        public static CameraSdkStatus CameraSetTriggerDelayTime(int hCamera, uint uDelayUs)
        {
            if (hCamera != Handle || !s_bInited || uDelayUs > 1000000) return CameraSdkStatus.CAMERA_STATUS_FAILED;
            s_nTriggerDelayUs = uDelayUs;
            return CameraSdkStatus.CAMERA_STATUS_SUCCESS;
        }
        public static CameraSdkStatus CameraGetAnalogGain(int hCamera, ref int iGain) { iGain = s_nAnalogGain; return status(hCamera == Handle && s_bInited); }
        public static CameraSdkStatus CameraSetAnalogGain(int hCamera, int iGain)
        {
            if (hCamera != Handle || !s_bInited || iGain < 1 || iGain > 16) return CameraSdkStatus.CAMERA_STATUS_FAILED;
            s_nAnalogGain = iGain;
            return CameraSdkStatus.CAMERA_STATUS_SUCCESS;
        }
        public static CameraSdkStatus CameraGetExposureTime(int hCamera, ref double dExposureUs) { dExposureUs = s_dExposureUs; return status(hCamera == Handle && s_bInited); }
        public static CameraSdkStatus CameraSetExposureTime(int hCamera, double dExposureUs)
        {
            if (hCamera != Handle || !s_bInited || dExposureUs < 1 || dExposureUs > 1000000) return CameraSdkStatus.CAMERA_STATUS_FAILED;
            s_dExposureUs = dExposureUs;
            return CameraSdkStatus.CAMERA_STATUS_SUCCESS;
        }
        /// <summary>Auto exposure is not simulated: only turning it off (0) is accepted.</summary>
        public static CameraSdkStatus CameraSetAeState(int hCamera, int bAeState) { return status(hCamera == Handle && s_bInited && bAeState == 0); }
        public static CameraSdkStatus CameraGetImageResolution(int hCamera, out tSdkImageResolution sResolution)
        {
            lock (s_locker) sResolution = s_sResolution;
            return status(hCamera == Handle && s_bInited);
        }
        /// <summary>The size is clamped to the sensor's range, then the offsets to what is left of the sensor.</summary>
        public static CameraSdkStatus CameraSetImageResolution(int hCamera, ref tSdkImageResolution sResolution)
        {
            if (hCamera != Handle || !s_bInited) return CameraSdkStatus.CAMERA_STATUS_FAILED;
            var r = sResolution;
            r.iWidth = Math.Max(16, Math.Min(SensorWidth, r.iWidth));
            r.iHeight = Math.Max(16, Math.Min(SensorHeight, r.iHeight));
            r.iHOffsetFOV = Math.Max(0, Math.Min(SensorWidth - r.iWidth, r.iHOffsetFOV));
            r.iVOffsetFOV = Math.Max(0, Math.Min(SensorHeight - r.iHeight, r.iVOffsetFOV));
            lock (s_locker) s_sResolution = r;
            return CameraSdkStatus.CAMERA_STATUS_SUCCESS;
        }

        /// <summary>CONTINUATION runs at 30 frames a second (or slower with a long exposure); SOFT_TRIGGER gives one
        /// frame per CameraSoftTrigger after the trigger delay; EXTERNAL_TRIGGER never fires here.</summary>
        static void grab()
        {
            while (!s_bStopGrab)
            {
                int nMode = s_nTriggerMode;
                double dWaitMs = nMode == (int)emSdkSnapMode.CONTINUATION ? Math.Max(1000.0 / 30, s_dExposureUs / 1000) : s_nTriggerDelayUs / 1000.0;
                if (nMode != (int)emSdkSnapMode.CONTINUATION && !s_pcTrigger.WaitOne(100)) continue;
                Thread.Sleep((int)dWaitMs);
                if (s_bStopGrab) break;
                var head = new tSdkFrameHead();
                CAMERA_SNAP_PROC fn;
                IntPtr pContext;
                lock (s_locker)
                {
                    render(ref head);
                    fn = s_fnCallback;
                    pContext = s_pContext;
                }
                if (fn != null) fn(Handle, s_pFrame, ref head, pContext);
            }
        }
        static void render(ref tSdkFrameHead head)
        {
            var r = s_sResolution;
            double k = s_dExposureUs / 10000 * s_nAnalogGain;
            var buf = new byte[r.iWidth * r.iHeight];
            for (int y = 0; y < r.iHeight; y++)
                for (int x = 0; x < r.iWidth; x++)
                {
                    int X = x + r.iHOffsetFOV, Y = y + r.iVOffsetFOV;
                    // GR cells: green, red / blue, green
                    int v = s_bMono ? (X + Y) % 256 : (y & 1) == (x & 1) ? Y % 256 : (y & 1) == 0 ? X % 256 : (X + Y) % 256;
                    buf[y * r.iWidth + x] = (byte)Math.Min(255, Math.Round(v * k));
                }
            if (buf.Length > s_nFrameLen)
            {
                if (s_pFrame != IntPtr.Zero) Marshal.FreeHGlobal(s_pFrame);
                s_pFrame = Marshal.AllocHGlobal(buf.Length);
                s_nFrameLen = buf.Length;
            }
            Marshal.Copy(buf, 0, s_pFrame, buf.Length);
            head.uiMediaType = (uint)(s_bMono ? emImageFormat.CAMERA_MEDIA_TYPE_MONO8 : emImageFormat.CAMERA_MEDIA_TYPE_BAYGR8);
            head.iWidth = r.iWidth;
            head.iHeight = r.iHeight;
        }
    }
}
