/*
 * Holds one camera's settings as public fields and converts them to and from a flat tagged text
 * such as "<Gain>2.5</Gain><Exposure>1000</Exposure>". formString reads each tag by cutting it out
 * of a working copy with getAndRemoveBody, so tags may come in any order and any of them may be
 * missing; toString writes every tag in a fixed order. CameraCaller fills it from the per-camera
 * setting file at init and exchanges the text through getSetting and setSetting.
 */
using System;
using System.Drawing;
using System.Globalization;
using MvCamCtrl.NET;

namespace HikVisionCameraCaller
{
    public class CameraParams
    {
        /// <summary>
        /// Updates only fields whose tag is present and non-empty; all others keep their values, so
        /// an empty string changes nothing. Any conversion error is caught, leaving fields parsed
        /// before it updated and all later ones untouched.
        /// </summary>
        public void formString(string str)
        {
            try
            {
                // str is the parameter's own copy, so removing tags here does not change the
                // caller's string.
                string str_PixFmt = getAndRemoveBody(ref str, "<PixFmt>", "</PixFmt>");
                if (str_PixFmt.Length > 0)
                    m_strPixFmt = str_PixFmt;

                string str_WA = getAndRemoveBody(ref str, "<WBAuto>", "</WBAuto>");
                if (str_WA.Length > 0)
                    m_strWhiteBalanceAuto = str_WA;


                string str_TS = getAndRemoveBody(ref str, "<TriggerSource>", "</TriggerSource>");
                if (str_TS.Length > 0)
                    m_strTriggerSource = str_TS;

                string str_Gamma = getAndRemoveBody(ref str, "<Gamma>", "</Gamma>");
                if (str_Gamma.Length > 0)
                {
                    // Exactly three comma-separated values are needed; any other count leaves all
                    // three gamma values as they were.
                    string[] arrGamma = str_Gamma.Split(new char[] { ',' });
                    if (arrGamma.Length == 3)
                    {
                        m_afGamma[0] = Convert.ToSingle(arrGamma[0], CultureInfo.InvariantCulture);
                        m_afGamma[1] = Convert.ToSingle(arrGamma[1], CultureInfo.InvariantCulture);
                        m_afGamma[2] = Convert.ToSingle(arrGamma[2], CultureInfo.InvariantCulture);
                    }
                }

                string str_WB = getAndRemoveBody(ref str, "<WB>", "</WB>");
                if (str_WB.Length > 0)
                {
                    string[] arrWB = str_WB.Split(new char[] { ',' });
                    if (arrWB.Length == 3)
                    {
                        m_afWhiteBalance[0] = Convert.ToSingle(arrWB[0], CultureInfo.InvariantCulture);
                        m_afWhiteBalance[1] = Convert.ToSingle(arrWB[1], CultureInfo.InvariantCulture);
                        m_afWhiteBalance[2] = Convert.ToSingle(arrWB[2], CultureInfo.InvariantCulture);
                    }
                }

                string str_ROI = getAndRemoveBody(ref str, "<ROI>", "</ROI>");
                if (str_ROI.Length > 0)
                {
                    string[] arrROI = str_ROI.Split(new char[] { ',' });
                    // ROI needs exactly four integers; one non-numeric entry throws and stops
                    // parsing of every later tag.
                    if (arrROI.Length == 4)
                    {
                        m_pcROI.X = Convert.ToInt32(arrROI[0]);
                        m_pcROI.Y = Convert.ToInt32(arrROI[1]);
                        m_pcROI.Width = Convert.ToInt32(arrROI[2]);
                        m_pcROI.Height = Convert.ToInt32(arrROI[3]);
                    }
                }

                string str_Exposure = getAndRemoveBody(ref str, "<Exposure>", "</Exposure>");
                if (str_Exposure.Length > 0)
                    m_nExposureUs = Convert.ToInt32(str_Exposure);

                string str_Gain = getAndRemoveBody(ref str, "<Gain>", "</Gain>");
                if (str_Gain.Length > 0)
                    m_fGain = Convert.ToSingle(str_Gain);


                string str_BlackLevel = getAndRemoveBody(ref str, "<BlackLevel>", "</BlackLevel>");
                if (str_BlackLevel.Length > 0)
                    m_fBlackLevel = Convert.ToSingle(str_BlackLevel);

                string str_Trigger = getAndRemoveBody(ref str, "<Trigger>", "</Trigger>");
                // Only 1 switches triggering on; any other integer switches it off.
                if (str_Trigger.Length > 0)
                    m_bTrigger = Convert.ToInt32(str_Trigger) == 1 ? true : false;

                string str_TriDelay = getAndRemoveBody(ref str, "<TriggerDelay>", "</TriggerDelay>");
                if (str_TriDelay.Length > 0)
                    m_nTriggerDelayUs = Convert.ToInt32(str_TriDelay);

                string str_Flip = getAndRemoveBody(ref str, "<Flip>", "</Flip>");
                if (str_Flip.Length > 0)
                {
                    string[] arrFlip = str_Flip.Split(new char[] { ',' });
                    if (arrFlip.Length == 2)
                    {
                        // Flip values are flags: any nonzero integer means true.
                        m_bFlipH = Convert.ToInt32(arrFlip[0]) == 0 ? false : true;
                        m_bFlipV = Convert.ToInt32(arrFlip[1]) == 0 ? false : true;
                    }
                }

                string str_Binning = getAndRemoveBody(ref str, "<Binning>", "</Binning>");
                // An absent Binning tag splits into one empty element and is skipped, and an empty
                // side as in "2," keeps its current value. int.TryParse stores 0 when the text is
                // not an integer, replacing the 1 set just before.
                string[] str_arrBinning = str_Binning.Split(new char[] { ',' });
                if (str_arrBinning.Length == 2)
                {
                    if (str_arrBinning[0].Length > 0)
                    {
                        m_nBinningHer = 1;
                        int.TryParse(str_arrBinning[0], out m_nBinningHer);
                    }
                    if (str_arrBinning[1].Length > 0)
                    {
                        m_nBinningVer = 1;
                        int.TryParse(str_arrBinning[1], out m_nBinningVer);
                    }
                }

            }
            catch(Exception)
            {
            }            
        }

