/*
 * Keeps the folder for per-camera setting files and reads and writes one text file per camera ID
 * in it. The folder defaults to a HikVision subfolder of the startup path and can be replaced
 * through the setter. getCameraSetting and setCameraSetting build the same file name from the ID,
 * so text written by one is found by the other, and both show I/O errors in a message box instead
 * of throwing.
 */
using System;
using System.Text;
using System.Windows.Forms;

namespace Definer
{
    class StaticDefine
    {

        public static string SettingBasePath
        {
            // Adds a trailing backslash so file names can be appended directly, then tries to
            // create the folder; a failure to create it is ignored and only surfaces when a file
            // is later read or written.
            set
            {
                s_strSettingBasePath = value;
                if (!s_strSettingBasePath.EndsWith("\\"))
                    s_strSettingBasePath += "\\";
                if(!System.IO.Directory.Exists(s_strSettingBasePath))
                {
                    try
                    {
                        System.IO.Directory.CreateDirectory(s_strSettingBasePath);
                    }
                    catch (Exception) { }
                }
            }
        }
        private static string s_strSettingBasePath = System.Windows.Forms.Application.StartupPath + "\\HikVision\\";

        public static string getCameraSetting(string strID)
        {
            string strFileName = string.Format("{0}-CameraSetting.txt", strID);
            // Colons are replaced because Windows file names cannot contain them, so an ID "a:b"
            // maps to "a-b-CameraSetting.txt".
            strFileName = strFileName.Replace(':', '-');

            string strPath = s_strSettingBasePath + strFileName;

            // A missing file is not an error: the caller gets an empty string and keeps its
            // current values.
            if (!System.IO.File.Exists(strPath))
            {
                return "";
            }

            try
            {

                string str = "";
                using (System.IO.StreamReader reader = new System.IO.StreamReader(strPath, Encoding.GetEncoding("GB2312")))
                {
                    string strLine = "";
                    // Lines are rejoined with CRLF and nothing after the last one, so a trailing
                    // line break in the file is not returned.
                    while((strLine = reader.ReadLine()) != null)
                    {
                        if (str.Length > 0)
                            str += "\r\n";
                        str += strLine;
                    }
                }
                return str;
            }
            catch(Exception  e)
            {
                MessageBox.Show(e.Message);
            }
            return "";
        }

        public static void setCameraSetting(string strID, string strSettingTxt)
        {
            if (!System.IO.Directory.Exists(s_strSettingBasePath))
            {
                try
                {
                    System.IO.Directory.CreateDirectory(s_strSettingBasePath);
                }
                catch (Exception) { }
            }

            string strFileName = string.Format("{0}-CameraSetting.txt", strID);
            strFileName = strFileName.Replace(':', '-');

            string strPath = s_strSettingBasePath + strFileName;

            try
            {
                // The false argument overwrites any existing file; GB2312 matches the encoding
                // getCameraSetting reads with.
                using (System.IO.StreamWriter writer = new System.IO.StreamWriter(strPath, false, Encoding.GetEncoding("GB2312")))
                {
                    writer.Write(strSettingTxt);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }

        }

    }
}
