/* Stand-in for the maker's LuxmeterColorimeter.dll: every export 002 (and 003) calls, written from the callers
   with the plainest standard methods (percentile means, bilinear demosaic, least-squares fits, CIE 1931 2° observer). */
#include <stdbool.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <math.h>

typedef uint16_t u16;
typedef unsigned char u8;

#define ROW(p, s, y) ((u16 *)((u8 *)(p) + (size_t)(y) * (s)))

static u16 clip16(double v) { return v <= 0 ? 0 : v >= 65535 ? 65535 : (u16)(v + 0.5); }
static int clampi(int v, int lo, int hi) { return v < lo ? lo : v > hi ? hi : v; }

/* ---------- helpers: selection of the k brightest (or darkest) samples ---------- */

/* Marks in sel the k samples with the largest key (darkest when low), ties taken in scan order. */
static void selectK(const u16 *key, int n, int k, bool low, u8 *sel)
{
    int *hist = calloc(65536, sizeof(int));
    for (int i = 0; i < n; i++) hist[low ? 65535 - key[i] : key[i]]++;
    int t = 65535, cum = 0;
    for (; t > 0 && cum + hist[t] < k; t--) cum += hist[t];
    int need = k - cum;
    for (int i = 0; i < n; i++) {
        int v = low ? 65535 - key[i] : key[i];
        sel[i] = v > t || (v == t && need-- > 0);
    }
    free(hist);
}

static int countOf(int n, float ratio)
{
    int k = (int)(n * (double)ratio + 0.5);
    return k < 1 ? 1 : k > n ? n : k;
}

static u16 *copyPlane(const void *p, int w, int s, int h)
{
    u16 *c = malloc(sizeof(u16) * (size_t)w * h);
    for (int y = 0; y < h; y++) memcpy(c + (size_t)y * w, ROW(p, s, y), sizeof(u16) * w);
    return c;
}

/* Mean of the selected pixels of a contiguous plane and their centroid. */
static double selMean(const u16 *v, const u8 *sel, int w, int n, int *px, int *py)
{
    double sum = 0, sx = 0, sy = 0; int c = 0;
    for (int i = 0; i < n; i++)
        if (sel[i]) { sum += v[i]; sx += i % w; sy += i / w; c++; }
    if (px) *px = c ? (int)(sx / c + 0.5) : -1;
    if (py) *py = c ? (int)(sy / c + 0.5) : -1;
    return c ? sum / c : 0;
}

/* ---------- helpers: linear least squares (normal equations, scaled columns, partial pivoting) ---------- */

/* Solves min |A x - b| for A (m rows, k <= 16 columns); false when the system is singular. */
static bool lsq(const double *A, const double *b, int m, int k, double *x)
{
    double N[16][17], sc[16];
    for (int j = 0; j < k; j++) {
        double s = 0;
        for (int r = 0; r < m; r++) s += A[r * k + j] * A[r * k + j];
        sc[j] = s > 0 ? 1 / sqrt(s) : 1;
    }
    for (int i = 0; i < k; i++) {
        for (int j = 0; j < k; j++) {
            double s = 0;
            for (int r = 0; r < m; r++) s += A[r * k + i] * A[r * k + j];
            N[i][j] = s * sc[i] * sc[j];
        }
        double s = 0;
        for (int r = 0; r < m; r++) s += A[r * k + i] * b[r];
        N[i][k] = s * sc[i];
    }
    for (int c = 0; c < k; c++) {
        int p = c;
        for (int r = c + 1; r < k; r++) if (fabs(N[r][c]) > fabs(N[p][c])) p = r;
        if (fabs(N[p][c]) < 1e-10) return false;
        if (p != c) for (int j = 0; j <= k; j++) { double t = N[c][j]; N[c][j] = N[p][j]; N[p][j] = t; }
        for (int r = 0; r < k; r++) {
            if (r == c) continue;
            double f = N[r][c] / N[c][c];
            for (int j = c; j <= k; j++) N[r][j] -= f * N[c][j];
        }
    }
    for (int i = 0; i < k; i++) x[i] = N[i][k] / N[i][i] * sc[i];
    return true;
}

/* Fits dst = M src (3-vectors, n pairs) row by row; M is left unchanged when singular. */
static bool fit3x3(const double *src, const double *dst, int n, double M[9])
{
    double *b = malloc(sizeof(double) * n), R[9];
    bool ok = n >= 3;
    for (int row = 0; ok && row < 3; row++) {
        for (int i = 0; i < n; i++) b[i] = dst[i * 3 + row];
        ok = lsq(src, b, n, 3, R + row * 3);
    }
    free(b);
    if (ok) memcpy(M, R, sizeof(R));
    return ok;
}

static void mul3(const double M[9], double *v)
{
    double a = v[0], b = v[1], c = v[2];
    v[0] = M[0] * a + M[1] * b + M[2] * c;
    v[1] = M[3] * a + M[4] * b + M[5] * c;
    v[2] = M[6] * a + M[7] * b + M[8] * c;
}

/* ---------- Common: Gray16 utilities ---------- */

void removeBlackLevel(void *img, int w, int s, int h, int black)
{
    for (int y = 0; y < h; y++)
        for (u16 *p = ROW(img, s, y), *e = p + w; p < e; p++) *p = *p > black ? *p - black : 0;
}

/* Black level: mean of the darkest tenth of the pixels. */
int getBlackLevel(void *img, int w, int s, int h)
{
    int n = w * h;
    if (n <= 0) return 0;
    u16 *v = copyPlane(img, w, s, h);
    u8 *sel = malloc(n);
    selectK(v, n, countOf(n, 0.1f), true, sel);
    double m = selMean(v, sel, w, n, NULL, NULL);
    free(v); free(sel);
    return (int)(m + 0.5);
}

