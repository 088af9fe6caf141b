/*
 * Removes a run of paragraphs from a late-bound document object, either as one range from the
 * first paragraph's start to the last paragraph's end, or one paragraph at a time from the highest
 * index down as a fallback. Both report how many paragraphs went and log failures through Diag
 * instead of throwing.
 */
using System;

namespace GBTHelper.Core
{
    internal static partial class SkeletonBuilder
    {
        /// <summary>
        /// 整块删除段落（startIndex..endIndex）：从第 startIndex 段起始位置删到第 endIndex 段结束位置。
        /// ok 表示这块有没有被我们真正接管（以便外层知道该不该继续逐段删）。
        /// </summary>
        private static int DeleteParagraphBlock(dynamic doc, int startIndex, int endIndex, out bool ok)
        {
            ok = false;
            try
            {
                // The count is read before deleting so the removed total is the drop in paragraph
                // count.
                int prevCount = (int)doc.Paragraphs.Count;

                // 第 startIndex 段落的起始位置
                int start = Convert.ToInt32(doc.Paragraphs[startIndex].Range.Start);
                // 第 endIndex 段落的结束位置（含段落标记）
                int end = Convert.ToInt32(doc.Paragraphs[endIndex].Range.End);

                // An empty or inverted span returns 0 with ok still false, so the caller can fall
                // back to per-paragraph deletion.
                if (end <= start)
                    return 0;

                doc.Range(start, end).Delete();
                ok = true;
                int removed = prevCount - (int)doc.Paragraphs.Count;
                // Reports at least 1 after a successful delete, even if the paragraph count did
                // not fall.
                return removed > 0 ? removed : 1;
            }
            catch (Exception ex)
            {
                Diag.Log($"SkeletonBuilder：整块删除失败（{startIndex}..{endIndex}）：{ex.Message}");
                return 0;
            }
        }

        /// <summary>从高到低逐段删除（表格里的段落等删不掉时的兜底）。</summary>
        private static int DeleteParagraphRange(dynamic doc, int startIndex, int endIndex)
        {
            int removed = 0;
            // Deleting from endIndex downward keeps the lower indexes pointing at the same
            // paragraphs.
            for (int i = endIndex; i >= startIndex; i--)
            {
                try
                {
                    doc.Paragraphs[i].Range.Delete();
                    removed++;
                }
                catch (Exception ex)
                {
                    Diag.Log($"SkeletonBuilder：第 {i} 段删不掉（如表内段）不影响其余段落：{ex.Message}");
                }
            }

            return removed;
        }

        /// <summary>第 index 段的起始位置。</summary>
        private static int ParagraphStart(dynamic doc, int index)
        {
            try
            {
                return Convert.ToInt32(doc.Paragraphs[index].Range.Start);
            }
            catch (Exception ex)
            {
                Diag.Log($"SkeletonBuilder：读第 {index} 段起始位置失败：{ex.Message}");
                return 0;
            }
        }
    }
}
