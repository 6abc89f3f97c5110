/*
 * Builds a cubic interpolating spline through control points and samples it, and also samples a
 * quadratic smoothing curve over the same points. Points are appended with addControlPoint, in
 * strictly increasing x. finishedAdd then computes interval widths h and slopes m by a tridiagonal
 * sweep; it must run before countSPLine, which reads h and m. countSPLine evaluates the Hermite
 * form, with the curve held flat outside the point range. countBSPLine works from x and y alone.
 */
using System;
using System.Collections.Generic;

namespace SPLines
{
    // 三次样条曲线生成与计算
    public class Spine
    {
        /// <summary>
        /// Number of control points in use; the backing lists can be longer than this.
        /// </summary>
        public int N;

        /// <summary>
        /// Coefficients of one quadratic in t: aa*t*t + bb*t + cc.
        /// </summary>
        private struct Func
        {
            public float aa;
            public float bb;
            public float cc;
        }

        /// <summary>
        /// Grows all eight lists together so that they always share one length; it never shrinks
        /// them.
        /// </summary>
        private void ensureBuff(int nLen)
        {
            while(nLen > x.Count)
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

        private List<float>   x = new List<float>();
        private List<float>   y = new List<float>();
        private List<float>   alpha = new List<float>();
        private List<float>   beta = new List<float>();
        private List<float>   m = new List<float>();
        private List<float>   A = new List<float>();
        private List<float>   B = new List<float>();
        private List<float>   h = new List<float>();
       
        // 增加控制点
        public void addControlPoint(float dX, float dY)
        {
            // Points are appended at index N, so x must be added in increasing order for the
            // interval search and the h divisions to work.
            ensureBuff(N + 1);
            x[N] = dX;
            y[N] = dY;
            N++;
        }

        public void finishedAdd()
        {
            // Interval widths; equal or reversed x values make some h zero or negative and break
            // every later division.
            for (int i = 0; i < N - 1; i++)
                h[i] = x[i + 1] - x[i];

            // With fewer than three points the slopes m are never computed and stay zero, so
            // countSPLine then interpolates with flat end tangents.
            if(N < 3)
            {
                return;
            }

            // End rows 2*m0+m1 = 3*(y1-y0)/h0 and m[N-2]+2*m[N-1] = 3*(y[N-1]-y[N-2])/h[N-2] give
            // zero second derivative at both ends.
            alpha[0] = 1;
            alpha[N - 1] = 0;
            beta[0] = 3.0f * (y[1] - y[0]) / h[0];
            beta[N - 1] = 3.0f * (y[N - 1] - y[N - 2]) / h[N - 2];

            for (int i = 1; i < N - 1; i++)
            {
                // Interior row: (1-alpha)*m[i-1] + 2*m[i] + alpha*m[i+1] = beta, where alpha
                // weights the neighbouring interval widths.
                alpha[i] = h[i - 1] / (h[i - 1] + h[i]);
                beta[i] = 3.0f * ((1 - alpha[i]) * (y[i] - y[i - 1]) / h[i - 1] + alpha[i] * (y[i + 1] - y[i]) / h[i]);
            }

            // Forward sweep, which expresses each slope as m[i] = A[i]*m[i+1] + B[i].
            A[0] = -alpha[0] / 2;
            B[0] = beta[0] / 2;

            for (int i = 1; i < N; i++)
            {
                A[i] = -alpha[i] / (2 + (1 - alpha[i]) * A[i - 1]);
                B[i] = (beta[i] - (1 - alpha[i]) * B[i - 1]) / (2 + (1 - alpha[i]) * A[i - 1]);
            }

            // The last slope has no successor and is solved directly; the back substitution then
            // recovers the other slopes from A and B.
            m[N - 1] = (beta[N - 1] - (1 - alpha[N - 1]) * B[N - 2]) / (2 + (1 - alpha[N - 1]) * A[N - 2]);

            for (int i = N - 2; i >= 0; i--)
            {
                m[i] = A[i] * m[i + 1] + B[i];
            }
        }


        // 根据x值计算样条曲线通过的点
        public void countSPLine(int nValNum, float[] adXVals, out float[] adResultY)
        {
            adResultY = new float[nValNum];
            for (int i = 0; i < nValNum; i++)
            {
                // Values outside the point range are clamped to the end y values rather than
                // extrapolated.
                if (adXVals[i] <= x[0])
                {
                    adResultY[i] = y[0];
                }
                else if (adXVals[i] >= x[N - 1])
                {
                    adResultY[i] = y[N - 1];
                }
                else
                {
                    int j = 0;
                    // Linear search for the interval with x[j] < v <= x[j+1]; values at or beyond
                    // the ends were handled above.
                    for (j = 0; j < N - 1; j++)
                    {
                        if (adXVals[i] > x[j] && adXVals[i] <= x[j + 1])
                        {
                            break;
                        }
                    }
                    // Hermite basis in t=(v-x[j])/h[j]. At the midpoint t=0.5 this gives
                    // (y[j]+y[j+1])/2 + h[j]*(m[j]-m[j+1])/8.
                    adResultY[i] = (1 + 2 * (adXVals[i] - x[j]) / h[j]) * ((adXVals[i] - x[j + 1]) / (-h[j])) * ((adXVals[i] - x[j + 1]) / (-h[j])) * y[j] +
                       (1 + 2 * (adXVals[i] - x[j + 1]) / (-h[j])) * ((adXVals[i] - x[j]) / h[j]) * ((adXVals[i] - x[j]) / h[j]) * y[j + 1] +
                       (adXVals[i] - x[j]) * ((adXVals[i] - x[j + 1]) / (-h[j])) * ((adXVals[i] - x[j + 1]) / (-h[j])) * m[j] +
                       (adXVals[i] - x[j + 1]) * ((adXVals[i] - x[j]) / h[j]) * ((adXVals[i] - x[j]) / h[j]) * m[j + 1];
                }
            }
        }

        // 计算贝塞尔曲线通过的点
        public void countBSPLine(int nBuffLen, out float[] adXYBuff)
        {
            // Unfilled slots stay NaN, including every slot when N is below 3 and the final slot
            // when nBuffLen is odd.
            adXYBuff = new float[nBuffLen];
            for (int i = 0; i < nBuffLen; i++)
            {
                adXYBuff[i] = Single.NaN;
            }
            if (N < 3)
            {
                return;
            }

            // The buffer holds interleaved x,y pairs, so 20 floats give 10 output points. nBuffLen
            // must be at least 2 for the writes below.
            int nSegment = nBuffLen / 2;  // 段数
            Func[] funcs = new Func[N * 2];
            //固定值
            Func f4, f5, f6;
            f4.aa = 0.5f;
            f4.bb = -1f;
            f4.cc = 0.5f;
            f5.aa = -1f;
            f5.bb = 1f;
            f5.cc = 0.5f;
            f6.aa = 0.5f;
            f6.bb = 0f;
            f6.cc = 0f;

            // One x and one y quadratic per control point. The first and last points have no outer
            // neighbour, so an end point is reused as that neighbour.
            for(int i = -1; i <= N - 2; i++)
            {
                float[] dPS = new float[2];
                float[] dPM = new float[2];
                if (-1 == i)
                {
                    dPS[0] = x[0];
                    dPS[1] = y[0];
                    dPM[0] = x[1];
                    dPM[1] = y[1];
                }
                else if(N - 2 == i)
                {
                    dPS[0] = x[N - 2];
                    dPS[1] = y[N - 2];
                    dPM[0] = x[N- 1];
                    dPM[1] = y[N- 1];
                }
                else
                {
                    dPS[0] = x[i];
                    dPS[1] = y[i];
                    dPM[0] = x[i+ 2];
                    dPM[1] = y[i + 2];
                }

                // With previous P0, current P1 and next P2, t=0 gives (P0+P1)/2 and t=1 gives
                // (P1+P2)/2, so the pieces join at midpoints.
                funcs[(i+1) * 2 + 0].aa = dPS[0] * f4.aa + x[(i + 1)] * f5.aa + dPM[0] * f6.aa;
                funcs[(i+1) * 2 + 0].bb = dPS[0] * f4.bb + x[(i + 1)] * f5.bb + dPM[0] * f6.bb;
                funcs[(i+1) * 2 + 0].cc = dPS[0] * f4.cc + x[(i + 1)] * f5.cc + dPM[0] * f6.cc;
                funcs[(i+1) * 2 + 1].aa = dPS[1] * f4.aa + y[(i + 1)] * f5.aa + dPM[1] * f6.aa;
                funcs[(i+1) * 2 + 1].bb = dPS[1] * f4.bb + y[(i + 1)] * f5.bb + dPM[1] * f6.bb;
                funcs[(i+1) * 2 + 1].cc = dPS[1] * f4.cc + y[(i + 1)] * f5.cc + dPM[1] * f6.cc;
            }

            // The first pair is set to the first control point exactly rather than to a midpoint.
            adXYBuff[0] = x[0];             //xy起始坐标
            adXYBuff[1] = y[0];
            for (int k = 1; k < nSegment; k++)
            {
                // Maps output index k across the N pieces. With N=4 and 10 segments, k=3 gives
                // T=1.2, which is piece 1 at t=0.2.
                float T = (float)k / (float)nSegment * N;
                int   T1 = (int)T;
                // Guards the piece index so it cannot pass the last piece.
                if(T1 >= N)
                {
                    T1 = N - 1;
                }
                float T2 = T - T1;
                float xaa = funcs[T1*2 + 0].aa;
                float xbb = funcs[T1*2 + 0].bb;
                float xcc = funcs[T1*2 + 0].cc;
                float yaa = funcs[T1*2 + 1].aa;
                float ybb = funcs[T1*2 + 1].bb;
                float ycc = funcs[T1*2 + 1].cc;
                //重点是这个值X轴与Y轴的贝塞尔
                float ax = xcc + xbb * T2 + xaa * T2 * T2;
                float ay = ycc + ybb * T2 + yaa * T2 * T2;
                adXYBuff[k * 2 + 0] = ax;
                adXYBuff[k * 2 + 1] = ay;
            }
        }


    }
}