void Gray12ToGray16(void *img, int w, int s, int h)
{
    for (int y = 0; y < h; y++)
        for (u16 *p = ROW(img, s, y), *e = p + w; p < e; p++) *p = (u16)((*p > 4095 ? 4095 : *p) << 4);
}

/* Over-exposed when any pixel reaches the top of the 16-bit range (12-bit data shifted up counts too). */
bool Overexposed(void *img, int w, int s, int h)
{
    for (int y = 0; y < h; y++)
        for (u16 *p = ROW(img, s, y), *e = p + w; p < e; p++) if (*p >= 0xFFF0) return true;
    return false;
}

/* Mean of the brightest fAreaRatio of the pixels as a fraction of full scale. */
float getSaturation(void *img, int w, int s, int h, float fAreaRatio)
{
    int n = w * h;
    if (n <= 0) return 0;
    u16 *v = copyPlane(img, w, s, h);
    u8 *sel = malloc(n);
    selectK(v, n, countOf(n, fAreaRatio), false, sel);
    double m = selMean(v, sel, w, n, NULL, NULL);
    free(v); free(sel);
    return (float)(m / 65535);
}

void getMaxBrightness(void *img, int w, int s, int h, int *pnMax)
{
    int m = 0;
    for (int y = 0; y < h; y++)
        for (u16 *p = ROW(img, s, y), *e = p + w; p < e; p++) if (*p > m) m = *p;
    *pnMax = m;
}

void scaleBrightness(void *img, int w, int s, int h, float fRatio)
{
    for (int y = 0; y < h; y++)
        for (u16 *p = ROW(img, s, y), *e = p + w; p < e; p++) *p = clip16(*p * (double)fRatio);
}

/* Separable convolution with a symmetric kernel of radius r, edges repeated. */
static void convolve(void *img, int w, int s, int h, const double *k, int r)
{
    double *t = malloc(sizeof(double) * (size_t)w * h);
    for (int y = 0; y < h; y++) {
        u16 *p = ROW(img, s, y);
        for (int x = 0; x < w; x++) {
            double a = 0;
            for (int i = -r; i <= r; i++) a += k[i + r] * p[clampi(x + i, 0, w - 1)];
            t[(size_t)y * w + x] = a;
        }
    }
    for (int y = 0; y < h; y++) {
        u16 *p = ROW(img, s, y);
        for (int x = 0; x < w; x++) {
            double a = 0;
            for (int i = -r; i <= r; i++) a += k[i + r] * t[(size_t)clampi(y + i, 0, h - 1) * w + x];
            p[x] = clip16(a);
        }
    }
    free(t);
}

void GaussianBlur(void *img, int w, int s, int h, float fSigma)
{
    if (fSigma <= 0 || w <= 0 || h <= 0) return;
    int r = (int)ceil(3 * fSigma);
    double *k = malloc(sizeof(double) * (2 * r + 1)), sum = 0;
    for (int i = -r; i <= r; i++) sum += k[i + r] = exp(-(double)i * i / (2.0 * fSigma * fSigma));
    for (int i = 0; i <= 2 * r; i++) k[i] /= sum;
    convolve(img, w, s, h, k, r);
    free(k);
}

void AverageBlur(void *img, int w, int s, int h, int r)
{
    if (r < 1 || w <= 0 || h <= 0) return;
    double *k = malloc(sizeof(double) * (2 * r + 1));
    for (int i = 0; i <= 2 * r; i++) k[i] = 1.0 / (2 * r + 1);
    convolve(img, w, s, h, k, r);
    free(k);
}

/* Shrinks by 2^nDeg: each destination pixel is the mean (or the clipped sum) of its source block. */
static void shrink(void *dst, int wd, int sd, int hd, const void *src, int ws, int ss, int hs, int deg, bool sum)
{
    int b = 1 << deg;
    for (int y = 0; y < hd; y++)
        for (int x = 0; x < wd; x++) {
            double a = 0;
            for (int j = 0; j < b && y * b + j < hs; j++)
                for (int i = 0; i < b && x * b + i < ws; i++) a += ROW(src, ss, y * b + j)[x * b + i];
            ROW(dst, sd, y)[x] = clip16(sum ? a : a / ((double)b * b));
        }
}

void scaleSmallDeg(void *dst, int wd, int sd, int hd, void *src, int ws, int ss, int hs, int nDeg)
{
    shrink(dst, wd, sd, hd, src, ws, ss, hs, nDeg, false);
}

void scaleSmallDegSum(void *dst, int wd, int sd, int hd, void *src, int ws, int ss, int hs, int nDeg)
{
    shrink(dst, wd, sd, hd, src, ws, ss, hs, nDeg, true);
}

/* ---------- Common: colour calibration ---------- */

/* Linear sRGB (D65) until a calibration is set. */
static double g_RGB2XYZ[9] = { 0.4124564, 0.3575761, 0.1804375, 0.2126729, 0.7151522, 0.0721750, 0.0193339, 0.1191920, 0.9503041 };
static double g_xyFix[9] = { 1, 0, 0, 0, 1, 0, 0, 0, 1 };
static double g_XYZFix[9] = { 1, 0, 0, 0, 1, 0, 0, 0, 1 };

/* n calibration colours: their xyY and the R,G,B the camera gave; fits XYZ = M RGB. */
void setCalibrationColor(float *pfxyY, float *pfRGB, int n)
{
    double *src = malloc(sizeof(double) * 3 * n), *dst = malloc(sizeof(double) * 3 * n);
    for (int i = 0; i < n; i++) {
        double x = pfxyY[i * 3], y = pfxyY[i * 3 + 1], Y = pfxyY[i * 3 + 2], sum = y != 0 ? Y / y : 0;
        dst[i * 3] = x * sum; dst[i * 3 + 1] = Y; dst[i * 3 + 2] = sum - x * sum - Y;
        for (int c = 0; c < 3; c++) src[i * 3 + c] = pfRGB[i * 3 + c];
    }
    fit3x3(src, dst, n, g_RGB2XYZ);
    free(src); free(dst);
}

