using System;
using GBTHelper.Core;

namespace GBTHelper.Core
{
    /// <summary>
    /// Word COM 互操作的宽容封装。
    /// 统一异常归并、统一日志，对应用代码隐藏 Word 动态互操作的细节。
    /// </summary>
    internal static partial class WordBridge
    {
        /// <summary>
        /// 恢复一个 COM 属性的快照值；若为未定义哨兵值（9999999 或 -9999999）则跳过。
        /// </summary>
        private static void RestoreIfDefined(Action apply, object value, string what)
        {
            try
            {
                // Convert.ToInt32 throws on non-numeric or out-of-range values; the catch below
                // turns that into a logged skip, so apply() never runs for them.
                int num = Convert.ToInt32(value);
                // Both sentinel values mean the property had no single value when snapshotted;
                // writing them back would be wrong, so they are skipped silently.
                if (num == 9999999 || num == -9999999)
                {
                    return;          // 属性本无单一值，不恢复
                }
                apply();
            }
            catch (Exception ex)
            {
                Diag.Log("WordBridge：恢复 " + what + " 失败（忽略）：" + ex.Message);
            }
        }

        /// <summary>
        /// 把样式显式应用到指定段落。
        /// </summary>
        /// <param name="paragraphNumber">段落序号（1 起，与 COM 一致）。</param>
        /// <param name="styleName">样式名，须为 Word 内建名或文档内已存在的样式。</param>
        /// <returns>COM 调用是否成功；失败时返回 false。</returns>
        public static bool ApplyStyleToParagraph(dynamic doc, int paragraphNumber, string styleName)
        {
            try
            {
                // Index is 1-based as in COM; 0 or a number past the last paragraph fails and
                // returns false.
                dynamic paragraph = doc.Paragraphs[paragraphNumber];
                paragraph.Style = styleName;
                return true;
            }
            catch (Exception ex)
            {
                Diag.Log("WordBridge：段落 " + paragraphNumber + " 套用样式失败：" + ex.Message);
                return false;
            }
        }
    }
}
