/*
 * Adds rotated field boxes to landscape pages that lack a header box or page-number box, leaving
 * existing content alone, and returns how many boxes it added. EvaluateLandscapePages supplies
 * per-page state. Each page flagged Missing gets a page anchor and an odd/even flag, then up to
 * two AddRotatedFieldBox calls: one for a header (STYLEREF field) and one for a footer (PAGE
 * field). An exception is logged, and the count reached so far is returned.
 */
using System;
using System.Collections.Generic;

namespace GBTHelper.Core
{
    /// <summary>
    /// Word 文档操作的集中入口。文档对象按 dynamic 传入，成员调用在运行时经动态分派完成。
    /// </summary>
    internal static partial class WordBridge
    {
        /// <summary>横排页只补缺：对缺少书眉框或页码框的横排页追加旋转字段框，已有内容不动；返回新增的框数。</summary>
        internal static int FillMissingLandscapeBoxes(dynamic doc)
        {
            // A null document returns zero without logging.
            if (doc == null) return 0;

            // This counter survives an exception partway through, so the caller still learns how
            // many boxes were inserted before the failure.
            int touched = 0;

            try
            {
                List<WordBridge.LandscapePageState> pages = WordBridge.EvaluateLandscapePages(doc);
                if (pages.Count == 0)
                    return 0;

                foreach (WordBridge.LandscapePageState page in pages)
                {
                    if (!page.Missing) // 横排页只补缺：没有缺框的页直接跳过
                        continue;

                    dynamic section = doc.Sections[page.SectionIndex];
                    object firstPage = null;
                    // If no anchor is found for this page number, the page is skipped silently and
                    // adds nothing to the count.
                    if (WordBridge.TryPageAnchor(doc, page.PageNo, out firstPage))
                    {
                        bool oddPage = WordBridge.IsOddByDisplayedNumber(doc, page.PageNo);
                        // A page missing both boxes passes both checks, so touched rises by 2 for
                        // it.
                        if (page.NeedHeader && !page.HasHeader)
                        {
                            WordBridge.AddRotatedFieldBox(
                                doc,
                                section,
                                true,
                                oddPage,
                                page.SectionIndex,
                                "STYLEREF  GBalritro_文件编号  \\* MERGEFORMAT",
                                firstPage,
                                page.PageNo);
                            touched += 1;
                        }
                        if (page.NeedFooter && !page.HasFooter)
                        {
                            // The false argument selects the footer position, paired with the PAGE
                            // field.
                            WordBridge.AddRotatedFieldBox(
                                doc,
                                section,
                                false,
                                oddPage,
                                page.SectionIndex,
                                "PAGE  \\* MERGEFORMAT",
                                firstPage,
                                page.PageNo);
                            touched += 1;
                        }
                    }
                }

                if (touched > 0)
                    Diag.Log("WordBridge：横排页只补缺，新增 " + touched + " 个框（未动已有内容）");
            }
            catch (Exception error)
            {
                // Boxes added before the failure stay in the document.
                Diag.Log("WordBridge：补横排页书眉页码失败：" + error.Message);
            }

            return touched;
        }
    }
}
