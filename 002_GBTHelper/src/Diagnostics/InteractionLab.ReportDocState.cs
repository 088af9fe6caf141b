/*
 * Builds a one-line diagnostic summary of a Word document and appends it to the report under the
 * given title. The line holds the paragraph, table-of-contents and page counts, the blank pages,
 * where fixed element headings appear, and how many paragraphs carry the appendix marker style.
 * Each count is read in its own try block, so a failing call is logged and leaves that value at
 * its default.
 */
using Microsoft.Office.Tools.Ribbon;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace GBTHelper.Diagnostics
{
    internal static partial class InteractionLab
    {
        private static void ReportDocState(dynamic doc, StringBuilder report, string title)
        {
            int paragraphCount = 0;
            // Starts at -1 so a failed read shows as -1 rather than looking like a real zero.
            int tocCount = -1;
            int pageCount = 0;
            try { paragraphCount = Convert.ToInt32(doc.Paragraphs.Count); }
            catch (Exception ex) { Diag.Log($"静默忽略 [InteractionLab.cs ReportDocState 段数]：{ex.Message}"); }
            try { tocCount = Convert.ToInt32(doc.TablesOfContents.Count); }
            catch (Exception ex) { Diag.Log($"静默忽略 [InteractionLab.cs ReportDocState 目录域]：{ex.Message}"); }
            // 2 is Word's page statistic; the count also bounds the blank-page scan below.
            try { pageCount = Convert.ToInt32(doc.ComputeStatistics(2)); }
            catch (Exception ex) { Diag.Log($"静默忽略 [InteractionLab.cs ReportDocState 页数]：{ex.Message}"); }

            var foundPositions = new List<string>();
            foreach (string text in new[] { "目次", "前言", "引言", "参考文献", "索引" })
            {
                int position = GBTHelper.Core.WordBridge.FindParagraphByText(doc, text);
                // Only positions above 0 are kept, giving entries such as "前言@3".
                if (position > 0) foundPositions.Add($"{text}@{position}");
            }

            var appendixHeadings = new List<string>();
            try
            {
                int total = Convert.ToInt32(doc.Paragraphs.Count);
                for (int pos = 1; pos <= total; pos++)
                {
                    // A null style becomes empty, which never matches the exact name below.
                    string style = (string)GBTHelper.Core.WordBridge.GetParagraphStyle(doc, pos) ?? string.Empty;
                    if (style == "GBalritro_附录标识") appendixHeadings.Add(pos.ToString());
                }
            }
            catch (Exception ex) { Diag.Log($"静默忽略 [InteractionLab.cs ReportDocState 附录计数]：{ex.Message}"); }

            // The appendix field shows only the count, not the collected positions.
            report.AppendLine(
                title + "：段数 " + paragraphCount + "，目录域 " + tocCount +
                "，页数 " + pageCount + "，空页 " +
                BlankPageList(doc, pageCount) +
                "，要素 " + (foundPositions.Count == 0 ? "（无）" : string.Join(" ", foundPositions)) +
                "，附录 " + (appendixHeadings.Count > 0 ? appendixHeadings.Count.ToString() : "0"));
        }
    }
}
