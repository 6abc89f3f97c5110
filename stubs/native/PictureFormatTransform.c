/* Stand-in for the maker's PictureFormatTransform.dll: the 24 exports 012 calls, written from its callers (plainest standard formulas: BT.601 YUV, bilinear demosaic, power-law gamma). */
#include <stdbool.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <math.h>

typedef unsigned char u8;
typedef uint16_t u16;

static u8 clip(double v) { return v <= 0 ? 0 : v >= 255 ? 255 : (u8)(v + 0.5); }
/* DIB rows are 4-byte aligned; packed gray rows are nWidth long, aligned ones as DIB rows. */
static int dibStride(int w) { return (w * 3 + 3) & ~3; }
static int grayStride(int w, bool aligned) { return aligned ? (w + 3) & ~3 : w; }
static u8 luma(int b, int g, int r) { return (u8)((299 * r + 587 * g + 114 * b + 500) / 1000); }

/* BT.601 full range YCbCr to B,G,R */
static void yuv2bgr(int y, int u, int v, u8 *d)
{
    double fu = u - 128, fv = v - 128;
    d[0] = clip(y + 1.772 * fu);
    d[1] = clip(y - 0.344136 * fu - 0.714136 * fv);
    d[2] = clip(y + 1.402 * fv);
}

/* Byte positions of Y0, U, Y1, V in a 4-byte macro pixel, per YUV422_Type: YUYV, YVYU, VYUY, UYVY */
static const int k422[4][4] = { {0, 1, 2, 3}, {0, 3, 2, 1}, {1, 2, 3, 0}, {1, 0, 3, 2} };

static void yuv422(int nType, const u8 *yuv, u8 *dst, int w, int h, int dstStride, bool gray)
{
    const int *o = k422[nType & 3];
    for (int y = 0; y < h; y++)
        for (int x = 0; x < w; x++)
        {
            const u8 *m = yuv + (size_t)y * w * 2 + (x / 2) * 4;
            int Y = m[(x & 1) ? o[2] : o[0]];
            if (gray) dst[(size_t)y * dstStride + x] = (u8)Y;
            else yuv2bgr(Y, m[o[1]], m[o[3]], dst + (size_t)y * dstStride + x * 3);
        }
}

/* YUV420SP: a w*h Y plane, then one interleaved chroma row per two image rows (UV = NV12, VU = NV21) */
static void yuv420sp(int nType, const u8 *yuv, u8 *dst, int w, int h, int dstStride, bool gray)
{
    const u8 *uv = yuv + (size_t)w * h;
    for (int y = 0; y < h; y++)
        for (int x = 0; x < w; x++)
        {
            int Y = yuv[(size_t)y * w + x];
            const u8 *c = uv + (size_t)(y / 2) * w + (x / 2) * 2;
            if (gray) dst[(size_t)y * dstStride + x] = (u8)Y;
            else if (nType == 1) yuv2bgr(Y, c[1], c[0], dst + (size_t)y * dstStride + x * 3);
            else yuv2bgr(Y, c[0], c[1], dst + (size_t)y * dstStride + x * 3);
        }
}

void YUV422Packed_To_DIB(int nType, u8 *yuv, u8 *dib, int w, int h) { yuv422(nType, yuv, dib, w, h, dibStride(w), false); }
void YUV422Packed_To_Gray8(bool aligned, int nType, u8 *yuv, u8 *gray, int w, int h) { yuv422(nType, yuv, gray, w, h, grayStride(w, aligned), true); }
void YUV420SP_To_DIB(int nType, u8 *yuv, u8 *dib, int w, int h) { yuv420sp(nType, yuv, dib, w, h, dibStride(w), false); }
void YUV420SP_To_Gray8(bool aligned, int nType, u8 *yuv, u8 *gray, int w, int h) { yuv420sp(nType, yuv, gray, w, h, grayStride(w, aligned), true); }

void DIB_To_Gray8(bool aligned, u8 *dib, u8 *gray, int w, int h)
{
    int sd = dibStride(w), sg = grayStride(w, aligned);
    for (int y = 0; y < h; y++)
        for (int x = 0; x < w; x++)
        {
            const u8 *p = dib + (size_t)y * sd + x * 3;
            gray[(size_t)y * sg + x] = luma(p[0], p[1], p[2]);
        }
}

void Gray8_To_DIB(bool aligned, u8 *gray, u8 *dib, int w, int h)
{
    int sd = dibStride(w), sg = grayStride(w, aligned);
    for (int y = 0; y < h; y++)
        for (int x = 0; x < w; x++)
            memset(dib + (size_t)y * sd + x * 3, gray[(size_t)y * sg + x], 3);
}

void Gray8_To_Gray8Aligned(u8 *src, u8 *dst, int w, int h)
{
    for (int y = 0; y < h; y++) memcpy(dst + (size_t)y * grayStride(w, true), src + (size_t)y * w, w);
}

