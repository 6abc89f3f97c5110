/*
 * Groups the four channel items (three color channels and Y) for one light at one region.
 * Constructing it creates every channel item, and each of those binds to its own shared data
 * entry.
 */
using KeyboardBacklight.Modules.DarkenCorrect;
using KeyboardBacklight.Modules.DarkenCorrect.Common;

namespace KeyboardBacklight.Modules.DarkenCalibration.Contexts
{
    public class DarkenContextLightItem
    {
        public DarkenContextItem ContextItem { get; }

        public StandardLightData LightData { get; }

        public int LightIndex => LightData.Index;

        public DarkenContextChannelItem[] Channels { get; set; }

        public DarkenContextLightItem(DarkenContextItem contextItem, StandardLightData lightData)
        {
            ContextItem = contextItem;
            LightData = lightData;
            // Four slots: the enum values 0 to 2 fill the first three, and Y goes in slot
            // (int)Channel.Y, which must be below 4.
            Channels = new DarkenContextChannelItem[4];
            for (int i = 0; i < 3; i++)
            {
                Channels[i] = new DarkenContextChannelItem(this, (Channel)i);
            }

            Channels[(int)Channel.Y] = new DarkenContextChannelItem(this, Channel.Y);
        }

        /// <summary>
        /// 清除该光源的 RGBY 通道的检测数据，返回到未检测时的状态
        /// </summary>
        public void Clear()
        {
            foreach (var channel in Channels)
            {
                channel.Clear();
            }
        }
    }
}
