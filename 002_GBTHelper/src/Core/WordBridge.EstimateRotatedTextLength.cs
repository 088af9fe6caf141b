/*
 * Estimates how long a run of header text will be once rotated, and restores the header and footer
 * layout of the section that follows a landscape section. The estimate weights each character by
 * width and scales by font size. The restore passes the saved odd and even headers to
 * RestoreOneHeader, then resets both footer page fields and the even header's alignment.
 */
using System;

namespace GBTHelper.Core
{
    /// <summary>
    /// 与 Word 交互的桥接类
    /// </summary>
    internal static partial class WordBridge
    {
        /// <summary>估算旋转文本所占长度（近似「字符数 × 行高」），用于页眉铺满判断。
        /// 全角类按 1 个「字符宽度」、半角类按 0.55 个字符宽度累加，再乘以「行高」——
        /// 约等于 Word 里这段字按指定字号竖排后占用的长度。</summary>
        private static double EstimateRotatedTextLength(dynamic textRange, out double fontSize)
        {
            // Kept as the result when reading Font.Size throws.
            fontSize = 12;
            try { fontSize = Convert.ToDouble(textRange.Font.Size); }
            catch (Exception ex)
            {
                Diag.Log("静默忽略 [WordBridge.cs:4851 取不到字号就用 12 磅（模板页眉多为此量级）]：" + ex.Message);
            }
            // Any size outside 6–72 points is replaced by 12.
            if (fontSize < 6 || fontSize > 72) fontSize = 12;

            string text = Convert.ToString(textRange.Text) ?? string.Empty;
            double w = 0;
            foreach (char c in text)
            {
                // Paragraph marks, cell marks, tabs and spaces add no length.
                if (c == '\r' || c == '\n' || c == '\a' || c == '\t' || c == ' ') continue;
                // Example: "标准A" at 12 pt gives 1 + 1 + 0.55 = 2.55, so 2.55 × 12 = 30.6.
                bool fullWidth = c > 0x2E80 // CJK/日文等
                    || c == 0x2014 || c == 0x2018 || c == 0x2019 || c == 0x201C || c == 0x201D; // —‘’“”
                w += fullWidth ? 1.0 : 0.55;
            }
            // 旋转后相当于「竖向长度 = 段落的"字符宽度" × 行高(≈字号)」约等于 w × fontSize
            return w > 0 ? w * fontSize : 0;
        }

        /// <summary>横排节的后续节：还原其奇数页/偶数页页眉、页脚页码，
        /// 并重新设置偶数页页眉左对齐。</summary>
        private static void RestoreFollowingSectionLayout(
            dynamic doc, int afterIndex, dynamic prevOddHeader, dynamic prevEvenHeader)
        {
            // If the section lookup or a header restore throws, the remaining steps are skipped
            // and the failure is logged.
            try
            {
                dynamic nextSec = doc.Sections[afterIndex];
                object[] savedHeaders = { prevOddHeader, prevEvenHeader };
                // Index 0 pairs the odd header with kind 1, and index 1 pairs the even header with
                // kind 3. Only the even one gets true as its last argument.
                int[] kinds = { 1, 3 };
                for (int i = 0; i < 2; i++)
                    RestoreOneHeader(doc, afterIndex, kinds[i], savedHeaders[i], i == 1);

                // Each footer and alignment step has its own try, so one failure does not block
                // the later steps.
                try
                {
                    WordBridge.SetFooterPageField(nextSec, 1, false);
                }
                catch (Exception ex)
                {
                    Diag.Log("WordBridge：横页后单页页脚恢复失败：" + ex.Message);
                }

                try
                {
                    WordBridge.SetFooterPageField(nextSec, 3, true);
                }
                catch (Exception ex)
                {
                    Diag.Log("静默忽略 [WordBridge.cs:4906 宿主不支持偶页脚时跳过]：" + ex.Message);
                }

                try
                {
                    WordBridge.SetEvenHeaderLeftAligned(nextSec);
                }
                catch (Exception ex)
                {
                    Diag.Log("WordBridge：横页后偶数页书眉恢复失败：" + ex.Message);
                }

                Diag.Log("WordBridge：横排节后续节页眉页脚已还原");
            }
            catch (Exception ex)
            {
                Diag.Log("WordBridge：横排节后续节页眉页脚恢复失败：" + ex.Message);
            }
        }
    }
}
