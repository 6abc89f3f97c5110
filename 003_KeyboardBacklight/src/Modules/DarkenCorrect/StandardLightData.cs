using System.Collections.Generic;
using System.Linq;
using KeyboardBacklight.Modules.DarkenCorrect.Common;

namespace KeyboardBacklight.Modules.DarkenCorrect
{
    /// <summary>
    /// Calibration of one standard light: its exposure and, per channel, the spot value at each
    /// grid position.
    /// </summary>
    public class StandardLightData
    {
        public int Index { get; set; }
        public string Name { get; set; }
        public float WaveLength { get; set; }
        public int Exposure { get; set; }

        /// <summary>
        /// The R, G and B channels, in that order.
        /// </summary>
        public ChannelDarkenData[] ChannelData { get; set; } = Enumerable.Range(0, 3).Select(_ => new ChannelDarkenData()).ToArray();

        public ChannelDarkenData ChannelY { get; set; } = new ChannelDarkenData();

        public ChannelDarkenData GetChannelData(Channel channel)
        {
            return channel == Channel.Y ? ChannelY : ChannelData[(int)channel];
        }
    }

    /// <summary>
    /// One channel's spot values, indexed by grid position.
    /// </summary>
    public class ChannelDarkenData
    {
        public List<DarkenRatioData> DarkenRatioDataList { get; set; } = new List<DarkenRatioData>();
    }
}
