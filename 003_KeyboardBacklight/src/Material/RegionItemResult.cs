/*
 * Collects one zone's outcome: the glow results at its Lv and LC extremes, average, uniformity,
 * differences and five pass flags that IsPassed combines with HasResult. The constructor does not
 * call Clear, so a new instance has every flag false until Clear runs.
 */
using KeyboardBacklight.Material.Models;

namespace KeyboardBacklight.Material
{
    internal class RegionItemResult
    {
        public RegionItemResult(RegionSetting setting)
        {
            RegionSetting = setting;
        }

        public RegionSetting RegionSetting { get; }

        public bool HasResult { get; set; }

        public GlowItemResult MaxLvItem { get; set; }

        public GlowItemResult MinLvItem { get; set; }

        public GlowItemResult MaxLcItem { get; set; }

        public GlowItemResult MinLcItem { get; set; }

        public GlowItemResult MaxLcAbsItem { get; set; }

        public float? AvgLv { get; set; }

        public float? Uniformity { get; set; }

        public float? MaxDiff { get; set; }

        public float? MinDiff { get; set; }

        public float[] DiffItems { get; set; }

        /// <summary>
        /// Example: after Clear every flag is true but HasResult is false, so IsPassed is false; it
        /// turns true once HasResult is set and stays true until any one flag goes false.
        /// </summary>
        public bool IsPassed => HasResult && IsGlowItemsPassed && IsUniformityPassed && IsAvgPassed && IsMaxDiffPassed && IsMinDiffPassed;

        public bool IsGlowItemsPassed { get; set; }

        public bool IsUniformityPassed { get; set; }

        public bool IsAvgPassed { get; set; }

        public bool IsMaxDiffPassed { get; set; }

        public bool IsMinDiffPassed { get; set; }

        public void Clear()
        {
            HasResult = false;
            IsGlowItemsPassed = true;
            IsUniformityPassed = true;
            IsAvgPassed = true;
            IsMaxDiffPassed = true;
            IsMinDiffPassed = true;

            AvgLv = default;
            Uniformity = default;

            MaxLvItem = default;
            MinLvItem = default;
            MaxLcItem = default;
            MinLcItem = default;
            MaxDiff = default;
            MinDiff = default;
            DiffItems = default;
        }
    }
}
