// Stand-in for the maker's SysaLix.MultiLanguage library (absent). Texts come from
// Languages\<culture>\<assembly>.txt beside the program ("key=text" lines) when such a file
// exists; otherwise every lookup answers the default text written in the code.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace SysaLix.MultiLanguage
{
    public static class MultiLanguageManager
    {
        private static readonly Dictionary<string, LanguageManager> s_managers = new Dictionary<string, LanguageManager>();

        public static LanguageManager GetInstance(string assemblyName)
        {
            lock (s_managers)
            {
                if (!s_managers.TryGetValue(assemblyName, out var manager))
                {
                    manager = new LanguageManager(assemblyName);
                    manager.Load();
                    s_managers[assemblyName] = manager;
                }
                return manager;
            }
        }

        /// <summary>Reloads every manager's texts for the current UI culture.</summary>
        public static void Init()
        {
            lock (s_managers)
                foreach (var manager in s_managers.Values) manager.Load();
        }
    }

    public class LanguageManager
    {
        private readonly string m_strAssembly;
        private Dictionary<string, string> m_texts = new Dictionary<string, string>();

        internal LanguageManager(string assemblyName) { m_strAssembly = assemblyName; }

        internal void Load()
        {
            var texts = new Dictionary<string, string>();
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Languages", CultureInfo.CurrentUICulture.Name, m_strAssembly + ".txt");
            if (File.Exists(file))
            {
                foreach (string line in File.ReadAllLines(file))
                {
                    int pos = line.IndexOf('=');
                    if (pos > 0) texts[line.Substring(0, pos).Trim()] = line.Substring(pos + 1);
                }
            }
            m_texts = texts;
        }

        public string GetValueOrDefault(string key, string defaultValue)
        {
            return m_texts.TryGetValue(key, out string value) ? value : defaultValue;
        }

        public string GetValueOrDefault(Form owner, string key, string defaultValue)
        {
            return GetValueOrDefault(owner.Name + "." + key, defaultValue);
        }

        /// <summary>Applies the texts "Form.Control" and "Form.Control.ToolTip" to a form's controls.</summary>
        public void LoadFormResource(Form form, ToolTip toolTip)
        {
            form.Text = GetValueOrDefault(form.Name, form.Text);
            var controls = new Stack<Control>();
            controls.Push(form);
            while (controls.Count > 0)
            {
                foreach (Control control in controls.Pop().Controls)
                {
                    string key = form.Name + "." + control.Name;
                    control.Text = GetValueOrDefault(key, control.Text);
                    if (toolTip != null && m_texts.TryGetValue(key + ".ToolTip", out string tip)) toolTip.SetToolTip(control, tip);
                    controls.Push(control);
                }
            }
        }
    }
}
