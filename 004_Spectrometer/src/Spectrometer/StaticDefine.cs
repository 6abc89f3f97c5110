/*
 * Reads and writes the application's settings text as one string, stored in GB2312 as
 * Setting\Settings.txt under the program's startup folder.
 */
using System;
using System.Text;
using System.Windows.Forms;

namespace Spectrometer
{
    class StaticDefine
    {
        static string s_strSettingBasePath = Application.StartupPath + "\\Setting\\";

        public static string Settings
        {
            get
            {
                // Returns "" both when the file is missing and, after showing the error, when
                // reading fails, so callers cannot tell those cases from an empty file.
                string filePath = s_strSettingBasePath + "Settings.txt";
                if (!System.IO.File.Exists(filePath))
                {
                    return "";
                }
                try
                {
                    string strSettings = "";
                    using (System.IO.StreamReader sr = new System.IO.StreamReader(filePath, Encoding.GetEncoding("GB2312")))
                    {
                        string strLine = "";
                        // Lines are rejoined with "\r\n" between them, so a trailing line break in
                        // the file is lost.
                        while ((strLine = sr.ReadLine()) != null)
                        {
                            if (strSettings.Length > 0)
                            {
                                strSettings += "\r\n";
                            }
                            strSettings += strLine;
                        }
                    }
                    return strSettings;
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show(ex.Message);
                    return "";
                }
            }
            set
            {
                // A failure to create the folder is ignored here; the write below then fails and
                // its error is shown.
                if(!System.IO.Directory.Exists(s_strSettingBasePath))
                {
                    try
                    {
                        System.IO.Directory.CreateDirectory(s_strSettingBasePath);
                    }
                    catch(Exception ex)
                    {

                    }
                }
                string filePath = s_strSettingBasePath + "Settings.txt";
                try
                {
                    // Overwrites the whole file rather than appending.
                    using (System.IO.StreamWriter sw = new System.IO.StreamWriter(filePath, false, Encoding.GetEncoding("GB2312")))
                    {
                        sw.Write(value);
                    }
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show(ex.Message);
                }
            }
        }
    }
}
