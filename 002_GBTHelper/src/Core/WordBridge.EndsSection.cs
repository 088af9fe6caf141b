/*
 * Answers layout questions about a Word document held as a late-bound object: whether a section
 * boundary follows a paragraph, and whether a paragraph forces a page break before itself. Both
 * checks take 1-based paragraph numbers, reject numbers below 1, and log any COM failure before
 * returning false. Text lookup hands off to an overload that takes a starting paragraph.
 */
using System;

namespace GBTHelper.Core
{
    /// <summary>
    /// Word 对象延迟绑定桥。
    /// Core 层使用 object / dynamic 调用 Word 对象，不使用早绑定 Word 类型。
    /// </summary>
    internal static partial class WordBridge
    {
        /// <summary>
        /// 判断指定段落后是否存在分节符。
        /// </summary>
        /// <param name="doc">Word 文档对象。</param>
        /// <param name="paragraphNumber">段落号。</param>
        /// <returns>存在分节符返回 true。</returns>
        public static bool EndsSection(object doc, int paragraphNumber)
        {
            // Word's Paragraphs collection is 1-based, so zero or negative numbers name no
            // paragraph.
            if (paragraphNumber < 1)
                return false;

            try
            {
                dynamic document = doc;
                int count = (int)document.Paragraphs.Count;

                // The last paragraph has no successor to compare with, so it counts as not ending
                // a section; e.g. with 5 paragraphs, paragraph 5 returns false.
                if (paragraphNumber >= count)
                    return false;

                dynamic currentParagraph = document.Paragraphs[paragraphNumber];
                dynamic nextParagraph = document.Paragraphs[paragraphNumber + 1];

                // A section break lies between neighbours exactly when the first section each
                // range touches has a different index.
                int currentSection = (int)currentParagraph.Range.Sections[1].Index;
                int nextSection = (int)nextParagraph.Range.Sections[1].Index;

                return currentSection != nextSection;
            }
            catch (Exception exception)
            {
                Diag.Log("WordBridge：判断分节符失败：" + exception.Message);
                return false;
            }
        }

        /// <summary>
        /// 判断段落是否为新页起始。
        /// </summary>
        /// <param name="doc">Word 文档对象。</param>
        /// <param name="paragraphNumber">段落号。</param>
        /// <returns>段前分页显式开启时返回 true。</returns>
        public static bool StartsNewPage(object doc, int paragraphNumber)
        {
            if (paragraphNumber < 1)
                return false;

            try
            {
                dynamic document = doc;
                // Word reports True as -1, and 1 is also accepted as on; any other value,
                // including a mixed state, gives false.
                int pageBreakBefore = Convert.ToInt32(document.Paragraphs[paragraphNumber].PageBreakBefore);
                return pageBreakBefore == -1 || pageBreakBefore == 1;
            }
            catch (Exception exception)
            {
                Diag.Log("WordBridge：读取段前分页失败：" + exception.Message);
                return false;
            }
        }

        /// <summary>
        /// 按段落文本查找段落序号。
        /// </summary>
        /// <param name="doc">Word 文档对象。</param>
        /// <param name="text">要查找的段落文本。</param>
        /// <returns>找到返回段落序号，未找到返回 0。</returns>
        public static int FindParagraphByText(object doc, string text)
        {
            // Searching from paragraph 1 scans the whole document.
            return FindParagraphByText(doc, text, 1);
        }
    }
}
