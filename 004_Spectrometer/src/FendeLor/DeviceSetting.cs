/*
 * Edits per-device spectrometer settings (exposure, black level, sample line count, trigger mode,
 * skew and channel positions) in a dialog, for the cameras the camera manager lists. The
 * constructor copies the caller's settings into m_SettingsLst. Choosing a device in cmbDevice
 * loads its entry into the editors. updateSettings writes the editors back into the entry at
 * m_CurSelected, and the device switch, the test buttons and OK all call it first. The picture box
 * shows a fetched frame. The mouse handlers edit channel lines and three vertical markers, stored
 * as fractions of the box size, and pbView_Paint draws them from the same fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Spectrometer;
using PictureFormatTransformCaller;
namespace FendeLor
{
    class DeviceSetting : Form
    {
        [DllImport("CamSpecArithm.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void getSubGray(IntPtr puchGray, int nWidth, int nStride, int nHeight, IntPtr puchSubGray, int nSubWidth, int nSubStride, int nSubHeight, int nStartX, int nStartY);

        /// <summary>
        /// Working copies of the settings, indexed by the device's position in cmbDevice; entries
        /// are appended with defaults whenever a higher index is needed.
        /// </summary>
        List<LORVILORSpectrometerSDK.SettingInfo> m_SettingsLst = new List<LORVILORSpectrometerSDK.SettingInfo>();
        /// <summary>
        /// Dashed red pen for the two lines that bound each channel's sample band; the constructor
        /// sets the 5-on, 5-off pattern.
        /// </summary>
        Pen m_DashPen = new Pen(Color.Red, 1);
        /// <summary>
        /// Index into m_Channels of the line being dragged; -1 means none. It is set on mouse down
        /// and cleared on mouse up.
        /// </summary>
        int m_Selected = -1;
        /// <summary>
        /// Channel line positions as fractions of pbView.Height (0 = top, 1 = bottom), so they keep
        /// their place when the box is resized.
        /// </summary>
        List<float> m_Channels = new List<float>();
        /// <summary>
        /// Click mode for the picture box: 1 adds or moves a channel, -1 deletes one, 0 drags the
        /// wavelength markers.
        /// </summary>
        int m_AddingChannel = 0;
        /// <summary>
        /// Horizontal positions of the end and start markers as fractions of (pbView.Width - 3);
        /// the start marker begins at 0 and the end marker at 1.
        /// </summary>
        float m_RightPos = 1, m_LeftPos;
        bool m_MovingStartWave, m_MovingEndWave = false, m_MovingCurWave = false;
        /// <summary>
        /// Fractional position of the green cursor marker, whose wavelength is shown in lblCurPos
        /// while it is dragged.
        /// </summary>
        float m_CurPos = 0.5f;
        /// <summary>
        /// Device index whose values are currently in the editors. It stays -1 until the first
        /// selection, so updateSettings refuses to save before then.
        /// </summary>
        int m_CurSelected = -1;

        private IContainer components;
        private TextBox edtExposure;
        private Label label3;
        private Label label2;
        private RadioButton rbSoft;
        private RadioButton rbHard;
        private Button btnOK;
        private Button btnCancel;
        private Label label5;
        private ComboBox cmbDevice;
        private Label label6;
        private Label label7;
        private TextBox edtBlackLevel;
        private Button btnAutoBlackLevel;
        private Button btnTest;
        private Button btnSelectCams;
        private PictureBox pbView;
        private Button btnGetPicture;
        private Button btnDelChannel;
        private Button btnAddChannel;
        private TextBox edtWave2;
        private TextBox edtWave1;
        private Panel panel1;
        private Panel panel2;
        private Panel panel3;
        private Label lblCurPos;
        private CheckBox chkFetchContinuous;
        private Timer timerFetch;
        private TextBox edtSkew;
        private Label label1;
        private TextBox edtSampleLine;
        private Label label4;
        private ToolTip toolTip1;
        private Button btnAutoSkew;
        private Button btnSetSampleLine;

        /// <summary>
        /// Each incoming entry is copied into a new SettingInfo through copyFrom, so edits act on
        /// these new objects rather than on the caller's. Setting SelectedIndex to 0 raises
        /// cmbDevice_SelectedIndexChanged, which fills the editors from the first entry.
        /// </summary>
        public DeviceSetting(List<LORVILORSpectrometerSDK.SettingInfo> SettingsLst)
        {
            InitializeComponent();
            m_DashPen.DashStyle = DashStyle.Custom;
            m_DashPen.DashPattern = new float[] { 5, 5 };
            LORVILORSpectrometerSDK.Instance.init();
            foreach (LORVILORSpectrometerSDK.SettingInfo info in SettingsLst)
            {
                LORVILORSpectrometerSDK.SettingInfo newInfo = new LORVILORSpectrometerSDK.SettingInfo();
                newInfo.copyFrom(info);
                m_SettingsLst.Add(newInfo);
            }
            updateCameras();
            if (cmbDevice.Items.Count > 0)
            {
                cmbDevice.SelectedIndex = 0;
            }
        }
        /// <summary>
        /// Returns the internal working list itself, including any default entries appended for
        /// devices that had no settings.
        /// </summary>
        public List<LORVILORSpectrometerSDK.SettingInfo> Settings
        {
            get
            {
                return m_SettingsLst;
            }
        }

        /// <summary>
        /// Parses the editors into the entry for m_CurSelected and returns false on failure after
        /// showing the exception message. Fields are assigned one by one, so when a later parse
        /// fails, the fields before it have already been written. ChannelPos is rebuilt as a new
        /// array, so an empty channel list yields a zero-length array.
        /// </summary>
        bool updateSettings()
        {
            if (m_CurSelected < 0) return false;
            try
            {
                // Pads the list with default entries so the index is valid. For example, with two
                // entries and m_CurSelected 3, two defaults are added at indexes 2 and 3.
                while (m_CurSelected >= m_SettingsLst.Count)
                {
                    m_SettingsLst.Add(new LORVILORSpectrometerSDK.SettingInfo());
                }
                LORVILORSpectrometerSDK.SettingInfo settings = m_SettingsLst[m_CurSelected];
                settings.ExposureMS = float.Parse(edtExposure.Text);
                settings.BlackLevel = int.Parse(edtBlackLevel.Text);
                settings.SampleLine = int.Parse(edtSampleLine.Text);
                settings.SoftTrigger = rbSoft.Checked;
                settings.ChannelPos = new float[m_Channels.Count];
                for (int i = 0; i < settings.ChannelPos.Length; i++)
                {
                    settings.ChannelPos[i] = m_Channels[i];
                }
                settings.Skew = int.Parse(edtSkew.Text);
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// The settings go to the SDK only when they parse. The dialog still closes with
        /// DialogResult.OK if they do not.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            if (updateSettings())
            {
                LORVILORSpectrometerSDK.Instance.useSettings(m_CurSelected, m_SettingsLst[m_CurSelected], false);
            }
            DialogResult = DialogResult.OK;
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Measures the dark level by averaging intensities read with the current editor settings.
        /// The box is zeroed first, so the new settings are applied with black level 0 and the
        /// reading is not reduced by an old value. The previous settings are restored afterwards.
        /// </summary>
        private void btnAutoBlackLevel_Click(object sender, EventArgs e)
        {
            edtBlackLevel.Text = "0";
            LORVILORSpectrometerSDK.WaveData[] data = new LORVILORSpectrometerSDK.WaveData[0];
            try
            {
                int vcam = cmbDevice.SelectedIndex;
                if (vcam < 0)
                {
                    MessageBox.Show("未选中设备");
                    return;
                }
                while (vcam >= m_SettingsLst.Count)
                {
                    m_SettingsLst.Add(new LORVILORSpectrometerSDK.SettingInfo());
                }
                // Snapshot taken before updateSettings overwrites the entry, so the SDK can be put
                // back into its earlier state at the end.
                LORVILORSpectrometerSDK.SettingInfo LastSettings = new LORVILORSpectrometerSDK.SettingInfo();
                LastSettings.copyFrom(m_SettingsLst[vcam]);
                if (updateSettings())
                {
                    LORVILORSpectrometerSDK.Instance.useSettings(vcam, m_SettingsLst[vcam], false);
                    // The result of this first refresh and read is discarded; only the second
                    // refresh/read pair below decides the average.
                    LORVILORSpectrometerSDK.Instance.refreshData(vcam, 3000);
                    bool over;
                    LORVILORSpectrometerSDK.Instance.getData(vcam, 0, ref data, out over);
                    if (LORVILORSpectrometerSDK.Instance.refreshData(vcam, 3000))
                    {
                        if (LORVILORSpectrometerSDK.Instance.getData(vcam, 0, ref data, out over))
                        {
                            double totalLevel = 0;
                            for (int i = 0; i < data.Length; i++)
                            {
                                totalLevel += data[i].Intensity;
                            }
                            // Mean intensity truncated to an integer. For example, intensities
                            // 100, 102 and 105 sum to 307, and 307 / 3 = 102.33 gives 102.
                            edtBlackLevel.Text = ((int)(totalLevel / data.Length)).ToString();
                        }
                        else
                        {
                            MessageBox.Show(LORVILORSpectrometerSDK.Instance.LastError);
                        }
                    }
                    LORVILORSpectrometerSDK.Instance.useSettings(vcam, LastSettings, false);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Applies the editor settings temporarily, reads one data set and reports its highest and
        /// lowest intensity, or an overexposure notice when the SDK sets the over flag. It then
        /// puts the previous settings back.
        /// </summary>
        private void btnTest_Click(object sender, EventArgs e)
        {
            LORVILORSpectrometerSDK.WaveData[] data = new LORVILORSpectrometerSDK.WaveData[0];
            try
            {
                int vcam = cmbDevice.SelectedIndex;
                if (vcam < 0)
                {
                    MessageBox.Show("未选中设备");
                    return;
                }
                while (vcam >= m_SettingsLst.Count)
                {
                    m_SettingsLst.Add(new LORVILORSpectrometerSDK.SettingInfo());
                }
                LORVILORSpectrometerSDK.SettingInfo LastSettings = new LORVILORSpectrometerSDK.SettingInfo();
                LastSettings.copyFrom(m_SettingsLst[vcam]);
                if (updateSettings())
                {
                    if (!LORVILORSpectrometerSDK.Instance.useSettings(vcam, m_SettingsLst[vcam], false))
                    {
                        MessageBox.Show(LORVILORSpectrometerSDK.Instance.LastError);
                        return;
                    }
                    if (LORVILORSpectrometerSDK.Instance.refreshData(vcam, 3000))
                    {
                        bool over;
                        if (LORVILORSpectrometerSDK.Instance.getData(vcam, 0, ref data, out over))
                        {
                            // Starting max at -int.MaxValue and min at int.MaxValue lets the first
                            // sample replace both.
                            double max = -int.MaxValue, min = int.MaxValue;
                            for (int i = 0; i < data.Length; i++)
                            {
                                if (data[i].Intensity > max) max = data[i].Intensity;
                                if (data[i].Intensity < min) min = data[i].Intensity;
                            }
                            string info = "";
                            if (over == false)
                            {
                                info = string.Format("最大平均光强：{0}  最小平均光强：{1}", max, min);
                            }
                            else
                            {
                                info = string.Format("相机过曝。最大平均光强：{0}", max);
                            }
                            MessageBox.Show(info);
                        }
                        else
                        {
                            MessageBox.Show(LORVILORSpectrometerSDK.Instance.LastError);
                        }
                    }
                    else
                    {
                        MessageBox.Show(LORVILORSpectrometerSDK.Instance.LastError);
                    }
                    // Shows the integration time the SDK reports for the device, formatted to
                    // three decimals. This runs before the old settings are restored, so it
                    // reflects the settings just tested.
                    edtExposure.Text = LORVILORSpectrometerSDK.Instance.getIntegralTimeMS(vcam).ToString("F3");
                    LORVILORSpectrometerSDK.Instance.useSettings(vcam, LastSettings, false);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Opens the camera manager's configuration window, then rebuilds the device list from
        /// whatever cameras it now reports.
        /// </summary>
        private void btnSelectCams_Click(object sender, EventArgs e)
        {
            CameraMgr.Environment.getInstance("LORVILORSpectrometer").showConfigWnd(true);
            updateCameras();
        }

        /// <summary>
        /// Lists camera serial numbers by index until an empty serial is returned, then reselects
        /// the previous index if it is still in range.
        /// </summary>
        private void updateCameras()
        {
            int curSelected = cmbDevice.SelectedIndex;
            cmbDevice.Items.Clear();
            int camIndex = 0;
            while (true)
            {
                string sn = CameraMgr.Environment.getInstance("LORVILORSpectrometer").getCameraSN(camIndex++);
                if (sn.Length <= 0) break;
                cmbDevice.Items.Add(sn);
            }
            if (curSelected < cmbDevice.Items.Count) cmbDevice.SelectedIndex = curSelected;
        }

        /// <summary>
        /// Grabs one frame for display with a software trigger and the exposure from the editor,
        /// then restores the camera's previous exposure and trigger source. The restore runs
        /// whether the fetch succeeds or fails.
        /// </summary>
        private void btnGetPicture_Click(object sender, EventArgs e)
        {
            if (cmbDevice.SelectedIndex < 0)
            {
                MessageBox.Show("未选择相机");
                return;
            }
            try
            {
                // The editor holds milliseconds and the camera parameter takes microseconds: 10.0
                // becomes 10000.
                int newExposure = (int)(float.Parse(edtExposure.Text) * 1000);
                int exposure = 0;
                string triggerSource = "";
                HikVisionCameraCaller.CameraParams curParams = new HikVisionCameraCaller.CameraParams();
                if (CameraMgr.Environment.getInstance("LORVILORSpectrometer").getParam(cmbDevice.SelectedIndex, ref curParams))
                {
                    exposure = curParams.m_nExposureUs;
                    triggerSource = curParams.m_strTriggerSource;
                    curParams.m_nExposureUs = newExposure;
                    curParams.m_strTriggerSource = "Software";
                    if (CameraMgr.Environment.getInstance("LORVILORSpectrometer").setParam(cmbDevice.SelectedIndex, curParams))
                    {
                        if (!CameraMgr.Environment.getInstance("LORVILORSpectrometer").startCamera(cmbDevice.SelectedIndex))
                        {
                            MessageBox.Show(CameraMgr.Environment.getInstance("LORVILORSpectrometer").LastError);
                            return;
                        }
                        CameraMgr.Environment.getInstance("LORVILORSpectrometer").triggerCamera(cmbDevice.SelectedIndex);
                        Bitmap recvFrame = null;
                        uint nFrameCount = 0;
                        // Waits up to 3000 ms for the triggered frame.
                        if (!CameraMgr.Environment.getInstance("LORVILORSpectrometer").fetchImage(cmbDevice.SelectedIndex, ref recvFrame, ref nFrameCount, 3000))
                        {
                            curParams.m_nExposureUs = exposure;
                            curParams.m_strTriggerSource = triggerSource;
                            CameraMgr.Environment.getInstance("LORVILORSpectrometer").setParam(cmbDevice.SelectedIndex, curParams);
                            MessageBox.Show(CameraMgr.Environment.getInstance("LORVILORSpectrometer").LastError);
                            return;
                        }
                        curParams.m_nExposureUs = exposure;
                        curParams.m_strTriggerSource = triggerSource;
                        CameraMgr.Environment.getInstance("LORVILORSpectrometer").setParam(cmbDevice.SelectedIndex, curParams);
                        // 16-bit grayscale frames are converted to 8-bit for display and the
                        // 16-bit bitmap is disposed. Any format other than 8-bit indexed is
                        // rejected.
                        if (recvFrame.PixelFormat == PixelFormat.Format16bppGrayScale)
                        {
                            Bitmap recv8 = PictureFormatTransform.Instance.Gray16_To_Gray8Histogram(recvFrame, 0.001f, 0.001f);
                            recvFrame.Dispose();
                            recvFrame = recv8;
                        }
                        else if (recvFrame.PixelFormat != PixelFormat.Format8bppIndexed)
                        {
                            recvFrame.Dispose();
                            MessageBox.Show("图像格式必须为8位或16位灰度");
                            return;
                        }
                        // The previous image is disposed only after a new one is ready, so a
                        // failed fetch leaves the last picture on screen.
                        pbView.Image?.Dispose();
                        pbView.Image = recvFrame;
                    }
                    else
                    {
                        MessageBox.Show(CameraMgr.Environment.getInstance("LORVILORSpectrometer").LastError);
                    }
                }
                else
                {
                    MessageBox.Show(CameraMgr.Environment.getInstance("LORVILORSpectrometer").LastError);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            // Continuous mode re-arms the timer after each fetch. Early returns skip this line, so
            // a failed start, a failed fetch or a bad format ends the loop. Exceptions fall
            // through to here and keep it going.
            if (chkFetchContinuous.Checked) timerFetch.Enabled = true;
        }

        /// <summary>
        /// Toggles add mode on and off. Add and delete modes exclude each other, and the blue
        /// colour marks the active one.
        /// </summary>
        private void btnAddChannel_Click(object sender, EventArgs e)
        {
            if (m_AddingChannel == 1)
            {
                m_AddingChannel = 0;
                btnAddChannel.BackColor = Color.Brown;
            }
            else
            {
                m_AddingChannel = 1;
                btnAddChannel.BackColor = Color.Blue;
            }
            btnDelChannel.BackColor = Color.Brown;
        }

        /// <summary>
        /// Toggles delete mode, the mirror image of the add toggle.
        /// </summary>
        private void btnDelChannel_Click(object sender, EventArgs e)
        {
            if (m_AddingChannel == -1)
            {
                m_AddingChannel = 0;
                btnDelChannel.BackColor = Color.Brown;
            }
            else
            {
                m_AddingChannel = -1;
                btnDelChannel.BackColor = Color.Blue;
            }
            btnAddChannel.BackColor = Color.Brown;
        }

        /// <summary>
        /// Hit-tests channel lines first: a line is hit when the click is within 10 px of it
        /// vertically. For example, with a height of 183, a line at 0.5 lies at y 91, and a click
        /// at y 95 selects it. What happens next depends on m_AddingChannel.
        /// </summary>
        private void pbView_MouseDown(object sender, MouseEventArgs e)
        {
            m_Selected = -1;
            for (int i = 0; i < m_Channels.Count; i++)
            {
                if (Math.Abs((int)(m_Channels[i] * pbView.Height) - e.Y) < 10)
                {
                    m_Selected = i;
                    break;
                }
            }
            // In add mode a hit line jumps to the click, and a miss appends a new line. Either way
            // the line stays selected, so MouseMove can drag it.
            if (m_AddingChannel > 0)
            {
                if (m_Selected >= 0)
                {
                    m_Channels[m_Selected] = (float)e.Y / pbView.Height;
                }
                else
                {
                    m_Channels.Add((float)e.Y / pbView.Height);
                    m_Selected = m_Channels.Count - 1;
                }
            }
            else if (m_AddingChannel < 0 && m_Selected >= 0)
            {
                m_Channels.RemoveAt(m_Selected);
                m_Selected = -1;
            }
            else
            {
                // In normal mode, a marker is grabbed when the click is within 10 px of it
                // horizontally and within 5 px of the row 8 px above the bottom edge. That row
                // lies inside the triangles that pbView_Paint draws between Height-13 and
                // Height-3. Markers are tested in the order start, end, cursor, so the first match
                // wins when they overlap.
                float height = pbView.Height - 8;
                float leftPos = m_LeftPos * (pbView.Width - 3);
                float rightPos = m_RightPos * (pbView.Width - 3);
                float curPos = m_CurPos * (pbView.Width - 3);
                if (Math.Abs(e.X - leftPos) <= 10 && Math.Abs(e.Y - height) <= 5)
                {
                    m_MovingStartWave = true;
                }
                else if (Math.Abs(e.X - rightPos) <= 10 && Math.Abs(e.Y - height) <= 5)
                {
                    m_MovingEndWave = true;
                }
                else if (Math.Abs(e.X - curPos) <= 10 && Math.Abs(e.Y - height) <= 5)
                {
                    m_MovingCurWave = true;
                }
            }
            pbView.Invalidate();
        }

        private void pbView_MouseUp(object sender, MouseEventArgs e)
        {
            m_MovingStartWave = false;
            m_MovingEndWave = false;
            m_MovingCurWave = false;
            m_Selected = -1;
        }

        /// <summary>
        /// Drags whichever item MouseDown grabbed. A selected channel follows the pointer's Y. Only
        /// one marker can move, chosen in the order start, end, cursor.
        /// </summary>
        private void pbView_MouseMove(object sender, MouseEventArgs e)
        {
            if (m_Selected >= 0 && m_Selected < m_Channels.Count)
            {
                m_Channels[m_Selected] = (float)e.Y / pbView.Height;
            }
            if (m_MovingStartWave)
            {
                // The start marker must stay more than 5 px left of the end marker. A position
                // outside 0..1 is clamped, and the method returns before moving the edit box or
                // repainting.
                if (e.X < m_RightPos * (pbView.Width - 3) - 5)
                {
                    m_LeftPos = (float)e.X / (pbView.Width - 3);
                    if (m_LeftPos < 0) { m_LeftPos = 0; return; }
                    else if (m_LeftPos > 1) { m_LeftPos = 1; return; }
                    else
                    {
                        // Centres the start-wavelength box under the marker, converting from
                        // picture-box to panel coordinates by adding pbView's location.
                        edtWave1.Location = new Point(e.X + pbView.Location.X - edtWave1.Width / 2, edtWave1.Location.Y);
                    }
                }
            }
            else if (m_MovingEndWave)
            {
                // Same rule for the end marker, which must stay more than 5 px right of the start
                // marker.
                if (e.X > m_LeftPos * (pbView.Width - 3) + 5)
                {
                    m_RightPos = (float)e.X / (pbView.Width - 3);
                    if (m_RightPos < 0) { m_RightPos = 0; return; }
                    else if (m_RightPos > 1) { m_RightPos = 1; return; }
                    else
                    {
                        edtWave2.Location = new Point(e.X + pbView.Location.X - edtWave2.Width / 2, edtWave2.Location.Y);
                    }
                }
            }
            else if (m_MovingCurWave)
            {
                // The label is cleared first, so it stays empty unless both wavelength boxes
                // parse, the start exceeds 0.1 and the end exceeds the start.
                lblCurPos.Text = "";
                m_CurPos = (float)e.X / (pbView.Width - 3);
                lblCurPos.Location = new Point(e.X + pbView.Location.X - lblCurPos.Width / 2, lblCurPos.Location.Y);
                float startWave, endWave;
                if (float.TryParse(edtWave1.Text, out startWave) && float.TryParse(edtWave2.Text, out endWave) && startWave > 0.1 && endWave > startWave)
                {
                    float leftPos = m_LeftPos * (pbView.Width - 3);
                    float rightPos = m_RightPos * (pbView.Width - 3);
                    if (rightPos > leftPos)
                    {
                        // Linear interpolation between the two markers. For example, start 400 and
                        // end 700 at x 0 and 729 give rate 300/729, and x 243 maps to 500.0. When
                        // an image is shown, the matching image column is added after a comma:
                        // 0.3333 × 1920 gives 640.0.
                        float rate = (endWave - startWave) / (rightPos - leftPos);
                        string curWave = ((e.X - leftPos) * rate + startWave).ToString("F1");
                        if (pbView.Image != null)
                        {
                            curWave += "," + (m_CurPos * pbView.Image.Width).ToString("F1");
                        }
                        lblCurPos.Text = curWave;
                    }
                }
            }
            pbView.Invalidate();
        }

        /// <summary>
        /// Draws each channel as a red line, its number, and two dashed lines that bound the sample
        /// band. Each line drops by skew from left to right. It then draws the three marker
        /// triangles with their vertical guides.
        /// </summary>
        private void pbView_Paint(object sender, PaintEventArgs e)
        {
            float curY = 0;
            int skew = 0;
            int sampleLine = 11;
            // TryParse overwrites the initial values and yields 0 for text that is not a number.
            // With sampleLine 0, (0 - 1) / 2 truncates to 0, so only the centre line shows.
            int.TryParse(edtSkew.Text, out skew);
            int.TryParse(edtSampleLine.Text, out sampleLine);
            int halfSampleLine = (sampleLine - 1) / 2;
            if (pbView.Image != null)
            {
                // Skew and half band are in image rows and are scaled to box pixels. For example,
                // skew 20 with a box height of 183 and an image height of 1083 gives 20 × 180 /
                // 1083, truncated to 3.
                skew = (int)(skew * (float)(pbView.Height - 3) / pbView.Image.Height);
                halfSampleLine = (int)(halfSampleLine * (float)(pbView.Height - 3) / pbView.Image.Height);
            }
            for (int i = 0; i < m_Channels.Count; i++)
            {
                curY = m_Channels[i] * pbView.Height;
                e.Graphics.DrawLine(Pens.Red, 0, curY, pbView.Width, curY + skew);
                e.Graphics.DrawLine(m_DashPen, 0, curY - halfSampleLine, pbView.Width, curY - halfSampleLine + skew);
                e.Graphics.DrawLine(m_DashPen, 0, curY + halfSampleLine, pbView.Width, curY + halfSampleLine + skew);
                e.Graphics.DrawString(i.ToString(), SystemFonts.DefaultFont, Brushes.Red, 0, curY);
            }
            curY = pbView.Height - 13;
            float leftPos = m_LeftPos * (pbView.Width - 3);
            float rightPos = m_RightPos * (pbView.Width - 3);
            float curPos = m_CurPos * (pbView.Width - 3);
            PointF[] leftPoints = new PointF[]
            {
                new PointF(leftPos, curY),new PointF(leftPos - 10, pbView.Height -3),new PointF(leftPos + 10, pbView.Height -3)
            };
            e.Graphics.DrawPolygon(Pens.Blue, leftPoints);
            PointF[] rightPoints = new PointF[]
            {
                new PointF(rightPos, curY), new PointF(rightPos - 10, pbView.Height -3), new PointF(rightPos + 10, pbView.Height -3)
            };
            e.Graphics.DrawPolygon(Pens.Blue, rightPoints);
            PointF[] curPoints = new PointF[]
            {
                new PointF(curPos, curY), new PointF(curPos - 10, pbView.Height -3), new PointF(curPos + 10, pbView.Height -3)
            };
            e.Graphics.DrawPolygon(Pens.Green, curPoints);

            e.Graphics.DrawLine(Pens.Blue, new PointF(leftPos, 0), new PointF(leftPos, curY));
            e.Graphics.DrawLine(Pens.Blue, new PointF(rightPos, 0), new PointF(rightPos, curY));
            e.Graphics.DrawLine(Pens.Green, new PointF(curPos, 0), new PointF(curPos, curY));
        }

        /// <summary>
        /// Saves the editors into the outgoing device's entry before loading the new one; reversing
        /// the order would lose the edits. A device with no entry keeps the current editor
        /// contents.
        /// </summary>
        private void cmbDevice_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_CurSelected >= 0 && m_CurSelected != cmbDevice.SelectedIndex)
            {
                updateSettings();
            }
            if (cmbDevice.SelectedIndex >= 0 && cmbDevice.SelectedIndex < m_SettingsLst.Count)
            {
                LORVILORSpectrometerSDK.SettingInfo Settings = m_SettingsLst[cmbDevice.SelectedIndex];
                edtExposure.Text = Settings.ExposureMS.ToString();
                edtBlackLevel.Text = Settings.BlackLevel.ToString();
                edtSampleLine.Text = Settings.SampleLine.ToString();
                edtSkew.Text = Settings.Skew.ToString();
                m_Channels.Clear();
                for (int i = 0; i < Settings.ChannelPos.Length; i++)
                {
                    m_Channels.Add(Settings.ChannelPos[i]);
                }
                if (Settings.SoftTrigger)
                    rbSoft.Checked = true;
                else
                    rbHard.Checked = true;
            }
            m_CurSelected = cmbDevice.SelectedIndex;
        }

        /// <summary>
        /// Only starts the loop; unchecking stops it because btnGetPicture_Click then no longer
        /// re-enables the timer.
        /// </summary>
        private void chkFetchContinuous_CheckedChanged(object sender, EventArgs e)
        {
            if (chkFetchContinuous.Checked) timerFetch.Enabled = true;
        }

        /// <summary>
        /// The timer disables itself before fetching, so fetches never overlap. The fetch
        /// re-enables it only while the check box is ticked.
        /// </summary>
        private void timerFetch_Tick(object sender, EventArgs e)
        {
            timerFetch.Enabled = false;
            btnGetPicture_Click(null, null);
        }

        private void edtSkew_TextChanged(object sender, EventArgs e)
        {
            pbView.Invalidate();
        }
        /// <summary>
        /// Estimates the skew from the displayed picture and writes it to edtSkew, whose
        /// TextChanged handler repaints the lines.
        /// </summary>
        private void btnAutoSkew_Click(object sender, EventArgs e)
        {
            Bitmap recvFrame = (Bitmap)pbView.Image;
            bool overExposed;
            int skew;
            if (!LORVILORSpectrometerSDK.Instance.GetSkew(recvFrame, out overExposed, out skew))
            {
                MessageBox.Show("图像必须为8位或16位");
                return;
            }
            edtSkew.Text = skew.ToString();
        }

        /// <summary>
        /// Clamps the sample line count to at least 11. Text that is not a number parses to 0 and
        /// is also reset to 11. Then it repaints the bands.
        /// </summary>
        private void btnSetSampleLine_Click(object sender, EventArgs e)
        {
            int sampleLine = 11;
            int.TryParse(edtSampleLine.Text, out sampleLine);
            if (sampleLine < 11)
            {
                sampleLine = 11;
                edtSampleLine.Text = "11";
            }
            pbView.Invalidate();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout in three panels: device selection and picture fetch on top (panel3),
        /// acquisition parameters and channel buttons in the middle (panel2), and the picture box
        /// with its skew and wavelength editors below (panel1). The timer keeps the default
        /// WinForms interval of 100 ms.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            edtExposure = new TextBox();
            label3 = new Label();
            label2 = new Label();
            rbSoft = new RadioButton();
            rbHard = new RadioButton();
            btnOK = new Button();
            btnCancel = new Button();
            label5 = new Label();
            cmbDevice = new ComboBox();
            label6 = new Label();
            label7 = new Label();
            edtBlackLevel = new TextBox();
            btnAutoBlackLevel = new Button();
            btnTest = new Button();
            btnSelectCams = new Button();
            pbView = new PictureBox();
            btnGetPicture = new Button();
            panel1 = new Panel();
            btnAutoSkew = new Button();
            lblCurPos = new Label();
            edtSkew = new TextBox();
            label1 = new Label();
            edtWave2 = new TextBox();
            edtWave1 = new TextBox();
            btnDelChannel = new Button();
            btnAddChannel = new Button();
            panel2 = new Panel();
            btnSetSampleLine = new Button();
            edtSampleLine = new TextBox();
            label4 = new Label();
            panel3 = new Panel();
            chkFetchContinuous = new CheckBox();
            timerFetch = new Timer(components);
            toolTip1 = new ToolTip(components);
            ((ISupportInitialize)pbView).BeginInit();
            panel1.SuspendLayout();
            panel2.SuspendLayout();
            panel3.SuspendLayout();
            SuspendLayout();
            // edtExposure
            edtExposure.Font = new Font("宋体", 11F);
            edtExposure.Location = new Point(67, 12);
            edtExposure.Name = "edtExposure";
            edtExposure.Size = new Size(61, 24);
            edtExposure.TabIndex = 8;
            edtExposure.Text = "10.0";
            // label3
            label3.AutoSize = true;
            label3.ForeColor = Color.White;
            label3.Location = new Point(11, 17);
            label3.Name = "label3";
            label3.Size = new Size(53, 12);
            label3.TabIndex = 7;
            label3.Text = "积分毫秒";
            // label2
            label2.AutoSize = true;
            label2.Location = new Point(328, 5);
            label2.Name = "label2";
            label2.Size = new Size(0, 12);
            label2.TabIndex = 9;
            // rbSoft
            rbSoft.AutoSize = true;
            rbSoft.Checked = true;
            rbSoft.ForeColor = Color.White;
            rbSoft.Location = new Point(349, 15);
            rbSoft.Name = "rbSoft";
            rbSoft.Size = new Size(59, 16);
            rbSoft.TabIndex = 13;
            rbSoft.TabStop = true;
            rbSoft.Text = "软触发";
            rbSoft.UseVisualStyleBackColor = true;
            // rbHard
            rbHard.AutoSize = true;
            rbHard.ForeColor = Color.White;
            rbHard.Location = new Point(412, 15);
            rbHard.Name = "rbHard";
            rbHard.Size = new Size(59, 16);
            rbHard.TabIndex = 13;
            rbHard.Text = "硬触发";
            rbHard.UseVisualStyleBackColor = true;
            // btnOK
            btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            btnOK.BackColor = Color.Brown;
            btnOK.FlatStyle = FlatStyle.Flat;
            btnOK.ForeColor = Color.White;
            btnOK.Location = new Point(83, 345);
            btnOK.Name = "btnOK";
            btnOK.Size = new Size(75, 37);
            btnOK.TabIndex = 16;
            btnOK.Text = "确  定";
            btnOK.UseVisualStyleBackColor = false;
            btnOK.Click += new EventHandler(btnOK_Click);
            // btnCancel
            btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnCancel.BackColor = Color.Brown;
            btnCancel.FlatStyle = FlatStyle.Flat;
            btnCancel.ForeColor = Color.White;
            btnCancel.Location = new Point(659, 345);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(75, 37);
            btnCancel.TabIndex = 16;
            btnCancel.Text = "取  消";
            btnCancel.UseVisualStyleBackColor = false;
            btnCancel.Click += new EventHandler(btnCancel_Click);
            // label5
            label5.AutoSize = true;
            label5.ForeColor = Color.White;
            label5.Location = new Point(14, 12);
            label5.Name = "label5";
            label5.Size = new Size(53, 12);
            label5.TabIndex = 7;
            label5.Text = "当前设备";
            // cmbDevice
            cmbDevice.Font = new Font("宋体", 11F);
            cmbDevice.FormattingEnabled = true;
            cmbDevice.Location = new Point(70, 8);
            cmbDevice.Name = "cmbDevice";
            cmbDevice.Size = new Size(127, 23);
            cmbDevice.TabIndex = 17;
            cmbDevice.SelectedIndexChanged += new EventHandler(cmbDevice_SelectedIndexChanged);
            // label6
            label6.AutoSize = true;
            label6.ForeColor = Color.White;
            label6.Location = new Point(196, 18);
            label6.Name = "label6";
            label6.Size = new Size(41, 12);
            label6.TabIndex = 10;
            label6.Text = "暗噪声";
            // label7
            label7.AutoSize = true;
            label7.Location = new Point(328, 28);
            label7.Name = "label7";
            label7.Size = new Size(0, 12);
            label7.TabIndex = 9;
            // edtBlackLevel
            edtBlackLevel.Font = new Font("宋体", 11F);
            edtBlackLevel.Location = new Point(238, 12);
            edtBlackLevel.Name = "edtBlackLevel";
            edtBlackLevel.Size = new Size(41, 24);
            edtBlackLevel.TabIndex = 11;
            edtBlackLevel.Text = "0";
            // btnAutoBlackLevel
            btnAutoBlackLevel.BackColor = Color.Brown;
            btnAutoBlackLevel.FlatStyle = FlatStyle.Flat;
            btnAutoBlackLevel.ForeColor = Color.White;
            btnAutoBlackLevel.Location = new Point(281, 13);
            btnAutoBlackLevel.Name = "btnAutoBlackLevel";
            btnAutoBlackLevel.Size = new Size(64, 22);
            btnAutoBlackLevel.TabIndex = 16;
            btnAutoBlackLevel.Text = "自动获取";
            btnAutoBlackLevel.UseVisualStyleBackColor = false;
            btnAutoBlackLevel.Click += new EventHandler(btnAutoBlackLevel_Click);
            // btnTest
            btnTest.BackColor = Color.Brown;
            btnTest.FlatStyle = FlatStyle.Flat;
            btnTest.ForeColor = Color.White;
            btnTest.Location = new Point(128, 13);
            btnTest.Name = "btnTest";
            btnTest.Size = new Size(64, 22);
            btnTest.TabIndex = 16;
            btnTest.Text = "取值测试";
            btnTest.UseVisualStyleBackColor = false;
            btnTest.Click += new EventHandler(btnTest_Click);
            // btnSelectCams
            btnSelectCams.BackColor = Color.Brown;
            btnSelectCams.FlatStyle = FlatStyle.Flat;
            btnSelectCams.ForeColor = Color.White;
            btnSelectCams.Location = new Point(203, 9);
            btnSelectCams.Name = "btnSelectCams";
            btnSelectCams.Size = new Size(64, 22);
            btnSelectCams.TabIndex = 16;
            btnSelectCams.Text = "选择相机";
            btnSelectCams.UseVisualStyleBackColor = false;
            btnSelectCams.Click += new EventHandler(btnSelectCams_Click);
            // pbView
            pbView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            pbView.BackColor = Color.Silver;
            pbView.BorderStyle = BorderStyle.FixedSingle;
            pbView.Location = new Point(12, 20);
            pbView.Name = "pbView";
            pbView.Size = new Size(732, 183);
            pbView.SizeMode = PictureBoxSizeMode.StretchImage;
            pbView.TabIndex = 18;
            pbView.TabStop = false;
            pbView.Paint += new PaintEventHandler(pbView_Paint);
            pbView.MouseDown += new MouseEventHandler(pbView_MouseDown);
            pbView.MouseMove += new MouseEventHandler(pbView_MouseMove);
            pbView.MouseUp += new MouseEventHandler(pbView_MouseUp);
            // btnGetPicture
            btnGetPicture.BackColor = Color.Brown;
            btnGetPicture.FlatStyle = FlatStyle.Flat;
            btnGetPicture.ForeColor = Color.White;
            btnGetPicture.Location = new Point(273, 9);
            btnGetPicture.Name = "btnGetPicture";
            btnGetPicture.Size = new Size(64, 22);
            btnGetPicture.TabIndex = 16;
            btnGetPicture.Text = "获取图片";
            btnGetPicture.UseVisualStyleBackColor = false;
            btnGetPicture.Click += new EventHandler(btnGetPicture_Click);
            // panel1
            panel1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            panel1.BorderStyle = BorderStyle.FixedSingle;
            panel1.Controls.Add(btnAutoSkew);
            panel1.Controls.Add(lblCurPos);
            panel1.Controls.Add(edtSkew);
            panel1.Controls.Add(label1);
            panel1.Controls.Add(pbView);
            panel1.Controls.Add(edtWave2);
            panel1.Controls.Add(edtWave1);
            panel1.Location = new Point(12, 113);
            panel1.Name = "panel1";
            panel1.Size = new Size(760, 226);
            panel1.TabIndex = 20;
            // btnAutoSkew
            btnAutoSkew.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnAutoSkew.BackColor = Color.Brown;
            btnAutoSkew.FlatStyle = FlatStyle.Flat;
            btnAutoSkew.Font = new Font("宋体", 8F);
            btnAutoSkew.ForeColor = Color.White;
            btnAutoSkew.Location = new Point(703, 0);
            btnAutoSkew.Name = "btnAutoSkew";
            btnAutoSkew.Size = new Size(41, 20);
            btnAutoSkew.TabIndex = 17;
            btnAutoSkew.Text = "自动";
            btnAutoSkew.UseVisualStyleBackColor = false;
            btnAutoSkew.Click += new EventHandler(btnAutoSkew_Click);
            // lblCurPos
            lblCurPos.ForeColor = Color.White;
            lblCurPos.Location = new Point(312, 5);
            lblCurPos.Name = "lblCurPos";
            lblCurPos.Size = new Size(100, 12);
            lblCurPos.TabIndex = 20;
            // edtSkew
            edtSkew.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            edtSkew.Font = new Font("宋体", 8F);
            edtSkew.Location = new Point(679, 0);
            edtSkew.Name = "edtSkew";
            edtSkew.Size = new Size(23, 20);
            edtSkew.TabIndex = 22;
            edtSkew.Text = "0";
            edtSkew.TextChanged += new EventHandler(edtSkew_TextChanged);
            // label1
            label1.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            label1.AutoSize = true;
            label1.ForeColor = Color.White;
            label1.Location = new Point(647, 4);
            label1.Name = "label1";
            label1.Size = new Size(29, 12);
            label1.TabIndex = 21;
            label1.Text = "斜切";
            // edtWave2
            edtWave2.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            edtWave2.Location = new Point(703, 203);
            edtWave2.Name = "edtWave2";
            edtWave2.Size = new Size(41, 21);
            edtWave2.TabIndex = 19;
            edtWave2.Text = "0";
            // edtWave1
            edtWave1.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            edtWave1.Location = new Point(12, 203);
            edtWave1.Name = "edtWave1";
            edtWave1.Size = new Size(41, 21);
            edtWave1.TabIndex = 19;
            edtWave1.Text = "0";
            // btnDelChannel
            btnDelChannel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnDelChannel.BackColor = Color.Brown;
            btnDelChannel.FlatStyle = FlatStyle.Flat;
            btnDelChannel.ForeColor = Color.White;
            btnDelChannel.Location = new Point(680, 12);
            btnDelChannel.Name = "btnDelChannel";
            btnDelChannel.Size = new Size(64, 22);
            btnDelChannel.TabIndex = 16;
            btnDelChannel.Text = "删除通道";
            btnDelChannel.UseVisualStyleBackColor = false;
            btnDelChannel.Click += new EventHandler(btnDelChannel_Click);
            // btnAddChannel
            btnAddChannel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnAddChannel.BackColor = Color.Brown;
            btnAddChannel.FlatStyle = FlatStyle.Flat;
            btnAddChannel.ForeColor = Color.White;
            btnAddChannel.Location = new Point(615, 12);
            btnAddChannel.Name = "btnAddChannel";
            btnAddChannel.Size = new Size(64, 22);
            btnAddChannel.TabIndex = 16;
            btnAddChannel.Text = "添加通道";
            btnAddChannel.UseVisualStyleBackColor = false;
            btnAddChannel.Click += new EventHandler(btnAddChannel_Click);
            // panel2
            panel2.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            panel2.BorderStyle = BorderStyle.FixedSingle;
            panel2.Controls.Add(btnSetSampleLine);
            panel2.Controls.Add(rbHard);
            panel2.Controls.Add(rbSoft);
            panel2.Controls.Add(label3);
            panel2.Controls.Add(label7);
            panel2.Controls.Add(edtExposure);
            panel2.Controls.Add(edtSampleLine);
            panel2.Controls.Add(edtBlackLevel);
            panel2.Controls.Add(btnTest);
            panel2.Controls.Add(label4);
            panel2.Controls.Add(btnDelChannel);
            panel2.Controls.Add(label6);
            panel2.Controls.Add(btnAddChannel);
            panel2.Controls.Add(label2);
            panel2.Controls.Add(btnAutoBlackLevel);
            panel2.Location = new Point(12, 58);
            panel2.Name = "panel2";
            panel2.Size = new Size(760, 49);
            panel2.TabIndex = 21;
            // btnSetSampleLine
            btnSetSampleLine.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnSetSampleLine.BackColor = Color.Brown;
            btnSetSampleLine.FlatStyle = FlatStyle.Flat;
            btnSetSampleLine.Font = new Font("宋体", 9F);
            btnSetSampleLine.ForeColor = Color.White;
            btnSetSampleLine.Location = new Point(564, 12);
            btnSetSampleLine.Name = "btnSetSampleLine";
            btnSetSampleLine.Size = new Size(41, 22);
            btnSetSampleLine.TabIndex = 18;
            btnSetSampleLine.Text = "确定";
            btnSetSampleLine.UseVisualStyleBackColor = false;
            btnSetSampleLine.Click += new EventHandler(btnSetSampleLine_Click);
            // edtSampleLine
            edtSampleLine.Font = new Font("宋体", 11F);
            edtSampleLine.Location = new Point(535, 11);
            edtSampleLine.Name = "edtSampleLine";
            edtSampleLine.Size = new Size(29, 24);
            edtSampleLine.TabIndex = 11;
            edtSampleLine.Text = "0";
            // label4
            label4.AutoSize = true;
            label4.ForeColor = Color.White;
            label4.Location = new Point(481, 17);
            label4.Name = "label4";
            label4.Size = new Size(53, 12);
            label4.TabIndex = 10;
            label4.Text = "采样行数";
            toolTip1.SetToolTip(label4, "为5时为快速采样");
            // panel3
            panel3.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            panel3.BorderStyle = BorderStyle.FixedSingle;
            panel3.Controls.Add(chkFetchContinuous);
            panel3.Controls.Add(cmbDevice);
            panel3.Controls.Add(label5);
            panel3.Controls.Add(btnSelectCams);
            panel3.Controls.Add(btnGetPicture);
            panel3.Location = new Point(12, 12);
            panel3.Name = "panel3";
            panel3.Size = new Size(760, 44);
            panel3.TabIndex = 22;
            // chkFetchContinuous
            chkFetchContinuous.AutoSize = true;
            chkFetchContinuous.ForeColor = Color.White;
            chkFetchContinuous.Location = new Point(359, 13);
            chkFetchContinuous.Name = "chkFetchContinuous";
            chkFetchContinuous.Size = new Size(96, 16);
            chkFetchContinuous.TabIndex = 18;
            chkFetchContinuous.Text = "连续获取图片";
            chkFetchContinuous.UseVisualStyleBackColor = true;
            chkFetchContinuous.CheckedChanged += new EventHandler(chkFetchContinuous_CheckedChanged);
            // timerFetch
            timerFetch.Tick += new EventHandler(timerFetch_Tick);
            // DeviceSetting
            AutoScaleDimensions = new SizeF(6F, 12F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.FromArgb(64, 64, 64);
            ClientSize = new Size(784, 394);
            Controls.Add(panel3);
            Controls.Add(panel2);
            Controls.Add(btnCancel);
            Controls.Add(btnOK);
            Controls.Add(panel1);
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            MaximumSize = new Size(3000, 800);
            MinimumSize = new Size(800, 375);
            Name = "DeviceSetting";
            StartPosition = FormStartPosition.CenterParent;
            Text = "设备设置";
            ((ISupportInitialize)pbView).EndInit();
            panel1.ResumeLayout(false);
            panel1.PerformLayout();
            panel2.ResumeLayout(false);
            panel2.PerformLayout();
            panel3.ResumeLayout(false);
            panel3.PerformLayout();
            ResumeLayout(false);
        }
    }
}
