/*
 * Refreshes the tables of contents and fields of a Word document through late-bound calls, detects
 * body chapter headings, picks a body anchor paragraph and reads the document-name text. Each
 * helper catches failures and falls back to a default (false, paragraph 1 or BodyNameHint), so
 * errors don't propagate to the caller.
 */
using System;

namespace GBTHelper.Core
{
    /// <summary>
    /// “生成骨架”引擎：目次更新、正文章节检测与定位、文件名称读取。
    /// </summary>
    internal static partial class SkeletonBuilder
    {
        /// <summary>更新文档中所有目次及全部域（忽略异常，如保护视图内不可写）；返回文档中是否有目次。</summary>
        private static bool UpdateTocQuietly(dynamic doc)
        {
            try
            {
                dynamic tocs = doc.TablesOfContents;
                int n = (int)tocs.Count;
                // Word collections are 1-based, so the loop runs from 1 to Count inclusive.
                for (int i = 1; i <= n; i++)
                {
                    // The per-table try means one failing table still lets the later tables
                    // update.
                    try { tocs[i].Update(); } catch (Exception ex) { Diag.Log("SkeletonBuilder：更新第 " + i + " 个目次失败 —— " + ex.Message); }
                }
                // A failure here is only logged and does not change the return value.
                try { doc.Fields.Update(); } catch (Exception ex) { Diag.Log("SkeletonBuilder：更新域失败（忽略）—— " + ex.Message); }
                // The result reports whether tables exist, even if every update above failed.
                return n > 0;
            }
            catch (Exception ex) { Diag.Log("SkeletonBuilder：更新目次失败（忽略）—— " + ex.Message); return false; }
        }

        /// <summary>文档里是否已有正文章/条（GBalritro_章标题、一级条标题、二级条标题 或内建 Heading）。</summary>
        private static bool HasBodyChapters(dynamic doc)
        {
            int n;
            // If the count can't be read, the document is treated as having no chapters.
            try { n = (int)doc.Paragraphs.Count; } catch { return false; }
            for (int i = 1; i <= n; i++)
            {
                string st = SafeStyle(doc, i);
                // Returns at the first match; every paragraph is scanned only when none matches.
                if (st == "GBalritro_章标题" || st == "GBalritro_一级条标题" || st == "GBalritro_二级条标题" || IsBuiltinHeading(st)) return true;
            }
            return false;
        }

        /// <summary>
        /// 正文锚点段落的序号。
        /// 降级定位链：章标题 → 正文标准名称 → 按级别定位（AnchorForRank）→ 兜底第 1 段。
        /// </summary>
        private static int BodyAnchor(dynamic doc)
        {
            int a = WordBridge.FindParagraph(doc, "GBalritro_章标题", null);               // 章标题
            if (a <= 0) a = WordBridge.FindParagraph(doc, "GBalritro_正文标准名称", null);   // 没有章时退到「标准名称」
            if (a <= 0) a = AnchorForRank(doc, 4);                                          // 按级别定位
            // The fallback to paragraph 1 keeps the returned index positive.
            if (a <= 0) a = 1;                                                              // 兜底
            return a;
        }

        /// <summary>「文件名称」内容 = 文档中带样式「文件名称」段落的文字；为占位内容或找不到时用 <see cref="BodyNameHint"/> 兜底。</summary>
        private static string BodyNameText(dynamic doc)
        {
            int nm = WordBridge.FindParagraph(doc, "GBalritro_文件名称", null);
            if (nm > 0)
            {
                string t = SafeText(doc, nm);
                // Placeholder text falls through to BodyNameHint, the same as a missing paragraph.
                if (!IsNamePlaceholder(t)) return t;
            }
            return BodyNameHint;
        }
    }
}
