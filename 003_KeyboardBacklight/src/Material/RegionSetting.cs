/*
 * Holds one zone's optional overrides: an LC search radius and upper and lower limits for average
 * brightness, uniformity, MaxDiff and MinDiff, all nullable so an unset value stays null.
 * RegionSettingContext ties each instance to a RegionItem by giving it the zone's Id, and falls
 * back to the layer's values when the average or uniformity limits are null.
 */
namespace KeyboardBacklight.Material
{
    internal class RegionSetting
    {
        [System.ComponentModel.Browsable(false)]
        public System.Guid Id { get; set; }

        [System.ComponentModel.Category("B - 分区参数")]
        [System.ComponentModel.DisplayName("LC半径")]
        public float? LcRadius { get; set; }

        #region AvgLv平均亮度

        /// <summary>
        /// Example: AvgLowerLimit null with the layer's value at 50 makes GetMinAvgLimit return 50;
        /// both null returns null.
        /// </summary>
        [System.ComponentModel.Category("C - 分区判定参数 - AvgLv")]
        [System.ComponentModel.DisplayName("平均亮度上限")]
        public float? AvgUpperLimit { get; set; }

        [System.ComponentModel.Category("C - 分区判定参数 - AvgLv")]
        [System.ComponentModel.DisplayName("平均亮度下限")]
        public float? AvgLowerLimit { get; set; }

        #endregion

        #region Uniformity一致性

        [System.ComponentModel.Category("C - 分区判定参数 - Uniformity")]
        [System.ComponentModel.DisplayName("一致性上限")]
        public float? UniformityUpperLimit { get; set; }

        [System.ComponentModel.Category("C - 分区判定参数 - Uniformity")]
        [System.ComponentModel.DisplayName("一致性下限")]
        public float? UniformityLowerLimit { get; set; }

        #endregion

        #region MaxDiff最大差异

        /// <summary>
        /// Unlike the average and uniformity limits, the diff limits have no layer fallback in
        /// RegionSettingContext.
        /// </summary>
        [System.ComponentModel.Category("C - 分区判定参数 - Diff")]
        [System.ComponentModel.DisplayName("MaxDiff上限")]
        public float? MaxDiffUpperLimit { get; set; }

        [System.ComponentModel.Category("C - 分区判定参数 - Diff")]
        [System.ComponentModel.DisplayName("MaxDiff下限")]
        public float? MaxDiffLowerLimit { get; set; }

        #endregion

        #region MinDiff最小差异

        [System.ComponentModel.Category("C - 分区判定参数 - Diff")]
        [System.ComponentModel.DisplayName("MinDiff上限")]
        public float? MinDiffUpperLimit { get; set; }

        [System.ComponentModel.Category("C - 分区判定参数 - Diff")]
        [System.ComponentModel.DisplayName("MinDiff下限")]
        public float? MinDiffLowerLimit { get; set; }

        #endregion
    }
}
