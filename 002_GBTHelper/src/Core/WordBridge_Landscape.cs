/*
 * Counts landscape sections and pages missing header page numbers from the per-page states that
 * EvaluateLandscapePages returns, then renders the missing pages as a sorted summary. Any
 * exception is logged and treated as no problem.
 */
using System;
using System.Collections.Generic;

namespace GBTHelper.Core
{
    // 非正文横排节（表头缩表横向页）页面内检查。
    internal static partial class WordBridge
    {
        // 汇总非正文横排节的逐页求值结果：统计横排节数与缺失书眉页码的页。
        internal static LandscapeInspection InspectLandscapeBoxes(dynamic doc)
        {
            var result = new LandscapeInspection();
            // A null document returns the default inspection without evaluating any pages.
            if (doc == null) return result;
            try
            {
                List<LandscapePageState> states = EvaluateLandscapePages(doc);
                // A set, so several pages of one section count once; pages in sections 3, 3 and 5
                // give 2 sections.
                var sections = new HashSet<int>();
                var missing = new List<int>();
                foreach (LandscapePageState p in states)
                {
                    sections.Add(p.SectionIndex);
                    if (p.Missing) missing.Add(p.PageNo); // 按真实页码记录
                }
                result.LandscapeSections = sections.Count;
                result.MissingPages = missing.Count;
                result.Detail = DescribePages(missing);
            }
            catch (Exception ex)
            {
                Diag.Log("WordBridge：检查横排页书眉页码失败（按无问题处理）：" + ex.Message);
            }
            return result;
        }

        // 将页码列表渲染为可读摘要：「第 12、13 页」或「第 1、2、3、4、5、6 等 8 页」。
        // 输入可能未排序，内部先排序，保证展示稳定。
        private static string DescribePages(List<int> pages)
        {
            if (pages == null || pages.Count == 0) return string.Empty;
            // Sorting a copy leaves the caller's list in its original order.
            var sorted = new List<int>(pages);
            sorted.Sort();
            var sb = new System.Text.StringBuilder();
            // At most six numbers are listed; eight missing pages show the first six followed by
            // "等 8 页".
            int show = Math.Min(sorted.Count, 6);
            for (int i = 0; i < show; i++)
            {
                if (i > 0) sb.Append("、");
                sb.Append(sorted[i]);
            }
            if (sorted.Count > show)
                return "第 " + sb + " 等 " + sorted.Count + " 页";
            return "第 " + sb + " 页";
        }
    }
}
