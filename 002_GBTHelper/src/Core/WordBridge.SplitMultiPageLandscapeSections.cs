/*
 * Finds landscape sections of a Word document that span more than one page and inserts a next-page
 * section break at each listed page after the first, so those pages fall into separate sections.
 * Errors are logged through Diag and never thrown; the result counts only breaks actually
 * inserted.
 */
using System;
using System.Collections.Generic;
using Word = Microsoft.Office.Interop.Word;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        private static int SplitMultiPageLandscapeSections(dynamic doc)
        {
            int splitCount = 0;
            try
            {
                int n = (int)doc.Sections.Count;
                for (int i = n; i >= 1; i--)   // 从后往前：插分节符不改变前面节的索引
                {
                    dynamic sec = doc.Sections[i];
                    if (Convert.ToInt32(sec.PageSetup.Orientation)
                        != (int)Word.WdOrientation.wdOrientLandscape) continue;

                    List<int> pages = PagesOfSection(doc, i, sec);
                    // A one-page section needs no break; the inner loop stops before index 0, the
                    // first listed page.
                    if (pages.Count <= 1) continue;

                    Diag.Log("WordBridge：横排节 " + i + " 跨 " + pages.Count + " 页，按页拆节");
                    for (int k = pages.Count - 1; k >= 1; k--)   // 从后往前：拆出的新节落在末尾，不影响前面节的索引
                    {
                        try
                        {
                            // GoTo with wdGoToPage and wdGoToAbsolute returns a range at the start
                            // of that absolute page number.
                            dynamic r = doc.Content.GoTo(1, 1, pages[k]);
                            if (r != null)
                            {
                                r.InsertBreak(2);                // wdSectionBreakNextPage
                                splitCount++;
                            }
                        }
                        catch (Exception exk)
                        {
                            Diag.Log("WordBridge：第 " + pages[k] + " 页处拆节失败（跳过）：" + exk.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An outer failure still returns the count reached so far.
                Diag.Log("WordBridge：按页拆分横排节失败（不影响刷新）：" + ex.Message);
            }
            return splitCount;
        }
    }
}
