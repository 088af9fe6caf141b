/*
 * Builds parts of a Word document skeleton through WordBridge: it reads paragraph styles with
 * failures turned into empty text, attaches date pickers to paragraphs whose style names mention a
 * publication or implementation date, and inserts the table of contents and foreword ahead of the
 * standard title. InsertFrontMatter relies on the seeds landing in list order at the anchor, so
 * later paragraph indexes are found by offset from it.
 */
using System;
using System.Collections.Generic;

namespace GBTHelper.Core
{
    /// <summary>
    /// 结构生成器：所有 Word COM 与 WordBridge 的互调都走 dynamic；
    /// 对 SkeletonBuilder 自身成员的调用走显式静态类名。
    /// </summary>
    internal static partial class SkeletonBuilder
    {

        /// <summary>
        /// Returns an empty string when the style lookup yields null or throws, so callers can do
        /// substring tests without guarding.
        /// </summary>
        private static string SafeStyle(dynamic doc, int number)
        {
            try { return WordBridge.GetParagraphStyle(doc, number) ?? string.Empty; }
            catch { return string.Empty; }
        }

        /// <summary>给正文段落装上日期选择器：扫 [first,last] 段，段样式带"发布日期"或"实施日期"
        /// 的段装上对应的日期选择器。
        /// 返回实际装上的数量（0 = 没有候选段或全部装失败）。</summary>
        private static int BuildDateInputs(dynamic doc, int first, int last)
        {
            int built = 0;
            int paraCount;
            // If the paragraph count cannot be read, nothing is attempted; otherwise last is
            // clamped so the loop never asks for paragraphs past the end.
            try { paraCount = (int)doc.Paragraphs.Count; } catch { return 0; }
            if (last > paraCount) last = paraCount;
            for (int n = first; n <= last; n++)
            {
                string txt;
                try { txt = WordBridge.GetParagraphStyle(doc, n) ?? string.Empty; }
                catch { continue; }
                string kind = null;
                // Publication is tested first, so a style naming both dates gets the publication
                // picker.
                if (txt.IndexOf("发布日期", StringComparison.Ordinal) >= 0) kind = "发布";
                else if (txt.IndexOf("实施日期", StringComparison.Ordinal) >= 0) kind = "实施";
                if (kind != null && WordBridge.BuildDateGroup(doc, n, kind))
                {
                    built++;
                    Diag.Log("SkeletonBuilder：第 " + n + " 段已装上「" + kind + "」日期选择器");
                }
            }
            return built;
        }

        private static void InsertFrontMatter(dynamic doc, SkeletonReport report)
        {
            // 目次、前言插在「正文标准名称」那段之前
            int anchor = WordBridge.FindParagraph(doc, "GBalritro_正文标准名称", null);
            if (anchor < 0)
                anchor = WordBridge.FindParagraph(doc, "GBalritro_章标题", null);
            // An anchor of zero or less after both lookups falls back to the rank-1 anchor, and
            // then to paragraph 1.
            if (anchor <= 0)
            {
                anchor = SkeletonBuilder.AnchorForRank(doc, 1);
                Diag.Log("SkeletonBuilder：未找到「正文标准名称」定位锚，前置部分改用默认落位（第 " + anchor + " 段之前）。");
            }
            if (anchor <= 0) anchor = 1;

            var seeds = new List<ParagraphSeed>();
            seeds.Add(new ParagraphSeed("目次", "GBalritro_目录标题"));
            seeds.Add(new ParagraphSeed(TocToken, "GBalritro_标准正文"));
            seeds.Add(new ParagraphSeed("前言", "GBalritro_前言、引言标题"));
            foreach (string line in ForewordLines)
                seeds.Add(new ParagraphSeed(line, "GBalritro_标准正文"));

            int inserted = WordBridge.InsertBlockBefore(doc, anchor, seeds);
            if (inserted <= 0) { Diag.Log("SkeletonBuilder：前置部分插入失败。"); return; }

            report.Pages.Add("目次页（含目录域）");

            // 前言换页：「前言」是插入块的第三段
            int tocBodyIdx = anchor + 2;
            WordBridge.SetPageBreakBefore(doc, tocBodyIdx, true);
            report.Pages.Add("前言页");

            int nameNow = WordBridge.FindParagraph(doc, "GBalritro_正文标准名称", null);
            // The title paragraph moved down after insertion; if it cannot be found again, anchor
            // + inserted estimates its index, e.g. 5 + 8 = 13.
            SkeletonBuilder.BreakBeforeIfNeeded(doc, nameNow > 0 ? nameNow : anchor + inserted);
        }

    }
}
