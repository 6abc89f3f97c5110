/*
 * Holds a list of exposure records; it starts empty rather than null.
 */
using System.Collections.Generic;

namespace KeyboardBacklight.Modules.DarkenCalibration.DataObjects
{
    public class FilterExposeData
    {
        public List<FilterExpose> ExposureList { get; set; } = new List<FilterExpose>();
    }
}
