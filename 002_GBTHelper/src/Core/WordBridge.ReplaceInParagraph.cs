/*
 * Replaces the first match of a string within one paragraph of a Word document through late-bound
 * COM, returns whether it replaced anything, and logs misses or errors through Diag.
 */
using System;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        /// <summary>
        /// These are Word's wdFindStop and wdReplaceOne values, so the search stays inside the
        /// paragraph range and replaces only the first match.
        /// </summary>
        private const int WdFindStop = 0;
        private const int WdReplaceOne = 1;

        /// <summary>
        /// 把第 <paramref name="paragraphNumber"/> 段（1-based，Python 风格）中首个
        /// <paramref name="oldText"/> 替换为 <paramref name="newText"/>。
        /// 使用 COM Range.Find/Execute(Replace) 实现。
        /// </summary>
        public static bool ReplaceInParagraph(dynamic doc, int paragraphNumber,
                                              string oldText, string newText,
                                              bool quiet = false)
        {
            // An empty search string returns false without logging.
            if (string.IsNullOrEmpty(oldText)) return false;
            try
            {
                // Paragraphs 集合是 1-based，直接传即可
                dynamic range = doc.Paragraphs[paragraphNumber].Range;

                dynamic find = range.Find;
                find.ClearFormatting();
                find.Replacement.ClearFormatting();
                find.Text = oldText;
                find.Replacement.Text = newText ?? string.Empty;
                find.Forward = true;
                find.Wrap = WdFindStop;
                find.MatchCase = true;
                find.MatchWholeWord = false;
                find.MatchWildcards = false;
                object missing = Type.Missing;
                // The positional arguments repeat the settings above: match case, no whole-word or
                // wildcard matching, search forward, stop at the range end. A null newText becomes
                // empty, so the match is deleted.
                bool ok = (bool)find.Execute(
                    oldText, true, false, false, false, false, true,
                    WdFindStop, false, newText ?? string.Empty,
                    WdReplaceOne, missing, missing, missing, missing);
                if (!ok && !quiet)
                {
                    Diag.Log($"WordBridge：第 {paragraphNumber} 段内未找到“{oldText}”");
                }
                return ok;
            }
            catch (Exception ex)
            {
                // Errors such as an out-of-range paragraph number are logged even when quiet is
                // set, because quiet only silences the not-found message.
                Diag.Log($"WordBridge：段内替换“{oldText}”失败：{ex.Message}");
                return false;
            }
        }
    }
}
