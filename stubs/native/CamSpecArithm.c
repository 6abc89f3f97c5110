/* Stand-in for the maker's CamSpecArithm.dll (camera spectrometer): the skew of the spectrum lines, and
   the spectrum of one channel row (mean of the sample lines along the skewed row) or of every row,
   from 8-bit or 16-bit gray frames, minus the black level and floored at 0. */
#include <stdbool.h>
#include <stdint.h>
#include <math.h>

static int pix(const unsigned char *img, int bytes, int stride, int x, int y)
{
    const unsigned char *row = img + (long)y * stride;
    return bytes == 1 ? row[x] : ((const uint16_t *)row)[x];
}

/* A pixel is over-exposed at the top of its range: 255, or 0xFF00 and above for 16 bits. */
static bool saturated(int v, int bytes) { return bytes == 1 ? v >= 255 : v >= 0xFF00; }

/* Rows the bright lines drop by across the width (row = y0 + skew * x / w): a least-squares line through
   each column's centroid of the light above the column mean, weighted by that light. GetSkew has
   no depth argument: a stride of at least two bytes a pixel means 16 bits. */
int GetSkew(const unsigned char *img, int w, int stride, int h, bool *over)
{
    int bytes = stride >= 2 * w ? 2 : 1;
    double sw = 0, sx = 0, sy = 0, sxx = 0, sxy = 0;
    *over = false;
    for (int x = 0; x < w; x++)
    {
        double mean = 0, light = 0, moment = 0;
        for (int y = 0; y < h; y++)
        {
            int v = pix(img, bytes, stride, x, y);
            mean += v;
            if (saturated(v, bytes)) *over = true;
        }
        mean /= h;
        for (int y = 0; y < h; y++)
        {
            double d = pix(img, bytes, stride, x, y) - mean;
            if (d > 0) { light += d; moment += d * y; }
        }
        if (light <= 0) continue;
        double c = moment / light;
        sw += light; sx += light * x; sy += light * c; sxx += light * x * x; sxy += light * x * c;
    }
    double den = sw * sxx - sx * sx;
    if (sw <= 0 || fabs(den) < 1e-9) return 0;
    return (int)lround((sw * sxy - sx * sy) / den * w);
}

static void toData(const unsigned char *img, int bytes, int w, int stride, int h, float yPos, int skew,
                   int black, float *data, int lines, bool *over)
{
    int half = lines > 1 ? (lines - 1) / 2 : 0;
    *over = false;
    for (int x = 0; x < w; x++)
    {
        int row = (int)floorf(yPos * h + (float)skew * x / w + 0.5f), n = 0;
        double sum = 0;
        for (int y = row - half; y <= row + half; y++)
        {
            if (y < 0 || y >= h) continue;
            int v = pix(img, bytes, stride, x, y);
            if (saturated(v, bytes)) *over = true;
            sum += v;
            n++;
        }
        double v = n > 0 ? sum / n - black : 0;
        data[x] = v > 0 ? (float)v : 0;
    }
}

/* yPos is the channel row as a fraction of the height; lines are the sample lines around it. */
void Bmp8ToData(const unsigned char *img, int w, int stride, int h, float yPos, int skew, int black,
                float *data, int lines, bool *over)
{
    toData(img, 1, w, stride, h, yPos, skew, black, data, lines, over);
}

void Bmp16ToData(const unsigned char *img, int w, int stride, int h, float yPos, int skew, int black,
                 float *data, int lines, bool *over)
{
    toData(img, 2, w, stride, h, yPos, skew, black, data, lines, over);
}

static void toLineFrame(const unsigned char *img, int bytes, int w, int stride, int h, int black,
                        float **rows, bool *over)
{
    *over = false;
    for (int y = 0; y < h; y++)
        for (int x = 0; x < w; x++)
        {
            int v = pix(img, bytes, stride, x, y);
            if (saturated(v, bytes)) *over = true;
            rows[y][x] = v > black ? (float)(v - black) : 0;
        }
}

void Bmp8ToDataLineFrame(const unsigned char *img, int w, int stride, int h, int black, float **rows, bool *over)
{
    toLineFrame(img, 1, w, stride, h, black, rows, over);
}

void Bmp16ToDataLineFrame(const unsigned char *img, int w, int stride, int h, int black, float **rows, bool *over)
{
    toLineFrame(img, 2, w, stride, h, black, rows, over);
}
