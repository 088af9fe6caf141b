/*
 * Removes empty trailing paragraphs from a Word document reached through late-bound COM calls,
 * scanning backward from the last paragraph. TrimTrailingFiller drives the loop and asks
 * HasEndLineBorder whether an empty paragraph has a bottom border, which stops the scan and keeps
 * that paragraph, while SafeText and HasShape supply each paragraph's text and picture check.
 */
using System;

namespace GBTHelper.Core
{
    /// <summary>
    /// 公共工具：骨架尾部清理
    /// </summary>
    internal static partial class SkeletonBuilder
    {
        /// <summary>
        /// 判断第 index 段是否带下边框（终结线）。
        /// 取值失败时按无边框处理。
        /// </summary>
        private static bool HasEndLineBorder(dynamic doc, int index)
        {
            try
            {
                // -3 = wdBorderBottom
                int lineStyle = Convert.ToInt32(doc.Paragraphs[index].Borders.Item(-3).LineStyle);
                // Any nonzero line style counts as a border; a failed lookup falls through to the
                // catch and returns false.
                return lineStyle != 0;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 从文档末尾向前扫，把尾巴上所有空段清掉。
        /// 流程：逆序遍历 Paragraphs，只要段文本为空就 Range.Delete() 并计数，
        /// 遇到第一行非空文本立刻停；第 1 段永远不删。
        /// 只由 "/" 组成且段里有图的段落视作图片终结线，同样当空段删掉并单独计数。
        /// 带下边框的空段判定为终结线，保留不删并停止扫描。
        /// </summary>
        /// <returns>清掉的空段总数（调用方通常只用于日志）</returns>
        private static int TrimTrailingFiller(dynamic doc)
        {
            int total;
            try
            {
                total = (int)doc.Paragraphs.Count;
            }
            catch
            {
                return 0;
            }
            int removed = 0;
            int shapeLines = 0;
            // Stops at 2 so paragraph 1 is never deleted, and walking backward keeps lower indices
            // valid after each deletion. For example, with 5 paragraphs where 4 and 5 are empty, 5
            // and then 4 are deleted and the text in 3 ends the loop.
            for (int i = total; i >= 2; i--)
            {
                // 第一步：这一段是不是空段？
                string text = SafeText(doc, i);
                bool isEmpty = text.Length == 0;
                // 只剩 "/" 且段里有图的段落是图片终结线，也按空段处理
                if (!isEmpty && text.Replace("/", "").Length == 0 && HasShape(doc, i))
                    isEmpty = true;

                // 若不是空段 → 说明模板真实内容起点，立刻停
                if (!isEmpty) break;

                // 骨架段若自带下边框就不删
                if (HasEndLineBorder(doc, i))
                {
                    Diag.Log("SkeletonBuilder：尾部空段带下边框，判定为终结线，保留不删");
                    break;
                }

                // 标记图片终结线与普通空段分别计数，方便日志区分
                bool hasShape = HasShape(doc, i);

                // 第二步：这段真的是空段，放心删
                try
                {
                    // A failed delete is only logged, and the scan continues with the previous
                    // paragraph.
                    doc.Paragraphs[i].Range.Delete();
                    removed++;
                    if (hasShape)
                        shapeLines++;
                } catch (Exception ex) { Diag.Log("静默忽略 [SkeletonBuilder.cs:690 删除失败通常是碰到了文末收尾段落标记，跳过继续往前]：" + ex.Message); }
            }
            if (removed > 0)
            {
                Diag.Log("SkeletonBuilder：已清掉模板尾部空段 " + removed + " 行"
                    + (shapeLines > 0 ? "（含图片终结线 " + shapeLines + " 条）" : ""));
            }
            return removed;
        }
    }
}
