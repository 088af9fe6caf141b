/*
 * Routes a user's answer to an issue that cannot be fixed automatically, by rule ID, to a handler
 * that makes at most one targeted edit. Apply opens an edit gate and an undo scope, records the
 * issue paragraph's cleaned text, then calls the handler. Its local Done sends each applied
 * outcome that carries no Document of its own to FixEngine.MarkChanged, together with that
 * recorded text. Handlers return null for "no change" (a declining or unknown choice, or a missing
 * payload) and FixOutcome.Fail for an edit that did not succeed. Any exception thrown during
 * dispatch is logged and turned into a Fail.
 */
using System;
using GBTHelper.Core;
using GBTHelper.Rules;

namespace GBTHelper.Ui
{
    /// <summary>
    /// 处理「需要按问题识别，不能自动改」的问题的用户选择。
    /// 与 FixEngine 并列：FixEngine 负责自动修，这里负责按需修，
    /// 由 FixEngine.MarkChanged 做唯一一次染色。
    /// </summary>
    internal static partial class AskUserHandler
    {
        /// <summary>
        /// These are all the full- and half-width ending marks that ReplaceEndingPunctuation may
        /// swap out when a line ending is rewritten.
        /// </summary>
        private static readonly string[] AnyTrailingMarks =
            { "，", "。", "；", "、", ",", ".", ";", ":", "：" };

        /// <summary>
        /// 按规则 ID 分发。用户没选（choice 为空）、选的是「不改 / 忽略」时返回 null，
        /// 只报不改，绝不能在这里兜底改写。
        /// </summary>
        public static FixOutcome Apply(dynamic doc, Issue issue, string choice, RuleSet rules)
        {
            // A null or empty choice means nothing was picked, and a null document has nothing to
            // edit. Both return before any gate or undo scope is opened.
            if (string.IsNullOrEmpty(choice) || doc == null)
            {
                return null;
            }

            // The undo scope is labelled with the issue title, or with the rule ID when the title
            // is null.
            using (WordBridge.EditGate(doc))
            using (UndoScope.Begin("GBTHelper 处理：" + (issue.Title ?? issue.RuleId)))
            {
                string beforeText = string.Empty;

                // Done is the single exit for handler results. Only applied outcomes without their
                // own Document are marked, and null and Fail results pass through. It captures
                // beforeText by closure, so the read below must run before any handler.
                FixOutcome Done(FixOutcome outcome)
                {
                    if (outcome != null && outcome.Applied && outcome.Document == null)
                    {
                        FixEngine.MarkChanged(doc, issue, outcome, beforeText, issue.RuleId);
                    }
                    return outcome;
                }

                // Only positive paragraph numbers are read. Other issues keep an empty
                // before-text.
                if (issue.ParagraphNumber > 0)
                {
                    try
                    {
                        beforeText = WordBridge.CleanParagraphText(WordBridge.GetParagraphText(doc, issue.ParagraphNumber));
                    }
                    catch (Exception ex)
                    {
                        // 取不到原文就不染色，但要留痕，绝不能静默吞掉。
                        Diag.Log("静默忽略 [AskUserHandler.cs:39 取不到原文就不染色]：" + ex.Message);
                    }
                }

                try
                {
                    switch (issue.RuleId)
                    {
                        case "list_lead":
                            return Done(HandleListLead(doc, issue, choice));
                        case "list_punctuation":
                            return Done(HandleListPunctuation(doc, issue, choice));
                        case "modal_word":
                            return Done(HandleModalWord(doc, issue, choice));
                        case "vague_prompt":
                            return Done(HandleVaguePrompt(doc, issue, choice));
                        case "loose_word":
                            return Done(HandleLooseWord(doc, issue, choice));
                        case "abbrev_unused":
                            return Done(HandleAbbrevUnused(doc, issue, choice));
                        case "required_section":
                            // These two rules reuse FixEngine's insert or install only when the
                            // choice matches. Any other choice gives null, which Done passes
                            // through without marking.
                            return Done(choice.StartsWith("在文末补入", StringComparison.Ordinal) ? FixEngine.InsertSection(doc, issue) : null);
                        case "styles_missing":
                            return Done(choice.StartsWith("立即安装", StringComparison.Ordinal) ? FixEngine.InstallStyles(doc) : null);
                        case "style_default_body":
                            return Done(HandleBodyStyle(doc, issue, choice));
                        case "reference_mention":
                            return Done(HandleReferenceMention(doc, issue, choice));
                        case "normative_intro":
                            return Done(HandleNormativeIntro(doc, issue, choice, rules));
                        case "terms_intro":
                            return Done(HandleTermsIntro(doc, issue, choice, rules));
                        // The warn-only rule and any unknown rule ID both return null without
                        // touching the document.
                        case "scope_no_template":
                            return null; // 报警告，不自动改动成稿
                        default:
                            return null;
                    }
                }
                catch (Exception ex)
                {
                    // The full exception goes to the log, while the returned Fail carries only its
                    // message. This path bypasses Done, so nothing is marked.
                    Diag.Log("AskUserHandler：" + issue.RuleId + " 处理失败：" + ex);
                    return FixOutcome.Fail("处理出错：" + ex.Message);
                }
            }
        }

