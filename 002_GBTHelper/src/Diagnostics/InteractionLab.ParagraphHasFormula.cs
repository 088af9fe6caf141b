/*
 * Counts Word equation objects in a paragraph through late-bound calls, turning any error into a
 * fallback value.
 */
using System;
using System.Linq;
using Word = Microsoft.Office.Interop.Word;
using Microsoft.Office.Tools.Ribbon;

namespace GBTHelper.Diagnostics {
    internal static partial class InteractionLab {
        private static bool ParagraphHasFormula(dynamic doc, int paragraphNumber) {
            // Any exception, such as a bad paragraph index, yields false.
            try { return Convert.ToInt32(doc.Paragraphs[paragraphNumber].Range.OMaths.Count) > 0; }
            catch { return false; }
        }

        private static int OmCountInParagraph(dynamic doc, int start) {
            try {
                // Counts the paragraphs from the document start up to start, then adds one: two
                // paragraphs gives index 3.
                int paraNo = Convert.ToInt32(doc.Range(0, start).Paragraphs.Count) + 1;
                // Any failure along the way returns -1 instead of a count.
                return (int)Convert.ToInt32(doc.Paragraphs[paraNo].Range.OMaths.Count);
            } catch { return -1; }
        }
    }
}
