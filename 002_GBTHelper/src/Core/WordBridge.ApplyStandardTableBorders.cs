/*
 * Applies a fixed border scheme to a Word table through late-bound COM calls. It sets the outer
 * table edges first, then the top, left and right edges of each cell, then the inner lines, then
 * the bottom edges of the first and last rows, and finally the table bottom again. Cells are
 * visited by 1-based index over Range.Cells rather than by row and column, so rows with merged or
 * uneven cells are still covered cell by cell. The result is reported by appending a label to done
 * or skipped; failures on single cells are only logged.
 */
using System;
using System.Collections.Generic;


namespace GBTHelper.Core
{
    /// <summary>
    /// COM 接口方法（C#）
    /// </summary>
    internal static partial class WordBridge
    {
        /// <summary>
        /// 为表格添加标准框线：外框线、表头下方线使用 1 磅粗实线，表内横竖线使用 0.5 磅细实线。
        /// </summary>
        // ═══ 表格框线规范 ═══════════════════════════════════════════
        //  A. 表格外框 4 条（上 -1 / 左 -2 / 下 -3 / 右 -4）：粗线
        //  B. 每个单元格的上、左、右边：粗线
        //  C. 表格与单元格的内部横线（-5）、内部竖线（-6）：细线
        //  D. 第 1 行单元格下边（表头下方线）与末行单元格下边：粗线
        //  E. 最后再次设置表格下边框为粗线
        // ══════════════════════════════════════════════════════════
        private static void ApplyStandardTableBorders(object table, List<string> done, List<string> skipped)
        {
            try
            {
                // With dynamic, members are resolved at run time, so a missing member or failed
                // COM call at table level throws into the outer catch and the whole step is
                // recorded as skipped.
                dynamic br = table;
                int cellCount = (int)br.Range.Cells.Count;

                // ① 外框 4 条
                SetBorder(br.Borders, -1, true);
                SetBorder(br.Borders, -3, true);
                SetBorder(br.Borders, -2, true);
                SetBorder(br.Borders, -4, true);

                // ② 逐个单元格：上、左、右边
                for (int c = 1; c <= cellCount; c++)
                {
                    try
                    {
                        // Each cell has its own try, so one failing cell is logged and the loop
                        // moves on to the next.
                        dynamic cell = br.Range.Cells[c];
                        SetBorder(cell.Borders, -1, true);
                        SetBorder(cell.Borders, -2, true);
                        SetBorder(cell.Borders, -4, true);
                    }
                    catch (Exception ex) { Diag.Log("静默忽略 [WordBridge.cs:2764 未注明原因]：" + ex.Message); }
                }

                // ③ 内部横线与竖线：细线
                SetBorder(br.Borders, -5, false);
                // The table-level inner lines are set first; the next loop sets the same -5 and -6
                // borders again on each cell.
                SetBorder(br.Borders, -6, false);

                for (int i = 1; i <= cellCount; i++)
                {
                    try
                    {
                        dynamic cell = br.Range.Cells[i];
                        SetBorder(cell.Borders, -5, false);
                        SetBorder(cell.Borders, -6, false);
                    }
                    catch (Exception ex) { Diag.Log("静默忽略 [WordBridge.cs:2782 未注明原因]：" + ex.Message); }
                }

                // ④ 求末行行号
                int lastRow = 0;
                // lastRow is the largest RowIndex over all cells, so cells in rows 1, 1, 2, 3, 3
                // give 3. If every read fails it stays 0, and no cell matches it below.
                for (int p = 1; p <= cellCount; p++)
                {
                    try
                    {
                        lastRow = Math.Max(lastRow, (int)br.Range.Cells[p].RowIndex);
                    }
                    catch (Exception ex) { Diag.Log("静默忽略 [WordBridge.cs:2794 未注明原因]：" + ex.Message); }
                }

                // ⑤ 表头下方线与末行下边线：粗线
                for (int s = 1; s <= cellCount; s++)
                {
                    try
                    {
                        dynamic cell = br.Range.Cells[s];
                        int rowNum = (int)cell.RowIndex;
                        // The two checks are separate, so in a one-row table the same cell gets
                        // its bottom border set twice.
                        if (rowNum == 1)
                        {
                            SetBorder(cell.Borders, -3, true);
                        }
                        if (rowNum == lastRow)
                        {
                            SetBorder(cell.Borders, -3, true);
                        }
                    }
                    catch (Exception ex) { Diag.Log("静默忽略 [WordBridge.cs:2812 未注明原因]：" + ex.Message); }
                }

                // ⑥ 表格下边框（兜底）
                SetBorder(br.Borders, -3, true);

                // This is reached even when some per-cell steps failed, since those failures were
                // only logged.
                done.Add("表格框线（外框线与表头线 1 磅粗实线，表内横竖线 0.5 磅细实线）");
            }
            catch (Exception ex)
            {
                // Only a failure outside the per-cell try blocks, such as reading the cell count
                // or a table-level border, lands here.
                skipped.Add("表格框线");
                Diag.Log("WordBridge：表格框线设置失败：" + ex.Message);
            }
        }
    }
}