        /// <summary>只服务自带空段落槽的规则；槽位移动失败时安全降级成说明。</summary>
        private static FixOutcome NewEntryOutcome(string note, int paragraphNumber)
        {
            // If paragraphNumber is 12, paragraph 12 is marked as a new paragraph. If it is 0 or
            // -1, Kind is None and the note alone informs the user.
            FixOutcome outcome = FixOutcome.Ok(note);
            if (paragraphNumber > 0)
            {
                outcome.Kind = MarkKind.NewParagraph;
                outcome.ParagraphNumber = paragraphNumber;
            }
            else
            {
                outcome.Kind = MarkKind.None;
            }
            return outcome;
        }

        // ---------------------------------------------------------------
        // 带参数解析的选择：标点、应替换词这类需要从文案里取出来
        // ---------------------------------------------------------------
        private static FixOutcome HandleListLead(dynamic doc, Issue issue, string choice)
        {
            CheckEngine.ListPayload payload = issue.Payload as CheckEngine.ListPayload;
            // PrevNumber is the lead-in paragraph that gets edited. Without a positive number
            // there is nothing to rewrite.
            if (payload == null || payload.PrevNumber <= 0)
            {
                return null;
            }
            string mark;
            if (choice.StartsWith("引导语以冒号", StringComparison.Ordinal))
            {
                mark = "：";
            }
            else if (choice.StartsWith("引导语以句号", StringComparison.Ordinal))
            {
                mark = "。";
            }
            else
            {
                return null;
            }

            // The lead-in's own text is recorded because the edit lands on PrevNumber, not on the
            // issue paragraph whose text Apply recorded. It stays null if the read fails.
            string leadBefore = null;
            try { leadBefore = WordBridge.CleanParagraphText(WordBridge.GetParagraphText(doc, payload.PrevNumber)); }
            catch (Exception ex)
            {
                // 取不到原文就不精确染色，只影响染色不影响结果。
                Diag.Log("静默忽略 [AskUserHandler 取不到引导语原文就不精确染色]：" + ex.Message);
            }

            if (WordBridge.ReplaceEndingPunctuation(doc, payload.PrevNumber, mark, AnyTrailingMarks))
            {
                FixOutcome ok = FixOutcome.Ok("引导语结尾已改为“" + mark + "”");
                // Pointing the outcome at PrevNumber, with that paragraph's before-text, lets
                // Done's marking target the edited lead-in.
                ok.ParagraphNumber = payload.PrevNumber;
                ok.BeforeText = leadBefore;
                return ok;
            }
            return FixOutcome.Fail("未能修改引导语结尾标点。");
        }