void Gray8Aligned_To_Gray8(u8 *src, u8 *dst, int w, int h)
{
    for (int y = 0; y < h; y++) memcpy(dst + (size_t)y * w, src + (size_t)y * grayStride(w, true), w);
}

void Exg_RB(u8 *dib, int w, int h)
{
    int s = dibStride(w);
    for (int y = 0; y < h; y++)
        for (int x = 0; x < w; x++)
        {
            u8 *p = dib + (size_t)y * s + x * 3, t = p[0];
            p[0] = p[2];
            p[2] = t;
        }
}

/* Colour (0 B, 1 G, 2 R) of the 2x2 cell positions per BayerType: BGGR, RGGB, GRBG, GBRG */
static const int kBayer[4][4] = { {0, 1, 1, 2}, {2, 1, 1, 0}, {1, 2, 0, 1}, {1, 0, 2, 1} };

/* Bilinear demosaic of one pixel: its own colour as is, the others averaged over the 3x3 neighbours of that colour */
static void demosaic(int t, const u8 *raw, int stride, int w, int h, int x, int y, int bgr[3])
{
    const int *k = kBayer[t & 3];
    int own = k[(y & 1) * 2 + (x & 1)], sum[3] = {0, 0, 0}, cnt[3] = {0, 0, 0};
    for (int dy = -1; dy <= 1; dy++)
        for (int dx = -1; dx <= 1; dx++)
        {
            int xx = x + dx, yy = y + dy;
            if (xx < 0 || yy < 0 || xx >= w || yy >= h) continue;
            int c = k[(yy & 1) * 2 + (xx & 1)];
            if (c == own && (dx || dy)) continue;
            sum[c] += raw[(size_t)yy * stride + xx];
            cnt[c]++;
        }
    for (int c = 0; c < 3; c++) bgr[c] = cnt[c] ? (sum[c] + cnt[c] / 2) / cnt[c] : 0;
}

/* out = 255 * (in / 255) ^ (1 / gamma): 1.0 leaves the values, larger brightens */
static void gammaLut(float g, u8 lut[256])
{
    for (int i = 0; i < 256; i++) lut[i] = g > 0 ? clip(255.0 * pow(i / 255.0, 1.0 / g)) : (u8)i;
}

void BayerToGray(int t, u8 *raw, int rs, u8 *gray, int gs, int w, int h, float fGamma)
{
    u8 lut[256];
    int c[3];
    gammaLut(fGamma, lut);
    for (int y = 0; y < h; y++)
        for (int x = 0; x < w; x++)
        {
            demosaic(t, raw, rs, w, h, x, y, c);
            gray[(size_t)y * gs + x] = lut[luma(c[0], c[1], c[2])];
        }
}

void BayerToGrayExt(int t, u8 *raw, int rs, u8 *gray, int gs, int w, int h, bool bR, bool bG, bool bB, bool bAdd)
{
    int c[3], n = bR + bG + bB;
    for (int y = 0; y < h; y++)
        for (int x = 0; x < w; x++)
        {
            demosaic(t, raw, rs, w, h, x, y, c);
            int s = (bB ? c[0] : 0) + (bG ? c[1] : 0) + (bR ? c[2] : 0);
            gray[(size_t)y * gs + x] = bAdd ? clip(s) : n ? (u8)((s + n / 2) / n) : 0;
        }
}

void BayerToColor24(int t, bool bRGB, u8 *raw, int rs, u8 *dib, int ds, int w, int h,
                    float gR, float gG, float gB, float wbR, float wbG, float wbB)
{
    u8 lut[3][256];
    float wb[3] = { wbB, wbG, wbR };
    int c[3];
    gammaLut(gB, lut[0]);
    gammaLut(gG, lut[1]);
    gammaLut(gR, lut[2]);
    for (int y = 0; y < h; y++)
        for (int x = 0; x < w; x++)
        {
            u8 *p = dib + (size_t)y * ds + x * 3;
            demosaic(t, raw, rs, w, h, x, y, c);
            for (int i = 0; i < 3; i++) p[bRGB ? 2 - i : i] = lut[i][clip(c[i] * wb[i])];
        }
}

static void flip(u8 *p, int w, int stride, int h, int bpp, bool bH, bool bV)
{
    u8 t[3], *row = malloc((size_t)w * bpp);
    if (bH)
        for (int y = 0; y < h; y++)
            for (int x = 0; x < w / 2; x++)
            {
                u8 *a = p + (size_t)y * stride + x * bpp, *b = p + (size_t)y * stride + (w - 1 - x) * bpp;
                memcpy(t, a, bpp);
                memcpy(a, b, bpp);
                memcpy(b, t, bpp);
            }
    if (bV && row)
        for (int y = 0; y < h / 2; y++)
        {
            u8 *a = p + (size_t)y * stride, *b = p + (size_t)(h - 1 - y) * stride;
            memcpy(row, a, (size_t)w * bpp);
            memcpy(a, b, (size_t)w * bpp);
            memcpy(b, row, (size_t)w * bpp);
        }
    free(row);
}

