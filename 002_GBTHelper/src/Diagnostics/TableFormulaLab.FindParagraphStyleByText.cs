/*
 * Scans paragraphs in order and returns the style of the first whose cleaned text exactly equals
 * the needle, or null.
 */
using System;

namespace GBTHelper.Diagnostics
{
    internal static partial class TableFormulaLab
    {
        private static string FindParagraphStyleByText(dynamic doc, string needle)
        {
            int n = ParaCount(doc);
            for (int i = 1; i <= n; i++)
            {
                // Strips trailing '\r' and '\x07' before whitespace, so "Title\r" matches "Title".
                string t = (string)ParaText(doc, i).TrimEnd('\r', '\x07').Trim();
                // String == is ordinal and case-sensitive.
                if (t == needle)
                {
                    return (string)StyleOf(doc, i);
                }
            }
            // Also reached when the paragraph count is zero.
            return null;
        }
    }
}
