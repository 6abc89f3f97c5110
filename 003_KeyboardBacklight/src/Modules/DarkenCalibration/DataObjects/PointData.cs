/*
 * Pairs a location with a two-component pixel value.
 */
using System.Drawing;

namespace KeyboardBacklight.Modules.DarkenCalibration.DataObjects
{
    public class PointData
    {
        public PointF Location { get; set; }

        public PointF PixelValue { get; set; }
    }
}
