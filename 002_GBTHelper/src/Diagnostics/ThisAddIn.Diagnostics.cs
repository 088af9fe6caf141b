/*
 * Finds paragraphs in a Word document by their 1-based index, either where the selection sits or
 * at the first paragraph containing some text; both helpers return -1 on failure.
 */
using System;
using System.Linq;
using Word = Microsoft.Office.Interop.Word;

namespace GBTHelper.Diagnostics
{
    internal static partial class InteractionLab
    {
        private static int CurrentParagraphIndex(dynamic app, dynamic doc)
        {
            try
            {
                dynamic paragraph = app.Selection.Paragraphs[1];
                // Counts the paragraphs in the range from the document start to this paragraph's
                // start, then adds one.
                return Convert.ToInt32(doc.Range(0, Convert.ToInt32(paragraph.Range.Start)).Paragraphs.Count) + 1;
            }
            catch
            {
                // Any failure returns -1 without logging.
                return -1;
            }
        }

        private static int FindParagraphByText(dynamic doc, string text)
        {
            try
            {
                int count = Convert.ToInt32(doc.Paragraphs.Count);
                for (int i = 1; i <= count; i++)
                {
                    // The match is ordinal and case-sensitive, and the first match wins.
                    if (Convert.ToString(doc.Paragraphs[i].Range.Text ?? string.Empty).IndexOf(text, StringComparison.Ordinal) >= 0)
                    {
                        return i;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged, then fall through to -1.
                Diag.Log("静默忽略 [InteractionLab.cs FindParagraphByText]：" + ex.Message);
            }

            return -1;
        }
    }
}