void getCIExyY(float R, float G, float B, float *x, float *y, float *Y)
{
    double v[3] = { R, G, B };
    mul3(g_RGB2XYZ, v);
    double sum = v[0] + v[1] + v[2];
    *x = sum != 0 ? (float)(v[0] / sum) : 0;
    *y = sum != 0 ? (float)(v[1] / sum) : 0;
    *Y = (float)v[1];
}

/* Affine correction of chromaticity: (x,y,1) detected -> (x,y,1) real. */
bool setCalibrationColorCIExy(float *pfDetect, float *pfReal, int n)
{
    double *src = malloc(sizeof(double) * 3 * n), *dst = malloc(sizeof(double) * 3 * n);
    for (int i = 0; i < n; i++) {
        src[i * 3] = pfDetect[i * 2]; src[i * 3 + 1] = pfDetect[i * 2 + 1]; src[i * 3 + 2] = 1;
        dst[i * 3] = pfReal[i * 2]; dst[i * 3 + 1] = pfReal[i * 2 + 1]; dst[i * 3 + 2] = 1;
    }
    bool ok = fit3x3(src, dst, n, g_xyFix);
    free(src); free(dst);
    return ok;
}

bool setCalibrationColorCIEXYZ(float *pfDetect, float *pfReal, int n)
{
    double *src = malloc(sizeof(double) * 3 * n), *dst = malloc(sizeof(double) * 3 * n);
    for (int i = 0; i < 3 * n; i++) { src[i] = pfDetect[i]; dst[i] = pfReal[i]; }
    bool ok = fit3x3(src, dst, n, g_XYZFix);
    free(src); free(dst);
    return ok;
}

void adjustCIExy(float *x, float *y)
{
    double v[3] = { *x, *y, 1 };
    mul3(g_xyFix, v);
    *x = (float)v[0]; *y = (float)v[1];
}

void adjustCIEXYZ(float *X, float *Y, float *Z)
{
    double v[3] = { *X, *Y, *Z };
    mul3(g_XYZFix, v);
    *X = (float)v[0]; *Y = (float)v[1]; *Z = (float)v[2];
}

/* ---------- ArithmForGray: brightness measurement ---------- */

/* The standard light is the spot brighter than half-way between the darkest and brightest pixel:
   returns its mean brightness and writes its centroid; (-1,-1) and 0 when the image has no contrast. */
float getStandardLightBrightness(void *img, int w, int s, int h, int *pnX, int *pnY)
{
    int lo = 65535, hi = 0, n = w * h;
    for (int y = 0; y < h; y++)
        for (int x = 0; x < w; x++) { int v = ROW(img, s, y)[x]; if (v < lo) lo = v; if (v > hi) hi = v; }
    *pnX = *pnY = -1;
    if (n <= 0 || hi <= lo) return 0;
    u16 *v = copyPlane(img, w, s, h);
    u8 *sel = malloc(n);
    for (int i = 0; i < n; i++) sel[i] = v[i] * 2 > lo + hi;
    double m = selMean(v, sel, w, n, pnX, pnY);
    free(v); free(sel);
    return (float)m;
}

/* Mean of the brightest fBrightRatio of the pixels, and their centroid. */
float getAverageBrightness(void *img, int w, int s, int h, float fBrightRatio, int *pnX, int *pnY)
{
    int n = w * h;
    *pnX = *pnY = -1;
    if (n <= 0) return 0;
    u16 *v = copyPlane(img, w, s, h);
    u8 *sel = malloc(n);
    selectK(v, n, countOf(n, fBrightRatio), false, sel);
    double m = selMean(v, sel, w, n, pnX, pnY);
    free(v); free(sel);
    return (float)m;
}

/* Copies the ROI, clipped to the image, into a contiguous plane. */
static u16 *roiPlane(void *img, int w, int s, int h, int *rx, int *ry, int *rw, int *rh)
{
    int x0 = clampi(*rx, 0, w), y0 = clampi(*ry, 0, h);
    int x1 = clampi(*rx + *rw, 0, w), y1 = clampi(*ry + *rh, 0, h);
    *rx = x0; *ry = y0; *rw = x1 - x0; *rh = y1 - y0;
    if (*rw <= 0 || *rh <= 0) return NULL;
    u16 *v = malloc(sizeof(u16) * (size_t)*rw * *rh);
    for (int y = 0; y < *rh; y++) memcpy(v + (size_t)y * *rw, ROW(img, s, y0 + y) + x0, sizeof(u16) * *rw);
    return v;
}

int getAverageBrightnessInROI(void *img, int w, int s, int h, int rx, int ry, int rw, int rh)
{
    u16 *v = roiPlane(img, w, s, h, &rx, &ry, &rw, &rh);
    if (!v) return 0;
    double sum = 0;
    for (int i = 0; i < rw * rh; i++) sum += v[i];
    free(v);
    return (int)(sum / (rw * rh) + 0.5);
}

/* nSampleType 1: mean of the brightest fSampleRatio of the ROI, 2: of the darkest;
   otherwise every (1/fSampleRatio)-th pixel of the ROI. */
int getAverageBrightnessInROIExt(void *img, int w, int s, int h, int rx, int ry, int rw, int rh, float fSampleRatio, int nSampleType)
{
    u16 *v = roiPlane(img, w, s, h, &rx, &ry, &rw, &rh);
    if (!v) return 0;
    int n = rw * rh;
    u8 *sel = malloc(n);
    if (nSampleType == 1 || nSampleType == 2)
        selectK(v, n, countOf(n, fSampleRatio), nSampleType == 2, sel);
    else {
        int step = fSampleRatio > 0 && fSampleRatio < 1 ? (int)(1 / fSampleRatio + 0.5) : 1;
        for (int i = 0; i < n; i++) sel[i] = i % step == 0;
    }
    double m = selMean(v, sel, rw, n, NULL, NULL);
    free(v); free(sel);
    return (int)(m + 0.5);
}

