/*
 * Two routines for a partial FixEngine: one replaces a prompt word in a paragraph with "见", the
 * other replaces a self-reference word with its target. Each reads a TermPayload from the issue,
 * finds the current paragraph number by searching for the word, snapshots that paragraph and tries
 * an in-place replacement. On success the outcome, number and snapshot go to Touched. If the
 * in-place replacement fails and the paragraph has inline structures, both ask for a manual edit;
 * only ReplacePrompt then falls back to rewriting the whole paragraph text.
 */
using System;
using GBTHelper.Core;

namespace GBTHelper.Rules
{
    // 真正动手改文档的地方。
    internal static partial class FixEngine
    {
        // ---------- 按提示词 ----------
        private static FixOutcome ReplacePrompt(dynamic doc, Issue issue)
        {
            var tp = issue.Payload as CheckEngine.TermPayload;
            if (tp == null) return FixOutcome.Fail("缺少修复上下文。");

            string word = tp.Word;
            // ResolveNumber gets a predicate that matches paragraphs containing the word; a
            // negative result is treated as the word no longer being found.
            int number = ResolveNumber(doc, issue, (Func<string, bool>)(t => t.IndexOf(word, StringComparison.Ordinal) >= 0));
            if (number < 0) return FixOutcome.Fail("未找到可替换的提示词。（段落号已对不上，请重新体检后再处理）");

            // 预检：段落文本中须含提示词
            string before = WordBridge.GetParagraphText(doc, number);
            if (before.IndexOf(word, StringComparison.Ordinal) < 0)
                return FixOutcome.Fail("未找到可替换的提示词。");

            // The snapshot is taken before any write, so Touched receives the pre-edit state.
            string snapshot = Snapshot(doc, number);
            if (WordBridge.ReplaceInParagraph(doc, number, word, "见"))
                return Touched(FixOutcome.Ok("“" + word + "” → “见”"), number, snapshot);

            if (WordBridge.HasInlineStructures(doc, number))
                return FixOutcome.Fail("该段含域/超链接/内容控件，请手工把“" + word + "”改为“见”");

            // 兜底：将整段文本替换后写回
            int i = before.IndexOf(word, StringComparison.Ordinal);
            if (i < 0) return FixOutcome.Fail("未找到可替换的提示词。");
            // Only the first occurrence is replaced, e.g. before "abXcd" with word "X" gives i=2
            // and "ab见cd".
            string newText = before.Substring(0, i) + "见" + before.Substring(i + word.Length);
            if (!WordBridge.SetParagraphText(doc, number, newText))
                return FixOutcome.Fail("写入段落失败。");

            return Touched(FixOutcome.Ok("“" + word + "” → “见”"), number, snapshot);
        }

        // ---------- 自引 ----------
        private static FixOutcome ReplaceSelfReference(dynamic doc, Issue issue)
        {
            var tp = issue.Payload as CheckEngine.TermPayload;
            // Unlike ReplacePrompt, an empty word fails here too, since an ordinal IndexOf of an
            // empty string matches every paragraph.
            if (tp == null || string.IsNullOrEmpty(tp.Word)) return FixOutcome.Fail("缺少修复上下文。");

            int number = ResolveNumber(doc, issue, (Func<string, bool>)(t => t.IndexOf(tp.Word, StringComparison.Ordinal) >= 0));
            if (number < 0) return FixOutcome.Fail("未找到“" + tp.Word + "”。（段落号已对不上，请重新体检后再处理）");

            string snapshot = Snapshot(doc, number);
            if (WordBridge.ReplaceInParagraph(doc, number, tp.Word, tp.Target))
                return Touched(FixOutcome.Ok("“" + tp.Word + "” → “" + tp.Target + "”"), number, snapshot);

            if (WordBridge.HasInlineStructures(doc, number))
                return FixOutcome.Fail("该段含域/超链接/内容控件，请手工把“" + tp.Word + "”改为“" + tp.Target + "”");

            // There is no whole-text fallback here, so any failed in-place replacement ends in a
            // manual-edit message.
            return FixOutcome.Fail("替换失败，请手工把“" + tp.Word + "”改为“" + tp.Target + "”");
        }
    }
}
