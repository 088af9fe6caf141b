/*
 * Appends a table inventory section to a diagnostic report by walking the document's tables
 * through late-bound dynamic calls. Each table gets one line with its row and column counts, its
 * first-row header flag, and the text, style and number of the paragraph just above it. Errors are
 * caught per table and per detail, so one unreadable table does not end the section.
 */
using System;
using System.Text;
using GBTHelper.Core;

namespace GBTHelper.Diagnostics
{
    internal static partial class InteractionLab
    {
        /// <summary>表格清单：逐表列出行列数、表头重复标记，以及表上方表题的文本、样式与编号。</summary>
        private static void ReportTableInventory(dynamic doc, StringBuilder report)
        {
            report.AppendLine("[stress] === 表格清单 ===");
            int tableCount = 0;
            try
            {
                tableCount = Convert.ToInt32(doc.Tables.Count);
            }
            catch (Exception ex)
            {
                // If the count cannot be read, the section holds only its heading and this error
                // line.
                report.AppendLine("  取表格数失败：" + ex.Message);
                return;
            }

            // Tables are indexed from 1 through Count.
            for (int ti = 1; ti <= tableCount; ti++)
            {
                try
                {
                    dynamic table = doc.Tables[ti];
                    int rows = Convert.ToInt32(table.Rows.Count);
                    int cols = Convert.ToInt32(table.Columns.Count);

                    bool headingRepeat = false;
                    try
                    {
                        // Only the first row is checked, and any nonzero value counts as
                        // repeating.
                        headingRepeat = Convert.ToInt32(table.Rows[1].HeadingFormat) != 0;
                    }
                    catch (Exception ex)
                    {
                        // On failure headingRepeat stays false, so the report shows "unreadable"
                        // the same as "off".
                        Diag.Log("静默忽略 [ReportTableInventory 表头标记]：" + ex.Message);
                    }

                    // "?" marks fields not read; if a later lookup throws, fields already read are
                    // kept and the rest stay "?".
                    string caption = "?", style = "?", number = "?";
                    try
                    {
                        // 表格起点之前的段落数 = 紧邻表格上方那一段（表题）的序号
                        int paraIndex = Convert.ToInt32(doc.Range(0, table.Range.Start).Paragraphs.Count);
                        caption = SafeText(doc, paraIndex);
                        style = WordBridge.GetParagraphStyle(doc, paraIndex) ?? "?";
                        number = RenderNumber(doc, paraIndex).Trim();
                    }
                    catch (Exception ex)
                    {
                        Diag.Log("静默忽略 [ReportTableInventory 表题]：" + ex.Message);
                    }

                    report.AppendLine("  表" + ti.ToString() + "：" + rows.ToString() + "行×" + cols.ToString() + "列 表头重复=" + headingRepeat.ToString() + " 表题「" + caption + "」样式「" + style + "」编号「" + number + "」");
                }
                catch (Exception ex)
                {
                    // The table's line becomes this error, and the loop goes on to the next table.
                    report.AppendLine("  表" + ti.ToString() + "：测量失败 —— " + ex.Message);
                }
            }
        }
    }
}
