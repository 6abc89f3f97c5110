/*
 * Holds a list of point samples for one channel.
 */
using System.Collections.Generic;

namespace KeyboardBacklight.Modules.DarkenCalibration.DataObjects
{
    public class ChannelDarken
    {
        public List<PointData> Items { get; set; }
    }
}