        private static FixOutcome HandleListPunctuation(dynamic doc, Issue issue, string choice)
        {
            // The target mark is parsed from the choice text. Everything after the keyword and any
            // spaces is taken, so "统一为 ；" gives "；".
            System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex.Match(choice ?? string.Empty, "统一为\\s*(.+)");
            if (!m.Success)
            {
                return null;
            }
            string chosen = m.Groups[1].Value.Trim();
            // (.+) can capture only whitespace, which trims to empty, so that case is a decline.
            if (chosen.Length == 0)
            {
                return null;
            }
            if (WordBridge.ReplaceEndingPunctuation(doc, issue.ParagraphNumber, chosen, AnyTrailingMarks))
            {
                return FixOutcome.Ok("结尾标点已统一为“" + chosen + "”");
            }
            return FixOutcome.Fail("未能修改结尾标点。");
        }

        private static FixOutcome HandleModalWord(dynamic doc, Issue issue, string choice)
        {
            CheckEngine.ModalPayload payload = issue.Payload as CheckEngine.ModalPayload;
            if (payload == null)
            {
                return null;
            }
            string replacement = null;
            // The order matters: "不应" contains "应", so it must be tested first. Otherwise a "不应"
            // choice would pick "应".
            if (choice.Contains("不应"))
            {
                replacement = "不应";
            }
            else if (choice.Contains("应"))
            {
                replacement = "应";
            }
            else if (choice.Contains("宜"))
            {
                replacement = "宜";
            }
            if (replacement == null)
            {
                return null;
            }
            string paragraphText = WordBridge.GetParagraphText(doc, issue.ParagraphNumber);
            // found is the word's first occurrence. If the word is absent the edit fails before
            // anything is written.
            int found = paragraphText.IndexOf(payload.Word, StringComparison.Ordinal);
            if (found < 0)
            {
                return FixOutcome.Fail("未找到“" + payload.Word + "”。");
            }
            // Payload.Position is used only if it is in range and the word sits exactly there;
            // otherwise the first occurrence is used. For text "xAByAB" and word "AB", found is 1.
            // A Position of 4 is kept, while a Position of 9 falls back to 1.
            int matchIndex = payload.Position;
            if (matchIndex < 0 || matchIndex + payload.Word.Length > paragraphText.Length
                || string.CompareOrdinal(paragraphText, matchIndex, payload.Word, 0, payload.Word.Length) != 0)
            {
                matchIndex = found;
            }

            // The in-place replace is tried only when the target is the first occurrence. With
            // Position 4 above it is skipped, and the text is spliced at index 4 below.
            if (matchIndex == found && WordBridge.ReplaceInParagraph(doc, issue.ParagraphNumber, payload.Word, replacement))
            {
                return FixOutcome.Ok("“" + payload.Word + "” → “" + replacement + "”");
            }
            // If the in-place route failed or was skipped, a paragraph with fields, hyperlinks or
            // content controls is left for manual editing rather than having its whole text
            // rewritten.
            if (WordBridge.HasInlineStructures(doc, issue.ParagraphNumber))
            {
                return FixOutcome.Fail("该段含域/超链接/内容控件，请手工把“" + payload.Word + "”改为“" + replacement + "”");
            }
            // For example, "xAByAB" with index 4 and replacement "C" becomes "xAByC".
            string newText = paragraphText.Substring(0, matchIndex) + replacement
                + paragraphText.Substring(matchIndex + payload.Word.Length);
            if (WordBridge.SetParagraphText(doc, issue.ParagraphNumber, newText))
            {
                return FixOutcome.Ok("“" + payload.Word + "” → “" + replacement + "”");
            }
            return FixOutcome.Fail("写入段落失败。");
        }

