/*
 * Applies the automatic fix that the rule set names for one detected issue. The steps run in a
 * fixed order: check for a document, enter the edit gate, check the document is editable, look up
 * the rule's fix id, and refuse paragraphs in the cover section unless the action is the cover
 * cleanup. All changes happen inside one named undo scope. The fix id then picks an action method,
 * and every implemented action returns through a local wrapper that records the change. Exceptions
 * are logged and turned into a failed outcome.
 */
using System;
using GBTHelper.Core;

namespace GBTHelper.Rules
{
    /// <summary>
    /// 根据问题的 fix 字段动作名执行修复。每次修复独立加入单步撤销。
    /// </summary>
    internal static partial class FixEngine
    {
        public static FixOutcome Apply(dynamic doc, Issue issue, RuleSet rules)
        {
            // Fails before the edit gate is entered, so a missing document never reaches
            // WordBridge.
            if (doc == null) return FixOutcome.Fail("当前没有打开的文档。");
            using (WordBridge.EditGate(doc))
            {
                if (!WordBridge.IsEditable(doc)) return FixOutcome.Fail("文档处于只读或受保护状态，无法修改。");
                // A null rule set or an unknown RuleId gives an empty fixId, which then fails on
                // the next check instead of throwing.
                var ruleDef = rules == null ? null : rules.Find(issue.RuleId);
                string fixId = ruleDef == null ? string.Empty : ruleDef.Fix;
                if (string.IsNullOrEmpty(fixId)) return FixOutcome.Fail("该问题没有可自动执行的修复动作。");
                // 封面为固定版式，除清理封面的动作外，其余修复一律不碰封面。
                if (!string.Equals(fixId, "clear_cover_furniture", StringComparison.Ordinal) && WordBridge.IsInCoverSection(doc, issue.ParagraphNumber))
                    return FixOutcome.Fail("该问题位于封面（固定版式），自动修复会打乱封面排版，请手工修改。");
                // The undo label uses the issue title and falls back to RuleId when the title is
                // null.
                using (var undoScope = UndoScope.Begin("GBTHelper 修复：" + (issue.Title ?? issue.RuleId)))
                {
                    // The snapshot is taken before any action runs, so Done can pass the
                    // paragraph's prior text to MarkChanged.
                    string beforeText = FixEngine.Snapshot(doc, issue.ParagraphNumber);
                    // MarkChanged runs only when the outcome is non-null, Applied, and has no
                    // Document; failed outcomes and outcomes carrying a document pass through
                    // unchanged.
                    FixOutcome Done(FixOutcome outcome) {
                        if (outcome != null && outcome.Applied && outcome.Document == null)
                            FixEngine.MarkChanged(doc, issue, outcome, beforeText, fixId);
                        return outcome;
                    }
                    try
                    {
                        switch (fixId)
                        {
                            case "replace_modal":
                                return Done(FixEngine.ReplaceModal(doc, issue));
                            case "replace_prompt":
                                return Done(FixEngine.ReplacePrompt(doc, issue));
                            case "replace_self_reference":
                                return Done(FixEngine.ReplaceSelfReference(doc, issue));
                            case "strip_list_symbol":
                                return Done(FixEngine.StripListSymbol(doc, issue));
                            case "fix_halfwidth":
                                // Only the half-width and fixed-intro actions also receive the
                                // rule set; the whole-document actions below take only the
                                // document.
                                return Done(FixEngine.FixHalfwidth(doc, issue, rules));
                            case "trim_space":
                                return Done(FixEngine.TrimSpace(doc, issue));
                            case "sort_abbrev":
                                return Done(FixEngine.SortAbbrev(doc, issue));
                            case "fix_normative_intro":
                                return Done(FixEngine.FixFixedIntro(doc, issue, rules));
                            case "insert_section":
                                return Done(FixEngine.InsertSection(doc, issue));
                            case "install_styles":
                                return Done(FixEngine.InstallStyles(doc));
                            case "apply_body_style":
                                return Done(FixEngine.ApplyBodyStyle(doc, issue));
                            case "clear_cover_furniture":
                                return Done(FixEngine.ClearCoverFurniture(doc));
                            case "refresh_landscape":
                                return Done(FixEngine.RefreshLandscapeFurniture(doc));
                            case "fix_body_line_spacing":
                                return Done(FixEngine.FixBodyLineSpacing(doc));
                            // Unknown ids return directly, bypassing Done, so nothing is marked.
                            default:
                                return FixOutcome.Fail("未实现的修复动作：" + fixId);
                        }
                    }
                    catch (Exception ex)
                    {
                        // The full exception text goes to the log, while the user sees only its
                        // message.
                        Diag.Log("FixEngine：" + issue.RuleId + " 修复失败：" + (ex == null ? (string)null : (ex.ToString())));
                        return FixOutcome.Fail("修复出错：" + ex.Message);
                    }
                }
            }
        }
    }
}
