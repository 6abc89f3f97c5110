/*
 * Drives one camera, picked by serial number, through the MvCamCtrl.NET SDK for the CameraCaller
 * base class. initExt finds and opens the device and applies Params, and startEx registers
 * OnImageGrabbed as the image callback and starts grabbing. The callback converts each frame into
 * an unmanaged buffer laid out like a GDI+ bitmap, rotates three buffers under m_pcLockerForBmp
 * and sets m_pcImgEvent; fetchImageExt waits on that event before copying the newest frame into a
 * Bitmap. storeParam writes Params to device features and calls loadParam to read back what the
 * device kept, and showConfigWindow wraps a dialog around them that undoes changes on cancel.
 */
using PictureFormatTransformCaller;
using MvCamCtrl.NET;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace HikVisionCameraCaller
{
    /// <summary>
    /// Base-class members such as Params, LastError, Inited, Started, m_strID, m_nWidth and
    /// m_nHeight are used here without being declared in this class.
    /// </summary>
    class HikVisionCam: CameraCaller
    {
        /// <summary>
        /// Binds the C runtime memcpy exported by ntdll.dll with the cdecl convention. It copies
        /// _Size bytes from src to dest, and it does both the row-by-row copies in OnImageGrabbed
        /// and the whole-buffer copy in fetchImageExt.
        /// </summary>
        [DllImport("ntdll.dll", EntryPoint = "memcpy", CallingConvention = CallingConvention.Cdecl)]
        protected static extern IntPtr memcpy(IntPtr dest, IntPtr src, uint _Size);
        /// <summary>
        /// Sets m_bRectify directly; showConfigWindow overwrites it after its dialog closes, from
        /// the Rectify instance for this camera's ID.
        /// </summary>
        public void setRectifyFlag(bool bVal)
        {
            m_bRectify = bVal;
        }

        /// <summary>
        /// SDK wrapper created in the constructor. It only gets a device handle in initExt and,
        /// briefly, in GigeForceIP, and every feature read or write in this class goes through it.
        /// </summary>
        internal MyCamera m_pcDev = null;                     //相机设备
        /// <summary>
        /// Kept in a field so the delegate handed to the native SDK stays referenced and is not
        /// collected by the garbage collector while grabbing; startEx creates it once and reuses it
        /// on later starts.
        /// </summary>
        MyCamera.cbOutputdelegate m_fnCamCB = null;     //相机图像回调函数
        /// <summary>
        /// Set by OnImageGrabbed after each finished frame and consumed by fetchImageExt. As an
        /// AutoResetEvent it releases one wait per Set, and trigger and stopEx reset it so an older
        /// frame is not taken for a new one.
        /// </summary>
        AutoResetEvent m_pcImgEvent = new AutoResetEvent(false);
        /// <summary>
        /// Guards the three buffer pointers and m_nCurBmpLen: the callback takes it to reallocate
        /// and to swap, fetchImageExt takes it to swap and copy, and uninitExt takes it to free.
        /// </summary>
        object m_pcLockerForBmp = new object();
        /// <summary>
        /// Holds the newest complete frame after the callback's swap; fetchImageExt exchanges it
        /// with m_pcCurBmpTmp1 before copying.
        /// </summary>
        IntPtr m_pcCurBmp = IntPtr.Zero;
        /// <summary>
        /// Stamped at the start of each accepted callback, before conversion, and put into
        /// Bitmap.Tag by fetchImageExt.
        /// </summary>
        DateTime m_GrabTime = DateTime.Now;
        /// <summary>
        /// Write target of OnImageGrabbed. The conversion fills it outside the lock, and the final
        /// swap in the callback makes it the newest frame.
        /// </summary>
        IntPtr m_pcCurBmpTmp = IntPtr.Zero;
        /// <summary>
        /// Buffer that fetchImageExt copies from after its own swap. All three buffers share the
        /// single length m_nCurBmpLen.
        /// </summary>
        IntPtr m_pcCurBmpTmp1 = IntPtr.Zero;
        /// <summary>
        /// Bitmap pixel format of the latest converted frame, chosen per camera pixel type in
        /// OnImageGrabbed; fetchImageExt uses it to create a Bitmap or to decide whether the
        /// caller's Bitmap can be reused.
        /// </summary>
        System.Drawing.Imaging.PixelFormat m_pcCurFmt = System.Drawing.Imaging.PixelFormat.Format8bppIndexed;
        /// <summary>
        /// Byte size of each of the three buffers. It only grows, because the callback reallocates
        /// only when a frame needs more than this.
        /// </summary>
        int m_nCurBmpLen = 0;

        /// <summary>
        /// Shared by all instances and keyed by the assembly name. Each GetValueOrDefault call
        /// returns the localized text for a key, or the given fallback text.
        /// </summary>
        static SysaLix.MultiLanguage.LanguageManager languageManager = SysaLix.MultiLanguage.MultiLanguageManager.GetInstance(Assembly.GetExecutingAssembly().GetName().Name);

        /// <summary>
        /// Only stores the serial number and creates the SDK wrapper; no device is enumerated or
        /// opened until initExt runs.
        /// </summary>
        public HikVisionCam(string strID)
        {
            m_strID = strID;
            m_pcDev = new MyCamera();
        }
        /// <summary>
        /// Enumerates GigE and USB devices, picks the one whose serial number equals m_strID, then
        /// creates and opens a handle for it, reads the sensor size and applies Params. It returns
        /// false with LastError set when no device matches or when creating or opening fails.
        /// </summary>
        protected override bool initExt()
        {
            MyCamera.MV_CC_DEVICE_INFO camInfo = new MyCamera.MV_CC_DEVICE_INFO();
            bool bChk = false;
            MyCamera.MV_CC_DEVICE_INFO_LIST stDevInfoList = new MyCamera.MV_CC_DEVICE_INFO_LIST();
            // If enumeration itself fails, the loop is skipped and bChk stays false, so the method
            // reports that no camera was found.
            if (MyCamera.MV_OK == MyCamera.MV_CC_EnumDevices_NET((uint)MyCamera.MV_GIGE_DEVICE | (uint)MyCamera.MV_USB_DEVICE, ref stDevInfoList))
            {
                for (int i = 0; i < stDevInfoList.nDeviceNum; i++)
                {
                    // Each list entry is a native pointer, and it is copied into a managed
                    // device-info struct before its transport type is checked.
                    MyCamera.MV_CC_DEVICE_INFO device = (MyCamera.MV_CC_DEVICE_INFO)Marshal.PtrToStructure(stDevInfoList.pDeviceInfo[i], typeof(MyCamera.MV_CC_DEVICE_INFO));
                    if (device.nTLayerType == MyCamera.MV_GIGE_DEVICE)
                    {
                        // The GigE and USB details share the SpecialInfo bytes, so the raw array
                        // is reinterpreted as the struct that matches nTLayerType.
                        IntPtr buffer = Marshal.UnsafeAddrOfPinnedArrayElement(device.SpecialInfo.stGigEInfo, 0);
                        MyCamera.MV_GIGE_DEVICE_INFO gigeInfo = (MyCamera.MV_GIGE_DEVICE_INFO)Marshal.PtrToStructure(buffer, typeof(MyCamera.MV_GIGE_DEVICE_INFO));
                        // String.CompareTo is a culture-sensitive comparison; a result of 0 means
                        // the serial numbers match, and the first match ends the search.
                        if (m_strID.CompareTo(gigeInfo.chSerialNumber) == 0)
                        {
                            camInfo = device;
                            bChk = true;
                            break;
                        }
                    }
                    else if (device.nTLayerType == MyCamera.MV_USB_DEVICE)
                    {
                        // Same lookup for a USB3 Vision device, reading its serial number from the
                        // USB3 form of SpecialInfo.
                        IntPtr buffer = Marshal.UnsafeAddrOfPinnedArrayElement(device.SpecialInfo.stUsb3VInfo, 0);
                        MyCamera.MV_USB3_DEVICE_INFO usbInfo = (MyCamera.MV_USB3_DEVICE_INFO)Marshal.PtrToStructure(buffer, typeof(MyCamera.MV_USB3_DEVICE_INFO));
                        if (m_strID.CompareTo(usbInfo.chSerialNumber) == 0)
                        {
                            camInfo = device;
                            bChk = true;
                            break;
                        }
                    }
                }
            }
            if (!bChk)
            {
                LastError = languageManager.GetValueOrDefault("HikVisionCam.ErrNoCamera", "未找到相机");
                return false;
            }
            int nRet;
            //// ch:选择设备并创建句柄 | en:Select device and create handle
            nRet = m_pcDev.MV_CC_CreateDevice_NET(ref camInfo);
            if (MyCamera.MV_OK != nRet)
            {
                LastError = languageManager.GetValueOrDefault("HikVisionCam.ErrInitFail", "相机初始化失败,检查相机是否存在或IP是否和网卡处于同一网段.");
                return false;
            }

            // Opening follows a successful create. If opening fails, the handle just created is
            // destroyed, so a later initExt starts from a fresh handle.
            nRet = m_pcDev.MV_CC_OpenDevice_NET();
            if (MyCamera.MV_OK != nRet)
            {
                LastError = languageManager.GetValueOrDefault("HikVisionCam.ErrOpenFail", "打开相机失败,检查IP是否和网卡处于同一网段.");
                m_pcDev.MV_CC_DestroyDevice_NET();
                return false;
            }

            // Width and Height come from the device; if a read fails, the value already in
            // m_nWidth or m_nHeight stays. storeParam, reached through updateCameraSetting, reads
            // both again after the ROI is applied.
            MyCamera.MVCC_INTVALUE stParam = new MyCamera.MVCC_INTVALUE();
            nRet = m_pcDev.MV_CC_GetIntValue_NET("Width", ref stParam);
            if (MyCamera.MV_OK == nRet)
            {
                m_nWidth = stParam.nCurValue;
            }
            nRet = m_pcDev.MV_CC_GetIntValue_NET("Height", ref stParam);
            if (MyCamera.MV_OK == nRet)
            {
                m_nHeight = stParam.nCurValue;
            }

            // ExposureAuto, AcquisitionBurstFrameCount and AcquisitionMode are written before
            // updateCameraSetting pushes Params. Their return codes are not checked, so a camera
            // lacking one of these features still initializes.
            m_pcDev.MV_CC_SetEnumValue_NET("ExposureAuto", 0);
            m_pcDev.MV_CC_SetEnumValue_NET("AcquisitionBurstFrameCount", 1);
            m_pcDev.MV_CC_SetEnumValue_NET("AcquisitionMode", (uint)MyCamera.MV_CAM_ACQUISITION_MODE.MV_ACQ_MODE_CONTINUOUS);
            updateCameraSetting();
            return true;
        }
        /// <summary>
        /// Frees the three frame buffers under the buffer lock, then stops grabbing and closes and
        /// destroys the device handle. Any exception from those steps ends up in LastError instead
        /// of propagating.
        /// </summary>
        protected override void uninitExt()
        {
            lock (m_pcLockerForBmp)
            {
                // The three buffers are always allocated together, so a nonzero m_pcCurBmp means
                // all three are live. Zeroing the pointers and the length makes the next frame
                // reallocate.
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
            // A null device skips the SDK teardown. The constructor always creates one, so it is
            // null only if it was set so from outside.
            if (null == m_pcDev) return;
            try
            {
                stop();
                m_pcDev.MV_CC_CloseDevice_NET();
                m_pcDev.MV_CC_DestroyDevice_NET();
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
            }
        }
        /// <summary>
        /// Requires a successful init. It registers OnImageGrabbed as the SDK's image callback and
        /// starts grabbing, after which frames arrive through that callback. A StartGrabbing
        /// failure shows a message box and returns false.
        /// </summary>
        protected override bool startEx()
        {
            if (!Inited)
            {
                LastError = languageManager.GetValueOrDefault("HikVisionCam.ErrInit", "相机未初始化");
                return false;
            }
            try
            {
                // The delegate is created on the first start only and kept in m_fnCamCB, so every
                // later start registers the same object.
                if (null == m_fnCamCB)
                    m_fnCamCB = new MyCamera.cbOutputdelegate(OnImageGrabbed);
                m_pcDev.MV_CC_RegisterImageCallBack_NET(m_fnCamCB, IntPtr.Zero);

                int nRet = m_pcDev.MV_CC_StartGrabbing_NET();
                if (MyCamera.MV_OK != nRet)
                {
                    MessageBox.Show(languageManager.GetValueOrDefault("HikVisionCam.ErrRun", "运行相机失败！"));
                    return false;
                }

            }
            catch(Exception ex)
            {
                LastError = ex.Message;
            }
            return true;

        }

        /// <summary>
        /// SDK image callback. It checks the frame size, converts pData into m_pcCurBmpTmp in the
        /// layout of the Bitmap format stored in m_pcCurFmt, swaps that buffer into m_pcCurBmp and
        /// sets m_pcImgEvent. Frames it rejects leave the event unset, so fetchImageExt keeps
        /// waiting or times out.
        /// </summary>
        private void OnImageGrabbed(IntPtr pData, ref MyCamera.MV_FRAME_OUT_INFO pFrameInfo, IntPtr pUser)
        {
            // A frame whose size differs from m_nWidth × m_nHeight, such as 1280×1024 while
            // 640×480 is expected, is dropped with LastError set. m_nWidth and m_nHeight are
            // updated by storeParam and loadParam.
            if (pFrameInfo.nWidth != m_nWidth || pFrameInfo.nHeight != m_nHeight)
            {
                LastError = String.Format("{0}: ({1},{2}) ≠ ({3},{4})", 
                    languageManager.GetValueOrDefault("HikVisionCam.ErrDiff", "帧中图像大小和所设图像大小不符"),
                    pFrameInfo.nWidth,
                    pFrameInfo.nHeight,
                    m_nWidth,
                    m_nHeight);
                return;
            }
            // Format8bppIndexed is the default and is kept only by the Mono8 branch; every other
            // branch overwrites it.
            m_pcCurFmt = System.Drawing.Imaging.PixelFormat.Format8bppIndexed;
            m_GrabTime = DateTime.Now;
            if (MyCamera.MvGvspPixelType.PixelType_Gvsp_Mono8 == pFrameInfo.enPixelType)
            {
                // Rows are padded to a multiple of 4 bytes, as GDI+ bitmap rows are, so
                // fetchImageExt can copy the whole buffer in one block. Adding 3 and clearing the
                // low two bits rounds up: width 1281 gives stride 1284, and width 1280 stays 1280.
                int nStrideLen = (int)(((m_nWidth + 3) >> 2) << 2);
                // Buffers grow only when the new frame needs more bytes; a smaller frame reuses
                // the larger buffers. All three are freed and reallocated together, to one length,
                // under the lock, so fetchImageExt's swap and copy, which hold the same lock, see
                // either the old set or the new one.
                if (nStrideLen * m_nHeight > m_nCurBmpLen)
                {
                    lock (m_pcLockerForBmp)
                    {
                        if (m_pcCurBmp != IntPtr.Zero)
                        {
                            Marshal.FreeHGlobal(m_pcCurBmp);
                            Marshal.FreeHGlobal(m_pcCurBmpTmp);
                            Marshal.FreeHGlobal(m_pcCurBmpTmp1);
                        }
                        // Memory from AllocHGlobal is not cleared, and the previous frame is not
                        // carried over into the new buffers.
                        m_nCurBmpLen = nStrideLen * (int)m_nHeight;
                        m_pcCurBmp = Marshal.AllocHGlobal(m_nCurBmpLen);
                        m_pcCurBmpTmp = Marshal.AllocHGlobal(m_nCurBmpLen);
                        m_pcCurBmpTmp1 = Marshal.AllocHGlobal(m_nCurBmpLen);
                    }
                }
                // Source rows are packed at exactly m_nWidth bytes, while destination rows use
                // nStrideLen, so rows are copied one at a time. With width 1281, row 2 is read
                // from offset 2562 and written at offset 2568.
                for (int y = 0; y < m_nHeight; ++y) memcpy(m_pcCurBmpTmp + y * nStrideLen, pData + y * (int)m_nWidth, m_nWidth);
            }
            else if (MyCamera.MvGvspPixelType.PixelType_Gvsp_Mono10 == pFrameInfo.enPixelType ||
                     MyCamera.MvGvspPixelType.PixelType_Gvsp_Mono12 == pFrameInfo.enPixelType||
                     MyCamera.MvGvspPixelType.PixelType_Gvsp_Mono16 == pFrameInfo.enPixelType)
            {
                // Mono10, Mono12 and Mono16 all end up in a 16-bit grayscale bitmap with two bytes
                // per pixel.
                m_pcCurFmt = System.Drawing.Imaging.PixelFormat.Format16bppGrayScale;
                // Same rounding at 2 bytes per pixel: width 1281 gives 2562 bytes, padded to 2564.
                int nStrideLen = ((int)m_nWidth * 2 + 3 >> 2) << 2;
                if(nStrideLen* m_nHeight > m_nCurBmpLen)
                {
                    lock (m_pcLockerForBmp)
                    {
                        if (m_pcCurBmp != IntPtr.Zero)
                        {
                            Marshal.FreeHGlobal(m_pcCurBmp);
                            Marshal.FreeHGlobal(m_pcCurBmpTmp);
                            Marshal.FreeHGlobal(m_pcCurBmpTmp1);
                        }
                        m_nCurBmpLen = nStrideLen * (int)m_nHeight;
                        m_pcCurBmp = Marshal.AllocHGlobal(m_nCurBmpLen);
                        m_pcCurBmpTmp = Marshal.AllocHGlobal(m_nCurBmpLen);
                        m_pcCurBmpTmp1 = Marshal.AllocHGlobal(m_nCurBmpLen);
                    }
                }
                // Source rows are 2 × m_nWidth bytes apart; otherwise the row copy works as in the
                // Mono8 branch.
                for (int y = 0; y < m_nHeight; ++y) memcpy(m_pcCurBmpTmp + y * nStrideLen, pData + y * (int)m_nWidth * 2, m_nWidth * 2);
                // Mono10 and Mono12 data are handed in place to Gray10_To_Gray16 or
                // Gray12_To_Gray16 with the padded stride; Mono16 stays as copied.
                if (MyCamera.MvGvspPixelType.PixelType_Gvsp_Mono10 == pFrameInfo.enPixelType)
                {
                    PictureFormatTransform.Instance.Gray10_To_Gray16(m_pcCurBmpTmp, nStrideLen, (int)m_nWidth, (int)m_nHeight);
                }
                else if (MyCamera.MvGvspPixelType.PixelType_Gvsp_Mono12 == pFrameInfo.enPixelType)
                {
                    PictureFormatTransform.Instance.Gray12_To_Gray16(m_pcCurBmpTmp, nStrideLen, (int)m_nWidth, (int)m_nHeight);
                }
            }
            else if (MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerBG10 == pFrameInfo.enPixelType ||
                    MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerBG12 == pFrameInfo.enPixelType ||
                    MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerBG16 == pFrameInfo.enPixelType ||
                    MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGB10 == pFrameInfo.enPixelType ||
                    MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGB12 == pFrameInfo.enPixelType ||
                    MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGB16 == pFrameInfo.enPixelType ||
                    MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGR10 == pFrameInfo.enPixelType ||
                    MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGR12 == pFrameInfo.enPixelType ||
                    MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGR16 == pFrameInfo.enPixelType ||
                    MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerRG10 == pFrameInfo.enPixelType ||
                    MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerRG12 == pFrameInfo.enPixelType ||
                    MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerRG16 == pFrameInfo.enPixelType)
            {
                // The 10-, 12- and 16-bit Bayer formats are not demosaiced here. The raw mosaic is
                // stored as a 16-bit grayscale image, with the same stride rule and the same
                // per-depth conversion calls as the Mono formats.
                m_pcCurFmt = System.Drawing.Imaging.PixelFormat.Format16bppGrayScale;
                int nStrideLen = ((int)m_nWidth * 2 + 3 >> 2) << 2;
                if (nStrideLen * m_nHeight > m_nCurBmpLen)
                {
                    lock (m_pcLockerForBmp)
                    {
                        if (m_pcCurBmp != IntPtr.Zero)
                        {
                            Marshal.FreeHGlobal(m_pcCurBmp);
                            Marshal.FreeHGlobal(m_pcCurBmpTmp);
                            Marshal.FreeHGlobal(m_pcCurBmpTmp1);
                        }
                        m_nCurBmpLen = nStrideLen * (int)m_nHeight;
                        m_pcCurBmp = Marshal.AllocHGlobal(m_nCurBmpLen);
                        m_pcCurBmpTmp = Marshal.AllocHGlobal(m_nCurBmpLen);
                        m_pcCurBmpTmp1 = Marshal.AllocHGlobal(m_nCurBmpLen);
                    }
                }
                for (int y = 0; y < m_nHeight; ++y) memcpy(m_pcCurBmpTmp + y * nStrideLen, pData + y * (int)m_nWidth * 2, m_nWidth * 2);
                // Only the bit depth matters here, not the pattern order: 10-bit selects
                // Gray10_To_Gray16, 12-bit selects Gray12_To_Gray16, and the 16-bit variants stay
                // as copied.
                if (MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerBG10 == pFrameInfo.enPixelType ||
                    MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGB10 == pFrameInfo.enPixelType ||
                    MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGR10 == pFrameInfo.enPixelType ||
                    MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerRG10 == pFrameInfo.enPixelType )
                {
                    PictureFormatTransform.Instance.Gray10_To_Gray16(m_pcCurBmpTmp, nStrideLen, (int)m_nWidth, (int)m_nHeight);
                }
                else if (MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerBG12 == pFrameInfo.enPixelType ||
                         MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGB12 == pFrameInfo.enPixelType ||
                         MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGR12 == pFrameInfo.enPixelType ||
                         MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerRG12 == pFrameInfo.enPixelType )
                {
                    PictureFormatTransform.Instance.Gray12_To_Gray16(m_pcCurBmpTmp, nStrideLen, (int)m_nWidth, (int)m_nHeight);
                }
            }
            else
            {
                // Any other pixel type is produced as 24-bit RGB at three bytes per pixel: width
                // 1281 gives 3843 bytes per row, padded to 3844.
                m_pcCurFmt = System.Drawing.Imaging.PixelFormat.Format24bppRgb;
                int nStrideLen = ((int)m_nWidth * 3 + 3 >> 2) << 2;
                if (nStrideLen * m_nHeight > m_nCurBmpLen)
                {
                    lock (m_pcLockerForBmp)
                    {
                        if (m_pcCurBmp != IntPtr.Zero)
                        {
                            Marshal.FreeHGlobal(m_pcCurBmp);
                            Marshal.FreeHGlobal(m_pcCurBmpTmp);
                            Marshal.FreeHGlobal(m_pcCurBmpTmp1);
                        }
                        m_nCurBmpLen = nStrideLen * (int)m_nHeight;
                        m_pcCurBmp = Marshal.AllocHGlobal(m_nCurBmpLen);
                        m_pcCurBmpTmp = Marshal.AllocHGlobal(m_nCurBmpLen);
                        m_pcCurBmpTmp1 = Marshal.AllocHGlobal(m_nCurBmpLen);
                    }
                }
                // Each case fills m_pcCurBmpTmp for a Format24bppRgb bitmap. The default case
                // returns before the swap, so the previous frame stays current and no event is
                // set.
                switch (pFrameInfo.enPixelType)
                {
                    // Format24bppRgb keeps each pixel in memory as blue, green, red. RGB8 rows are
                    // therefore copied and then passed to Exg_RB with the frame size, while BGR8
                    // rows already match and are copied unchanged.
                    case MyCamera.MvGvspPixelType.PixelType_Gvsp_RGB8_Packed:
                        for (int y = 0; y < m_nHeight; ++y) memcpy(m_pcCurBmpTmp + y * nStrideLen, pData + y * (int)m_nWidth * 3, m_nWidth * 3);
                        PictureFormatTransform.Instance.Exg_RB(m_pcCurBmpTmp, (int)m_nWidth, (int)m_nHeight);
                        break;
                    case MyCamera.MvGvspPixelType.PixelType_Gvsp_BGR8_Packed:
                        for (int y = 0; y < m_nHeight; ++y) memcpy(m_pcCurBmpTmp + y * nStrideLen, pData + y * (int)m_nWidth * 3, m_nWidth * 3);
                        break;
                    // 8-bit Bayer data is converted straight from pData into m_pcCurBmpTmp by
                    // BayerToColor24. The call gets the pattern of the camera format, a source
                    // pitch of m_nWidth bytes, the padded destination stride and the three
                    // Params.m_afGamma values; the last three arguments are fixed at 1.0f.
                    case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGR8:
                        {
                            PictureFormatTransform.Instance.BayerToColor24(
                                PictureFormatTransform.BayerType.GRBG,
                                false,
                                pData,
                                (int)m_nWidth,
                                m_pcCurBmpTmp,
                                nStrideLen,
                                (int)m_nWidth,
                                (int)m_nHeight,
                                Params.m_afGamma[0],
                                Params.m_afGamma[1],
                                Params.m_afGamma[2],
                                1.0f,
                                1.0f,
                                1.0f);
                        }
                        break;
                    // Same call as for BayerGR8, with the GBRG pattern.
                    case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGB8:
                        {
                            PictureFormatTransform.Instance.BayerToColor24(
                                PictureFormatTransform.BayerType.GBRG,
                                false,
                                pData,
                                (int)m_nWidth,
                                m_pcCurBmpTmp,
                                nStrideLen,
                                (int)m_nWidth,
                                (int)m_nHeight,
                                Params.m_afGamma[0],
                                Params.m_afGamma[1],
                                Params.m_afGamma[2],
                                1.0f,
                                1.0f,
                                1.0f);
                        }
                        break;
                    // Same call as for BayerGR8, with the RGGB pattern.
                    case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerRG8:
                        {
                            PictureFormatTransform.Instance.BayerToColor24(
                                PictureFormatTransform.BayerType.RGGB,
                                false,
                                pData,
                                (int)m_nWidth,
                                m_pcCurBmpTmp,
                                nStrideLen,
                                (int)m_nWidth,
                                (int)m_nHeight,
                                Params.m_afGamma[0],
                                Params.m_afGamma[1],
                                Params.m_afGamma[2],
                                1.0f,
                                1.0f,
                                1.0f);
                        }
                        break;
                    // Same call as for BayerGR8, with the BGGR pattern.
                    case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerBG8:
                        {
                            PictureFormatTransform.Instance.BayerToColor24(
                                PictureFormatTransform.BayerType.BGGR,
                                false,
                                pData,
                                (int)m_nWidth,
                                m_pcCurBmpTmp,
                                nStrideLen,
                                (int)m_nWidth,
                                (int)m_nHeight,
                                Params.m_afGamma[0],
                                Params.m_afGamma[1],
                                Params.m_afGamma[2],
                                1.0f,
                                1.0f,
                                1.0f);
                        }
                        break;
                    // YUYV-packed frames are converted by YUV422Packed_To_DIB, which receives only
                    // the width and height and no stride argument.
                    case MyCamera.MvGvspPixelType.PixelType_Gvsp_YUV422_YUYV_Packed:
                        PictureFormatTransform.Instance.YUV422Packed_To_DIB(
                            PictureFormatTransform.YUV422_Type.YUYV,
                            pData,
                            m_pcCurBmpTmp,
                            (int)m_nWidth,
                            (int)m_nHeight);
                        break;
                    // Unsupported types set LastError and return before the swap, so m_pcCurBmp
                    // keeps the previous frame and m_pcImgEvent is not set.
                    default:
                        LastError = languageManager.GetValueOrDefault("HikVisionCam.ErrFormat", "不支持的像素格式.");
                        return;
                }
            }
            // The freshly written buffer becomes m_pcCurBmp, and the old m_pcCurBmp becomes the
            // next write target. Since fetchImageExt swaps m_pcCurBmp with m_pcCurBmpTmp1, the
            // three distinct pointers only permute, and the buffer fetchImageExt copies from is
            // never the one the callback is filling.
            lock (m_pcLockerForBmp)
            {
                IntPtr TmpBmp = m_pcCurBmpTmp;
                m_pcCurBmpTmp = m_pcCurBmp;
                m_pcCurBmp = TmpBmp;
            }
            // Signaled only after the swap, so a waiting fetchImageExt finds the new frame in
            // m_pcCurBmp.
            m_pcImgEvent.Set();
        }
        /// <summary>
        /// Does nothing and reports success when not initialized. Resetting the event after
        /// StopGrabbing keeps a frame signaled before the stop from satisfying the first fetch
        /// after a restart.
        /// </summary>
        protected override bool stopEx()
        {
            if (!Inited) return true;
            try
            {
                m_pcDev.MV_CC_StopGrabbing_NET();
                m_pcImgEvent.Reset();
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
            }
            return true;
        }
        /// <summary>
        /// Finds the GigE camera whose serial number is m_strID, opens a temporary handle to it and
        /// sends a forced IP address. It returns true only when both the handle creation and
        /// ForceIp succeed.
        /// </summary>
        public override bool GigeForceIP(string strAddress, string strSubNet, string strDefaultGateWay)
        {
            var ipAddr = System.Net.IPAddress.Parse(strAddress);
            var uAddr = (uint)((ulong)System.Net.IPAddress.NetworkToHostOrder(ipAddr.Address) >> 32);
            MyCamera.MV_CC_DEVICE_INFO_LIST stDevInfoList = new MyCamera.MV_CC_DEVICE_INFO_LIST();
            // USB devices are enumerated too, but only GigE entries are examined, and false is
            // returned when none matches.
            if (MyCamera.MV_OK == MyCamera.MV_CC_EnumDevices_NET((uint)MyCamera.MV_GIGE_DEVICE | (uint)MyCamera.MV_USB_DEVICE, ref stDevInfoList))
            {
                for (int i = 0; i < stDevInfoList.nDeviceNum; i++)
                {
                    MyCamera.MV_CC_DEVICE_INFO device = (MyCamera.MV_CC_DEVICE_INFO)Marshal.PtrToStructure(stDevInfoList.pDeviceInfo[i], typeof(MyCamera.MV_CC_DEVICE_INFO));
                    if(device.nTLayerType == MyCamera.MV_GIGE_DEVICE)
                    {
                        IntPtr buffer = Marshal.UnsafeAddrOfPinnedArrayElement(device.SpecialInfo.stGigEInfo, 0);
                        MyCamera.MV_GIGE_DEVICE_INFO gigeInfo = (MyCamera.MV_GIGE_DEVICE_INFO)Marshal.PtrToStructure(buffer, typeof(MyCamera.MV_GIGE_DEVICE_INFO));
                        if (m_strID.CompareTo(gigeInfo.chSerialNumber) == 0)
                        {
                            bool bRes = false;
                            // The handle lives on m_pcDev only for the ForceIp call and is
                            // destroyed right after, whether or not ForceIp succeeded.
                            if (MyCamera.MV_OK == m_pcDev.MV_CC_CreateDevice_NET(ref device))
                            {
                                if(MyCamera.MV_OK == m_pcDev.MV_GIGE_ForceIp_NET(uAddr))
                                {
                                    bRes = true;
                                }
                                m_pcDev.MV_CC_DestroyDevice_NET();
                            }
                            return bRes;
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Reports the current IP, subnet mask and default gateway of the GigE camera with serial
        /// m_strID as dotted strings. When no such GigE device is enumerated, all three are empty
        /// and the result is false.
        /// </summary>
        public override bool GigeNetInfo(out string strAddress, out string strSubNet, out string strDefaultGateWay)
        {
            strAddress = "";
            strSubNet = "";
            strDefaultGateWay = "";
            MyCamera.MV_CC_DEVICE_INFO_LIST stDevInfoList = new MyCamera.MV_CC_DEVICE_INFO_LIST();
            if (MyCamera.MV_OK == MyCamera.MV_CC_EnumDevices_NET((uint)MyCamera.MV_GIGE_DEVICE | (uint)MyCamera.MV_USB_DEVICE, ref stDevInfoList))
            {
                for (int i = 0; i < stDevInfoList.nDeviceNum; i++)
                {
                    MyCamera.MV_CC_DEVICE_INFO device = (MyCamera.MV_CC_DEVICE_INFO)Marshal.PtrToStructure(stDevInfoList.pDeviceInfo[i], typeof(MyCamera.MV_CC_DEVICE_INFO));
                    if (device.nTLayerType == MyCamera.MV_GIGE_DEVICE)
                    {
                        IntPtr buffer = Marshal.UnsafeAddrOfPinnedArrayElement(device.SpecialInfo.stGigEInfo, 0);
                        MyCamera.MV_GIGE_DEVICE_INFO gigeInfo = (MyCamera.MV_GIGE_DEVICE_INFO)Marshal.PtrToStructure(buffer, typeof(MyCamera.MV_GIGE_DEVICE_INFO));
                        if (m_strID.CompareTo(gigeInfo.chSerialNumber) == 0)
                        {
                            var ip = new System.Net.IPAddress((uint)System.Net.IPAddress.HostToNetworkOrder((int)gigeInfo.nCurrentIp));
                            strAddress = ip.ToString();
                            ip = new System.Net.IPAddress((uint)System.Net.IPAddress.HostToNetworkOrder((int)gigeInfo.nCurrentSubNetMask));
                            strSubNet = ip.ToString();
                            ip = new System.Net.IPAddress((uint)System.Net.IPAddress.HostToNetworkOrder((int)gigeInfo.nDefultGateWay));
                            strDefaultGateWay = ip.ToString();
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Tears the camera down through uninit when a connection loss is reported to this handler.
        /// </summary>
        void OnConnectLoss(Object sender, EventArgs e)
        {
            uninit();
        }
        /// <summary>
        /// Only works while started. The event is reset before the software trigger, so the next
        /// fetchImageExt waits for a frame produced after this trigger; the method returns true
        /// only when the TriggerSoftware command succeeds.
        /// </summary>
        public override bool trigger()
        {
            if (!Started)
                return false;
            try
            {
                m_pcImgEvent.Reset();
                if (MyCamera.MV_OK == m_pcDev.MV_CC_SetCommandValue_NET("TriggerSoftware"))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
            }
            return false;
        }
        /// <summary>
        /// Waits up to nFetchTimeOutMS for the callback's signal, then copies the newest frame into
        /// pcBmp, reusing pcBmp when its size and format still match and replacing it otherwise. It
        /// then applies the configured flips, increments nFrameIndex and stores the grab time in
        /// Tag. On timeout it returns false with LastError set and leaves pcBmp and nFrameIndex
        /// untouched.
        /// </summary>
        protected override bool fetchImageExt(ref Bitmap pcBmp, ref uint nFrameIndex, uint nFetchTimeOutMS)
        {
            // A zero width or height means no usable size was read from the device, so the method
            // fails before waiting.
            if (m_nWidth <= 0 || m_nHeight == 0)
            {
                LastError = languageManager.GetValueOrDefault("HikVisionCam.ErrNo0", "相机分辨率不能为0");
                return false;
            }
            bool bRes = true;
            // The cast turns a timeout above int.MaxValue, such as uint.MaxValue, into -1, which
            // WaitOne treats as an infinite wait. Because the event auto-resets, each Set releases
            // one fetch.
            if (m_pcImgEvent.WaitOne((int)nFetchTimeOutMS))
            {
                if (pcBmp != null)
                {
                    // A caller's Bitmap is kept only if it matches the current frame size and
                    // m_pcCurFmt; otherwise it is disposed and replaced, so the ref argument may
                    // come back as a different object.
                    if (!(pcBmp.Width == m_nWidth && pcBmp.Height == m_nHeight) || !(pcBmp.PixelFormat == m_pcCurFmt))
                    {
                        pcBmp.Dispose();
                        pcBmp = null;
                    }
                }
                if(pcBmp == null)
                {
                    pcBmp = new Bitmap((int)m_nWidth, (int)m_nHeight, m_pcCurFmt);
                    // An 8bpp indexed bitmap needs a palette that maps each index i to gray
                    // (i,i,i). Palette returns a copy, so the edited copy has to be assigned back.
                    if (pcBmp.PixelFormat == System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
                    {
                        var pal = pcBmp.Palette;
                        for (int i = 0; i < pal.Entries.Length; ++i)
                        {
                            pal.Entries[i] = Color.FromArgb(i, i, i);
                        }
                        pcBmp.Palette = pal;
                    }
                }
                // The bitmap's Stride equals nStrideLen for the same width and format, because
                // both round rows up to 4 bytes, so Stride × Height bytes match the buffer the
                // callback laid out: width 1281 at 8bpp and height 1024 gives 1284 × 1024 =
                // 1314816 bytes.
                var bmpData = pcBmp.LockBits(new Rectangle(0, 0, pcBmp.Width, pcBmp.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, pcBmp.PixelFormat);
                // Swap under the same lock as the grab callback. m_pcCurBmpTmp1 then holds the
                // newest frame, while the callback keeps writing only into m_pcCurBmpTmp. The copy
                // stays under the lock too, as the callback frees and reallocates all three
                // buffers under it.
                lock (m_pcLockerForBmp)
                {
                    var tempPtr = m_pcCurBmp;
                    m_pcCurBmp = m_pcCurBmpTmp1;
                    m_pcCurBmpTmp1 = tempPtr;
                    memcpy(bmpData.Scan0, m_pcCurBmpTmp1, (uint)(bmpData.Stride * bmpData.Height));
                }
                pcBmp.UnlockBits(bmpData);
                // Flipping is done on the managed Bitmap after UnlockBits. FlipBmp takes pcBmp by
                // ref and may therefore replace it.
                if(Params.m_bFlipH || Params.m_bFlipV)
                {
                    PictureFormatTransform.Instance.FlipBmp(ref pcBmp, Params.m_bFlipH, Params.m_bFlipV);
                }
                // nFrameIndex only grows for delivered frames. Tag gets m_GrabTime as a boxed
                // DateTime.
                ++nFrameIndex;
                pcBmp.Tag = m_GrabTime;
            }
            else
            {
                LastError = languageManager.GetValueOrDefault("HikVisionCam.ErrOver", "取图超时");
                bRes = false;
            }
            return bRes;
        }
        /// <summary>
        /// Persists the current Params text under this camera's ID; nothing is read from the device
        /// first.
        /// </summary>
        public override void saveSetting()
        {
            Definer.StaticDefine.setCameraSetting(m_strID, Params.toString()); 
        }
        /// <summary>
        /// Opens the settings dialog on a running camera, initializing and starting it temporarily
        /// if needed, and shows LastError and gives up if either step fails. OK persists Params;
        /// cancel restores the backed-up fields and writes them to the device with storeParam.
        /// Afterwards the previous running state is restored and m_bRectify is refreshed.
        /// </summary>
        public override void showConfigWindow()
        {
            var currState = Started;
            if (!currState)
            {
                init();
                if (!Inited)
                {
                    MessageBox.Show(LastError);
                    return;
                }
                start();
                if(!Started)
                {
                    MessageBox.Show(LastError);
                    uninit();
                    return;
                }
            }
            // Each listed field is copied by value, including the three gamma and three
            // white-balance entries one by one, so edits the dialog makes to the Params arrays do
            // not reach the backup.
            var paramsBackup = new CameraParams();
            paramsBackup.m_afGamma[0] = Params.m_afGamma[0];
            paramsBackup.m_afGamma[1] = Params.m_afGamma[1];
            paramsBackup.m_afGamma[2] = Params.m_afGamma[2];
            paramsBackup.m_afWhiteBalance[0] = Params.m_afWhiteBalance[0];
            paramsBackup.m_afWhiteBalance[1] = Params.m_afWhiteBalance[1];
            paramsBackup.m_afWhiteBalance[2] = Params.m_afWhiteBalance[2];
            paramsBackup.m_bTrigger = Params.m_bTrigger;
            paramsBackup.m_nExposureUs = Params.m_nExposureUs;
            paramsBackup.m_fGain = Params.m_fGain;
            paramsBackup.m_fBlackLevel = Params.m_fBlackLevel;
            paramsBackup.m_nTriggerDelayUs = Params.m_nTriggerDelayUs;
            paramsBackup.m_strPixFmt = Params.m_strPixFmt;
            paramsBackup.m_strTriggerSource = Params.m_strTriggerSource;
            paramsBackup.m_strWhiteBalanceAuto = Params.m_strWhiteBalanceAuto;
            paramsBackup.m_nBinningHer = Params.m_nBinningHer;
            paramsBackup.m_nBinningVer = Params.m_nBinningVer;

            // frmConfig receives this instance. On OK the Params text is saved; on any other
            // dialog result the backup is restored and storeParam writes it back to the device.
            var frm = new frmConfig(this);
            if (frm.ShowDialog() == DialogResult.OK)
            {
                Definer.StaticDefine.setCameraSetting(m_strID, Params.toString());
            }
            else
            {
                Params.m_afGamma[0] = paramsBackup.m_afGamma[0];
                Params.m_afGamma[1] = paramsBackup.m_afGamma[1];
                Params.m_afGamma[2] = paramsBackup.m_afGamma[2];
                Params.m_afWhiteBalance[0] = paramsBackup.m_afWhiteBalance[0];
                Params.m_afWhiteBalance[1] = paramsBackup.m_afWhiteBalance[1];
                Params.m_afWhiteBalance[2] = paramsBackup.m_afWhiteBalance[2];
                Params.m_bTrigger = paramsBackup.m_bTrigger;
                Params.m_nExposureUs = paramsBackup.m_nExposureUs;
                Params.m_fGain = paramsBackup.m_fGain;
                Params.m_fBlackLevel = paramsBackup.m_fBlackLevel;
                Params.m_nTriggerDelayUs = paramsBackup.m_nTriggerDelayUs;
                Params.m_strPixFmt = paramsBackup.m_strPixFmt;
                Params.m_strTriggerSource = paramsBackup.m_strTriggerSource;
                Params.m_strWhiteBalanceAuto = paramsBackup.m_strWhiteBalanceAuto;
                Params.m_nBinningHer = paramsBackup.m_nBinningHer;
                Params.m_nBinningVer = paramsBackup.m_nBinningVer;
                storeParam();
            }
            // A camera that was running before is started again; one that was started only for the
            // dialog is stopped and uninitialized.
            if(currState)
            {
                start();
            }
            else
            {
                stop(); 
                uninit();
            }
            // m_bRectify follows whether the Rectify instance for this camera's numeric ID holds a
            // rectify string.
            if (Rectify.Rectify.getInstance(string2int(ID)).HaveRectifyString)
                m_bRectify = true;
            else
                m_bRectify = false;
        }
        /// <summary>
        /// Lists the pixel formats the device reports, using the same names that storeParam and
        /// loadParam translate. Values without a name here are skipped, and a failed read gives an
        /// empty array. A new format has to be added to these three switches and handled in
        /// OnImageGrabbed.
        /// </summary>
        public override string[] getFormatSupported()
        {
            if (null == m_pcDev) return new string[0];
            List<string> lstFmt = new List<string>();
            MyCamera.MVCC_ENUMVALUE stEnumValue = new MyCamera.MVCC_ENUMVALUE();
            if(MyCamera.MV_OK == m_pcDev.MV_CC_GetEnumValue_NET("PixelFormat", ref stEnumValue))
            {
                for(int i = 0; i < stEnumValue.nSupportedNum;++i)
                {
                    // The supported values are unsigned, so each one is cast through int to
                    // compare it against MvGvspPixelType.
                    switch((MyCamera.MvGvspPixelType)(int)stEnumValue.nSupportValue[i])
                    {
                        case MyCamera.MvGvspPixelType.PixelType_Gvsp_Mono8:
                            lstFmt.Add("Mono8");
                            break;
                        case MyCamera.MvGvspPixelType.PixelType_Gvsp_Mono10:
                            lstFmt.Add("Mono10");
                            break;
                        case MyCamera.MvGvspPixelType.PixelType_Gvsp_Mono12:
                            lstFmt.Add("Mono12");
                            break;
                        case MyCamera.MvGvspPixelType.PixelType_Gvsp_Mono16:
                            lstFmt.Add("Mono16");
                            break;
                        case MyCamera.MvGvspPixelType.PixelType_Gvsp_RGB8_Packed:
                            lstFmt.Add("RGB8Packed");
                            break;
                        case MyCamera.MvGvspPixelType.PixelType_Gvsp_BGR8_Packed:
                            lstFmt.Add("BGR8Packed");
                            break;
                        case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGR8:
                            lstFmt.Add("BayerGR8");
                            break;
                        case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGB8:
                            lstFmt.Add("BayerGB8");
                            break;
                        case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerRG8:
                            lstFmt.Add("BayerRG8");
                            break;
                        case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerBG8:
                            lstFmt.Add("BayerBG8");
                            break;
                        case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerBG10:
                            lstFmt.Add("BayerBG10");
                            break;
                        case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerBG12:
                            lstFmt.Add("BayerBG12");
                            break;
                        case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerBG16:
                            lstFmt.Add("BayerBG16");
                            break;
                        case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGB10:
                            lstFmt.Add("BayerGB10");
                            break;
                        case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGB12:
                            lstFmt.Add("BayerGB12");
                            break;
                        case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGB16:
                            lstFmt.Add("BayerGB16");
                            break;
                        case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGR10:
                            lstFmt.Add("BayerGR10");
                            break;
                        case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGR12:
                            lstFmt.Add("BayerGR12");
                            break;
                        case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGR16:
                            lstFmt.Add("BayerGR16");
                            break;
                        case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerRG10:
                            lstFmt.Add("BayerRG10");
                            break;
                        case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerRG12:
                            lstFmt.Add("BayerRG12");
                            break;
                        case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerRG16:
                            lstFmt.Add("BayerRG16");
                            break;
                        case MyCamera.MvGvspPixelType.PixelType_Gvsp_YUV422_YUYV_Packed:
                            lstFmt.Add("YUV422_8");
                            break;
                    }
                }
            }
            return lstFmt.ToArray();
        }
        /// <summary>
        /// Maps TriggerSource codes 0 to 3 to Line0 to Line3 and code 7 to Software, the same codes
        /// storeParam writes and loadParam reads; other codes are left out.
        /// </summary>
        public override string[] getTriggerSourceSupported()
        {
            if (null == m_pcDev) return new string[0];
            List<string> lstFmt = new List<string>();
            MyCamera.MVCC_ENUMVALUE stEnumValue = new MyCamera.MVCC_ENUMVALUE();
            if (MyCamera.MV_OK == m_pcDev.MV_CC_GetEnumValue_NET("TriggerSource", ref stEnumValue))
            {
                for (int i = 0; i < stEnumValue.nSupportedNum; ++i)
                {
                    switch (stEnumValue.nSupportValue[i])
                    {
                        case 0:
                            lstFmt.Add("Line0");
                            break;
                        case 1:
                            lstFmt.Add("Line1");
                            break;
                        case 2:
                            lstFmt.Add("Line2");
                            break;
                        case 3:
                            lstFmt.Add("Line3");
                            break;
                        case 7:
                            lstFmt.Add("Software");
                            break;
                    }
                }
            }
            return lstFmt.ToArray();
        }
        /// <summary>
        /// Maps BalanceWhiteAuto codes 0, 1 and 2 to Off, Continuous and Once, matching storeParam
        /// and loadParam; other codes are left out.
        /// </summary>
        public override string[] getWhiteBalanceModeSupported()
        {
            if (null == m_pcDev) return new string[0];
            List<string> lstFmt = new List<string>();
            MyCamera.MVCC_ENUMVALUE stEnumValue = new MyCamera.MVCC_ENUMVALUE();
            if (MyCamera.MV_OK == m_pcDev.MV_CC_GetEnumValue_NET("BalanceWhiteAuto", ref stEnumValue))
            {
                for (int i = 0; i < stEnumValue.nSupportedNum; ++i)
                {
                    switch (stEnumValue.nSupportValue[i])
                    {
                        case 0:
                            lstFmt.Add("Off");
                            break;
                        case 1:
                            lstFmt.Add("Continuous");
                            break;
                        case 2:
                            lstFmt.Add("Once");
                            break;
                    }
                }
            }
            return lstFmt.ToArray();
        }

        /// <summary>
        /// Pushes Params to the device through storeParam, which ends by reading everything back
        /// with loadParam.
        /// </summary>
        public override void updateCameraSetting()
        {
            storeParam();
        }
        /// <summary>
        /// The GPIO methods report success without touching the device; getGPIOInput and
        /// getGPIOOutput leave bTrue unchanged.
        /// </summary>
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
        /// Reads the device's current settings into Params and updates m_nWidth and m_nHeight from
        /// the ROI size. Each feature is read on its own, so a failed read or an unmapped value
        /// leaves the matching Params field as it was.
        /// </summary>
        public void loadParam()
        {
            MyCamera.MVCC_STRINGVALUE stStringValue = new MyCamera.MVCC_STRINGVALUE();
            MyCamera.MVCC_INTVALUE stIntValue = new MyCamera.MVCC_INTVALUE();
            MyCamera.MVCC_FLOATVALUE stFloatValue = new MyCamera.MVCC_FLOATVALUE();
            MyCamera.MVCC_ENUMVALUE stEnumValue = new MyCamera.MVCC_ENUMVALUE();
            //PixelFormat
            if (MyCamera.MV_OK == m_pcDev.MV_CC_GetEnumValue_NET("PixelFormat", ref stEnumValue))
            {
                // The names written here are the ones getFormatSupported lists and storeParam maps
                // back to pixel types.
                switch ((MyCamera.MvGvspPixelType)(int)stEnumValue.nCurValue)
                {
                    case MyCamera.MvGvspPixelType.PixelType_Gvsp_Mono8:
                        Params.m_strPixFmt = "Mono8";
                        break;
                    case MyCamera.MvGvspPixelType.PixelType_Gvsp_Mono10:
                        Params.m_strPixFmt = "Mono10";
                        break;
                    case MyCamera.MvGvspPixelType.PixelType_Gvsp_Mono12:
                        Params.m_strPixFmt = "Mono12";
                        break;
                    case MyCamera.MvGvspPixelType.PixelType_Gvsp_Mono16:
                        Params.m_strPixFmt = "Mono16";
                        break;
                    case MyCamera.MvGvspPixelType.PixelType_Gvsp_RGB8_Packed:
                        Params.m_strPixFmt = "RGB8Packed";
                        break;
                    case MyCamera.MvGvspPixelType.PixelType_Gvsp_BGR8_Packed:
                        Params.m_strPixFmt = "BGR8Packed";
                        break;
                    case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerBG8:
                        Params.m_strPixFmt = "BayerBG8";
                        break;
                    case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerBG10:
                        Params.m_strPixFmt = "BayerBG10";
                        break;
                    case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerBG12:
                        Params.m_strPixFmt = "BayerBG12";
                        break;
                    case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerBG16:
                        Params.m_strPixFmt = "BayerBG16";
                        break;
                    case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGB8:
                        Params.m_strPixFmt = "BayerGB8";
                        break;
                    case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGB10:
                        Params.m_strPixFmt = "BayerGB10";
                        break;
                    case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGB12:
                        Params.m_strPixFmt = "BayerGB12";
                        break;
                    case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGB16:
                        Params.m_strPixFmt = "BayerGB16";
                        break;
                    case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGR8:
                        Params.m_strPixFmt = "BayerGR8";
                        break;
                    case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGR10:
                        Params.m_strPixFmt = "BayerGR10";
                        break;
                    case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGR12:
                        Params.m_strPixFmt = "BayerGR12";
                        break;
                    case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGR16:
                        Params.m_strPixFmt = "BayerGR16";
                        break;
                    case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerRG8:
                        Params.m_strPixFmt = "BayerRG8";
                        break;
                    case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerRG10:
                        Params.m_strPixFmt = "BayerRG10";
                        break;
                    case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerRG12:
                        Params.m_strPixFmt = "BayerRG12";
                        break;
                    case MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerRG16:
                        Params.m_strPixFmt = "BayerRG16";
                        break;
                    case MyCamera.MvGvspPixelType.PixelType_Gvsp_YUV422_YUYV_Packed:
                        Params.m_strPixFmt = "YUV422_8";
                        break;
                }
            }
            bool bWhiteBalanceAutoOff = false;
            // nCurValue is cleared first, so a failed BalanceWhiteAuto read counts as Off in the
            // checks below and no mode is switched or restored.
            stEnumValue.nCurValue = 0;
            if (MyCamera.MV_OK == m_pcDev.MV_CC_GetEnumValue_NET("BalanceWhiteAuto", ref stEnumValue))
            {
                switch (stEnumValue.nCurValue)
                {
                    case 0:
                        Params.m_strWhiteBalanceAuto = "Off";
                        break;
                    case 1:
                        Params.m_strWhiteBalanceAuto = "Continuous";
                        break;
                    case 2:
                        Params.m_strWhiteBalanceAuto = "Once";
                        break;
                }
                if(stEnumValue.nCurValue == 0)
                {
                    bWhiteBalanceAutoOff = true;
                }
            }
            // An automatic mode is switched off while the three ratios are read, and the original
            // mode is written back afterwards. The restore has to stay before stEnumValue is
            // reused for TriggerMode, which overwrites nCurValue.
            if (stEnumValue.nCurValue != 0)
                m_pcDev.MV_CC_SetEnumValue_NET("BalanceWhiteAuto", 0);
            string[] strColorChannel = { "Red", "Green", "Blue" };

            // Selector values 0, 1 and 2 pick the ratio of each channel in turn, and index i of
            // m_afWhiteBalance holds that channel.
            for(int i = 0; i < 3; ++i)
            {
                if(MyCamera.MV_OK == m_pcDev.MV_CC_SetEnumValue_NET("BalanceRatioSelector", (uint)i))
                {
                    if (MyCamera.MV_OK == m_pcDev.MV_CC_GetIntValue_NET("BalanceRatio", ref stIntValue))
                    {
                        // The integer ratio is scaled into 0..4: with nMin 1, nMax 4095 and a
                        // current value of 2048, (2047 / 4094) × 4 = 2.0, and storeParam applies
                        // the inverse. If nMax equals nMin, the float division gives NaN or
                        // infinity instead of an exception.
                        var uMax = stIntValue.nMax;
                        var uMin = stIntValue.nMin;
                        var uDet = uMax - uMin;
                        var uDetCur = stIntValue.nCurValue - uMin;
                        float fRatio = ((float)uDetCur) / uDet;
                        Params.m_afWhiteBalance[i] = 4 * fRatio;
                    }
                }
            }
            if (stEnumValue.nCurValue != 0)
                m_pcDev.MV_CC_SetEnumValue_NET("BalanceWhiteAuto", stEnumValue.nCurValue);

            //Gamma
            if (MyCamera.MV_OK == m_pcDev.MV_CC_GetFloatValue_NET("Gamma", ref stFloatValue))
            {
                Params.m_afGamma[0] = stFloatValue.fCurValue;
            }

            //Trigger
            if (MyCamera.MV_OK == m_pcDev.MV_CC_GetEnumValue_NET("TriggerMode", ref stEnumValue))
            {
                switch(stEnumValue.nCurValue)
                {
                    case 0:
                        Params.m_bTrigger = false;
                        break;
                    case 1:
                        Params.m_bTrigger = true;
                        break;
                }
            }
            
            if (MyCamera.MV_OK == m_pcDev.MV_CC_GetEnumValue_NET("TriggerSource", ref stEnumValue))
            {
                switch (stEnumValue.nCurValue)
                {
                    case 0:
                        Params.m_strTriggerSource = "Line0";
                        break;
                    case 1:
                        Params.m_strTriggerSource = "Line1";
                        break;
                    case 2:
                        Params.m_strTriggerSource = "Line2";
                        break;
                    case 3:
                        Params.m_strTriggerSource = "Line3";
                        break;
                    case 7:
                        Params.m_strTriggerSource = "Software";
                        break;
                }
            }
            // TriggerDelay and, below, ExposureTime are floats truncated to whole microseconds, so
            // 1500.9 becomes 1500.
            if (MyCamera.MV_OK == m_pcDev.MV_CC_GetFloatValue_NET("TriggerDelay", ref stFloatValue))
            {
                Params.m_nTriggerDelayUs = (int)stFloatValue.fCurValue;
            }

            //Gain
            if (MyCamera.MV_OK == m_pcDev.MV_CC_GetFloatValue_NET("Gain", ref stFloatValue))
            {
                Params.m_fGain = stFloatValue.fCurValue;
            }

            //Black Level
            if (MyCamera.MV_OK == m_pcDev.MV_CC_GetIntValue_NET("BlackLevel", ref stIntValue))
            {
                // Black level is kept as a fraction of the device maximum: 240 with nMax 4095
                // gives about 0.0586, and storeParam multiplies it back and truncates.
                Params.m_fBlackLevel = ((float)stIntValue.nCurValue) / ((float)stIntValue.nMax);
            }

            //ExposureTime
            if (MyCamera.MV_OK == m_pcDev.MV_CC_GetFloatValue_NET("ExposureTime", ref stFloatValue))
            {
                Params.m_nExposureUs = (int)stFloatValue.fCurValue;
            }

            //Binning
            if (MyCamera.MV_OK == m_pcDev.MV_CC_GetEnumValue_NET("BinningHorizontal", ref stEnumValue))
            {
                // Binning factors are stored as the raw enum values read from the device;
                // storeParam writes them back unchanged and skips values of 0 or below.
                Params.m_nBinningHer = (int)stEnumValue.nCurValue;
            }
            if (MyCamera.MV_OK == m_pcDev.MV_CC_GetEnumValue_NET("BinningVertical", ref stEnumValue))
            {
                Params.m_nBinningVer = (int)stEnumValue.nCurValue;
            }

            // The ROI read here is the offset and size the device holds after storeParam. Width
            // and Height also become m_nWidth and m_nHeight, the size OnImageGrabbed checks frames
            // against.
            if (MyCamera.MV_OK == m_pcDev.MV_CC_GetIntValue_NET("OffsetX", ref stIntValue))
            {
                Params.m_pcROI.X = (int)stIntValue.nCurValue;
            }
            if (MyCamera.MV_OK == m_pcDev.MV_CC_GetIntValue_NET("OffsetY", ref stIntValue))
            {
                Params.m_pcROI.Y = (int)stIntValue.nCurValue;
            }
            if (MyCamera.MV_OK == m_pcDev.MV_CC_GetIntValue_NET("Width", ref stIntValue))
            {
                Params.m_pcROI.Width = (int)stIntValue.nCurValue;
                m_nWidth = (uint)Params.m_pcROI.Width;
            }
            if (MyCamera.MV_OK == m_pcDev.MV_CC_GetIntValue_NET("Height", ref stIntValue))
            {
                Params.m_pcROI.Height = (int)stIntValue.nCurValue;
                m_nHeight = (uint)Params.m_pcROI.Height;
            }
        }
        /// <summary>
        /// Writes Params to the device feature by feature, clamping or aligning values where the
        /// device reports limits. It then reads back the final Width and Height and calls loadParam
        /// so Params shows what was accepted. Most write results are not checked, so a rejected
        /// value only shows up through the read-back.
        /// </summary>
        public void storeParam()
        {
            MyCamera.MVCC_FLOATVALUE stFloatValue = new MyCamera.MVCC_FLOATVALUE();
            MyCamera.MVCC_INTVALUE stIntValue = new MyCamera.MVCC_INTVALUE();
            MyCamera.MVCC_ENUMVALUE stEnumValue = new MyCamera.MVCC_ENUMVALUE();

            // Frame-rate limiting is disabled and GainAuto set to 0 before the Gain value from
            // Params is written further down.
            m_pcDev.MV_CC_SetBoolValue_NET("AcquisitionFrameRateEnable", false);
            m_pcDev.MV_CC_SetEnumValue_NET("GainAuto", 0);
            //PixelFormat
            switch (Params.m_strPixFmt)
            {
                // Each name maps to its SDK pixel type. A name matching no case leaves nCurValue
                // at 0 from the new struct, and that 0 is still written to PixelFormat.
                case "Mono8":
                    stEnumValue.nCurValue = (uint)MyCamera.MvGvspPixelType.PixelType_Gvsp_Mono8;
                    break;
                case "Mono10":
                    stEnumValue.nCurValue = (uint)MyCamera.MvGvspPixelType.PixelType_Gvsp_Mono10;
                    break;
                case "Mono12":
                    stEnumValue.nCurValue = (uint)MyCamera.MvGvspPixelType.PixelType_Gvsp_Mono12;
                    break;
                case "Mono16":
                    stEnumValue.nCurValue = (uint)MyCamera.MvGvspPixelType.PixelType_Gvsp_Mono16;
                    break;
                case "RGB8Packed":
                    stEnumValue.nCurValue = (uint)MyCamera.MvGvspPixelType.PixelType_Gvsp_RGB8_Packed;
                    break;
                case "BGR8Packed":
                    stEnumValue.nCurValue = (uint)MyCamera.MvGvspPixelType.PixelType_Gvsp_BGR8_Packed;
                    break;
                case "BayerBG8":
                    stEnumValue.nCurValue = (uint)MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerBG8;
                    break;
                case "BayerBG10":
                    stEnumValue.nCurValue = (uint)MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerBG10;
                    break;
                case "BayerBG12":
                    stEnumValue.nCurValue = (uint)MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerBG12;
                    break;
                case "BayerBG16":
                    stEnumValue.nCurValue = (uint)MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerBG16;
                    break;
                case "BayerGB8":
                    stEnumValue.nCurValue = (uint)MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGB8;
                    break;
                case "BayerGB10":
                    stEnumValue.nCurValue = (uint)MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGB10;
                    break;
                case "BayerGB12":
                    stEnumValue.nCurValue = (uint)MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGB12;
                    break;
                case "BayerGB16":
                    stEnumValue.nCurValue = (uint)MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGB16;
                    break;
                case "BayerGR8":
                    stEnumValue.nCurValue = (uint)MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGR8;
                    break;
                case "BayerGR10":
                    stEnumValue.nCurValue = (uint)MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGR10;
                    break;
                case "BayerGR12":
                    stEnumValue.nCurValue = (uint)MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGR12;
                    break;
                case "BayerGR16":
                    stEnumValue.nCurValue = (uint)MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerGR16;
                    break;
                case "BayerRG8":
                    stEnumValue.nCurValue = (uint)MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerRG8;
                    break;
                case "BayerRG10":
                    stEnumValue.nCurValue = (uint)MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerRG10;
                    break;
                case "BayerRG12":
                    stEnumValue.nCurValue = (uint)MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerRG12;
                    break;
                case "BayerRG16":
                    stEnumValue.nCurValue = (uint)MyCamera.MvGvspPixelType.PixelType_Gvsp_BayerRG16;
                    break;
                case "YUV422_8":
                    stEnumValue.nCurValue = (uint)MyCamera.MvGvspPixelType.PixelType_Gvsp_YUV422_YUYV_Packed;
                    break;
            }
            // The write result is not checked; the loadParam call at the end reads back whichever
            // format the device kept.
            m_pcDev.MV_CC_SetEnumValue_NET("PixelFormat", stEnumValue.nCurValue);

            //WhiteBalance
            if (Params.m_strWhiteBalanceAuto.Length > 0)
            {
                // An empty mode string skips white balance entirely. Manual ratios are written
                // only when the mode was set to Off and the device accepted that write; for
                // Continuous, Once or a rejected write, bDoAcmTurn stays true and the ratios are
                // left to the device.
                bool bDoAcmTurn = true;
                switch (Params.m_strWhiteBalanceAuto)
                {
                    case "Off":
                        stEnumValue.nCurValue = 0;
                        break;
                    case "Continuous":
                        stEnumValue.nCurValue = 1;
                        break;
                    case "Once":
                        stEnumValue.nCurValue = 2;
                        break;
                }
                if(MyCamera.MV_OK == m_pcDev.MV_CC_SetEnumValue_NET("BalanceWhiteAuto", stEnumValue.nCurValue))
                {
                    if(Params.m_strWhiteBalanceAuto.CompareTo("Off") == 0)
                        bDoAcmTurn = false;
                }
                if(!bDoAcmTurn)
                {
                    string[] strColorChannel = { "Red", "Green", "Blue" };
                    for (int i = 0; i < 3; ++i)
                    {
                        if (MyCamera.MV_OK == m_pcDev.MV_CC_SetEnumValue_NET("BalanceRatioSelector", (uint)i))
                        {
                            if (MyCamera.MV_OK == m_pcDev.MV_CC_GetIntValue_NET("BalanceRatio", ref stIntValue))
                            {
                                // Inverse of the loadParam scaling from 0..4 to the device range,
                                // rounded by adding 0.5 before truncation: a ratio of 2.0 with
                                // nMin 1 and nMax 4095 gives 0.5 × 4094 + 1 + 0.5 = 2048.5,
                                // written as 2048.
                                var fRatio = Params.m_afWhiteBalance[i] / 4;
                                var uMax = stIntValue.nMax;
                                var uMin = stIntValue.nMin;
                                var uDet = uMax - uMin;
                                var uNewVal = (uint)(fRatio * uDet + uMin + 0.5);
                                m_pcDev.MV_CC_SetIntValue_NET("BalanceRatio", uNewVal);
                            }
                        }
                    }
                }
            }
            //Gamma
            if (MyCamera.MV_OK == m_pcDev.MV_CC_GetFloatValue_NET("Gamma", ref stFloatValue))
            {
                // Gamma is clamped to the device's [fMin, fMax] before writing, so 5.0 with a
                // maximum of 4.0 is written as 4.0; if Gamma cannot be read, nothing is written.
                var fVal = Params.m_afGamma[0];
                if (fVal < stFloatValue.fMin)
                    fVal = stFloatValue.fMin;
                if (fVal > stFloatValue.fMax)
                    fVal = stFloatValue.fMax;
                m_pcDev.MV_CC_SetFloatValue_NET("Gamma", fVal);
            }
            
            //Trigger
            if (Params.m_bTrigger)
            {
                // Trigger mode 1 is written before the source, and source names map to the codes 0
                // to 3 and 7 used by getTriggerSourceSupported. The delay in whole microseconds is
                // written as a float.
                m_pcDev.MV_CC_SetEnumValue_NET("TriggerMode", 1);
                switch (Params.m_strTriggerSource)
                {
                    case "Line0":
                        stEnumValue.nCurValue = 0;
                        break;
                    case "Line1":
                        stEnumValue.nCurValue = 1;
                        break;
                    case "Line2":
                        stEnumValue.nCurValue = 2;
                        break;
                    case "Line3":
                        stEnumValue.nCurValue = 3;
                        break;
                    case "Software":
                        stEnumValue.nCurValue = 7;
                        break;
                }
                m_pcDev.MV_CC_SetEnumValue_NET("TriggerSource", stEnumValue.nCurValue);
                m_pcDev.MV_CC_SetFloatValue_NET("TriggerDelay", Params.m_nTriggerDelayUs);
            }
            else
            {
                // With triggering off, only TriggerMode is written; the source and delay on the
                // device keep their earlier values.
                m_pcDev.MV_CC_SetEnumValue_NET("TriggerMode", 0);
            }

            //Binning
            if(Params.m_nBinningHer > 0)
            {
                // A binning value of 0 or less counts as unset and is not written.
                m_pcDev.MV_CC_SetEnumValue_NET("BinningHorizontal", (uint)Params.m_nBinningHer);
            }
            if(Params.m_nBinningVer > 0)
            {
                m_pcDev.MV_CC_SetEnumValue_NET("BinningVertical", (uint)Params.m_nBinningVer);
            }

            //Gain
            m_pcDev.MV_CC_SetFloatValue_NET("Gain", Params.m_fGain);

            //BlackLevel
            m_pcDev.MV_CC_SetBoolValue_NET("BlackLevelEnable", true);
            // BlackLevel is enabled first; then the stored fraction is scaled by the device
            // maximum and truncated, so 0.0586 with nMax 4095 gives 239.97, written as 239.
            if (MyCamera.MV_OK == m_pcDev.MV_CC_GetIntValue_NET("BlackLevel", ref stIntValue))
            {
                m_pcDev.MV_CC_SetIntValue_NET("BlackLevel", (uint)(Params.m_fBlackLevel * (float)stIntValue.nMax));
            }

            //ExposureTime
            m_pcDev.MV_CC_SetFloatValue_NET("ExposureTime", (float)Params.m_nExposureUs);

            //FrameRate
            if(MyCamera.MV_OK == m_pcDev.MV_CC_GetFloatValue_NET("AcquisitionFrameRate", ref stFloatValue))
            {
                // The frame rate is set to the largest value the device reports, and
                // ResultingFrameRate is handled the same way.
                m_pcDev.MV_CC_SetFloatValue_NET("AcquisitionFrameRate", stFloatValue.fMax);
            }
            if(MyCamera.MV_OK == m_pcDev.MV_CC_GetFloatValue_NET("ResultingFrameRate", ref stFloatValue))
            {
                m_pcDev.MV_CC_SetFloatValue_NET("ResultingFrameRate", stFloatValue.fMax);
            }

            // An ROI with a width or height of 0 or less selects the full area. The offsets are
            // set to their minimum first, and only after that are Width and Height read and set to
            // their maximum.
            if(Params.m_pcROI.Width <= 0 || Params.m_pcROI.Height <= 0)
            {
                if (MyCamera.MV_OK == m_pcDev.MV_CC_GetIntValue_NET("OffsetX", ref stIntValue))
                {
                    m_pcDev.MV_CC_SetIntValue_NET("OffsetX", stIntValue.nMin);
                }
                if (MyCamera.MV_OK == m_pcDev.MV_CC_GetIntValue_NET("OffsetY", ref stIntValue))
                {
                    m_pcDev.MV_CC_SetIntValue_NET("OffsetY", stIntValue.nMin);
                }
                if (MyCamera.MV_OK == m_pcDev.MV_CC_GetIntValue_NET("Width", ref stIntValue))
                {
                    m_pcDev.MV_CC_SetIntValue_NET("Width", stIntValue.nMax);
                }
                if (MyCamera.MV_OK == m_pcDev.MV_CC_GetIntValue_NET("Height", ref stIntValue))
                {
                    m_pcDev.MV_CC_SetIntValue_NET("Height", stIntValue.nMax);
                }
            }
            else
            {
                // With a stored ROI, the size is written before the offsets, so the limits of each
                // offset are read after the size write. Each value is clamped to [nMin, nMax], and
                // a value inside the range is rounded down to a multiple of nInc, with a step of
                // at least 1: width 1283 with nInc 8 becomes 1280. A clamped value is not aligned
                // further.
                if (MyCamera.MV_OK == m_pcDev.MV_CC_GetIntValue_NET("Width", ref stIntValue))
                {
                    if (Params.m_pcROI.Width < stIntValue.nMin) Params.m_pcROI.Width = (int)stIntValue.nMin;
                    else if (Params.m_pcROI.Width > stIntValue.nMax) Params.m_pcROI.Width = (int)stIntValue.nMax;
                    else
                    {
                        int nStep = (int)stIntValue.nInc;
                        if (nStep < 1) nStep = 1;
                        Params.m_pcROI.Width = Params.m_pcROI.Width / nStep * nStep;
                    }
                    m_pcDev.MV_CC_SetIntValue_NET("Width", (uint)Params.m_pcROI.Width);
                }
                if (MyCamera.MV_OK == m_pcDev.MV_CC_GetIntValue_NET("Height", ref stIntValue))
                {
                    if (Params.m_pcROI.Height < stIntValue.nMin) Params.m_pcROI.Height = (int)stIntValue.nMin;
                    else if (Params.m_pcROI.Height > stIntValue.nMax) Params.m_pcROI.Height = (int)stIntValue.nMax;
                    else
                    {
                        int nStep = (int)stIntValue.nInc;
                        if (nStep < 1) nStep = 1;
                        Params.m_pcROI.Height = Params.m_pcROI.Height / nStep * nStep;
                    }
                    m_pcDev.MV_CC_SetIntValue_NET("Height", (uint)Params.m_pcROI.Height);
                }
                if (MyCamera.MV_OK == m_pcDev.MV_CC_GetIntValue_NET("OffsetX", ref stIntValue))
                {
                    if (Params.m_pcROI.X < stIntValue.nMin) Params.m_pcROI.X = (int)stIntValue.nMin;
                    else if (Params.m_pcROI.X > stIntValue.nMax) Params.m_pcROI.X = (int)stIntValue.nMax;
                    else
                    {
                        int nStep = (int)stIntValue.nInc;
                        if (nStep < 1) nStep = 1;
                        Params.m_pcROI.X = Params.m_pcROI.X / nStep * nStep;
                    }
                    m_pcDev.MV_CC_SetIntValue_NET("OffsetX", (uint)Params.m_pcROI.X);
                }
                if (MyCamera.MV_OK == m_pcDev.MV_CC_GetIntValue_NET("OffsetY", ref stIntValue))
                {
                    if (Params.m_pcROI.Y < stIntValue.nMin) Params.m_pcROI.Y = (int)stIntValue.nMin;
                    else if (Params.m_pcROI.Y > stIntValue.nMax) Params.m_pcROI.Y = (int)stIntValue.nMax;
                    else
                    {
                        int nStep = (int)stIntValue.nInc;
                        if (nStep < 1) nStep = 1;
                        Params.m_pcROI.Y = Params.m_pcROI.Y / nStep * nStep;
                    }
                    m_pcDev.MV_CC_SetIntValue_NET("OffsetY", (uint)Params.m_pcROI.Y);
                }
            }

            // The final size is taken from the device, not from Params, because the writes above
            // may have been refused or adjusted; this is the size OnImageGrabbed compares frames
            // with.
            if (MyCamera.MV_OK == m_pcDev.MV_CC_GetIntValue_NET("Width", ref stIntValue))
            {
                Params.m_pcROI.Width = (int)stIntValue.nCurValue;
                m_nWidth = (uint)Params.m_pcROI.Width;
            }
            if (MyCamera.MV_OK == m_pcDev.MV_CC_GetIntValue_NET("Height", ref stIntValue))
            {
                Params.m_pcROI.Height = (int)stIntValue.nCurValue;
                m_nHeight = (uint)Params.m_pcROI.Height;
            }
            // loadParam then overwrites Params with everything the device reports, so any adjusted
            // value replaces the requested one.
            loadParam();
        }
    }
}
