/*
 * Searches a Word document backward for the last paragraph in a given style and turns its position
 * into a paragraph number; any failure yields -1.
 */
using System;
using System.IO.Compression;
using System.Linq;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        // ------------------------------------------------------------------
        // 工具
        // ------------------------------------------------------------------

        /// <summary>
        /// 按样式反向定位最后一个匹配段落，返回其段落序号（从 1 开始），未找到返回 -1。
        /// 查找范围默认全文；若传 beforePosition > 0，则仅在该位置之前搜索。
        /// </summary>
        public static int FindLastParagraphIndexByStyle(dynamic doc, string styleName, int beforePosition)
        {
            if (doc == null || string.IsNullOrEmpty(styleName))
                return -1;

            try
            {
                // A positive beforePosition caps the search; otherwise the search runs to the end
                // of the content.
                int searchEnd = beforePosition > 0
                    ? beforePosition
                    : Convert.ToInt32(doc.Content.End);
                dynamic rng = doc.Range(0, searchEnd);

                dynamic finder = rng.Find;
                finder.ClearFormatting();
                if (!TrySetFindStyle(finder, styleName))
                    return -1;

                // Empty text with Format on matches by style alone; searching backward without
                // wrapping makes the first hit the last one before searchEnd.
                finder.Text            = string.Empty;
                finder.Forward         = false;
                finder.Wrap            = 0;
                finder.Format          = true;
                finder.MatchWildcards  = false;
                finder.MatchCase       = false;

                // On success Execute moves rng onto the match, which the next line reads.
                if (!Convert.ToBoolean(finder.Execute())) return -1;

                int paraStart = Convert.ToInt32(rng.Paragraphs[1].Range.Start);
                // Counts the paragraphs from the document start to the match's paragraph, then
                // adds one.
                return Convert.ToInt32(doc.Range(0, paraStart).Paragraphs.Count) + 1;
            }
            catch (Exception ex)
            {
                Diag.Log($"WordBridge：按样式反向查找段落失败（{styleName}）：{ex.Message}");
                return -1;
            }
        }
    }
}
