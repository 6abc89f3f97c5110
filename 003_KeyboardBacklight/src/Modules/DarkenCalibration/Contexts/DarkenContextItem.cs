/*
 * One viewing region of the calibration image. It is described by a center point and size, and it
 * holds one DarkenContextLightItem for every light in the calibration data. The hit-test rectangle
 * is computed once in the constructor from the initial center and size. Clear cascades down
 * through every light to every channel.
 */
using System;
using System.Drawing;
using System.Linq;
using KeyboardBacklight.Modules.DarkenCorrect;

namespace KeyboardBacklight.Modules.DarkenCalibration.Contexts
{
    public class DarkenContextItem
    {
        /// <summary>
        /// Fixed at construction, so later changes to Location, Width or Height do not move the
        /// hit-test area.
        /// </summary>
        private readonly RectangleF _rect;

        /// <summary>
        /// 获取或设置 该项视野的宽度
        /// </summary>
        public float Width { get; set; }

        /// <summary>
        /// 获取或设置 该项视野的高度
        /// </summary>
        public float Height { get; set; }

        /// <summary>
        /// 获取或设置 该项视野的中心坐标
        /// </summary>
        public PointF Location { get; set; }

        /// <summary>
        /// 获取或设置 该项视野的所属上下文
        /// </summary>
        public DarkenCalibrationContext DarkenContext { get; }

        /// <summary>
        /// 获取或设置 该项视野的位置名称
        /// </summary>
        /// <remarks>从左上到右下，逐个命名</remarks>
        public string PositionName { get; set; }

        /// <summary>
        /// 获取或设置 该项视野是否为中心视野
        /// </summary>
        public bool IsCenter { get; }

        /// <summary>
        /// 获取或设置 该项视野的状态描述
        /// </summary>
        public string StatusText { get; set; }

        /// <summary>
        /// 获取或设置 该项视野所有光源的视野项
        /// </summary>
        public DarkenContextLightItem[] LightItems { get; }

        public int PositionIndex { get; }

        public DarkenContextItem(DarkenCalibrationContext context, int positionIndex, PointF blockCenter, float blockWidth, float blockHeight, bool isCenter)
        {
            PositionIndex = positionIndex;
            IsCenter = isCenter;
            // The name is just the region index as text, for example "0" for the center region.
            PositionName = $"{positionIndex}";
            Location = blockCenter;
            Width = blockWidth;
            Height = blockHeight;
            DarkenContext = context;

            // One light item per entry in the calibration data's LightData, in the same order.
            var lightCount = context.CalibrationData.LightData.Count;
            LightItems = new DarkenContextLightItem[lightCount];
            for (int i = 0; i < lightCount; i++)
            {
                LightItems[i] = new DarkenContextLightItem(this, context.CalibrationData.LightData[i]);
            }

            // For a center of (125,100) and a size of 112.5×90, the rectangle spans 68.75 to
            // 181.25 horizontally and 55 to 145 vertically.
            var left = Location.X - Width / 2;
            var top = Location.Y - Height / 2;
            var right = Location.X + Width / 2;
            var bottom = Location.Y + Height / 2;
            _rect = RectangleF.FromLTRB(left, top, right, bottom);
        }

        /// <summary>
        /// RectangleF.Contains includes the left and top edges but excludes the right and bottom
        /// edges.
        /// </summary>
        public bool ContainsPoint(float x, float y)
        {
            return _rect.Contains(x, y);
        }

        public bool ContainsPoint(Point point)
        {
            return _rect.Contains(point);
        }

        public bool ContainsPoint(PointF point)
        {
            return _rect.Contains(point);
        }

        /// <summary>
        /// 清除该项视野的各个光源中检测数据，返回到未检测时的状态
        /// </summary>
        public void Clear()
        {
            foreach (var lightItem in LightItems)
            {
                lightItem.Clear();
            }
        }
    }
}
