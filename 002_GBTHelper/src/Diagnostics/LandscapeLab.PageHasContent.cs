/*
 * Word's GoTo moves a range to an absolute page number; one helper checks that the range really
 * ends on that page, and the other returns the index of its first section.
 */
using System;
using NativeWord = Microsoft.Office.Interop.Word;

namespace GBTHelper.Diagnostics
{
    /// <summary>
    /// Ad hoc scratch module for probing Word page-layout questions.
    /// </summary>
    internal static partial class LandscapeLab
    {
        private static bool PageHasContent(dynamic doc, int page)
        {
            try
            {
                dynamic r = doc.Content.GoTo(
                    (int)NativeWord.WdGoToItem.wdGoToPage,
                    (int)NativeWord.WdGoToDirection.wdGoToAbsolute, page);
                if (r == null) return false;
                // The page counts as having content only when the range's active end reports the
                // requested page, so asking for page 5 and getting a range that ends on page 4
                // gives false.
                return Convert.ToInt32(r.Information((int)NativeWord.WdInformation.wdActiveEndPageNumber)) == page;
            }
            catch (Exception ex) { Diag.Log("LandscapeLab：判空白页失败（按有内容处理）：" + ex.Message); return true; }
        }

        private static int SectionOfPage(dynamic doc, int page)
        {
            try
            {
                dynamic r = doc.Content.GoTo(
                    (int)NativeWord.WdGoToItem.wdGoToPage,
                    (int)NativeWord.WdGoToDirection.wdGoToAbsolute, page);
                if (r == null) return -1;
                // Word collections are 1-based, so Sections[1] is the first section the range
                // touches.
                int si = Convert.ToInt32(r.Sections[1].Index);
                return si;
            }
            catch { return -1; }
        }
    }
}
