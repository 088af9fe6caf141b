/*
 * Logs caption candidates from a document's paragraphs, indexed from 1, and resolves a paragraph's
 * caption text, relying on ParaText, StyleOf, ListString and FullCaptionText.
 */
using System;

namespace GBTHelper.Diagnostics
{
    internal static partial class TableFormulaLab
    {
        // Diagnostic dump: lists every non-empty or caption-styled paragraph -> index, style, text, list string, full caption text.
        private static void DumpCaptions(dynamic doc)
        {
            int total = ParaCount(doc);
            for (int i = 1; i <= total; i++)
            {
                string raw = ParaText(doc, i).TrimEnd('\r', '\u0007').Trim();
                string style = StyleOf(doc, i);
                if (style == null) continue;
                bool isCap = style != null && (style.IndexOf("表标题", StringComparison.Ordinal) >= 0
                                              || style.IndexOf("表题", StringComparison.Ordinal) >= 0);
                // Empty paragraphs are logged only when their style name contains a caption
                // fragment, so blank caption paragraphs still appear.
                if (raw.Length > 0 || isCap)
                {
                    string carry = ListString(doc, i);
                    Log("     第 " + i + " 段 [" + style + "]" + (raw.Length == 0 ? " <空段>" : " text=" + Escape(raw))
                        + " list=" + Escape(carry) + " 全文=" + Escape(FullCaptionText(doc, i)));
                }
            }
        }

        private static string CaptionText(dynamic doc, int index)
        {
            // Indexes below 1 give an empty string.
            if (index < 1) return string.Empty;
            string raw = FullCaptionText(doc, index);
            // Falls back to the trimmed paragraph text when FullCaptionText is empty.
            return raw.Length > 0 ? raw : ParaText(doc, index).TrimEnd('\r', '\u0007').Trim();
        }
    }
}
