/*
 * Each button handler places the Word selection at a fixed spot, calls a WordBridge operation, and
 * turns its success flag and reason into a marked status line.
 */
using System;
using GBTHelper.Core;

namespace GBTHelper.Diagnostics
{
    internal static partial class InteractionLab
    {
        private sealed partial class LabButtonContext
        {
            // ---- 按钮 1：切续表 ----
            internal string RunSplit()
            {
                int tableCount = Convert.ToInt32(doc.Tables.Count);
                // Word collections count from 1, so this targets the last table, at row 2, column
                // 1.
                doc.Tables[tableCount].Cell(2, 1).Range.Select();

                string reason;
                return (WordBridge.SplitTableForContinuation(out reason) ? "✔ " : "✗ ") + reason;
            }

            // ---- 按钮 2：禁注脚 ----
            internal string RunFootnote()
            {
                app.Selection.EndKey(6);          // wdStory
                app.Selection.TypeParagraph();

                string reason;
                // The marks are inverted here: a true result means the footnote went in, which
                // this button reports as a failure.
                return (WordBridge.InsertTableFootnote(out reason) ? "✗ 竟然插进去了：" : "✔ 已拒绝：") + reason;
            }
        }
    }
}
