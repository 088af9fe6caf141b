/*
 * Tidies the cover section after fixes are applied, and replaces a flagged word in one paragraph.
 * NormalizeCoverAfterFixes logs any failure instead of throwing. It returns either the original
 * document or a reloaded one. ReplaceModal first relocates the paragraph and re-checks that the
 * word is still there. It then tries an in-place replace, and rewrites the whole paragraph text
 * only when the paragraph has no fields, hyperlinks or content controls.
 */
using System;

namespace GBTHelper.Rules
{
    /// <summary>
    /// 修复引擎。
    /// </summary>
    internal static partial class FixEngine
    {
        /// <summary>
        /// Callers must keep using the returned object, because after a reload it is a different
        /// document than doc.
        /// </summary>
        public static object NormalizeCoverAfterFixes(dynamic doc)
        {
            string note = null;
            object covered = null;
            try
            {
                if (GBTHelper.Core.WordBridge.CollapseCoverFurniture(doc, out note, out covered))
                {
                    // A true result with a non-null covered means the document was changed and
                    // reloaded. A true result with a null covered means nothing needed changing.
                    if (covered != null)
                    {
                        Diag.Log("FixEngine：修复后已确保封面节零页眉页脚引用并重载文档");
                        return covered;
                    }
                    Diag.Log("FixEngine：修复后确认封面节零页眉页脚引用（无需改动）");
                }
                else if (!string.IsNullOrEmpty(note))
                {
                    Diag.Log("FixEngine：修复后整理封面节跳过 —— " + note);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed so the fix run continues, and the original
                // doc is returned.
                Diag.Log("FixEngine：修复后整理封面节失败：" + ex.Message);
            }
            return doc;
        }

        // ---------------------------------------------------------------
        // 替换类（.modal）：按命中的词替换
        // ---------------------------------------------------------------

        /// <summary>
        /// 按命中的词替换。写入前校验该段当前文本仍含原词 —— 因为体检是按快照做的，
        /// 若段落已被其他修复改动，段落号对不上时宁可失败也不错写。
        /// </summary>
        private static FixOutcome ReplaceModal(dynamic doc, Issue issue)
        {
            var p = issue.Payload as CheckEngine.ModalPayload;
            if (p == null) return FixOutcome.Fail("缺少修复上下文。");

            string word = p.Word;
            // The predicate accepts a paragraph's text only when FindModal finds the word, and a
            // negative n means no paragraph matched.
            int n = ResolveNumber((object)doc, issue, t => FindModal(t, word) >= 0);
            if (n < 0) return FixOutcome.Fail("未在附近段落中找到“" + word + "”。（段落号已对不上，请重新体检后再处理）");

            string pre = GBTHelper.Core.WordBridge.GetParagraphText(doc, n);

            int i = FindModal(pre, word);
            if (i < 0) return FixOutcome.Fail("未在段落中找到“" + word + "”，可能已被修改。");

            // The snapshot is taken before any write so that Touched can record the paragraph's
            // prior text.
            string old = Snapshot(doc, n);

            if (GBTHelper.Core.WordBridge.ReplaceInParagraph(doc, n, word, p.Target))
                return Touched(FixOutcome.Ok("“" + word + "” → “" + p.Target + "”"), n, old);

            // 内嵌域/超链接/内容控件里的词不能靠整段写入改 —— 会破坏或丢失结构。
            if (GBTHelper.Core.WordBridge.HasInlineStructures(doc, n))
                return FixOutcome.Fail("该段含域/超链接/内容控件，为避免破坏结构，请手工把“" + word + "”改为“" + p.Target + "”");

            // Only the occurrence at i is spliced: pre "abcd", word "bc" at i=1 and target "X"
            // give "aXd".
            string fixedText = pre.Substring(0, i) + p.Target + pre.Substring(i + word.Length);
            if (GBTHelper.Core.WordBridge.SetParagraphText(doc, n, fixedText))
                return Touched(FixOutcome.Ok("“" + word + "” → “" + p.Target + "”"), n, old);
            return FixOutcome.Fail("写入段落失败。");
        }

        // ---------------------------------------------------------------
        // 公共工具
        // ---------------------------------------------------------------

        private static int FindModal(string text, string word)
        {
            int pos;
            // This maps ContainsModal's bool-plus-out result to a single index, with -1 meaning no
            // match.
            return CheckEngine.ContainsModal(text, word, out pos) ? pos : -1;
        }
    }
}
