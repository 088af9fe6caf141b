/*
 * Runs two interaction checks on a live document: one inserts three table notes into a single cell
 * and compares their parsed marks with a)→b)→c), the other places the selection above the last
 * table and tries a continuation caption there. Each check returns a line starting with ✔ or ✗.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using GBTHelper.Core;

namespace GBTHelper.Diagnostics
{
    /// <summary>
    /// 交互回归实验室：
    /// ① 在文末新建表格，于同一单元格连续插入三个表注，编号应为 a)→b)→c)；
    /// ② 定位到最后一张表的上方，验证续表表题。
    /// </summary>
    internal static partial class InteractionLab
    {
        // ---------- 脚注连号 ----------
        private static string RunFootnoteChain(dynamic doc, dynamic app)
        {
            // 光标移到文末，新建 2×2 表格
            app.Selection.EndKey(6);
            dynamic table = doc.Tables.Add(app.Selection.Range, 2, 2);
            table.Cell(1, 1).Range.Text = "脚注序列表";
            var chain = new List<string>();
            for (int i = 0; i < 3; i++) {
                // Reselect the cell on every pass so all three notes land in the same cell.
                table.Cell(1, 1).Range.Select();
                string msg;
                bool ok = WordBridge.InsertTableFootnote(out msg);
                Match match = Regex.Match(msg ?? "", "标记 ([a-z])\\)");
                // Each pass adds one entry, so the chain always has three: "?" if the message has
                // no mark, "✗" if insertion failed. For example, marks a, b, c join to "a→b→c".
                chain.Add(ok ? (match.Success ? match.Groups[1].Value : "?") : "✗");
            }
            string actual = string.Join("→", chain.ToArray());
            return (actual == "a→b→c" ? "✔ " : "✗ 实际 ") + actual;
        }

        // ---------- 续表表题 ----------
        private static string RunContinueCaption(dynamic doc, dynamic app)
        {
            int count = Convert.ToInt32(doc.Tables.Count);
            doc.Tables[count].Cell(1, 1).Range.Select();
            // Moves up from the last table's first cell, so the caption call starts just above
            // that table.
            app.Selection.MoveUp(4, 1);
            string msg;
            return (WordBridge.ContinueTableCaption(out msg) ? "✔ " : "✗ ") + msg;
        }
    }
}
