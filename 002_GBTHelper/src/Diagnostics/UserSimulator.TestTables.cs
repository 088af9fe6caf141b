/*
 * Builds three captioned 5×3 tables at the end of the document inside one edit gate. For each
 * table it splits at row 3, then adds a continued-table caption, and logs a pass/fail line for
 * each step. The split acts on the current selection. After a successful split, the selection
 * moves to the first cell of the last table before the caption call.
 */
using System;
using System.Text;
using GBTHelper.Core;

namespace GBTHelper.Diagnostics
{
    /// <summary>
    /// 用户模拟测试台（v1.1.45）——驱动真实的 WordBridge API（拆分表、续表标题等）
    /// 并返回测试报告，用“按下按钮，观察有没有可操作性问题和报错”的方式审查功能，
    /// 而不是目测代码。
    /// </summary>
    internal static partial class UserSimulator
    {
        /// <summary>构造 3 张表的测试文档：汇总、续表标题、拆分三项俱全。</summary>
        private static void TestTables(dynamic doc, StringBuilder log)
        {
            log.AppendLine("[7] 表格（3 张）+ 拆分 + 续表标题：");
            using (WordBridge.EditGate(doc))
            {
                for (int t = 0; t < 3; t++)
                {
                    MoveToEnd(doc);
                    dynamic r0 = WordBridge.Application.Selection;
                    r0.TypeParagraph();
                    r0.TypeText("表 " + (t + 1) + " 测定结果汇总表");
                    r0.TypeParagraph();
                    dynamic tbl = doc.Tables.Add(r0.Range, 5, 3);
                    // Row 1 gets header text such as "项目2"; other rows get row-column text, e.g.
                    // row 3, column 2 gives "数据3-2".
                    for (int rr = 1; rr <= 5; rr++)
                        for (int cc = 1; cc <= 3; cc++)
                            tbl.Cell(rr, cc).Range.Text = rr == 1 ? "项目" + cc : "数据" + rr + "-" + cc;
                    dynamic anchor = tbl.Cell(3, 1).Range; // 光标落在第 3 行行首
                    // 1 is Word's collapse-to-start, leaving an empty range at the row's start.
                    anchor.Collapse(1);
                    anchor.Select();
                    bool split = WordBridge.SplitTableForContinuation(out string splitMsg);
                    log.AppendLine("   · 表 " + (t + 1) + " 拆分：" + (split ? "成功" : "失败 —— " + splitMsg));
                    if (split)
                    {
                        try // 拆分后再指回最后一张表，才能复核“幂等识别”
                        {
                            // The dynamic Count is cast to int so the index selects the last
                            // table.
                            dynamic head = doc.Tables[(int)doc.Tables.Count];
                            head.Cell(1, 1).Range.Select();
                        }
                        catch (Exception ex)
                        {
                            // A positioning failure is only logged; the caption call below still
                            // runs on the current selection.
                            Diag.Log("静默忽略 [UserSimulator.cs:续表定位]：" + ex.Message);
                        }
                    }
                    // Runs even when the split failed, so the caption is then tried from row 3 of
                    // the unsplit table.
                    bool cont = WordBridge.ContinueTableCaption(out string contMsg);
                    log.AppendLine("   · 表 " + (t + 1) + " 续表标题：" + (cont ? "成功" : "失败 —— " + contMsg) + (split ? "（拆分后幂等复核）" : ""));
                }
            }
        }
    }
}
