/*
 * Applies the sort_abbrev fix. It reads the abbreviation entries listed in the issue's payload and
 * sorts their texts by their leading Latin key. It writes them back into the same paragraphs and
 * reports the touched paragraphs through the FixOutcome.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GBTHelper.Core;

namespace GBTHelper.Rules
{
    internal static partial class FixEngine
    {
        // ---- sort_abbrev ----
        /// <summary>缩略语章里的条目按缩略语字母顺序（不分大小写）重排：各段位置不动，文字按序重写。</summary>
        internal static FixOutcome SortAbbrev(dynamic doc, Issue issue)
        {
            var payload = issue.Payload as CheckEngine.AbbrevPayload;
            // Needs at least two entry indexes. Payload indexes are zero-based, so index 4 is read
            // and written as Word paragraph 5.
            if (payload == null || payload.Indexes == null || payload.Indexes.Count < 2) return FixOutcome.Fail("缺少修复上下文。");
            var numbers = new List<int>();
            var texts = new List<string>();
            foreach (int index in payload.Indexes)
            {
                numbers.Add(index + 1);
                texts.Add(WordBridge.CleanParagraphText((string)WordBridge.GetParagraphText(doc, index + 1)));
            }
            // OrderBy 是稳定排序：代码相同的条目保持原来的先后。
            List<string> sorted = texts.OrderBy(t => Patterns.LatinLead.Match(t).Value, StringComparer.OrdinalIgnoreCase).ToList();
            string before = Snapshot(doc, numbers[0]);
            var outcome = FixOutcome.Ok("缩略语条目已按字母顺序重排");
            for (int i = 0; i < numbers.Count; i++)
            {
                // Slots whose text is already in place are neither rewritten nor recorded. If the
                // keys come out as "GB", "ab", "CD", the order becomes "ab", "CD", "GB" and all
                // three slots change. The first failed write ends the fix.
                if (string.Equals(sorted[i], texts[i], StringComparison.Ordinal)) continue;
                if (!WordBridge.SetParagraphText(doc, numbers[i], sorted[i])) return FixOutcome.Fail("写入第 " + numbers[i] + " 段失败。");
                outcome.AddExtra(numbers[i]);
            }
            return Touched(outcome, numbers[0], before);
        }
    }
}
