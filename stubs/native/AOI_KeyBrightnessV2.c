/* Stand-in for the maker's AOI_KeyBrightnessV2.dll (absent): light spots of a 16-bit picture, their
 * 1-bit mask, printed and glowing areas in mm², and repositioning from two template marks. */
#include <math.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define PIX16(p, s, x, y) (((const uint16_t *)((const uint8_t *)(p) + (size_t)(y) * (s)))[x])
#define PIX8(p, s, x, y) (((const uint8_t *)(p) + (size_t)(y) * (s))[x])
#define BIT(p, s, x, y) ((PIX8(p, s, (x) / 8, y) >> (7 - (x) % 8)) & 1)

/* Pixels at or above ratio × the picture's maximum belong to a spot. */
static int spot_level(const void *g16, int w, int s, int h, float ratio)
{
    int max = 0;
    for (int y = 0; y < h; y++)
        for (int x = 0; x < w; x++)
            if (PIX16(g16, s, x, y) > max) max = PIX16(g16, s, x, y);
    int level = (int)ceilf(ratio * max);
    return level < 1 ? 1 : level;
}

/* Spots are 8-connected groups of such pixels; each record is "x,y,mean,size;" with the
 * centroid, the mean raw value and the pixel count. */
void CountBrightness(const void *g16, int w, int s, int h, float ratio, char *buf, int len)
{
    if (len <= 0) return;
    buf[0] = 0;
    if (w <= 0 || h <= 0) return;
    int level = spot_level(g16, w, s, h, ratio);
    uint8_t *seen = calloc((size_t)w * h, 1);
    int *stack = malloc(sizeof(int) * (size_t)w * h);
    size_t used = 0;
    for (int y0 = 0; y0 < h; y0++)
        for (int x0 = 0; x0 < w; x0++)
        {
            if (seen[(size_t)y0 * w + x0] || PIX16(g16, s, x0, y0) < level) continue;
            double sx = 0, sy = 0, sv = 0;
            long n = 0;
            int top = 0;
            stack[top++] = y0 * w + x0;
            seen[(size_t)y0 * w + x0] = 1;
            while (top > 0)
            {
                int i = stack[--top], x = i % w, y = i / w;
                double v = PIX16(g16, s, x, y);
                sx += x; sy += y; sv += v; n++;
                for (int dy = -1; dy <= 1; dy++)
                    for (int dx = -1; dx <= 1; dx++)
                    {
                        int nx = x + dx, ny = y + dy;
                        if (nx < 0 || ny < 0 || nx >= w || ny >= h || seen[(size_t)ny * w + nx]) continue;
                        if (PIX16(g16, s, nx, ny) < level) continue;
                        seen[(size_t)ny * w + nx] = 1;
                        stack[top++] = ny * w + nx;
                    }
            }
            int k = snprintf(buf + used, len - used, "%d,%d,%.3f,%ld;",
                             (int)lround(sx / n), (int)lround(sy / n), sv / n, n);
            if (k < 0 || used + k >= (size_t)len) { buf[used] = 0; goto done; }
            used += k;
        }
done:
    free(stack);
    free(seen);
}

/* 1-bit mask, most significant bit first: 1 where the pixel belongs to a spot. */
void getAreaMask(const void *g16, void *mask, int w, int s16, int s8, int h, float ratio)
{
    int level = spot_level(g16, w, s16, h, ratio);
    for (int y = 0; y < h; y++)
    {
        uint8_t *row = (uint8_t *)mask + (size_t)y * s8;
        memset(row, 0, (size_t)(w + 7) / 8);
        for (int x = 0; x < w; x++)
            if (PIX16(g16, s16, x, y) >= level) row[x / 8] |= (uint8_t)(0x80 >> (x % 8));
    }
}

/* Printed area of each ROI (x, y, w, h) of the 8-bit template: its dark pixels (below 128). */
void loadMaterail(const void *tmpl, int w, int h, const int *rois, float *area, int n, float mmPerPix)
{
    int s = (w + 3) & ~3; /* rows of an 8-bit picture start on 4-byte boundaries */
    for (int i = 0; i < n; i++)
    {
        const int *r = rois + i * 4;
        long count = 0;
        for (int y = r[1] < 0 ? 0 : r[1]; y < r[1] + r[3] && y < h; y++)
            for (int x = r[0] < 0 ? 0 : r[0]; x < r[0] + r[2] && x < w; x++)
                if (PIX8(tmpl, s, x, y) < 128) count++;
        area[i] = (float)(count * mmPerPix * mmPerPix);
    }
}

static int in_roi(const int *r, int x, int y)
{
    return x >= r[0] && y >= r[1] && x < r[0] + r[2] && y < r[1] + r[3];
}

/* Glowing area of each OK ROI in mm²: mask pixels of the glow inside it and outside every NG ROI.
 * ROIs are in template coordinates (dstW × dstH); a template point p lies at p × scale + off in the
 * mask. On a black background the glow is the 0 bits, otherwise the 1 bits. The 1-bit mask is
 * thresholded already, so thresh is not used. */