        private static FixOutcome HandleVaguePrompt(dynamic doc, Issue issue, string choice)
        {
            CheckEngine.TermPayload payload = issue.Payload as CheckEngine.TermPayload;
            if (payload == null || !choice.StartsWith("改为“见", StringComparison.Ordinal))
            {
                return null;
            }

            string paragraphText = WordBridge.GetParagraphText(doc, issue.ParagraphNumber);
            // This uses the same fallback ladder as HandleModalWord, but always targets the first
            // occurrence, found again in the text read before the attempt.
            if (paragraphText.IndexOf(payload.Word, StringComparison.Ordinal) < 0)
            {
                return FixOutcome.Fail("未找到可替换的提示词。");
            }
            if (WordBridge.ReplaceInParagraph(doc, issue.ParagraphNumber, payload.Word, "见"))
            {
                return FixOutcome.Ok("“" + payload.Word + "” → “见”");
            }
            if (WordBridge.HasInlineStructures(doc, issue.ParagraphNumber))
            {
                return FixOutcome.Fail("该段含域/超链接/内容控件，请手工把“" + payload.Word + "”改为“见”");
            }
            int at = paragraphText.IndexOf(payload.Word, StringComparison.Ordinal);
            if (at < 0)
            {
                return FixOutcome.Fail("未找到可替换的提示词。");
            }
            string newText = paragraphText.Substring(0, at) + "见" + paragraphText.Substring(at + payload.Word.Length);
            if (WordBridge.SetParagraphText(doc, issue.ParagraphNumber, newText))
            {
                return FixOutcome.Ok("“" + payload.Word + "” → “见”");
            }
            return FixOutcome.Fail("写入段落失败。");
        }

        private static FixOutcome HandleLooseWord(dynamic doc, Issue issue, string choice)
        {
            CheckEngine.LoosePayload payload = issue.Payload as CheckEngine.LoosePayload;
            if (payload == null || !choice.StartsWith("删除", StringComparison.Ordinal))
            {
                return null;
            }
            // Deletion works like replacement with an empty string: an in-place replace first,
            // then a rejection for structured paragraphs, then a whole-text splice.
            string paragraphText = WordBridge.GetParagraphText(doc, issue.ParagraphNumber);
            if (paragraphText.IndexOf(payload.Word, StringComparison.Ordinal) < 0)
            {
                return FixOutcome.Fail("未找到该限定词。");
            }
            if (WordBridge.ReplaceInParagraph(doc, issue.ParagraphNumber, payload.Word, string.Empty))
            {
                return FixOutcome.Ok("已删除限定词“" + payload.Word + "”");
            }
            if (WordBridge.HasInlineStructures(doc, issue.ParagraphNumber))
            {
                return FixOutcome.Fail("该段含域/超链接/内容控件，请手工删除限定词“" + payload.Word + "”");
            }
            int at = paragraphText.IndexOf(payload.Word, StringComparison.Ordinal);
            if (at < 0)
            {
                return FixOutcome.Fail("未找到该限定词。");
            }
            // For example, "xAByAB" with word "AB" found at 1 becomes "xyAB".
            string newText = paragraphText.Substring(0, at) + paragraphText.Substring(at + payload.Word.Length);
            if (WordBridge.SetParagraphText(doc, issue.ParagraphNumber, newText))
            {
                return FixOutcome.Ok("已删除限定词“" + payload.Word + "”");
            }
            return FixOutcome.Fail("写入段落失败。");
        }

        private static FixOutcome HandleAbbrevUnused(dynamic doc, Issue issue, string choice)
        {
            if (!choice.StartsWith("从缩略语章节删除", StringComparison.Ordinal))
            {
                return null;
            }
            // The whole entry paragraph at the issue's number is deleted.
            if (WordBridge.DeleteParagraph(doc, issue.ParagraphNumber))
            {
                FixOutcome ok = FixOutcome.Ok("已从缩略语章节删除该条目");
                ok.Kind = MarkKind.None;    // 整段删除，无落点段落可染色
                return ok;
            }
            return FixOutcome.Fail("删除条目失败。");
        }
    }
}
