/*
 * Removes a titled page from an open Word document: it finds the title paragraph, notes the page
 * layout around it, deletes from the title through the end of its body, then puts the page break
 * back. Every failure, thrown or not, ends as a false return with the reason in the out message.
 */
namespace GBTHelper.Core
{
    internal static partial class SkeletonBuilder
    {
        /// <summary>
        /// 删除一页及该页内全部内容。
        /// 未找到该页标题或未删掉任何段落时返回失败。
        /// </summary>
        private static bool DeleteElementPage(dynamic doc, string title, string[] titleStyles,
                                              out string message)
        {
            message = null;
            if (doc == null)
            {
                message = "没有打开的标准文件。";
                return false;
            }

            try
            {
                // The gate is disposed on every return inside this block, and also before the
                // catch runs.
                using (WordBridge.EditGate(doc))
                {
                    int titleIndex = FindElementTitle(doc, title, titleStyles);
                    if (titleIndex <= 0)
                    {
                        // 未找到该页标题：返回失败。
                        message = "未找到" + title + "页标题。";
                        return false;
                    }

                    // Both flags are read before anything is deleted, because afterwards
                    // titleIndex points at whatever followed the page.
                    bool isFirstContent = WordBridge.StartsNewPage(doc, titleIndex);
                    bool keepBlank = IsSectionFirstContent(doc, titleIndex);
                    int bodyEnd = FindFrontMatterEnd(doc, titleIndex);

                    bool pageBreakBeforeDeleted;
                    int deleted = DeleteParagraphBlock(doc, titleIndex, bodyEnd,
                                                       out pageBreakBeforeDeleted);
                    // 整块删除未完成时，按段落范围补删。
                    if (!pageBreakBeforeDeleted)
                    {
                        // The range pass's count replaces the block pass's count; the two are not
                        // added.
                        deleted = DeleteParagraphRange(doc, titleIndex, bodyEnd);
                    }

                    if (deleted <= 0)
                    {
                        message = "删除" + title + "页失败。";
                        return false;
                    }

                    // Runs only after at least one paragraph was removed, using the flags captured
                    // earlier.
                    RestorePageBreak(doc, titleIndex, isFirstContent, keepBlank);

                    Diag.Log(string.Format("SkeletonBuilder：删除{0}页 —— 删掉 {1} 段（{2}..{3}）",
                                           title, deleted, titleIndex, bodyEnd));
                    message = "已删除" + title + "页（共 " + deleted + " 行）。" +
                              BlankPageNote(keepBlank);
                    return true;
                }
            }
            catch (System.Exception ex)
            {
                // The exception text is passed on to the caller.
                message = "删除" + title + "页时出错：" + ex.Message;
                return false;
            }
        }
    }
}
