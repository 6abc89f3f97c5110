/* Stand-in for the maker's WaveAnalyse.dll: peaks, extrema, and the cubic pixel-to-wavelength
   calibration, by the plainest standard methods (local maxima, alternating extrema with a
   tolerance, least-squares cubic fit). */
#include <math.h>

int getPeak(const float *wl, const float *v, int n, int radius, int *buf, int bufN)
{
    int count = 0;
    if (radius < 1) radius = 1;
    for (int i = 0; i < n && count < bufN; i++)
    {
        int peak = 1;
        for (int j = i - radius; j <= i + radius && peak; j++)
            if (j >= 0 && j < n && j != i && (j < i ? v[j] >= v[i] : v[j] > v[i])) peak = 0;
        if (peak && i >= radius && i + radius < n) buf[count++] = i;
    }
    return count;
}

/* Indices of alternating maxima and minima that differ from the last extremum by more than the
   tolerance; a tolerance of 0 or less becomes a tenth of the value range. */
int getOPD(const float *wl, const float *v, int n, int *buf, int bufN, float *tol)
{
    for (int i = 0; i < bufN; i++) buf[i] = -1;
    if (n < 3) return -1;
    float lo = v[0], hi = v[0];
    for (int i = 1; i < n; i++) { if (v[i] < lo) lo = v[i]; if (v[i] > hi) hi = v[i]; }
    if (*tol <= 0) *tol = (hi - lo) / 10.0f;
    int count = 0, state = -1, mxi = 0, mni = 0;
    for (int i = 1; i < n && count < bufN; i++)
    {
        if (v[i] > v[mxi]) mxi = i;
        if (v[i] < v[mni]) mni = i;
        if (state != 0 && v[i] < v[mxi] - *tol)
        {
            if (mxi > 0) buf[count++] = mxi;
            state = 0; mni = i;
        }
        else if (state != 1 && v[i] > v[mni] + *tol)
        {
            if (mni > 0) buf[count++] = mni;
            state = 1; mxi = i;
        }
    }
    return count;
}

/* wavelength = c0 + c1 p + c2 p^2 + c3 p^3, least squares over at least 10 points. */
unsigned char getPix2WaveLenCalibration(const float *pix, const float *wl, int n, float *coef)
{
    if (n < 10) return 0;
    double a[4][5] = {{0}};
    for (int k = 0; k < n; k++)
    {
        double pw[7] = {1};
        for (int j = 1; j < 7; j++) pw[j] = pw[j - 1] * pix[k];
        for (int r = 0; r < 4; r++) { for (int c = 0; c < 4; c++) a[r][c] += pw[r + c]; a[r][4] += pw[r] * wl[k]; }
    }
    for (int c = 0; c < 4; c++)
    {
        int best = c;
        for (int r = c + 1; r < 4; r++) if (fabs(a[r][c]) > fabs(a[best][c])) best = r;
        for (int j = 0; j < 5; j++) { double t = a[c][j]; a[c][j] = a[best][j]; a[best][j] = t; }
        if (fabs(a[c][c]) < 1e-300) return 0;
        for (int r = 0; r < 4; r++)
            if (r != c) { double f = a[r][c] / a[c][c]; for (int j = c; j < 5; j++) a[r][j] -= f * a[c][j]; }
    }
    for (int c = 0; c < 4; c++) coef[c] = (float)(a[c][4] / a[c][c]);
    return 1;
}

void Pix2WaveLen(float *values, int n, const float *coef)
{
    for (int i = 0; i < n; i++)
    {
        double p = values[i];
        values[i] = (float)(coef[0] + p * (coef[1] + p * (coef[2] + p * coef[3])));
    }
}
