/*
 * Removes the table-of-contents page from an open Word document inside an edit gate and reports
 * the result through the out message instead of throwing. The page-break and section state at the
 * title are read before anything is deleted, so they can be reapplied at the re-found title
 * position afterward.
 */
using System;

namespace GBTHelper.Core
{
    internal static partial class SkeletonBuilder
    {
        /// <summary>
        /// 删除目次页：定位目次标题，先删除其后的目录域，再重新定位目次标题，删除从该段到前置内容末尾的整块段落
        ///（原生删段未成功时改按段落范围删除），随后恢复目次处原有的分页 / 分节状态。
        /// 删除段数取段落总数的减少量，且不少于删除的目录域个数。
        /// </summary>
        public static bool DeleteTocPage(dynamic doc, out string message)
        {
            message = null;
            if (doc == null) { message = "没有打开的标准文件。"; return false; }

            try
            {
                using (WordBridge.EditGate(doc))
                {
                    int titleIdx = FindTocTitleIndex(doc);
                    // A non-positive index means no title was found, and nothing has been changed
                    // yet at this point.
                    if (titleIdx <= 0) { message = "未找到目次页标题。"; return false; }

                    // Counted before any deletion, so the final difference covers paragraphs lost
                    // to both the field removal and the block deletion.
                    int total = Convert.ToInt32(doc.Paragraphs.Count);
                    // Read now because the block deletion removes the paragraph whose formatting
                    // these flags describe.
                    bool startsNewPage = WordBridge.StartsNewPage(doc, titleIdx);
                    bool sectionAbove = IsSectionFirstContent(doc, titleIdx);
                    int start = ParagraphStart(doc, titleIdx);
                    int fieldsRemoved = DeleteTocFieldsAfter(doc, start);
                    // 删除目录域后段落序号会变化，重新定位目次标题。
                    int tocLine = FindTocTitleIndex(doc);
                    int removed = 0;
                    // If the title cannot be found again after the fields are removed, the block
                    // deletion and restore are skipped, and only the field count can make the
                    // result positive.
                    if (tocLine > 0)
                    {
                        int frontEnd = FindFrontMatterEnd(doc, tocLine);
                        bool deleted = false;
                        removed = DeleteParagraphBlock(doc, tocLine, frontEnd, out deleted);
                        if (!deleted)
                        {
                            // 原生删段未成功：按段落范围删除。
                            removed = DeleteParagraphRange(doc, tocLine, frontEnd);
                        }
                        RestorePageBreak(doc, tocLine, startsNewPage, sectionAbove);
                    }

                    int count = total - Convert.ToInt32(doc.Paragraphs.Count);
                    // Removing fields may not lower the paragraph count: 40 paragraphs before and
                    // after with 2 fields removed gives a count of 2, so success is still
                    // reported.
                    if (count < fieldsRemoved)
                    {
                        count = fieldsRemoved;
                    }
                    Diag.Log(string.Format("SkeletonBuilder：删除目次页 —— 删掉 {0} 段（其中目录域 {1} 个，标题段及余项 {2} 段）", (object)count, (object)fieldsRemoved, (object)removed));
                    if (count <= 0)
                    {
                        message = "删除目次页失败。";
                        return false;
                    }
                    message = "已删除目次页（含目录域），共 " + count.ToString() + " 行。" + BlankPageNote(sectionAbove);
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Any exception is reduced to its message for the caller.
                message = "删除目次页时出错：" + ex.Message;
                return false;
            }
        }
    }
}
