/*
 * Builds a throwaway Word document with a caption paragraph and a 4×3 table, puts the caret at the
 * start of row 3, and calls WordBridge.SplitTableForContinuation. It then appends to the report,
 * for each table now in the document, its row count, first-cell text and first-row heading flag.
 * The document is saved through SaveLabDoc and closed.
 */
using System;
using System.IO;
using System.Text;
using GBTHelper.Core;

namespace GBTHelper.Diagnostics
{
    /// <summary>
    /// v7.7（取证回合-跨平台修订-鲁棒性）：
    ///   拆表实验改用 WordBridge.SplitTableForContinuation 真实生产入口，杜绝手写链路漂移。
    /// </summary>
    internal static partial class InteractionLab
    {
        // 拆表实验：新建文档构造 4×3 表格，光标置于第 3 行开头后拆分，报告拆分后各表首格与表头跨页重复状态。
        // 生产入口：WordBridge.SplitTableForContinuation。
        private static void LabSplit(StringBuilder report, string outDir)
        {
            var app = WordBridge.Application;
            dynamic doc = app.Documents.Add();
            dynamic sel = app.Selection;
            sel.TypeText("表 1 拆分表格实验室");
            sel.TypeParagraph();
            // Paragraph 2 is the empty one that TypeParagraph just created, so the table lands
            // below the caption.
            dynamic t = doc.Tables.Add(doc.Paragraphs[2].Range, 4, 3);
            for (int r = 1; r <= 4; r++)
                for (int c = 1; c <= 3; c++)
                    t.Cell(r, c).Range.Text = (r == 1 ? "表头" + c : "R" + r + "C" + c);
            dynamic splitAt = t.Cell(3, 1).Range;
            // Collapse(1) moves the range to its start, so the selection is a caret before row 3's
            // first cell.
            splitAt.Collapse(1);
            splitAt.Select();
            string firstBefore;
            bool okSplit = WordBridge.SplitTableForContinuation(out firstBefore);
            report.AppendLine("[split] " + okSplit + " —— " + firstBefore);
            int c2 = (int)doc.Tables.Count;
            report.AppendLine("  拆分后表数量: " + c2);
            for (int i = 1; i <= c2; i++)
            {
                dynamic ti = doc.Tables[i];
                string a = string.Empty;
                // Word cell text ends in "\r\a", the end-of-cell marker, which is trimmed here. On
                // failure the error is logged and the value stays empty, so the report line is
                // still written.
                try { a = Convert.ToString(ti.Rows[1].Cells[1].Range.Text).TrimEnd('\r', '\a'); } catch (Exception ex) { Diag.Log("静默忽略 [InteractionLab.cs:425 Convert.ToString(t.Rows[1].Cells[1].Range.Text).TrimEnd('\\r', '\\a') 失败]：" + ex.Message); }
                string b = string.Empty;
                try { b = Convert.ToString(ti.Rows[1].HeadingFormat); } catch (Exception ex) { Diag.Log("静默忽略 [InteractionLab.cs:427 Convert.ToString(t.Rows[1].HeadingFormat) 失败]：" + ex.Message); }
                report.AppendLine("  表" + i + " 行数=" + (int)ti.Rows.Count + " 首格=[" + a + "] 表头跨页重复=" + b);
            }
            SaveLabDoc(doc, Path.Combine(outDir, "lab_split.docx"), report);
            // Passing false discards unsaved changes; SaveLabDoc has already written the file.
            doc.Close(false);
        }
    }
}
