/*
 * Repairs a missing or wrong fixed introductory sentence by picking a standard sentence from a
 * rule list, then either inserting it as a new paragraph or overwriting the flagged paragraph.
 * Which sentence is picked depends on HasReferenceEntries, which scans the following paragraphs
 * for entries that start with standard prefixes. Failures come back as FixOutcome.Fail messages
 * rather than exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using GBTHelper.Core;

namespace GBTHelper.Rules
{
    internal static partial class FixEngine
    {
        // ---- fixed_intro ----
        internal static FixOutcome FixFixedIntro(dynamic doc, Issue issue, RuleSet rules)
        {
            var p = issue.Payload as CheckEngine.IntroPayload;
            if (p == null) return FixOutcome.Fail("缺少修复上下文。");
            // An empty AllowedList in the payload falls back to the normative_intro_allowed list.
            string listKey = string.IsNullOrEmpty(p.AllowedList) ? "normative_intro_allowed" : p.AllowedList;
            var standard = rules.List(listKey);
            if (standard.Count == 0) return FixOutcome.Fail("未配置固定引导语。");

            bool hasList = FixEngine.HasReferenceEntries(doc, issue.ParagraphNumber);
            // An explicit TargetText wins. Otherwise, finding entries selects standard[0] and
            // finding none selects the last entry, so a one-item list gives the same text either
            // way.
            string target = !string.IsNullOrEmpty(p.TargetText) ? p.TargetText : (hasList ? standard[0] : standard[standard.Count - 1]);

            if (p.InsertBefore)
            {
                if (!WordBridge.InsertParagraphBefore(doc, issue.ParagraphNumber, target, null))
                    return FixOutcome.Fail("插入引导语失败。");
                FixOutcome outcome = FixOutcome.Ok("已在引用条目前插入固定引导语");
                outcome.Kind = MarkKind.NewParagraph;
                outcome.ParagraphNumber = issue.ParagraphNumber;
                return outcome;
            }
            else
            {
                if (WordBridge.HasInlineStructures(doc, issue.ParagraphNumber))
                    return FixOutcome.Fail("该段含域/超链接/内容控件，请手工替换为标准固定引导语");
                // The snapshot must be taken before SetParagraphText overwrites the text, so that
                // Touched can record the prior content.
                string before = Snapshot(doc, issue.ParagraphNumber);
                if (!WordBridge.SetParagraphText(doc, issue.ParagraphNumber, target))
                    return FixOutcome.Fail("写入引导语失败。");
                return Touched(FixOutcome.Ok("已替换为标准固定引导语"), issue.ParagraphNumber, before);
            }
        }

        // 引导语后 40 段内是否有标准引用条目；先遇到以“本文件”开头的段落则视为没有，无法判断时视为有
        private static bool HasReferenceEntries(dynamic doc, int introParagraphNumber)
        {
            try
            {
                int total = (int)doc.Paragraphs.Count;
                var rx = new Regex(@"^\s*(?:GB|ISO|IEC|JB|NY|HG|QB|SJ|GY|DY|DL|YS)\b", RegexOptions.IgnoreCase);
                // The window is clipped at the document end. For example, intro paragraph 10 in a
                // 30-paragraph document scans paragraphs 11 to 30.
                for (int p = introParagraphNumber + 1; p <= Math.Min(total, introParagraphNumber + 40); p++)
                {
                    string t = WordBridge.CleanParagraphText(WordBridge.GetParagraphText(doc, p));
                    if (t.Length == 0) continue;
                    if (rx.IsMatch(t)) return true;
                    if (t.StartsWith("本文件", StringComparison.Ordinal)) return false;
                }
            }
            catch { return true; }
            // Running out of paragraphs without a match or a 本文件 stop counts as having entries.
            return true;
        }
    }
}
