/*
 * Both helpers inspect a Word document through late-bound calls: one finds the last paragraph
 * index still inside section 1, and the other looks for cover-page styles near the start; both
 * give their empty result if the paragraph count cannot be read.
 */
using Microsoft.Office.Interop.Word;
using System;
using System.Linq;
using GBTHelper.Core;

namespace GBTHelper.Core
{
    /// <summary>
    /// 骨架构建器：将 Word 文档转换为标准 GB/T 骨架格式
    /// </summary>
    internal static partial class SkeletonBuilder
    {
        // 第一节末尾段落索引（读取失败时返回 0）
        private static int CoverBlockEnd(dynamic doc)
        {
            int total;
            try { total = doc.Paragraphs.Count; }
            catch { return 0; }

            int end = 0;
            for (int i = 1; i <= total; i++)
            {
                try
                {
                    // Paragraphs are 1-based. The scan stops at the first paragraph outside
                    // section 1 or at any error, so end stays 0 if paragraph 1 fails.
                    if (Convert.ToInt32(doc.Paragraphs[i].Range.Sections[1].Index) != 1)
                        break;
                    end = i;
                }
                catch { break; }
            }
            return end;
        }

        // ─── 判断是否有封面页 ───────────────────────────
        private static bool HasCoverPage(dynamic doc)
        {
            int total;
            try { total = doc.Paragraphs.Count; }
            catch { return false; }

            // Only the first 40 paragraphs are checked, so cover styles used later are not seen.
            int limit = Math.Min(total, 40);
            for (int i = 1; i <= limit; i++)
            {
                string style = SafeStyle(doc, i);
                if (style == "GBalritro_标准标志" ||
                    style == "GBalritro_ICS" ||
                    style == "GBalritro_文件编号" ||
                    style == "GBalritro_封面标准分类号")
                    return true;
            }
            return false;
        }
    }
}