int getAverageBrightnessInCircle(void *img, int w, int s, int h, int cx, int cy, int r)
{
    double sum = 0; int c = 0;
    for (int y = clampi(cy - r, 0, h); y <= cy + r && y < h; y++)
        for (int x = clampi(cx - r, 0, w); x <= cx + r && x < w; x++)
            if ((x - cx) * (x - cx) + (y - cy) * (y - cy) <= r * r) { sum += ROW(img, s, y)[x]; c++; }
    return c ? (int)(sum / c + 0.5) : 0;
}

void adjustBrightness(void *img, int w, int s, int h, int nOffset)
{
    for (int y = 0; y < h; y++)
        for (u16 *p = ROW(img, s, y), *e = p + w; p < e; p++) *p = clip16((double)*p + nOffset);
}

/* Doubles both axes by repeating pixels; the destination rows are 2*nWidth pixels (4*nWidth bytes). */
void DoublingGray16(void *src, void *dst, int w, int s, int h)
{
    for (int y = 0; y < 2 * h; y++) {
        u16 *d = ROW(dst, 4 * w, y), *p = ROW(src, s, y / 2);
        for (int x = 0; x < 2 * w; x++) d[x] = p[x / 2];
    }
}

void sumGray(void *dst, void *src, int w, int s, int h)
{
    for (int y = 0; y < h; y++) {
        u16 *d = ROW(dst, s, y), *p = ROW(src, s, y);
        for (int x = 0; x < w; x++) d[x] = clip16((double)d[x] + p[x]);
    }
}

/* ---------- ArithmForRGB: Bayer and RGB ---------- */

/* Channel (0 R, 1 G, 2 B) at the 2x2 cell position, per BayerType: BGGR, RGGB, GRBG, GBRG. */
static const int kBayer[4][2][2] = { { {2, 1}, {1, 0} }, { {0, 1}, {1, 2} }, { {1, 0}, {2, 1} }, { {1, 2}, {0, 1} } };
#define CH(t, x, y) kBayer[(t) & 3][(y) & 1][(x) & 1]

static double luma(double r, double g, double b) { return 0.299 * r + 0.587 * g + 0.114 * b; }

/* Bilinear demosaic: a pixel's own channel is kept, the others are the mean of that channel in the 3x3 around it. */
static void demosaic(void *bayer, int w, int s, int h, int t, int x, int y, double rgb[3])
{
    double sum[3] = { 0, 0, 0 }; int cnt[3] = { 0, 0, 0 };
    for (int j = y - 1; j <= y + 1; j++)
        for (int i = x - 1; i <= x + 1; i++) {
            if (i < 0 || j < 0 || i >= w || j >= h) continue;
            int c = CH(t, i, j);
            sum[c] += ROW(bayer, s, j)[i]; cnt[c]++;
        }
    for (int c = 0; c < 3; c++) rgb[c] = cnt[c] ? sum[c] / cnt[c] : 0;
    rgb[CH(t, x, y)] = ROW(bayer, s, y)[x];
}

void Bayer2RGBY(void *bayer, void *R, void *G, void *B, void *Y, int w, int s, int h, int t)
{
    for (int y = 0; y < h; y++)
        for (int x = 0; x < w; x++) {
            double c[3];
            demosaic(bayer, w, s, h, t, x, y, c);
            ROW(R, s, y)[x] = clip16(c[0]); ROW(G, s, y)[x] = clip16(c[1]); ROW(B, s, y)[x] = clip16(c[2]);
            ROW(Y, s, y)[x] = clip16(luma(c[0], c[1], c[2]));
        }
}

/* One output pixel per 2x2 cell: its R, its B and the mean of its two G. */
void Bayer2RGBYDirectly(void *bayer, void *R, void *G, void *B, void *Y, int w, int s, int sd, int h, int t)
{
    for (int y = 0; y < h / 2; y++)
        for (int x = 0; x < w / 2; x++) {
            double c[3] = { 0, 0, 0 };
            for (int j = 0; j < 2; j++)
                for (int i = 0; i < 2; i++) c[CH(t, i, j)] += ROW(bayer, s, 2 * y + j)[2 * x + i];
            c[1] /= 2;
            ROW(R, sd, y)[x] = clip16(c[0]); ROW(G, sd, y)[x] = clip16(c[1]); ROW(B, sd, y)[x] = clip16(c[2]);
            ROW(Y, sd, y)[x] = clip16(luma(c[0], c[1], c[2]));
        }
}

/* 24-bit B,G,R rows, 4-byte aligned, high byte of each 16-bit channel. */
void Bayer2DIB(void *bayer, void *dib, int w, int s, int h, int t)
{
    int ds = (w * 3 + 3) & ~3;
    for (int y = 0; y < h; y++) {
        u8 *d = (u8 *)dib + (size_t)y * ds;
        for (int x = 0; x < w; x++) {
            double c[3];
            demosaic(bayer, w, s, h, t, x, y, c);
            for (int k = 0; k < 3; k++) d[x * 3 + k] = (u8)(clip16(c[2 - k]) >> 8);
        }
    }
}

/* Gains that take the source colour to the destination colour. */
void getRGBRatio(int *dst, int *src, float *ratio)
{
    for (int c = 0; c < 3; c++) ratio[c] = src[c] > 0 ? (float)dst[c] / src[c] : 1;
}

void RatioBayer(void *bayer, int w, int s, int h, int t, float *ratio)
{
    for (int y = 0; y < h; y++)
        for (int x = 0; x < w; x++) { u16 *p = ROW(bayer, s, y) + x; *p = clip16(*p * (double)ratio[CH(t, x, y)]); }
}

