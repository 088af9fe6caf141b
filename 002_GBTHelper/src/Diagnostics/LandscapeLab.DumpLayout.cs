/*
 * Builds the layout step of a diagnostic report for a Word document reached through late-bound
 * COM. For each section it records orientation and page range, and for landscape sections also
 * each header's link state and shortened text, collected in a local buffer and added to the report
 * once.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace GBTHelper.Diagnostics
{
    /// <summary>
    /// 横排页的试验田：把横排页的版面结构"讲出来"。
    /// </summary>
    internal static partial class LandscapeLab
    {
        // 第 3 步：横排页的版面结构
        private static void DumpLayout(dynamic doc, StringBuilder report)
        {
            Line(report, "第 3 步：版面结构");
            int n = (int)doc.Sections.Count;
            var sb = new StringBuilder();
            for (int i = 1; i <= n; i++)
            {
                var s = doc.Sections[i];
                // Word's orientation value 1 means landscape, so any other value is shown as
                // portrait.
                bool land = Convert.ToInt32(s.PageSetup.Orientation) == 1;
                List<int> pages = PagesOf(doc, i);
                // Pages [3,4,5] print as "第 3–5 页", [3] prints "第 3 页", and an empty list prints
                // "?".
                sb.Append("  节 " + i + "：" + (land ? "横" : "竖") + "，第 " + (pages.Count > 0 ? pages[0].ToString() : "?") + (pages.Count > 1 ? "–" + pages[pages.Count - 1] : "") + " 页");
                if (land) sb.Append("   ← 横排");
                sb.AppendLine();
                if (land)
                {
                    // Indices 1 to 3 are Word's primary, first-page and even-page headers.
                    for (int h = 1; h <= 3; h++)
                    {
                        string inh = "?"; string txt = "?";
                        try
                        {
                            var hdr = s.Headers[h];
                            inh = Convert.ToBoolean(hdr.LinkToPrevious) ? "继承" : "独立";
                            txt = Shorten(Convert.ToString(hdr.Range.Text), 24);
                        }
                        catch (Exception ex) { txt = "读不到：" + ex.Message; }
                        sb.AppendLine("      页眉第 " + h + " 份：" + inh + "「" + txt + "」");
                    }
                }
            }
            Line(report, sb.ToString().TrimEnd());
        }

        private static int PageCount(dynamic doc)
        {
            // Any exception gives -1 instead of a page count.
            try { return Convert.ToInt32(doc.ComputeStatistics(2)); } catch { return -1; }
        }
    }
}
