/*
 * Builds a scratch Word document through the shared WordBridge application: a caption, a 3×2
 * table, and two calls to the table-footnote insert, each with the cursor placed at the start of a
 * different cell. Each call's result and message go into the report. It then logs the paragraphs
 * following the table, saves the document under outDir and closes it.
 */
using System;
using System.IO;
using System.Text;
using GBTHelper.Core;

namespace GBTHelper.Diagnostics
{
    internal static partial class InteractionLab
    {
        // 表格脚注实验：建一个 3×2 表，两次插入表格脚注，记录表后段落
        private static void LabFootnote(StringBuilder report, string outDir)
        {
            dynamic app = WordBridge.Application;
            dynamic doc = app.Documents.Add();
            dynamic selection = app.Selection;
            selection.TypeText("表 1 表格脚注实验室");
            selection.TypeParagraph();

            // Paragraph 2 is the empty paragraph created by TypeParagraph, so the table goes right
            // below the caption.
            dynamic table = doc.Tables.Add(doc.Paragraphs[2].Range, 3, 2);
            table.Cell(1, 1).Range.Text = "表头A";
            table.Cell(1, 2).Range.Text = "表头B";
            table.Cell(2, 1).Range.Text = "数据1";
            table.Cell(2, 2).Range.Text = "数据2";
            table.Cell(3, 1).Range.Text = "数据3";
            table.Cell(3, 2).Range.Text = "数据4";

            dynamic firstTarget = table.Cell(2, 1).Range;
            // Collapse(1) collapses the range to the cell start; InsertTableFootnote takes no
            // range and works from the current selection.
            firstTarget.Collapse(1);
            firstTarget.Select();
            string firstMessage;
            bool firstOk = WordBridge.InsertTableFootnote(out firstMessage);
            report.AppendLine("[footnote] 第一次: " + firstOk.ToString() + " —— " + firstMessage);

            dynamic secondTarget = table.Cell(3, 2).Range;
            secondTarget.Collapse(1);
            secondTarget.Select();
            string secondMessage;
            bool secondOk = WordBridge.InsertTableFootnote(out secondMessage);
            report.AppendLine("[footnote] 第二次: " + secondOk.ToString() + " —— " + secondMessage);

            int tableEnd = (int)table.Range.End;
            dynamic afterTable = doc.Range(tableEnd, tableEnd).Paragraphs[1];
            // Counting paragraphs from the document start to the end of the paragraph at the table
            // end gives that paragraph's 1-based index.
            int firstIndex = (int)doc.Range(0, (int)afterTable.Range.End).Paragraphs.Count;
            int paragraphCount = (int)doc.Paragraphs.Count;
            // This logs at most five paragraphs; with firstIndex 9 and 11 paragraphs, it logs
            // indices 9 to 11.
            for (int index = firstIndex; index <= Math.Min(paragraphCount, firstIndex + 4); index++)
            {
                string style = WordBridge.GetParagraphStyle(doc, index) ?? "?";
                string text = (WordBridge.GetParagraphText(doc, index) ?? string.Empty).Replace("\r", string.Empty).Replace("\u0007", string.Empty);
                report.AppendLine("  表后段" + index.ToString() + " [" + style + "] " + text);
            }

            SaveLabDoc(doc, Path.Combine(outDir, "lab_footnote.docx"), report);
            // false closes without saving changes, because the document was already saved above.
            doc.Close(false);
        }
    }
}
