/*
 * Builds a one-line diagnostic description of a Word table cell's font size, font name and text,
 * returning an error note rather than throwing.
 */
using System;
using System.Windows.Forms;
using Microsoft.Office.Interop.Word;
using Microsoft.Office.Tools.Ribbon;

namespace GBTHelper.Diagnostics {
    internal static partial class TableFormulaLab {
        /// <summary>取单元格的字体名和字号标识。</summary>
        private static string CellFont(dynamic table, int row, int col) {
            try {
                dynamic rng = table.Cell(row, col).Range;
                // Trailing carriage returns and bell characters are trimmed before Escape, so the
                // cell-end marker does not show in the text.
                return "size=" + Convert.ToString(rng.Font.Size) + " name=" + Convert.ToString(rng.Font.Name) + " text=" +
                    Escape(rng.Text.TrimEnd('\r', '\u0007'));
            } catch (Exception e) { return "读取失败:" + e.Message; }
        }
    }
}
