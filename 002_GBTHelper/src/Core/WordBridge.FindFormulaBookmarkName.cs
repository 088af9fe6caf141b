/*
 * Finds the formula bookmark lying inside a given Word paragraph by comparing character positions,
 * and separately checks whether a bookmark name fits a fixed naming pattern. The search walks
 * every document bookmark through late-bound COM calls and logs errors instead of throwing.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        // 根据公式段落号定位所在的公式书签，按位置查找。
        private static string FindFormulaBookmarkName(dynamic doc, int paragraphNumber)
        {
            string best = null;
            // Starting at -1 lets the first qualifying bookmark, whose start is zero or more, pass
            // the s > bestStart test.
            int bestStart = -1;
            try
            {
                dynamic paraRange = doc.Paragraphs[paragraphNumber].Range;
                int pStart = Convert.ToInt32(paraRange.Start);
                int pEnd = Convert.ToInt32(paraRange.End);
                dynamic bookmarks = doc.Bookmarks;
                int bmCount = Convert.ToInt32(bookmarks.Count);
                // Word collections are 1-based, so the index runs from 1 to Count inclusive.
                for (int i = 1; i <= bmCount; i++)
                {
                    // A bookmark that fails to read is logged and skipped, so one bad item does
                    // not end the scan.
                    try
                    {
                        dynamic bm = bookmarks[i];
                        string name = Convert.ToString(bm.Name) ?? string.Empty;
                        if (!name.StartsWith(FormulaBookmarkPrefix, StringComparison.Ordinal))
                        {
                            continue;
                        }
                        dynamic bmRange = bm.Range;
                        int s = Convert.ToInt32(bmRange.Start);
                        int e = Convert.ToInt32(bmRange.End);
                        // The bookmark must lie wholly inside the paragraph, be non-empty, and
                        // start later than the current best. For a paragraph spanning 100–150 with
                        // bookmarks at 105–120 and 130–140, the second wins. On equal starts the
                        // earlier-listed one stays.
                        if (s >= pStart && e <= pEnd && e > s && s > bestStart)
                        {
                            best = name;
                            bestStart = s;
                        }
                    }
                    catch (Exception ex) { Diag.Log("WordBridge：枚举公式书签时跳过一项：" + ex.Message); }
                }
            }
            catch (Exception ex) { Diag.Log("WordBridge：查找公式编号书签失败：" + ex.Message); }
            // This is null when no bookmark qualifies or the paragraph lookup throws.
            return best;
        }

        private static bool IsUsableFormulaBookmarkName(string name)
        {
            // A usable name is non-empty, at most 40 characters, starts with the literal prefix
            // and contains only ASCII letters, digits and underscores.
            return !string.IsNullOrEmpty(name)
                && name.Length <= 40
                && name.StartsWith("GBFormulaRef_", StringComparison.Ordinal)
                && System.Text.RegularExpressions.Regex.IsMatch(name, "^[A-Za-z0-9_]+$");
        }
    }
}
