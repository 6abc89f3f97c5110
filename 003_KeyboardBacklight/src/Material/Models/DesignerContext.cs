using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using SysaLix.Common;
using KeyboardBacklight.Modules;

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
            DetectItems = material.DetectItems.Select(d => new DetectItemContext(d)).ToArray();
            RegionItems = material.RegionItems.Select(d => new RegionItemContext(this, d)).ToArray();
            GlowItems = material.GlowItems.Select(d => new GlowItemContext(this, d)).ToArray();
            KeyItems = material.KeyItems.Select(d => new KeyItemContext(d)).ToArray();
            DisplayIndex = Math.Max(0, Math.Min(DisplayIndex, DetectItems.Length - 1));
        }

        public void ClearResult()
        {
            foreach (var item in DetectItems) item.Result.Clear();
            foreach (var item in GlowItems)
                foreach (var setting in item.GlowSettings) setting.Result.Clear();
            foreach (var item in RegionItems)
                foreach (var setting in item.RegionSettings) setting.Result.Clear();
        }

        public IActionResult StartInspection(ILuxMeterService luxMeterService, KeyboardBacklightTrayItem trayItem, int index)
        {
            return new ActionResult(-1, "检测流程未接入");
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
                setting.Id = glowItem.Id;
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