        /// <summary>
        /// Writes every tag, including empty strings, so a reload restores all fields; gamma and white
        /// balance use the invariant culture, other numbers the current culture's format, each read
        /// back the same way by formString.
        /// </summary>
        public string toString()
        {

            string str = "";

            str += "<PixFmt>" + m_strPixFmt + "</PixFmt>";
            str += "<WBAuto>" + m_strWhiteBalanceAuto + "</WBAuto>";
            str += "<TriggerSource>" + m_strTriggerSource + "</TriggerSource>";
            str += string.Format(CultureInfo.InvariantCulture, "<Gamma>{0},{1},{2}</Gamma>", m_afGamma[0], m_afGamma[1], m_afGamma[2]);
            str += string.Format(CultureInfo.InvariantCulture, "<WB>{0},{1},{2}</WB>", m_afWhiteBalance[0], m_afWhiteBalance[1], m_afWhiteBalance[2]);
            str += string.Format("<ROI>{0},{1},{2},{3}</ROI>", m_pcROI.X, m_pcROI.Y, m_pcROI.Width, m_pcROI.Height);
            str += string.Format("<Exposure>{0}</Exposure>", m_nExposureUs);
            str += string.Format("<Gain>{0}</Gain>", m_fGain);
            str += string.Format("<BlackLevel>{0}</BlackLevel>", m_fBlackLevel);
            str += string.Format("<Trigger>{0}</Trigger>", m_bTrigger ? 1 : 0);
            str += string.Format("<TriggerDelay>{0}</TriggerDelay>", m_nTriggerDelayUs);
            str += string.Format("<Flip>{0},{1}</Flip>", m_bFlipH ? 1 : 0, m_bFlipV ? 1 : 0);

            str += string.Format("<Binning>{0},{1}</Binning>", m_nBinningHer, m_nBinningVer);
            return str;
        }

        /// <summary>
        /// Same extraction as in CameraCaller: first head tag, first tail tag, with the body
        /// returned and the block removed only when the head comes before the tail.
        /// </summary>
        private string getAndRemoveBody(ref string str, string strHeadTag, string strTailTag)
        {
            string body = "";

            int headPos = str.IndexOf(strHeadTag);
            int tailPos = str.IndexOf(strTailTag);

            if (headPos < tailPos && headPos >= 0 && tailPos < str.Length)
            {
                body = str.Substring(headPos + strHeadTag.Length, tailPos - headPos - strHeadTag.Length);
                str = str.Remove(headPos, tailPos - headPos + strTailTag.Length);
            }

            return body;
        }

        /// <summary>
        /// String fields default to empty; toString writes them back as empty tags, which
        /// formString then skips.
        /// </summary>
        public string m_strPixFmt = "";
        /// <summary>
        /// Three gamma values, 1.0 each by default.
        /// </summary>
        public float[] m_afGamma = { 1.0f, 1.0f, 1.0f };

        public string m_strWhiteBalanceAuto = "";
        public float[] m_afWhiteBalance = { 1.0f, 1.0f, 1.0f };

        public int m_nExposureUs = 0;
        public float m_fGain = 0.0f;

        public float m_fBlackLevel = 0.0f;
        public bool m_bTrigger = false;
        public string m_strTriggerSource = "";
        public int m_nTriggerDelayUs = 0;

        /// <summary>
        /// Zero-sized by default; formString sets all four fields together or none.
        /// </summary>
        public Rectangle m_pcROI = new Rectangle(0, 0, 0, 0);

        public bool m_bFlipH = false, m_bFlipV = false;

        public int m_nBinningHer = 1, m_nBinningVer = 1;
    }
}
