/*
 * Diagnostic step that three times appends a captioned 2x2 table at the document end, selects a
 * body cell and asks WordBridge for a table footnote, logging each outcome.
 */
using System;
using System.Linq;
using System.Text;
using GBTHelper.Core;
using MsWord = Microsoft.Office.Interop.Word;
using Forms   = System.Windows.Forms;

namespace GBTHelper.Diagnostics
{
    internal static partial class UserSimulator
    {
        private static void TestFootnotes(dynamic doc,
                                          System.Text.StringBuilder log)
        {
            log.AppendLine("[9] 表格脚注（3 次）：");
            // The edit gate wraps all three iterations and is released only after the loop ends.
            using (WordBridge.EditGate(doc))
                for (int f = 1; f <= 3; f++)
                {
                    MoveToEnd(doc);
                    dynamic wA = WordBridge.Application; dynamic sel = wA.Selection;
                    sel.TypeParagraph(); sel.TypeText("表 F" + f + " 脚注来源表"); sel.TypeParagraph();
                    dynamic tbl = doc.Tables.Add(sel.Range, 2, 2);
                    tbl.Cell(1, 1).Range.Text = "项目";
                    tbl.Cell(1, 2).Range.Text = "数值";
                    tbl.Cell(2, 1).Range.Text = "示例";
                    tbl.Cell(2, 2).Range.Text = "123";
                    dynamic anchor = tbl.Cell(2, 1).Range;
                    // Value 1 collapses the range to the cell start; selecting it matters because
                    // the footnote call takes no range argument.
                    anchor.Collapse(1); anchor.Select();
                    string fe; bool fOk = WordBridge.InsertTableFootnote(out fe);
                    log.AppendLine("   · 脚注 " + f + "：" + (fOk ? "成功" : "失败 —— " + fe));
                }
        }
    }
}