/* Mean R,G,B (R and B scaled by their gains) of the brightest fBrightRatio pixels by luminance, and their centroid. */
void getAverageRGB(void *R, void *G, void *B, int w, int s, int h, float fBrightRatio, int *pnX, int *pnY, float *pfRGB, float fRRatio, float fBRatio)
{
    int n = w * h;
    pfRGB[0] = pfRGB[1] = pfRGB[2] = 0;
    *pnX = *pnY = -1;
    if (n <= 0) return;
    u16 *key = malloc(sizeof(u16) * n);
    u8 *sel = malloc(n);
    for (int i = 0; i < n; i++) {
        int x = i % w, y = i / w;
        key[i] = clip16(luma(ROW(R, s, y)[x] * (double)fRRatio, ROW(G, s, y)[x], ROW(B, s, y)[x] * (double)fBRatio));
    }
    selectK(key, n, countOf(n, fBrightRatio), false, sel);
    double sum[3] = { 0, 0, 0 }; int c = 0;
    for (int i = 0; i < n; i++) {
        if (!sel[i]) continue;
        int x = i % w, y = i / w;
        sum[0] += ROW(R, s, y)[x] * (double)fRRatio; sum[1] += ROW(G, s, y)[x]; sum[2] += ROW(B, s, y)[x] * (double)fBRatio;
        c++;
    }
    for (int k = 0; k < 3; k++) pfRGB[k] = (float)(sum[k] / c);
    selMean(key, sel, w, n, pnX, pnY);
    free(key); free(sel);
}

/* Mean R,G,B of the nPixNum pixels brightest in the Y plane. */
void sampleBrightestRGB(void *R, void *G, void *B, void *Y, int w, int s, int h, int nPixNum, int *pnR, int *pnG, int *pnB)
{
    int n = w * h;
    *pnR = *pnG = *pnB = 0;
    if (n <= 0) return;
    u16 *key = copyPlane(Y, w, s, h);
    u8 *sel = malloc(n);
    selectK(key, n, clampi(nPixNum, 1, n), false, sel);
    void *pl[3] = { R, G, B };
    int *out[3] = { pnR, pnG, pnB };
    for (int k = 0; k < 3; k++) {
        u16 *v = copyPlane(pl[k], w, s, h);
        *out[k] = (int)(selMean(v, sel, w, n, NULL, NULL) + 0.5);
        free(v);
    }
    free(key); free(sel);
}

/* ---------- BrightnessOperation: vignetting correction and pixel to lux ---------- */

/* Frame difference: subtracts the dark frame scaled by the exposure ratio. */
void CorrectBrightness(void *img, void *black, int w, int s, int h, float fBlackRatio)
{
    for (int y = 0; y < h; y++) {
        u16 *p = ROW(img, s, y), *b = ROW(black, s, y);
        for (int x = 0; x < w; x++) p[x] = clip16(p[x] - b[x] * (double)fBlackRatio);
    }
}

/* Radial model of 6 floats: D(r) = a0 + a1 r^2 + a2 r^4 + a3 r^6 around centre (a4, a5), r relative to the half diagonal. */
static double radialDarken(const float *m, double x, double y, int w, int h)
{
    double half = sqrt((double)w * w + (double)h * h) / 2;
    double r2 = ((x - m[4]) * (x - m[4]) + (y - m[5]) * (y - m[5])) / (half * half);
    return m[0] + r2 * (m[1] + r2 * (m[2] + r2 * m[3]));
}

/* Fits the radial model to the samples; returns the centre brightness (fCenterBrightness when given)
   and writes the model divided by it, so that D is 1 at the centre. */
float assessDarkenRatio(int w, int h, float fCenter, int *pnX, int *pnY, float *pfB, int n, float *ratio)
{
    int k = n < 4 ? n : 4;
    double half2 = ((double)w * w + (double)h * h) / 4, c[4] = { 0, 0, 0, 0 };
    double *A = malloc(sizeof(double) * 4 * (n + 1)), *b = malloc(sizeof(double) * (n + 1));
    for (int i = 0; i < n; i++) {
        double r2 = ((pnX[i] - w / 2.0) * (pnX[i] - w / 2.0) + (pnY[i] - h / 2.0) * (pnY[i] - h / 2.0)) / half2, p = 1;
        for (int j = 0; j < k; j++, p *= r2) A[i * k + j] = p;
        b[i] = pfB[i];
    }
    bool ok = k > 0 && lsq(A, b, n, k, c);
    free(A); free(b);
    double base = fCenter > 0 ? fCenter : ok ? c[0] : 0;
    ratio[4] = w / 2.0f; ratio[5] = h / 2.0f;
    for (int j = 0; j < 4; j++) ratio[j] = ok && base > 0 ? (float)(c[j] / base) : j == 0;
    return (float)base;
}

void DarkenCorrect(void *img, int w, int s, int h, float *ratio)
{
    for (int y = 0; y < h; y++)
        for (int x = 0; x < w; x++) {
            double d = radialDarken(ratio, x, y, w, h);
            if (d > 1e-6) ROW(img, s, y)[x] = clip16(ROW(img, s, y)[x] / d);
        }
}

/* Surface model of 12 doubles: D(u,v) = sum c[j*4+i] u^i v^j (i <= 3, j <= 2), u and v from -1 to 1 across the picture. */
static void surfaceTerms(double x, double y, int w, int h, double *t)
{
    double u = (x - w / 2.0) / (w / 2.0), v = (y - h / 2.0) / (h / 2.0), pv = 1;
    for (int j = 0; j < 3; j++, pv *= v) {
        double pu = 1;
        for (int i = 0; i < 4; i++, pu *= u) t[j * 4 + i] = pu * pv;
    }
}

