/*
 * Finds and inserts paragraphs in a document object reached through dynamic calls, using 1-based
 * paragraph indexes. Both searches scan forward and return the first matching index. They return
 * -1 when nothing matches or when any call throws; a throw is logged first. InsertBlockBefore
 * feeds each seed to InsertParagraphBefore at successive positions and reports how many succeeded.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        public static int FindParagraphByText(dynamic doc, string text, int startIndex)
        {
            try
            {
                int total = doc.Paragraphs.Count;
                // A startIndex of 0 or below is raised to 1, so passing 0 searches from the first
                // paragraph.
                if (startIndex < 1)
                {
                    startIndex = 1;
                }

                for (int i = startIndex; i <= total; i++)
                {
                    // Only the paragraph text is normalized, not the search text, so callers must
                    // pass text already free of line breaks and edge spaces; for example, a
                    // paragraph "Title\r" matches "Title".
                    string paraText = Normalize(GetParagraphText(doc, i));
                    if (string.Equals(paraText, text, StringComparison.Ordinal))
                    {
                        return i;
                    }
                }
            }
            catch (Exception ex)
            {
                Diag.Log("WordBridge：按文本查找段落失败：" + ex.Message);
            }

            return -1;
        }

        public static int FindParagraphByStyleName(dynamic doc, string styleName)
        {
            try
            {
                int total = doc.Paragraphs.Count;
                for (int i = 1; i <= total; i++)
                {
                    // Style names are compared exactly and ordinally, with no normalization.
                    string current = GetParagraphStyle(doc, i);
                    if (string.Equals(current, styleName, StringComparison.Ordinal))
                    {
                        return i;
                    }
                }
            }
            catch (Exception ex)
            {
                Diag.Log("WordBridge：按样式名查找段落失败：" + ex.Message);
            }

            return -1;
        }

        private static string Normalize(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }

            // Carriage returns and line feeds are removed, and non-breaking spaces become ordinary
            // spaces before the ends are trimmed.
            return text.Replace("\r", string.Empty)
                       .Replace("\n", string.Empty)
                       .Replace("\u00A0", " ")
                       .Trim();
        }

        public static int InsertBlockBefore(dynamic doc, int anchor, IList<ParagraphSeed> lines)
        {
            if (lines == null || lines.Count == 0)
            {
                return 0;
            }

            int inserted = 0;
            // The index advances after each success, so anchor 5 with three lines inserts at 5, 6
            // and 7, keeping list order.
            int index = anchor;
            foreach (var line in lines)
            {
                if (!InsertParagraphBefore(doc, index, line.Text, line.Style))
                {
                    // Stops at the first failed insert, so a partial block returns a count below
                    // lines.Count.
                    break;
                }

                index += 1;
                inserted += 1;
            }

            return inserted;
        }
    }
}
