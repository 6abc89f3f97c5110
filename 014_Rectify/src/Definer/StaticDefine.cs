/*
 * Stores calibration text in files beside the executable: one file per integer ID, plus one fixed
 * CalibrationString.txt. Both are always read and written as GB2312 text. A read turns a missing
 * file into an empty string, and turns any I/O error into an empty string after a message box. A
 * write replaces the whole file. So callers never see an exception from here, and cannot tell "no
 * file" from "read failed".
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace Definer
{
    //纠正定义文件读取和写入.
    public class StaticDefine
    {
        //读纠正定义文件
        public static string getRectifyString(int nID)
        {
            // For nID 3 the path ends in \RectifyString-3.txt; Rectify instances pass their own
            // m_nID here, so each ID has its own file.
            string filename = Application.StartupPath + string.Format(@"\RectifyString-{0}.txt", nID);
            if (!File.Exists(filename))
            {
                // A missing file means no calibration has been saved yet and is not reported to
                // the user.
                return "";
            }
            try
            {
                string str = "";
                using (StreamReader sr = new StreamReader(filename, Encoding.GetEncoding("GB2312")))
                {
                    string line = "";
                    // Lines are rejoined with CRLF and no trailing break, so LF-only endings come
                    // back as CRLF and a final line break in the file is dropped.
                    while ((line = sr.ReadLine()) != null)
                    {
                        if (str.Length > 0)
                        {
                            str += "\r\n";
                        }
                        str += line;

                    }
                }
                return str;
            }
            catch (Exception ex)
            {
                // The error is shown and swallowed; the empty result looks the same as a missing
                // file to the caller.
                MessageBox.Show(ex.Message);
                return "";
            }
        }
        //写纠正定义文件
        public static void setRectifyString(string strXML, int nID)
        {
            string filename = Application.StartupPath + string.Format(@"\RectifyString-{0}.txt", nID);
            try
            {
                // append is false, so earlier content is overwritten; the text is written exactly
                // as given, with no line break added.
                using (StreamWriter sw = new StreamWriter(filename, false, Encoding.GetEncoding("GB2312")))
                {
                    sw.Write(strXML);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        //指定出标定文件读写. CalibrationString
        public static string CalibrationString
        {
            get
            {
                // Same read rules as getRectifyString, but for one fixed file that is not tied to
                // any ID.
                string filename = Application.StartupPath + @"\CalibrationString.txt";
                if (!File.Exists(filename))
                {
                    return "";
                }
                try
                {
                    string str = "";
                    using (StreamReader sr = new StreamReader(filename, Encoding.GetEncoding("GB2312")))
                    {
                        string line = "";
                        while ((line = sr.ReadLine()) != null)
                        {
                            if (str.Length > 0)
                            {
                                str += "\r\n";
                            }
                            str += line;

                        }
                    }
                    return str;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                    return "";
                }
            }
            set
            {
                // The setter overwrites the file; a failure only shows a message box and leaves
                // the old content or none.
                string filename = Application.StartupPath + @"\CalibrationString.txt";
                try
                {
                    using (StreamWriter sw = new StreamWriter(filename, false, Encoding.GetEncoding("GB2312")))
                    {
                        sw.Write(value);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }
    }
}
