/*
 * Wraps one industrial camera, opened through the MVSDK interop layer, as a CameraCaller subclass
 * that delivers frames as Bitmap objects. initExt finds the device by serial number, opens it and
 * allocates a colour work buffer, and storeParam then pushes Params to the camera and reads the
 * applied values back. Once startEx registers the callback, the SDK calls ImageCaptureCallback
 * with each raw frame, which is converted into one of three rotating native buffers. fetchImageExt
 * waits on a shared event and copies the newest of those buffers into a Bitmap. A single lock
 * object guards the buffer pointers and their reallocation between the callback thread and the
 * caller's thread.
 */
using PictureFormatTransformCaller;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace SysaLix.MindVisionCaller
{
    using Rectify;
    using HikVisionCameraCaller;
    using SysaLix.MultiLanguage;
    using System.Reflection;
    using System.Linq;
    using System.Text;
    using System.Net;

    /// <summary>
    /// Camera driver that turns the camera's callbacks into frames the base class can fetch; base
    /// members such as m_nWidth, m_nHeight, Params and LastError are shared with it.
    /// </summary>
    class MindVisionCam : HikVisionCameraCaller.CameraCaller
    {
        /// <summary>
        /// Localised message lookup keyed by this assembly's name, with the second argument of each
        /// lookup as the default text.
        /// </summary>
        static LanguageManager languageManager = MultiLanguageManager.GetInstance(Assembly.GetExecutingAssembly().GetName().Name);
        /// <summary>
        /// 相机唯一操作句柄
        /// </summary>
        public int m_hCamera = 0;

        /// <summary>
        /// 相机特性描述
        /// </summary>
        protected SdkInterface.MVSDK.tSdkCameraCapbility tCameraCapability;
        /// <summary>
        /// 图像抓取回调函数
        /// </summary>
        protected SdkInterface.MVSDK.CAMERA_SNAP_PROC m_CaptureCallback;
        /// <summary>
        /// Context pointer handed to the SDK with the capture callback in startEx.
        /// </summary>
        protected IntPtr m_iCaptureCallbackCtx;
        /// <summary>
        /// 采集图像缓存
        /// </summary>
        protected IntPtr m_ImageBuffer;

        /// <summary>
        /// Native byte copy, used for the per-row copies in the callback and the whole-frame copy
        /// in fetchImageExt.
        /// </summary>
        [DllImport("ntdll.dll", EntryPoint = "memcpy", CallingConvention = CallingConvention.Cdecl)]
        protected static extern System.IntPtr memcpy(System.IntPtr dest, System.IntPtr src, uint _Size);
        /// <summary>
        /// The given ID is later matched as a substring of each device's serial number in initExt.
        /// </summary>
        public MindVisionCam(string strID) : base()
        {
            m_strID = strID;
        }
        /// <summary>
        /// showConfigWindow overwrites this flag from the rectify data after the dialog closes.
        /// </summary>
        public void setRectifyFlag(bool bVal)
        {
            m_bRectify = bVal;
        }
        /// <summary>
        /// Opens the camera whose serial contains m_strID, records its largest resolution and
        /// applies the stored settings; returns false with LastError set when no device matches or
        /// opening fails.
        /// </summary>
        protected override bool initExt()
        {
            SdkInterface.MVSDK.CameraSdkStatus sdk_status;
            SdkInterface.MVSDK.tSdkCameraDevInfo cameraDevInfo = new SdkInterface.MVSDK.tSdkCameraDevInfo();
            bool bFind = false;
            SdkInterface.MVSDK.tSdkCameraDevInfo[] list;
            // A failed enumeration leaves bFind false, so it is reported as no camera found.
            sdk_status = SdkInterface.MVSDK.MvApi.CameraEnumerateDevice(out list);
            if (sdk_status == SdkInterface.MVSDK.CameraSdkStatus.CAMERA_STATUS_SUCCESS)
            {
                for (uint i = 0; i < list.Length; ++i)
                {
                    SdkInterface.MVSDK.tSdkCameraDevInfo pCameraInfo = list[i];
                    // The serial bytes are decoded as UTF-8 and matched with Contains, so the
                    // first listed device whose serial includes m_strID is taken; an ID of "12"
                    // would match a serial such as "A123".
                    string str = System.Text.Encoding.UTF8.GetString(pCameraInfo.acSn);
                    if (str.Contains(m_strID))
                    {
                        cameraDevInfo = pCameraInfo;
                        bFind = true;
                        break;
                    }
                }
            }
            if (!bFind)
            {
                LastError = languageManager.GetValueOrDefault("MindVisionCam.ErrNoCamera", "未找到相机");
                return false;
            }
            sdk_status = SdkInterface.MVSDK.MvApi.CameraInit(ref cameraDevInfo, -1, -1, ref m_hCamera);
            if (sdk_status != SdkInterface.MVSDK.CameraSdkStatus.CAMERA_STATUS_SUCCESS)
            {
                // Resets the handle so that uninitExt and the format queries treat the camera as
                // not opened.
                m_hCamera = 0;
                LastError = languageManager.GetValueOrDefault("MindVisionCam.ErrOpenFail", "打开相机失败,检查相机接线是否松开.");
                return false;
            }
            sdk_status = SdkInterface.MVSDK.MvApi.CameraGetCapability(m_hCamera, out tCameraCapability);
            if (sdk_status == SdkInterface.MVSDK.CameraSdkStatus.CAMERA_STATUS_SUCCESS)
            {
                // These maximums are only provisional; storeParam later calls loadParam, which
                // replaces them with the resolution actually set.
                m_nWidth = (uint)tCameraCapability.sResolutionRange.iWidthMax;
                m_nHeight = (uint)tCameraCapability.sResolutionRange.iHeightMax;
            }
            // The processed colour frame of the largest resolution fits in this buffer.
            if (m_ImageBuffer == IntPtr.Zero)
                m_ImageBuffer = Marshal.AllocHGlobal(tCameraCapability.sResolutionRange.iWidthMax * tCameraCapability.sResolutionRange.iHeightMax * 3);
            // Pushes Params to the camera through storeParam, which also refreshes m_nWidth and
            // m_nHeight.
            updateCameraSetting();
            return true;
        }
        /// <summary>
        /// Frees the three frame buffers, then stops and closes the camera and frees the colour
        /// work buffer when a handle is open.
        /// </summary>
        protected override void uninitExt()
        {
            // Clears the buffers under the same lock as the callback and fetch, and zeroes
            // m_nCurBmpLen so the next frame allocates fresh buffers.
            lock (m_pcLockerForBmp)
            {
                if (m_pcCurBmp != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(m_pcCurBmp);
                    Marshal.FreeHGlobal(m_pcCurBmpTmp);
                    Marshal.FreeHGlobal(m_pcCurBmpTmp1);
                }
                m_pcCurBmp = IntPtr.Zero;
                m_pcCurBmpTmp = IntPtr.Zero;
                m_pcCurBmpTmp1 = IntPtr.Zero;
                m_nCurBmpLen = 0;
            }
            // With no open handle, the colour work buffer is left allocated and the SDK is not
            // called.
            if (m_hCamera == 0)
            {
                return;
            }
            try
            {
                stop();
                SdkInterface.MVSDK.MvApi.CameraUnInit(m_hCamera);
                m_hCamera = 0;
                Marshal.FreeHGlobal(m_ImageBuffer);
                m_ImageBuffer = IntPtr.Zero;
            }
            catch (Exception e)
            {
                LastError = e.Message;
            }
        }

        /// <summary>
        /// Registers the frame callback and starts streaming; fails only when the camera is not
        /// initialised or CameraPlay reports an error.
        /// </summary>
        protected override bool startEx()
        {
            if (!Inited)
            {
                LastError = languageManager.GetValueOrDefault("MindVisionCam.ErrInit", "相机未初始化");
                return false;
            }
            try
            {
                SdkInterface.MVSDK.CAMERA_SNAP_PROC pOldCaptureCallback = null;
                // The delegate is held in a field so the garbage collector keeps it alive while
                // native code still holds a pointer to it.
                m_CaptureCallback = new SdkInterface.MVSDK.CAMERA_SNAP_PROC(ImageCaptureCallback);
                SdkInterface.MVSDK.MvApi.CameraSetCallbackFunction(m_hCamera, m_CaptureCallback, m_iCaptureCallbackCtx, ref pOldCaptureCallback);

                if (SdkInterface.MVSDK.MvApi.CameraPlay(m_hCamera) != SdkInterface.MVSDK.CameraSdkStatus.CAMERA_STATUS_SUCCESS)
                {
                    MessageBox.Show(languageManager.GetValueOrDefault("MindVisionCam.ErrRun", "运行相机失败！"));
                    return false;
                }
            }
            catch (Exception e)
            {
                LastError = e.Message;
            }
            return true;
        }
        /// <summary>
        /// Runs on the SDK's thread for each frame: copies the pixels into a row-padded buffer,
        /// publishes it as the newest frame and signals m_pcImgEvent.
        /// </summary>
        public unsafe void ImageCaptureCallback(int hCamera, IntPtr pFrameBuffer, ref SdkInterface.MVSDK.tSdkFrameHead pFrameHead, IntPtr pContext)
        {
            // m_nWidth and m_nHeight come from loadParam; a frame of any other size is dropped
            // without signalling, so a waiting fetch will time out.
            if (m_nWidth != pFrameHead.iWidth || m_nHeight != pFrameHead.iHeight)
            {
                LastError = string.Format("帧中图像大小({0},{1})和所设图像大小({2},{3})不符.", pFrameHead.iWidth, pFrameHead.iHeight, m_nWidth, m_nHeight);
                return;
            }
            // Gray is assumed first; the default branch switches to 24-bit, and fetchImageExt uses
            // this value to choose the Bitmap format.
            m_pcCurFmt = PixelFormat.Format8bppIndexed;
            m_GrabTime = DateTime.Now;
            switch (pFrameHead.uiMediaType)
            {
                case (uint)SdkInterface.MVSDK.emImageFormat.CAMERA_MEDIA_TYPE_MONO8:
                    {
                        // Rows are padded to a multiple of 4 bytes to match Bitmap stride; width
                        // 1281 gives (1281 + 3) / 4 * 4 = 1284 bytes per row.
                        int nBmpWidth = ((int)m_nWidth + 3) / 4 * 4;
                        // The buffers only grow: a smaller frame reuses the larger allocation and
                        // uses just its first rows.
                        if (nBmpWidth * m_nHeight > m_nCurBmpLen)
                        {
                            // Reallocation is done under the lock because fetchImageExt swaps and
                            // reads these pointers under the same lock.
                            lock (m_pcLockerForBmp)
                            {
                                if (m_pcCurBmp != IntPtr.Zero)
                                {
                                    Marshal.FreeHGlobal(m_pcCurBmp);
                                    Marshal.FreeHGlobal(m_pcCurBmpTmp);
                                    Marshal.FreeHGlobal(m_pcCurBmpTmp1);
                                }
                                m_nCurBmpLen = nBmpWidth * (int)m_nHeight;
                                m_pcCurBmp = Marshal.AllocHGlobal(m_nCurBmpLen);
                                m_pcCurBmpTmp = Marshal.AllocHGlobal(m_nCurBmpLen);
                                m_pcCurBmpTmp1 = Marshal.AllocHGlobal(m_nCurBmpLen);
                            }
                        }
                        // Each packed camera row goes to the start of a padded buffer row.
                        for (int y = 0; y < m_nHeight; ++y) memcpy(m_pcCurBmpTmp + y * nBmpWidth, pFrameBuffer + y * (int)m_nWidth, m_nWidth);
                    }
                    break;
                // Every other media type (Bayer and colour raw frames) is processed into 24-bit colour.
                default:
                    {
                        m_pcCurFmt = PixelFormat.Format24bppRgb;
                        // Three bytes per pixel, padded to 4; width 1281 gives (3843 + 3) / 4 * 4
                        // = 3844 bytes per row.
                        int nBmpWidth = ((int)m_nWidth * 3 + 3) / 4 * 4;
                        if (nBmpWidth * m_nHeight > m_nCurBmpLen)
                        {
                            lock (m_pcLockerForBmp)
                            {
                                if (m_pcCurBmp != IntPtr.Zero)
                                {
                                    Marshal.FreeHGlobal(m_pcCurBmp);
                                    Marshal.FreeHGlobal(m_pcCurBmpTmp);
                                    Marshal.FreeHGlobal(m_pcCurBmpTmp1);
                                }
                                m_nCurBmpLen = nBmpWidth * (int)m_nHeight;
                                m_pcCurBmp = Marshal.AllocHGlobal(m_nCurBmpLen);
                                m_pcCurBmpTmp = Marshal.AllocHGlobal(m_nCurBmpLen);
                                m_pcCurBmpTmp1 = Marshal.AllocHGlobal(m_nCurBmpLen);
                            }
                        }
                        // The SDK converts the raw frame into m_ImageBuffer as packed rows of
                        // width * 3 bytes, which the next line copies into the padded rows.
                        SdkInterface.MVSDK.MvApi.CameraImageProcess(m_hCamera, pFrameBuffer, m_ImageBuffer, ref pFrameHead);
                        for (int y = 0; y < m_nHeight; ++y) memcpy(m_pcCurBmpTmp + y * nBmpWidth, m_ImageBuffer + y * (int)m_nWidth * 3, m_nWidth * 3);
                    }
                    break;
            }
            // m_pcCurBmpTmp was filled outside the lock because the reader never touches it; the
            // swap makes it the newest frame, and the previous one becomes the next write target.
            lock (m_pcLockerForBmp)
            {
                IntPtr pc = m_pcCurBmpTmp;
                m_pcCurBmpTmp = m_pcCurBmp;
                m_pcCurBmp = pc;
            }
            // An auto-reset event wakes one waiting fetch, and several frames arriving before a
            // fetch collapse into one signal, so the fetch receives only the newest frame.
            m_pcImgEvent.Set();
        }
        /// <summary>
        /// 暂停抓图
        /// </summary>
        protected override bool stopEx()
        {
            // Stopping a camera that was never initialised counts as success.
            if (!Inited) return true;
            try
            {
                SdkInterface.MVSDK.MvApi.CameraStop(m_hCamera);
                // Clears any pending signal so that a later fetch cannot return a frame captured
                // before the stop.
                m_pcImgEvent.Reset();
            }
            catch (Exception e)
            {
                LastError = e.Message;
            }
            return true;
        }
        public override bool GigeForceIP(string strAddress, string strSubNet, string strDefaultGateWay)
        {
            IPAddress ipAddr = IPAddress.Parse(strAddress);
            UInt32 uAddr = (uint)((ulong)IPAddress.NetworkToHostOrder(ipAddr.Address) >> 32);
            return false;
        }
        public override bool GigeNetInfo(out string strAddress, out string strSubNet, out string strDefaultGateWay)
        {
            strAddress = "";
            strSubNet = "";
            strDefaultGateWay = "";
            return false;
        }
        void OnConnectLoss(object sender, EventArgs e)
        {
            uninit();
        }


        /// <summary>
        /// 软触发相机采图
        /// </summary>
        public override bool trigger()
        {
            // Triggering is refused unless acquisition has been started.
            if (!Started) return false;
            try
            {
                // Clearing the event first makes the next fetch wait for the frame produced by
                // this trigger, not one already signalled.
                m_pcImgEvent.Reset();
                if (SdkInterface.MVSDK.MvApi.CameraSoftTrigger(m_hCamera) == SdkInterface.MVSDK.CameraSdkStatus.CAMERA_STATUS_SUCCESS)
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                LastError = e.Message;
            }
            return false;
        }
        /// <summary>
        /// 取图
        /// 传入指定Bitmap抓图
        /// fetchImage函数会判断传入的Bitmap格式和大小
        /// 若符合需求则在该Bitmap上操作,否则新建Bitmap返回
        /// </summary>
        /// <param name="pcBmp">传入的Bitmap</param>
        /// <param name="nFrameIndex">当前帧号</param>
        /// <param name="nFetchTimeOutMS">取图超时时间MS</param>
        protected override bool fetchImageExt(ref Bitmap pcBmp, ref uint nFrameIndex, uint nFetchTimeOutMS)
        {
            // Both sizes are set by loadParam; a zero size means no resolution was read from the
            // camera.
            if (m_nWidth <= 0 || m_nHeight == 0)
            {
                LastError = languageManager.GetValueOrDefault("MindVisionCam.ErrNo0", "相机分辨率不能为0");
                return false;
            }
            bool bRes = true;
            // The timeout is cast to int, so uint.MaxValue becomes -1, which WaitOne treats as an
            // infinite wait.
            if (m_pcImgEvent.WaitOne((int)nFetchTimeOutMS))
            {
                if (pcBmp != null)
                {
                    // The caller's Bitmap is reused only when its size and format match the frame;
                    // otherwise it is disposed and replaced, and the caller's reference is updated
                    // through ref.
                    if (pcBmp.Width != m_nWidth || pcBmp.Height != m_nHeight || pcBmp.PixelFormat != m_pcCurFmt)
                    {
                        pcBmp.Dispose();
                        pcBmp = null;
                    }
                }
                if (pcBmp == null)
                {
                    pcBmp = new Bitmap((int)m_nWidth, (int)m_nHeight, m_pcCurFmt);
                    // An 8-bit indexed Bitmap needs a palette; entry i is set to gray (i, i, i) so
                    // that each pixel byte shows as the matching gray level.
                    if (pcBmp.PixelFormat == PixelFormat.Format8bppIndexed)
                    {
                        ColorPalette pal = pcBmp.Palette;
                        for (int i = 0; i < pal.Entries.Length; i++)
                        {
                            pal.Entries[i] = System.Drawing.Color.FromArgb(i, i, i);
                        }
                        pcBmp.Palette = pal;
                    }
                }
               
                // The locked stride is padded to 4 bytes, the same row width the callback used, so
                // a single copy of Stride * Height bytes matches the buffer layout.
                BitmapData pcData = pcBmp.LockBits(new System.Drawing.Rectangle(0, 0, pcBmp.Width, pcBmp.Height)
                    , ImageLockMode.ReadWrite, pcBmp.PixelFormat);
                lock (m_pcLockerForBmp)
                {
                    // Swaps the ready frame into the reader-only slot, and copies it under the
                    // lock, as the callback frees and reallocates all three buffers under it.
                    IntPtr pc = m_pcCurBmp;
                    m_pcCurBmp = m_pcCurBmpTmp1;
                    m_pcCurBmpTmp1 = pc;
                    memcpy(pcData.Scan0, m_pcCurBmpTmp1, (uint)(pcData.Stride * pcData.Height));
                }
                pcBmp.UnlockBits(pcData);

                // Flips are applied to the managed Bitmap after the copy, leaving the native
                // buffers untouched.
                if (Params.m_bFlipH || Params.m_bFlipV)
                {
                    PictureFormatTransform.Instance.FlipBmp(ref pcBmp, Params.m_bFlipH, Params.m_bFlipV);
                }
                // Counts successful fetches, not frames delivered by the camera.
                ++nFrameIndex;
                // Tag carries the time the callback received the frame, not the time of this
                // fetch.
                pcBmp.Tag = m_GrabTime;
            }
            else
            {
                LastError = languageManager.GetValueOrDefault("MindVisionCam.ErrOver", "取图超时");
                bRes = false;
            }
            return bRes;
        }
        /// <summary>
        /// Set by the callback when a new frame is published; reset by stopEx and trigger to
        /// discard stale frames.
        /// </summary>
        private System.Threading.AutoResetEvent m_pcImgEvent = new AutoResetEvent(false);
        /// <summary>
        /// Guards the three buffer pointers and m_nCurBmpLen across the callback thread and the
        /// fetching thread.
        /// </summary>
        private Object m_pcLockerForBmp = new object();
        /// <summary>
        /// Rotating frame buffers: the callback writes Tmp, Cur holds the newest finished frame,
        /// and Tmp1 is the slot the reader copies from.
        /// </summary>
        private System.IntPtr m_pcCurBmp = IntPtr.Zero, m_pcCurBmpTmp = IntPtr.Zero, m_pcCurBmpTmp1 = IntPtr.Zero;
        /// <summary>
        /// Written by the callback for each frame and copied into the fetched Bitmap's Tag.
        /// </summary>
        private DateTime m_GrabTime = DateTime.Now;
        /// <summary>
        /// Pixel format of the frame last processed by the callback.
        /// </summary>
        private PixelFormat m_pcCurFmt = PixelFormat.Format8bppIndexed;
        /// <summary>
        /// Byte size of each of the three buffers; zero means none is allocated.
        /// </summary>
        int m_nCurBmpLen = 0;
        /// <summary>
        /// 保存相机参数
        /// </summary>
        public override void saveSetting()
        {
            // Persists the current Params text under this camera's ID.
            Definer.StaticDefine.setCameraSetting(m_strID, Params.toString());
        }
        /// <summary>
        /// 显示相机配置界面
        /// </summary>
        public override void showConfigWindow()
        {
            // The initial run state is restored after the dialog: restarted if it was running,
            // otherwise stopped and closed.
            bool bStarted = Started;
            if (!bStarted)
            {
                init();
                if (!Inited)
                {
                    MessageBox.Show(LastError);
                    return;
                }
                // Started with a 1000 ms argument so that the dialog can show live frames.
                start(null, 1000);
                if (!Started)
                {
                    MessageBox.Show(LastError);
                    uninit();
                    return;
                }
            }
            // Copies each field by value, so the dialog's edits to Params cannot change the
            // backup.
            CameraParams pcBakParam = new CameraParams();
            pcBakParam.m_afGamma[0] = Params.m_afGamma[0];
            pcBakParam.m_afGamma[1] = Params.m_afGamma[1];
            pcBakParam.m_afGamma[2] = Params.m_afGamma[2];
            pcBakParam.m_afWhiteBalance[0] = Params.m_afWhiteBalance[0];
            pcBakParam.m_afWhiteBalance[1] = Params.m_afWhiteBalance[1];
            pcBakParam.m_afWhiteBalance[2] = Params.m_afWhiteBalance[2];
            pcBakParam.m_bTrigger = Params.m_bTrigger;
            pcBakParam.m_nExposureUs = Params.m_nExposureUs;
            pcBakParam.m_fGain = Params.m_fGain;
            pcBakParam.m_fBlackLevel = Params.m_fBlackLevel;
            pcBakParam.m_nTriggerDelayUs = Params.m_nTriggerDelayUs;
            pcBakParam.m_strPixFmt = Params.m_strPixFmt;
            pcBakParam.m_strTriggerSource = Params.m_strTriggerSource;
            pcBakParam.m_strWhiteBalanceAuto = Params.m_strWhiteBalanceAuto;
            pcBakParam.m_nBinningHer = Params.m_nBinningHer;
            pcBakParam.m_nBinningVer = Params.m_nBinningVer;
            frmConfig cfg = new frmConfig(this);
            // OK saves the edited Params; any other result copies the backup back and calls
            // storeParam so the camera matches it again.
            if (cfg.ShowDialog() == DialogResult.OK)
            {
                Definer.StaticDefine.setCameraSetting(m_strID, Params.toString());
            }
            else
            {
                Params.m_afGamma[0] = pcBakParam.m_afGamma[0];
                Params.m_afGamma[1] = pcBakParam.m_afGamma[1];
                Params.m_afGamma[2] = pcBakParam.m_afGamma[2];
                Params.m_afWhiteBalance[0] = pcBakParam.m_afWhiteBalance[0];
                Params.m_afWhiteBalance[1] = pcBakParam.m_afWhiteBalance[1];
                Params.m_afWhiteBalance[2] = pcBakParam.m_afWhiteBalance[2];
                Params.m_bTrigger = pcBakParam.m_bTrigger;
                Params.m_nExposureUs = pcBakParam.m_nExposureUs;
                Params.m_fGain = pcBakParam.m_fGain;
                Params.m_fBlackLevel = pcBakParam.m_fBlackLevel;
                Params.m_nTriggerDelayUs = pcBakParam.m_nTriggerDelayUs;
                Params.m_strPixFmt = pcBakParam.m_strPixFmt;
                Params.m_strTriggerSource = pcBakParam.m_strTriggerSource;
                Params.m_strWhiteBalanceAuto = pcBakParam.m_strWhiteBalanceAuto;
                Params.m_nBinningHer = pcBakParam.m_nBinningHer;
                Params.m_nBinningVer = pcBakParam.m_nBinningVer;
                storeParam();
            }
            if (bStarted)
            {
                start(null, 1000);
            }
            else
            {
                stop();
                uninit();
            }
            // Rectification is switched on exactly when rectify data exists for this camera's ID.
            if (Rectify.getInstance(string2int(ID)).HaveRectifyString)
                m_bRectify = true;
            else
                m_bRectify = false;
        }
        /// <summary>
        /// 获取相机支持的输出格式
        /// </summary>
        public override string[] getFormatSupported()
        {
            // Returns every name in the SDK image-format enum rather than asking the device; the
            // list is empty while no camera is open.
            if (m_hCamera == 0) return new string[] { };
            List<string> pcRes = new List<string>();
            pcRes.AddRange(Enum.GetNames(typeof(SdkInterface.MVSDK.emImageFormat)));
            return pcRes.ToArray();
        }
        /// <summary>
        /// 获取相机支持的触发方式
        /// </summary>
        public override string[] getTriggerSourceSupported()
        {
            if (m_hCamera == 0) return new string[] { };
            List<string> pcRes = new List<string>();
            // The trigger choices are the names of the SDK snap-mode enum, which storeParam parses
            // back with Enum.Parse.
            pcRes.AddRange(Enum.GetNames(typeof(SdkInterface.MVSDK.emSdkSnapMode)));
            return pcRes.ToArray();
        }
        public override string[] getWhiteBalanceModeSupported()
        {
            if (m_hCamera == 0) return new string[] { };
            List<string> pcRes = new List<string>();
            return pcRes.ToArray();
        }
        /// <summary>
        /// 更新相机配置
        /// </summary>
        public override void updateCameraSetting()
        {
            storeParam();
        }
        public override bool setGPIOOutput(int nPos, bool bTrue)
        {
            return true;
        }
        public override bool getGPIOInput(int nPos, ref bool bTrue)
        {

            return true;
        }
        public override bool getGPIOOutput(int nPos, ref bool bTrue)
        {

            return true;
        }
        /// <summary>
        /// Reads the camera's current trigger mode, delay, gain, exposure and resolution into
        /// Params; a value whose read fails keeps its old content.
        /// </summary>
        public void loadParam()
        {
            int nMode = 0;
            if (SdkInterface.MVSDK.MvApi.CameraGetTriggerMode(m_hCamera, ref nMode) == SdkInterface.MVSDK.CameraSdkStatus.CAMERA_STATUS_SUCCESS)
            {
                // The mode number is stored as its snap-mode enum name, the same form storeParam
                // parses.
                Params.m_strTriggerSource = Enum.GetName(typeof(SdkInterface.MVSDK.emSdkSnapMode), nMode);
            }
            UInt32 nDelay = 0;
            if (SdkInterface.MVSDK.MvApi.CameraGetTriggerDelayTime(m_hCamera, ref nDelay) == SdkInterface.MVSDK.CameraSdkStatus.CAMERA_STATUS_SUCCESS)
            {
                Params.m_nTriggerDelayUs = (int)nDelay;
            }
            int nGain = 0;
            if (SdkInterface.MVSDK.MvApi.CameraGetAnalogGain(m_hCamera, ref nGain) == SdkInterface.MVSDK.CameraSdkStatus.CAMERA_STATUS_SUCCESS)
            {
                Params.m_fGain = nGain;
            }
            double dExp = 0;
            if (SdkInterface.MVSDK.MvApi.CameraGetExposureTime(m_hCamera, ref dExp) == SdkInterface.MVSDK.CameraSdkStatus.CAMERA_STATUS_SUCCESS)
            {
                // The exposure is truncated to whole microseconds, so 999.7 is stored as 999.
                Params.m_nExposureUs = (int)dExp;
            }

            SdkInterface.MVSDK.tSdkImageResolution sResolution;
            if (SdkInterface.MVSDK.MvApi.CameraGetImageResolution(m_hCamera, out sResolution) == SdkInterface.MVSDK.CameraSdkStatus.CAMERA_STATUS_SUCCESS)
            {
                // The resolution also sets m_nWidth and m_nHeight, the sizes the callback checks
                // each frame against and fetchImageExt uses for the Bitmap.
                Params.m_pcROI.Width = sResolution.iWidth;
                m_nWidth = (uint)Params.m_pcROI.Width;
                Params.m_pcROI.Height = sResolution.iHeight;
                m_nHeight = (uint)Params.m_pcROI.Height;
            }
        }
        /// <summary>
        /// Writes Params to the camera, keeping gain, exposure and ROI within the device's limits,
        /// then calls loadParam so Params and the frame size hold what the camera accepted.
        /// </summary>
        public void storeParam()
        {
            // Trigger mode and delay are left unchanged when no trigger source is set; an unknown
            // name makes Enum.Parse throw.
            if (Params.m_strTriggerSource != "")
            {
                SdkInterface.MVSDK.MvApi.CameraSetTriggerMode(m_hCamera, (int)Enum.Parse(typeof(SdkInterface.MVSDK.emSdkSnapMode), Params.m_strTriggerSource));
                SdkInterface.MVSDK.MvApi.CameraSetTriggerDelayTime(m_hCamera, (uint)Params.m_nTriggerDelayUs);
            }
            SdkInterface.MVSDK.tSdkExpose pstExposeDesc = tCameraCapability.sExposeDesc;
            uint gVal = (uint)Params.m_fGain;
            // The gain is clamped to the device range; with a range of 16 to 128, a requested 200
            // is sent as 128.
            if (gVal < pstExposeDesc.uiAnalogGainMin) gVal = pstExposeDesc.uiAnalogGainMin;
            if (gVal > pstExposeDesc.uiAnalogGainMax) gVal = pstExposeDesc.uiAnalogGainMax;
            SdkInterface.MVSDK.MvApi.CameraSetAnalogGain(m_hCamera, (int)gVal);
            // Auto exposure is turned off first, and a manual exposure is set only if that call
            // succeeds.
            if (SdkInterface.MVSDK.MvApi.CameraSetAeState(m_hCamera, 0) == SdkInterface.MVSDK.CameraSdkStatus.CAMERA_STATUS_SUCCESS)
            {
                pstExposeDesc = tCameraCapability.sExposeDesc;
                double eVal = Params.m_nExposureUs;
                if (eVal < pstExposeDesc.uiExposeTimeMin) eVal = pstExposeDesc.uiExposeTimeMin;
                if (eVal > pstExposeDesc.uiExposeTimeMax) eVal = pstExposeDesc.uiExposeTimeMax;
                SdkInterface.MVSDK.MvApi.CameraSetExposureTime(m_hCamera, eVal);
            }
            SdkInterface.MVSDK.tSdkResolutionRange pstResDesc = tCameraCapability.sResolutionRange;
            // A non-positive ROI width or height selects the full maximum resolution at offset 0.
            if (Params.m_pcROI.Width <= 0 || Params.m_pcROI.Height <= 0)
            {
                SdkInterface.MVSDK.tSdkImageResolution sReso;
                sReso = new SdkInterface.MVSDK.tSdkImageResolution()
                {
                    iWidth = pstResDesc.iWidthMax,
                    iHeight = pstResDesc.iHeightMax,
                    iHOffsetFOV = 0,
                    iVOffsetFOV = 0,
                };
                SdkInterface.MVSDK.MvApi.CameraSetImageResolution(m_hCamera, ref sReso);
            }
            else
            {
                // Width and height are clamped into the device range; with a maximum width of
                // 1280, a requested 2000 becomes 1280, and the clamped value is written back into
                // Params.
                if (Params.m_pcROI.Width < pstResDesc.iWidthMin) Params.m_pcROI.Width = pstResDesc.iWidthMin;
                if (Params.m_pcROI.Width > pstResDesc.iWidthMax) Params.m_pcROI.Width = pstResDesc.iWidthMax;
                if (Params.m_pcROI.Height < pstResDesc.iHeightMin) Params.m_pcROI.Height = pstResDesc.iHeightMin;
                if (Params.m_pcROI.Height > pstResDesc.iHeightMax) Params.m_pcROI.Height = pstResDesc.iHeightMax;

                // Offsets are clamped only to between 0 and the maximum size, not against the
                // width or height of the ROI.
                if (Params.m_pcROI.X < 0) Params.m_pcROI.X = 0;
                if (Params.m_pcROI.X > pstResDesc.iWidthMax) Params.m_pcROI.X = pstResDesc.iWidthMax;
                if (Params.m_pcROI.Y < 0) Params.m_pcROI.Y = 0;
                if (Params.m_pcROI.Y > pstResDesc.iHeightMax) Params.m_pcROI.Y = pstResDesc.iHeightMax;
                SdkInterface.MVSDK.tSdkImageResolution sReso;
                sReso = new SdkInterface.MVSDK.tSdkImageResolution()
                {
                    iWidth = Params.m_pcROI.Width,
                    iHeight = Params.m_pcROI.Height,
                    iHOffsetFOV = Params.m_pcROI.X,
                    iVOffsetFOV = Params.m_pcROI.Y,
                };
                SdkInterface.MVSDK.MvApi.CameraSetImageResolution(m_hCamera, ref sReso);
            }
            // Reads back what the camera applied, which also updates the frame size used by the
            // callback.
            loadParam();
        }
    }
}
