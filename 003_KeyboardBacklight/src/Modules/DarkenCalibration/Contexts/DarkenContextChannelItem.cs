/*
 * Measurement state for one color channel of one light at one region. Constructing the item binds
 * it to a DarkenRatioData entry chosen by channel and by the region's PositionIndex. PixelValue
 * and LightPosition read and write through to that shared entry, so changes land in the
 * calibration data. Status, Success and ValidatedPixelValue are held only on this object.
 */
using System.Drawing;
using KeyboardBacklight.Modules.DarkenCorrect;
using KeyboardBacklight.Modules.DarkenCorrect.Common;

namespace KeyboardBacklight.Modules.DarkenCalibration.Contexts
{
    using DarkenRatioData = DarkenCorrect.Common.DarkenRatioData;

    public class DarkenContextChannelItem
    {
        private readonly DarkenRatioData _channelData;

        public DarkenContextLightItem LightItem { get; }

        /// <summary>
        /// 曝光值
        /// </summary>
        public int Exposure { get; }

        /// <summary>
        /// 通道类型
        /// </summary>
        public Channel Channel { get; }

        /// <summary>
        /// 获取或是设置该通道的像素值
        /// </summary>
        public float PixelValue
        {
            get { return _channelData.PixelValue; }
            set { _channelData.PixelValue = value; }
        }
        public bool Success { get; set; }

        public Point LightPosition
        {
            get => _channelData.LightPosition;
            set => _channelData.LightPosition = value;
        }

        public Status Status { get; set; }

        public string StatusText
        {
            get
            {
                switch (Status)
                {
                    case Status.NotCalibrated:
                        return "-";
                    case Status.Processing:
                        return "检测中";
                    case Status.Done:
                        return "完成";
                    case Status.Error:
                        return "错误";
                    case Status.Abort:
                        return "取消";
                    // Any status not listed falls back to its enum name.
                    default: return Status.ToString();
                }
            }
        }

        public DarkenContextChannelItem(DarkenContextLightItem lightItem, Channel channel)
        {
            LightItem = lightItem;
            Channel = channel;
            // Y data is kept in ChannelY. Every other channel is indexed into ChannelData by its
            // enum value.
            var channelData = channel == Channel.Y ? lightItem.LightData.ChannelY : lightItem.LightData.ChannelData[(int)channel];
            // The ratio list must hold an entry for each region index, center included: 17 with a
            // 4×4 grid.
            _channelData = channelData.DarkenRatioDataList[lightItem.ContextItem.PositionIndex];
            Exposure = lightItem.LightData.Exposure;
        }

        /// <summary>
        /// 清除该通道的检测数据，返回到未检测时的状态
        /// </summary>
        public void Clear()
        {
            // Resets the local status and also zeroes the shared pixel value and light position.
            Status = Status.NotCalibrated;
            Success = false;
            PixelValue = 0;
            LightPosition = Point.Empty;
        }

        public float ValidatedPixelValue { get; set; }
    }
}
