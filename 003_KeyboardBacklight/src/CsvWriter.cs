/*
 * Appends keyboard backlight measurement results to a per-day CSV file. The tray overload builds a
 * path from the tray's in-tray date and material name, and the folder-level entry creates a
 * per-material subfolder first. The core WriteLv puts the whole text (a header only when the file
 * is new, then data rows) into one StringBuilder and appends it in a single call. The column
 * layout comes from the context's glow and region lists, so the header and every row must walk
 * those lists in the same order.
 */
using System.IO;
using System.Text;
using System;
using System.Linq;
using KeyboardBacklight.Material.Models;
using KeyboardBacklight.Material;
using SysaLix.Common;


namespace KeyboardBacklight
{
    /// <summary>
    /// Holds only the app reference, for AppConfig.EnableCIExy and MachineNo; each call builds its
    /// own buffer.
    /// </summary>
    class CsvWriter : ICsvWriter
    {
        private readonly KeyboardBacklightApp _app;
        /// <summary>
        /// UTF-8 with a byte order mark; AppendAllText writes the mark only when the file starts
        /// empty, so it appears once at the file head.
        /// </summary>
        static readonly Encoding Encoding = new UTF8Encoding(true);


        public CsvWriter(KeyboardBacklightApp app)
        {
            _app = app;
        }


        /// <summary>
        /// Writes one row per enabled detect item per region, e.g. 2 enabled items and 3 regions
        /// give 6 rows. Index j selects the same light step in DetectItems, each region's
        /// RegionSettings and each glow's GlowSettings, so those arrays must be at least as long as
        /// DetectItems.
        /// </summary>
        public ActionResult WriteLv(DesignerContext context, string filePath, DateTime time, string sn, string machineNo)
        {
            // Glows are split by type: characters get a luminance column (plus CIE x/y if enabled)
            // and a match-rate column, indicators get match-rate and pass/fail columns.
            var charGlows = context.GlowItems.Where(d => d.GlowItem.GlowType == GlowType.Char).ToArray();
            var indicatorGlows = context.GlowItems.Where(d => d.GlowItem.GlowType == GlowType.Indicator).ToArray();
            var sb = new StringBuilder();
            // The header is written only when the file does not exist yet; rows appended to an
            // existing file follow whatever columns that file already has.
            if (!File.Exists(filePath))
            {
                sb.Append("Time,SerialNumber,Light,Result,AvgLv,MinLv,MaxLv,Uniformity,MinLvKey,MaxLvKey,MinLc,MaxLc,MinLcKey,MaxLcKey");
                sb.Append(",Region,RegionResult,RegionAvgLv,RegionMinLv,RegionMaxLv,RegionUniformity,RegionMinLvKey,RegionMaxLvKey,RegionMinLc,RegionMaxLc,RegionMinLcKey,RegionMaxLcKey");

                foreach (var name in charGlows.Select(d => d.GlowItem.Name))
                {
                    sb.Append("," + Escape(name));
                    // When EnableCIExy is on, each character glow takes three columns instead of
                    // one; row writing checks the same flag to stay aligned.
                    if (_app.AppConfig.EnableCIExy)
                        sb.Append("," + Escape(name) + "_CIEx," + Escape(name) + "_CIEy");
                }
                sb.Append(",Curr");
                // Each region adds a Min/Max Diff column pair; every row fills only its own
                // region's pair and leaves the others empty.
                foreach (var region in context.RegionItems)
                {
                    sb.Append(",Min " + region.RegionItem.Name2 + " Diff");
                    sb.Append(",Max " + region.RegionItem.Name2 + " Diff");
                }

                sb.Append(",MinTransmittance");
                sb.Append(",MaxTransmittance");
                sb.Append(",Max-MinTransmittance");
                sb.Append(",AvgTransmittance");

                foreach (var name in charGlows.Select(d => d.GlowItem.Name))
                {
                    sb.Append("," + Escape(name) + "_Match");
                }
                foreach (var name in indicatorGlows.Select(d => d.GlowItem.Name))
                {
                    sb.Append("," + Escape(name) + "_Match");
                }
                foreach (var name in indicatorGlows.Select(d => d.GlowItem.Name))
                {
                    sb.Append("," + Escape(name) + "_Result");
                }
                sb.Append(Environment.NewLine);
            }

            for (var j = 0; j < context.DetectItems.Length; j++)
            {
                // Disabled detect items produce no rows at all.
                if (context.DetectItems[j].Enabled)
                {
                    foreach (var region in context.RegionItems)
                    {
                        // Overall columns repeat on every region row of the same detect item.
                        // Ratios are scaled to percent with two decimals, e.g. Uniformity 0.8512
                        // becomes 85.12, and a missing min/max glow leaves its name cell empty
                        // through the null-conditional.
                        sb.Append($"{time:yyyy-MM-dd HH:mm:ss}"
                            + "," + sn
                            + $",{context.DetectItems[j].Item.Light}"
                            + "," + (context.DetectItems[j].Result.IsPassed ? "OK" : "NG")
                            + $",{context.DetectItems[j].Result.AvgLv}"
                            + $",{context.DetectItems[j].Result.MinLv}"
                            + $",{context.DetectItems[j].Result.MaxLv}"
                            + $",{context.DetectItems[j].Result.Uniformity * 100:F2}"
                            + ","
                            + context.DetectItems[j].Result.MinLvGlowItem?.GlowItem.Name
                            + ","
                            + context.DetectItems[j].Result.MaxLvGlowItem?.GlowItem.Name
                            + $",{context.DetectItems[j].Result.MinLc * 100:F2}"
                            + $",{context.DetectItems[j].Result.MaxLc * 100:F2}"
                            + ","
                            + context.DetectItems[j].Result.MinLcGlowItem?.GlowItem.Name
                            + ","
                            + context.DetectItems[j].Result.MaxLcGlowItem?.GlowItem.Name
                            );

                        // Region block for this row, from this region's result at the same index
                        // j; LC values are also shown as percent.
                        sb.Append(
                              ","
                            + region.RegionItem.Name
                            + ","
                            + (region.RegionSettings[j].Result.IsPassed ? "OK" : "NG")
                            + $",{region.RegionSettings[j].Result.AvgLv}"
                            + $",{region.RegionSettings[j].Result.MinLvItem?.Lv}"
                            + $",{region.RegionSettings[j].Result.MaxLvItem?.Lv}"
                            + $",{region.RegionSettings[j].Result.Uniformity * 100:F2}"
                            + ","
                            + region.RegionSettings[j].Result.MinLvItem?.GlowItem.Name
                            + ","
                            + region.RegionSettings[j].Result.MaxLvItem?.GlowItem.Name
                            + $",{region.RegionSettings[j].Result.MinLcItem?.LC * 100:F2}"
                            + $",{region.RegionSettings[j].Result.MaxLcItem?.LC * 100:F2}"
                            + ","
                            + region.RegionSettings[j].Result.MinLcItem?.GlowItem.Name
                            + ","
                            + region.RegionSettings[j].Result.MaxLcItem?.GlowItem.Name
                            );

                        foreach (var lvRes in charGlows.Select(d => d.GlowSettings[j].Result))
                        {
                            // Character glows outside the current region still take their cells,
                            // blank ones (one, or three with CIE), so columns line up across rows.
                            if (!lvRes.GlowItemContext.RegionItems.Contains(region))
                            {
                                sb.Append(",");
                                if (_app.AppConfig.EnableCIExy)
                                    sb.Append(",,");
                            }
                            else
                            {

                                sb.Append($",{lvRes.Lv}");
                                if (_app.AppConfig.EnableCIExy)
                                    sb.Append($",{lvRes.CIExy?.x},{lvRes.CIExy?.y}");
                            }
                        }

                        sb.Append($",{context.DetectItems[j].Result.Current:F1}");

                        // Walks all regions again only to keep the Diff pairs in header order;
                        // regions are matched by Name, and only the matching pair gets values.
                        foreach (var item in context.RegionItems)
                        {
                            if (item.RegionItem.Name == region.RegionItem.Name)
                            {
                                sb.Append($",{region.RegionSettings[j].Result.MinDiff:F2}");
                                sb.Append($",{region.RegionSettings[j].Result.MaxDiff:F2}");
                            }
                            else
                            {
                                sb.Append(",");
                                sb.Append(",");
                            }
                        }

                        sb.Append($",{context.DetectItems[j].Result.MinTransmittance * 100:F2}"
                            + $",{context.DetectItems[j].Result.MaxTransmittance * 100:F2}"
                            + $",{context.DetectItems[j].Result.TransmittanceDiff * 100:F2}"
                            + $",{context.DetectItems[j].Result.AvgTransmittance * 100:F2}");


                        // Match rates use four decimals, character glows first, then indicators,
                        // as in the header.
                        foreach (var item in charGlows.Select(d => d.GlowSettings[j].Result))
                        {
                            sb.Append($",{item.MatchRate:F4}");
                        }
                        foreach (var item in indicatorGlows.Select(d => d.GlowSettings[j].Result))
                        {
                            sb.Append($",{item.MatchRate:F4}");
                        }
                        foreach (var item in indicatorGlows.Select(d => d.GlowSettings[j].Result))
                        {
                            sb.Append("," + (item.IsMatchRatePassed ? "OK" : "NG"));
                        }
                        sb.Append(Environment.NewLine);
                    }
                }
            }
            // Nothing reaches the file until the whole text is built, so a failure while building
            // rows leaves the file unchanged.
            try
            {
                File.AppendAllText(filePath, sb.ToString(), Encoding);
            }
            catch (Exception ex)
            {
                // The write failure is returned as a result with code -1 and the exception, not
                // thrown.
                return new ActionResult(-1, "写入文件失败", ex);
            }
            return ActionResult.OK;
        }

