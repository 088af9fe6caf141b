/*
 * Builds the caption text for a continued table in a Word document reached through late-bound COM,
 * and finds the table that comes before a given position. BuildContinuationText first reuses the
 * table's own caption when it normalizes to one that carries a number. Otherwise it scans every
 * paragraph before the table, tracking the latest appendix letter and counting numbered captions
 * that are not continuations, and formats "表 N（续）" or "表 X.N（续）".
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        private static string BuildContinuationText(dynamic doc, dynamic table)
        {
            int tableRow;
            string existingCaption;
            string unusedCn;
            bool unusedHasUnnamed;
            // Only the caption text is used here; the other out values are ignored.
            if (TryGetTableCaption(doc, (object)table, out tableRow, out existingCaption, out unusedCn, out unusedHasUnnamed))
            {
                string n;
                string scn;
                string normalizedExisting = NormalizeTableCaption(existingCaption, true, out n, out scn);
                // The existing caption is reused only when normalization yields both text and a
                // caption number.
                if (!string.IsNullOrEmpty(normalizedExisting) && !string.IsNullOrEmpty(n))
                {
                    return normalizedExisting;
                }
            }
            try
            {
                // The range runs from the document start to the table start, so paragraphs 1 to
                // pCount are exactly those before the table.
                int pCount = (int)doc.Range(0, table.Range.Start).Paragraphs.Count;
                string appendixCode = null;
                int appendixBodyStart = 0;
                int countedTableCaptions = 0;
                for (int pi = 1; pi <= pCount; pi++)
                {
                    string pText = GetParagraphDisplayText(doc, pi);
                    if (pText.Length == 0)
                        continue;
                    string styleName = GetParagraphStyleName(doc, pi) ?? string.Empty;
                    if (styleName == "GBalritro_附录标识")
                    {
                        Match appendixMatch = Regex.Match(pText, @"附录\s*([A-Za-z])");
                        if (appendixMatch.Success)
                        {
                            appendixCode = appendixMatch.Groups[1].Value.ToUpperInvariant();
                            // A later marker overwrites an earlier one, so the last appendix
                            // before the table wins; for example, "附录 b" gives code "B".
                            appendixBodyStart = pi;
                        }
                    }
                    else if (styleName.StartsWith("GBalritro_附录", StringComparison.Ordinal)
                        && styleName.IndexOf("表", StringComparison.Ordinal) < 0
                        && styleName.IndexOf("图", StringComparison.Ordinal) < 0)
                    {
                        // Other appendix styles, excluding table and figure captions, set the
                        // counting start only while no appendix letter has been found.
                        if (appendixCode == null)
                            appendixBodyStart = pi;
                    }
                    if (Patterns.TableCaptionNumber.IsMatch(pText) && !IsContinuationCaption(pText))
                        countedTableCaptions++;
                }
                if (appendixBodyStart > 0 && !string.IsNullOrEmpty(appendixCode))
                {
                    int appendixTableIndex = 0;
                    // Counting restarts at the appendix marker paragraph, so two numbered captions
                    // after it give "表 B.2（续）".
                    for (int pi = appendixBodyStart; pi <= pCount; pi++)
                    {
                        string pText = GetParagraphDisplayText(doc, pi);
                        if (Patterns.TableCaptionNumber.IsMatch(pText) && !IsContinuationCaption(pText))
                            appendixTableIndex++;
                    }
                    // Math.Max keeps the number at 1 or more when no caption was counted.
                    return "表 " + appendixCode + "." + Math.Max(1, appendixTableIndex).ToString() + "（续）";
                }
                return "表 " + Math.Max(1, countedTableCaptions).ToString() + "（续）";
            }
            catch { }
            // Any COM or parsing failure falls through to this default.
            return "表 1（续）";
        }

        private static object FindPreviousTable(dynamic doc, int beforePosition)
        {
            object found = null;
            try
            {
                int totalTables = (int)doc.Tables.Count;
                for (int ti = 1; ti <= totalTables; ti++)
                {
                    dynamic t = doc.Tables[ti];
                    // The loop stops at the first table starting at or past beforePosition, so
                    // found holds the last table seen before that point.
                    if (((int)t.Range.Start) >= beforePosition)
                        break;
                    found = t;
                }
            }
            catch (Exception ex) { Diag.Log("静默忽略 [WordBridge.cs:2159 取不到就返回 null]：" + ex.Message); }
            // This is null when no table precedes the position, or the last table reached before
            // an exception.
            return found;
        }
    }
}
