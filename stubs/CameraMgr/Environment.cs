// Stand-in for the maker's camera manager CameraMgr (absent): a named camera group whose camera i is
// the i-th camera that part 008 enumerates (HikVisionCameraCaller.CameraCaller.getInstanceByPos), with the members 004 calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using HikVisionCameraCaller;

namespace CameraMgr
{
    public class Environment
    {
        static Dictionary<string, Environment> s_Ins = new Dictionary<string, Environment>();

        public static Environment getInstance(string ID)
        {
            lock (s_Ins)
            {
                if (!s_Ins.ContainsKey(ID)) s_Ins.Add(ID, new Environment());
                return s_Ins[ID];
            }
        }

        public string LastError { get; set; } = "";

        /// <summary>The camera at this position, or null with LastError set.</summary>
        CameraCaller camera(int Index)
        {
            CameraCaller cam = Index >= 0 ? CameraCaller.getInstanceByPos(Index) : null;
            if (cam == null) LastError = string.Format("Camera {0} not found", Index);
            return cam;
        }
        bool result(bool ok)
        {
            if (!ok) LastError = CameraCaller.LastError;
            return ok;
        }

        public string getCameraSN(int Index)
        {
            string[] ids = CameraCaller.getCameraIDs();
            return Index >= 0 && Index < ids.Length && ids[Index] != null ? ids[Index] : "";
        }
        public bool initCamera(int Index)
        {
            CameraCaller cam = camera(Index);
            return cam != null && result(cam.init());
        }
        public void uninitCamera(int Index)
        {
            camera(Index)?.uninit();
        }
        public bool startCamera(int Index)
        {
            CameraCaller cam = camera(Index);
            return cam != null && result(cam.start());
        }
        public void stopCamera(int Index)
        {
            camera(Index)?.stop();
        }
        public bool triggerCamera(int Index)
        {
            CameraCaller cam = camera(Index);
            return cam != null && result(cam.trigger());
        }
        public bool fetchImage(int Index, ref Bitmap Bmp, ref uint FrameIndex, uint TimeOutMS)
        {
            CameraCaller cam = camera(Index);
            return cam != null && result(cam.fetchImage(ref Bmp, ref FrameIndex, TimeOutMS));
        }

        /// <summary>The camera's settings as they are in effect; the camera must be initialised.</summary>
        public bool getParam(int Index, ref CameraParams Params)
        {
            CameraCaller cam = camera(Index);
            if (cam == null) return false;
            if (!cam.Inited)
            {
                LastError = "相机未初始化";
                return false;
            }
            Params.formString(cam.getSetting());
            return true;
        }
        public bool setParam(int Index, CameraParams Params)
        {
            CameraCaller cam = camera(Index);
            if (cam == null) return false;
            if (!cam.Inited)
            {
                LastError = "相机未初始化";
                return false;
            }
            // The group names trigger sources as GenICam does (Software, Line0..); a camera that names
            // them otherwise gets its own software or external source.
            string setting = Params.toString(), source = Params.m_strTriggerSource;
            string[] sources = cam.getTriggerSourceSupported();
            if (source.Length > 0 && Array.IndexOf(sources, source) < 0)
            {
                string own = sources.FirstOrDefault(s => s.ToUpper().Contains(source == "Software" ? "SOFT" : "EXT"));
                if (own == null)
                {
                    LastError = "Trigger source not supported: " + source;
                    return false;
                }
                setting = setting.Replace("<TriggerSource>" + source + "<", "<TriggerSource>" + own + "<");
            }
            cam.setSetting(setting);
            return true;
        }

        /// <summary>Lists the group's cameras; 设置 opens the selected camera's own settings window.</summary>
        public void showConfigWnd(bool Modal)
        {
            Form form = new Form { Text = "Cameras", ClientSize = new Size(300, 200) };
            ListBox lst = new ListBox { Dock = DockStyle.Fill };
            for (int i = 0; getCameraSN(i).Length > 0; i++) lst.Items.Add(getCameraSN(i));
            Button btnSetting = new Button { Text = "设置", Dock = DockStyle.Bottom };
            btnSetting.Click += (s, e) => { if (lst.SelectedIndex >= 0) camera(lst.SelectedIndex)?.showConfigWindow(); };
            form.Controls.Add(lst);
            form.Controls.Add(btnSetting);
            if (Modal) using (form) form.ShowDialog(); else form.Show();
        }
    }
}
