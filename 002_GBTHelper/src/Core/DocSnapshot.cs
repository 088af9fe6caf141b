/*
 * Checks text for trimmable whitespace at either end and maps numeric paragraph alignment codes to
 * names.
 */
using System;

namespace GBTHelper.Core
{
    internal sealed partial class DocSnapshot
    {
        public int TotalParagraphs;

        public static bool HasEdgeWhitespace(string text) {
            if (string.IsNullOrEmpty(text)) return false;
            // Only the first and last characters are checked, so " a" returns true and "a b"
            // returns false.
            return IsTrimmableEdge(text[0]) || IsTrimmableEdge(text[text.Length - 1]);
        }

        public static bool IsTrimmableEdge(char c) {
            return char.IsWhiteSpace(c) && c != '\u000B';
        }

        private static string MapAlignment(int value) {
            // WdParagraphAlignment
            switch (value) {
                case 1: return "center";
                case 2: return "right";
                case 3: return "justify";
                case 4: return "distribute";
                case 5: return "justifyLow";
                case 7: return "thaiDistribute";
                case 8: return "justifyMed";
                case 9: return "justifyHigh";
                // Zero and any unlisted code map to "left".
                default: return "left";
            }
        }
    }
}
