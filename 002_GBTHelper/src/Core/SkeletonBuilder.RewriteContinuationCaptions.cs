/*
 * Rewrites continuation captions from the numbering of the table before each one: paragraphs are
 * scanned from last to first, each one in the continuation style gets text built from its
 * preceding table, and it is rewritten only when that text differs.
 */
using System.Windows.Forms;
using Word = Microsoft.Office.Interop.Word;

namespace GBTHelper.Core
{
    internal static partial class SkeletonBuilder
    {
        private static void RewriteContinuationCaptions(dynamic doc)
        {
            try
            {
                int last = (int)doc.Paragraphs.Count;
                for (int i = last; i >= 1; i--)
                {
                    string sn = WordBridge.GetParagraphStyle(doc, i) ?? string.Empty;
                    // Style names must match exactly, by ordinal comparison.
                    if (!string.Equals(sn, "GBalritro_表格续", System.StringComparison.Ordinal)) continue;

                    // The search starts at this paragraph's start, so it finds the table above the
                    // caption.
                    var srcTable = WordBridge.FindPreviousTableForInternalUse(doc, ParagraphStart(doc, i));
                    if (srcTable == null) continue;

                    string newText = WordBridge.BuildContinuationTextForTest(doc, srcTable);
                    if (string.IsNullOrEmpty(newText)) continue;
                    // The current text is cleaned and trimmed before comparing, so captions that
                    // already match are neither rewritten nor logged.
                    if (!string.Equals(WordBridge.CleanParagraphText(WordBridge.GetParagraphText(doc, i)).Trim(), newText, System.StringComparison.Ordinal))
                    {
                        WordBridge.SetParagraphText(doc, i, newText);
                        Diag.Log($"SkeletonBuilder：续表题已按新编号重写 →「{newText}」");
                    }
                }
            }
            catch (System.Exception ex)
            {
                // One exception ends the whole pass, and captions rewritten before it stay
                // changed.
                Diag.Log($"SkeletonBuilder：重写续表题失败：{ex.Message}");
            }
        }
    }
}
