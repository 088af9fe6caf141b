/*
 * Finds where a run of Word paragraphs ends by scanning forward from a start index and testing
 * each paragraph's style name and text against fixed boundary sets. FindFrontMatterEnd stops at
 * IsFrontMatterBoundary. FindMajorElementEnd stops at IsMajorElementStart or at a second appendix
 * title, and lets table paragraphs pass. Both return the 1-based index just before the boundary,
 * or the last paragraph when none is found, so the result is never less than startIndex.
 */
using System;
using Microsoft.Office.Interop.Word;

namespace GBTHelper.Core
{
    /// <summary>
    /// 轮廓后端：批量渲染 GBT_原版模板专用样式（桥接文档用）
    /// </summary>
    internal static partial class SkeletonBuilder
    {
        // ========== 构建文档轮廓（专用样式分层版） ==========

        /// <summary>
        /// 查找前置部分结束位置。
        /// 从 startIndex 的下一段开始，遇到前置部分边界段落（前言/引言/参考文献/附录标识/
        /// 标准名称/章标题/目录标题等）时返回其前一段落的索引；
        /// 未遇到边界时返回最后一个段落的索引。
        /// </summary>
        private static int FindFrontMatterEnd(dynamic doc, int startIndex)
        {
            int count = doc.Paragraphs.Count;
            int lastGood = startIndex;

            // Paragraphs are 1-based, and if startIndex equals count the loop is skipped and
            // startIndex is returned. For example, startIndex 5 with a boundary at 8 returns 7,
            // and a boundary at 6 returns 5.
            for (int i = startIndex + 1; i <= count; i++)
            {
                // A null style or text becomes empty, which matches no boundary name or heading
                // text.
                string style = (string)WordBridge.GetParagraphStyle(doc, i) ?? string.Empty;
                string text = (string)WordBridge.GetParagraphText(doc, i) ?? string.Empty;
                // Trimming lets heading text with surrounding whitespace still match the plain
                // heading words.
                string trimmed = text.Trim();

                if (IsFrontMatterBoundary(style, trimmed))
                {
                    return i - 1;
                }

                lastGood = i;
            }

            return lastGood;
        }

        /// <summary>
        /// 查找主要元素结束位置。
        ///
        /// 关键策略：
        /// 1. 位于表格内的段落始终属于当前元素
        /// 2. 第二个 GBalritro_附录标题 → 边界
        /// 3. 遇到新的顶层元素（参考文献/章标题/标准名称/附录标识）→ 边界
        ///
        /// 返回边界前一段落的索引；未遇到边界时返回最后一个段落的索引。
        /// </summary>
        private static int FindMajorElementEnd(dynamic doc, int startIndex)
        {
            int count = doc.Paragraphs.Count;
            int lastGoodIndex = startIndex;
            bool foundFirstAppendix = false;

            // The start paragraph itself is never examined, so an appendix title at startIndex is
            // not counted as the first one.
            for (int i = startIndex + 1; i <= count; i++)
            {
                string style = (string)WordBridge.GetParagraphStyle(doc, i) ?? string.Empty;
                string text = (string)WordBridge.GetParagraphText(doc, i) ?? string.Empty;

                // ①：表格内的段落属于当前结构内容
                bool inTable = false;
                try
                {
                    // Any nonzero result means the paragraph is in a table, and a failing query is
                    // treated as outside a table.
                    inTable = Convert.ToInt32(doc.Paragraphs[i].Range.Information(WdInformation.wdWithInTable)) != 0;
                }
                catch
                {
                    inTable = false;
                }

                // Table paragraphs skip every boundary test below, so even a chapter-styled
                // paragraph inside a table stays in the current element.
                if (inTable)
                {
                    lastGoodIndex = i;
                    continue;
                }

                // ②：记录已进入主体附录区（第一个 GBalritro_附录标题）
                if (style == "GBalritro_附录标题")
                {
                    // For example, with start 10 and appendix titles at 15 and 20, paragraph 15
                    // sets the flag and paragraph 20 returns 19.
                    if (foundFirstAppendix)
                    {
                        // 第二个 GBalritro_附录标题 → 当前结构结束
                        return i - 1;
                    }
                    foundFirstAppendix = true;
                    lastGoodIndex = i;
                    continue;
                }

                // ③：遇到新的顶层元素 → 当前结构结束
                if (IsMajorElementStart(style, text))
                {
                    return i - 1;
                }

                lastGoodIndex = i;
            }

            return lastGoodIndex;
        }

        /// <summary>
        /// 判断段落是否为前置部分边界（按样式名或段落文本）。
        /// </summary>
        private static bool IsFrontMatterBoundary(string style, string text)
        {
            // Matches either a known style name or exact heading text, so headings with other
            // styles still end the front matter.
            return style == "GBalritro_前言、引言标题"
                || style == "GBalritro_引言标题"
                || style == "GBalritro_参考文献标题"
                || style == "GBalritro_附录标识"
                || style == "GBalritro_正文标准名称"
                || style == "GBalritro_章标题"
                || style == "GBalritro_目录标题"
                || text == "前言"
                || text == "引言"
                || text == "目次"
                || text == "参考文献"
                || text == "索引";
        }

        /// <summary>
        /// 判断段落是否为章/参考文献/标准名称/附录标识等顶层元素的起始（按样式名或段落文本）。
        /// </summary>
        private static bool IsMajorElementStart(string style, string text)
        {
            // Unlike the front-matter set, this set has no introduction, contents or index
            // headings, so those do not end a major element.
            return style == "GBalritro_参考文献标题"
                || style == "GBalritro_章标题"
                || style == "GBalritro_正文标准名称"
                || style == "GBalritro_附录标识"
                || text == "参考文献"
                || text == "章"
                || text == "正文";
        }
    }
}
