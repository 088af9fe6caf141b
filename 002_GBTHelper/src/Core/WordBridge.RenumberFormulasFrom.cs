/*
 * Renumbers Word formula paragraphs by walking every paragraph in order: main-body formulas get
 * (n), and formulas after an appendix marker get (letter.n). Counting always starts at paragraph
 * 1, but only formulas at or after startParagraph are rewritten. After the pass, formula fields
 * and cross-references are refreshed.
 */
using System;

namespace GBTHelper.Core
{
    #region UI 侧：文档感知 + 调度

    internal static partial class WordBridge
    {
        /// <summary>按版式重编公式编号：附录内 (A.n…)，其余 (n)，从 startParagraph 起。</summary>
        private static bool RenumberFormulasFrom(dynamic doc, int startParagraph, out string message)
        {
            message = null;
            int mainCount = 0;
            int appendixCount = 0;
            int appendixSubCount = 0;
            bool inAppendix = false;
            int total = (int)doc.Paragraphs.Count;

            // Paragraphs before startParagraph still advance the counters, so rewritten numbers
            // continue the earlier sequence instead of restarting at 1.
            for (int p = 1; p <= total; p++)
            {
                dynamic para = doc.Paragraphs[p];
                dynamic range = para.Range;
                string style = ParagraphStyleName(range);
                // 附录标识段：开启附录，计数器归零。
                if (style != null && style.IndexOf("GBalritro_附录标识", StringComparison.Ordinal) >= 0)
                {
                    appendixCount++;
                    appendixSubCount = 0;
                    // Nothing clears this flag, so every formula after the first appendix marker
                    // is numbered in appendix form.
                    inAppendix = true;
                    continue;
                }

                if (IsFormulaParagraph(style, range))
                {
                    // Blank formula paragraphs are skipped before any counter moves, so they take
                    // no number.
                    if (IsBlankParagraph(range))
                        continue;
                    string number;
                    if (inAppendix)
                    {
                        appendixSubCount++;
                        // GB/T 1.1 只规定单个标识字母编号，未规定超过 26 个附录
                        // 时的双字母（如 AA）方案。与其产出一份不合规的编号
                        // 而误导用户信其符合 GB/T，不如明确报错、请用户手工
                        // 处理。
                        if (appendixCount > 26)
                        {
                            message = $"第 {p} 段公式编号失败：附录已有 {appendixCount} 个（超过 26 个），"
                                + "GB/T 1.1 未规定双字母编号方案，请手工编写该附录内的公式编号。";
                            return false;
                        }
                        // The letter comes from the appendix count. For example, at the third
                        // marker with a second formula, 'A' + 3 - 1 gives 'C', producing "(C.2)".
                        char appendixLetter = (char)('A' + appendixCount - 1);
                        number = $"({appendixLetter}.{appendixSubCount})";
                    }
                    else
                    {
                        mainCount++;
                        number = $"({mainCount})";
                    }
                    if (p >= startParagraph)
                    {
                        string renumberMessage = null;
                        if (!NormalizeFormulaParagraph(doc, p, PrefixOfFormulaNumber(number), out renumberMessage))
                        {
                            message = $"第 {p} 段公式重编号失败：" + renumberMessage;
                            return false;
                        }
                        FixFormulaTabs(doc, p);
                    }
                }
            }

            // 重编后刷新公式编号交叉引用（REF 域），确保正文引用指向新编号。
            UpdateFormulaFields(doc);
            string xrefMsg = null;
            // A cross-reference failure is only logged, and only when it returns a message. The
            // method still reports success because the numbering itself is complete.
            if (!UpdateFormulaCrossReferences(doc, out xrefMsg) && !string.IsNullOrEmpty(xrefMsg))
                Diag.Log("WordBridge：更新公式交叉引用失败（不影响编号）：" + xrefMsg);
            return true;
        }
    }

    #endregion
}
