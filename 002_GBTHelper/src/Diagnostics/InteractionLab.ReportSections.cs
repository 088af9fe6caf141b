/*
 * Walks every paragraph of a Word document through late-bound COM calls, groups the paragraphs by
 * the section their range ends in, and appends one line to the report. The line gives the section
 * count and, for each section, the page of its first paragraph, its paragraph count and how many
 * of those paragraphs hold text. Any failure becomes a single error line instead.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO.Compression;
using System.Text;
using System.Windows.Forms;
using GBTHelper.Core;
using Word = Microsoft.Office.Interop.Word;

namespace GBTHelper.Diagnostics
{
    internal static partial class InteractionLab
    {
        private static void ReportSections(dynamic doc, StringBuilder report, string title)
        {
            try
            {
                int n = Convert.ToInt32(doc.Paragraphs.Count);
                var spans = new List<int>();
                var paras = new List<int>();
                var filled = new List<int>();
                for (int i = 1; i <= n; i++)
                {
                    dynamic range = doc.Paragraphs[i].Range;
                    int section = Convert.ToInt32(range.Information((int)Word.WdInformation.wdActiveEndSectionNumber));
                    // Pads all three lists so index section-1 exists; if the first paragraph ends
                    // in section 3, three zero entries are added.
                    while (spans.Count < section) { spans.Add(0); paras.Add(0); filled.Add(0); }
                    // Zero means unset, so the page is taken from the first paragraph met in that
                    // section.
                    if (spans[section - 1] == 0) spans[section - 1] = Convert.ToInt32(range.Information((int)Word.WdInformation.wdActiveEndPageNumber));
                    paras[section - 1]++;
                    // Trimming makes whitespace-only paragraphs count as empty.
                    string content = (WordBridge.GetParagraphText(doc, i) ?? string.Empty).Trim();
                    if (content.Length > 0) filled[section - 1]++;
                }
                var r = new StringBuilder();
                for (int s = 0; s < paras.Count; s++)
                    r.Append(" 节" + (s + 1) + "[起第" + spans[s] + "页/段" + paras[s] + "/有字" + filled[s] + "]");
                report.AppendLine(title + "：" + paras.Count + " 节 ——" + r);
            }
            catch (Exception ex)
            {
                // Any exception, including a COM error, is reported under the same title.
                report.AppendLine(title + "：测量失败 —— " + ex.Message);
            }
        }
    }
}
