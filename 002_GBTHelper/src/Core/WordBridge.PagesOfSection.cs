/*
 * Finds the pages a Word section occupies. It starts from the page holding the section's start and
 * walks back up to five pages while they still belong to the section. It then collects consecutive
 * matching pages forward, using PageNumberOf and PageBelongsToSection.
 */
using System;
using System.Collections.Generic;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        //  ---- 分页 ----

        /// <summary>节（0基下标 sectionIndex）实际占据的页码列表。
        /// 以节起点所在页为基准，先往前最多回看 5 页仍属于本节的页，
        /// 再从最早的那页起向后逐页收集属于本节的页码（不超过全文总页数）。
        /// </summary>
        private static List<int> PagesOfSection(dynamic doc, int sectionIndex, dynamic section)
        {
            var pages = new List<int>();
            try
            {
                int startPage = PageNumberOf(doc, (int)section.Range.Start);
                // A non-positive page number is treated as page 1.
                if (startPage <= 0) startPage = 1;
                // 全文总页数：用作向后收集的上限；读不到则只靠守卫计数
                int totalPages = 0;
                try { totalPages = Convert.ToInt32(doc.ComputeStatistics(2)); } // 2 = wdStatisticPages
                catch (Exception ex) { Diag.Log("WordBridge：读总页数失败（改用守卫上限）：" + ex.Message); }

                // 先从节起点页往前找仍属于本节的页（最多回看 5 页）
                int firstPage = startPage;
                int back = 0;
                // back++ < 5 is tested before PageBelongsToSection, so at most five earlier pages
                // are checked, and the walk stops at the first page outside the section.
                for (int p = startPage - 1; p >= 1 && back++ < 5 && PageBelongsToSection(doc, p, sectionIndex); p--)
                    firstPage = p;

                // 再从最早那页向后取连续属于本节的页码
                int guard = 0;
                // When totalPages stays 0, only the 300-step guard bounds the loop; for example, a
                // first page of 3 yields at most pages 3 to 302.
                for (int p = firstPage;
                     guard++ < 300 && (totalPages <= 0 || p <= totalPages) && PageBelongsToSection(doc, p, sectionIndex);
                     p++)
                    pages.Add(p);

                // 兜底
                if (pages.Count == 0) pages.Add(startPage);
            }
            catch (Exception ex)
            {
                Diag.Log("WordBridge：枚举横排节页码失败（按一页处理）：" + ex.Message);
                // Pages gathered before the failure are kept; only an empty list falls back to
                // page 1.
                if (pages.Count == 0) pages.Add(1);
            }
            return pages;
        }
    }
}
