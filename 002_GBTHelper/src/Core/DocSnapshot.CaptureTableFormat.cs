/*
 * Reads border line widths and header and body fonts from a late-bound table object into a
 * TableFormat. Each group of reads sits in its own try, so a failed group leaves its fields at
 * their TableFormat defaults while later groups still run. The row count decides which cell groups
 * are attempted. Failures are only counted, then logged once per table.
 */
using System;

namespace GBTHelper.Core
{
    /// <summary>
    /// 体检时采集「表格格式」的安全入口。
    ///
    /// 每项属性读取各自兜住：读不到的只计数，最后记一行日志。
    /// 不会因为其中一项读不到，就放过整份体检。
    /// </summary>
    internal sealed partial class DocSnapshot
    {
        /// <summary>
        /// 采集一张表的表格格式，顺带把本次读不到的项数记进日志。
        /// </summary>
        internal static TableFormat CaptureTableFormat(object tableObj)
        {
            TableFormat format = new TableFormat();
            // A null table returns a default format and writes no log line.
            if (tableObj == null) return format;

            dynamic table = tableObj;
            // Counts failed groups, not single properties: if the header font name throws after
            // both header widths were set, those widths stay and failed rises by one.
            int failed = 0;
            try
            {
                try
                {
                    // 边框序号：-1 上边框，-2 左边框
                    format.OuterTopWidth = Convert.ToInt32(table.Borders.Item(-1).LineWidth);
                    format.OuterLeftWidth = Convert.ToInt32(table.Borders.Item(-2).LineWidth);
                }
                catch (Exception) { failed++; }

                // If the count read throws, rows stays 0 and both cell groups are skipped.
                int rows = 0;
                try { rows = Convert.ToInt32(table.Rows.Count); } catch (Exception) { failed++; }
                if (rows >= 1)
                {
                    try
                    {
                        dynamic headCell = table.Cell(1, 1);
                        // 边框序号：-3 下边框，-4 右边框
                        format.HeadBottomWidth = Convert.ToInt32(headCell.Borders.Item(-3).LineWidth);
                        format.InsideVerticalWidth = Convert.ToInt32(headCell.Borders.Item(-4).LineWidth);
                        format.HeaderFontSize = Convert.ToSingle(headCell.Range.Font.Size);
                        format.HeaderFontName = Convert.ToString(headCell.Range.Font.Name) ?? string.Empty;
                    }
                    catch (Exception) { failed++; }
                }
                // A one-row table has only a header, so body fields stay at their defaults.
                if (rows >= 2)
                {
                    try
                    {
                        // 正文取最后一行的首格
                        dynamic bodyCell = table.Cell(rows, 1);
                        format.BodyFontSize = Convert.ToSingle(bodyCell.Range.Font.Size);
                        format.BodyFontName = Convert.ToString(bodyCell.Range.Font.Name) ?? string.Empty;
                        // With exactly two rows, the last row's top border is the line under the
                        // header, which HeadBottomWidth already reads.
                        if (rows >= 3)
                        {
                            format.InsideHorizontalWidth =
                                Convert.ToInt32(bodyCell.Borders.Item(-1).LineWidth);
                        }
                    }
                    catch (Exception) { failed++; }
                }
            }
            catch (Exception ex)
            {
                Diag.Log("DocSnapshot：采集表格格式失败：" + ex.Message);
            }

            // One summary line per table, whatever the number of failed groups.
            if (failed > 0)
            {
                Diag.Log("DocSnapshot：表格格式有 " + failed
                         + " 项读不到（多为锁定文档里的封面表），判定时按跳过处理。");
            }
            return format;
        }
    }
}
