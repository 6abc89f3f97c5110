/*
 * Presents one zone to a property grid. Name writes through to the RegionItem, while the LC radius
 * and the average and uniformity limits write through to the RegionSetting chosen at construction.
 * The four Get methods resolve an effective limit by preferring the zone's value over the
 * DetectItem layer's. The RegionSetting reference is fixed once built, so every edit made here
 * goes into that one setting object.
 */
using Newtonsoft.Json;
using System;

namespace KeyboardBacklight.Material
{
    /// <summary>
    /// 分区子控件
    /// </summary>
    internal class RegionSettingContext
    {
        private readonly RegionItem _item;
        private readonly DetectItem _layerItem;

        [System.ComponentModel.Browsable(false)]
        public RegionSetting RegionSetting { get; }

        public RegionSettingContext(DetectItem layerItem, RegionItem item)
        {
            _item = item;
            _layerItem = layerItem;
            // The zone's own setting in this layer, found by the zone's Id as the designer does.
            RegionSetting = Models.RegionItemContext.FindOrAdd(layerItem.RegionSettings, s => s.Id == item.Id);
            // Assigning Id after the lookup guarantees the setting carries the zone's Id whether
            // it was found or newly supplied, so the next lookup by Id matches it.
            RegionSetting.Id = item.Id;
        }

        #region 对 RegionItem 属性的获取和设置
        /// <summary>
        /// 区域名称
        /// </summary>
        [System.ComponentModel.Category("A - 基础信息")]
        [System.ComponentModel.DisplayName("分区名称")]
        public string Name { get => _item.Name; set => _item.Name = value; }
        #endregion

        #region 对 RegionSetting 属性的获取和设置

        #region 检测

        /// <summary>
        /// These properties read and write RegionSetting, so edits are stored with the zone.
        /// </summary>
        [System.ComponentModel.Category("B - 分区参数")]
        [System.ComponentModel.DisplayName("LC半径")]
        public float? LcRadius { get => RegionSetting.LcRadius; set => RegionSetting.LcRadius = value; }

        #endregion

        #region 按照亮度范围判定区域里的点是否合格

        #region AvgLv平均亮度

        /// <summary>
        /// Reads and writes go straight to RegionSetting, so a null here means the zone has no
        /// override and GetMinAvgLimit or GetMaxAvgLimit fall back to the layer.
        /// </summary>
        [System.ComponentModel.Category("C - 分区判定参数 - AvgLv")]
        [System.ComponentModel.DisplayName("平均亮度上限")]
        public float? AvgUpperLimit { get => RegionSetting.AvgUpperLimit; set => RegionSetting.AvgUpperLimit = value; }

        [System.ComponentModel.Category("C - 分区判定参数 - AvgLv")]
        [System.ComponentModel.DisplayName("平均亮度下限")]
        public float? AvgLowerLimit { get => RegionSetting.AvgLowerLimit; set => RegionSetting.AvgLowerLimit = value; }

        #endregion

        #region Uniformity一致性

        [System.ComponentModel.Category("C - 分区判定参数 - Uniformity")]
        [System.ComponentModel.DisplayName("一致性上限")]
        public float? UniformityUpperLimit { get => RegionSetting.UniformityUpperLimit; set => RegionSetting.UniformityUpperLimit = value; }

        [System.ComponentModel.Category("C - 分区判定参数 - Uniformity")]
        [System.ComponentModel.DisplayName("一致性下限")]
        public float? UniformityLowerLimit { get => RegionSetting.UniformityLowerLimit; set => RegionSetting.UniformityLowerLimit = value; }

        #endregion

        #region 背光子项默认判定参数

        /// <summary>
        /// These four are plain auto-properties on this context, not stored in RegionSetting or the
        /// RegionItem.
        /// </summary>
        [System.ComponentModel.Category("B - 子项默认判定参数")]
        [System.ComponentModel.DisplayName("亮度上限")]
        public float? DefaultUpperLimit { get; set; }

        [System.ComponentModel.Category("B - 子项默认判定参数")]
        [System.ComponentModel.DisplayName("亮度下限")]
        public float? DefaultLowerLimit { get; set; }

        [System.ComponentModel.Category("C - 子项默认判定参数")]
        [System.ComponentModel.DisplayName("局部一致性上限")]
        public float? DefaultLocalConsistencyUpperLimit { get; set; }

        [System.ComponentModel.Category("C - 子项默认判定参数")]
        [System.ComponentModel.DisplayName("局部一致性下限")]
        public float? DefaultLocalConsistencyLowerLimit { get; set; }

        /// <summary>
        /// 运行结果
        /// </summary>
        [JsonIgnore]
        [System.ComponentModel.Browsable(false)]
        public RegionItemResult Result { get; }
        #endregion

        /// <summary>
        /// Prefers the zone's limit and falls back to the layer's; a null layer also yields null.
        /// Example: zone null and layer 40 gives 40, zone 45 and layer 40 gives 45.
        /// </summary>
        public float? GetMinAvgLimit()
        {
            return AvgLowerLimit ?? _layerItem?.AvgLowerLimit;
        }

        public float? GetMaxAvgLimit()
        {
            return AvgUpperLimit ?? _layerItem?.AvgUpperLimit;
        }

        /// <summary>
        /// Same fallback for uniformity: the zone's UniformityUpperLimit first, then the
        /// DetectItem's.
        /// </summary>
        public float? GetMaxUniformityLimit()
        {
            return UniformityUpperLimit ?? _layerItem?.UniformityUpperLimit;
        }

        public float? GetMinUniformityLimit()
        {
            return UniformityLowerLimit ?? _layerItem?.UniformityLowerLimit;
        }

        #endregion

        #endregion
    }

}
