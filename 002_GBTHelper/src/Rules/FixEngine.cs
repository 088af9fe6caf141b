/*
 * Finds a recorded paragraph again after the document's paragraphs may have shifted: it starts
 * from the issue's stored number, or paragraph 1 if that is out of range, and checks the text with
 * the caller's predicate. It then probes alternately below and above, up to eight positions away,
 * and returns the first matching number or -1.
 */
using System;
using GBTHelper.Core;

namespace GBTHelper.Rules
{
    internal static partial class FixEngine
    {
        /// <summary>
        /// 引擎侧的重定位搜索半径。当行数在校验窗口内变了（比如检查完有人又
        /// 删了几行标题），在记录号上下这个窗口里把段落找回来。
        /// </summary>
        private const int AnchorSearchRadius = 8;

        private const string RelocateFailedHint =
            "（段落号已对不上，请重新体检后再处理）";

        /// <summary>
        /// 在记录号附近搜索「文本仍满足 matches」的段落。
        ///
        /// 检查之后文档可能又被改动过，这里按文本把段落重新找回来；
        /// 找不到时返回 -1。
        /// </summary>
        private static int ResolveNumber(
            dynamic docObject, Issue issue, Func<string, bool> matches)
        {
            int count;
            try
            {
                // Any exception while reading the count makes the method return -1 instead of
                // throwing.
                count = (int)docObject.Paragraphs.Count;
            }
            catch
            {
                return -1;
            }

            // 记录号越界时从第 1 段开始找
            int number = issue.ParagraphNumber;
            if (number < 1 || number > count)
            {
                number = 1;
            }

            if (matches(WordBridge.GetParagraphText(docObject, number)))
            {
                return number;
            }

            // 下、上交替搜：原段被删除后，原位现在通常就是下一段
            for (int d = 1; d <= AnchorSearchRadius; d++)
            {
                // At each distance the paragraph below is tried before the one above, so from
                // number 10 the order is 11, 9, 12, 8 … 18, 2.
                int down = number + d;
                if (down <= count &&
                    matches(WordBridge.GetParagraphText(docObject, down)))
                {
                    return down;
                }

                int up = number - d;
                if (up >= 1 &&
                    matches(WordBridge.GetParagraphText(docObject, up)))
                {
                    return up;
                }
            }

            // When the number was reset to 1, only paragraphs 1 through 9 get checked before
            // giving up.
            return -1;
        }
    }
}