float assessDarkenRatio2(int w, int h, int *pnX, int *pnY, float *pfB, int n, double *ratio)
{
    double *A = malloc(sizeof(double) * 12 * (n + 1)), *b = malloc(sizeof(double) * (n + 1)), c[12] = { 0 }, mean = 0;
    for (int i = 0; i < n; i++) { surfaceTerms(pnX[i], pnY[i], w, h, A + i * 12); b[i] = pfB[i]; mean += pfB[i]; }
    bool ok = n >= 12 && lsq(A, b, n, 12, c) && c[0] > 0;
    free(A); free(b);
    for (int j = 0; j < 12; j++) ratio[j] = ok ? c[j] / c[0] : j == 0;
    return (float)(ok ? c[0] : n > 0 ? mean / n : 0);
}

void DarkenCorrect2(void *img, int w, int s, int h, double *ratio)
{
    for (int y = 0; y < h; y++)
        for (int x = 0; x < w; x++) {
            double t[12], d = 0;
            surfaceTerms(x, y, w, h, t);
            for (int j = 0; j < 12; j++) d += t[j] * ratio[j];
            if (d > 1e-6) ROW(img, s, y)[x] = clip16(ROW(img, s, y)[x] / d);
        }
}

/* Turns a grid of measured brightness into gains towards their mean, which is written to Average. */
void BuildDarkenCorrect3(float *grid, int col, int row, float *Average)
{
    double sum = 0; int c = 0;
    for (int i = 0; i < col * row; i++) if (grid[i] > 0) { sum += grid[i]; c++; }
    *Average = c ? (float)(sum / c) : 0;
    for (int i = 0; i < col * row; i++) grid[i] = grid[i] > 0 ? *Average / grid[i] : 1;
}

/* Gain at a pixel: bilinear between the grid cells' centres. */
static double gridAt(const float *g, int col, int row, int x, int y, int w, int h)
{
    double fx = (x + 0.5) * col / w - 0.5, fy = (y + 0.5) * row / h - 0.5;
    fx = fx < 0 ? 0 : fx > col - 1 ? col - 1 : fx;
    fy = fy < 0 ? 0 : fy > row - 1 ? row - 1 : fy;
    int i0 = (int)fx, j0 = (int)fy, i1 = i0 + 1 < col ? i0 + 1 : i0, j1 = j0 + 1 < row ? j0 + 1 : j0;
    double tx = fx - i0, ty = fy - j0;
    double top = g[j0 * col + i0] * (1 - tx) + g[j0 * col + i1] * tx, bot = g[j1 * col + i0] * (1 - tx) + g[j1 * col + i1] * tx;
    return top * (1 - ty) + bot * ty;
}

void DarkenCorrect3(void *img, int w, int s, int h, float *grid, int col, int row)
{
    if (col < 1 || row < 1) return;
    for (int y = 0; y < h; y++)
        for (int x = 0; x < w; x++) ROW(img, s, y)[x] = clip16(ROW(img, s, y)[x] * gridAt(grid, col, row, x, y, w, h));
}

/* Adds each grid cell's offset to the pixels of that cell. */
void correctBrightnessGrid(void *img, int w, int s, int h, int *off, int col, int row)
{
    if (col < 1 || row < 1) return;
    for (int y = 0; y < h; y++)
        for (int x = 0; x < w; x++) {
            u16 *p = ROW(img, s, y) + x;
            *p = clip16((double)*p + off[(y * row / h) * col + x * col / w]);
        }
}

/* Pixel to lux curve: up to 100 pairs sorted by pixel value, linear between them and beyond the ends. */
static float g_Pix[100], g_Lux[100];
static int g_PairNum;

static void storePairs(const float *pix, int ps, const float *lux, int ls, int n)
{
    g_PairNum = n > 100 ? 100 : n < 0 ? 0 : n;
    for (int i = 0; i < g_PairNum; i++) {
        float p = pix[i * ps], l = lux[i * ls];
        int j = i;
        for (; j > 0 && g_Pix[j - 1] > p; j--) { g_Pix[j] = g_Pix[j - 1]; g_Lux[j] = g_Lux[j - 1]; }
        g_Pix[j] = p; g_Lux[j] = l;
    }
}

static double curve(double pix)
{
    if (g_PairNum == 0) return pix;
    if (g_PairNum == 1) return g_Pix[0] != 0 ? pix * g_Lux[0] / g_Pix[0] : g_Lux[0];
    int i = 1;
    while (i < g_PairNum - 1 && pix > g_Pix[i]) i++;
    double dp = g_Pix[i] - g_Pix[i - 1];
    return dp != 0 ? g_Lux[i - 1] + (pix - g_Pix[i - 1]) * (g_Lux[i] - g_Lux[i - 1]) / dp : g_Lux[i];
}

void setPixLuxPairs(float *pfPix, float *pfLux, int n) { storePairs(pfPix, 1, pfLux, 1, n); }

float Pix2Lux(float fPixVal) { return (float)curve(fPixVal); }

/* ---------- CIE 1931 2° standard observer, 380..780 nm every 5 nm ---------- */

