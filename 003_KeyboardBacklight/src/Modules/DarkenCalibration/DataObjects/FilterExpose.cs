/*
 * Records, for one light and wavelength, the pixel value and exposure used for each of R, G and B,
 * plus a position.
 */
namespace KeyboardBacklight.Modules.DarkenCalibration.DataObjects
{
    using System.Drawing;

    public class FilterExpose
    {
        public int LightIndex { get; set; }

        public int WaveLength { get; set; }

        public float PixelValR { get; set; }
        public int ExposureR { get; set; }

        public float PixelValG { get; set; }

        public int ExposureG { get; set; }

        public float PixelValB { get; set; }

        public int ExposureB { get; set; }

        public PointF Position { get; set; }

    }
}
