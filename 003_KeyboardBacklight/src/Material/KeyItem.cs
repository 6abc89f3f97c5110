/*
 * Describes one key's inspection rectangle and its detection parameters, grouped in a property
 * grid by letter-prefixed categories, which sort alphabetically into A to D order. Expand and
 * every mask, leak and halo parameter are nullable, so an unset value stays distinguishable from
 * zero. DeepCopy and ContainsPoint let callers duplicate a key or hit-test it by its rectangle.
 */
using SysaLix.Cocoa;
using SysaLix.Cocoa.PropertyConvertor;
using SysaLix.Cocoa.Utility;
using SysaLix.Cocoa.Vision;
using System;
using System.ComponentModel;
using System.Drawing;

namespace KeyboardBacklight.Material
{
    /// <summary>
    /// 检测项
    /// </summary>
    internal class KeyItem : IRectData, IDeepCopy
    {
        [System.ComponentModel.Browsable(false)]
        public Guid Id { get; set; }

        /// <summary>
        /// Name and the four ROI members are virtual, so a subclass can change how they are stored
        /// or computed.
        /// </summary>
        [Category("A - Generic")]
        [DisplayName("名称")]
        public virtual string Name { get; set; }

        #region 区域参数

        [Category("B - ROI")]
        [DisplayName("中心点位置")]
        [TypeConverter(typeof(PointFConverter))]
        public virtual PointF Center { get; set; }

        [Category("B - ROI")]
        [DisplayName("宽度")]
        public virtual float Width { get; set; }

        [Category("B - ROI")]
        [DisplayName("高度")]
        public virtual float Height { get; set; }

        /// <summary>
        /// Expand is nullable, unlike the other ROI values, so it can be left unset.
        /// </summary>
        [Category("B - ROI")]
        [DisplayName("边界外扩")]
        public virtual int? Expand { get; set; }

        #endregion

        #region 遮罩参数

        [Category("C - 遮罩")]
        [DisplayName("遮罩阈值")]
        public float? Percent { get; set; }

        [Category("C - 遮罩")]
        [DisplayName("内缩填充")]
        public int? InsideFillWidth { get; set; }

        #endregion

        #region 漏光参数

        [Category("D - 内部漏光检测")]
        [DisplayName("对比度阈值")]
        public int? Thresh { get; set; }

        #endregion

        #region 光晕参数

        /// <summary>
        /// The 0.1 to 1 range appears only in the label; the setter accepts any value or null.
        /// </summary>
        [Category("D - 光晕检测")]
        [DisplayName("采样比例(0.1 - 1)")]
        public float? BorderDivRate { get; set; }

        [Category("D - 光晕检测")]
        [DisplayName("最大连续亮度差异")]
        public float? ContinuityThresh { get; set; }

        [Category("D - 光晕检测")]
        [DisplayName("最大连续一致性差异")]
        public float? ContinuityUniform { get; set; }

        [Category("D - 光晕检测")]
        [DisplayName("光晕最大亮度")]
        public float? MaxBorderBrightness { get; set; }

        [Category("D - 光晕检测")]
        [DisplayName("光晕最低亮度")]
        public float? MinBorderBrightness { get; set; }

        [Category("D - 光晕检测")]
        [DisplayName("一致性下限")]
        public float? BorderUniformLowerLimit { get; set; }

        #endregion

        public object DeepCopy() => this.JsonClone();

        public bool ContainsPoint(PointF point) => this.GetRectF().Contains(point);
    }

    /// <summary>
    /// Carries only an Id, hidden from the property grid by Browsable(false).
    /// </summary>
    internal class KeySetting
    {
        [System.ComponentModel.Browsable(false)]
        public Guid Id { get; set; }
    }
}