static const float s_CmfX[81] = {
    0.001368, 0.002236, 0.004243, 0.00765, 0.01431, 0.02319, 0.04351, 0.07763, 0.13438,
    0.21477, 0.2839, 0.3285, 0.34828, 0.34806, 0.3362, 0.3187, 0.2908, 0.2511,
    0.19536, 0.1421, 0.09564, 0.05795, 0.03201, 0.0147, 0.0049, 0.0024, 0.0093,
    0.0291, 0.06327, 0.1096, 0.1655, 0.22575, 0.2904, 0.3597, 0.43345, 0.51205,
    0.5945, 0.6784, 0.7621, 0.8425, 0.9163, 0.9786, 1.0263, 1.0567, 1.0622,
    1.0456, 1.0026, 0.9384, 0.85445, 0.7514, 0.6424, 0.5419, 0.4479, 0.3608,
    0.2835, 0.2187, 0.1649, 0.1212, 0.0874, 0.0636, 0.04677, 0.0329, 0.0227,
    0.01584, 0.0113592, 0.00811092, 0.00579035, 0.00410946, 0.00289933, 0.00204919, 0.00143997, 0.000999949,
    0.000690079, 0.000476021, 0.000332301, 0.000234826, 0.000166151, 0.000117413, 0.0000831, 0.0000587, 0.0000415,
};
static const float s_CmfY[81] = {
    0.000039, 0.000064, 0.00012, 0.000217, 0.000396, 0.00064, 0.00121, 0.00218, 0.004,
    0.0073, 0.0116, 0.01684, 0.023, 0.0298, 0.038, 0.048, 0.06, 0.0739,
    0.09098, 0.1126, 0.13902, 0.1693, 0.20802, 0.2586, 0.323, 0.4073, 0.503,
    0.6082, 0.71, 0.7932, 0.862, 0.91485, 0.954, 0.9803, 0.99495, 1,
    0.995, 0.9786, 0.952, 0.9154, 0.87, 0.8163, 0.757, 0.6949, 0.631,
    0.5668, 0.503, 0.4412, 0.381, 0.321, 0.265, 0.217, 0.175, 0.1382,
    0.107, 0.0816, 0.061, 0.04458, 0.032, 0.0232, 0.017, 0.01192, 0.00821,
    0.005723, 0.004102, 0.002929, 0.002091, 0.001484, 0.001047, 0.00074, 0.00052, 0.0003611,
    0.0002492, 0.0001719, 0.00012, 0.0000848, 0.00006, 0.0000424, 0.00003, 0.0000212, 0.000015,
};
static const float s_CmfZ[81] = {
    0.00645, 0.01055, 0.02005, 0.03621, 0.06785, 0.1102, 0.2074, 0.3713, 0.6456,
    1.03905, 1.3856, 1.62296, 1.74706, 1.7826, 1.77211, 1.7441, 1.6692, 1.5281,
    1.28764, 1.0419, 0.81295, 0.6162, 0.46518, 0.3533, 0.272, 0.2123, 0.1582,
    0.1117, 0.07825, 0.05725, 0.04216, 0.02984, 0.0203, 0.0134, 0.00875, 0.00575,
    0.0039, 0.00275, 0.0021, 0.0018, 0.00165, 0.0014, 0.0011, 0.001, 0.0008,
    0.0006, 0.00034, 0.00024, 0.00019, 0.0001, 0.00005, 0.00003, 0.00002, 0.00001,
};

/* Table value at any wavelength, linear between the 5 nm rows, 0 outside 380..780 nm. */
static double cmf(const float *t, double wl)
{
    double f = (wl - 380) / 5;
    if (f < 0 || f > 80) return 0;
    int i = (int)f;
    if (i >= 80) return t[80];
    return t[i] + (f - i) * (t[i + 1] - t[i]);
}

/* Value at wl from (wavelength, value) pairs in ascending order, linear between them, 0 outside. */
static double pairAt(const float *p, int n, double wl)
{
    if (n == 0 || wl < p[0] || wl > p[2 * (n - 1)]) return 0;
    if (n == 1) return p[1];
    int i = 1;
    while (i < n - 1 && wl > p[2 * i]) i++;
    double a = p[2 * i - 2], b = p[2 * i];
    return b != a ? p[2 * i - 1] + (wl - a) * (p[2 * i + 1] - p[2 * i - 1]) / (b - a) : p[2 * i + 1];
}

/* The camera's spectral response, sorted by wavelength. */
static float g_SR[2 * 2048];
static int g_SRNum;

/* Trapezoid integral of spectrum times weight over the spectrum's own samples (wavelength ascending);
   a single sample counts for 1 nm. */
static double integrate(const float *wl, int ws, const float *I, int is, int n, double (*weight)(const float *, double), const float *t)
{
    if (n == 1) return I[0] * weight(t, wl[0]);
    double sum = 0;
    for (int i = 1; i < n; i++)
        sum += (I[(i - 1) * is] * weight(t, wl[(i - 1) * ws]) + I[i * is] * weight(t, wl[i * ws])) / 2 * (wl[i * ws] - wl[(i - 1) * ws]);
    return sum;
}

static double srWeight(const float *t, double wl) { (void)t; return pairAt(g_SR, g_SRNum, wl); }

/* Luminous efficacy 683 lm/W: from spectral radiance Y comes out in cd/m². */
static void spectrum2XYZ(const float *wl, int ws, const float *I, int is, int n, double XYZ[3])
{
    XYZ[0] = 683 * integrate(wl, ws, I, is, n, cmf, s_CmfX);
    XYZ[1] = 683 * integrate(wl, ws, I, is, n, cmf, s_CmfY);
    XYZ[2] = 683 * integrate(wl, ws, I, is, n, cmf, s_CmfZ);
}

/* ---------- BrightnessOperationWithSpectrum ---------- */

/* Calibration: camera pixel values follow the spectrum weighted by the camera's response (SR),
   lux follow it weighted by the eye's (CIE y); their ratio under the calibration light is kept. */
static double g_BaseEyeDivCam;

static double eyeDivCam(const float *spec, int n)
{
    double cam = integrate(spec, 2, spec + 1, 2, n, srWeight, NULL), eye = integrate(spec, 2, spec + 1, 2, n, cmf, s_CmfY);
    return cam > 0 ? eye / cam : 0;
}

