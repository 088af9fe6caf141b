/*
 * After a paragraph is removed from a Word document driven through late-bound COM, these helpers
 * tidy the page break of the paragraph that follows. IsSectionFirstContent decides whether that
 * paragraph is now the first text in its section. RestorePageBreak uses that answer, plus whether
 * a break existed before, to clear or re-add page-break-before. BlankPageNote turns the same
 * answer into a note for the user.
 */
namespace GBTHelper.Core;

using System;

internal static partial class SkeletonBuilder
{
    // ================================================================
    // 删除后的分页收拾
    // ================================================================

    /// <summary>
    /// 第 index 段是否是本节的第一段有字的段落：
    /// 往前最多看 20 段，先碰到别的节就算是，先碰到有字的段落就不算。
    /// </summary>
    private static bool IsSectionFirstContent(object doc, int index)
    {
        try
        {
            dynamic d = doc;
            // Information(2) gives the section number at the range's end, so comparing it with
            // earlier paragraphs finds the section boundary.
            int section = Convert.ToInt32(d.Paragraphs[index].Range.Information(2)); // wdActiveEndSectionNumber
            // Paragraphs are 1-based, so the scan stops at paragraph 1 or 20 back: index 5 scans 4
            // down to 1, index 30 scans 29 down to 10.
            int stop = Math.Max(1, index - 20);
            for (int i = index - 1; i >= stop; i--)
            {
                if (Convert.ToInt32(d.Paragraphs[i].Range.Information(2)) != section) return true;

                string text = (WordBridge.GetParagraphText(d, i) ?? string.Empty).Trim();
                if (text.Length > 0) return false;
            }
            // Hitting the scan limit with only blank paragraphs counts as not first, and so does
            // index 1, where the loop never runs.
            return false;
        }
        catch (Exception ex)
        {
            Diag.Log("SkeletonBuilder：判断是否本节首段失败（按否处理）：" + ex.Message);
            return false;
        }
    }

    /// <summary>
    /// 删除之后收拾下一段的段前分页：
    /// 下一段已到节首时清掉多余的段前分页；原来有分页而下一段不再起新页时补上。
    /// </summary>
    private static void RestorePageBreak(object doc, int nextIndex, bool hadBreak, bool sectionFirst)
    {
        try
        {
            dynamic d = doc;
            // An index past the end, as after deleting the last paragraph, leaves nothing to fix.
            if (nextIndex < 1 || nextIndex > (int)d.Paragraphs.Count) return;

            bool startsNewPage = WordBridge.StartsNewPage(d, nextIndex);
            if (sectionFirst)
            {
                // A section start already begins a new page, so an extra break here would add a
                // blank page.
                if (startsNewPage)
                {
                    WordBridge.SetPageBreakBefore(d, nextIndex, false);
                    Diag.Log("SkeletonBuilder：下一段已顶到节首，清掉它的段前分页（否则多一张空白页）");
                }
                return;
            }

            // A break that existed before but no longer starts a page is put back on the next
            // paragraph.
            if (hadBreak && !startsNewPage)
            {
                WordBridge.SetPageBreakBefore(d, nextIndex, true);
                Diag.Log("SkeletonBuilder：已把段前分页补到下一页要素");
            }
        }
        catch (Exception ex)
        {
            Diag.Log("SkeletonBuilder：删除后的分页收拾失败：" + ex.Message);
        }
    }

    /// <summary>下一段到了节首时，附上一句关于空白页的说明；否则为空。</summary>
    private static string BlankPageNote(bool sectionFirst)
    {
        if (!sectionFirst) return string.Empty;
        return "\r\n\r\n提示：若仍见一张空白页，那是双面排版下「节从奇数页开始」自动补的，不是残留。";
    }
}
