/*
 * Merges appendix headings that are split over separate paragraphs, working on a Word document
 * through late-bound COM calls. It walks the paragraphs from last to first and picks label-styled
 * paragraphs that hold no manual line break. For each, it reads the text of a type paragraph
 * and/or title paragraph that follows, matched by style, and deletes them. It then passes their
 * texts to BuildAnnexHeading to rebuild the label paragraph, and returns how many rebuilds
 * succeeded.
 */
using System;

namespace GBTHelper.Core
{
    /// <summary>
    /// Word COM 互操作层。
    /// </summary>
    static partial class WordBridge
    {
        // ---------- 附录三段式大标题合并 ----------

        /// <summary>
        /// 国标附录的大标题通常写成三行：
        ///     附录标识行（GBalritro_附录标识）
        ///     类型行（GBalritro_附录前）
        ///     附录标题行（GBalritro_附录标题）
        /// 底稿里三行各占一段。段 N 是附录标识段时，把紧随其后的类型段和标题段删掉，
        /// 再由 BuildAnnexHeading 用这两段的文字在段 N 里重建成一段三行。
        /// 标识段里已经带硬换行（\v）的视为已合并，跳过。
        /// </summary>
        public static int MergeAnnexHeadings(dynamic doc)
        {
            int merged = 0;
            int paraCount;
            try { paraCount = (int)doc.Paragraphs.Count; } catch { return 0; }
            // Going backwards means deletions after i never shift the indexes of paragraphs still
            // to be visited.
            for (int i = paraCount; i >= 1; i--)
            {
                try
                {
                    if (GetParagraphStyle(doc, i) != "GBalritro_附录标识") continue;
                    string labelText = CleanParagraphText(GetParagraphText(doc, i));
                    // A vertical tab (Word's manual line break) marks a heading that was already
                    // merged.
                    if (labelText.IndexOf('\x0B') >= 0) continue;

                    int heading = 0, titleParagraph = 0;
                    string first = null, second = null;
                    int after = i + 1;
                    if (after <= (int)doc.Paragraphs.Count
                        && GetParagraphStyle(doc, after) == "GBalritro_附录前")
                    {
                        heading = after;
                        first = CleanParagraphText(GetParagraphText(doc, after)).Trim();
                    }
                    // With no type paragraph, the title is looked for directly after the label,
                    // e.g. label 5, title 6.
                    int titleLine = heading > 0 ? heading + 1 : i + 1;
                    if (titleLine <= (int)doc.Paragraphs.Count
                        && GetParagraphStyle(doc, titleLine) == "GBalritro_附录标题")
                    {
                        titleParagraph = titleLine;
                        second = CleanParagraphText(GetParagraphText(doc, titleLine)).Trim();
                    }
                    // A label with neither neighbour is left untouched.
                    if (heading == 0 && titleParagraph == 0)
                    {
                        continue;
                    }

                    // 先删后面的标题段，再删类型段，避免段号错位
                    if (titleParagraph > 0)
                    {
                        doc.Paragraphs[titleParagraph].Range.Delete();
                    }
                    if (heading > 0)
                    {
                        doc.Paragraphs[heading].Range.Delete();
                    }

                    // first or second stays null when its paragraph was absent; only a true result
                    // counts as merged.
                    if (BuildAnnexHeading(doc, i, first, second))
                    {
                        merged++;
                    }
                }
                catch (Exception ex)
                {
                    // One failing paragraph is logged and the loop moves on to lower indexes.
                    Diag.Log("WordBridge：附录头合并失败（段 " + i + "）：" + ex.Message);
                }
            }

            if (merged > 0)
            {
                Diag.Log("WordBridge：已把 " + merged + " 处三段式附录头并成一段三行");
            }
            return merged;
        }
    }
}
