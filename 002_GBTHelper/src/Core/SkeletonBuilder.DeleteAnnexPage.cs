/*
 * Deletes one annex page, from the paragraph at annexIndex to the end found by
 * FindMajorElementEnd, then repairs the document around the gap. The page-break and section state
 * at that paragraph is read before deletion and restored afterward, and table numbers in later
 * annexes are then renumbered. A style-then-text lookup finds the table-of-contents title.
 */
using System;

namespace GBTHelper.Core
{
    internal static partial class SkeletonBuilder
    {
        /// <summary>
        /// 删除附录页。附录页最小删除单位（AnnexPage）：一页附录的所有内容从附录小标题起到本页最后一段为止。
        /// 删除后恢复分页，并让后面附录的表编号按新字母重编。
        /// </summary>
        public static bool DeleteAnnexPage(dynamic doc, int annexIndex, out string message)
        {
            message = null;
            if (doc == null) { message = "没有打开的标准文件。"; return false; }
            try
            {
                using (WordBridge.EditGate(doc))
                {
                    // Found indexes are positive, so zero or below means no annex page was
                    // located.
                    if (annexIndex <= 0) { message = "未找到附录页。"; return false; }
                    // 删除前的分节状态
                    bool totalScBefore = WordBridge.StartsNewPage(doc, annexIndex);
                    // Both states must be read before deleting, because the paragraph they
                    // describe is gone afterward and RestorePageBreak needs them.
                    bool bodyScBefore = IsSectionFirstContent(doc, annexIndex);
                    int last = FindMajorElementEnd(doc, annexIndex);
                    bool blockDeleted = false;
                    int deleted = DeleteParagraphBlock(doc, annexIndex, last, out blockDeleted);   // 分节符前不动
                    if (!blockDeleted) deleted = DeleteParagraphRange(doc, annexIndex, last);      // 退回整段：包括分节符也删
                    // A count of zero or less from whichever deletion attempt ran is treated as
                    // failure.
                    if (deleted <= 0) { message = "删除附录页失败。"; return false; }
                    RestorePageBreak(doc, annexIndex, totalScBefore, bodyScBefore);
                    Diag.Log(string.Format("SkeletonBuilder：删除附录页 —— 删掉 {0} 段（{1}..{2}）", deleted, annexIndex, last));
                    int renum = RenumberAnnexTableNumbers(doc);
                    message = "已删除附录页（共 " + deleted + " 行）。" + BlankPageNote(bodyScBefore)
                        + (renum > 0 ? "\r\n后面附录的表编号已按新字母重排（" + renum + " 份编号序列）。" : string.Empty);
                    return true;
                }
            }
            catch (Exception ex) { message = "删除附录页时出错：" + ex.Message; return false; }
        }

        /// <summary>
        /// “目次”标题在正文中的段落下标。
        /// [10.2.12]：优先按样式找，找不到再按“目次”文字找。
        /// </summary>
        private static int FindTocTitleIndex(dynamic doc)
        {
            // [10.2.12]：优先按样式找，找不到再按“目次”文字找
            int idx = WordBridge.FindParagraphByStyleName(doc, "GBalritro_目录标题");
            // Only a positive index counts as found; otherwise the text search result is returned
            // as it is.
            if (idx > 0) return idx;
            return WordBridge.FindParagraphByText(doc, "目次");
        }
    }
}
