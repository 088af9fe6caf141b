/*
 * Decides whether the Word selection lies in an annex by comparing the paragraph indices of styled
 * headings that are looked up relative to the cursor position; any failure is logged and treated
 * as not in an annex.
 */
using System;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        /// <summary>
        /// 判断当前选区是否位于“附录所在的小节开始”之后（同一小节，含“附录下级索引”）。
        ///
        /// 实现方式：
        /// - 不依赖“附录F/1/1.1”这类编号（导读页/编号复原都会干扰）。
        /// - 直接在指定小节范围内查找带有 GBalritro_附录标识 的标题，并与光标位置比较。
        /// </summary>
        public static bool IsSelectionInAnnex(dynamic doc)
        {
            if (doc == null) return false;

            try
            {
                dynamic app = Application;
                if (app == null) return false;

                // startIndex = Selection.Range.Start
                int startIndex = Convert.ToInt32(app.Selection.Range.Start);

                // 在“光标所属小节”内查找附录标识
                int annexParaIndex = FindLastParagraphIndexByStyle(
                    doc,
                    "GBalritro_附录标识",
                    startIndex);

                // An index of zero or below means no annex heading was found, so the cursor is not
                // in an annex.
                if (annexParaIndex <= 0) return false;

                // 判断光标是否在“参考文献/索引”出现之后：若在之后则视为不在附录
                string[] stopStyles = new string[] { "GBalritro_参考文献标题", "GBalritro_索引标题" };
                foreach (string st in stopStyles)
                {
                    int stopIdx = FindLastParagraphIndexByStyle(doc, st, startIndex);
                    // A references or index heading found later than the annex heading ends the
                    // annex. For example, an annex heading at 12 and a references heading at 20
                    // gives false.
                    if (stopIdx > annexParaIndex) return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                // Errors from the late-bound calls or from the conversion end here, so callers get
                // false instead of an exception.
                Diag.Log("WordBridge：判断光标是否在附录内失败（按不在附录处理）：" + ex.Message);
                return false;
            }
        }
    }
}