void setPixLuxPairsWithSpectrum(float *pfPixLux, int nPairNum, float *pfSpectrum, int nWaveNum, float *pfSR, int nSRNum)
{
    storePairs(pfPixLux, 2, pfPixLux + 1, 2, nPairNum);
    g_SRNum = 0;
    for (int i = 0; i < nSRNum && i < 2048; i++, g_SRNum++) {
        float wl = pfSR[2 * i], v = pfSR[2 * i + 1];
        int j = g_SRNum;
        for (; j > 0 && g_SR[2 * (j - 1)] > wl; j--) { g_SR[2 * j] = g_SR[2 * j - 2]; g_SR[2 * j + 1] = g_SR[2 * j - 1]; }
        g_SR[2 * j] = wl; g_SR[2 * j + 1] = v;
    }
    g_BaseEyeDivCam = eyeDivCam(pfSpectrum, nWaveNum);
}

float Pix2LuxWithSpectrum(float fPixVal, float *pfSpectrum, int nWaveNum)
{
    double k = eyeDivCam(pfSpectrum, nWaveNum), lux = curve(fPixVal);
    return (float)(g_BaseEyeDivCam > 0 && k > 0 ? lux * k / g_BaseEyeDivCam : lux);
}

/* Each info (saturation, wavelength, 6-float radial model) is weighted by the spectrum's intensity at its
   wavelength; the blended darkening is divided out. */
static double spectrumDarken(const float *infos, int n, const float *spec, int m, double x, double y, int w, int h)
{
    double d = 0, sw = 0;
    for (int i = 0; i < n; i++) {
        double wt = pairAt(spec, m, infos[8 * i + 1]);
        d += wt * radialDarken(infos + 8 * i + 2, x, y, w, h);
        sw += wt;
    }
    if (sw <= 0) {
        d = 0;
        for (int i = 0; i < n; i++) d += radialDarken(infos + 8 * i + 2, x, y, w, h);
        sw = n;
    }
    return sw > 0 ? d / sw : 1;
}

void DarkenCorrectWithSpectrum(void *img, int w, int s, int h, float *infos, int n, float *spec, int m)
{
    for (int y = 0; y < h; y++)
        for (int x = 0; x < w; x++) {
            double d = spectrumDarken(infos, n, spec, m, x, y, w, h);
            if (d > 1e-6) ROW(img, s, y)[x] = clip16(ROW(img, s, y)[x] / d);
        }
}

void DarkenCorrectPixWithSpectrum(int *pnPix, int x, int y, int w, int h, float *infos, int n, float *spec, int m)
{
    double d = spectrumDarken(infos, n, spec, m, x, y, w, h);
    if (d > 1e-6) *pnPix = (int)(*pnPix / d + 0.5);
}

/* ---------- ColorOperation ---------- */

/* xy calibration: each of x, y is a quadratic in the measured (x, y): 1, x, y, x², xy, y². 12 values. */
static void xyTerms(double x, double y, double *t) { t[0] = 1; t[1] = x; t[2] = y; t[3] = x * x; t[4] = x * y; t[5] = y * y; }

int calibrateCIExy(float *pfDest, float *pfTest, int n, double *info)
{
    double *A = malloc(sizeof(double) * 6 * n), *b = malloc(sizeof(double) * n);
    bool ok = n >= 6;
    for (int i = 0; i < n; i++) xyTerms(pfTest[2 * i], pfTest[2 * i + 1], A + 6 * i);
    for (int c = 0; ok && c < 2; c++) {
        for (int i = 0; i < n; i++) b[i] = pfDest[2 * i + c];
        ok = lsq(A, b, n, 6, info + 6 * c);
    }
    free(A); free(b);
    return ok ? 12 : 0;
}

void correctCIExy(float *x, float *y, double *info)
{
    double t[6], r[2] = { 0, 0 };
    xyTerms(*x, *y, t);
    for (int c = 0; c < 2; c++) for (int j = 0; j < 6; j++) r[c] += info[6 * c + j] * t[j];
    *x = (float)r[0]; *y = (float)r[1];
}

/* RGB calibration: affine colour matrix, each channel from 1, R, G, B. 12 values. */
int calibrateRGB(float *pfDest, float *pfTest, int n, double *info)
{
    double *A = malloc(sizeof(double) * 4 * n), *b = malloc(sizeof(double) * n);
    bool ok = n >= 4;
    for (int i = 0; i < n; i++) { A[4 * i] = 1; for (int c = 0; c < 3; c++) A[4 * i + 1 + c] = pfTest[3 * i + c]; }
    for (int c = 0; ok && c < 3; c++) {
        for (int i = 0; i < n; i++) b[i] = pfDest[3 * i + c];
        ok = lsq(A, b, n, 4, info + 4 * c);
    }
    free(A); free(b);
    return ok ? 12 : 0;
}

void correctRGB(float *R, float *G, float *B, double *info)
{
    double v[3] = { *R, *G, *B }, r[3];
    for (int c = 0; c < 3; c++) r[c] = info[4 * c] + info[4 * c + 1] * v[0] + info[4 * c + 2] * v[1] + info[4 * c + 3] * v[2];
    *R = (float)r[0]; *G = (float)r[1]; *B = (float)r[2];
}

/* Physical brightness per pixel brightness, the pixel value first brought to the base exposure. */
float getColorBrightnessRatio(float fPhy, float fPix, float fBaseExpDivExp)
{
    double pix = (double)fPix * fBaseExpDivExp;
    return pix != 0 ? (float)(fPhy / pix) : 0;
}

void getCIExyFromSpectrum(float *wl, float *I, int n, float *x, float *y, float *Y)
{
    double v[3];
    spectrum2XYZ(wl, 1, I, 1, n, v);
    double sum = v[0] + v[1] + v[2];
    *x = sum != 0 ? (float)(v[0] / sum) : 0;
    *y = sum != 0 ? (float)(v[1] / sum) : 0;
    *Y = (float)v[1];
}

void getCIEXYZFromSpectrum(float *wl, float *I, int n, double *X, double *Y, double *Z)
{
    double v[3];
    spectrum2XYZ(wl, 1, I, 1, n, v);
    *X = v[0]; *Y = v[1]; *Z = v[2];
}
