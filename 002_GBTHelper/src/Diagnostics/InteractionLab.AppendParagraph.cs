/*
 * Appends one paragraph at the end of a late-bound document, optionally styles it, then writes the
 * text, returning the new paragraph's 1-based index or -1 on any failure.
 */
using System;

namespace GBTHelper.Diagnostics
{
    internal static partial class InteractionLab
    {
        /// <summary>
        /// 往文档末尾写一行文本，并尝试给该段落套用指定样式
        /// （套样式失败时静默忽略，不抛异常）。返回写入的段落索引（1-based），失败返回 -1。
        /// </summary>
        private static int AppendParagraph(dynamic doc, string text, string styleName)
        {
            try
            {
                // 在文档末尾添加一个新段落
                doc.Content.InsertParagraphAfter();
                // The freshly inserted paragraph is the last one, so the count is its index; a
                // document with 5 paragraphs yields 6.
                int paraIndex = Convert.ToInt32(doc.Paragraphs.Count);
                dynamic newRange = doc.Paragraphs[paraIndex].Range;

                if (!string.IsNullOrEmpty(styleName))
                {
                    // A rejected style name is only logged, so the text is still written.
                    try { newRange.Style = styleName; }
                    catch (Exception ex) { Diag.Log("静默忽略 [AppendParagraph 套样式]：" + ex.Message); }
                }

                if (!string.IsNullOrEmpty(text))
                    newRange.InsertBefore(text);

                return paraIndex;
            }
            catch (Exception ex)
            {
                Diag.Log("InteractionLab：AppendParagraph 失败：" + ex.Message);
                // Callers must treat -1 as no paragraph written.
                return -1;
            }
        }
    }
}
