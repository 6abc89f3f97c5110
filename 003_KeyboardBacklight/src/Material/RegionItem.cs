/*
 * A named polygon zone: the point-array constructor appends each point to PolygonData, which is
 * never replaced, and ContainsPoint delegates to PolygonHelper.InPolygon.
 */
using SysaLix.Cocoa;
using SysaLix.Cocoa.Utility;
using SysaLix.Cocoa.Vision;
using System;
using System.Drawing;

namespace KeyboardBacklight.Material
{
    internal class RegionItem : IDeepCopy
    {
        /// <summary>
        /// RegionSettingContext looks up the zone's RegionSetting by this Id.
        /// </summary>
        public Guid Id { get; set; }
        public string Name { get; set; }

        public string Name2 { get; set; }
        public PolygonData PolygonData { get; } = new PolygonData();

        public RegionItem()
        {

        }

        public RegionItem(PointF[] points)
        {
            foreach (var item in points)
            {
                PolygonData.Add(item);
            }
        }

        public object DeepCopy() => this.JsonClone();

        public bool ContainsPoint(PointF point)
        {
            return PolygonHelper.InPolygon(PolygonData, point);
        }
    }
}
