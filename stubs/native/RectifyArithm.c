/* Stand-in for the maker's RectifyArithm.dll (dot-board and QR-dot rectification): every export 014 calls,
   detection and rectification answer failure with text through getLastError; only the format copies work. */
#include <stdbool.h>
#include <string.h>

static const char *s_err = "";

static void fail(const char *what)
{
    s_err = what;
}

const char *getLastError(void)
{
    return s_err;
}

/* 24-bit DIB rows (4-byte aligned) to packed 8-bit gray. */
void DIB2Gray(const unsigned char *dib, unsigned char *gray, int w, int h)
{
    int stride = (w * 3 + 3) & ~3;
    for (int y = 0; y < h; y++) {
        const unsigned char *s = dib + (size_t)y * stride;
        unsigned char *d = gray + (size_t)y * w;
        for (int x = 0; x < w; x++, s += 3)
            d[x] = (unsigned char)((s[0] * 114 + s[1] * 587 + s[2] * 299 + 500) / 1000);
    }
}

void GrayAligned2Gray(const unsigned char *src, unsigned char *dst, int w, int h)
{
    int stride = (w + 3) & ~3;
    for (int y = 0; y < h; y++)
        memcpy(dst + (size_t)y * w, src + (size_t)y * stride, w);
}

void Gray2GrayAligned(const unsigned char *src, unsigned char *dst, int w, int h)
{
    int stride = (w + 3) & ~3;
    for (int y = 0; y < h; y++)
        memcpy(dst + (size_t)y * stride, src + (size_t)y * w, w);
}

int getSmallPoints(const unsigned char *gray, int w, int h, int pointWidth, int threshold, float *buff, int buffLen)
{
    fail("RectifyArithm stand-in: dot detection is not available");
    return 0;
}

bool countRectifyMatrix(const char *points, float *mtx, int w, int h, int *gridSize, float offX, float offY)
{
    fail("RectifyArithm stand-in: rectify matrix cannot be counted");
    return false;
}

void correctFromMtxGray8(const unsigned char *src, unsigned char *dst, const float *mtx, int w, int h, bool cuda)
{
    fail("RectifyArithm stand-in: correction is not available");
}

void correctFromMtxDIB(const unsigned char *src, unsigned char *dst, const float *mtx, int w, int h, bool cuda)
{
    fail("RectifyArithm stand-in: correction is not available");
}

bool getCalibrationStringOfQRDot(const unsigned char *gray, int w, int stride, int h, char *buff, int len, int intervalMM)
{
    if (len > 0)
        buff[0] = 0;
    fail("RectifyArithm stand-in: QR dot board cannot be read");
    return false;
}

bool buildGray2GlobalGrayMap(float *map, int wG, int hG, double startX, double startY, double phyPerPix, bool leftTop,
                             int w, int h, const char *calibration)
{
    fail("RectifyArithm stand-in: global map cannot be built");
    return false;
}

void stitchGray2GlobalGrayWidthMap(const float *map, unsigned char *dst, int wD, int strideD, int hD,
                                   const unsigned char *src, int w, int stride, int h)
{
    fail("RectifyArithm stand-in: global map is not available");
}

void RectifyWithQRDotBoard(const char *calibration, unsigned char *p, int w, int stride, int h, double res, float cenX, float cenY)
{
    fail("RectifyArithm stand-in: QR dot rectification is not available");
}

void RectifyWithQRDotBoard16(const char *calibration, unsigned char *p, int w, int stride, int h, double res, float cenX, float cenY)
{
    fail("RectifyArithm stand-in: QR dot rectification is not available");
}

void RectifyWithQRDotBoardDIB(const char *calibration, unsigned char *p, int w, int stride, int h, double res, float cenX, float cenY)
{
    fail("RectifyArithm stand-in: QR dot rectification is not available");
}

double getResolution(const char *calibration)
{
    fail("RectifyArithm stand-in: calibration string cannot be read");
    return 0;
}

bool getPhysicalViewRange(const char *calibration, double *top, double *btm, double *left, double *right)
{
    fail("RectifyArithm stand-in: calibration string cannot be read");
    return false;
}

bool Pix2GlobalPixSpace(const char *calibration, double phyPerPix, double *x, double *y)
{
    fail("RectifyArithm stand-in: calibration string cannot be read");
    return false;
}
