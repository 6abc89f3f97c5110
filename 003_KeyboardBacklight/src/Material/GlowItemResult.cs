/*
 * Holds the measured values and pass flags of one glow item, next to GlowSetting, the nullable
 * limits for such an item, and LocalConsistency, a name-value pair. A result is built from a
 * GlowItemContext and takes its GlowItem from that context. Clear puts it into its empty state,
 * both at construction and whenever it is reused. RegionItemResult refers to these objects for its
 * maximum and minimum Lv and LC entries.
 */
using SysaLix.Cocoa;
using LuxmeterColorimeterCaller;
using System;
using System.Drawing;
using KeyboardBacklight.Material.Models;

namespace KeyboardBacklight.Material
{
    internal class GlowItemResult
    {
        public bool HasResult { get; set; }

        public GlowItem GlowItem { get; }

        public GlowItemContext GlowItemContext { get; }

        public GlowSetting GlowSetting { get; }

        /// <summary>
        /// Defaults to an empty array rather than null, so callers can iterate it before any
        /// consistency values are stored.
        /// </summary>
        public LocalConsistency[] LocalConsistency { get; set; } = Array.Empty<LocalConsistency>();

        /// <summary>
        /// Dereferences glowItem at once, so a null context throws here; the constructor ends with
        /// Clear so a new result starts with no data and every pass flag true.
        /// </summary>
        public GlowItemResult(GlowItemContext glowItem,GlowSetting glowSetting)
        {
            GlowItemContext = glowItem;
            GlowItem = glowItem.GlowItem;
            GlowSetting = glowSetting;
            Clear();
        }

        #region 测量数值属性

        public CIExy? CIExy { get; set; }

        public float RawBrightness { get; set; }

        public float Lv { get; set; }

        public float? LC { get; set; }

        public float GlowSize { get; set; }

        public PointF Point { get; set; }

        public float MatchRate { get; set; }

        #endregion

        #region 光斑层

        public bool IsMinLvKeyInRegion { get; set; }

        public bool IsMaxLvKeyInRegion { get; set; }
        
        public bool IsMaxLcKeyInRegion { get; set; }
        
        public bool IsMinLcKeyInRegion { get; set; }

        public bool IsMaxLCKey { get; set; }

        public bool IsMinLCKey { get; set; }

        public bool IsMinLvKey { get; set; }

        public bool IsMaxLvKey { get; set; }

        public bool IsPassed { get; set; }

        public bool IsLvPassed { get; set; }

        public bool IsLCPassed { get; set; }
        
        public bool IsMatchRatePassed { get; set; }

        #endregion

        /// <summary>
        /// Puts the result back to its unmeasured state: HasResult false, the four pass flags true,
        /// measurements zero or null, and the eight key flags false. LocalConsistency, GlowItem,
        /// the context and the setting are left as they are.
        /// </summary>
        public void Clear()
        {
            HasResult = false;
            IsPassed = true;
            IsLCPassed = true;
            IsLvPassed = true;
            IsMatchRatePassed = true;

            RawBrightness = 0;
            GlowSize = 0;
            Point = PointF.Empty;
            MatchRate = 0;
            Lv = 0;
            // LC and CIExy go back to null instead of zero, so a cleared result can be told apart
            // from one that measured an LC of 0.
            LC = default;
            CIExy = default;

            IsMinLvKeyInRegion = false;
            IsMaxLvKeyInRegion = false;
            IsMinLvKey = false;
            IsMaxLvKey = false;
            IsMinLcKeyInRegion = false;
            IsMaxLcKeyInRegion = false;
            IsMinLCKey = false;
            IsMaxLCKey = false;
        }
    }

    public struct LocalConsistency
    {
        public string RegionName { get; set; }

        public float Value { get; set; }
    }

    internal class GlowSetting
    {
        [System.ComponentModel.Browsable(false)]
        public Guid Id { get; set; }
        
        public float? KeyPrintSize { get; set; }

        [System.ComponentModel.Category("自定义检测参数")]
        [System.ComponentModel.DisplayName("自定义LC查找半径(mm)")]
        public float? LcRadius { get; set; }

        [System.ComponentModel.Category("自定义判定参数")]
        [System.ComponentModel.DisplayName("亮度上限")]
        public float? UpperLimit { get; set; }

        [System.ComponentModel.Category("自定义判定参数")]
        [System.ComponentModel.DisplayName("亮度下限")]
        public float? LowerLimit { get; set; }

        public float? LocalConsistencyUpperLimit { get; set; }

        public float? LocalConsistencyLowerLimit { get; set; }

        /// <summary>
        /// Starts true, so a new setting has template matching enabled.
        /// </summary>
        public bool EnableTemplateMatch { get; set; } = true;
        
        public float? MatchRateLimit { get; set; }
    }
}
