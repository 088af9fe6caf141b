/*
 * Inserts a missing required section of a standard (scope, normative references, or terms and
 * definitions) into a Word document through late-bound COM calls. InsertSection takes the section
 * title from the issue payload and asks TryGetRequiredSectionSpec for its chapter number and
 * standard intro sentence. It then uses ChapterNumberOf to find the first chapter heading with a
 * higher number, inserts the title and intro before it, and styles the new paragraphs. Errors from
 * the Word calls come back as FixOutcome.Fail instead of being thrown.
 */
using System;
using GBTHelper.Core;

namespace GBTHelper.Rules
{
    /// <summary>
    /// 执行引擎：把 Issue 变成真正对文档做的修改。
    /// 所有修改带 MarkKind，方便在句末批注里写清楚改了什么。
    /// </summary>
    internal static partial class FixEngine
    {
        /// <summary>补入缺失的必备章节。</summary>
        internal static FixOutcome InsertSection(dynamic doc, Issue issue)
        {
            var p = issue.Payload as CheckEngine.SectionPayload;
            if (p == null || string.IsNullOrEmpty(p.SectionTitle))
                return FixOutcome.Fail("缺少修复上下文。");

            int chapterNo;
            string intro;
            // Only the three titles in TryGetRequiredSectionSpec have a known chapter; any other
            // title fails so the user places it by hand.
            if (!TryGetRequiredSectionSpec(p.SectionTitle, out chapterNo, out intro))
                return FixOutcome.Fail("“" + p.SectionTitle + "”的章号在标准中没有规定，请手工补写并调整到正确位置。");

            try
            {
                int paraCount = (int)doc.Paragraphs.Count;
                if (paraCount <= 0) return FixOutcome.Fail("文档没有可插入的位置。");

                // 找插入位置：第一个章节号大于本章的章标题之前；找不到就插在最后一段之前
                int insertBefore = paraCount;
                // Word paragraph indices are 1-based. For example, inserting chapter 3 into a
                // document whose headings are "1 …", "2 …" and "4 …" stops at the "4 …" heading.
                // If no heading has a number above chapterNo, insertBefore stays at paraCount,
                // which is before the last paragraph.
                for (int i = 1; i <= paraCount; i++)
                {
                    int ch = ChapterNumberOf(doc, i);
                    if (ch > chapterNo) { insertBefore = i; break; }
                }

                // Each "\r" ends a Word paragraph, so the block adds one paragraph for the title
                // and a second one when there is an intro.
                string block = string.IsNullOrEmpty(intro) ? p.SectionTitle + "\r" : p.SectionTitle + "\r" + intro + "\r";
                dynamic at = doc.Paragraphs[insertBefore].Range;
                // Collapsing to the start makes the block go in front of the target paragraph's
                // text instead of replacing it.
                at.Collapse(1); // wdCollapseStart
                at.InsertBefore(block);

                int newPA = 0;
                // newPA is 1 or 2, so the new paragraphs are insertBefore through insertBefore +
                // newPA - 1.
                foreach (char c in block) if (c == '\r') newPA++;
                int total = (int)doc.Paragraphs.Count;
                for (int i = insertBefore; i < insertBefore + newPA && i <= total; i++)
                {
                    string t = GBTHelper.Core.WordBridge.GetParagraphText(doc, i).Trim();
                    if (string.IsNullOrEmpty(t)) continue;
                    try
                    {
                        // The paragraph that matches the title gets the chapter-heading style, so
                        // later ChapterNumberOf scans recognise it. Other new paragraphs get the
                        // body style.
                        doc.Paragraphs[i].Style =
                            string.Equals(t, p.SectionTitle, StringComparison.Ordinal) ? "GBalritro_章标题" : "GBalritro_标准正文";
                    }
                    catch (Exception ex)
                    {
                        // 避免静默失败：记录原因便于排查样式套用失败问题
                        Diag.Log("静默忽略 [FixEngine.cs 插入要素样式套用失败不影响内容已插入]：" + ex.Message);
                    }
                }

                var outOk = FixOutcome.Ok("已补入第 " + chapterNo + " 章要素“" + p.SectionTitle + "”");
                outOk.Kind = MarkKind.NewParagraph;
                outOk.ParagraphNumber = insertBefore;
                // The title paragraph becomes ParagraphNumber, and an intro paragraph, if there is
                // one, is recorded as an extra.
                for (int i = insertBefore + 1; i < insertBefore + newPA && i <= total; i++) outOk.AddExtra(i);
                return outOk;
            }
            catch (Exception ex)
            {
                return FixOutcome.Fail("插入要素失败：" + ex.Message);
            }
        }

        /// <summary>
        /// On a miss, chapterNumber is 0 and intro is empty. Scope (chapter 1) has no intro.
        /// </summary>
        private static bool TryGetRequiredSectionSpec(string sectionTitle, out int chapterNumber, out string intro)
        {
            chapterNumber = 0;
            intro = string.Empty;
            if (string.Equals(sectionTitle, "范围", StringComparison.Ordinal))
            {
                chapterNumber = 1;
                return true;
            }
            if (string.Equals(sectionTitle, "规范性引用文件", StringComparison.Ordinal))
            {
                chapterNumber = 2;
                intro = "下列文件中的内容通过文中的规范性引用而构成本文件必不可少的条款。其中，注日期的引用文件，仅该日期对应的版本适用于本文件；不注日期的引用文件，其最新版本（包括所有的修改单）适用于本文件。";
                return true;
            }
            if (string.Equals(sectionTitle, "术语和定义", StringComparison.Ordinal))
            {
                chapterNumber = 3;
                intro = "下列术语和定义适用于本文件。";
                return true;
            }
            return false;
        }

        /// <summary>段落所在章的编号（如 "3 术语和定义" → 3）；不是章标题返回 -1。</summary>
        private static int ChapterNumberOf(dynamic doc, int paragraphNumber)
        {
            try
            {
                string stl = GBTHelper.Core.WordBridge.GetParagraphStyleName(doc, paragraphNumber);
                // Only paragraphs whose style name ends with 章标题 count as headings, so numbered
                // body text is ignored.
                if (string.IsNullOrEmpty(stl) || !stl.EndsWith("章标题", StringComparison.Ordinal)) return -1;
                string t = GBTHelper.Core.WordBridge.GetParagraphText(doc, paragraphNumber).Trim();
                int i = 0;
                while (i < t.Length && t[i] >= '0' && t[i] <= '9') i++;
                int n;
                return int.TryParse(t.Substring(0, i), out n) ? n : -1;
            }
            catch { return -1; }
        }
    }
}
