/*
 * Removes a leading list symbol from a Word paragraph and converts halfwidth punctuation to
 * fullwidth, working through a dynamic document object. Each fix finds its paragraph with
 * ResolveNumber using a predicate that re-checks the issue. It refuses paragraphs with inline
 * structures, snapshots the paragraph, edits it, and reports the change through Touched.
 * ConvertHalfwidth serves both as that predicate and as the converter.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using GBTHelper.Core;

namespace GBTHelper.Rules
{
    internal static partial class FixEngine
    {
        /// <summary>列项符号必须从段首第一个非空白字符起。</summary>
        private static FixOutcome StripListSymbol(object doc, Issue issue)
        {
            // The payload carries the symbol to strip; any other payload type fails the fix.
            var payload = issue.Payload as CheckEngine.SymbolPayload;
            if (payload == null) return FixOutcome.Fail("缺少修复上下文。");
            var symbol = payload.Symbol;

            // A negative number means no paragraph's trimmed text starts with the symbol under
            // ordinal comparison.
            var number = ResolveNumber(doc, issue, t => t.TrimStart().StartsWith(symbol, StringComparison.Ordinal));
            if (number < 0) return FixOutcome.Fail("未找到以该符号开头的段落。（段落号已对不上，请重新体检后再处理）");

            // 修复只信“整段取出的文本”：这一段带着域/超链接/内容控件，范围内的可见字符
            // 不在 doc.Content 里，按偏移切等于没切。规则照旧用 CleanParagraphText，
            // 所以体检说找得到，这里也得真能动手改——碰不准就不动，和改写降级同一个原则。
            var rawText = (string)WordBridge.GetParagraphText((dynamic)doc, number);
            var paragraphText = WordBridge.CleanParagraphText(rawText);
            // lead counts the leading whitespace in the cleaned text, so the symbol is re-verified
            // right after it.
            var lead = 0;
            while (lead < paragraphText.Length && char.IsWhiteSpace(paragraphText[lead])) lead++;
            if (lead >= paragraphText.Length || !paragraphText.Substring(lead).StartsWith(symbol, StringComparison.Ordinal))
                return FixOutcome.Fail("未找到以该符号开头的段落。");

            // cut spans the leading whitespace, the symbol and the whitespace after it; for "  •
            // a" with symbol "•" the count is 2, then 3, then 4.
            var cut = lead + symbol.Length;
            while (cut < paragraphText.Length && char.IsWhiteSpace(paragraphText[cut])) cut++;
            // The Word range moves by characters of the raw text, so the first cut raw characters
            // must equal the cleaned ones; otherwise the deletion could land elsewhere.
            if (WordBridge.HasInlineStructures((dynamic)doc, number) || rawText == null || rawText.Length < cut
                || !string.Equals(rawText.Substring(0, cut), paragraphText.Substring(0, cut), StringComparison.Ordinal))
                return FixOutcome.Fail("该段含域/超链接/内容控件，请手工删除列项符号");

            // 不经 doc.Range(偏移)：从这一段的范围起点收起，再把结尾移到符号及其后空白之后删掉。
            string para = Snapshot((dynamic)doc, number);
            var range = ((dynamic)doc).Paragraphs[number].Range;
            // The range is collapsed to the paragraph start and extended by cut characters, so
            // exactly the prefix is deleted.
            range.Collapse(1); // wdCollapseStart
            range.MoveEnd(1, cut); // wdCharacter
            range.Delete();
            return Touched(FixOutcome.Ok("已删除列项符号“" + symbol + "”"), number, para);
        }

        /// <summary>半角标点转全角。含域/超链接/内容控件的段落整段跳过。</summary>
        private static FixOutcome FixHalfwidth(object doc, Issue issue, RuleSet rules)
        {
            // A paragraph qualifies when conversion would change its text.
            var number = ResolveNumber(doc, issue, t => !string.Equals(ConvertHalfwidth(t, rules), t, StringComparison.Ordinal));
            if (number < 0) return FixOutcome.Fail("未发现需要转换的半角标点。（段落号已对不上，请重新体检后再处理）");

            string oldText = WordBridge.GetParagraphText((dynamic)doc, number);
            // 同 StripListSymbol：修复只信整段取出的文本。若落点碰上域/超链接/内容控件
            // （目录行这类），可见文本不在 Content 里，切片会切在错的位置上。
            if (WordBridge.HasInlineStructures((dynamic)doc, number))
                return FixOutcome.Fail("该段含域/超链接/内容控件，请手工把半角标点改为全角");
            // The raw text is converted and written back whole, so an unchanged result is reported
            // as nothing to convert.
            var converted = ConvertHalfwidth(oldText, rules);
            if (string.Equals(converted, oldText, StringComparison.Ordinal))
                return FixOutcome.Fail("未发现需要转换的半角标点。");

            string para = Snapshot((dynamic)doc, number);
            if (!WordBridge.SetParagraphText((dynamic)doc, number, converted))
                return FixOutcome.Fail("写入段落失败。");
            return Touched(FixOutcome.Ok("半角标点已转为全角"), number, para);
        }

        /// <summary>
        /// 批量转换只动一种情形：标点任一侧是中文。
        /// 公式编号 (1)/（1）、(1.1) 一类及附录性质标注整体锁住不动。
        /// </summary>
        internal static string ConvertHalfwidth(string text, RuleSet rules)
        {
            // Empty text or missing rules return the input unchanged.
            if (string.IsNullOrEmpty(text) || rules == null) return text;
            var locked = new bool[text.Length];
            // Indices covered by formula numbers, trailing parenthesized numbers or annex-nature
            // labels are flagged and never converted.
            foreach (Match match in CheckEngine.FormulaNumberRegex.Matches(text)) Lock(locked, match.Index, match.Length);
            foreach (Match match in CheckEngine.TrailingParenNumberRegex.Matches(text)) Lock(locked, match.Index, match.Length);
            foreach (Match match in CheckEngine.AnnexNatureRegex.Matches(text)) Lock(locked, match.Index, match.Length);

            var map = new Dictionary<char, char>();
            // Each pair maps its first character to its second; a later duplicate key overwrites
            // an earlier one, and entries shorter than two characters are skipped.
            foreach (var pair in rules.List("halfwidth_puncts"))
                if (pair != null && pair.Length >= 2) map[pair[0]] = pair[1];

            var builder = new StringBuilder(text.Length);
            for (var i = 0; i < text.Length; i++)
            {
                var c = text[i];
                char full;
                if (!map.TryGetValue(c, out full) || locked[i])
                {
                    builder.Append(c);
                    continue;
                }
                // Neighbors come from the original text, and '\0' at either edge is not CJK; "中,文"
                // converts the comma, "a,b" keeps it.
                var prev = i > 0 ? text[i - 1] : '\0';
                var next = i + 1 < text.Length ? text[i + 1] : '\0';
                if (IsCjk(prev) || IsCjk(next)) builder.Append(full);
                else builder.Append(c);
            }
            return builder.ToString();
        }

        private static void Lock(bool[] flags, int start, int length)
        {
            // The loop clamps to the array bounds, so a span reaching past either end is cut off.
            for (var i = Math.Max(0, start); i < Math.Min(flags.Length, start + length); i++) flags[i] = true;
        }

        private static bool IsCjk(char c)
        {
            // Covers the CJK Unified Ideographs block and the CJK Symbols and Punctuation block.
            return (c >= '\u4e00' && c <= '\u9fff') || (c >= '\u3000' && c <= '\u303f');
        }

    }
}
