/*
 * Turns a loaded BrightnessMaterial into per-layer contexts and inspects one layer of a tray.
 * Build creates the layer contexts first, because region and glow contexts each take one setting
 * per layer from them, and glows link to the regions that hold their centre. StartInspection fills
 * each glow's result on a layer from the spots of the Y plane, derives LC from neighbouring
 * character keys, and rolls the keys up into region and layer statistics. It then writes the
 * verdict and summary onto the tray layer. The views hand these per-layer settings to a property
 * grid for the layer that DisplayIndex picks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using LuxmeterColorimeterCaller;
using SysaLix.Cocoa.SDK;
using SysaLix.Cocoa.Vision;
using SysaLix.Common;
using SysaLix.Imaging;
using KeyboardBacklight.Modules;
using KeyboardBacklight.Modules.KeyboardLightBrightness;

namespace KeyboardBacklight.Material.Models
{
    /// <summary>
    /// The loaded material as the inspection sees it: one context per layer, glow, region and key,
    /// each holding its per-layer settings and results.
    /// </summary>
    internal class DesignerContext
    {
        public DesignerContext(KeyboardBacklightApp app)
        {
            App = app;
        }

        public KeyboardBacklightApp App { get; }

        public BrightnessMaterial Material { get; private set; }

        public DetectItemContext[] DetectItems { get; private set; } = Array.Empty<DetectItemContext>();

        public GlowItemContext[] GlowItems { get; private set; } = Array.Empty<GlowItemContext>();

        public RegionItemContext[] RegionItems { get; private set; } = Array.Empty<RegionItemContext>();

        public KeyItemContext[] KeyItems { get; private set; } = Array.Empty<KeyItemContext>();

        /// <summary>
        /// The layer whose settings and results the views show.
        /// </summary>
        public int DisplayIndex { get; set; }

        public bool EnableCIExy => Material?.EnableCIExy ?? false;

        public bool ShowGlowSize => Material?.ShowGlowSize ?? false;

        public string KeyboardLightCtrl => Material?.KeyboardLightCtrl;

        public void Build(BrightnessMaterial material)
        {
            Material = material;
            // Order matters: region and glow contexts read DetectItems, and glow contexts read
            // RegionItems, so both must exist before them.
            DetectItems = material.DetectItems.Select(d => new DetectItemContext(d)).ToArray();
            RegionItems = material.RegionItems.Select(d => new RegionItemContext(this, d)).ToArray();
            GlowItems = material.GlowItems.Select(d => new GlowItemContext(this, d)).ToArray();
            KeyItems = material.KeyItems.Select(d => new KeyItemContext(d)).ToArray();
            // Clamps the shown layer to the new layer count. With 3 layers, 5 becomes 2; with no
            // layers, Min gives -1 and Max makes it 0.
            DisplayIndex = Math.Max(0, Math.Min(DisplayIndex, DetectItems.Length - 1));
        }

        /// <summary>
        /// Clears results on every layer, unlike StartInspection, which clears only its own layer.
        /// </summary>
        public void ClearResult()
        {
            foreach (var item in DetectItems) item.Result.Clear();
            foreach (var item in GlowItems)
                foreach (var setting in item.GlowSettings) setting.Result.Clear();
            foreach (var item in RegionItems)
                foreach (var setting in item.RegionSettings) setting.Result.Clear();
        }

        /// <summary>
        /// Kept between calls. CountPixelBrightness receives it by ref so it can set it, and
        /// CountAreaSize then measures glow areas from it.
        /// </summary>
        IBitmapData _mask;

        /// <summary>
        /// Inspects layer <paramref name="index"/> of the tray: the spots of its Y plane are found
        /// (AOI_KeyBrightnessV2), each glow takes the largest spot inside its frame, whose value the
        /// lux meter turns into Lv; then LC, glow area and match rate per glow, and the statistics
        /// and judgements per region and per layer. An overexposed picture is NG_Material.
        /// </summary>
        public IActionResult StartInspection(ILuxMeterService luxMeterService, KeyboardBacklightTrayItem trayItem, int index)
        {
            var det = DetectItems[index];
            var item = det.Item;
            var layer = trayItem.LayerItems[index];
            // This layer's results are cleared before any check, so an early return leaves none
            // from an earlier run.
            det.Result.Clear();
            foreach (var glow in GlowItems) glow.GlowSettings[index].Result.Clear();
            foreach (var region in RegionItems) region.RegionSettings[index].Result.Clear();

            if (luxMeterService == null) return new ActionResult(-1, "无法获取服务[亮度色度检测]");
            var y = layer.ImagePack?.Y;
            if (y == null || y.IsDisposed) return new ActionResult(-1, $"{item.Light}无图像");
            // An overexposed picture is not measured. The layer is marked NG_Material, yet the
            // call still reports success.
            if (y.Overexposed())
            {
                App.Host.OutputMessage($"{item.Light}图像过曝", SysaLix.Cocoa.SDK.MessageLevel.Warning);
                layer.Result = ResultType.NG_Material;
                return ActionResult.OK;
            }

            // The pixel size turns lengths into pixels: a pin search range of 2 with a pixel size
            // of 0.1 gives 20 pixels.
            var pixelSize = App.GetPixelSize();
            var pins = Material.PinItems.Select(d => Rectangle.Round(d.GetRectF())).ToArray();
            var template = Material.PaperTemplate.Image;
            // Only the first two pins are used, and only when the template image is present and
            // not disposed.
            if (pins.Length >= 2 && template != null && !template.IsDisposed)
            {
                // The two pins of the template bring the planes back to the template's place.
                using var gray8 = y.Convert(PixelFormatInfo.Gray8);
                using var template8 = template.Convert(PixelFormatInfo.Gray8);
                var pack = layer.ImagePack;
                // Only the R, G and B planes that exist and share the Y plane's stride are moved
                // with it.
                AOI_KeyBrightnessV2.Reposition16(y, gray8, template8, pins[0], pins[1], (int)(Material.PinSearchRange / pixelSize),
                    new[] { pack.R, pack.G, pack.B }.Where(d => d != null && d.Stride == y.Stride).ToArray());
            }

            // Thresh is taken as a percentage here (30 gives 0.3), while CountAreaSize below
            // receives it unscaled.
            var spots = AOI_KeyBrightnessV2.CountPixelBrightness(y, Material.Thresh / 100f, ref _mask);
            if (!spots.Success) return spots;

            var rects = GlowItems.Select(d => d.GlowItem.GetRectF()).ToArray();
            // areas lines up with rects by index. When there are no glows, the area count is
            // skipped.
            var areas = rects.Length == 0 ? new float[0]
                : AOI_KeyBrightnessV2.CountAreaSize(_mask, y.Width, y.Height, 1, Point.Empty, false, rects,
                    Material.MaskItems.Select(d => d.GetRectF()).ToArray(), pixelSize, Material.Thresh);
            // The layer's minimum valid value overrides the material's.
            var minValid = item.MinValidatedValue ?? Material.MinValidatedValue;
            var xy = GetSpectrumXy(layer);

            for (int i = 0; i < GlowItems.Length; i++)
            {
                var view = GlowItems[i].GlowSettings[index];
                var result = view.Result;
                var setting = view.Setting;
                // Takes the largest spot whose location lies inside the glow's frame. If none
                // does, FirstOrDefault gives the default spot, which the lines below test with
                // IsEmpty.
                var spot = spots.Data.Where(d => rects[i].Contains(d.Location)).OrderByDescending(d => d.Size).FirstOrDefault();
                // Without a spot, the glow's centre is used as its point.
                result.Point = spot.IsEmpty ? GlowItems[i].GlowItem.Center : spot.Location;
                result.RawBrightness = spot.Brightness;
                // Lv is requested only when the spot has brightness; otherwise it keeps the value
                // cleared above. A failing lookup ends the whole inspection, with the earlier
                // glows already filled.
                if (spot.Brightness > 0)
                {
                    var lv = luxMeterService.GetLv(spot.Brightness, result.Point, det.Exposure, layer.WaveData);
                    if (!lv.Success) return lv;
                    result.Lv = lv.Data;
                }
                result.GlowSize = areas[i];
                var printSize = setting.KeyPrintSize ?? GlowItems[i].GlowItem.PrintSize;
                // Measured area over printed area, e.g. 45 / 50 = 0.9. With no printed area, the
                // rate is 1 if a spot was found and 0 if not.
                result.MatchRate = printSize > 0 ? result.GlowSize / printSize : spot.IsEmpty ? 0 : 1;
                // The rate is judged only when template matching is on. The glow's limit falls
                // back to the material's minimum match rate.
                result.IsMatchRatePassed = !setting.EnableTemplateMatch || result.MatchRate >= (setting.MatchRateLimit ?? Material.MinMatchRate);
                // Lv must reach the minimum valid value and lie within the glow's limits, each
                // limit falling back to the layer's default.
                result.IsLvPassed = result.Lv >= minValid
                    && InLimits(result.Lv, setting.LowerLimit ?? item.DefaultLowerLimit, setting.UpperLimit ?? item.DefaultUpperLimit);
                // Colour needs both the spectrum reference and a found spot.
                if (xy != null && !spot.IsEmpty) result.CIExy = GetGlowXy(layer.ImagePack, xy.Value, result.Point, spot.Size);
                result.HasResult = true;
            }

            // LC: the deviation of a key's Lv from the mean Lv of the valid keys within its LC radius.
            var keys = GlowItems.Where(d => d.GlowItem.GlowType == GlowType.Char).Select(d => d.GlowSettings[index].Result).ToArray();
            // Only character keys at or above the minimum valid value count as neighbours here and
            // in all region and layer statistics below. Indicator glows never count.
            var valid = keys.Where(d => d.Lv >= minValid).ToArray();
            foreach (var key in keys)
            {
                var setting = key.GlowSetting;
                // The radius falls back from the glow setting, to the first of the glow's regions
                // with an LC radius on this layer, then to the layer, then to the material. After
                // the division it is in pixels, e.g. 5 / 0.1 = 50.
                var radius = (setting.LcRadius
                    ?? key.GlowItemContext.RegionItems.Select(d => d.RegionSettings[index].Setting.LcRadius).FirstOrDefault(d => d != null)
                    ?? item.LcRadius ?? Material.DefaultLcRadius) / pixelSize;
                // The key itself is excluded by reference.
                var near = valid.Where(d => d != key && Distance(d.Point, key.Point) <= radius).ToArray();
                // For example, an Lv of 90 with neighbours averaging 100 gives -0.1. LC is null
                // for a key without neighbours or below the valid minimum, and a null LC passes.
                key.LC = near.Length == 0 || key.Lv < minValid ? null : (key.Lv - near.Average(d => d.Lv)) / near.Average(d => d.Lv);
                key.IsLCPassed = key.LC == null
                    || InLimits(key.LC, setting.LocalConsistencyLowerLimit ?? item.DefaultLCLowerLimit, setting.LocalConsistencyUpperLimit ?? item.DefaultLCUpperLimit);
            }
            foreach (var glow in GlowItems)
            {
                var result = glow.GlowSettings[index].Result;
                // A glow passes only if brightness, LC and match rate all pass.
                result.IsPassed = result.IsLvPassed && result.IsLCPassed && result.IsMatchRatePassed;
            }

            foreach (var region in RegionItems)
            {
                var view = region.RegionSettings[index];
                var result = view.Result;
                var setting = view.Setting;
                // A glow belongs to a region when the region held the glow's centre at
                // construction.
                var inRegion = GlowItems.Where(d => d.RegionItems.Contains(region)).Select(d => d.GlowSettings[index].Result).ToArray();
                // Statistics use only the region's valid character keys, kept in the order of
                // valid.
                var lvs = valid.Where(inRegion.Contains).ToArray();
                result.MaxLvItem = lvs.OrderByDescending(d => d.Lv).FirstOrDefault();
                result.MinLvItem = lvs.OrderBy(d => d.Lv).FirstOrDefault();
                result.MaxLcItem = lvs.Where(d => d.LC != null).OrderByDescending(d => d.LC).FirstOrDefault();
                result.MinLcItem = lvs.Where(d => d.LC != null).OrderBy(d => d.LC).FirstOrDefault();
                result.MaxLcAbsItem = lvs.Where(d => d.LC != null).OrderByDescending(d => Math.Abs(d.LC.Value)).FirstOrDefault();
                // A key that lies in several regions can carry these flags for each of them.
                if (result.MaxLvItem != null) result.MaxLvItem.IsMaxLvKeyInRegion = true;
                if (result.MinLvItem != null) result.MinLvItem.IsMinLvKeyInRegion = true;
                if (result.MaxLcItem != null) result.MaxLcItem.IsMaxLcKeyInRegion = true;
                if (result.MinLcItem != null) result.MinLcItem.IsMinLcKeyInRegion = true;
                if (lvs.Length > 0)
                {
                    var avg = lvs.Average(d => d.Lv);
                    result.AvgLv = avg;
                    // Minimum over maximum Lv, e.g. 80 / 100 = 0.8. It is 0 when the brightest
                    // valid key has no Lv above 0.
                    result.Uniformity = result.MaxLvItem.Lv > 0 ? result.MinLvItem.Lv / result.MaxLvItem.Lv : 0;
                    // Diff: each key's deviation from the region's mean, in percent.
                    result.DiffItems = lvs.Select(d => avg > 0 ? (d.Lv - avg) / avg * 100 : 0).ToArray();
                    result.MaxDiff = result.DiffItems.Max();
                    result.MinDiff = result.DiffItems.Min();
                }
                // Every glow of the region must pass, including indicators and invalid keys.
                // IsGlowItemsPassed is true for a region with no glows.
                result.IsGlowItemsPassed = inRegion.All(d => d.IsPassed);
                // Region limits fall back to the layer's limits. The diff limits below have no
                // fallback.
                result.IsAvgPassed = InLimits(result.AvgLv, setting.AvgLowerLimit ?? item.AvgLowerLimit, setting.AvgUpperLimit ?? item.AvgUpperLimit);
                result.IsUniformityPassed = InLimits(result.Uniformity, setting.UniformityLowerLimit ?? item.UniformityLowerLimit, setting.UniformityUpperLimit ?? item.UniformityUpperLimit);
                result.IsMaxDiffPassed = InLimits(result.MaxDiff, setting.MaxDiffLowerLimit, setting.MaxDiffUpperLimit);
                result.IsMinDiffPassed = InLimits(result.MinDiff, setting.MinDiffLowerLimit, setting.MinDiffUpperLimit);
                result.HasResult = true;
            }

            var total = det.Result;
            // Layer totals span all valid keys, whatever their region.
            total.MaxLvGlowItem = valid.OrderByDescending(d => d.Lv).FirstOrDefault();
            total.MinLvGlowItem = valid.OrderBy(d => d.Lv).FirstOrDefault();
            total.MaxLcGlowItem = valid.Where(d => d.LC != null).OrderByDescending(d => d.LC).FirstOrDefault();
            total.MinLcGlowItem = valid.Where(d => d.LC != null).OrderBy(d => d.LC).FirstOrDefault();
            if (total.MaxLvGlowItem != null) total.MaxLvGlowItem.IsMaxLvKey = true;
            if (total.MinLvGlowItem != null) total.MinLvGlowItem.IsMinLvKey = true;
            if (total.MaxLcGlowItem != null) total.MaxLcGlowItem.IsMaxLCKey = true;
            if (total.MinLcGlowItem != null) total.MinLcGlowItem.IsMinLCKey = true;
            if (valid.Length > 0)
            {
                total.AvgLv = valid.Average(d => d.Lv);
                total.Uniformity = total.MaxLv > 0 ? total.MinLv / total.MaxLv : 0;
            }
            // Current is copied only when the reader is on; otherwise IsCurrentOK passes without
            // checking it.
            if (item.EnableCurrentReader) total.Current = layer.Current;
            total.IsGlowItemsOK = GlowItems.All(d => d.GlowSettings[index].Result.IsPassed);
            total.IsRegionItemsOK = RegionItems.All(d => d.RegionSettings[index].Result.IsPassed);
            total.IsAvgLvOK = InLimits(total.AvgLv, item.AvgLowerLimit, item.AvgUpperLimit);
            total.IsUniformityOK = InLimits(total.Uniformity, item.UniformityLowerLimit, item.UniformityUpperLimit);
            total.IsCurrentOK = !item.EnableCurrentReader || InLimits(total.Current, item.CurrentLowerLimit, item.CurrentUpperLimit);
            // The transmittance values are judged as the result holds them; this method does not
            // set them.
            total.IsAvgTransmittanceOK = InLimits(total.AvgTransmittance, item.AvgTransmittanceLowerLimit, item.AvgTransmittanceUpperLimit);
            total.IsMinTransmittanceOK = InLimits(total.MinTransmittance, item.MinTransmittanceLowerLimit, item.MinTransmittanceUpperLimit);
            total.IsMaxTransmittanceOK = InLimits(total.MaxTransmittance, item.MaxTransmittanceLowerLimit, item.MaxTransmittanceUpperLimit);
            total.IsTransmittanceDiffOK = InLimits(total.TransmittanceDiff, item.TransmittanceDiffLowerLimit, item.TransmittanceDiffUpperLimit);
            total.HasResult = true;

            // The verdict comes from the result's IsPassed. AvgLv, key data and region data are
            // written with 0 where a value is missing.
            layer.Result = total.IsPassed ? ResultType.OK : ResultType.NG_Product;
            layer.AvgLv = total.AvgLv ?? 0;
            // Key data lists character glows only, with their Lv as measured.
            layer.KeyData = GlowItems.Where(d => d.GlowItem.GlowType == GlowType.Char)
                .Select(d => new KeyData(d.GlowItem.Name, d.GlowSettings[index].Result.Lv)).ToArray();
            layer.RegionData = RegionItems.Select(d => new RegionData(d.RegionItem.Name,
                d.RegionSettings[index].Result.AvgLv ?? 0, d.RegionSettings[index].Result.Uniformity ?? 0)).ToArray();
            return ActionResult.OK;
        }

        /// <summary>
        /// A value passes when it lies within the limits that are set; a missing value passes only
        /// when no limit is set.
        /// </summary>
        static bool InLimits(float? value, float? lower, float? upper)
        {
            // For example, 5 with a lower limit of 3 and no upper limit passes, while 2 fails. A
            // missing value with a lower limit of 3 fails.
            if (value == null) return lower == null && upper == null;
            return (lower == null || value >= lower) && (upper == null || value <= upper);
        }

        /// <summary>
        /// Euclidean distance between two points.
        /// </summary>
        static float Distance(PointF a, PointF b) => (float)Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));

        /// <summary>
        /// CIE xy of the layer's spectrum, with the R, G, B means at the spectrum spot, when CIE xy
        /// is on and the material has a spectrum spot; null otherwise.
        /// </summary>
        (CIExy xy, RGB rgb)? GetSpectrumXy(TrayLayerItem layer)
        {
            // Only the first spectrum spot is used.
            var rect = Material.SpectrumRectItems.FirstOrDefault();
            if (!EnableCIExy || rect == null || layer.WaveData == null || layer.WaveData.Length == 0) return null;
            var xyY = ColorOperation.getCIExyFromSpectrum(layer.WaveData
                .Select(d => new ColorOperation.WaveInfo { WaveLen = d.WaveLen, WaveIntensity = d.Intensity }).ToArray());
            // The sample radius is half the shorter side: a 40 by 20 spot gives 10.
            var rgb = GetRgb(layer.ImagePack, rect.Center, Math.Min(rect.Width, rect.Height) / 2);
            if (rgb == null) return null;
            return (new CIExy { x = xyY.x, y = xyY.y }, rgb.Value);
        }

        /// <summary>
        /// The glow's xy: the spectrum's xy moved by the difference of the glow's RGB chromaticity
        /// from that of the spectrum spot.
        /// </summary>
        static CIExy? GetGlowXy(ImagePack pack, (CIExy xy, RGB rgb) reference, PointF point, float spotSize)
        {
            // Uses the radius of a circle with the spot's area, at least 1: an area of 314 gives
            // about 10.
            var rgb = GetRgb(pack, point, (float)Math.Max(1, Math.Sqrt(spotSize / Math.PI)));
            if (rgb == null) return null;
            return ColorTool.getCIExyByRGB(reference.xy, reference.rgb, rgb.Value);
        }

        static RGB? GetRgb(ImagePack pack, PointF center, float radius)
        {
            // All three planes must give a value. The first failure stops the chain and yields
            // null.
            if (!pack.R.GetStandardLightBrightness(center, radius, out var r)
                || !pack.G.GetStandardLightBrightness(center, radius, out var g)
                || !pack.B.GetStandardLightBrightness(center, radius, out var b)) return null;
            return new RGB { R = r, G = g, B = b };
        }
    }

    /// <summary>
    /// One layer (light) of the material with its result.
    /// </summary>
    internal class DetectItemContext
    {
        public DetectItemContext(DetectItem item)
        {
            Item = item;
            // The result is created and cleared once here; StartInspection and ClearResult clear
            // it again later.
            Result = new DetectItemResult(item);
            Result.Clear();
        }

        public DetectItem Item { get; }

        public DetectItemResult Result { get; }

        public int Index => Item.Index;

        public bool Enabled => Item.Enabled;

        public int Exposure => Item.Exposure;
    }

    internal class RegionItemContext
    {
        public RegionItemContext(DesignerContext designerContext, RegionItem regionItem)
        {
            DesignerContext = designerContext;
            RegionItem = regionItem;
            // One setting per layer, found by the region's Id or added to the layer.
            RegionSettings = designerContext.DetectItems
                .Select(d => new RegionSettingView(regionItem, FindOrAdd(d.Item.RegionSettings, s => s.Id == regionItem.Id)))
                .ToArray();
        }

        public DesignerContext DesignerContext { get; }

        public RegionItem RegionItem { get; }

        public RegionSettingView[] RegionSettings { get; }

        /// <summary>
        /// Returns the first match; otherwise appends a new T and returns it, so the material's own
        /// list grows.
        /// </summary>
        internal static T FindOrAdd<T>(List<T> list, Func<T, bool> match) where T : new()
        {
            var found = list.FirstOrDefault(match);
            if (found != null) return found;
            found = new T();
            list.Add(found);
            return found;
        }
    }

    internal class GlowItemContext
    {
        public GlowItemContext(DesignerContext designerContext, GlowItem glowItem)
        {
            DesignerContext = designerContext;
            GlowItem = glowItem;
            GlowSettings = designerContext.DetectItems.Select(d =>
            {
                var setting = RegionItemContext.FindOrAdd(d.Item.GlowSettings, s => s.Id == glowItem.Id);
                // The Id is set so that a newly added setting matches the glow on the next lookup.
                setting.Id = glowItem.Id;
                // Character glows get the view that also edits the glow's name and printed area.
                return glowItem.GlowType == GlowType.Char ? new CharGlowSettingView(this, setting) : new GlowSettingView(this, setting);
            }).ToArray();
            // The regions whose polygon holds the glow's centre.
            RegionItems = designerContext.RegionItems.Where(d => d.RegionItem.ContainsPoint(glowItem.Center)).ToList();
        }

        public DesignerContext DesignerContext { get; }

        public GlowItem GlowItem { get; }

        public GlowSettingView[] GlowSettings { get; }

        public List<RegionItemContext> RegionItems { get; }

        public object GetPropertyGridView()
        {
            // Build keeps DisplayIndex in range.
            return GlowSettings[DesignerContext.DisplayIndex];
        }
    }

    internal class KeyItemContext
    {
        public KeyItemContext(KeyItem keyItem)
        {
            KeyItem = keyItem;
        }

        public KeyItem KeyItem { get; }
    }

    /// <summary>
    /// Property-grid view of a glow's setting on one layer, with that layer's result.
    /// </summary>
    internal class GlowSettingView
    {
        public GlowSettingView(GlowItemContext context, GlowSetting setting)
        {
            Context = context;
            Setting = setting;
            Result = new GlowItemResult(context, setting);
        }

        [Browsable(false)]
        public GlowItemContext Context { get; }

        [Browsable(false)]
        public GlowSetting Setting { get; }

        [Browsable(false)]
        public GlowItemResult Result { get; }

        [Category("自定义判定参数")]
        [DisplayName("亮度上限")]
        public float? UpperLimit { get => Setting.UpperLimit; set => Setting.UpperLimit = value; }

        [Category("自定义判定参数")]
        [DisplayName("亮度下限")]
        public float? LowerLimit { get => Setting.LowerLimit; set => Setting.LowerLimit = value; }
    }

    /// <summary>
    /// View of a character glow: its name and printed area edit the glow item itself.
    /// </summary>
    internal class CharGlowSettingView : GlowSettingView
    {
        public CharGlowSettingView(GlowItemContext context, GlowSetting setting) : base(context, setting)
        {
        }

        [Category("A - Generic")]
        [DisplayName("名称")]
        public string Name { get => Context.GlowItem.Name; set => Context.GlowItem.Name = value; }

        [Category("A - Generic")]
        [DisplayName("发光面积")]
        public float PrintSize { get => Context.GlowItem.PrintSize; set => Context.GlowItem.PrintSize = value; }
    }
}
