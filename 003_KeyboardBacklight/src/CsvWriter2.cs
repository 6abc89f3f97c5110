/*
 * Appends luminance inspection results for one tray to a daily CSV file, creating the header only
 * when the file is new. WriteCsvData picks the file under a material subfolder and hands off to
 * WriteLv, which builds the whole text in memory and writes it with a single append. Each enabled
 * detect item becomes one row. Column order is fixed by the same glow item filters in header and
 * rows, so the two sections must change together.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using KeyboardBacklight.Material;
using KeyboardBacklight.Material.Models;
using SysaLix.Common;

namespace KeyboardBacklight
{
    class CsvWriter2 : ICsvWriter
    {
        /// <summary>
        /// AppConfig is read through this on every call, so EnableCIExy and MachineNo are taken as
        /// they stand at write time.
        /// </summary>
        private readonly KeyboardBacklightApp _app;

        public CsvWriter2(KeyboardBacklightApp app)
        {
            _app = app;
        }

        /// <summary>
        /// UTF-8 with its byte order mark enabled; File.AppendAllText emits the mark only when it
        /// starts a new or empty file.
        /// </summary>
        static readonly Encoding Encoding = new UTF8Encoding(true);

        public ActionResult WriteLv(DesignerContext context, string filePath,
            DateTime time, string sn, string machineNo)
        {
            StringBuilder csv = new StringBuilder();

            // The header goes in only when the file does not exist yet, so later appends to the
            // same daily file add data rows alone.
            if (!File.Exists(filePath))
            {
                // Each region column uses Name2 when it has visible text and falls back to Name
                // otherwise, in RegionItems order.
                csv.Append(
                    "Time,SerialNumber,MachineNo,Result,AvgLv,MinLv,MaxLv,Uniformity," +
                    string.Join(",", context.RegionItems.Select(d =>
                        (string.IsNullOrWhiteSpace(d.RegionItem.Name2)
                            ? d.RegionItem.Name
                            : d.RegionItem.Name2) + " Uniformity"))
                    + ",MinLvKey,MaxLvKey,MinLc,MaxLc,MinLcKey,MaxLcKey");

                // Character glow items get Lv, Lc and Match columns, plus CIEx and CIEy when the
                // flag is on; rows must check the same flag or the columns shift.
                foreach (string name in context.GlowItems
                    .Where(d => d.GlowItem.GlowType == GlowType.Char)
                    .Select(d => d.GlowItem.Name))
                {
                    csv.Append("," + Escape(name) + "_Lv," + Escape(name) + "_Lc," + Escape(name) + "_Match");
                    if (_app.AppConfig.EnableCIExy)
                    {
                        csv.Append("," + Escape(name) + "_CIEx," + Escape(name) + "_CIEy");
                    }
                }
                foreach (string name in context.GlowItems
                    .Where(d => d.GlowItem.GlowType == GlowType.Indicator)
                    .Select(d => d.GlowItem.Name))
                {
                    csv.Append("," + Escape(name) + "_Match");
                }

                csv.Append(",Curr");

                foreach (string name in context.GlowItems
                    .Where(d => d.GlowItem.GlowType == GlowType.Indicator)
                    .Select(d => d.GlowItem.Name))
                {
                    csv.Append("," + Escape(name) + " Result");
                }

                csv.Append(Environment.NewLine);
            }

            // The index i also selects RegionSettings[i] and GlowSettings[i], so those arrays are
            // expected to line up with DetectItems.
            for (int i = 0; i < context.DetectItems.Length; i++)
            {
                if (!context.DetectItems[i].Enabled)
                    continue;

                // P2 turns a ratio into a percentage, e.g. a uniformity of 0.9123 prints as 91.23
                // with the culture's percent sign. A missing min or max glow item leaves that
                // field empty instead of failing.
                csv.Append(
                    string.Format("{0:yyyy-MM-dd HH:mm:ss}", time) + "," +
                    sn + "," +
                    Escape(machineNo) + "," +
                    (context.DetectItems[i].Result.IsPassed ? "OK" : "NG") +
                    string.Format(",{0}", context.DetectItems[i].Result.AvgLv) +
                    string.Format(",{0}", context.DetectItems[i].Result.MinLv) +
                    string.Format(",{0}", context.DetectItems[i].Result.MaxLv) +
                    string.Format(",{0:P2}", context.DetectItems[i].Result.Uniformity) + "," +
                    string.Join(",", context.RegionItems.Select(d =>
                        string.Format("{0:P2}", d.RegionSettings[i].Result.Uniformity))) + "," +
                    context.DetectItems[i].Result.MinLvGlowItem?.GlowItem.Name + "," +
                    context.DetectItems[i].Result.MaxLvGlowItem?.GlowItem.Name +
                    string.Format(",{0:P2}", context.DetectItems[i].Result.MinLc) +
                    string.Format(",{0:P2}", context.DetectItems[i].Result.MaxLc) + "," +
                    context.DetectItems[i].Result.MinLcGlowItem?.GlowItem.Name + "," +
                    context.DetectItems[i].Result.MaxLcGlowItem?.GlowItem.Name
                    );

                // Same filter and order as the header loop, so values fall under their own names.
                foreach (GlowItemResult result in context.GlowItems
                    .Where(d => d.GlowItem.GlowType == GlowType.Char)
                    .Select(d => d.GlowSettings[i].Result))
                {
                    // F4 rounds the match rate to four decimals, e.g. 0.87654 becomes 0.8765.
                    csv.Append(string.Format(",{0},{1:P2},{2:F4}",
                        result.Lv, result.LC, result.MatchRate));
                    if (_app.AppConfig.EnableCIExy)
                    {
                        // A null CIExy writes two empty fields, keeping the column count intact.
                        csv.Append(string.Format(",{0},{1}", result.CIExy?.x, result.CIExy?.y));
                    }
                }

                foreach (GlowItemResult result in context.GlowItems
                    .Where(d => d.GlowItem.GlowType == GlowType.Indicator)
                    .Select(d => d.GlowSettings[i].Result))
                {
                    csv.Append(string.Format(",{0:F4}", result.MatchRate));
                }

                // Current is rounded to one decimal, e.g. 12.34 becomes 12.3.
                csv.Append(string.Format(",{0:F1}", context.DetectItems[i].Result.Current));

                foreach (GlowItemResult result in context.GlowItems
                    .Where(d => d.GlowItem.GlowType == GlowType.Indicator)
                    .Select(d => d.GlowSettings[i].Result))
                {
                    csv.Append("," + (result.IsMatchRatePassed ? "OK" : "NG"));
                }

                csv.Append(Environment.NewLine);
            }

            // Any write failure comes back as a result with code -1 carrying the exception,
            // instead of being thrown.
            try
            {
                File.AppendAllText(filePath, csv.ToString(), Encoding);
            }
            catch (Exception ex)
            {
                return new ActionResult(-1, "写入文件失败", ex);
            }

            return ActionResult.OK;
        }

        public ActionResult WriteCsvData(TrayContext trayContext, string folder)
        {
            // A missing root folder counts as success and nothing is written; the folder itself is
            // never created here.
            if (!Directory.Exists(folder))
            {
                return ActionResult.OK; // do not save csv
            }

            // A null MaterialName combines with an empty string, so the file lands directly in the
            // root folder.
            var directoryInfo = Directory.CreateDirectory(
                Path.Combine(folder, trayContext.MaterialName ?? ""));

            var time = trayContext.TrayItem.InTrayTime;
            // The file name comes from the tray entry date, so all trays from one day share a
            // file.
            var filePath = Path.Combine(directoryInfo.FullName, $@"{time:yyyy-MM-dd}_LV.csv");

            return WriteLv(trayContext.Context, filePath, trayContext.TrayItem.InTrayTime,
                trayContext.TrayItem.SerialNumber, _app.AppConfig.MachineNo);
        }

        string Escape(string text)
        {
            return text;
        }
    }
}
