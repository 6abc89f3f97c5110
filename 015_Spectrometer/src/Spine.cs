/*
 * Fits curves through control points in the order they are added. One is a cubic Hermite spline
 * whose slopes come from a tridiagonal solve. The other is a quadratic B-spline, sampled into an
 * interleaved X-Y buffer. Points go in through addControlPoint, and finishedAdd must then run to
 * fill the interval widths and slopes that countSPLine reads; points added later are not reflected
 * until it runs again. countBSPLine reads only the stored points, and it and finishedAdd do
 * nothing for fewer than three.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Spectrometer
{
    /// <summary>
    /// 用来进行三次样条插值和二次B样条插值
    /// </summary>
    class Spine
    {
        /// <summary>
        /// Grown only by ensureBuff, together with the seven lists below, so index i is valid in
        /// all eight once point i exists.
        /// </summary>
        List<float> x = new List<float>();
        List<float> y = new List<float>();
        /// <summary>
        /// alpha and beta hold row i of the system (1 - alpha[i]) * m[i-1] + 2 * m[i] + alpha[i] *
        /// m[i+1] = beta[i].
        /// </summary>
        List<float> alpha = new List<float>();
        List<float> beta = new List<float>();
        /// <summary>
        /// Solved first derivative at each control point.
        /// </summary>
        List<float> m = new List<float>();
        /// <summary>
        /// Forward-sweep factors, with m[i] = A[i] * m[i+1] + B[i].
        /// </summary>
        List<float> A = new List<float>();
        List<float> B = new List<float>();
        /// <summary>
        /// h[i] is the interval width x[i+1] - x[i].
        /// </summary>
        List<float> h = new List<float>();

        /// <summary>
        /// Count of control points added; only indices below N hold points.
        /// </summary>
        public int N;

        /// <summary>
        /// Coefficients of one quadratic aa*t*t + bb*t + cc in the segment parameter t.
        /// </summary>
        private struct Func
        {
            public float aa, bb, cc;
        };

        /// <summary>
        /// 按需扩展各缓冲区的长度
        /// </summary>
        /// <param name="nLen">需要的缓冲区长度</param>
        private void ensureBuff(int nLen)
        {
            // Adds one zero to every list per pass until x reaches nLen, so a smaller request
            // changes nothing.
            while (nLen > x.Count)
            {
                x.Add(0);
                y.Add(0);
                alpha.Add(0);
                beta.Add(0);
                m.Add(0);
                A.Add(0);
                B.Add(0);
                h.Add(0);
            }
        }

        /// <summary>
        /// 添加控制点
        /// </summary>
        /// <param name="dX">x 坐标</param>
        /// <param name="dY">y 坐标</param>
        public void addControlPoint(float dX, float dY)
        {
            // Appends without sorting; finishedAdd and countSPLine assume x increases with the
            // index.
            ensureBuff(N + 1);
            x[N] = dX;
            y[N] = dY;
            N++;
        }

        /// <summary>
        /// 完成控制点加入，但最少需要3个控制点，否则不进行处理
        /// </summary>
        public void finishedAdd()
        {
            if (N < 3)
                return;
            for (int i = 0; i < N - 1; i++)
            {
                // A repeated x gives h = 0, and the divisions below then produce infinities or
                // NaN.
                h[i] = x[i + 1] - x[i];
            }

            // End rows 2*m[0] + m[1] = 3*(y[1]-y[0])/h[0] and m[N-2] + 2*m[N-1] =
            // 3*(y[N-1]-y[N-2])/h[N-2] are the zero-second-derivative conditions at both ends.
            alpha[0] = 1;
            alpha[N - 1] = 0;
            beta[0] = 3 * (y[1] - y[0]) / h[0];
            beta[N - 1] = 3 * (y[N - 1] - y[N - 2]) / h[N - 2];


            for (int i = 1; i < N - 1; i++)
            {
                // With equal spacing alpha[i] is 0.5, and beta[i] becomes 1.5 * (y[i+1] - y[i-1])
                // / h.
                alpha[i] = h[i - 1] / (h[i - 1] + h[i]);
                beta[i] = 3 * ((1 - alpha[i]) * (y[i] - y[i - 1]) / h[i - 1] + alpha[i] * (y[i + 1] - y[i]) / h[i]);
            }

            // Forward sweep of the Thomas algorithm: row 0 gives m[0] = -alpha[0]/2 * m[1] +
            // beta[0]/2, and each later row substitutes the previous relation to get A[i] and
            // B[i].
            A[0] = -alpha[0] / 2;
            B[0] = beta[0] / 2;

            for (int i = 1; i < N; i++)
            {
                A[i] = -alpha[i] / (2 + (1 - alpha[i]) * A[i - 1]);
                B[i] = (beta[i] - (1 - alpha[i]) * B[i - 1]) / (2 + (1 - alpha[i]) * A[i - 1]);
            }

            // The last row has no m[N]; since alpha[N-1] is 0, this equals B[N-1] from the loop
            // above.
            m[N - 1] = (beta[N - 1] - (1 - alpha[N - 1]) * B[N - 2]) / (2 + (1 - alpha[N - 1]) * A[N - 2]);

            // Back substitution from the last slope fills the rest down to m[0].
            for (int i = N - 2; i >= 0; i--)
            {
                m[i] = A[i] * m[i + 1] + B[i];
            }
        }

        /// <summary>
        /// 根据已知插值计算出对应的扩展y值
        /// </summary>
        /// <param name="nValNum">要计算的x的个数和y的个数</param>
        /// <param name="adXVals">要扩展的x数组首地址</param>
        /// <param name="adResultY">得到的y对应的首地址</param>
        public void countSPLine(int nValNum, float[] adXVals, out float[] adResultY)
        {
            // adXVals must hold at least nValNum entries.
            adResultY = new float[nValNum];
            for (int k = 0; k < nValNum; k++)
            {
                // Outside the point range the result is held at the nearest end value, with no
                // extrapolation.
                if (adXVals[k] <= x[0])
                {
                    adResultY[k] = y[0];
                    continue;
                }
                if (adXVals[k] >= x[N - 1])
                {
                    adResultY[k] = y[N - 1];
                    continue;
                }
                int i = 0;
                // Linear search for the interval with x[i] < value <= x[i+1]; the range checks
                // above guarantee that one matches.
                for (i = 0; i < N - 1; i++)
                {
                    if (adXVals[k] > x[i] && adXVals[k] <= x[i + 1])
                        break;
                }
                // Cubic Hermite form on [x[i], x[i+1]] built from the end values y and end slopes
                // m. For x = [0, 1, 2] and value 0.5, the weights are 0.5, 0.5, 0.125 and -0.125,
                // giving 0.5*y[0] + 0.5*y[1] + 0.125*(m[0] - m[1]).
                adResultY[k] = (1 + 2 * (adXVals[k] - x[i]) / h[i]) * ((adXVals[k] - x[i + 1]) / -h[i]) * ((adXVals[k] - x[i + 1]) / -h[i]) * y[i]
                                 + (1 + 2 * (adXVals[k] - x[i + 1]) / -h[i]) * ((adXVals[k] - x[i]) / h[i]) * ((adXVals[k] - x[i]) / h[i]) * y[i + 1]
                                 + (adXVals[k] - x[i]) * ((adXVals[k] - x[i + 1]) / -h[i]) * ((adXVals[k] - x[i + 1]) / -h[i]) * m[i]
                                 + (adXVals[k] - x[i + 1]) * ((adXVals[k] - x[i]) / h[i]) * ((adXVals[k] - x[i]) / h[i]) * m[i + 1];
            }
        }

        /// <summary>
        /// 生成插值曲线
        /// </summary>
        /// <param name="nBuffLen">指定生成XY的数量，则点个数为nBuffLen/2个</param>
        /// <param name="adXYBuff">指定X-Y坐标数据缓冲区数组，其值为[X1,Y1,X2,Y2,X3,Y3...]</param>
        public void countBSPLine(int nBuffLen, out float[] adXYBuff)
        {
            // Slots start as NaN, so with fewer than three points, or in the last slot of an odd
            // nBuffLen, the caller sees NaN.
            adXYBuff = new float[nBuffLen];
            for (int l = 0; l < nBuffLen; l++)
                adXYBuff[l] = float.NaN;
            if (N < 3)
                return;
            int nPointNum = nBuffLen / 2;
            // Two entries per segment s = 0..N-1: the x polynomial at 2*s and the y polynomial at
            // 2*s+1.
            Func[] dFuncBuff = new Func[N * 2];
            Func fU1 = new Func();
            Func fU2 = new Func();
            Func fU3 = new Func();
            // Uniform quadratic B-spline basis as polynomials in t: 0.5*(1-t)^2, -t^2+t+0.5 and
            // 0.5*t^2 for the previous, middle and next point.
            fU1.aa = 0.5f;
            fU1.bb = -1.0f;
            fU1.cc = 0.5f;
            fU2.aa = -1.0f;
            fU2.bb = 1.0f;
            fU2.cc = 0.5f;
            fU3.aa = 0.5f;
            fU3.bb = 0.0f;
            fU3.cc = 0.0f;
            // Segment s = i+1 blends points i, i+1 and i+2. The first and last segments repeat an
            // end point, so the curve starts at point 0 and reaches point N-1 at t = 1.
            for (int i = -1; i <= N - 2; i++)
            {
                float[] dPrevPt = new float[2];
                float[] dNextPt = new float[2];
                if (-1 == i)
                {
                    dPrevPt[0] = x[0];
                    dPrevPt[1] = y[0];
                    dNextPt[0] = x[1];
                    dNextPt[1] = y[1];
                }
                else if (N - 2 == i)
                {
                    dPrevPt[0] = x[N - 2];
                    dPrevPt[1] = y[N - 2];
                    dNextPt[0] = x[N - 1];
                    dNextPt[1] = y[N - 1];
                }
                else
                {
                    dPrevPt[0] = x[i];
                    dPrevPt[1] = y[i];
                    dNextPt[0] = x[i + 2];
                    dNextPt[1] = y[i + 2];
                }

                // Each coefficient is the three coordinates weighted by the matching basis
                // coefficient.
                dFuncBuff[(i + 1) * 2].aa = dPrevPt[0] * fU1.aa + x[i + 1] * fU2.aa + dNextPt[0] * fU3.aa;
                dFuncBuff[(i + 1) * 2].bb = dPrevPt[0] * fU1.bb + x[i + 1] * fU2.bb + dNextPt[0] * fU3.bb;
                dFuncBuff[(i + 1) * 2].cc = dPrevPt[0] * fU1.cc + x[i + 1] * fU2.cc + dNextPt[0] * fU3.cc;

                dFuncBuff[(i + 1) * 2 + 1].aa = dPrevPt[1] * fU1.aa + y[i + 1] * fU2.aa + dNextPt[1] * fU3.aa;
                dFuncBuff[(i + 1) * 2 + 1].bb = dPrevPt[1] * fU1.bb + y[i + 1] * fU2.bb + dNextPt[1] * fU3.bb;
                dFuncBuff[(i + 1) * 2 + 1].cc = dPrevPt[1] * fU1.cc + y[i + 1] * fU2.cc + dNextPt[1] * fU3.cc;
            }

            // Segment 0 at t = 0 equals the first control point.
            adXYBuff[0] = x[0];
            adXYBuff[1] = y[0];
            for (int i = 1; i < nPointNum; i++)
            {
                // Spreads points evenly over N segments: with N = 4 and nPointNum = 8, point 3
                // gives fK = 1.5, which is segment 1 at t = 0.5. fK stays below N, so the final t
                // = 1 point is not sampled.
                float fK = ((float)i / (float)nPointNum * N);
                int ind = (int)fK;
                // Caps the index at the last segment.
                if (ind >= N)
                    ind = N - 1;
                float fDt = fK - ind;
                float xaa = dFuncBuff[ind * 2].aa;
                float xbb = dFuncBuff[ind * 2].bb;
                float xcc = dFuncBuff[ind * 2].cc;

                float yaa = dFuncBuff[ind * 2 + 1].aa;
                float ybb = dFuncBuff[ind * 2 + 1].bb;
                float ycc = dFuncBuff[ind * 2 + 1].cc;

                float dResx = xcc + xbb * fDt + xaa * fDt * fDt;
                float dResy = ycc + ybb * fDt + yaa * fDt * fDt;
                adXYBuff[i * 2] = dResx;
                adXYBuff[i * 2 + 1] = dResy;
            }
        }
    }
}
