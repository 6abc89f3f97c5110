/*
 * Formats display strings for a zone from the first element of ItemResult; a null result or item
 * shows as empty text.
 */
using KeyboardBacklight.Material.Models;

namespace KeyboardBacklight.Material
{
    internal class RegionItemResultView
    {
        public RegionItemResult[] ItemResult { get; }

        public RegionItemContext DisplayContext { get; }

        public RegionItemResultView(RegionItemContext context, RegionItemResult[] itemResult)
        {
            ItemResult = itemResult;
            DisplayContext = context;
        }

        /// <summary>
        /// f3 gives three decimals, e.g. an Lv of 12.3456 shows as 12.346.
        /// </summary>
        public string MaxLv => $"{GetResultItem()?.MaxLvItem?.Lv:f3}";

        public string MinLv => $"{GetResultItem()?.MinLvItem?.Lv:f3}";

        public string Uniformity => $"{GetResultItem()?.Uniformity:P2}";

        #region 辅助方法

        /// <summary>
        /// Assumes at least one element; an empty array throws IndexOutOfRangeException.
        /// </summary>
        RegionItemResult GetResultItem()
        {
            return ItemResult[0];
        }

        #endregion
    }
}
