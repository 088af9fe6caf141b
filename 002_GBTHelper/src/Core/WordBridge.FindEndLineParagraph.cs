/*
 * Scans the last paragraphs of a Word document through late-bound COM calls to find a blank
 * paragraph with a border. Scan errors are logged and turned into -1 instead of being thrown.
 */
using System;

namespace GBTHelper.Core
{
    /// <summary>
    /// 通过 Word COM 对象（动态调用）处理终结线相关操作。
    /// </summary>
    internal static partial class WordBridge
    {
        /// <summary>
        /// 从文档末尾向前扫描最多 9 个段落，返回第一个内容为空且带下边框的段落序号；
        /// 未找到或出错时返回 -1。
        /// </summary>
        public static int FindEndLineParagraph(dynamic doc)
        {
            if (doc == null) return -1;
            try
            {
                int total = (int)doc.Paragraphs.Count;
                // With 20 paragraphs, start is 12, so paragraphs 20 down to 12 are checked (nine
                // in all). Shorter documents clamp to 1, because Word paragraph indices begin at
                // 1.
                int start = Math.Max(1, total - 8);
                for (int i = total; i >= start; i--)
                {
                    // An error on one paragraph is swallowed so that the scan moves on to earlier
                    // paragraphs.
                    try
                    {
                        dynamic para = doc.Paragraphs[i];
                        string text = Convert.ToString(para.Range.Text) ?? string.Empty;
                        // Only blank paragraphs qualify, so the paragraph mark "\r" and any
                        // whitespace are removed before the length test.
                        if (text.Replace("\r", string.Empty).Trim().Length > 0) continue;
                        // A line style other than zero counts as a drawn border, so the
                        // highest-indexed match is returned.
                        if (Convert.ToInt32(para.Range.ParagraphFormat.Borders(-3).LineStyle) != 0) return i;
                    }
                    catch { }
                }
            }
            catch (Exception ex)
            {
                Diag.Log("WordBridge：查找终结线失败：" + ex.Message);
            }
            return -1;
        }

        /// <summary>
        /// 在文档中插入终结线。
        /// </summary>
        public static bool InsertEndLine(dynamic doc, out string error)
        {
            // The third output of the overload is discarded.
            return InsertEndLine(doc, out error, out string _);
        }
    }
}
