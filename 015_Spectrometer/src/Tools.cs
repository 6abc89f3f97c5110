/*
 * Wraps native WaveAnalyse.dll routines for peak and extremum search and pixel-wavelength
 * calibration, and adds managed smoothing and spectral-response correction of WaveData arrays.
 * Each wrapper copies WaveData fields into separate float arrays and calls the Cdecl import. It
 * then copies the results back, or maps the returned indexes to wavelengths. smoothWaveData
 * averages windows into Spine B-spline control points and resamples the curve.
 * SpectralResponseCorrect keeps one instance per ID, builds a ratio table per integer wavelength
 * with a Spine cubic spline, and applies it in correctSpectrum.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Spectrometer
{
    public class Tools
    {
        /// <summary>
        /// 获取极值点
        /// </summary>
        /// <param name="pfWaveLen">原波长数据首地址</param>
        /// <param name="pfWaveIntensity">原波长对应的光强数据首地址</param>
        /// <param name="nWaveNum">波长个数</param>
        /// <param name="pnExtremumBuff">存储极值点对应的下标的缓存区首地址</param>
        /// <param name="nBuffNum">缓存区长度</param>
        /// <param name="fTolerance">用作极值点分辨率，值越大，则极值点越少，值越小则极值点越多</param>
        /// <returns>成功则返回极值点数量，失败则返回负数</returns>
        [DllImport("WaveAnalyse.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int getOPD(float[] pfWaveLen,  
                                float[] pfWaveIntensity,
                                int nWaveNum,
                                int[] pnExtremumBuff,
                                int nBuffNum,
                                ref float pfTolerance);

        /// <summary>
        /// 获取高峰
        /// </summary>
        /// <param name="pfWaveLen">原波长数据首地址</param>
        /// <param name="pfWaveIntensity">原波长对应的光强数据首地址</param>
        /// <param name="nWaveNum">数据长度</param>
        /// <param name="nRadius">峰影左右间隔数据长度</param>
        /// <param name="pnPeakBuff">高峰对应波长下标的数据缓存首地址</param>
        /// <param name="nBuffNum">缓存区数据长度</param>
        /// <returns></returns>
        [DllImport("WaveAnalyse.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int getPeak(float[] pfWaveLen,
                                 float[] pfWaveIntensity,
                                 int nWaveNum,
                                 int  nRadius,
                                 int[] pnPeakBuff,
                                 int nBuffNum);

        /// <summary>
        /// 根据已知的波长和像素值，计算波长-像素-3次关系参数，要求已知波长值的个数不少于10个。
        /// </summary>
        /// <param name="pfPixel">原像素数据首地址</param>
        /// <param name="pfWaveLen">原波长数据首地址</param>
        /// <param name="nWaveNum">波长个数</param>
        /// <param name="pfCoef4f">结果数组首地址</param>
        /// <returns>成功返回true，否则返回false</returns>
        [DllImport("WaveAnalyse.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool getPix2WaveLenCalibration(float[] pfPixel,
                                                float[] pfWaveLen,
                                                int nWaveNum,
                                                float[] pfCoef4f);

        /// <summary>
        /// 根据波长值像素的关系，将已知波长值转换成对应像素值。
        /// </summary>
        /// <param name="pfPixWaveLen">既表示用来计算的波长值数组首地址，又用作存储返回计算的像素</param>
        /// <param name="nWaveNum">波长值个数</param>
        /// <param name="pfCoef4f">保存波长与像素关系的四个系数</param>
        [DllImport("WaveAnalyse.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void Pix2WaveLen([In, Out]float[] pfPixWaveLen,
                                     int nWaveNum,
                                     float[] pfCoef4f);

        /// <summary>
        /// 根据已知波长值计算对应像素值
        /// </summary>
        /// <param name="Waves">波长光强数据列表</param>
        /// <param name="Calibration">波长-像素关系的四个系数</param>
        public static void Pix2WaveLen(WaveData[] Waves, CalibrationInfo Calibration)
        {
            // Only WaveLen passes through the native call; Intensity stays as it is.
            float[] WaveLen = new float[Waves.Length];
            for (int i = 0; i < Waves.Length; i++)
                WaveLen[i] = Waves[i].WaveLen;
            // Coefficients reach the native routine in the order v0, v1, v2, v3.
            float[] coef4f = new float[4];
            coef4f[0] = Calibration.v0;
            coef4f[1] = Calibration.v1;
            coef4f[2] = Calibration.v2;
            coef4f[3] = Calibration.v3;
            // The import marks the array [In, Out], so the values the native routine writes come
            // back in WaveLen and are copied into each record.
            Pix2WaveLen(WaveLen, Waves.Length, coef4f);
            for (int i = 0; i < Waves.Length; i++)
                Waves[i].WaveLen = WaveLen[i];
        }

        /// <summary>
        /// 根据已知波长值及对应像素值计算出它们之间的关系，即四个参数值。要求已知值数量大于等于10
        /// </summary>
        /// <param name="Pixel">像素数组</param>
        /// <param name="WaveLen">波长数组</param>
        /// <param name="Calibration">波长-像素关系参数</param>
        /// <returns>成功返回true，否则返回false</returns>
        public static bool getPix2WaveLenCalibration(float[] Pixel, float[] WaveLen, out CalibrationInfo Calibration)
        {
            // On any failure the out value holds all-zero coefficients.
            Calibration = new CalibrationInfo();
            if(Pixel.Length!=WaveLen.Length)
            {
                LastError = "像素数量和波长数量必须相同";
                return false;
            }
            float[] Result = new float[4];
            // Any false return from the native routine is reported with the fewer-than-10 message.
            if (getPix2WaveLenCalibration(Pixel, WaveLen, WaveLen.Length, Result) == false)
            {
                LastError = "波长数量不得小于10个";
                return false;
            }
            Calibration.v0 = Result[0];
            Calibration.v1 = Result[1];
            Calibration.v2 = Result[2];
            Calibration.v3 = Result[3];
            return true;
        }

        /// <summary>
        /// 获取波长光强列表的峰值
        /// </summary>
        /// <param name="Waves">波长光强数据列表</param>
        /// <param name="Radius">峰影的半径数量，找出峰值波长左右各Radius个波长的光强都低于峰值。</param>
        /// <returns>返回峰值波长数值列表</returns>
        public static float[] getPeak(WaveData[] Waves, int Radius)
        {
            // Sized to the input, so every sample could be reported as a peak.
            int[] PeakBuff = new int[Waves.Length];
            float[] WaveIntensity = new float[Waves.Length];
            float[] WaveLen = new float[Waves.Length];
            for(int i=0; i<Waves.Length; i++)
            {
                WaveLen[i] = Waves[i].WaveLen;
                WaveIntensity[i] = Waves[i].Intensity;
            }
            // Returns how many indexes were written into PeakBuff; each one becomes the wavelength
            // at that index.
            int peakNum = getPeak( WaveLen,
                                    WaveIntensity,
                                    Waves.Length,
                                    Radius,
                                    PeakBuff,
                                    PeakBuff.Length);
            float[] Result = new float[peakNum];
            for(int i=0; i<peakNum; i++)
                Result[i] = WaveLen[PeakBuff[i]];
            return Result;
        }

        /// <summary>
        /// 获取数组的峰值
        /// </summary>
        /// <param name="Value">数据列表</param>
        /// <param name="Radius">峰影的半径数量，找出峰值波长左右各Radius个波长的光强都低于峰值。</param>
        /// <returns>返回峰值波长数值列表</returns>
        public static int[] getPeak(float[] Value, int MaxPeak, int Radius)
        {
            // Caps the buffer at one peak per Radius samples, so 1000 values with Radius 10 allow
            // at most 100 peaks.
            if (MaxPeak > Value.Length / Radius)
                MaxPeak = Value.Length / Radius;
            int[] PeakBuff = new int[MaxPeak];
            float[] WaveLen = new float[Value.Length];
            for (int i = 0; i < Value.Length; i++)
                WaveLen[i] = i;
            int peakNum = getPeak(Value,
                                    Value,
                                    Value.Length,
                                    Radius,
                                    PeakBuff,
                                    PeakBuff.Length);
            // The result holds sample indexes, not wavelengths, from the first peakNum buffer
            // entries.
            int[] Result = new int[peakNum];
            for (int i = 0; i < peakNum; i++)
                Result[i] = PeakBuff[i];
            return Result;
        }

        /// <summary>
        /// 对波长光强数据进行平滑处理
        /// </summary>
        /// <param name="Waves">原始波长光强数据</param>
        /// <param name="Stride">平滑参考区间长度，数值越大则整体上越平滑</param>
        public static void smoothWaveData(WaveData[] Waves, int Stride)
        {
            // A Stride below 1 is treated as 1, which gives one control point per sample.
            if (Stride < 1)
                Stride = 1;
            // One control point per whole Stride. With 10 samples and Stride 4, Len is 2, and
            // samples 6 to 9 fall outside every window.
            int Len = Waves.Length / Stride;
            Spine BSPLine = new Spine();
            //计算原始点
            for (int i = 0; i < Len; i++)
            {
                // Each window holds Stride samples centred near Stride*i. With Stride 4, window 0
                // spans -2..1 and keeps only samples 0 and 1, and window 1 spans 2..5. The control
                // point is the mean wavelength and mean intensity of the samples that exist.
                int Start = Stride * i - Stride / 2;
                int End = Start + Stride - 1;
                double wl = 0;
                double wi = 0;
                int num = 0;
                for (int j = Start; j <= End; j++)
                {
                    if (j >= 0 && j < Waves.Length)
                    {
                        num++;
                        wi += Waves[j].Intensity;
                        wl += Waves[j].WaveLen;
                    }
                }
                BSPLine.addControlPoint((float)(wl / num), (float)(wi / num));
            }
            // Fewer than 3 control points (Waves.Length / Stride < 3) give no curve, so the data
            // stays as it is.
            if (Len < 3)
                return;
            BSPLine.finishedAdd();
            float[] Values;
            // Samples the quadratic B-spline at five points per input sample, interleaved as x, y.
            BSPLine.countBSPLine(Waves.Length * 5 * 2, out Values);
            // The curve is read at each sample's own wavelength, interpolating between its
            // points, so the wavelength axis stays as it is; past the curve's ends its end values
            // hold.
            int nPts = Values.Length / 2, k = 0;
            for (int i = 0; i < Waves.Length; i++)
            {
                float x = Waves[i].WaveLen;
                // k only moves forward, so with ascending wavelengths one pass covers every
                // sample. The bound nPts - 2 keeps k + 1 in range.
                while (k < nPts - 2 && Values[(k + 1) * 2] < x)
                    k++;
                float x0 = Values[k * 2], x1 = Values[k * 2 + 2];
                // A step with x1 <= x0 takes the left point's intensity.
                float t = x1 > x0 ? Math.Min(Math.Max((x - x0) / (x1 - x0), 0f), 1f) : 0f;
                // Linear blend of the two curve intensities, truncated toward zero by the cast.
                Waves[i].Intensity = (int)(Values[k * 2 + 1] + t * (Values[k * 2 + 3] - Values[k * 2 + 1]));
            }
        }

        /// <summary>
        /// 获取波长和光强计算得到的相邻行最大极值点数量
        /// </summary>
        /// <param name="Waves">波长-光强对应的原始数据</param>
        /// <param name="Extremums">数据列表</param>
        /// <param name="Tolerance">数据分辨率，用来控制获得极值点的密度，数值越大极值点数量越小</param>
        /// <returns>成功则返回最大相邻行数数量</returns>
        public static int getOPD(WaveData[] Waves, out int[]  Extremums, out float Tolerance)
        {
            Extremums = new int[0];
            // Fixed room for 100 extremum indexes, whatever the input length.
            int[] ExtremumBuff = new int[100];
            float[] WaveIntensity = new float[Waves.Length];
            float[] WaveLen = new float[Waves.Length];
            for (int i = 0; i < Waves.Length; i++)
            {
                WaveLen[i] = Waves[i].WaveLen;
                WaveIntensity[i] = Waves[i].Intensity;
            }
            // Passed by reference from 0; whatever the native routine leaves in it is returned to
            // the caller.
            Tolerance = 0;
            int num = getOPD(WaveLen, WaveIntensity, WaveIntensity.Length, ExtremumBuff, ExtremumBuff.Length, ref Tolerance);
            int valid = 0;
            // Keeps entries up to the first negative one, or all 100 if none is negative. The
            // native return value num is returned separately and need not equal this count.
            for (int i = 0; i < ExtremumBuff.Length; i++)
            {
                if (ExtremumBuff[i] < 0)
                    break;
                valid++;
            }
            Extremums = new int[valid];
            for(int i=0; i<valid; i++)
            {
                Extremums[i] = ExtremumBuff[i];
            }
            return num;
        }
        /// <summary>
        /// Static, so it is shared by all callers; each failure overwrites it and success leaves it
        /// unchanged.
        /// </summary>
        static public string LastError { get; set; } = ""; //提供最后失败的错误提示

        /// <summary>
        /// 标准光谱成功对象
        /// </summary>
        public class SpectralResponseCorrect
        {
            /// <summary>
            /// 记录相关ID分别
            /// </summary>
            static Dictionary<string, SpectralResponseCorrect> s_mapInstance = new Dictionary<string, SpectralResponseCorrect>();
            /// <summary>
            /// Guards s_mapInstance in getInstance.
            /// </summary>
            static object s_Locker = new object();

            /// <summary>
            /// 获取相关ID的对象实例
            /// </summary>
            /// <param name="ID">指定ID，对应不同的对象实例对象</param>
            /// <returns></returns>
            static public SpectralResponseCorrect getInstance(string ID="")
            {
                // Every look-up is under the lock, as a Dictionary may not be read while another
                // thread adds to it.
                lock (s_Locker)
                {
                    // The first request for an ID creates its instance; later requests with that
                    // ID return the same object.
                    if (!s_mapInstance.ContainsKey(ID))
                        s_mapInstance.Add(ID, new SpectralResponseCorrect());
                    return s_mapInstance[ID];
                }
            }
            /// <summary>
            /// 标准光谱传感器波长强度关系
            /// </summary>
            public struct SpectralInfo
            {
                public float WaveLen; //波长
                public float ReadIntensity; //测量值强度
                public float RealIntensity; //标准功率计密度值
            };
            /// <summary>
            /// Bounds of the ratio table. setStandardSpectralInfo replaces them, and
            /// correctSpectrum returns early while the table is empty.
            /// </summary>
            int m_MinWaveLen = 200;
            int m_MaxWaveLen = 2000;
            /// <summary>
            /// Entry j is the factor for wavelength m_MinWaveLen + j.
            /// </summary>
            float[] m_IntensityRatio = new float[0]; //对应波长0~m_IntensityRatio.Length的每一个整数波长值的系数。

            /// <summary>
            /// 对外屏蔽对象创建
            /// </summary>
            private SpectralResponseCorrect() { }

            /// <summary>
            /// 设置标准光源
            /// </summary>
            /// <param name="Info">标准光源的波长-测量值-标准功率计密度值</param>
            /// <returns></returns>
            public void setStandardSpectralInfo( SpectralInfo[] Info)
            {
                // Fewer than three reference points clears the table, so correctSpectrum changes
                // nothing.
                if(Info.Length<3)
                {
                    m_IntensityRatio = new float[0];
                    return;
                }
                float fMaxRead = 0;
                float fMaxReal = 0;
                // The minimum is truncated, and the maximum gets one added once a larger
                // wavelength is seen. The integer table then runs from at or below the smallest
                // wavelength to at least the largest.
                m_MinWaveLen = (int) Info[0].WaveLen;
                m_MaxWaveLen = (int) Info[0].WaveLen;
                for (int i=0; i<Info.Length; i++)
                {
                    // Maxima come from the values as given, before the clamp below.
                    if (Info[i].RealIntensity > fMaxReal)
                        fMaxReal = Info[i].RealIntensity;
                    if (Info[i].ReadIntensity > fMaxRead)
                        fMaxRead = Info[i].ReadIntensity;
                    if (Info[i].WaveLen < m_MinWaveLen)
                        m_MinWaveLen = (int) Info[i].WaveLen;
                    if (Info[i].WaveLen > m_MaxWaveLen)
                        m_MaxWaveLen = (int)Info[i].WaveLen+1;
                }
                Spine spsCurve = new Spine();
                for(int i=0; i<Info.Length; i++)
                {
                    // Info holds structs, so this clamp to at least 1 changes the caller's array.
                    if (Info[i].RealIntensity < 1)
                        Info[i].RealIntensity = 1;
                    if (Info[i].ReadIntensity < 1)
                        Info[i].ReadIntensity = 1;
                    // Factor = normalised reference / normalised reading; real at 0.5 of its
                    // maximum over read at 0.25 of its maximum gives 2.
                    float realRatio = Info[i].RealIntensity / fMaxReal;
                    float readRatio = Info[i].ReadIntensity / fMaxRead;
                    float ratio = realRatio / readRatio;
                    float ratio2 = realRatio;
                    ratio2 = readRatio < ratio2 ? readRatio : ratio2;
                    // When either normalised value is under 0.01, the factor is raised to
                    // ratio2/0.01, pulling it toward 1. realRatio 0.5 and readRatio 0.005 give
                    // 100, lowered to 100^0.5 = 10.
                    if (ratio2 < 0.01) //读数在使用范围内，不需要拉伸过渡
                    {
                        float dr = ratio2 / 0.01f;
                        ratio = (float)Math.Pow(ratio, dr);
                    }
                    // Wavelength is the spline x, so Info must be ordered by increasing WaveLen.
                    spsCurve.addControlPoint(Info[i].WaveLen, ratio);
                }
                spsCurve.finishedAdd();
                // One value per integer wavelength from m_MinWaveLen to m_MaxWaveLen inclusive;
                // beyond the reference points countSPLine holds the end factors.
                int n = m_MaxWaveLen - m_MinWaveLen + 1;
                float[] WaveLen = new float[n];
                for (int i = 0; i < n; i++)
                    WaveLen[i] = m_MinWaveLen + i;
                spsCurve.countSPLine(n, WaveLen, out m_IntensityRatio);
            }
            /// <summary>
            /// 对波长光强数据进行平滑修正
            /// </summary>
            /// <param name="Waves">波长-光强数据列表</param>
            /// <param name="MaxNoise">设置最大噪声容忍值，当光强低于该值则根据RestrainNoise调整该值光强</param>
            /// <param name="RestrainNoiseDeg">小于MaxNoise的光强调整程度，为0时保持小于MaxNoise的光强不变，该值越大则小于1的光强越容易变为0</param>
            public void correctSpectrum(WaveData[] Waves, float MaxNoise=0, int RestrainNoiseDeg =3)
            {
                if (RestrainNoiseDeg < 0)
                    RestrainNoiseDeg = 0;
                if (RestrainNoiseDeg > 9)
                    RestrainNoiseDeg = 9;
                if (m_IntensityRatio.Length == 0)
                    return;
                for(int i=0; i<Waves.Length; i++)
                {
                    // Rounds to the nearest integer wavelength and offsets into the table;
                    // wavelengths beyond the table use its end entries.
                    int ind = (int)(Waves[i].WaveLen + 0.5f) - m_MinWaveLen;
                    if (ind < 0)
                        ind = 0;
                    if (ind >= m_IntensityRatio.Length)
                        ind = m_IntensityRatio.Length - 1;
                    // Plain scaling applies at or above MaxNoise, for degree 0, or when MaxNoise
                    // is below 1.
                    if (RestrainNoiseDeg == 0 || Waves[i].Intensity >= MaxNoise || MaxNoise < 1)
                        Waves[i].Intensity = (int)(Waves[i].Intensity * m_IntensityRatio[ind]);
                    else
                    {
                        // Below MaxNoise the intensity becomes (I/MaxNoise)^(deg+1)*MaxNoise
                        // before scaling. MaxNoise 100, I 50 and degree 3 give 0.5^4*100 = 6.25
                        // times the factor, truncated to an int.
                        float dr = Waves[i].Intensity / MaxNoise;
                        Waves[i].Intensity =(int) ( Math.Pow(dr, RestrainNoiseDeg+1) * MaxNoise * m_IntensityRatio[ind]);
                    }
                }
            }
        }

        /// <summary>
        /// 波长-像素计算关系的参数
        /// </summary>
        public struct CalibrationInfo
        {
            /// <summary>
            /// The four coefficients are passed to and from the native routines in array order
            /// v0..v3.
            /// </summary>
            public float v0;
            public float v1;
            public float v2;
            public float v3;
        }
    }
}
