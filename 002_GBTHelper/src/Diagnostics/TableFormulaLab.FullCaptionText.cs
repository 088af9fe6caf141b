/*
 * Reads caption text, list labels and style names from Word paragraphs through late-bound calls,
 * returning an empty string whenever a call throws, and extracts a caption number from text.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace GBTHelper.Diagnostics
{
    internal static partial class TableFormulaLab
    {
        /// <summary>
        /// The list label comes before the paragraph text, which loses its trailing paragraph mark
        /// and cell marker (char 7).
        /// </summary>
        private static string FullCaptionText(dynamic doc, int index)
        { try { string li = ListString(doc, index); string t = (string)ParaText(doc, index).TrimEnd('\r', (char)7).Trim(); return string.IsNullOrEmpty(li) ? t : (li + " " + t).Trim(); } catch { return string.Empty; } }

        private static string ListString(dynamic doc, int index)
        { try { return Convert.ToString(doc.Paragraphs[index].Range.ListFormat.ListString) ?? string.Empty; } catch { return string.Empty; } }

        private static int NumberOf(string text)
        {
            if (string.IsNullOrEmpty(text)) return -1;
            // Only the first digit run counts, so "Table 12-3" yields 12; text without digits
            // yields -1.
            Match m = Regex.Match(text, @"(\d+)");
            if (!m.Success) return -1;
            return Convert.ToInt32(m.Groups[1].Value);
        }
        private static string StyleOf(dynamic doc, int index)
        { try { return Convert.ToString(doc.Paragraphs[index].Range.Style.NameLocal) ?? string.Empty; } catch { return string.Empty; } }
    }
}
