/*
 * Locates paragraphs in a Word document through WordBridge and returns their 1-based indexes: one
 * method finds a title by exact text, preferring an accepted style, and the other finds the annex
 * mark paragraph before the cursor.
 */
using System;

namespace GBTHelper.Core
{
    /// <summary>
    /// 骨架构建核心
    /// </summary>
    internal static partial class SkeletonBuilder
    {
        private static int FindElementTitle(dynamic doc, string title, string[] titleStyles)
        {
            int total = (int)doc.Paragraphs.Count;
            // The first pass needs matching text and an allowed style, and the second needs text
            // only, so a styled title beats an earlier unstyled one.
            for (int pass = 0; pass < 2; pass++)
            {
                // Word paragraph indexes start at 1, so i runs from 1 to total.
                for (int i = 1; i <= total; i++)
                {
                    // Null text becomes empty, and trimming lets whitespace around the text still
                    // match exactly.
                    string text = (WordBridge.GetParagraphText(doc, i) ?? string.Empty).Trim();
                    if (!string.Equals(text, title, StringComparison.Ordinal))
                        continue;

                    if (pass == 0)
                    {
                        string style = WordBridge.GetParagraphStyle(doc, i) ?? string.Empty;
                        bool ok = false;
                        foreach (string ts in titleStyles)
                        {
                            if (style == ts) { ok = true; break; }
                        }
                        if (!ok) continue;
                    }
                    return i;
                }
            }
            return -1;
        }

        /// <summary>按光标位置定位附录标识段：
        /// 从 Selection 起始位置向前找最后一个附录标识段；
        /// 找不到时退回文档中第一个附录标识段。</summary>
        internal static int FindAnnexMarkNearCursor(dynamic doc)
        {
            int startP = -1;
            try
            {
                dynamic app = WordBridge.Application;
                // 光标起始字符位置，作为查找起点
                int cursorPos = app != null ? Convert.ToInt32(app.Selection.Range.Start) : 0;
                // With no application or the cursor at 0, the backward search is skipped.
                if (cursorPos > 0)
                    startP = WordBridge.FindLastParagraphIndexByStyle(doc, "GBalritro_附录标识", cursorPos);
            }
            catch (Exception ex) { Diag.Log("SkeletonBuilder：按光标定位附录标识失败（改找第一个附录）：" + ex.Message); }
            // An index of zero or below, or a thrown lookup, falls back to the first annex mark.
            return startP <= 0 ? WordBridge.FindParagraphByStyleName(doc, "GBalritro_附录标识") : startP;
        }
    }
}
