/*
 * Lists the page numbers a document section occupies. It starts from a page number read from the
 * section's range, then confirms neighbouring pages with SectionOfPage. Any failure is logged, and
 * the result falls back to page 1.
 */
using System;
using System.Collections.Generic;
using Microsoft.Office.Interop.Word;

namespace GBTHelper.Diagnostics
{
    // 横向页面排查实验室（项130）：查现有横向页的水平/垂直定位、解析正文+表格的尺寸、
    // 扫描「底部超出表格」的脚注页，交互式校准。必须走 EnableObjectModelDispatch。
    internal static partial class LandscapeLab
    {
        // 拿节所占的页码：从节范围的起始页向前、向后用 SectionOfPage 校验；失败返回 1。
        private static List<int> PagesOf(dynamic doc, int sectionIndex)
        {
            List<int> pages = new List<int>();
            try
            {
                dynamic range = doc.Sections[sectionIndex].Range;
                int startPage = Convert.ToInt32(range.Information(3));
                // A non-positive page number is clamped to 1 so the walks start on a valid page.
                if (startPage <= 0) startPage = 1;
                int endPage = 0;
                // If PageCount throws, endPage stays 0, so the forward walk is bounded only by its
                // 200-step guard.
                try { endPage = PageCount(doc); } catch { }
                // 向前回溯（最多 5 页），找到本节真正的起始页
                int firstPage = startPage;
                int p = startPage - 1;
                int guard = 0;
                // The guard allows at most five steps back: starting at page 10, only pages 9 down
                // to 5 are checked.
                while (p >= 1 && guard++ < 5 && SectionOfPage(doc, p) == sectionIndex)
                {
                    firstPage = p;
                    p--;
                }
                // 从起始页向后枚举，直到不再属于本节或超出总页数
                p = firstPage;
                guard = 0;
                while (guard++ < 200 && (endPage <= 0 || p <= endPage) && SectionOfPage(doc, p) == sectionIndex)
                {
                    pages.Add(p);
                    p++;
                }
            }
            catch (Exception ex) { Diag.Log("LandscapeLab：枚举节 " + sectionIndex + " 页码失败：" + ex.Message); }
            // Callers always receive at least one page, even after an exception or when no page
            // matched.
            if (pages.Count == 0) pages.Add(1);
            return pages;
        }
    }
}
