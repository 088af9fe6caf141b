/*
 * Appends a bibliography page at the end of the document, made of a title forced onto a new page
 * and one empty entry paragraph, and skips everything when AlreadyExists reports that one is
 * present.
 */
namespace GBTHelper.Core
{
    internal static partial class SkeletonBuilder
    {
        private static bool InsertBibliographyPage(object doc, out string message)
        {
            if (AlreadyExists(doc, "GBalritro_参考文献标题", "参考文献页", out message))
            {
                return true;
            }

            int titlePos = WordBridge.AppendParagraph(doc, "参考文献", "GBalritro_参考文献标题");
            // A non-positive position means the title was not added, so no page break or entry is
            // applied.
            if (titlePos <= 0)
            {
                message = "参考文献页插入失败。";
                return false;
            }

            WordBridge.SetPageBreakBefore(doc, titlePos, true);
            // The return value is ignored, so a failed entry insert still reports success.
            WordBridge.AppendParagraph(doc, string.Empty, "GBalritro_参考文献条目");

            message = "已在文末生成参考文献页（条目的 [1][2] 编号由样式自动生成）。";
            return true;
        }
    }
}
