/*
 * Locates chapter boundaries and deletes paragraphs in a Word document through late-bound COM
 * calls; both methods log failures through Diag instead of throwing.
 */
namespace GBTHelper.Core
{
    /// <summary>
    /// Word 桥接：后期绑定版本
    /// 通过 dynamic 操作 Word COM 对象。
    /// </summary>
    internal static partial class WordBridge
    {
        /// <summary>查找从 from 起下一个"章标题"或参考文献标题的段落号；-1 = 没有</summary>
        public static int FindNextChapterParagraph(dynamic doc, int from)
        {
            try
            {
                int total = (int)doc.Paragraphs.Count;
                // The search begins just after from and runs to the last paragraph, so the from
                // paragraph is never matched itself.
                for (int n = from + 1; n <= total; n++)
                {
                    string style = GetParagraphStyle(doc, n);
                    // A style ending in 章标题 or containing 参考文献标题 anywhere counts as a boundary.
                    if (style.EndsWith("章标题", System.StringComparison.Ordinal)
                        || style.IndexOf("参考文献标题", System.StringComparison.Ordinal) >= 0)
                        return n;
                }
            }
            catch (System.Exception ex)
            {
                Diag.Log("WordBridge：查找下一章失败：" + ex.Message);
            }
            // -1 is returned both when nothing matches and after a logged exception.
            return -1;
        }

        /// <summary>删除段落：doc.Paragraphs[n].Range.Delete</summary>
        public static bool DeleteParagraph(dynamic doc, int paragraphNumber)
        {
            try
            {
                doc.Paragraphs[paragraphNumber].Range.Delete();
                return true;
            }
            catch (System.Exception ex)
            {
                Diag.Log("WordBridge：删除段落 " + paragraphNumber + " 失败：" + ex.Message);
                // A false return means the paragraph may still be present.
                return false;
            }
        }
    }
}