        /// <summary>
        /// File name is the in-tray date plus material name, e.g. 2024-03-05_ABC_LV.csv, so all
        /// trays of one material on one day share a file and a header.
        /// </summary>
        public ActionResult WriteLv(TrayContext trayContext, string folder)
        {
            var time = trayContext.TrayItem.InTrayTime;
            var csvPath = Path.Combine(folder, $"{time:yyyy-MM-dd}_{trayContext.MaterialName}_LV.csv");
            // The in-tray time is both the date in the file name and the Time column value.
            return WriteLv(trayContext.Context, csvPath, trayContext.TrayItem.InTrayTime, trayContext.TrayItem.SerialNumber, _app.AppConfig.MachineNo);
        }

        public ActionResult WriteCsvData(TrayContext trayContext, string folder)
        {
            // A missing base folder makes this a no-op that still reports success; only the
            // material subfolder is created, and CreateDirectory does nothing if it already
            // exists.
            if (!Directory.Exists(folder)) return ActionResult.OK;
            var di = Directory.CreateDirectory(Path.Combine(folder, trayContext.MaterialName));
            return WriteLv(trayContext, di.FullName);
        }

        /// <summary>
        /// Returns the text unchanged, so names go into cells as they are.
        /// </summary>
        private string Escape(string text)
        {
            return $"{text}";
        }
    }
}
