/*
 * Copies a table's cell text and merge flags, read through late-bound calls, into a zero-based
 * TableCells snapshot. A null table, unreadable or non-positive dimensions, or either dimension
 * above MaxDim returns a TableCells whose arrays are never allocated. A cell that fails to read
 * gets null text and a false merge flag and is counted. The count is logged once at the end
 * instead of the error being passed to the caller.
 */
using System;

namespace GBTHelper.Core
{
    /// <summary>
    /// 本轮只读快照：抓取本轮规则判定所需的文档信息（表格单元格等）。
    /// 表格读取失败（合并单元格抛错、COM 异常）时按「读不到」返回，
    /// 调用方规则必须按判非通过/跳过处理，严禁抛给宿主。
    /// </summary>
    internal sealed partial class DocSnapshot
    {
        /// <summary>
        /// 单条快照硬上限（行数或列数）。超过时跳过单元格采集。
        /// </summary>
        private const int MaxDim = 40;

        internal static TableCells CaptureTableCells(object tableObj)
        {
            TableCells cells = new TableCells();
            if (tableObj == null) return cells;
            dynamic t = tableObj;
            int rows;
            int cols;
            try
            {
                rows = Convert.ToInt32(t.Rows.Count);
                cols = Convert.ToInt32(t.Columns.Count);
            }
            catch (Exception ex)
            {
                Diag.Log("DocSnapshot：读取表格行列数失败：" + ex.Message);
                return cells;
            }
            if (rows <= 0 || cols <= 0) return cells;
            // Either dimension alone triggers the skip: a 41×3 table is skipped, while a 40×40
            // table is captured as 1600 cells.
            if (rows > MaxDim || cols > MaxDim)
            {
                Diag.Log("DocSnapshot：表格 " + rows + "×" + cols + " 超过 " + MaxDim + "×" + MaxDim + "，跳过单元格采集（规则按读不到处理）");
                return cells;
            }

            cells.Rows = rows;
            cells.Columns = cols;
            cells.Texts = new string[rows, cols];
            cells.Merged = new bool[rows, cols];
            int readFails = 0;
            // Cell indices start at 1 but the arrays start at 0, so cell (1,1) is stored at [0,0].
            for (int r = 1; r <= rows; r++)
            {
                for (int c = 1; c <= cols; c++)
                {
                    try
                    {
                        dynamic cell = t.Cell(r, c);
                        // A null from ToString becomes an empty string before cleaning. Readable
                        // cells therefore always hold a non-null string, and null is reserved for
                        // unreadable cells.
                        cells.Texts[r - 1, c - 1] = CleanText(Convert.ToString(cell.Range.Text) ?? string.Empty).Trim();
                        try
                        {
                            cells.Merged[r - 1, c - 1] = Convert.ToBoolean(cell.MergeCells);
                        }
                        catch
                        {
                            // MergeCells 不可用时按未合并处理。
                            cells.Merged[r - 1, c - 1] = false;
                        }
                    }
                    catch (Exception)
                    {
                        // 合并单元格里的「被转移格」Cell(r,c) 直接抛 COM 异常——按读不到处理。
                        cells.Texts[r - 1, c - 1] = null;
                        cells.Merged[r - 1, c - 1] = false;
                        readFails++;
                    }
                }
            }
            if (readFails > 0)
            {
                // 汇总一行，不按格落日志。
                Diag.Log("DocSnapshot：表格 " + rows + "×" + cols + " 有 " + readFails + " 个格子读不到（合并单元格），判定时按跳过处理。");
            }
            // Callers must treat a null entry in Texts as unreadable, not as an empty cell.
            return cells;
        }
    }
}
