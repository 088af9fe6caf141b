/*
 * Works out which paragraph range a deletion of one front-matter page or annex would cover, and
 * builds a heading and a page/line summary for it without changing the document. The start
 * paragraph comes from a title lookup, or from annexIndex for annexes. The end comes from
 * FindFrontMatterEnd, or from FindMajorElementEnd for annexes. The method returns false on an
 * unknown kind, on a lookup exception, or on an invalid range.
 */
using System;

namespace GBTHelper.Core
{
    internal static partial class SkeletonBuilder
    {
        /// <summary>求本次会删除的页名与页码范围（不含重编号/清空）。</summary>
        public static bool DescribePageDeletion(
            dynamic doc, string kind, int annexIndex, out string head, out string detail)
        {
            // Both outputs stay null on every false return.
            head = detail = null;
            if (doc == null) return false;
            int start = 0, end = 0;
            string name = "页面";
            try
            {
                // A null kind becomes empty and falls to default, returning false.
                switch (kind ?? string.Empty)
                {
                    case "toc":
                        {
                            int h = (int)FindTocTitleIndex(doc);
                            // The end is only searched when a heading was found; an end of 0 then
                            // fails the range check below.
                            int me = h > 0 ? (int)FindFrontMatterEnd(doc, h) : 0;
                            start = h;
                            end = me;
                            name = "目次页";
                            break;
                        }
                    case "foreword":
                        {
                            // The title text and the listed style names are both passed to the
                            // lookup, which may match on either.
                            start = (int)FindElementTitle(doc, "前言", new[] { "GBalritro_前言、引言标题" });
                            end = start > 0 ? (int)FindFrontMatterEnd(doc, start) : 0;
                            name = "前言页";
                            break;
                        }
                    case "intro":
                        {
                            start = (int)FindElementTitle(doc, "引言", new[] { "GBalritro_引言标题", "GBalritro_前言、引言标题" });
                            end = start > 0 ? (int)FindFrontMatterEnd(doc, start) : 0;
                            name = "引言页";
                            break;
                        }
                    case "bibliography":
                        {
                            start = (int)FindElementTitle(doc, "参考文献", new[] { "GBalritro_参考文献标题" });
                            end = start > 0 ? (int)FindFrontMatterEnd(doc, start) : 0;
                            name = "参考文献页";
                            break;
                        }
                    case "index":
                        {
                            start = (int)FindElementTitle(doc, "索引", new[] { "GBalritro_索引标题" });
                            end = start > 0 ? (int)FindFrontMatterEnd(doc, start) : 0;
                            name = "索引页";
                            break;
                        }
                    case "annex":
                        // The caller-supplied paragraph index is used directly as the start.
                        start = annexIndex;
                        end = start > 0 ? (int)FindMajorElementEnd(doc, start) : 0;
                        name = "附录页";
                        break;
                    default: return false;
                }
            }
            catch (Exception ex)
            {
                // Lookup failures are logged and reported as false rather than thrown.
                Diag.Log("SkeletonBuilder：计算删除范围失败：" + ex.Message);
                return false;
            }
            // This rejects not-found starts (0) and any end before the start.
            if (start <= 0 || end < start) return false;

            // 附录要带真实编号与名称，不能含糊写"附录页"。
            string ownHead = (WordBridge.GetParagraphText(doc, start) ?? string.Empty).Trim();
            if (string.Equals(kind, "annex", StringComparison.Ordinal))
            {
                string letter = ReadAnnexLetter(doc, start);
                string an = ReadAnnexName(doc, start);
                // For example, letter "A" and name "X" give "附录 A · X"; an empty letter shows "?",
                // and an empty name drops the separator.
                head = "附录 " + (letter.Length == 0 ? "?" : letter)
                     + (an.Length == 0 ? string.Empty : " · " + an);
            }
            else
                head = ownHead.Length == 0 ? name : ownHead;
            int p1 = (int)PageOfParagraph(doc, start);
            int p2 = (int)PageOfParagraph(doc, end);
            // The count of paragraph indices is inclusive: start 10 and end 14 give 5.
            int lines = end - start + 1;
            // For example, pages 3 and 3 give "第 3 页，共 5 行", and pages 3 and 4 give "第 3–4 页". Any
            // non-positive page gives "页范围未知".
            detail = (p1 > 0 && p2 > 0
                      ? (p1 == p2 ? "第 " + p1 + " 页" : "第 " + p1 + "–" + p2 + " 页")
                      : "页范围未知")
                   + "，共 " + lines + " 行";
            return true;
        }
    }
}
