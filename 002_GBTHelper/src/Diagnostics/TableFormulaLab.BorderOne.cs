/*
 * Reads and tests table border settings through late-bound dynamic calls. BorderOne turns one
 * edge's style and width into text, and HasLine parses that kind of text back for a given key. The
 * two Inside checks test whether one sampled cell border has a width of 4. Failures in the dynamic
 * calls give "n/a" or false instead of an exception.
 */
namespace GBTHelper.Diagnostics
{
    using System;
    using System.Text.RegularExpressions;

    internal static partial class TableFormulaLab
    {
        private static string BorderOne(dynamic borders, int edge)
        {
            try
            {
                dynamic border = borders.Item(edge);
                int style = Convert.ToInt32(border.LineStyle);
                int size = Convert.ToInt32(border.LineWidth);
                return "style=" + style + " sz=" + size;
            }
            catch
            {
                return "n/a";
            }
        }

        private static bool HasLine(string info, string key, bool solid)
        {
            // Finds the first entry shaped like key[style=N sz=M], that is, BorderOne's text in
            // brackets after the key; the key is escaped so it matches literally.
            var match = Regex.Match(info, Regex.Escape(key) + @"\[style=(\d+) sz=(\d+)\]");
            if (!match.Success)
            {
                return false;
            }

            int style = Convert.ToInt32(match.Groups[1].Value);
            if (!solid)
            {
                // When solid is false, only style 0 counts, so "top[style=0 sz=4]" gives true.
                return style == 0;
            }

            // Solid means style 1 or any style of 5 or more; the captured width is not checked.
            return style == 1 || style >= 5;
        }

        private static bool InsideVerticalIsThin(dynamic table)
        {
            try
            {
                // Only cell (1,1) is sampled, so the result stands for the whole table.
                dynamic cell = table.Cell(1, 1);
                dynamic borders = cell.Borders.Item(-4);
                return Convert.ToInt32(borders.LineWidth) == 4;
            }
            catch
            {
                return false;
            }
        }

        private static bool InsideHorizontalIsThin(dynamic table)
        {
            try
            {
                int rows = Convert.ToInt32(table.Rows.Count);
                // A table with fewer than 3 rows passes without any border being read.
                if (rows < 3)
                {
                    return true;
                }

                // Samples the first cell of the last row.
                dynamic cell = table.Cell(rows, 1);
                dynamic borders = cell.Borders.Item(-1);
                return Convert.ToInt32(borders.LineWidth) == 4;
            }
            catch
            {
                return false;
            }
        }
    }
}
