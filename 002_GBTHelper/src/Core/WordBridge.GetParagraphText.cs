/*
 * Reads a Word paragraph's text, or a flag about its non-text content, through late-bound COM
 * calls, turning any failure into an empty string or false, and strips line breaks and certain
 * control characters from paragraph text.
 */
using System;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        public static string GetParagraphText(dynamic doc, int paragraphNumber)
        {
            try
            {
                // The paragraph number goes straight to the Paragraphs collection; an out-of-range
                // number or a COM failure lands in the catch and yields an empty string.
                dynamic range = doc.Paragraphs[paragraphNumber].Range;
                return Convert.ToString(range.Text) ?? string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        public static string CleanParagraphText(string text)
        {
            // Null and empty input both return an empty string, so callers can chain this after
            // GetParagraphText without a null check.
            if (string.IsNullOrEmpty(text)) return string.Empty;
            // Removes every CR, LF and control character 7, 5 and 6; for example "Title\r" becomes
            // "Title".
            return text
                .Replace("\r", string.Empty)
                .Replace("\n", string.Empty)
                .Replace(((char)7).ToString(), string.Empty)
                .Replace(((char)7).ToString(), string.Empty)
                .Replace(((char)5).ToString(), string.Empty)
                .Replace(((char)6).ToString(), string.Empty);
        }

        public static bool HasInlineStructures(dynamic doc, int paragraphNumber)
        {
            try
            {
                dynamic range = doc.Paragraphs[paragraphNumber].Range;
                // The range is dynamic, so the overload is bound at run time; any exception from
                // that call or from the cast returns false.
                return (bool)Core.WordBridge.HasNonTextObjects(range);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool HasNonTextObjects(dynamic doc, int paragraphNumber)
        {
            // Forwards to HasInlineStructures with the same arguments, so both methods give the
            // same answer.
            return (bool)Core.WordBridge.HasInlineStructures(doc, paragraphNumber);
        }
    }
}
