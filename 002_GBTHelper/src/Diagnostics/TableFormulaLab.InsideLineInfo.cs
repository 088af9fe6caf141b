/*
 * Builds a one-line report of three Word table border widths through late-bound COM calls; each
 * read has its own try so a failure prints "?" for that item and the rest still report.
 */
using System;

namespace GBTHelper.Diagnostics
{
    internal static partial class TableFormulaLab
    {
        /// <summary>返回表格几处边框线宽(wdLineWidth)的诊断文字;读取失败的项显示为"?"。</summary>
        private static string InsideLineInfo(dynamic table)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            try { sb.Append("第1行第1格右边=" + Convert.ToInt32(table.Cell(1, 1).Borders.Item(-4).LineWidth)); }
            catch { sb.Append("第1行第1格右边=?"); }
            // The row count is read inside the same try, so a failure there also prints "?".
            try { int r = Convert.ToInt32(table.Rows.Count); sb.Append(" 末行第1格上边=" + Convert.ToInt32(table.Cell(r, 1).Borders.Item(-1).LineWidth)); }
            catch { sb.Append(" 末行第1格上边=?"); }
            try { sb.Append(" 第2行第1格上边(=表头线,应为8)=" + Convert.ToInt32(table.Cell(2, 1).Borders.Item(-1).LineWidth)); }
            catch { sb.Append(" 第2行第1格上边=?"); }
            return sb.ToString();
        }
    }
}
