/*
 * Wraps native colour routines: spectrum-to-CIE conversion, colour calibration and per-sample
 * correction. The calibrate methods flatten paired reference and measured samples into interleaved
 * float arrays and require at least 50 pairs. The native fitter returns how many coefficients it
 * wrote into a fixed buffer, and only that many are copied out. The resulting CalibrationInfo
 * array is what callers pass unchanged into correctCIExy or correctRGB. getColorBrightnessRatio
 * depends on BrightnessOperation's stored base exposure.
 */
using System;
using System.Runtime.InteropServices;

namespace LuxmeterColorimeterCaller
{
    public class ColorOperation
    {
        [DllImport("LuxmeterColorimeter.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern int calibrateCIExy(float[] pfCIExyDest, float[] pfCIExyTest, int nNum, double[] CalibrationInfo);

        [DllImport("LuxmeterColorimeter.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern int calibrateRGB(float[] pfRGBDest, float[] pfRGBTest, int nNum, double[] CalibrationInfo);

        [DllImport("LuxmeterColorimeter.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void correctCIExy(ref float x, ref float y, double[] CalibrationInfo);

        [DllImport("LuxmeterColorimeter.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void correctRGB(ref float R, ref float G, ref float B, double[] CalibrationInfo);

        [DllImport("LuxmeterColorimeter.dll", EntryPoint = "getColorBrightnessRatio", CallingConvention = CallingConvention.Cdecl)]
        protected static extern float getColorBrightnessRatioDll(float fCurPhyBrightness, float fCurPixBrightness, float fBaseExposureDivExposure);

        [DllImport("LuxmeterColorimeter.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void getCIExyFromSpectrum(float[] pfWaveLen, float[] pfWaveIntensity, int nNum, ref float pfCIEx, ref float pfCIEy, ref float pfY);

        [DllImport("LuxmeterColorimeter.dll", CallingConvention = CallingConvention.Cdecl)]
        protected static extern void getCIEXYZFromSpectrum(float[] pfWaveLen, float[] pfWaveIntensity, int nNum, ref Double pfCIEX, ref Double pfCIEY, ref Double pfCIEZ);

        /// <summary>
        /// Separate from BrightnessOperation.LastError, and likewise only set on failure.
        /// </summary>
        public static string LastError { get; set; } = "";


        /// <summary>
        /// One spectrum sample; arrays of these are split into wavelength and intensity arrays
        /// before the native call.
        /// </summary>
        public struct WaveInfo
        {
            public float WaveLen;
            public float WaveIntensity;
        }

        // 通过光谱 计算出对应的CIExy和Y（亮度）
        public static CIExyY getCIExyFromSpectrum(WaveInfo[] Spectrum)
        {
            // Parallel arrays of equal length, with the count taken from WaveLen.Length.
            float[] WaveLen = new float[Spectrum.Length];
            float[] WaveIntensity = new float[Spectrum.Length];

            for (int i = 0; i < WaveLen.Length; i++)
            {
                WaveLen[i] = Spectrum[i].WaveLen;
                WaveIntensity[i] = Spectrum[i].WaveIntensity;
            }

            float CIEx = 0;
            float CIEy = 0;
            float CIEY = 0;

            // The three locals start at zero and receive the x, y and Y results through ref.
            getCIExyFromSpectrum(WaveLen, WaveIntensity, WaveLen.Length, ref CIEx, ref CIEy, ref CIEY);

            CIExyY Result = new CIExyY();
            Result.x = CIEx;
            Result.y = CIEy;
            Result.Y = CIEY;

            return Result;
        }

        // 通过光谱 计算出对应的CIEXYZ
        public static CIEXYZ getCIEXYZFromSpectrum(WaveInfo[] Spectrum)
        {
            float[] WaveLen = new float[Spectrum.Length];
            float[] WaveIntensity = new float[Spectrum.Length];

            for (int i = 0; i < WaveLen.Length; i++)
            {
                WaveLen[i] = Spectrum[i].WaveLen;
                WaveIntensity[i] = Spectrum[i].WaveIntensity;
            }

            Double CIEX = 0;
            Double CIEY = 0;
            Double CIEZ = 0;

            // This variant returns doubles, so CIEXYZ keeps double precision instead of the float
            // used by CIExyY.
            getCIEXYZFromSpectrum(WaveLen, WaveIntensity, WaveLen.Length, ref CIEX, ref CIEY, ref CIEZ);

            CIEXYZ Result = new CIEXYZ();
            Result.X = CIEX;
            Result.Y = CIEY;
            Result.Z = CIEZ;

            return Result;
        }

        // 根据亮度计的亮度和像素亮度，计算修正的倍率
        public static float getColorBrightnessRatio(float CurPhyBrightness, float CurPixBrightness, float Exposure)
        {
            // Starting from 1, adjustLux leaves BaseExposure/Exposure. A base of 10 and an
            // exposure of 40 gives 0.25. Without an earlier setPixLuxPairs the base is 1.
            float BaseExposure = 1;
            BrightnessOperation.adjustLux(ref BaseExposure, Exposure);
            return getColorBrightnessRatioDll(CurPhyBrightness, CurPixBrightness, BaseExposure);
        }

        // 颜色标定
        public static bool calibrateCIExy(CIExy[] CIEDest, CIExy[] CIETest, out double[] CalibrationInfo)
        {
            // Assigned first so that the out parameter is a valid empty array on every failure
            // return.
            CalibrationInfo = new double[0];

            if (CIEDest.Length != CIETest.Length)
            {
                LastError = "CIEDest和CIETest的长度必须相同";
                return false;
            }

            // Lengths are already known to be equal, so checking one array enforces the 50-pair
            // minimum for both.
            if (CIEDest.Length < 50)    // 至少50组数据
            {
                LastError = "数据量不得小于50组";
                return false;
            }

            // Sample i occupies slots 2i and 2i+1; 60 samples make 120 floats per array.
            float[] CIEDestXY = new float[CIEDest.Length * 2];
            float[] CIETestXY = new float[CIETest.Length * 2];
            for (int i = 0; i < CIEDest.Length; i++)
            {
                CIEDestXY[i * 2 + 0] = CIEDest[i].x;
                CIEDestXY[i * 2 + 1] = CIEDest[i].y;

                CIETestXY[i * 2 + 0] = CIETest[i].x;
                CIETestXY[i * 2 + 1] = CIETest[i].y;
            }

            // The native fitter fills this fixed 100-double buffer and returns how many values it
            // used.
            double[] CalibrationInfoBuff = new double[100];
            int nCalibInfoLen = calibrateCIExy(CIEDestXY, CIETestXY, CIEDest.Length, CalibrationInfoBuff);
            // A return of 0 means no calibration could be derived, and CalibrationInfo stays
            // empty.
            if (nCalibInfoLen == 0)    // 没有标定出
            {
                LastError = "标定数据数据量不足";
                return false;
            }
            CalibrationInfo = new double[nCalibInfoLen];

            for (int i = 0; i < nCalibInfoLen; i++)
            {
                CalibrationInfo[i] = CalibrationInfoBuff[i];
            }
            return true;
        }

        // 根据标定信息 修正色度
        public static void correctCIExy(ref CIExy CIE, double[] CalibrationInfo)
        {
            // Because CIE is passed by ref, the caller's own x and y are overwritten with
            // corrected values.
            correctCIExy(ref CIE.x, ref CIE.y, CalibrationInfo);
        }

        // 颜色标定
        public static bool calibrateRGB(RGB[] DestRGB, RGB[] TestRGB, out double[] CalibrationInfo)
        {
            CalibrationInfo = new double[0];

            if (DestRGB.Length != TestRGB.Length)
            {
                LastError = "DestRGB和TestRGB的长度必须相同";
                return false;
            }

            if (DestRGB.Length < 50)    // 至少50组数据
            {
                LastError = "数据量不得小于50组";
                return false;
            }

            // Each sample takes three consecutive slots (R, G, B) at 3i, 3i+1 and 3i+2.
            float[] fDestRGB = new float[DestRGB.Length * 3];
            float[] fTestRGB = new float[TestRGB.Length * 3];
            for (int i = 0; i < DestRGB.Length; i++)
            {
                fDestRGB[i * 3 + 0] = DestRGB[i].R;
                fDestRGB[i * 3 + 1] = DestRGB[i].G;
                fDestRGB[i * 3 + 2] = DestRGB[i].B;

                fTestRGB[i * 3 + 0] = TestRGB[i].R;
                fTestRGB[i * 3 + 1] = TestRGB[i].G;
                fTestRGB[i * 3 + 2] = TestRGB[i].B;
            }

            // The same buffer-and-count handling as calibrateCIExy; only the returned length is
            // kept.
            double[] CalibrationInfoBuff = new double[100];
            int nCalibInfoLen = calibrateRGB(fDestRGB, fTestRGB, DestRGB.Length, CalibrationInfoBuff);
            if (nCalibInfoLen == 0)    // 没有标定出
            {
                LastError = "标定数据数据量不足";
                return false;
            }
            CalibrationInfo = new double[nCalibInfoLen];

            for (int i = 0; i < nCalibInfoLen; i++)
            {
                CalibrationInfo[i] = CalibrationInfoBuff[i];
            }
            return true;
        }

        // 根据标定信息 修正色度
        public static void correctRGB(ref RGB Color, double[] CalibrationInfo)
        {
            correctRGB(ref Color.R, ref Color.G, ref Color.B, CalibrationInfo);
        }
    }
}
