/* Stand-in for the CNI spectrometer SDK "Spectrometers Control LT G.dll": it simulates one
   spectrometer of 2048 pixels over 200-1100 nm. Its spectrum (a dark level plus a blue LED
   and a phosphor band) grows with the integration time and saturates at 65535. */
#include <math.h>
#include <string.h>

#define PIXELS 2048
static int s_open = 0;
static double s_timeMS = 100.0;
static int s_shot = 0;

static int check(int i) { return !s_open ? -3 : (i != 0 ? -1 : 0); }
static double wavelength(int p) { return 200.0 + 900.0 * p / (PIXELS - 1); }

void LTs_InitAllSpectrometers(void) { s_open = 1; }
void LTs_ReleaseAllSpectrometers(void) { s_open = 0; }
int LTs_GetSpectrometerCount(void) { return s_open ? 1 : 0; }

static int text(int i, char *buf, const char *s) { int rc = check(i); if (rc) return rc; strcpy(buf, s); return (int)strlen(s); }
int LTs_GetSerialNumber(int i, char *buf) { return text(i, buf, "LT0000001"); }
int LTs_GetDeviceName(int i, char *buf) { return text(i, buf, "LT Simulated"); }
int LTs_GetVersionInfo(int i, char *buf) { return text(i, buf, "1.0"); }

int LTs_SetIntegralTimeMS2(int i, double ms)
{
    int rc = check(i);
    if (rc) return rc;
    if (ms < 1 || ms > 60000) return -2;
    s_timeMS = ms;
    return 1;
}

int LTs_GetDevWavelengthRangeNm(int i, double *min, double *max)
{ int rc = check(i); if (rc) return rc; *min = wavelength(0); *max = wavelength(PIXELS - 1); return 1; }
int LTs_GetIntensityRange(int i, double *min, double *max)
{ int rc = check(i); if (rc) return rc; *min = 0; *max = 65535; return 1; }
int LTs_GetDevPixelCount(int i) { int rc = check(i); return rc ? rc : PIXELS; }
int LTs_SetFreeRun(int i) { int rc = check(i); return rc ? rc : 1; }
int LTs_SetExtTrigger(int i) { int rc = check(i); return rc ? rc : 1; }

int LTs_GetWavelengthNmData(int i, double *data)
{
    int rc = check(i);
    if (rc) return rc;
    for (int p = 0; p < PIXELS; p++) data[p] = wavelength(p);
    return PIXELS;
}

int LTs_GetIntensityData(int i, int *data)
{
    int rc = check(i);
    if (rc) return rc;
    s_shot++;
    for (int p = 0; p < PIXELS; p++)
    {
        double wl = wavelength(p);
        double light = 300.0 * exp(-pow((wl - 450.0) / 12.0, 2)) + 120.0 * exp(-pow((wl - 560.0) / 50.0, 2));
        double v = 1000.0 + ((p * 7 + s_shot * 3) % 5) + light * s_timeMS;
        data[p] = v > 65535.0 ? 65535 : (int)v;
    }
    return PIXELS;
}
