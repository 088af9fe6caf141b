/*
 * Resets stray caption paragraphs near a table. Up to six paragraph positions are checked: the two
 * paragraphs on each side of the caption and the two right after the table. A paragraph is reset
 * to the standard body style, with its list numbering removed, only when it is empty, lies outside
 * a table and has a caption style. The count of reset paragraphs is added to the caller's done
 * list.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.XPath;
using Microsoft.Office.Interop.Word;

namespace GBTHelper.Core {
    /// <summary>
    /// 段落工具与公共辅助方法。
    /// </summary>
    internal static partial class WordBridge {


        // 在表题前后两段及表格之后的两段中，找出没有文字却仍挂着表题/图题样式的空段落，
        // 改回标准正文并去掉列表编号，避免这些空段占用表号。
        private static void ReclaimSpuriousCaptionNumbers(dynamic doc, int captionIndex, dynamic table, List<string> done) {
            int n = (int)doc.Paragraphs.Count;
            int reclaimed = 0;
            var positions = new List<int>();
            // The offsets run nearest first. For example, a captionIndex of 5 gives positions 4,
            // 6, 3 and 7.
            foreach (var d in new[] { -1, 1, -2, 2 }) positions.Add(captionIndex + d);
            try {
                // This counts the paragraphs from the document start to the table's end and adds
                // one, giving the first paragraph after the table. If the count is 10, positions
                // 11 and 12 are added. On failure only the caption's neighbours are checked.
                int afterTable = (int)doc.Range(0, table.Range.End).Paragraphs.Count + 1;
                positions.Add(afterTable);
                positions.Add(afterTable + 1);
            } catch (Exception ex) { Diag.Log("静默忽略 [WordBridge.cs:2537 取不到就只清表题邻段]：" + ex.Message); }
            var seen = new HashSet<int>();
            foreach (int pi in positions) {
                // Positions outside 1..n are skipped, and so is a repeat, which happens when an
                // after-table position equals a caption neighbour.
                if (pi < 1 || pi > n || !seen.Add(pi)) continue;
                try {
                    dynamic p = doc.Paragraphs[pi];
                    // The paragraph mark and the cell-end mark are stripped before the emptiness
                    // test.
                    if (((string)(Convert.ToString(p.Range.Text) ?? string.Empty)).TrimEnd('\r', '\a').Trim().Length != 0) continue;
                    // 绝不碰带文字的段落与表格内部的段落。
                    try { if ((int)p.Range.Tables.Count > 0) continue; } catch (Exception ex) { Diag.Log("静默忽略 [WordBridge.cs:2567 未注明原因]：" + ex.Message); }
                    string sn = GetParagraphStyleName(doc, pi) ?? string.Empty;
                    if (!IsNumberedCaptionStyle(sn)) continue;
                    p.Style = "GBalritro_标准正文";
                    try { p.Range.ListFormat.RemoveNumbers(); } catch (Exception ex) { Diag.Log("静默忽略 [WordBridge.cs:2576 p.Range.ListFormat.RemoveNumbers() 失败]：" + ex.Message); }
                    reclaimed++;
                } catch (Exception ex) { Diag.Log("静默忽略 [WordBridge.cs:2579 未注明原因]：" + ex.Message); }
            }
            // The done list gets an entry only when at least one paragraph was reset.
            if (reclaimed > 0) { done.Add("回收被空段占用的表号 " + reclaimed + " 处"); Diag.Log("WordBridge：回收空段占用的表号 " + reclaimed + " 处"); }
        }

        /// <summary>
        /// Uses ordinal matching. A name counts if it contains any of the four caption substrings
        /// or equals one of the exact names. The exact check matters for the continuation style,
        /// which none of the substrings match.
        /// </summary>
        private static bool IsNumberedCaptionStyle(string styleName) {
            if (string.IsNullOrEmpty(styleName)) return false;
            return styleName == "GBalritro_正文表标题" || styleName == "GBalritro_附录表标题" ||
                   styleName == "GBalritro_表格续" || styleName.IndexOf("表标题", StringComparison.Ordinal) >= 0 ||
                   styleName.IndexOf("表题", StringComparison.Ordinal) >= 0 || styleName.IndexOf("图标题", StringComparison.Ordinal) >= 0 ||
                   styleName.IndexOf("图题", StringComparison.Ordinal) >= 0;
        }

    }

}
