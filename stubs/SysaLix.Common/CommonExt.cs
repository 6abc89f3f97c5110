// Stand-in for the maker's SysaLix.Common helpers (absent): the extensions and the text file helper 003 calls.
using System;
using System.IO;
using System.Text;

namespace SysaLix.Common
{
    public static class ActionResultExt
    {
        /// <summary>Disposes the result's data when it is disposable.</summary>
        public static void DisposeExt<T>(this IActionResult<T> result)
        {
            if (result != null && result.Data is IDisposable data) data.Dispose();
        }
    }

    public static class NumberExt
    {
        public static float? Round(this float? value, int digits)
        {
            return value == null ? (float?)null : (float)Math.Round(value.Value, digits);
        }
    }

    public static class JsonHelper
    {
        public static void SaveToTxtFile(StringBuilder text, string filePath)
        {
            File.WriteAllText(filePath, text.ToString(), Encoding.UTF8);
        }
    }
}

namespace SysaLix.Common.Utility.UI.Property
{
    // Named only by a using line in 003; holds nothing else.
    internal static class NamespaceMarker { }
}
