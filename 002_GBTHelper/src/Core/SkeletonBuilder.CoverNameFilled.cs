/*
 * Decides whether the cover's document name is still placeholder text, adds page-break-before to
 * headings that would not already start a new page, and maps paragraph styles to a document-level
 * rank. Each helper takes a 1-based paragraph index and reads the document through WordBridge,
 * SafeText and SafeStyle.
 */
using System;
using System.IO.Compression;

namespace GBTHelper.Core
{
    /// <summary>
    /// 生成「最小合规骨架」的辅助逻辑：占位判定、段前分页、段落层号。
    /// </summary>
    internal static partial class SkeletonBuilder
    {
        /// <summary>封面文件名称是否已填写（定位 GBalritro_文件名称 段，内容不再是占位文字）。</summary>
        private static bool CoverNameFilled(dynamic doc)
        {
            // A result of zero or below means the paragraph was not found, so the cover counts as
            // unfilled.
            int i = WordBridge.FindParagraph(doc, "GBalritro_文件名称", null);
            return i > 0 && !IsNamePlaceholder(SafeText(doc, i));
        }

        /// <summary>是否还是待填的占位（标题没填会是这些默认文字）。</summary>
        private static bool IsNamePlaceholder(string text)
        {
            // Null or empty text counts as unfilled.
            if (string.IsNullOrEmpty(text)) return true;
            // The substring checks are ordinal and case-sensitive; only the exact "标准名称" check
            // trims whitespace first.
            return text.IndexOf("此处填写", StringComparison.Ordinal) >= 0
                || text.IndexOf("点击此处", StringComparison.Ordinal) >= 0
                || text.IndexOf(PlaceholderPrefix, StringComparison.Ordinal) >= 0
                || text.IndexOf(FillMark, StringComparison.Ordinal) >= 0
                || string.Equals(text.Trim(), "标准名称", StringComparison.Ordinal);
        }

        /// <summary>让某标题从新一页顶部开始（段前分页）。
        /// 向上最多探 7 段空段，遇到节区边界或已有分页即不再处理。</summary>
        private static void BreakBeforeIfNeeded(dynamic doc, int index)
        {
            if (index <= 1) return;                                    // 已是正文首段，不重复分页
            if (IsBareSectionBreak(doc, index)) return;               // 只带分节符的空段：下一页由分节符开始
            // Looks back at most seven paragraphs and never below paragraph 1; for index 10 it
            // checks paragraphs 9 down to 3.
            for (int i = index - 1; i >= 1 && i > index - 8; i--)
            {
                if (WordBridge.EndsSection(doc, i)) return;           // 节区边界：本标题已在新页
                // A paragraph with content ends the scan, and the break is then added.
                if (SafeText(doc, i).Length != 0) break;               // 遇到有内容的段，停止回探
                if (WordBridge.StartsNewPage(doc, i)) return;         // 空段本身已分页，不重复加
            }
            // Reached when the scan hit content, passed seven blank paragraphs, or reached
            // paragraph 1 without finding a section end or page break.
            WordBridge.SetPageBreakBefore(doc, index, true);           // "段前分页"
        }

        /// <summary>只带分节符的空段（前置部分与正文之间的那一段）。</summary>
        private static bool IsBareSectionBreak(dynamic doc, int index)
        {
            // True only for a blank paragraph that ends a section.
            return SafeText(doc, index).Length == 0 && WordBridge.EndsSection(doc, index);
        }

        /// <summary>定位某段所属的「文档级层号」（封面 0 / 目录 1 / 前言 2 / 引言 3 / 章 4），按段落样式判定；
        /// 无法判定时返回 -1。</summary>
        private static int RankOf(dynamic doc, int index)
        {
            string s = SafeStyle(doc, index);
            // Any style starting with "GBalritro_封面", plus the listed cover styles, ranks 0.
            if (s.StartsWith("GBalritro_封面", StringComparison.Ordinal)
                || s == "封面标准英文名称" || s == "GBalritro_ICS"
                || s == "GBalritro_文件编号" || s == "GBalritro_文件名称"
                || s == "GBalritro_替换文件编号" || s == "GBalritro_封面标准分类号"
                || s == "GBalritro_封面标准英文名称" || s == "GBalritro_其他发布日期"
                || s == "GBalritro_其他实施日期" || s == "GBalritro_其他发布部门"
                || s == "GBalritro_标准标志" || s == "GBalritro_标准称谓")
                return 0;
            // The "toc" prefix ignores case, so "TOC 1" and "toc 2" both rank 1.
            if (s == "GBalritro_目录标题" || s.StartsWith("toc", StringComparison.OrdinalIgnoreCase))
                return 1;   // 目录标题 + 目录条目
            if (s == "GBalritro_前言、引言标题") return 2;          // 前言
            if (s == "GBalritro_引言标题") return 3;                // 引言
            if (s == "GBalritro_正文标准名称" || s == "GBalritro_标准名称标题"
                || s == "GBalritro_章标题" || s == "GBalritro_附录标识"
                || s == "GBalritro_参考文献标题" || IsBuiltinHeading(s))
                return 4;
            return -1;                                              // 其他段落
        }

        private static bool IsBuiltinHeading(string style)
        {
            if (string.IsNullOrEmpty(style)) return false;
            // Strips ASCII and full-width spaces, so "Heading 1" and "标题 1" match; only levels 1
            // to 3 count.
            string s = style.Replace(" ", string.Empty).Replace("\u3000", string.Empty);
            return s == "标题1" || s == "标题2" || s == "标题3"
                || s == "Heading1" || s == "Heading2" || s == "Heading3";
        }
    }
}
