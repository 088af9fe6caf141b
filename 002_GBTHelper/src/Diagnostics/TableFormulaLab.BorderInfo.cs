/*
 * Builds a one-line text summary of a table's borders for diagnostics: a labelled bracket for each
 * of six border indexes, then the bottom border of the first cell, with read errors written into
 * the text rather than thrown.
 */
using System;

namespace GBTHelper.Diagnostics
{
    internal static partial class TableFormulaLab
    {
        private static string BorderInfo(dynamic table)
        {
            var sb = new System.Text.StringBuilder();
            try
            {
                dynamic borders = table.Borders;
                // Each index goes to BorderOne with the label it is printed under, and this order
                // sets the order of the output.
                sb.Append("top[").Append(BorderOne(borders, -1)).Append("] ");
                
                sb.Append("left[").Append(BorderOne(borders, -2)).Append("] ");
                
                sb.Append("bottom[").Append(BorderOne(borders, -3)).Append("] ");
                
                sb.Append("right[").Append(BorderOne(borders, -4)).Append("] ");

                sb.Append("insideH[").Append(BorderOne(borders, -5)).Append("] ");
                
                sb.Append("insideV[").Append(BorderOne(borders, -6)).Append("] ");
                // This inner try keeps a failure on cell (1,1) from discarding the six entries
                // already appended.
                try
                {
                    var headingCell = table.Cell(1, 1);
                    // 如果读取不到属性会抛异常，我们捕获它
                    sb.Append("headBottom[").Append(BorderOne(headingCell.Borders, -3)).Append("] ");
                }
                catch(Exception ex)
                {
                    sb.Append("headBottom[读取失败:").Append(ex.Message).Append("] ");
                }
            }
            catch (Exception ex) { sb.Append("读取失败:").Append(ex.Message); }
            // After an outer failure, the result holds whatever was appended before it, followed
            // by the error message.
            return sb.ToString();
        }
    }
}
