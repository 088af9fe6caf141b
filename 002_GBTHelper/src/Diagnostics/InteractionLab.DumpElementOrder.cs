/*
 * Writes a Word document's diagnostic details into a shared report: one helper lists its non-empty
 * paragraphs with index and style, the other exports it to PDF, and both record failures in the
 * report instead of throwing.
 */
using System;
using Forms = System.Windows.Forms;
using GBTHelper.Core;
using Word = Microsoft.Office.Interop.Word;

namespace GBTHelper.Diagnostics
{
    internal static partial class InteractionLab
    {
        private static void DumpElementOrder(dynamic doc, System.Text.StringBuilder report, string title)
        {
            report.AppendLine(title + "：");
            try
            {
                // Word's paragraph collection is 1-based, so the loop runs from 1 through Count
                // inclusive.
                int n = (int)doc.Paragraphs.Count;
                for (int i = 1; i <= n; i++)
                {
                    string style = WordBridge.GetParagraphStyle(doc, i) ?? "?";
                    // Strips paragraph marks and the \x07 end-of-cell marker, so table cells print
                    // as plain text.
                    string text = (WordBridge.GetParagraphText(doc, i) ?? string.Empty)
                        .Replace("\r", string.Empty).Replace("\x07", string.Empty).Trim();
                    // Blank paragraphs are skipped but still counted, so the printed numbers match
                    // Word's own indices.
                    if (text.Length > 0) report.AppendLine("  段" + i + " [" + style + "] " + text);
                }
            }
            catch (Exception ex) { report.AppendLine("  列段落失败：" + ex.Message); }
        }

        private static void ExportLabPdf(dynamic doc, string path, System.Text.StringBuilder report)
        {
            try { doc.ExportAsFixedFormat(path, (int)Word.WdExportFormat.wdExportFormatPDF); report.AppendLine("  已导出: " + path); }
            catch (Exception ex) { report.AppendLine("  PDF 导出失败: " + ex.Message); }
        }
    }
}
