/*
 * Removes the page-break-before setting from empty paragraphs in a range of sections of a
 * late-bound Word document. A failure on one paragraph is logged and the loop goes on, and any
 * other failure is logged without being rethrown.
 */
using System;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {

        private static void ClearInheritedPageBreaks(
            dynamic doc, int fromSection, int toSection)
        {
            try
            {
                int sectionCount = (int)doc.Sections.Count;
                // Word sections are numbered from 1, so the bounds are clamped: asking for 0 to 9
                // in a five-section document covers 1 to 5, and reversed bounds do nothing.
                int a = Math.Max(1, fromSection);
                int b = Math.Min(toSection, sectionCount);
                if (b < a) return;

                // 取出转换新建段落的那一段文档范围。
                dynamic range = doc.Range(
                    doc.Sections[a].Range.Start,
                    doc.Sections[b].Range.End);
                // The count is read once, which holds because the loop only changes formatting and
                // never adds or removes paragraphs.
                int paraCount = (int)range.Paragraphs.Count;
                for (int i = 1; i <= paraCount; i++)
                {
                    try
                    {
                        dynamic para = range.Paragraphs[i];
                        // 只处理空段落。
                        if (Normalize(Convert.ToString(para.Range.Text)).Length > 0)
                        {
                            continue;
                        }
                        // Any nonzero value counts as a set page break; only 0 is skipped.
                        if (Convert.ToInt32(para.Range.ParagraphFormat.PageBreakBefore) == 0)
                        {
                            continue;
                        }
                        para.Range.ParagraphFormat.PageBreakBefore = false;
                    }
                    catch (Exception ex)
                    {
                        Diag.Log("静默忽略 [WordBridge.cs:4957 单段失败不影响其余段落]：" + ex.Message);
                        // 单段失败不影响其余段落
                    }
                }
            }
            catch (Exception ex)
            {
                Diag.Log("WordBridge：清理继承来的段前分页失败：" + ex.Message);
            }
        }
    }
}
