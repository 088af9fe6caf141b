using System;

namespace GBTHelper.Core {
    internal static partial class WordBridge {
        /// <summary>
        /// Returns the paragraph text, prefixed with its list number or bullet
        /// (Range.ListFormat.ListString) when one is present and the text is not
        /// a table caption number.
        /// </summary>
        private static string GetParagraphDisplayText( dynamic doc, int paragraphNumber ) {
            string text = CleanParagraphText( GetParagraphText( doc, paragraphNumber ) ).Trim();
            var listPrefix = string.Empty;
            try {
                // Any failure reading list formatting through the dynamic binder leaves the prefix
                // empty.
                listPrefix = Convert.ToString( doc.Paragraphs[paragraphNumber].Range.ListFormat.ListString ) ?? string.Empty;
                // Trim strips whitespace, including the ideographic space, from both ends; the
                // TrimEnd then drops any trailing full-width or ASCII space left on the list
                // string.
                listPrefix = listPrefix.Trim().TrimEnd( '　', ' ' );
            }
            catch { listPrefix = string.Empty; }
            // Caption numbers keep their own numbering, so prefixing the list string would show it
            // twice.
            if( listPrefix.Length > 0 && !Patterns.TableCaptionNumber.IsMatch( text ) )
                text = listPrefix + " " + text;
            return text.Trim();
        }

        /// <summary>
        /// Returns the style name of the paragraph's range, or an empty string
        /// when it cannot be read.
        /// </summary>
        internal static string GetParagraphStyleName( dynamic doc, int paragraphNumber ) {
            try {
                // Style-read failures return empty text.
                return ParagraphStyleName( doc.Paragraphs[paragraphNumber].Range ) ?? string.Empty;
            }
            catch { return string.Empty; }
        }
    }
}
