/*
 * Fills placeholder paragraphs of a Word document during a simulated user run and logs how many
 * were filled, then gives generated text to short paragraphs in the standard body style. Both
 * passes read and write paragraphs through WordBridge by 1-based index and report into the same
 * log. FindBodyAnchor picks an insertion paragraph by falling back from an appendix-marker style,
 * to a references heading, to the document end.
 */
using System;
using System.Text;
using GBTHelper.Core;

namespace GBTHelper.Diagnostics
{
    /// <summary>
    /// 模拟用户流程的自测工具。
    /// </summary>
    internal static partial class UserSimulator
    {
        /// <summary>
        /// 填充占位段落（每段约 100 字）。
        /// 仅匹配真正的 "[请按实际情况修改..." 占位符。
        /// </summary>
        private static void FillPlaceholders(dynamic doc, StringBuilder log)
        {
            // The count survives an exception, so the log line below still reports how many were
            // filled before the loop stopped.
            int para = 0;
            try
            {
                int n = (int)doc.Paragraphs.Count;
                // Advances only on a successful set, so filled placeholders receive Para(1),
                // Para(2) and so on with no gaps.
                int next = 1;
                for (int i = 1; i <= n; i++)
                {
                    string c = WordBridge.GetParagraphText(doc, i) ?? string.Empty;
                    if (c.IndexOf("[请按实际情况修改", StringComparison.Ordinal) < 0) continue;
                    if (WordBridge.SetParagraphText(doc, i, Para(next))) { para++; next++; }
                }
            }
            catch (Exception ex) { log.AppendLine("   占位填充异常：" + ex.Message); }
            log.AppendLine("[3] 占位段落已填 " + para + " 段（每段约 100 字）。");

            // 兜底：给标准正文样式的短段落补正文
            int extra = 0;
            // Starts at 100, so this pass's generated text is numbered apart from the first pass.
            int nextB = 100;
            try
            {
                int n = (int)doc.Paragraphs.Count;
                for (int i = 1; i <= n; i++)
                {
                    string st = WordBridge.GetParagraphStyle(doc, i) ?? string.Empty;
                    if (!StyleNames.IsStandard(st)) continue;
                    // Only this one style name qualifies, beyond passing IsStandard.
                    if (st != "GBalritro_标准正文") continue;
                    string t = WordBridge.GetParagraphText(doc, i) ?? string.Empty;
                    // 只收 1~15 字的短正文段
                    t = t.Replace("\r", string.Empty).Trim();
                    // For example, a 10-character paragraph is replaced, while an empty one or one
                    // of 16 or more characters is kept.
                    if (t.Length < 1 || t.Length > 15) continue;
                    if (WordBridge.SetParagraphText(doc, i, Para(nextB))) { extra++; nextB++; }
                }
            }
            catch (Exception ex) { log.AppendLine("   短占位兜底异常：" + ex.Message); }
            if (extra > 0) log.AppendLine("   另补短占位正文 " + extra + " 段（每段约 100 字）。");
        }

        /// <summary>
        /// 找一个合理的"正文起插段"：附录标识 / 参考文献 / 文档末尾。
        /// </summary>
        private static int FindBodyAnchor(dynamic doc)
        {
            // 直接命中"附录标识"样式
            int i = WordBridge.FindParagraphByStyleName(doc, "GBalritro_附录标识");
            // A positive result means the style was found.
            if (i > 0) return i;
            // 参考文献
            int b = WordBridge.FindParagraphByText(doc, "参考文献");
            if (b > 0) return b;
            // 兜底: 文档末段
            try
            {
                // Count + 1 points just past the last paragraph, and 1 is returned if reading the
                // count fails.
                return (int)doc.Paragraphs.Count + 1;
            }
            catch { return 1; }
        }
    }
}
