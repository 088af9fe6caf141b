/*
 * Scans at most four paragraphs after the given 1-based index through WordBridge, collecting an
 * annex prefix and an annex title by style, and joins whatever was found; on a COM failure it logs
 * through Diag and returns what was read so far.
 */
using System;

namespace GBTHelper.Core
{
    internal static partial class SkeletonBuilder
    {
        // ================================================================
        // 样式探测辅助
        // ================================================================

        /// <summary>
        /// 读取附录标题之后的段落（附录前 / 附录标题），拼成附录名称。
        /// 读取出错时记录日志，并返回已读到的部分。
        /// </summary>
        private static string ReadAnnexName(dynamic doc, int index)
        {
            string pre = string.Empty, title = string.Empty;
            try
            {
                int n = (int)doc.Paragraphs.Count;
                // The upper bound is clamped to the paragraph count: with index 10 and 12
                // paragraphs, only 11 and 12 are read.
                for (int j = index + 1; j <= Math.Min(n, index + 4); j++)
                {
                    string local = (string)WordBridge.GetParagraphStyle(doc, j) ?? string.Empty;
                    string t = ((string)WordBridge.GetParagraphText(doc, j) ?? string.Empty).Trim();
                    // Empty paragraphs are skipped without ending the scan.
                    if (t.Length == 0) { continue; }
                    // A second prefix-styled paragraph fails this test and falls to the final
                    // break.
                    if (local == "GBalritro_附录前" && pre.Length == 0) { pre = t; }
                    else if (local == "GBalritro_附录标题") { title = t; break; }
                    else { break; }
                }
            }
            catch (Exception ex)
            {
                Diag.Log("SkeletonBuilder：读附录名称失败：" + ex.Message);
            }
            if (pre.Length == 0) { return title; }
            if (title.Length == 0) { return pre; }
            // With prefix "A" and title "B" the result is "A B".
            return pre + " " + title;
        }
    }
}
