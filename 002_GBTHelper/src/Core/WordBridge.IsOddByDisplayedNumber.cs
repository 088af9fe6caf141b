/*
 * Reads page-number facts from a Word document through late-bound calls, each method catching
 * failures and returning a fallback instead of throwing. One decides odd or even from the
 * displayed page number, another gives the physical page of a character position, and a third
 * checks that a physical page exists and starts in a given section. They share no state.
 */
using System;

namespace GBTHelper.Core
{
    /// <summary>
    /// 以 dynamic 后期绑定读取 Word 文档页码信息。
    /// Range.Information 参数：1 = wdActiveEndAdjustedPageNumber（显示页码），
    /// 3 = wdActiveEndPageNumber（物理页码）。
    /// </summary>
    internal static partial class WordBridge
    {
        private static bool IsOddByDisplayedNumber(object doc, int pageNo)
        {
            try
            {
                // Jumps to the start of absolute page pageNo (what 1 = page, which 1 = absolute).
                dynamic ws = ((dynamic)doc).Content.GoTo(1, 1, pageNo);
                if (ws != null)
                {
                    int d = Convert.ToInt32(ws.Information(1)); // wdActiveEndAdjustedPageNumber
                    // Non-positive displayed numbers fall through to physical parity; displayed 7
                    // on physical page 4 counts as odd.
                    if (d > 0) return d % 2 == 1;
                }
            }
            catch (Exception ex) { Diag.Log("WordBridge：读第 " + pageNo + " 页显示页码失败（按物理页序判单双）：" + ex.Message); }
            return pageNo % 2 == 1;
        }

        private static int PageNumberOf(object doc, int position)
        {
            try
            {
                // Negative positions clamp to the document start, so -5 reads the page of position
                // 0.
                if (position < 0) position = 0;
                dynamic range = ((dynamic)doc).Range(position, position);
                return Convert.ToInt32(range.Information(3)); // wdActiveEndPageNumber
            }
            catch
            {
                // Zero marks failure.
                return 0;
            }
        }

        /// <summary>
        /// 判定指定物理页是否存在，且该页起始处所在节的序号等于 sectionIndex。
        /// </summary>
        private static bool PageBelongsToSection(object doc, int pageNo, int sectionIndex)
        {
            try
            {
                dynamic ws = ((dynamic)doc).Content.GoTo(1, 1, pageNo);
                if (ws == null) return false;
                // Landing on a different physical page means pageNo was not reached, such as past
                // the document's end.
                if (Convert.ToInt32(ws.Information(3)) != pageNo) return false; // wdActiveEndPageNumber
                // Sections is 1-based, so item 1 is the section where the page begins.
                return Convert.ToInt32(ws.Sections[1].Index) == sectionIndex;
            }
            catch
            {
                return false;
            }
        }
    }
}
