/*
 * Keeps one tool per string ID that turns raw spectrometer readings into corrected spectra.
 * Calibration comes from GB2312 text files whose values sit inside tags extracted by
 * getAndRemoveBody. Wavelength coefficients stay on this instance, while the response table goes
 * to the Tools.SpectralResponseCorrect instance with the same ID. correctSpectrum copies the input
 * into a reused buffer, applies the corrections there and writes the results back into the
 * caller's array.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;


namespace Spectrometer
{
    //应用实例工具
    public class LORVILORSpectrometerTool
    {
        //私有化构造
        LORVILORSpectrometerTool(string ID)
        {
            m_ID = ID;
        }

        //使用特定名称获取实例
        public static LORVILORSpectrometerTool getInstance(string ID)
        {
            // Instances are created on first request and never removed; the repeated check inside
            // the lock keeps two threads that both missed the first check from adding one ID
            // twice.
            if (!s_Ins.ContainsKey(ID))
            {
                lock (s_Locker)
                {
                    if (!s_Ins.ContainsKey(ID))
                    {
                        s_Ins.Add(ID, new LORVILORSpectrometerTool(ID));
                    }
                }
            }

            return s_Ins[ID];
        }

        //读取波长标定
        public void loadWaveCalibration(string FilePath)
        {
            if (!File.Exists(FilePath))
            {
                System.Windows.Forms.MessageBox.Show("波长标定文件：" + FilePath + " 不存在");
                return;
            }
            string strSettings = "";
            using (StreamReader sr = new StreamReader(FilePath, Encoding.GetEncoding("GB2312")))
            {
                string strLine = "";
                while ((strLine = sr.ReadLine()) != null)
                {
                    if (strSettings.Length > 0)
                    {
                        strSettings += "\r\n";
                    }
                    strSettings += strLine;
                }
            }

            // Only the first <Wave> block and its first <Value> are read; a missing tag yields "",
            // which splits into one element and leaves the calibration unchanged.
            string strWaveInfo = getAndRemoveBody(ref strSettings, "<Wave>", "</Wave>");
            string strWaveValue = getAndRemoveBody(ref strWaveInfo, "<Value>", "</Value>");
            string[] strArrWaveValue = strWaveValue.Split(',');
            // Exactly four comma-separated numbers fill v0 to v3 in order; any other count is
            // ignored without a message.
            if (strArrWaveValue.Length == 4)
            {
                // A parse failure stops at the bad field, so coefficients parsed before it keep
                // their new values while later ones keep the old.
                try
                {
                    m_CalibrationInfo.v0 = float.Parse(strArrWaveValue[0]);
                    m_CalibrationInfo.v1 = float.Parse(strArrWaveValue[1]);
                    m_CalibrationInfo.v2 = float.Parse(strArrWaveValue[2]);
                    m_CalibrationInfo.v3 = float.Parse(strArrWaveValue[3]);
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show(ex.Message);
                }
            }
        }

        //修改波长标定
        public void moveWaveCalibration(float MoveWave)
        {
            // Only v0 is shifted, and repeated calls add up, since nothing resets it until the
            // file is loaded again.
            m_CalibrationInfo.v0 += MoveWave;
        }

        //读取响应标定
        public void loadResponseCalibration(string FilePath)
        {
            if (!File.Exists(FilePath))
            {
                System.Windows.Forms.MessageBox.Show("光谱响应标定文件：" + FilePath + " 不存在");
                return;
            }
            string strSettings = "";
            using (StreamReader sr = new StreamReader(FilePath, Encoding.GetEncoding("GB2312")))
            {
                string strLine = "";
                while ((strLine = sr.ReadLine()) != null)
                {
                    if (strSettings.Length > 0)
                    {
                        strSettings += "\r\n";
                    }
                    strSettings += strLine;
                }
            }

            // The tag is matched literally as "<Reponse>"; entries are separated by ';' and each
            // holds wavelength, read intensity and real intensity separated by ','.
            string strWaveInfo = getAndRemoveBody(ref strSettings, "<Reponse>", "</Reponse>");
            string strWaveValue = getAndRemoveBody(ref strWaveInfo, "<Value>", "</Value>");
            string[] strArrWaveValue = strWaveValue.Split(';');
            // At least three entries are needed, e.g. "400,10,12;500,20,22;600,30,33"; entries
            // without exactly three fields, such as the empty one after a trailing ';', stay all
            // zero.
            if (strArrWaveValue.Length > 2)
            {
                // Parse errors are swallowed: m_SpectralInfo has then already been replaced by a
                // partly filled array, but setStandardSpectralInfo is not called.
                try
                {
                    m_SpectralInfo = new Tools.SpectralResponseCorrect.SpectralInfo[strArrWaveValue.Length];
                    for (int i = 0; i < m_SpectralInfo.Length; i++)
                    {
                        string[] strArrWaveInt = strArrWaveValue[i].Split(',');
                        m_SpectralInfo[i].WaveLen = 0;
                        m_SpectralInfo[i].ReadIntensity = 0;
                        m_SpectralInfo[i].RealIntensity = 0;

                        if(strArrWaveInt.Length == 3)
                        {
                            m_SpectralInfo[i].WaveLen = float.Parse(strArrWaveInt[0]);
                            m_SpectralInfo[i].ReadIntensity = float.Parse(strArrWaveInt[1]);
                            m_SpectralInfo[i].RealIntensity = float.Parse(strArrWaveInt[2]);
                        }
                    }

                    Tools.SpectralResponseCorrect.getInstance(m_ID).setStandardSpectralInfo(m_SpectralInfo);
                }
                catch (Exception ex)
                {
                }
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("波长强度信息数据必须不少于3");
            }
        }

        //提取并移除标签内容
        private string getAndRemoveBody(ref string str, string strHeadTag, string strTailTag)
        {
            // Returns the text between the first head tag and the first tail tag and cuts that
            // whole block out of str, e.g. "a<Value>1,2</Value>b" returns "1,2" and leaves "ab";
            // if a tag is missing or out of order it returns "" and leaves str unchanged.
            string strReturn = "";
            int iHead = str.IndexOf(strHeadTag);
            int iTail = str.IndexOf(strTailTag);
            if (iHead < iTail && iHead >= 0 && iTail < str.Length)
            {
                strReturn = str.Substring(iHead + strHeadTag.Length, iTail - iHead - strHeadTag.Length);
                str = str.Remove(iHead, iTail - iHead + strTailTag.Length);
            }

            return strReturn;
        }

        //较正光谱数据
        public void correctSpectrum(LORVILORSpectrometerSDK.WaveData[] WaveData, bool CorrectWaveLen = true, bool CorrectResponse = true, float MaxNoise = 100, int RestrainNoiseDeg = 3)
        {
            // The buffer is reused across calls and only reallocated when the point count changes.
            if (m_CurSpectrum.Length != WaveData.Length)
            {
                m_CurSpectrum = new WaveData[WaveData.Length];
            }
            for (int i = 0; i < WaveData.Length; i++)
            {
                m_CurSpectrum[i].WaveLen = WaveData[i].WaveLen;
                // The cast to int drops any fractional part of the intensity before correction.
                m_CurSpectrum[i].Intensity = (int)WaveData[i].Intensity;
            }


            if (CorrectWaveLen)
            {
                // Skipped while all four coefficients are at their default zero, so wavelengths
                // pass through unchanged when no calibration was loaded.
                if (Math.Abs(m_CalibrationInfo.v0) > 0.000001 || Math.Abs(m_CalibrationInfo.v1) > 0.00001 || Math.Abs(m_CalibrationInfo.v2) > 0.000001 || Math.Abs(m_CalibrationInfo.v3) > 0.00001)
                {
                    Tools.Pix2WaveLen(m_CurSpectrum, m_CalibrationInfo);
                }
            }
            if (CorrectResponse)
            {
                // Uses the SpectralResponseCorrect instance with this tool's ID, which holds the
                // table set by loadResponseCalibration.
                Tools.SpectralResponseCorrect.getInstance(m_ID).correctSpectrum(m_CurSpectrum, MaxNoise, RestrainNoiseDeg);
            }

            for (int i = 0; i < WaveData.Length; i++)
            {
                WaveData[i].WaveLen = m_CurSpectrum[i].WaveLen;
                WaveData[i].Intensity = m_CurSpectrum[i].Intensity;
            }
        }

        //静态单实例对象容器
        private static Dictionary<string, LORVILORSpectrometerTool> s_Ins = new Dictionary<string, LORVILORSpectrometerTool>();
        //线程锁
        private static object s_Locker = new object();

        //波长标定参数
        private Tools.CalibrationInfo m_CalibrationInfo;
        //当前实例名称
        private string m_ID = "";
        //当前的响应标定参数
        private Tools.SpectralResponseCorrect.SpectralInfo[] m_SpectralInfo = new Tools.SpectralResponseCorrect.SpectralInfo[0];
        
        //波长响应后光谱曲线缓存
        private WaveData[] m_CurSpectrum = new WaveData[0];
    }
}
