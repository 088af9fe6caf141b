/*
 * Appends a titled caption paragraph and then a filled 3×2 table at the document's end through
 * late-bound Word calls, then logs the caption's style.
 */
using System;

namespace GBTHelper.Diagnostics
{
    internal static partial class TableFormulaLab
    {
        private static void BuildTableWithCaption(dynamic doc, string title, int ordinal)
        {
            // 1) 在文末插入一个空段落作为表题段
            doc.Content.InsertAfter("\r");

            // 2) 表题段设“表标题”样式和文本（用动态取段落；避免 Paragraphs(索引) 的 InvokeMemberWithResult 问题）
            var cap = doc.Paragraphs[doc.Paragraphs.Count];           // 取最后一段
            // A failed style assignment is only logged, so the caption text and the table are
            // still written.
            try { cap.Style = "GBalritro_正文表标题"; } catch (Exception ex) { Diag.Log("静默忽略 [TableFormulaLab.cs:506 cap.Style 失败]：" + ex.Message); }
            cap.Range.Text = title;                                   // 写表题文本（动态 Range）
            var rng = doc.Content;
            // Collapse value 0 shrinks the whole-content range to its end, so the table is added
            // after the caption instead of replacing the document.
            rng.Collapse(0);

            // 3) 在文末插入 3×2 表
            var tbl = doc.Tables.Add(rng, 3, 2);                      // 3行2列：表头+2行数据
            tbl.Cell(1, 1).Range.Text = "项目";
            tbl.Cell(1, 2).Range.Text = "数值";
            tbl.Cell(2, 1).Range.Text = "甲"; tbl.Cell(2, 2).Range.Text = "1";   // 1.00 → “1”
            tbl.Cell(3, 1).Range.Text = "乙"; tbl.Cell(3, 2).Range.Text = "2";   // 4/2=2 → “2”

            Log("     [dbg] 造第 " + ordinal + " 张表完成，表题样式=" + StyleOf(doc, doc.Paragraphs.Count - 1));
        }
    }
}
