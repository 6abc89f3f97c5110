/*
 * Wraps a region item and its setting so a property editor can show them grouped by Category and
 * DisplayName, with Id, Setting and Result hidden through Browsable(false). Name and Name2 write
 * through to the region item, and the radius and limit properties write through to the setting.
 * Edits therefore change those shared objects directly. The constructor copies the item's Id onto
 * the setting, tying the two together. It then builds a result object from that setting.
 */
using KeyboardBacklight.Material.Models.Items;
using KeyboardBacklight.Material.Types;
using System;
using System.ComponentModel;

namespace KeyboardBacklight.Material.Models
{
    internal class RegionSettingView
    {
        /// <summary>
        /// The shared item whose names this view reads and edits in place.
        /// </summary>
        private readonly RegionItem _regionItem;

        [Browsable(false)]
        public RegionSetting Setting { get; }

        [Browsable(false)]
        public Guid Id { get; }

        /// <summary>
        /// The setting's Id is overwritten with the item's Id before the result is created, so the
        /// result is built from a setting already carrying the matching Id. A null item or setting
        /// throws on the Id access.
        /// </summary>
        public RegionSettingView(RegionItem regionItem, RegionSetting setting)
        {
            Id = regionItem.Id;
            setting.Id = regionItem.Id;

            _regionItem = regionItem;
            Setting = setting;
            Result = new RegionItemResult(setting);
        }

        #region A. ROI参数

        [Category("A - ROI")]
        [DisplayName("名称")]
        public string Name
        {
            get => _regionItem.Name;
            set => _regionItem.Name = value;
        }

        [Category("A - ROI")]
        [DisplayName("名称2(DIff输出栏位)")]
        public string Name2
        {
            get => _regionItem.Name2;
            set => _regionItem.Name2 = value;
        }

        /// <summary>
        /// A fixed label with no setter, so the editor shows it as read-only.
        /// </summary>
        [Category("A - ROI")]
        [DisplayName("类型")]
        public string Type => "分区";

        #endregion

        #region B. 分区参数

        /// <summary>
        /// A null value is forwarded unchanged, leaving the setting's radius unset.
        /// </summary>
        [Category("B - 分区参数")]
        [DisplayName("LC半径")]
        public float? LcRadius
        {
            get => Setting.LcRadius;
            set => Setting.LcRadius = value;
        }

        #endregion

        #region C. 分区判定参数

        /// <summary>
        /// Each limit is nullable and forwarded unchanged to the shared setting. Upper and lower
        /// values are stored as separate fields.
        /// </summary>
        [Category("C - 分区判定参数 - AvgLv")]
        [DisplayName("平均亮度上限")]
        public float? AvgUpperLimit
        {
            get => Setting.AvgUpperLimit;
            set => Setting.AvgUpperLimit = value;
        }

        [Category("C - 分区判定参数 - AvgLv")]
        [DisplayName("平均亮度下限")]
        public float? AvgLowerLimit
        {
            get => Setting.AvgLowerLimit;
            set => Setting.AvgLowerLimit = value;
        }

        [Category("C - 分区判定参数 - Uniformity")]
        [DisplayName("一致性上限")]
        public float? UniformityUpperLimit
        {
            get => Setting.UniformityUpperLimit;
            set => Setting.UniformityUpperLimit = value;
        }

        [Category("C - 分区判定参数 - Uniformity")]
        [DisplayName("一致性下限")]
        public float? UniformityLowerLimit
        {
            get => Setting.UniformityLowerLimit;
            set => Setting.UniformityLowerLimit = value;
        }

        [Category("C - 分区判定参数 - Diff")]
        [DisplayName("MaxDiff上限")]
        public float? MaxDiffUpperLimit
        {
            get => Setting.MaxDiffUpperLimit;
            set => Setting.MaxDiffUpperLimit = value;
        }

        [Category("C - 分区判定参数 - Diff")]
        [DisplayName("MaxDiff下限")]
        public float? MaxDiffLowerLimit
        {
            get => Setting.MaxDiffLowerLimit;
            set => Setting.MaxDiffLowerLimit = value;
        }

        [Category("C - 分区判定参数 - Diff")]
        [DisplayName("MinDiff上限")]
        public float? MinDiffUpperLimit
        {
            get => Setting.MinDiffUpperLimit;
            set => Setting.MinDiffUpperLimit = value;
        }

        [Category("C - 分区判定参数 - Diff")]
        [DisplayName("MinDiff下限")]
        public float? MinDiffLowerLimit
        {
            get => Setting.MinDiffLowerLimit;
            set => Setting.MinDiffLowerLimit = value;
        }
        #endregion

        /// <summary>
        /// Assigned once in the constructor from the same setting. With no setter, the view keeps
        /// that one result object for its whole lifetime.
        /// </summary>
        [Browsable(false)]
        public RegionItemResult Result { get; }
    }
}
