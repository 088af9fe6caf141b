/*
 * Runs a scripted stress scenario on a fresh Word document through the add-in's own helpers and
 * appends one result line per step to the shared report. It builds a skeleton from a template and
 * takes the active document. It then removes the annex page, adds ten body tables and splits some
 * of them as continued tables. Next it re-adds the annex page, applies four annex heading styles,
 * inserts formulas and annex tables, and lists paragraphs with annex styles. It finishes by
 * exporting XML, PDF and DOCX snapshots into outDir, and always closes the document without
 * saving.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using GBTHelper.Core;

namespace GBTHelper.Diagnostics
{
    /// <summary>
    /// 诊断实验室：调用加载项自身的真实代码路径，把用户操作复现成可重复的测试用例。
    ///  - LabStressAll：删除/追加附录页，插入表格与公式，应用附录标题样式，并导出 XML/PDF/DOCX
    /// </summary>
    internal static partial class InteractionLab
    {
        private static void LabStressAll(StringBuilder report, string outDir)
        {
            dynamic app = WordBridge.Application;
            // 1) 标准骨架
            var tpl = TemplateLibrary.Find("national") ?? TemplateLibrary.All[0];
            string err;
            // A null result means the skeleton failed and err holds the reason; returning here
            // happens before any document is taken, so there is nothing to close.
            if (SkeletonBuilder.Build(tpl, out err) == null)
            {
                report.AppendLine("[stress] 骨架生成失败：" + err);
                return;
            }
            // 记住新建文档 = 活动文档（结束时要关闭它）
            dynamic doc = app.ActiveDocument;
            // The finally block guarantees the test document is closed whether the steps finish or
            // throw.
            try
            {
                report.AppendLine("[stress] 起始：段数=" + doc.Paragraphs.Count + " 表格数=" + doc.Tables.Count);

                // 2) 删除附录页——验证附录页是否成功移除
                bool okDel = SkeletonBuilder.DeleteAnnexPage(doc, out err);
                report.AppendLine("[stress] 删除附录页 → " + (okDel ? "成功" : "失败") + "：" + Short(err));

                report.AppendLine("[stress] 删除后：段数=" + doc.Paragraphs.Count);

                // 3) 正文表格 × 10
                const int tableCount = 10;
                for (int i = 1; i <= tableCount; i++)
                {
                    // The returned value is the new table's index in doc.Tables; anything below 1
                    // is treated as an insertion failure.
                    int tr = InsertTableAtEnd(doc, "表 " + i + " 示例表", 3, 4, i);
                    if (tr >= 1)
                    {
                        int idx = Convert.ToInt32(doc.Tables[tr].Range.Start);
                        // FixTableFormat works on the current selection, so the caret is first
                        // placed one character inside the table's start.
                        app.Selection.SetRange(idx + 1, idx + 1);
                        string e2;
                        bool fixOk = WordBridge.FixTableFormat(out e2);
                        report.AppendLine("  正文表#" + i + "（表" + tr + "）修正表格 → " + (fixOk ? "成功" : "失败") + "：" + Short(e2));
                    }
                    else
                        report.AppendLine("  正文表#" + i + "：插入失败");
                }

                report.AppendLine("[stress] " + tableCount + " 张表插完后：段数=" + doc.Paragraphs.Count + " 表格数=" + doc.Tables.Count);

                // 4) 拆续表：在第 9～13 张表的第 2 行处拆分
                for (int i = 13; i >= 9; i--)
                {
                    // Tables are visited from 13 down to 9 because each split adds a table after
                    // the one split, which leaves lower indexes unchanged. With ten tables, 13 to
                    // 11 are skipped, table 10 is split and the count becomes 11, and then table 9
                    // is split.
                    if (i > Convert.ToInt32(doc.Tables.Count)) continue;
                    dynamic tbl = doc.Tables[i];
                    int rowStart;
                    try
                    {
                        // This throws when the table has no reachable second row; that table is
                        // reported and skipped.
                        rowStart = Convert.ToInt32(tbl.Rows[2].Range.Start);
                    }
                    catch (Exception ex)
                    {
                        report.AppendLine("  拆表" + i + " 取第 " + 2 + " 行失败：" + ex.Message);
                        continue;
                    }
                    app.Selection.SetRange(rowStart + 1, rowStart + 1);
                    string sel;
                    var ok = WordBridge.SplitTableForContinuation(out sel);
                    report.AppendLine("  拆表" + i + " → " + (ok ? "成功" : "失败") + "：" + Short(sel));
                }

                // 5) 追加附录页——验证附录页是否成功追加
                string subErr;
                bool okAdd = SkeletonBuilder.InsertPage(doc, "annex", null, out subErr);
                report.AppendLine("[stress] 追加附录页 → " + (okAdd ? "成功" : "失败") + "：" + Short(subErr));

                // 6) 附录标题样式：章 → 一级条 → 二级条 → 三级条
                ApplyAtEndSync(app, doc, report, "GBalritro_章标题", "附录·章");
                // The heading styles are applied in hierarchy order, each at the document end, so
                // the levels follow one another.
                ApplyAtEndSync(app, doc, report, "GBalritro_一级条标题", "附录·一级条");
                ApplyAtEndSync(app, doc, report, "GBalritro_二级条标题", "附录·二级条");
                ApplyAtEndSync(app, doc, report, "GBalritro_三级条标题", "附录·三级条");

                // 7) 附录公式——两条公式
                int pos = Convert.ToInt32(doc.Paragraphs.Count);
                for (int i = 1; i <= 2; i++)
                {
                    int np = AddTextFormula(app, doc, report, pos, "附录公式#" + i,
                        "x" + i + "+y" + i + "=z" + i);
                    // A positive return becomes the anchor for the next formula, so the second
                    // formula follows the first; on failure the old position is kept.
                    if (np > 0) pos = np;
                }

                // 8) 附录表格
                for (int i = 1; i <= 2; i++)
                {
                    // The last argument continues from the body tables, giving 11 and 12.
                    int tr = InsertTableAtEnd(doc, "表 A." + i + " 附录示例表", 3, 4, 10 + i);
                    if (tr >= 1)
                    {
                        int idx = Convert.ToInt32(doc.Tables[tr].Range.Start);
                        app.Selection.SetRange(idx + 1, idx + 1);
                        string e2;
                        bool fixOk = WordBridge.FixTableFormat(out e2);
                        report.AppendLine("  附录表#" + i + " 修正表格 → " + (fixOk ? "成功" : "失败") + "：" + Short(e2));
                    }
                }

                // 9) 文档级表格清点
                ReportTableInventory(doc, report);

                // 10) 附录样式段落（GBalritro_附录）：编号显示 + 正文
                report.AppendLine("[stress] === 附录条目与公式 ===");
                int appendixHits = 0;
                // The paragraph count is read once, after all insertions are complete.
                int n = Convert.ToInt32(doc.Paragraphs.Count);
                for (int i = 1; i <= n; i++)
                {
                    string st = WordBridge.GetParagraphStyle(doc, i) ?? "?";
                    // An ordinal substring match counts every style whose name contains this text;
                    // a missing style becomes "?" and never matches.
                    if (st.IndexOf("GBalritro_附录", StringComparison.Ordinal) < 0) continue;
                    appendixHits++;
                    report.AppendLine("  段" + i + " [" + st + "] 编号「"
                        + RenderNumber(doc, i) + "」 " + SafeText(doc, i));
                }
                report.AppendLine("  附录样式段落合计 " + appendixHits);

                // 导出 XML/PDF/DOCX 快照
                DumpOpenXml(doc,
                    Path.Combine(outDir, "lab_stress.xml"), report);
                ExportLabPdf(doc,
                    Path.Combine(outDir, "lab_stress.pdf"), report);
                SaveLabDoc(doc,
                    Path.Combine(outDir, "lab_stress.docx"), report);
            }
            catch (Exception ex)
            {
                // An exception ends the scenario here, so any later steps, including the exports,
                // do not run.
                report.AppendLine("[stress] 异常：" + ex.Message);
            }
            finally
            {
                // Close(false) discards the test document's changes; a failure to close is only
                // logged, so it cannot hide an earlier result.
                try { doc.Close(false); } catch (Exception ex) { Diag.Log("静默忽略 [LabStressAll 关闭文档]：" + ex.Message); }
            }
        }
    }
}
