/*
 * Holds one keyboard-backlight brightness test project: layout items (paper template, pins, masks,
 * regions, keys, glows, spectrum rectangles), global thresholds, and one DetectItem per light.
 * Save and Restore move images as raw files through the project storage, then call the base
 * implementation. ValidateData gates the project before use, and Clone and DetectItem.DeepCopy
 * copy images separately from a JSON clone. GetLimits flattens one DetectItem's nullable limits
 * and its per-region settings into named Limit rows. DetectItemResult collects one light's
 * measured values and pass flags. FindMarkItem holds a search rectangle, a template rectangle and
 * a gray threshold.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Drawing;
using KeyboardBacklight.Modules;
using Newtonsoft.Json;
using SysaLix.Cocoa.SDK.Project;
using SysaLix.Cocoa.Default;
using SysaLix.Imaging.Files;
using SysaLix.Common;
using SysaLix.Cocoa.SDK;
using SysaLix.Cocoa.Utility;
using System.IO;
using SysaLix.Common.Utility.UI.Property;
using KeyboardBacklight.Modules.ExportModule;
using SysaLix.Imaging;
using System.Security.Cryptography;
using SysaLix.Cocoa;
using SysaLix.Cocoa.Vision;
using SysaLix.Imaging.EasyCanvas.Property;
using SysaLix.Imaging.EasyCanvas.Element;
using SysaLix.Cocoa.SDK.Log;

namespace KeyboardBacklight.Material
{
    /// <summary>
    /// Project material built on DefaultProjectBase; its image data lives outside the JSON state
    /// and is handled by the Save, Restore, Clone and Dispose overrides.
    /// </summary>
    class BrightnessMaterial : DefaultProjectBase
    {
        /// <summary>
        /// The paper template image is stored as PaperTemplate.raw by Save and read back by
        /// Restore.
        /// </summary>
        public PaperItem PaperTemplate { get; } = new PaperItem();
        public List<PinItem> PinItems { get; } = new List<PinItem>();
        public List<MaskItem> MaskItems { get; } = new List<MaskItem>();
        /// <summary>
        /// The array is sized four here and filled by the constructor; each slot's Index and Light
        /// equal its position, and Restore enforces this again.
        /// </summary>
        public DetectItem[] DetectItems { get; set; } = new DetectItem[4];//模组按键可用性检测设置
        public int Thresh { get; set; } = 10;//阈值1-100
        public float BorderDivRate { get; set; } = 0.8f;//用于界定光斑区域的按键亮度倍数
        public float ContinuityThresh { get; set; } = 100;//用于融合光斑的连续性限定偏差
        public float ContinuityUniform { get; set; } = 100;//用于融合光斑的光斑一致性限定偏差
        public float DefaultLcRadius { get; set; } = 30;//LC计算的参考半径,单位毫米
        public float MaxBorderBrightness { get; set; } = 100;//边缘亮度上限, 超出判NG
        public float MinBorderBrightness { get; set; }//边缘亮度下限，低于判NG
        public float MinValidatedValue { get; set; } = 0.1f;//有效亮度值
        public float BorderUniformLowerLimit { get; set; }//边缘亮度均匀性下限，低于判NG
        public int InsideFillWidth { get; set; } = 5;//封闭区域的填充墙宽度
        public float MaskThresh { get; set; }
        public int KeyExpand { get; set; } = 10;//按键区域外扩像素
        public bool EnableCIExy { get; set; }//启用CIEx,y
        public bool EnableLeakageTest { get; set; }//启用漏光检测
        public bool EnableBorderTest { get; set; }//启用边缘测试
        public bool EnhanceBrightness { get; set; } = false;//人眼模式 
        public float ViewPortScale { get; set; } = 1.0f;//视图比例
        public PointF ViewPortOffset { get; set; }//视图偏差
        public string KeyboardLightCtrl { get; set; }
        public bool AutoGenName { get; set; } = true;
        public float PinSearchRange { get; set; } = 5;
        public float MinMatchRate { get; set; } = 0.8f;
        public List<RegionItem> RegionItems { get; } = new List<RegionItem>();
        public List<KeyItem> KeyItems { get; } = new List<KeyItem>();
        public List<GlowItem> GlowItems { get; } = new List<GlowItem>();
        public List<SpectrumRectItem> SpectrumRectItems { get; } = new List<SpectrumRectItem>();
        public bool ShowGlowSize { get; set; }
        /// <summary>
        /// Creates the four detect items with Index 0..3, and casts each index to the Light enum,
        /// so slot 2 gets the Light member whose value is 2.
        /// </summary>
        public BrightnessMaterial()
        {
            for (int i = 0; i < DetectItems.Length; i++)
                DetectItems[i] = new DetectItem { Index = i, Light = (Light)i };
        }
        public BrightnessMaterial(string name) : this() { Name = name; }
        /// <summary>
        /// Writes every non-null image as a raw file before calling base.Save. Files are named by
        /// item index and channel, for example "1_G.raw" for the green image of item 1. Null items
        /// and null channels are skipped, so no file is written for them.
        /// </summary>
        public override IActionResult Save(IProjectStorage projectStorage)
        {
            var templatePath = projectStorage.GetFilePath(this, $"PaperTemplate.raw");
            var templateImage = PaperTemplate.Image;
            if (templateImage != null) FileHelper.SaveLORVILORRawFile(templateImage, templatePath, false);
            foreach (var item in DetectItems)
            {
                // The ?. on ImagePack lets an item with no image pack pass through with no files
                // written.
                if (item == null) continue;
                var filePathR = projectStorage.GetFilePath(this, $"{item.Index}_R.raw");
                var imageR = item.ImagePack?.R;
                if (imageR != null) FileHelper.SaveLORVILORRawFile(imageR, filePathR, false);
                var filePathG = projectStorage.GetFilePath(this, $"{item.Index}_G.raw");
                var imageG = item.ImagePack?.G;
                if (imageG != null) FileHelper.SaveLORVILORRawFile(imageG, filePathG, false);
                var filePathB = projectStorage.GetFilePath(this, $"{item.Index}_B.raw");
                var imageB = item.ImagePack?.B;
                if (imageB != null) FileHelper.SaveLORVILORRawFile(imageB, filePathB, false);
                var filePathY = projectStorage.GetFilePath(this, $"{item.Index}_Y.raw");
                var imageY = item.ImagePack?.Y;
                if (imageY != null) FileHelper.SaveLORVILORRawFile(imageY, filePathY, false);
            }
            return base.Save(projectStorage);
        }

        /// <summary>
        /// Reverses Save for the images, then calls base.Restore. A channel is replaced only when
        /// its file exists, so a missing file leaves that channel unchanged.
        /// </summary>
        public override IActionResult Restore(IProjectStorage projectStorage)
        {
            var templatePath = projectStorage.GetFilePath(this, $"PaperTemplate.raw");
            if (File.Exists(templatePath)) PaperTemplate.Image = FileHelper.LoadLORVILORRawFile(templatePath);
            for (int i = 0; i < DetectItems.Length; i++)
            {
                // Recreates any null slot in place and reassigns Index and Light from the
                // position, so file names and lights match the array order whatever the stored
                // state held.
                var item = DetectItems[i] ?? (DetectItems[i] = new DetectItem());
                item.Index = i;
                item.Light = (Light)i;
                // Makes sure a pack exists before channels are assigned into it.
                if (item.ImagePack == null) item.ImagePack = new ImagePack();
                var filePathR = projectStorage.GetFilePath(this, $"{item.Index}_R.raw");
                if (File.Exists(filePathR)) item.ImagePack.R = FileHelper.LoadLORVILORRawFile(filePathR);
                var filePathG = projectStorage.GetFilePath(this, $"{item.Index}_G.raw");
                if (File.Exists(filePathG)) item.ImagePack.G = FileHelper.LoadLORVILORRawFile(filePathG);
                var filePathB = projectStorage.GetFilePath(this, $"{item.Index}_B.raw");
                if (File.Exists(filePathB)) item.ImagePack.B = FileHelper.LoadLORVILORRawFile(filePathB);
                var filePathY = projectStorage.GetFilePath(this, $"{item.Index}_Y.raw");
                if (File.Exists(filePathY)) item.ImagePack.Y = FileHelper.LoadLORVILORRawFile(filePathY);
            }
            return base.Restore(projectStorage);
        }
        /// <summary>
        /// Returns the first failure found as an ActionResult with code -1, or ActionResult.OK. The
        /// checks run in this order: enabled detect items, glow names and areas, region count and
        /// names, then duplicate names. With no regions drawn, "未绘制分区" is reported even when glow
        /// names also clash.
        /// </summary>
        public override IActionResult ValidateData()
        {
            // Only enabled lights are checked: each needs at least 100 spectrum samples, a
            // positive exposure and a Y image. Disabled lights may lack all three.
            foreach (var item in DetectItems.Where(d => d.Enabled))
            {
                if (item.SpectrumWaveData == null || item.SpectrumWaveData.Length < 100) return new ActionResult(-1, $"未采集光谱数据");
                if (item.Exposure <= 0) return new ActionResult(-1, $"未设置相机曝光");
                if (item.ImagePack?.Y == null) return new ActionResult(-1, $"{item.Light}未采集图像");
            }
            foreach (var item in GlowItems)
            {
                if (string.IsNullOrWhiteSpace(item.Name)) return new ActionResult(-1, "ROI对象未命名");
                // Only Char glows need a printed area; other glow types may leave PrintSize at
                // zero.
                if (item.GlowType == GlowType.Char && item.PrintSize <= 0) return new ActionResult(-1, item.Name + "未填写面积");
            }
            if (RegionItems.Count < 1) return new ActionResult(-1, $"未绘制分区");
            if (RegionItems.Any(d => string.IsNullOrWhiteSpace(d.Name))) return new ActionResult(-1, "分区对象未命名");
            // Duplicates are found by comparing the count with the distinct-name count. Names A,
            // B, A give 3 against 2, so the check fails.
            if (GlowItems.Count != GlowItems.Select(d => d.Name).Distinct().Count()) return new ActionResult(-1, "ROI对象重名");
            if (RegionItems.Count != RegionItems.Select(d => d.Name).Distinct().Count()) return new ActionResult(-1, "分区对象重名");
            return ActionResult.OK;
        }
        /// <summary>
        /// Releases each detect item's image pack and the paper template.
        /// </summary>
        public override void Dispose()
        {
            foreach (var item in DetectItems) item?.Dispose();
            PaperTemplate?.Dispose();
        }

        /// <summary>
        /// JsonExt.JsonClone copies the serializable state, and a new name is applied only when it
        /// is non-blank. Images are then copied one by one because ImagePack is marked JsonIgnore.
        /// The loop relies on the clone having the same DetectItems length as this project.
        /// </summary>
        public override IProject Clone(string newName = null)
        {
            var newProject = JsonExt.JsonClone(this);
            if (!string.IsNullOrWhiteSpace(newName)) newProject.Name = newName;
            newProject.PaperTemplate.Image = PaperTemplate.Image?.CloneData(true);
            for (int i = 0; i < DetectItems.Length; i++) newProject.DetectItems[i].ImagePack = DetectItems[i].ImagePack?.CloneData();
            return newProject;
        }
        /// <summary>
        /// Builds the limit rows for the detect item at index; an index outside the DetectItems
        /// array throws. The nine item-level rows come first, followed by four rows per region
        /// setting, so two region settings give 9 + 8 = 17 rows. A null limit formats as an empty
        /// string in Lower or Upper.
        /// </summary>
        public Limit[] GetLimits(int index)
        {
            var item = DetectItems[index];
            var list = new List<Limit>();
            list.AddRange(new[] {
                new Limit{ Name = "平均亮度", Lower = $"{item.AvgLowerLimit}", Upper = $"{item.AvgUpperLimit}" },
                new Limit{ Name = "整体一致性", Lower = $"{item.UniformityLowerLimit}", Upper = $"{item.UniformityUpperLimit}" },
                new Limit{ Name = "电流", Lower = $"{item.CurrentLowerLimit}", Upper = $"{item.CurrentUpperLimit}" },
                new Limit{ Name = "默认亮度", Lower = $"{item.DefaultLowerLimit}", Upper = $"{item.DefaultUpperLimit}" },
                new Limit{ Name = "默认局部一致性", Lower = $"{item.DefaultLCLowerLimit}", Upper = $"{item.DefaultLCUpperLimit}" },

                new Limit{ Name = "AvgTransmittance", Lower = $"{item.AvgTransmittanceLowerLimit}", Upper = $"{item.AvgTransmittanceUpperLimit}" },
                new Limit{ Name = "MaxTransmittance", Lower = $"{item.MaxTransmittanceLowerLimit}", Upper = $"{item.MaxTransmittanceUpperLimit}" },
                new Limit{ Name = "MinTransmittance", Lower = $"{item.MinTransmittanceLowerLimit}", Upper = $"{item.MinTransmittanceUpperLimit}" },
                new Limit{ Name = "Max-Min Transmittance", Lower = $"{item.TransmittanceDiffLowerLimit}", Upper = $"{item.TransmittanceDiffUpperLimit}" },
            });
            foreach (var regionSetting in item.RegionSettings)
            {
                // Looks up the region by Id only to put its name into the row labels.
                var region = RegionItems.FirstOrDefault(d => d.Id == regionSetting.Id);
                list.AddRange(new[] {
                    new Limit{ Name = $"分区{region.Name} 平均亮度", Lower = $"{regionSetting.AvgLowerLimit}", Upper = $"{regionSetting.AvgUpperLimit}" },
                    new Limit{ Name = $"分区{region.Name} 整体一致性", Lower = $"{regionSetting.UniformityLowerLimit}", Upper = $"{regionSetting.UniformityUpperLimit}" },
                    new Limit{ Name = $"分区{region.Name} MaxDiff", Lower = $"{regionSetting.MaxDiffLowerLimit}", Upper = $"{regionSetting.MaxDiffUpperLimit}" },
                    new Limit{ Name = $"分区{region.Name} MinDiff", Lower = $"{regionSetting.MinDiffLowerLimit}", Upper = $"{regionSetting.MinDiffUpperLimit}" },
                });
            }
            return list.ToArray();
        }
    }
    /// <summary>
    /// Per-light settings shown in a property grid. Category and DisplayName group and label the
    /// editable properties, and Browsable(false) hides the rest. The nullable limits stay null
    /// until set.
    /// </summary>
    class DetectItem : IDeepCopy, IDisposable
    {
        [Browsable(false)]
        public int Index { get; set; }
        [Category("A - 检测参数")]
        [DisplayName("有效亮度阈值")]
        public float? MinValidatedValue { get; set; }

        [Category("B - 整体判定参数")]
        [DisplayName("整体一致性上限")]
        public float? UniformityUpperLimit { get; set; }
        [Category("B - 整体判定参数")]
        [DisplayName("整体一致性下限")]
        public float? UniformityLowerLimit { get; set; }
        [Category("A - 整体检测参数")]
        [DisplayName("LC半径(mm)")]
        public float? LcRadius { get; set; }
        [Category("B - 整体判定参数")]
        [DisplayName("电流上限")]
        public float? CurrentUpperLimit { get; set; }
        [Category("B - 整体判定参数")]
        [DisplayName("电流下限")]
        public float? CurrentLowerLimit { get; set; }
        [Category("B - 整体判定参数")]
        [DisplayName("AvgTransmittance上限")]
        public float? AvgTransmittanceUpperLimit { get; set; }
        [Category("B - 整体判定参数")]
        [DisplayName("AvgTransmittance下限")]
        public float? AvgTransmittanceLowerLimit { get; set; }

        [Category("B - 整体判定参数")]
        [DisplayName("MaxTransmittance上限")]
        public float? MaxTransmittanceUpperLimit { get; set; }
        [Category("B - 整体判定参数")]
        [DisplayName("MaxTransmittance下限")]
        public float? MaxTransmittanceLowerLimit { get; set; }

        [Category("B - 整体判定参数")]
        [DisplayName("MinTransmittance上限")]
        public float? MinTransmittanceUpperLimit { get; set; }
        [Category("B - 整体判定参数")]
        [DisplayName("MinTransmittance下限")]
        public float? MinTransmittanceLowerLimit { get; set; }

        [Category("B - 整体判定参数")]
        [DisplayName("Max-Min Transmittance上限")]
        public float? TransmittanceDiffUpperLimit { get; set; }
        [Category("B - 整体判定参数")]
        [DisplayName("Max-Min Transmittance下限")]
        public float? TransmittanceDiffLowerLimit { get; set; }

        [Category("B - 整体判定参数")]
        [DisplayName("平均亮度上限")]
        public float? AvgUpperLimit { get; set; }
        [Category("B - 整体判定参数")]
        [DisplayName("平均亮度下限")]
        public float? AvgLowerLimit { get; set; }
        [Category("C - 默认判定参数")]
        [DisplayName("亮度上限")]
        public float? DefaultUpperLimit { get; set; }
        [Category("C - 默认判定参数")]
        [DisplayName("亮度下限")]
        public float? DefaultLowerLimit { get; set; }
        [Category("D - 默认局部一致性判定参数")]
        [DisplayName("局部一致性上限")]
        public float? DefaultLCUpperLimit { get; set; }
        [Category("D - 默认局部一致性判定参数")]
        [DisplayName("局部一致性下限")]
        public float? DefaultLCLowerLimit { get; set; }

        /// <summary>
        /// Camera exposure; ValidateData rejects an enabled item whose exposure is zero or
        /// negative.
        /// </summary>
        [Browsable(false)]
        public int Exposure { get; set; }

        /// <summary>
        /// Set from the slot index by the material's constructor and by Restore.
        /// </summary>
        [Browsable(false)]
        public Light Light { get; set; }
        /// <summary>
        /// Kept out of JSON; the images travel as raw files through Save and Restore, and as
        /// CloneData copies in Clone and DeepCopy.
        /// </summary>
        [JsonIgnore]
        [Browsable(false)]
        public ImagePack ImagePack { get; set; } = new ImagePack();
        /// <summary>
        /// ValidateData requires at least 100 entries here when the item is enabled.
        /// </summary>
        [Browsable(false)]
        public WaveData[] SpectrumWaveData { get; set; }
        [Browsable(false)]
        public int SpectrumBlackLevel { get; set; }

        /// <summary>
        /// These per-key, per-glow and per-region lists tie this light to layout items; GetLimits
        /// matches RegionSettings to RegionItems by Id.
        /// </summary>
        [Browsable(false)]
        public List<KeySetting> KeySettings { get; set; } = new List<KeySetting>();
        [Browsable(false)]
        public List<GlowSetting> GlowSettings { get; set; } = new List<GlowSetting>();
        [Browsable(false)]
        public List<RegionSetting> RegionSettings { get; set; } = new List<RegionSetting>();
        [Browsable(false)]
        public bool Enabled { get; set; } = true;
        [Browsable(false)]
        public int SpectrumExposure { get; set; } = 1000;
        [Category("B - 整体判定参数")]
        [DisplayName("读取电流")]
        public bool EnableCurrentReader { get; set; } = true;

        public DetectItem() { }
        /// <summary>
        /// Copies the settings through a JSON clone, then attaches a separate copy of the image
        /// pack, which the JSON clone leaves out.
        /// </summary>
        public object DeepCopy()
        {
            var newP = JsonExt.JsonClone(this);
            newP.ImagePack = ImagePack?.CloneData();
            return newP;
        }

        public void Dispose()
        {
            ImagePack?.Dispose();
        }
    }
    /// <summary>
    /// One light's measurement outcome: extreme glow results, averages, current and the pass flag
    /// for each check.
    /// </summary>
    class DetectItemResult
    {
        public bool HasResult { get; set; }
        public DetectItem DetectItem { get; }
        public DetectItemResult(DetectItem detectItem)
        {
            DetectItem = detectItem;
        }
        /// <summary>
        /// MaxLv, MinLv, MaxLc and MinLc read from the chosen glow results and give 0 when none is
        /// set.
        /// </summary>
        public float MaxLv => MaxLvGlowItem?.Lv ?? 0;
        public float MinLv => MinLvGlowItem?.Lv ?? 0;
        public GlowItemResult MaxLvGlowItem { get; set; }
        public GlowItemResult MinLvGlowItem { get; set; }
        public float MaxLc => MaxLcGlowItem?.LC ?? 0;
        public float MinLc => MinLcGlowItem?.LC ?? 0;
        public GlowItemResult MaxLcGlowItem { get; set; }
        public GlowItemResult MinLcGlowItem { get; set; }
        public float? Uniformity { get; set; }
        public float? AvgLv { get; set; }
        /// <summary>
        /// Divides AvgLv by 1030 and rounds the result with Round(4); an AvgLv of 515 gives 0.5. A
        /// null AvgLv makes the division null.
        /// </summary>
        public float? AvgTransmittance => (AvgLv / 1030f).Round(4);
        /// <summary>
        /// Uses the same divisor on the min and max glow Lv, so Min Lv 412 gives 0.4 and Max Lv 824
        /// gives 0.8.
        /// </summary>
        public float? MinTransmittance => (MinLvGlowItem?.Lv / 1030f).Round(4);
        public float? MaxTransmittance => (MaxLvGlowItem?.Lv / 1030f).Round(4);
        /// <summary>
        /// The difference of the two already-rounded values, 0.8 − 0.4 = 0.4 in the example above;
        /// it is null if either side is null.
        /// </summary>
        public float? TransmittanceDiff => (MaxTransmittance - MinTransmittance).Round(4);
        public bool IsGlowItemsOK { get; set; }
        public bool IsRegionItemsOK { get; set; }
        public bool IsAvgLvOK { get; set; }
        public bool IsUniformityOK { get; set; }
        public bool IsCurrentOK { get; set; }
        public bool IsAvgTransmittanceOK { get; set; }
        public bool IsMinTransmittanceOK { get; set; }
        public bool IsMaxTransmittanceOK { get; set; }
        public bool IsTransmittanceDiffOK { get; set; }
        /// <summary>
        /// All nine flags must be true; the flags are plain settable values and are not derived
        /// from the measurements.
        /// </summary>
        public bool IsPassed =>
            IsGlowItemsOK
            && IsRegionItemsOK
            && IsAvgLvOK
            && IsUniformityOK
            && IsCurrentOK
            && IsAvgTransmittanceOK
            && IsMinTransmittanceOK
            && IsMaxTransmittanceOK
            && IsTransmittanceDiffOK;

        public float? Current { get; set; }
        /// <summary>
        /// Resets the result for a new run: values go to null, and every flag goes to true so that
        /// a check which never runs cannot fail the item. DetectItem is read-only and is left as it
        /// is.
        /// </summary>
        public void Clear()
        {
            HasResult = false;
            MaxLvGlowItem = null;
            MinLvGlowItem = null;
            MaxLcGlowItem = null;
            MinLcGlowItem = null;
            AvgLv = null;
            Uniformity = null;
            Current = null;
            IsGlowItemsOK = true;
            IsRegionItemsOK = true;
            IsAvgLvOK = true;
            IsUniformityOK = true;
            IsCurrentOK = true;
            IsAvgTransmittanceOK = true;
            IsMinTransmittanceOK = true;
            IsMaxTransmittanceOK = true;
            IsTransmittanceDiffOK = true;
        }
    }

    /// <summary>
    /// The rectangle objects are created once in the constructor and cannot be replaced because
    /// their properties are get-only; callers change their contents instead.
    /// </summary>
    public class FindMarkItem
    {
        public RectData SearchRange { get; }
        public RectData Template { get; }
        /// <summary>
        /// Nullable, with a default of 128.
        /// </summary>
        public int? Gray2MonoThresh { get; set; } = 128;
        public int Acc { get; set; }
        public FindMarkItem()
        {
            SearchRange = new RectData();
            Template = new RectData();
        }
    }
}