void FlipGray8(u8 *p, int w, int stride, int h, bool bH, bool bV) { flip(p, w, stride, h, 1, bH, bV); }
void FlipGray16(u8 *p, int w, int stride, int h, bool bH, bool bV) { flip(p, w, stride, h, 2, bH, bV); }
void FlipDIB(u8 *p, int w, int stride, int h, bool bH, bool bV) { flip(p, w, stride, h, 3, bH, bV); }

/* 10/12/16 significant low bits to 8 bits by dropping the low bits */
static void shiftTo8(const u8 *src, u8 *dst, int s16, int s8, int w, int h, int shift)
{
    for (int y = 0; y < h; y++)
    {
        const u16 *s = (const u16 *)(src + (size_t)y * s16);
        for (int x = 0; x < w; x++) dst[(size_t)y * s8 + x] = clip(s[x] >> shift);
    }
}

void Gray10_To_Gray8(u8 *src, u8 *dst, int s16, int s8, int w, int h) { shiftTo8(src, dst, s16, s8, w, h, 2); }
void Gray12_To_Gray8(u8 *src, u8 *dst, int s16, int s8, int w, int h) { shiftTo8(src, dst, s16, s8, w, h, 4); }
void Gray16_To_Gray8(u8 *src, u8 *dst, int s16, int s8, int w, int h) { shiftTo8(src, dst, s16, s8, w, h, 8); }

/* Linear stretch between the fBlackCut and 1 - fWhiteCut fractions of the pixel histogram */
void Gray16ToGray8Histogram(u8 *src, u8 *dst, int s16, int s8, int w, int h, float fBlack, float fWhite)
{
    unsigned *hist = calloc(65536, sizeof(unsigned));
    double n = (double)w * h, cum = 0;
    int lo = 0, hi = 65535;
    if (!hist) return;
    for (int y = 0; y < h; y++)
        for (int x = 0; x < w; x++) hist[((const u16 *)(src + (size_t)y * s16))[x]]++;
    for (lo = 0; lo < 65535 && (cum += hist[lo]) <= fBlack * n; lo++) ;
    for (cum = 0; hi > 0 && (cum += hist[hi]) <= fWhite * n; hi--) ;
    if (hi <= lo) hi = lo + 1;
    for (int y = 0; y < h; y++)
    {
        const u16 *s = (const u16 *)(src + (size_t)y * s16);
        for (int x = 0; x < w; x++) dst[(size_t)y * s8 + x] = clip((s[x] - lo) * 255.0 / (hi - lo));
    }
    free(hist);
}

/* 10/12 significant low bits moved up to fill 16 bits, in place */
static void shiftTo16(u8 *p, int stride, int w, int h, int shift)
{
    for (int y = 0; y < h; y++)
    {
        u16 *s = (u16 *)(p + (size_t)y * stride);
        for (int x = 0; x < w; x++) s[x] = (u16)(s[x] << shift);
    }
}

void Gray10_To_Gray16(u8 *p, int stride, int w, int h) { shiftTo16(p, stride, w, h, 6); }
void Gray12_To_Gray16(u8 *p, int stride, int w, int h) { shiftTo16(p, stride, w, h, 4); }

/* nBGR: 0 R, 1 G, 2 B (as the callers document) */
void getChannel(u8 *dib, u8 *gray, int w, int h, int sDIB, int sGray, int nBGR)
{
    int off = 2 - nBGR;
    if (off < 0 || off > 2) return;
    for (int y = 0; y < h; y++)
        for (int x = 0; x < w; x++) gray[(size_t)y * sGray + x] = dib[(size_t)y * sDIB + x * 3 + off];
}

void fromChannel(u8 *dib, u8 *b, u8 *g, u8 *r, int w, int h, int sDIB, int sGray)
{
    for (int y = 0; y < h; y++)
        for (int x = 0; x < w; x++)
        {
            u8 *p = dib + (size_t)y * sDIB + x * 3;
            size_t i = (size_t)y * sGray + x;
            p[0] = b[i];
            p[1] = g[i];
            p[2] = r[i];
        }
}

/* out = 65535 * (in / 65535) ^ (1 / Ratio): dark parts rise most, white stays white */
void hightenGray16(u8 *p, int w, int stride, int h, float Ratio)
{
    u16 *lut = malloc(65536 * sizeof(u16));
    if (!lut || Ratio <= 0) { free(lut); return; }
    for (int i = 0; i < 65536; i++) lut[i] = (u16)(65535.0 * pow(i / 65535.0, 1.0 / Ratio) + 0.5);
    for (int y = 0; y < h; y++)
    {
        u16 *s = (u16 *)(p + (size_t)y * stride);
        for (int x = 0; x < w; x++) s[x] = lut[s[x]];
    }
    free(lut);
}
