// Stand-in for the maker's SysaLix.Cocoa utilities and vision data types (absent): JSON copies,
// disposal helpers, stream framing, rectangles and polygons.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace SysaLix.Cocoa.Utility
{
    public static class JsonExt
    {
        /// <summary>A copy through JSON; [JsonIgnore] members are left at their defaults.</summary>
        public static T JsonClone<T>(this T source)
            => source == null ? default : (T)JsonConvert.DeserializeObject(JsonConvert.SerializeObject(source), source.GetType());

        /// <summary>Copies the JSON-visible members of source onto target.</summary>
        public static void JsonPopulateObjectFrom<T>(this T target, T source)
            => JsonConvert.PopulateObject(JsonConvert.SerializeObject(source), target,
                new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace });
    }

    public static class EnumerableExt
    {
        public static void DisposeAll<T>(this IEnumerable<T> items) where T : IDisposable
        {
            foreach (var item in items) item?.Dispose();
        }
    }

    public static class StreamExt
    {
        /// <summary>
        /// Reads into buffer until the bytes read end with mark or count bytes are read; returns the
        /// number read, mark included. Throws EndOfStreamException when the stream ends first.
        /// </summary>
        public static int ReadToMark(this Stream stream, byte[] buffer, int offset, int count, byte[] mark)
        {
            var read = 0;
            while (read < count)
            {
                var value = stream.ReadByte();
                if (value < 0) throw new EndOfStreamException();
                buffer[offset + read++] = (byte)value;
                if (read >= mark.Length && EndsWith(buffer, offset + read, mark)) break;
            }
            return read;
        }

        static bool EndsWith(byte[] buffer, int end, byte[] mark)
        {
            for (int i = 0; i < mark.Length; i++)
                if (buffer[end - mark.Length + i] != mark[i]) return false;
            return true;
        }
    }
}

namespace SysaLix.Cocoa.Vision
{
    public interface IDeepCopy
    {
        object DeepCopy();
    }

    /// <summary>A rectangle given by its centre and size.</summary>
    public interface IRectData
    {
        PointF Center { get; set; }
        float Width { get; set; }
        float Height { get; set; }
    }

    public class RectData : IRectData
    {
        public virtual PointF Center { get; set; }
        public virtual float Width { get; set; }
        public virtual float Height { get; set; }
    }

    public static class RectDataExt
    {
        public static RectangleF GetRectF(this IRectData rect)
            => new RectangleF(rect.Center.X - rect.Width / 2f, rect.Center.Y - rect.Height / 2f, rect.Width, rect.Height);
    }

    public class PolygonData : List<PointF> { }

    public static class PolygonHelper
    {
        /// <summary>Even-odd ray test; a polygon of fewer than three points contains nothing.</summary>
        public static bool InPolygon(PolygonData polygon, PointF point)
        {
            var inside = false;
            if (polygon == null || polygon.Count < 3) return false;
            for (int i = 0, j = polygon.Count - 1; i < polygon.Count; j = i++)
            {
                PointF a = polygon[i], b = polygon[j];
                if ((a.Y > point.Y) != (b.Y > point.Y) && point.X < (b.X - a.X) * (point.Y - a.Y) / (b.Y - a.Y) + a.X)
                    inside = !inside;
            }
            return inside;
        }
    }
}

namespace SysaLix.Cocoa.PropertyConvertor
{
    /// <summary>Shows a PointF as "x, y" in a property grid and reads it back.</summary>
    public class PointFConverter : ExpandableObjectConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
            => sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (!(value is string text)) return base.ConvertFrom(context, culture, value);
            var parts = text.Split(',');
            if (parts.Length != 2) throw new FormatException("格式应为 x, y");
            return new PointF(float.Parse(parts[0].Trim(), CultureInfo.InvariantCulture), float.Parse(parts[1].Trim(), CultureInfo.InvariantCulture));
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is PointF p)
                return string.Format(CultureInfo.InvariantCulture, "{0}, {1}", p.X, p.Y);
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}

namespace SysaLix.Cocoa.SDK.Extensions
{
    public static class GdiDrawingHelper
    {
        public static PointF OffsetPoint(PointF point, float dx, float dy) => new PointF(point.X + dx, point.Y + dy);
    }
}

namespace SysaLix.Cocoa.SDK.Log
{
    // Named only by a using line in 003; holds nothing else.
    internal static class NamespaceMarker { }
}
