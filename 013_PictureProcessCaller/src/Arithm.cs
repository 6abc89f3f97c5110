/*
 * Runs a configured chain of image-processing steps on a Bitmap. Environment keeps one step list
 * per string ID, fills it from <Arithm> elements in loadBatchArithmXML, and processBmp hands that
 * list to the shared BatchArithm instance. BatchArithm.exeArithms walks the list in order and maps
 * each step's position to a function name through the
 * PictureProcessArithm.ForSettingUI.ArithmsName table. exeArithm then parses the step's
 * comma-separated parameter text and calls the matching PictureProcessArithm routine, either on
 * the whole bitmap or on a cut-out region that is pasted back afterwards. The first failing step
 * stops the chain, and its message passes from PictureProcessArithm.LastError to
 * BatchArithm.LastError and then to Environment.LastError. The bitmap is passed by ref throughout
 * because some steps can replace it with a new object.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;

namespace PictureProcessCaller
{
    /// <summary>
    /// Dispatcher from step names to PictureProcessArithm calls. Instance always returns the one
    /// static object, so every Environment shares it and its LastError.
    /// </summary>
    class BatchArithm
    {
        /// <summary>
        /// One step of a chain as built by Environment.loadBatchArithmXML: whether it runs, which
        /// name-table entry it selects, its raw parameter text and an optional region.
        /// </summary>
        public class FuncInfo
        {
            /// <summary>
            /// exeArithms skips a disabled step, and skipping it does not count as a failure.
            /// </summary>
            public bool m_bEnable = true;
            /// <summary>
            /// Index into the ArithmsName table. exeArithms skips a step whose index is not below
            /// the table length.
            /// </summary>
            public int m_nArithmPos;
            /// <summary>
            /// Values are read by position in exeArithm. With the empty default, every parameter
            /// keeps its branch default, because an empty string fails to convert.
            /// </summary>
            public string m_strParams = "";
            /// <summary>
            /// When both width and height are above zero, the step runs only on this sub-rectangle.
            /// The default empty rectangle means the whole bitmap. For getSubGray this rectangle is
            /// the crop area instead.
            /// </summary>
            public Rectangle m_ROI;

            public FuncInfo()
            {
                
            }
        };

        static private BatchArithm s_pcThis = new BatchArithm();
        static public BatchArithm Instance
        {
            get { return s_pcThis; }
        }

        /// <summary>
        /// Set only on failure and never cleared, so it means something only right after exeArithm
        /// or exeArithms returned false.
        /// </summary>
        public string LastError
        {
            get;
            set;
        }

        /// <summary>
        /// Name table captured at construction. A step's m_nArithmPos selects an entry, and that
        /// entry's Name picks the branch in exeArithm.
        /// </summary>
        PictureProcessArithm.ForSettingUI.FunInfo[] m_apcFuncInfo = PictureProcessArithm.ForSettingUI.ArithmsName;

        public BatchArithm()
        {
           
        }

        /// <summary>
        /// Dispatches one step by exact, case-sensitive name and returns false only when the called
        /// routine reports failure, after storing its message with the step name prefixed. The
        /// first group is an else-if chain, so at most one of its branches runs; the names after it
        /// are tested by separate ifs. A name that matches nothing leaves the bitmap untouched and
        /// returns true.
        /// </summary>
        bool exeArithm(string strFuncName, string strParams, ref Bitmap pcBmp, Rectangle ROI)
        {
            // Split always yields at least one element, so every Length >= 1 check passes. For
            // empty parameter text that element is "", its conversion throws, and the branch's
            // catch keeps the default; for example, "" for Gamma keeps fRatio at 1.
            string[] strParam = strParams.Split(',');

            {
                // Each branch starts from fixed defaults and overwrites them left to right. One
                // try covers all conversions, so the first value that fails to parse stops the
                // reading: "5,x,True" sets nR to 5 but leaves nT at 0 and bNeedAjust false.
                if (strFuncName == "Gray2Mono")
                {
                    int nR = 0;
                    int nT = 0;
                    bool bNeedAjust = false;
                    try
                    {
                        if (strParam.Length >= 1)
                            nR = Convert.ToInt32(strParam[0]);
                        if (strParam.Length > 1)
                            nT = Convert.ToInt32(strParam[1]);
                        if (strParam.Length > 2)
                        {
                            // Case-insensitive match against "True". "true" or "TRUE" give true;
                            // any other text, including "1" or "", gives false without throwing.
                            if (string.Compare(strParam[2], "True", true) == 0)
                                bNeedAjust = true;
                            else
                                bNeedAjust = false;
                        }
                    }
                    catch (System.Exception ) { }

                    // The Bitmap reference is passed by value here, so this routine cannot swap in
                    // another object for the caller. Only its false result becomes an error.
                    if (false==PictureProcessArithm.Gray2Mono(pcBmp,nR,nT,bNeedAjust))
                    {
                        // The message is the step name in a bracketed tag, followed by the text
                        // PictureProcessArithm left in its own static LastError, which the failing
                        // routine must have set before this line reads it.
                        LastError = "[算法:"+strFuncName+"] "+PictureProcessArithm.LastError;
                        return false;
                    }
                }
                else if (strFuncName == "expand")
                {
                    int nWin = 0;
                    bool bSmooth = false;
                    try
                    {
                        if (strParam.Length >= 1)
                            nWin = Convert.ToInt32(strParam[0]);
                        // Unlike the Compare pattern, Convert.ToBoolean accepts only "True" or
                        // "False" in any case and throws on anything else, such as "1". In that
                        // case bSmooth keeps false.
                        if (strParam.Length > 1)
                            bSmooth = Convert.ToBoolean(strParam[1]);
                    }
                    catch (System.Exception ) { }

                    if (false == PictureProcessArithm.expand(pcBmp, nWin, bSmooth))
                    {
                        LastError = "[算法:" + strFuncName + "] " + PictureProcessArithm.LastError;
                        return false;
                    }
                }
                else if (strFuncName == "erode")
                {
                    int nWin = 0;
                    bool bSmooth = false;
                    try
                    {
                        if (strParam.Length >= 1)
                            nWin = Convert.ToInt32(strParam[0]);
                        if (strParam.Length > 1)
                            bSmooth = Convert.ToBoolean(strParam[1]);
                    }
                    catch (System.Exception ) { }

                    if (false == PictureProcessArithm.erode(pcBmp, nWin, bSmooth))
                    {
                        LastError = "[算法:" + strFuncName + "] " + PictureProcessArithm.LastError;
                        return false;
                    }
                }
                else if (strFuncName == "expandKeepShape")
                {
                    int nWin = 0;
                    // A missing or unparsable ratio keeps 0.5. "3,0.8" gives nWin 3 and fRatio
                    // 0.8, parsed with the current culture's decimal separator.
                    float fRatio = 0.5f;
                    try
                    {
                        if (strParam.Length >= 1)
                            nWin = Convert.ToInt32(strParam[0]);
                        if (strParam.Length > 1)
                            fRatio = Convert.ToSingle(strParam[1]);
                    }
                    catch (System.Exception ) { }

                    if (false == PictureProcessArithm.expandKeepShape(pcBmp, nWin, fRatio))
                    {
                        LastError = "[算法:" + strFuncName + "] " + PictureProcessArithm.LastError;
                        return false;
                    }
                }
                else if (strFuncName == "erodeKeepShape")
                {
                    int nWin = 0;
                    float fRatio = 0.5f;
                    try
                    {
                        if (strParam.Length >= 1)
                            nWin = Convert.ToInt32(strParam[0]);
                        if (strParam.Length > 1)
                            fRatio = Convert.ToSingle(strParam[1]);
                    }
                    catch (System.Exception ) { }

                    if (false == PictureProcessArithm.erodeKeepShape(pcBmp, nWin, fRatio))
                    {
                        LastError = "[算法:" + strFuncName + "] " + PictureProcessArithm.LastError;
                        return false;
                    }
                }
                else if (strFuncName == "AutoThreshold")
                {
                    // Takes no parameters, so any text the step carries is ignored.
                    if (false == PictureProcessArithm.AutoThreshold(pcBmp))
                    {
                        LastError = "[算法:" + strFuncName + "] " + PictureProcessArithm.LastError;
                        return false;
                    }
                }
                else if (strFuncName == "inverseGray")
                {
                    if (false == PictureProcessArithm.inverseGray(pcBmp))
                    {
                        LastError = "[算法:" + strFuncName + "] " + PictureProcessArithm.LastError;
                        return false;
                    }
                }
                else if (strFuncName == "Gamma")
                {
                    float fRatio = 1;
                    try
                    {
                        // Parsed as double and narrowed to float, so a decimal such as "2.5" is
                        // accepted; an empty string keeps 1.
                        if (strParam.Length >= 1)
                            fRatio = (float)Convert.ToDouble(strParam[0]);
                    }
                    catch (System.Exception ) { }

                    if (false == PictureProcessArithm.Gamma(pcBmp, fRatio))
                    {
                        LastError = "[算法:" + strFuncName + "] " + PictureProcessArithm.LastError;
                        return false;
                    }
                }
                else if (strFuncName == "Bigamma")
                {
                    float fRatio = 1;
                    try
                    {
                        if (strParam.Length >= 1)
                            fRatio = (float)Convert.ToDouble(strParam[0]);
                    }
                    catch (System.Exception ) { }

                    if (false == PictureProcessArithm.Bigamma(pcBmp, fRatio))
                    {
                        LastError = "[算法:" + strFuncName + "] " + PictureProcessArithm.LastError;
                        return false;
                    }
                }
                else if (strFuncName == "fitHistogram")
                {
                    float fTop = 0.005f;
                    float fBottom = 0.005f;
                    try
                    {
                        if (strParam.Length >= 1)
                            fTop = (float)Convert.ToDouble(strParam[0]);
                        // Length >= 2 is the same test as the > 1 used elsewhere. With only
                        // "0.01", fTop becomes 0.01 and fBottom keeps 0.005.
                        if (strParam.Length >= 2)
                            fBottom = (float)Convert.ToDouble(strParam[1]);
                    }
                    catch (System.Exception ) { }

                    if (false == PictureProcessArithm.fitHistogram(pcBmp, fTop,fBottom))
                    {
                        LastError = "[算法:" + strFuncName + "] " + PictureProcessArithm.LastError;
                        return false;
                    }
                }
                else if (strFuncName == "AdjustGray")
                {
                    // A single integer with default 0. A decimal such as "128.5" makes
                    // Convert.ToInt32 throw, so 0 is kept.
                    int nGrayMean = 0;
                    try
                    {
                        if (strParam.Length >= 1)
                            nGrayMean = Convert.ToInt32(strParam[0]);
                    }
                    catch (System.Exception ) { }

                    if (false == PictureProcessArithm.AdjustGray(pcBmp, nGrayMean))
                    {
                        LastError = "[算法:" + strFuncName + "] " + PictureProcessArithm.LastError;
                        return false;
                    }
                }
                else if (strFuncName == "findDetail")
                {
                    // Six positional values: the window size, then five flags in the order of the
                    // call below. A flag given as anything but "True" becomes false, so "5,False"
                    // sets nWindowsSize to 5 and bSmoothToBlock to false and keeps the other four
                    // defaults.
                    int nWindowsSize = 3;
                    bool bSmoothToBlock = true;
                    bool bSameGray = false;
                    bool bkeepLineAloneArea = true;
                    bool bkeepBorder = true;
                    bool bkeepSinglePoint = true;

                    try
                    {
                        if (strParam.Length >= 1)
                            nWindowsSize = Convert.ToInt32(strParam[0]);
                        if (strParam.Length > 1)
                        {
                            if (string.Compare(strParam[1], "True",true )==0)
                                bSmoothToBlock = true;
                            else
                                bSmoothToBlock = false;
                        }
                        if (strParam.Length > 2)
                        {
                            if (string.Compare(strParam[2], "True", true) == 0)
                                bSameGray = true;
                            else
                                bSameGray = false;
                        }
                        if (strParam.Length > 3)
                        {
                            if (string.Compare(strParam[3], "True", true) == 0)
                                bkeepLineAloneArea = true;
                            else
                                bkeepLineAloneArea = false;
                        }
                        if (strParam.Length > 4)
                        {
                            if (string.Compare(strParam[4], "True", true) == 0)
                                bkeepBorder = true;
                            else
                                bkeepBorder = false;
                        }
                        if (strParam.Length > 5)
                        {
                            if (string.Compare(strParam[5], "True", true) == 0)
                                bkeepSinglePoint = true;
                            else
                                bkeepSinglePoint = false;
                        }
                    }
                    catch (System.Exception ) { }

                    if (false == PictureProcessArithm.findDetail(pcBmp, nWindowsSize, bSmoothToBlock, bSameGray, bkeepLineAloneArea, bkeepBorder, bkeepSinglePoint))
                    {
                        LastError = "[算法:" + strFuncName + "] " + PictureProcessArithm.LastError;
                        return false;
                    }
                }
                else if (strFuncName == "filterDetail")
                {
                    // Same layout as findDetail without its fourth and sixth flags: a window size,
                    // then three flags.
                    int nWindowsSize = 3;
                    bool bSmoothToBlock = true;
                    bool bSameGray = false;
                    bool bkeepBorder = true;

                    try
                    {
                        if (strParam.Length >= 1)
                            nWindowsSize = Convert.ToInt32(strParam[0]);
                        if (strParam.Length > 1)
                        {
                            if (string.Compare(strParam[1], "True", true) == 0)
                                bSmoothToBlock = true;
                            else
                                bSmoothToBlock = false;
                        }
                        if (strParam.Length > 2)
                        {
                            if (string.Compare(strParam[2], "True", true) == 0)
                                bSameGray = true;
                            else
                                bSameGray = false;
                        }
                        if (strParam.Length > 3)
                        {
                            if (string.Compare(strParam[3], "True", true) == 0)
                                bkeepBorder = true;
                            else
                                bkeepBorder = false;
                        }
                    }
                    catch (System.Exception ) { }

                    if (false == PictureProcessArithm.filterDetail(pcBmp, nWindowsSize, bSmoothToBlock, bSameGray, bkeepBorder))
                    {
                        LastError = "[算法:" + strFuncName + "] " + PictureProcessArithm.LastError;
                        return false;
                    }
                }
                else if (strFuncName == "filterArea")
                {
                    int nAreaSmall = 1;
                    // Defaults apply when fewer than two numbers are given. The third value goes
                    // through Convert.ToBoolean, so it must read True or False, or it keeps true.
                    int nAreaBig = 10000000;
                    bool bMeanWindows = true;

                    try
                    {
                        if (strParam.Length >= 1)
                            nAreaSmall = Convert.ToInt32(strParam[0]);
                        if (strParam.Length > 1)
                            nAreaBig = Convert.ToInt32(strParam[1]);
                        if (strParam.Length > 2)
                            bMeanWindows = Convert.ToBoolean(strParam[2]);
                    }
                    catch (System.Exception ) { }

                    if (false == PictureProcessArithm.filterArea(pcBmp, nAreaSmall, nAreaBig, bMeanWindows))
                    {
                        LastError = "[算法:" + strFuncName + "] " + PictureProcessArithm.LastError;
                        return false;
                    }
                }
                else if (strFuncName == "keepArea")
                {
                    // Read the same way as filterArea: two integers, then a Convert.ToBoolean
                    // flag.
                    int nAreaSmall = 1;
                    int nAreaBig = 10000000;
                    bool bMeanWindows = true;

                    try
                    {
                        if (strParam.Length >= 1)
                            nAreaSmall = Convert.ToInt32(strParam[0]);
                        if (strParam.Length > 1)
                            nAreaBig = Convert.ToInt32(strParam[1]);
                        if (strParam.Length > 2)
                            bMeanWindows = Convert.ToBoolean(strParam[2]);
                    }
                    catch (System.Exception ) { }

                    if (false == PictureProcessArithm.keepArea(pcBmp, nAreaSmall, nAreaBig, bMeanWindows))
                    {
                        LastError = "[算法:" + strFuncName + "] " + PictureProcessArithm.LastError;
                        return false;
                    }
                }
                else if (strFuncName == "getSubGray")
                {
                    // Ignores the parameter text and crops to the step's ROI. With a zero width or
                    // height the condition short-circuits before getSub, nothing is cropped and
                    // the step succeeds. This getSub takes the bitmap by ref, so the caller may
                    // afterwards hold a different Bitmap.
                    if (ROI.Width > 0 && ROI.Height > 0 && false == PictureProcessArithm.getSub(ref pcBmp, ROI.Width, ROI.Height, ROI.X, ROI.Y))
                    {
                        LastError = "[算法:" + strFuncName + "] " + PictureProcessArithm.LastError;
                        return false;
                    }
                }
                else if (strFuncName == "FastBlur")
                {
                    int nRadius = 1;
                    try
                    {
                        // Read through float and cast to int, which truncates toward zero: "2.7"
                        // gives radius 2 and "-1.5" gives -1.
                        if (strParam.Length >= 1)
                            nRadius = (int)Convert.ToSingle(strParam[0]);
                    }
                    catch (System.Exception ) { }

                    if (false == PictureProcessArithm.FastBlur(pcBmp, nRadius))
                    {
                        LastError = "[算法:" + strFuncName + "] " + PictureProcessArithm.LastError;
                        return false;
                    }
                }
                else if (strFuncName == "GaussianBlur")
                {
                    // sigma is parsed as double and narrowed to float. The second value sets
                    // bKeepEdge by the case-insensitive "True" rule.
                    float sigma = 1;
                    bool bKeepEdge = false;
                    try
                    {
                        if (strParam.Length >= 1)
                            sigma = (float)Convert.ToDouble(strParam[0]);
                        if (strParam.Length > 1)
                        {
                            if (string.Compare(strParam[1], "True", true) == 0)
                                bKeepEdge = true;
                            else
                                bKeepEdge = false;
                        }
                    }
                    catch (System.Exception ) { }

                    if (false == PictureProcessArithm.GaussianBlur(pcBmp, sigma, bKeepEdge))
                    {
                        LastError = "[算法:" + strFuncName + "] " + PictureProcessArithm.LastError;
                        return false;
                    }
                }
                else if (strFuncName == "adjustContrast")
                {
                    float fRatio = 1;
                    int nThresh = 0;
                    try
                    {
                        if (strParam.Length >= 1)
                            fRatio = (float)Convert.ToDouble(strParam[0]);
                        if (strParam.Length > 1)
                            nThresh = Convert.ToInt32(strParam[1]);
                    }
                    catch (System.Exception ) { }

                    if (false == PictureProcessArithm.adjustContrast(pcBmp, fRatio,nThresh))
                    {
                        LastError = "[算法:" + strFuncName + "] " + PictureProcessArithm.LastError;
                        return false;
                    }
                }
                else if (strFuncName == "adjustContrastExt")
                {
                    // Same first two values as adjustContrast, plus a third that defaults to 255.
                    // All three go to the four-argument overload of adjustContrast.
                    float fRatio = 1;
                    int nThresh = 0;
                    int nMaxValue = 255;
                    try
                    {
                        if (strParam.Length >= 1)
                            fRatio = (float)Convert.ToDouble(strParam[0]);
                        if (strParam.Length > 1)
                            nThresh = Convert.ToInt32(strParam[1]);
                        if (strParam.Length > 2)
                            nMaxValue = Convert.ToInt32(strParam[2]);
                    }
                    catch (System.Exception ) { }

                    if (false == PictureProcessArithm.adjustContrast(pcBmp, fRatio, nThresh,nMaxValue))
                    {
                        LastError = "[算法:" + strFuncName + "] " + PictureProcessArithm.LastError;
                        return false;
                    }
                }
                else if (strFuncName == "correctBrightnessLinear")
                {
                    // An integer, then a flag. "10" alone keeps bNeedThresh true.
                    int nBrightness = 0;
                    bool bNeedThresh = true;
                    try
                    {
                        if (strParam.Length >= 1)
                            nBrightness = Convert.ToInt32(strParam[0]);
                        if (strParam.Length > 1)
                        {
                            if (string.Compare(strParam[1], "True", true) == 0)
                                bNeedThresh = true;
                            else
                                bNeedThresh = false;
                        }
                    }
                    catch (System.Exception ) { }

                    if (false == PictureProcessArithm.correctBrightnessLinear(pcBmp, nBrightness, bNeedThresh))
                    {
                        LastError = "[算法:" + strFuncName + "] " + PictureProcessArithm.LastError;
                        return false;
                    }
                }
                else if (strFuncName == "MaxValue")
                {
                    // MaxValue, MinValue and findBorder call MaxValueGray, MinValueGray and
                    // findBorderGray. Each reads one integer, default 0.
                    int nThresh = 0;
                    try
                    {
                        if (strParam.Length >= 1)
                            nThresh = Convert.ToInt32(strParam[0]);
                    }
                    catch (System.Exception ) { }

                    if (false == PictureProcessArithm.MaxValueGray(pcBmp, nThresh))
                    {
                        LastError = "[算法:" + strFuncName + "] " + PictureProcessArithm.LastError;
                        return false;
                    }
                }
                else if (strFuncName == "MinValue")
                {
                    int nThresh = 0;
                    try
                    {
                        if (strParam.Length >= 1)
                            nThresh = Convert.ToInt32(strParam[0]);
                    }
                    catch (System.Exception ) { }

                    if (false == PictureProcessArithm.MinValueGray(pcBmp, nThresh))
                    {
                        LastError = "[算法:" + strFuncName + "] " + PictureProcessArithm.LastError;
                        return false;
                    }
                }
                else if (strFuncName == "findBorder")
                {
                    int nThresh = 0;
                    try
                    {
                        if (strParam.Length >= 1)
                            nThresh = Convert.ToInt32(strParam[0]);
                    }
                    catch (System.Exception ) { }

                    if (false == PictureProcessArithm.findBorderGray(pcBmp, nThresh))
                    {
                        LastError = "[算法:" + strFuncName + "] " + PictureProcessArithm.LastError;
                        return false;
                    }
                }
                else if (strFuncName == "correctBrightness")
                {
                    float fBrighttess = 0;
                    try
                    {
                        if (strParam.Length >= 1)
                            fBrighttess = Convert.ToSingle(strParam[0]);
                    }
                    catch (System.Exception ) { }

                    PictureProcessArithm.correctBrightness(pcBmp, fBrighttess);
                }
                else if (strFuncName == "flip")
                {
                    // Split always supplies a first element, so bFlipX is always taken from it.
                    // Empty parameter text makes it false, not the initial true.
                    bool bFlipX = true;
                    bool bFlipY = false;
                    try
                    {
                        if (strParam.Length >= 1)
                        {
                            if (string.Compare(strParam[0], "True", true) == 0)
                                bFlipX = true;
                            else
                                bFlipX = false;
                        }
                        if (strParam.Length > 1)
                        {
                            if (string.Compare(strParam[1], "True", true) == 0)
                                bFlipY = true;
                            else
                                bFlipY = false;
                        }
                    }
                    catch (System.Exception ) { }

                    if (false == PictureProcessArithm.flip(pcBmp, bFlipX, bFlipY))
                    {
                        LastError = "[算法:" + strFuncName + "] " + PictureProcessArithm.LastError;
                        return false;
                    }
                }
                else if (strFuncName == "extractBorder")
                {
                    // As in flip, bX always comes from the first field, so empty text makes it
                    // false.
                    bool bX = true;
                    bool bY = false;
                    try
                    {
                        if (strParam.Length >= 1)
                        {
                            if (string.Compare(strParam[0], "True", true) == 0)
                                bX = true;
                            else
                                bX = false;
                        }
                        if (strParam.Length > 1)
                        {
                            if (string.Compare(strParam[1], "True", true) == 0)
                                bY = true;
                            else
                                bY = false;
                        }
                    }
                    catch (System.Exception ) { }

                    if (false == PictureProcessArithm.extractBorder(pcBmp, bX, bY))
                    {
                        LastError = "[算法:" + strFuncName + "] " + PictureProcessArithm.LastError;
                        return false;
                    }
                }
                else if (strFuncName == "NoiseIsolation")
                {
                    // vThresh goes through float and truncation as in FastBlur. The flag follows
                    // the case-insensitive "True" rule.
                    int vThresh = 1;
                    bool bPseudo_separation_hole_pixels = false;
                    try
                    {
                        if (strParam.Length >= 1)
                            vThresh = (int)Convert.ToSingle(strParam[0]);
                        if (strParam.Length > 1)
                        {
                            if (string.Compare(strParam[1], "True", true) == 0)
                                bPseudo_separation_hole_pixels = true;
                            else
                                bPseudo_separation_hole_pixels = false;
                        }
                    }
                    catch (System.Exception ) { }

                    if (false == PictureProcessArithm.NoiseIsolation(pcBmp, vThresh, bPseudo_separation_hole_pixels))
                    {
                        LastError = "[算法:" + strFuncName + "] " + PictureProcessArithm.LastError;
                        return false;
                    }
                }
                else if (strFuncName == "findThreadObjects")
                {
                    // The first two values are truncated from float and the third is a float:
                    // "12.9,4,0.3" gives 12, 4 and 0.3.
                    int nNoiseIsolationSizeThr = 10;
                    int nConnectionSizeThr = 5;
                    float fGrayRatio = 0.5f;

                    try
                    {
                        if (strParam.Length >= 1)
                            nNoiseIsolationSizeThr = (int)Convert.ToSingle(strParam[0]);
                        if (strParam.Length > 1)
                            nConnectionSizeThr = (int)Convert.ToSingle(strParam[1]);
                        if (strParam.Length > 2)
                            fGrayRatio = Convert.ToSingle(strParam[2]);
                    }
                    catch (System.Exception ) { }

                    if (false == PictureProcessArithm.findThreadObjects(pcBmp, nNoiseIsolationSizeThr, nConnectionSizeThr, fGrayRatio))
                    {
                        LastError = "[算法:" + strFuncName + "] " + PictureProcessArithm.LastError;
                        return false;
                    }
                }
                else if (strFuncName == "ShadingCorrection")
                {
                    // Iteration count defaults to 5 and is truncated from float.
                    int nIteration = 5;
                    try
                    {
                        if (strParam.Length >= 1)
                            nIteration = (int)Convert.ToSingle(strParam[0]);
                    }
                    catch (System.Exception ) { }

                    if (false == PictureProcessArithm.ShadingCorrection(pcBmp, nIteration))
                    {
                        LastError = "[算法:" + strFuncName + "] " + PictureProcessArithm.LastError;
                        return false;
                    }
                }
                else if (strFuncName == "strengthBorder")
                {
                    float fRatio = 1;
                    try
                    {
                        if (strParam.Length >= 1)
                            fRatio = Convert.ToSingle(strParam[0]);
                    }
                    catch (System.Exception ) { }

                    if (false == PictureProcessArithm.strengthBorder(pcBmp, fRatio))
                    {
                        LastError = "[算法:" + strFuncName + "] " + PictureProcessArithm.LastError;
                        return false;
                    }
                }
                else if (strFuncName == "RemoveDarkOrBrightNoise")
                {
                    // With only "8", nNoiseSize is 8 and bRemoveBright stays false.
                    int nNoiseSize = 10;
                    bool bRemoveBright = false;
                    try
                    {
                        if (strParam.Length >= 1)
                            nNoiseSize=(int)Convert.ToSingle(strParam[0]);
                        if (strParam.Length >= 2)
                        {
                            if (string.Compare(strParam[1], "True", true) == 0)
                                bRemoveBright = true;
                            else
                                bRemoveBright = false;
                        }
                    }
                    catch (System.Exception ) { }

                    if (false == PictureProcessArithm.RemoveDarkOrBrightNoise(pcBmp, nNoiseSize,bRemoveBright))
                    {
                        LastError = "[算法:" + strFuncName + "] " + PictureProcessArithm.LastError;
                        return false;
                    }
                }
                else if (strFuncName == "DIB2Gray")
                {
                    // DIB2Gray takes the bitmap by ref and may replace it. The single value,
                    // default 0, is truncated from float.
                    int nWidthBytes = 0;
                    try
                    {
                        if (strParam.Length >= 1)
                            nWidthBytes = (int)Convert.ToSingle(strParam[0]);
                    }
                    catch (System.Exception ) { }

                    if (false == PictureProcessArithm.DIB2Gray(ref pcBmp,nWidthBytes))
                    {
                        LastError = "[算法:" + strFuncName + "] " + PictureProcessArithm.LastError;
                        return false;
                    }
                }
                else if (strFuncName == "enlargeGray")
                {                   
                    int nFillWindowsSize = 5;
                    float fAlpha = 3;
                    try
                    {
                        if (strParam.Length >= 1)
                            nFillWindowsSize = (int)Convert.ToSingle(strParam[0]);
                        if (strParam.Length > 1)
                            fAlpha = Convert.ToSingle(strParam[1]);
                    }
                    catch (System.Exception ) { }

                    if (false == PictureProcessArithm.enlargeGray(pcBmp, nFillWindowsSize,fAlpha))
                    {
                        LastError = "[算法:" + strFuncName + "] " + PictureProcessArithm.LastError;
                        return false;
                    }
                }
                else if (strFuncName == "scale")
                {
                    float fScaleX = 1f;
                    float fScaleY = 1f;
                    try
                    {
                        if (strParam.Length >= 1)
                            fScaleX = Convert.ToSingle(strParam[0]);
                        if (strParam.Length > 1)
                            fScaleY = Convert.ToSingle(strParam[1]);
                    }
                    catch (System.Exception ) { }

                    // Both factors are clamped to the range 0.1 to 10 after parsing: "20,0.05"
                    // becomes 10 and 0.1, and unparsable text keeps 1.
                    if (fScaleX < 0.1) fScaleX = 0.1f;
                    if (fScaleX > 10) fScaleX = 10f;

                    if (fScaleY < 0.1) fScaleY = 0.1f;
                    if (fScaleY > 10) fScaleY = 10f;

                    // Returns a Bitmap, or null on failure. On null, pcBmp is left as it was and
                    // is not disposed.
                    Bitmap pcScaled = PictureProcessArithm.scale(pcBmp, fScaleX, fScaleY);
                    if (pcScaled == null)
                    {
                        LastError = "[算法:" + strFuncName + "] " + PictureProcessArithm.LastError;
                        return false;
                    }
                    else
                    {
                        // The old bitmap is disposed before the ref is redirected, so any other
                        // reference the caller kept to it can no longer be used.
                        pcBmp.Dispose();
                        pcBmp = pcScaled;
                    }
                }
                else if (strFuncName == "denoiseXY")
                {
                    // Parameter order is flag first, then window size, the reverse of the other
                    // branches: "False,7" sets bUseMax to false and nWindowsSize to 7.
                    int nWindowsSize = 5;
                    bool bUseMax = true;
                    try
                    {
                        // The first field always exists, so bUseMax follows it, and empty
                        // parameter text sets it false.
                        if (strParam.Length >= 1)
                        {
                            if (string.Compare(strParam[0], "True", true) == 0)
                                bUseMax = true;
                            else
                                bUseMax = false;
                        }
                        if (strParam.Length > 1)
                            nWindowsSize = Convert.ToInt32(strParam[1]);
                    }
                    catch (System.Exception ) { }

                    if (false == PictureProcessArithm.MiddleValueXYOr(pcBmp, bUseMax, nWindowsSize))
                    {
                        LastError = "[算法:" + strFuncName + "] " + PictureProcessArithm.LastError;
                        return false;
                    }
                }
            }


            // These branches lie outside the else-if chain and are tested for every name. Their
            // names differ from those above, so at most one step body still runs per call.
            if (strFuncName == "adjustBrightnessLinear")
            {
                int nStart = 0;
                int nStop = 0;
                int nTopThreh = 0;
                int nBottomThreh = 0;
                try
                {
                    if (strParam.Length >= 1)
                        nStart = Convert.ToInt32(strParam[0]);
                    if (strParam.Length > 1)
                        nStop = Convert.ToInt32(strParam[1]);
                    if (strParam.Length > 2)
                        nTopThreh = Convert.ToInt32(strParam[2]);
                    if (strParam.Length > 3)
                        nBottomThreh = Convert.ToInt32(strParam[3]);
                }
                catch (System.Exception ) { }

                if (false == PictureProcessArithm.adjustBrightnessLinear(pcBmp, nStart, nStop, nTopThreh, nBottomThreh))
                {
                    LastError = "[算法:" + strFuncName + "] " + PictureProcessArithm.LastError;
                    return false;
                }
            }

            if (strFuncName == "smartBrightnessCorrect")
            {
                int nSharpen = 3;
                int nEnhance = 0;
                int nBrightness = 0;
                try
                {
                    if (strParam.Length >= 1)
                        nSharpen = Convert.ToInt32(strParam[0]);
                    if (strParam.Length > 1)
                        nEnhance = Convert.ToInt32(strParam[1]);
                    if (strParam.Length > 2)
                        nBrightness = Convert.ToInt32(strParam[2]); 
                }
                catch (System.Exception ) { }

                // The text is read as sharpen, enhance, brightness, but the call takes brightness
                // first: "3,1,20" passes 20, 3, 1.
                if (false == PictureProcessArithm.smartBrightnessCorrect(pcBmp, nBrightness, nSharpen, nEnhance))
                {
                    LastError = "[算法:" + strFuncName + "] " + PictureProcessArithm.LastError;
                    return false;
                }
            }

            if (strFuncName == "MaxMinGray")
            {
                // Defaults 3 and 0 are used for any value that is missing or fails to parse.
                int nMax = 3;
                int nMin = 0;
                try
                {
                    if (strParam.Length >= 1)
                        nMax = Convert.ToInt32(strParam[0]);
                    if (strParam.Length > 1)
                        nMin = Convert.ToInt32(strParam[1]);
                }
                catch (System.Exception ) { }

                if (false == PictureProcessArithm.MaxMinGray(pcBmp, nMax,nMin))
                {
                    LastError = "[算法:" + strFuncName + "] " + PictureProcessArithm.LastError;
                    return false;
                }
            }
            if (strFuncName == "TopHistogramGray")
            {
                // One float, default 0.01. BottomHistogramGray below reads its value the same way.
                float fPercent = 0.01f;
                try
                {
                    if (strParam.Length >= 1)
                        fPercent = Convert.ToSingle(strParam[0]);
                }
                catch (System.Exception ) { }

                if (false == PictureProcessArithm.TopHistogramGray(pcBmp, fPercent))
                {
                    LastError = "[算法:" + strFuncName + "] " + PictureProcessArithm.LastError;
                    return false;
                }
            }
            if (strFuncName == "BottomHistogramGray")
            {
                float fPercent = 0.01f;
                try
                {
                    if (strParam.Length >= 1)
                        fPercent = Convert.ToSingle(strParam[0]);
                }
                catch (System.Exception ) { }

                if (false == PictureProcessArithm.BottomHistogramGray(pcBmp, fPercent))
                {
                    LastError = "[算法:" + strFuncName + "] " + PictureProcessArithm.LastError;
                    return false;
                }
            }



            // Reached by every branch that succeeds and by any name that matched nothing.
            return true;
        }

        /// <summary>
        /// Runs the steps in array order and stops at the first failure, leaving later steps unrun
        /// and LastError holding that step's message. Steps already applied stay applied to pcBmp.
        /// An empty array returns true.
        /// </summary>
        public bool exeArithms(FuncInfo[] apcFunInfo, ref Bitmap pcBmp)
        {
            bool bSuccess = true;
            for (int i = 0; i < apcFunInfo.Length; i++)
            {
                FuncInfo pcInfo = apcFunInfo[i];
                // A disabled step, or one whose position is past the name table, is skipped
                // silently.
                if (pcInfo.m_bEnable == true && pcInfo.m_nArithmPos < m_apcFuncInfo.Length)
                {
                    string strName = m_apcFuncInfo[pcInfo.m_nArithmPos].Name;
                    // A positive ROI on any step except getSubGray makes the step run on a cut-out
                    // copy. getSubGray always takes the else path, because its ROI is the crop
                    // itself and the result must replace the whole bitmap.
                    if (strName.CompareTo("getSubGray") != 0 && pcInfo.m_ROI.Width>0&&pcInfo.m_ROI.Height>0)
                    {
                        // This getSub overload returns the region as a separate Bitmap; its
                        // arguments are width, height, x, y.
                        Bitmap pcChildBmp = PictureProcessArithm.getSub(pcBmp, pcInfo.m_ROI.Width, pcInfo.m_ROI.Height, pcInfo.m_ROI.X, pcInfo.m_ROI.Y);
                        if (!exeArithm(strName, pcInfo.m_strParams, ref pcChildBmp, pcInfo.m_ROI))
                        {
                            bSuccess = false;
                            break;
                        }
                        // The processed region is written back at the ROI's top-left corner, and
                        // then the copy is disposed. exeArithm may have replaced pcChildBmp, and
                        // these lines use whatever it holds now.
                        PictureProcessArithm.setSub(pcBmp, pcChildBmp, pcInfo.m_ROI.X, pcInfo.m_ROI.Y);
                        pcChildBmp.Dispose();
                    }
                    else
                    {
                        // Whole-bitmap path. The ref lets scale, getSubGray or DIB2Gray give the
                        // caller a new object.
                        if (!exeArithm(strName, pcInfo.m_strParams, ref pcBmp,pcInfo.m_ROI))
                        {
                            bSuccess = false;
                            break;
                        }
                    }
                }
            }
            return bSuccess;
        }
    }

    /// <summary>
    /// Keeps one configuration per string ID: the step list loaded from XML and the last error from
    /// processBmp. The constructor is private, so instances come only from getInstance.
    /// </summary>
    public class Environment
    {
        /// <summary>
        /// Every Environment created by getInstance, keyed by ID. No code here removes entries.
        /// </summary>
        static Dictionary<string, Environment> s_mapThis = new Dictionary<string, Environment>();
        static Object s_pcLocker = new object();

        string m_strID = "";
        string m_strCorrectInfo = "";
        Rectangle m_pcROI = new Rectangle(0,0,0,0);
        /// <summary>
        /// Starts empty, so processBmp before any load runs no steps and returns true.
        /// loadBatchArithmXML replaces the whole array.
        /// </summary>
        BatchArithm.FuncInfo[] m_apcFuncInfo = new BatchArithm.FuncInfo[0];

        Environment()
        {

        }
        /// <summary>
        /// Returns the same object for the same ID on every call and creates it on first request.
        /// The lock on the dictionary serializes lookups, so two threads asking for a new ID get
        /// one object.
        /// </summary>
        public static Environment getInstance(string strID)
        {
            lock (s_mapThis)
            {
                if (!s_mapThis.ContainsKey(strID))
                    s_mapThis.Add(strID, new Environment());
                Environment pc = s_mapThis[strID];
                // Rewritten on each call with the key the object is stored under, so it always
                // matches.
                pc.m_strID = strID;
                return pc;
            }
        }
        /// <summary>
        /// Copied from BatchArithm only when processBmp fails. Older text stays until the next
        /// failure.
        /// </summary>
        public string LastError
        {
            get;
            set;
        }

        /// <summary>
        /// Opens the settings dialog modally on the given bitmap and current XML. On OK, strXML is
        /// replaced by the dialog's XMLString and true is returned; on any other result, strXML
        /// stays as passed and false is returned. Being static, it touches no Environment.
        /// </summary>
        public static bool showConfigWindow(Bitmap pcBmp,ref string strXML)
        {
            frmSetting pcSettingUI = new frmSetting(pcBmp, strXML);
            if (pcSettingUI.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                strXML = pcSettingUI.XMLString;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Parses each &lt;Arithm&gt; element in order into a FuncInfo. The body is
        /// "enable;position;parameters" with an optional fourth field "x,y,w,h". For example,
        /// &lt;Arithm&gt;True;3;5,True;10,20,100,50&lt;/Arithm&gt; gives an enabled step at table
        /// position 3 with parameters "5,True" and an ROI at 10,20 of size 100x50. Text outside the
        /// elements is ignored.
        /// </summary>
        public void loadBatchArithmXML(string strXML)
        {
            ArrayList alList = new ArrayList();
            while (true)
            {
                // Takes the first element and removes it from this method's copy of the XML, so
                // the loop moves forward. An empty result ends the loop, whether no element is
                // left or the element's body is empty.
                string strLine = getAndRemoveBody(ref strXML, "<Arithm>", "</Arithm>");
                if (strLine.Length <= 0) 
                    break;
                // Fields are split on ';', so parameter text cannot hold a semicolon. Bodies with
                // fewer than three fields are dropped, and fields after the fourth are ignored.
                string[] strParam = strLine.Split(';');
                if (strParam.Length >= 3)
                {
                    BatchArithm.FuncInfo pcInfo = new BatchArithm.FuncInfo();
                    // Same case-insensitive rule as in exeArithm: anything but "True" disables the
                    // step.
                    if (string.Compare(strParam[0], "True",true) == 0)
                        pcInfo.m_bEnable = true;
                    else
                        pcInfo.m_bEnable = false;
                    try
                    {
                        // A position that is not an integer skips this element through continue,
                        // and no step is added.
                        pcInfo.m_nArithmPos = Convert.ToInt32(strParam[1]);
                    }
                    catch (System.Exception ) { continue; }
                    pcInfo.m_strParams = strParam[2];

                    if (strParam.Length >= 4)
                    {
                        // The ROI is set only when exactly four integers are present. "10,20,100"
                        // or "a,20,100,50" leave the empty rectangle, so the step runs on the
                        // whole bitmap.
                        string[] strTemp = strParam[3].Split(',');
                        int x, y, w, h;
                        if (strTemp.Length==4 && int.TryParse(strTemp[0],out x) && int.TryParse(strTemp[1], out y) 
                            && int.TryParse(strTemp[2], out w)&& int.TryParse(strTemp[3], out h))
                        {
                            pcInfo.m_ROI.X = x;
                            pcInfo.m_ROI.Y = y;
                            pcInfo.m_ROI.Width = w;
                            pcInfo.m_ROI.Height = h;
                        }
                    }
                    alList.Add(pcInfo);
                    
                }
            }

            // The previous list is replaced even when nothing parsed, so loading XML with no valid
            // element clears all steps.
            m_apcFuncInfo = new BatchArithm.FuncInfo[alList.Count];
            for (int i = 0; i < m_apcFuncInfo.Length; i++)
            {
                m_apcFuncInfo[i] = (BatchArithm.FuncInfo)alList[i];
            }
        }

        /// <summary>
        /// Runs this environment's steps on pcBmp. The ref is needed because a step can replace the
        /// bitmap object. On failure, LastError takes BatchArithm's message, read at once because
        /// that instance is shared by every Environment.
        /// </summary>
        public bool processBmp(ref Bitmap pcBmp)
        {
            // An 8-bit indexed bitmap first gets a gray ramp palette, with entry i set to (i,i,i),
            // so each index shows as the gray level of the same value.
            if (pcBmp.PixelFormat == PixelFormat.Format8bppIndexed)
            {
                ColorPalette pcPalette = pcBmp.Palette;
                for (int i = 0; i < pcPalette.Entries.Length; i++)
                    pcPalette.Entries[i] = Color.FromArgb(i, i, i);
                // Bitmap.Palette returns a copy, so the edited palette takes effect only when it
                // is assigned back.
                pcBmp.Palette = pcPalette;
            }
            // Runs through the shared singleton, which resolves each step position against its own
            // name table.
            bool bOk = BatchArithm.Instance.exeArithms(m_apcFuncInfo, ref pcBmp);
            if (!bOk)
            {
                LastError = BatchArithm.Instance.LastError;
            }
            return bOk;
        }

        /// <summary>
        /// Extracts the text between the first head tag and the first tail tag, and removes head,
        /// body and tail from str. For
        /// "&lt;Arithm&gt;A&lt;/Arithm&gt;&lt;Arithm&gt;B&lt;/Arithm&gt;" the head is at 0 and the
        /// tail at 9; the body is the one character at 8, "A", and 18 characters are removed,
        /// leaving "&lt;Arithm&gt;B&lt;/Arithm&gt;".
        /// </summary>
        string getAndRemoveBody(ref string str, string strHeadTag, string strTailTag)
        {
            string strTemp = "";

            int nPosH = str.IndexOf(strHeadTag);
            int nPosT = str.IndexOf(strTailTag);


            // IndexOf gives -1 for a missing tag, so a missing tail fails nPosH < nPosT and a
            // missing head fails nPosH >= 0. In those cases, or when the first tail comes before
            // the first head, "" is returned and str is unchanged.
            if (nPosH < nPosT && nPosH >= 0 && nPosT < str.Length)
            {
                // The body starts right after the head tag and ends just before the tail tag.
                strTemp = str.Substring(nPosH + strHeadTag.Length, nPosT - nPosH - strHeadTag.Length);
                // The removal runs from the start of the head through the end of the tail.
                str = str.Remove(nPosH, nPosT - nPosH + strTailTag.Length);
            }
            return strTemp;
        }
    }
}
