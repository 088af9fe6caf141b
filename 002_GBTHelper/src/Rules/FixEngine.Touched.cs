/*
 * After a fix runs, this code colors the text that the fix changed in a Word document, using
 * late-bound COM calls. Snapshot reads a paragraph's cleaned text before the fix. Touched stores
 * that text and the paragraph number on an applied outcome. MarkChanged then chooses the paragraph
 * number and the prior text, and calls MarkOne for the main paragraph and for any extra
 * paragraphs. MarkOne compares the old and new text by common prefix and suffix, and sets the font
 * color only on the span that differs. Coloring errors are logged and not rethrown, so the fix
 * itself stands.
 */
using System;
using GBTHelper.Core;

namespace GBTHelper.Rules
{
    internal static partial class FixEngine
    {
        // 修复动作有没有真的改动过文档。只有动过了，才记下改动的段落编号和改前原文。
        private static FixOutcome Touched(FixOutcome outcome, int number, string before)
        {
            // A null or unapplied outcome passes through unchanged, so callers can wrap any fix
            // result with this method.
            if (outcome != null && outcome.Applied)
            {
                outcome.ParagraphNumber = number;
                outcome.BeforeText = before;
            }
            return outcome;
        }

        // 修之前把段落原文照着存一份，后面精确染色要拿它比对。
        // 取不到就给空串。
        private static string Snapshot(object doc, int paragraphNumber)
        {
            // Paragraph numbers start at 1, so zero or a negative number means there is no
            // position to read.
            if (paragraphNumber <= 0) return string.Empty;
            try
            {
                return WordBridge.CleanParagraphText(WordBridge.GetParagraphText((dynamic)doc, paragraphNumber)) ?? string.Empty;
            }
            catch (Exception ex)
            {
                Diag.Log("静默忽略 [FixEngine 取不到原文就不精确染色，不影响修复本身]：" + ex.Message);
                return string.Empty;
            }
        }

        // 修复改动的文字染色：精确到字符改动。
        // before 是这段改动前的原文（为 null 说明是新增段落，整段染色）；
        // 只染公共前缀/后缀之外真正被改变的那一 run。
        // 非破坏性：只改颜色，不删不改字、不动样式。
        //
        // 字体颜色属性是 COM 属性，在这里以运行时绑定访问（dynamic）。

        // 统一入口：修复之后给改动染色。
        // 染色只改文字颜色（非破坏性，可撤销）。
        // 例外：install_styles 是纯样式定义，不是文档里的段落改动，给段落染色无意义
        internal static void MarkChanged(object doc, Issue issue, FixOutcome outcome, string fallbackBefore, string fixId)
        {
            if (string.Equals(fixId, "install_styles", StringComparison.Ordinal) ||
              string.Equals(fixId, "clear_cover_furniture", StringComparison.Ordinal))
                return; // 样式库定义 / 封面页脚页码清理 都不是段落内的文字改动
            // There is nothing to color when the fix reports no mark kind or when marking is
            // turned off.
            if (outcome.Kind == MarkKind.None || !MarkOptions.Enabled) return;

            // 改动段落编号：以修复动作自己报出来的为准（它知道是在哪一段动的手）；
            // 没报出来就退回问题本身的位置。两个编号可能不一样——方法多是前插几个段落，
            // 编号会往后挪。
            int number = outcome.ParagraphNumber > 0 ? outcome.ParagraphNumber
                : issue.ParagraphNumber;
            // 改前原文：优先用修复动作自己取的快照（它是改之前读到的，最准）。
            string before = !string.IsNullOrEmpty(outcome.BeforeText) ? outcome.BeforeText
                    : (number == issue.ParagraphNumber ? fallbackBefore : null);
            try
            {
                // When neither the fix nor the issue gives a position, the main paragraph is
                // skipped, but extra paragraphs are still colored.
                if (number > 0)
                    MarkOne(doc, number, before, outcome.Kind);
                // 别的段落也动了，那几段一并染色
                if (outcome.ExtraParagraphs != null)
                    foreach (int extra in outcome.ExtraParagraphs)
                        if (extra != number)
                            MarkOne(doc, extra, null, outcome.Kind);
            }
            catch (Exception ex)
            {
                Diag.Log("FixEngine：标记已修复文字颜色失败：" + ex.Message);
                // 染色是附加的，失败不影响修复本身
            }
        }

        // 给一段染颜色：before 为 null 表示这是新插进来的段落，整段染色；
        // 否则只染跟改前原文不一样的那部分。
        private static void MarkOne(object doc, int index, string before, MarkKind kind)
        {
            try
            {
                // 动态获取段落，不用强类型
                int count = (int)((dynamic)doc).Paragraphs.Count;
                // An index can point past the end once paragraphs have been removed, so it is
                // skipped rather than read.
                if (index < 1 || index > count) return;
                dynamic target = ((dynamic)doc).Paragraphs[index].Range;
                int start = (int)target.Start;
                string after = WordBridge.CleanParagraphText(Convert.ToString(target.Text) ?? string.Empty);
                if (string.IsNullOrEmpty(after)) return;

                int color = MarkOptions.WordColor;
                int from, to;
                if (kind == MarkKind.NewParagraph || before == null)
                {
                    from = start;
                    to = start + after.Length;   // 新插入的段落：整段染色
                }
                else
                {
                    string b = before ?? string.Empty;
                    // pre counts the leading characters that match, and post counts the trailing
                    // ones.
                    int pre = 0;
                    while (pre < b.Length && pre < after.Length && b[pre] == after[pre]) pre++;
                    int post = 0;
                    // post is limited to the length minus pre, so the prefix and suffix never
                    // overlap. For example, "abcd" becoming "abXcd" gives pre=2 and post=2, so
                    // only the X at start+2..start+3 is colored.
                    while (post < b.Length - pre && post < after.Length - pre
                        && b[b.Length - 1 - post] == after[after.Length - 1 - post]) post++;
                    // The prefix covering both whole strings means the text is identical.
                    if (pre == b.Length && pre == after.Length)
                    {
                        // 内容完全没变：只可能是纯格式修复（缩进、行距这类）。
                        // 那就不能什么都不标——用户修了却一点痕迹都没有。
                        // 整段染色。
                        if (kind != MarkKind.FormatOnly || !MarkOptions.MarkFormatOnly) return;
                        from = start;
                        to = start + after.Length;
                    }
                    else if (after.Length - pre - post <= 0)
                    {
                        // 只删了字、没有新文字可染 → 只染删除点附近一个字
                        from = start + Math.Max(0, pre - 1);
                        // Example: "abcd" becoming "abd" gives pre=2 and post=1, so nothing new
                        // remains to color. The span start+1..start+2, the "b" just before the
                        // deletion, is colored instead.
                        to = Math.Min(start + after.Length, from + 1);
                    }
                    else
                    {
                        from = start + pre;
                        to = start + after.Length - post;
                    }
                }
                if (to > from)
                    ((dynamic)doc).Range(from, to).Font.Color = color;
            }
            catch (Exception ex)
            {
                Diag.Log("FixEngine：标记第 " + index.ToString() + " 段颜色失败：" + ex.Message);
            }
        }
    }
}
