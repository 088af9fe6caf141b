/*
 * Refreshes the document's tables of contents and appends an annex block when the document has
 * none, all through late-bound Word calls. UpdateTocField merges annex headings first, then
 * updates each table of contents, and tidies annex entries only if at least one update succeeded;
 * each step that fails is logged and does not stop the next. InsertBackMatter tries two lookups
 * for an existing annex identifier paragraph before appending anything, and records the new page
 * in the report.
 */
using System;

namespace GBTHelper.Core
{
    internal static partial class SkeletonBuilder
    {
        private static bool UpdateTocField(dynamic doc)
        {
            bool done = false;
            try { WordBridge.MergeAnnexHeadings(doc); }
            catch (Exception ex) { Diag.Log("SkeletonBuilder：合并附录头失败：" + ex.Message); }

            try
            {
                dynamic tocs = doc.TablesOfContents;
                int count = (int)tocs.Count;
                // Word collections are 1-based. With zero tables of contents, done stays false and
                // the method returns false.
                for (int i = 1; i <= count; i++) { tocs[i].Update(); done = true; }
            }
            catch (Exception ex)
            {
                Diag.Log("SkeletonBuilder：更新目次域失败（作者可自行按 F9）：" + ex.Message);
            }

            if (done)
            {
                Diag.Log("SkeletonBuilder：目次域已更新");
                try { WordBridge.CompactAnnexTocEntries(doc); }
                catch (Exception ex) { Diag.Log("SkeletonBuilder：整理目次附录条目失败：" + ex.Message); }
            }
            return done;
        }

        // ---------------------------------------------------------------------
        // 附录标识 / 条头
        // ---------------------------------------------------------------------

        private static void InsertBackMatter(dynamic doc, SkeletonReport report)
        {
            int anchor = WordBridge.FindParagraph(doc, "GBalritro_附录标识", null);
            if (anchor <= 0)
            {
                // Falls back to a lookup by style name when the first search returns a
                // non-positive index.
                anchor = FindParagraphByStyleName(doc, "GBalritro_附录标识");
            }

            if (anchor > 0)
            {
                Diag.Log("SkeletonBuilder：已有附录（第 " + anchor + " 段），不再追加");
                return;
            }

            int idx = WordBridge.AppendParagraph(doc, string.Empty, "GBalritro_附录标识");
            // A non-positive index means the append failed, so no annex is built and the report is
            // left unchanged.
            if (idx <= 0) return;

            EnsureAutoNumber(doc, idx, "附录 A");
            WordBridge.BuildAnnexHeading(doc, idx, "（规范性）", FillMark);
            WordBridge.SetPageBreakBefore(doc, idx, true);
            WordBridge.AppendParagraph(doc, "一般规定", "GBalritro_附录一级条标题");
            WordBridge.AppendParagraph(doc, "（编写附录内容。）", "GBalritro_标准正文");

            report.Pages.Add("附录页");
        }
    }
}
