/*
 * Carries out the user's chosen fix for four document-level rules: the body style, a mentioned
 * reference, the normative-references intro and the terms intro. Each handler reads the choice
 * text and, when it recognises it, makes one edit through WordBridge or FixEngine. A choice it
 * does not recognise, or a decline, returns null, and Apply then leaves the document unchanged. An
 * outcome returned here goes back through Apply's Done, which passes applied results to
 * FixEngine.MarkChanged for marking.
 */
using System;
using GBTHelper.Core;
using GBTHelper.Rules;

namespace GBTHelper.Ui
{
    internal static partial class AskUserHandler
    {
        private static FixOutcome HandleBodyStyle(dynamic doc, Issue issue, string choice)
        {
            string styleName = choice.Contains("标准正文")
                ? "GBalritro_标准正文"
                : "GBalritro_标准正文";
            // A choice without the apply keyword counts as a decline, so the handler returns null
            // and writes nothing.
            if (!choice.Contains("套用"))
            {
                return null;
            }
            if (WordBridge.ApplyStyleToParagraph(doc, issue.ParagraphNumber, styleName))
            {
                FixOutcome done = FixOutcome.Ok("已套用「" + styleName + "」");
                // Carrying FormatOnly and the issue's paragraph number tells the marking step
                // where the change landed and that it was a style change.
                done.Kind = MarkKind.FormatOnly;
                done.ParagraphNumber = issue.ParagraphNumber;
                return done;
            }
            return FixOutcome.Fail("套用样式失败。");
        }

        private static FixOutcome HandleReferenceMention(dynamic doc, Issue issue, string choice)
        {
            // Without a RefPayload there is no reference code to insert, so the handler does
            // nothing.
            CheckEngine.RefPayload payload = issue.Payload as CheckEngine.RefPayload;
            if (payload == null)
            {
                return null;
            }
            if (choice.StartsWith("补入规范性引用文件", StringComparison.Ordinal))
            {
                int paragraphNumber;
                // AppendToChapter places payload.Code in the named chapter with the given style
                // and reports the new paragraph number. NewEntryOutcome then decides whether that
                // paragraph can be marked.
                if (WordBridge.AppendToChapter(doc, "规范性引用文件", payload.Code,
                    "GBalritro_标准正文", out paragraphNumber))
                {
                    return NewEntryOutcome("已在“规范性引用文件”中补入 " + payload.Code + "（请补全文件名称）", paragraphNumber);
                }
                return FixOutcome.Fail("未找到“规范性引用文件”章，无法补入。");
            }
            if (choice.StartsWith("补入参考文献", StringComparison.Ordinal))
            {
                int paragraphNumber;
                if (WordBridge.AppendToChapter(doc, "参考文献", payload.Code,
                    "GBalritro_参考文献条目", out paragraphNumber))
                {
                    return NewEntryOutcome("已在“参考文献”中补入 " + payload.Code + "（请补全文件名称）", paragraphNumber);
                }
                return FixOutcome.Fail("未找到“参考文献”，无法补入。");
            }
            return null;
        }

        private static FixOutcome HandleNormativeIntro(dynamic doc, Issue issue, string choice, RuleSet rules)
        {
            // The fixed-intro replacement is delegated to FixEngine with the rule set, and its
            // outcome is returned unchanged.
            if (choice.StartsWith("替换为固定引导语", StringComparison.Ordinal))
            {
                return FixEngine.FixFixedIntro(doc, issue, rules);
            }
            if (choice.StartsWith("本文件没有规范性引用文件", StringComparison.Ordinal))
            {
                if (WordBridge.SetParagraphText(doc, issue.ParagraphNumber,
                    "本文件没有规范性引用文件。"))
                {
                    return FixOutcome.Ok("已改为“本文件没有规范性引用文件。”");
                }
                return FixOutcome.Fail("写入段落失败。");
            }
            return null;
        }

        private static FixOutcome HandleTermsIntro(dynamic doc, Issue issue, string choice, RuleSet rules)
        {
            if (!choice.StartsWith("替换为推荐引导语", StringComparison.Ordinal))
            {
                return null;
            }
            // The first configured allowed intro is the text written. An empty list fails instead
            // of inventing text.
            System.Collections.Generic.List<string> allowed = rules.List("terms_intro_allowed");
            if (allowed.Count == 0)
            {
                return FixOutcome.Fail("未配置术语和定义的引导语。");
            }
            if (WordBridge.SetParagraphText(doc, issue.ParagraphNumber, allowed[0]))
            {
                return FixOutcome.Ok("已替换为“" + allowed[0] + "”");
            }
            return FixOutcome.Fail("写入段落失败。");
        }
    }
}
