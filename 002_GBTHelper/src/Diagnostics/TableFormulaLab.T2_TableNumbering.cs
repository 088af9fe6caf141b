/*
 * Runs a Word automation test on table captions: it builds a new document with two captioned
 * tables, runs the table-format fixer on each, and logs the captions before and after. It then
 * checks that the two captions differ and carry the numbers 1 and 2, that no table cell was given
 * a caption style, and that the continuation text for table 2 contains the continuation marker and
 * the same number. The document is closed in the finally block, whether the checks pass or
 * something throws.
 */
using System;
using System.Linq;
using GBTHelper.Core;

namespace GBTHelper.Diagnostics
{
    internal static partial class TableFormulaLab
    {
        // ---------------------------------------------------------------
        // T2 表格编号与续表编号
        // ---------------------------------------------------------------
        private static void T2_TableNumbering(dynamic app)
        {
            Log("==== T2 表格编号与续表编号 ====");
            // Declared outside the try so the finally block can reach it even if Documents.Add
            // throws.
            dynamic doc = null;
            try
            {
                doc = app.Documents.Add();
                InstallStyles(doc);
                BuildTableWithCaption(doc, "第一张表", 1);
                BuildTableWithCaption(doc, "第二张表", 2);

                Log("  -- 修表前 --");
                DumpCaptions(doc);

                string m1 = WordBridge.FixTableFormatWithMessageForTest(doc, 1);
                // The returned messages are only logged, never checked.
                string m2 = WordBridge.FixTableFormatWithMessageForTest(doc, 2);
                Log("     修表1 message = " + m1);
                Log("     修表2 message = " + m2);

                Log("  -- 修表后 --");
                DumpCaptions(doc);

                string t1 = CaptionText(doc, FindCaptionIndex(doc, 1));
                string t2 = CaptionText(doc, FindCaptionIndex(doc, 2));
                // Both captions are trimmed first, so differing surrounding whitespace alone
                // cannot make this check pass.
                Check("T2 两张表编号不同", !t1.Trim().Equals(t2.Trim()), "表1题=" + Escape(t1) + " 表2题=" + Escape(t2));
                Check("T2 表1编号为 1", NumberOf(t1) == 1, "表1题=" + Escape(t1));
                Check("T2 表2编号为 2", NumberOf(t2) == 2, "表2题=" + Escape(t2));

                // 单元格段落未被误套表题样式
                int bad = 0;
                for (int t = 1; t <= 2; t++)
                {
                    dynamic table = TableAt(doc, t);
                    if (table == null) continue;
                    int nc = Convert.ToInt32(table.Range.Cells.Count);
                    // Word cell indexes are 1-based, so the loop runs from 1 through Count
                    // inclusive.
                    for (int c2 = 1; c2 <= nc; c2++)
                    {
                        try
                        {
                            dynamic cell = table.Range.Cells[c2];
                            string style = Convert.ToString(cell.Range.Style.NameLocal) ?? string.Empty;
                            // An ordinal substring match on the local style name, so a style
                            // containing either marker counts once.
                            if (style.IndexOf("表标题", StringComparison.Ordinal) >= 0 || style.IndexOf("表题", StringComparison.Ordinal) >= 0)
                            {
                                bad++;
                                Log("     [单元格样式错] 表" + t + " 单元格" + c2 + " 样式=" + style);
                            }
                        }
                        catch (Exception ex) { Diag.Log("静默忽略 [TableFormulaLab.cs:203 未注明原因]：" + ex.Message); }
                    }
                }
                Check("T2 单元格段落未被误套表题样式", bad == 0, "误套 " + bad + " 处");

                // 续表编号与表2一致
                string cont = WordBridge.BuildContinuationTextForTest(doc, TableAt(doc, 2));
                Log("     续表文本 = " + Escape(cont));
                Check("T2 续表带（续）", cont.IndexOf("（续）", StringComparison.Ordinal) >= 0, "续表文本=" + Escape(cont));
                Check("T2 续表编号与表2一致", NumberOf(cont) == NumberOf(t2), "续表=" + Escape(cont) + " 表2题=" + Escape(t2));
            }
            catch (Exception ex)
            {
                // Any exception records a single failure and skips every check after it.
                Fail("T2 异常", ex.Message);
            }
            finally
            {
                CloseDoc(doc);
            }
        }
    }
}