void countAreaMM(const void *mask, int w, int s, int h, int dstW, int dstH, float scale, int offX, int offY,
                 int blackBack, const int *ok, float *area, int nOk, const int *ng, int nNg, int thresh, float mmPerPix)
{
    (void)dstW; (void)dstH; (void)thresh;
    if (scale <= 0) scale = 1;
    for (int i = 0; i < nOk; i++)
    {
        const int *r = ok + i * 4;
        int x0 = (int)floorf(r[0] * scale) + offX, y0 = (int)floorf(r[1] * scale) + offY;
        int x1 = (int)ceilf((r[0] + r[2]) * scale) + offX, y1 = (int)ceilf((r[1] + r[3]) * scale) + offY;
        long count = 0;
        for (int y = y0 < 0 ? 0 : y0; y < y1 && y < h; y++)
            for (int x = x0 < 0 ? 0 : x0; x < x1 && x < w; x++)
            {
                if (BIT(mask, s, x, y) == (blackBack ? 1 : 0)) continue;
                int tx = (int)floorf((x - offX) / scale), ty = (int)floorf((y - offY) / scale), skip = 0;
                for (int j = 0; j < nNg && !skip; j++) skip = in_roi(ng + j * 4, tx, ty);
                if (!skip) count++;
            }
        area[i] = (float)(count * mmPerPix * mmPerPix / (scale * scale));
    }
}

/* Best place of the template near (cx, cy) in the picture, by the least sum of absolute
 * differences over every 2^acc-th template pixel; writes the found centre. */
static void find_mark(const uint8_t *g8, int w, int s, int h, const uint8_t *t, int tw, int ts, int th,
                      int cx, int cy, int range, int acc, double *fx, double *fy)
{
    int step = 1 << (acc < 0 ? 0 : acc > 8 ? 8 : acc);
    int bx = 0, by = 0;
    double best = -1;
    for (int dy = -range; dy <= range; dy++)
        for (int dx = -range; dx <= range; dx++)
        {
            int ox = cx - tw / 2 + dx, oy = cy - th / 2 + dy;
            if (ox < 0 || oy < 0 || ox + tw > w || oy + th > h) continue;
            double sad = 0;
            for (int y = 0; y < th; y += step)
                for (int x = 0; x < tw; x += step)
                    sad += abs((int)PIX8(g8, s, ox + x, oy + y) - (int)PIX8(t, ts, x, y));
            if (best < 0 || sad < best) { best = sad; bx = dx; by = dy; }
        }
    *fx = cx + bx;
    *fy = cy + by;
}

/* Finds both marks in the 8-bit picture and moves the picture and every 16-bit picture (same size,
 * stride s16) so that the marks come back to their template centres: a turn about the marks' middle
 * and a shift, nearest pixel; uncovered pixels become 0. */
void reposition2(void **g16s, int len, int s16, void *g8, int w, int s8, int h,
                 const void *t1, int w1, int s1, int h1, const void *t2, int w2, int s2, int h2,
                 int c1x, int c1y, int r1w, int r1h, int c2x, int c2y, int r2w, int r2h, int range, int acc)
{
    (void)r1w; (void)r1h; (void)r2w; (void)r2h;
    double p1x, p1y, p2x, p2y;
    find_mark(g8, w, s8, h, t1, w1, s1, h1, c1x, c1y, range, acc, &p1x, &p1y);
    find_mark(g8, w, s8, h, t2, w2, s2, h2, c2x, c2y, range, acc, &p2x, &p2y);
    double turn = atan2(p2y - p1y, p2x - p1x) - atan2((double)c2y - c1y, (double)c2x - c1x);
    double cs = cos(turn), sn = sin(turn);
    double cmx = (c1x + c2x) / 2.0, cmy = (c1y + c2y) / 2.0, pmx = (p1x + p2x) / 2.0, pmy = (p1y + p2y) / 2.0;
    int *src = malloc(sizeof(int) * (size_t)w * h);
    for (int y = 0; y < h; y++)
        for (int x = 0; x < w; x++)
        {
            double qx = x - cmx, qy = y - cmy;
            int sx = (int)lround(pmx + cs * qx - sn * qy), sy = (int)lround(pmy + sn * qx + cs * qy);
            src[(size_t)y * w + x] = sx < 0 || sy < 0 || sx >= w || sy >= h ? -1 : sy * w + sx;
        }
    uint8_t *tmp = malloc((size_t)w * h * 2);
    for (int k = -1; k < len; k++)
    {
        int bpp = k < 0 ? 1 : 2, s = k < 0 ? s8 : s16;
        uint8_t *img = k < 0 ? (uint8_t *)g8 : (uint8_t *)g16s[k];
        for (int y = 0; y < h; y++)
            memcpy(tmp + (size_t)y * w * bpp, img + (size_t)y * s, (size_t)w * bpp);
        for (int y = 0; y < h; y++)
            for (int x = 0; x < w; x++)
            {
                int i = src[(size_t)y * w + x];
                uint8_t *d = img + (size_t)y * s + (size_t)x * bpp;
                if (i < 0) memset(d, 0, bpp);
                else memcpy(d, tmp + (size_t)i * bpp, bpp);
            }
    }
    free(tmp);
    free(src);
}
