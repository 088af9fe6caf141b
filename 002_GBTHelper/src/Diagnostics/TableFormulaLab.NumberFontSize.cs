/*
 * Reports the font size and name of the parenthesized number at the end of one Word paragraph,
 * such as an equation number, and returns a message string instead of throwing.
 */
using System;
using System.Text.RegularExpressions;

namespace GBTHelper.Diagnostics {
    internal static partial class TableFormulaLab {
        private static string NumberFontSize(dynamic doc, int index) {
            try {
                dynamic paragraph = doc.Paragraphs[index];
                string text = Convert.ToString(paragraph.Range.Text) ?? string.Empty;
                // Matches uppercase letters, digits and dots in parentheses at the end, allowing
                // trailing whitespace such as the paragraph mark.
                Match match = Regex.Match(text, "\\([A-Z0-9.]+\\)\\s*$");
                if (!match.Success) {
                    return "未找到编号";
                }
                int trimmedLength = text.TrimEnd('\r', '\u0007').Length;
                int offset = match.Index;
                // For "公式 (3.1)\r", the match starts at 3 and the trimmed length is 8, so the
                // range spans Start+3 to Start+8.
                dynamic numberRange = paragraph.Range.Document.Range((int)paragraph.Range.Start + offset, (int)paragraph.Range.Start + trimmedLength);
                return "size=" + Convert.ToString(numberRange.Font.Size) + " name=" + Convert.ToString(numberRange.Font.Name);
            }
            catch (Exception ex) {
                return "读取失败:" + ex.Message;
            }
        }
    }
}
