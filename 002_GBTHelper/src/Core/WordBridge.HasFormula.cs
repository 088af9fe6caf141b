/*
 * Decides, through Word's late-bound COM object model, whether a paragraph holds formulas, holds
 * no content at all, or holds visible prose beside its formulas and fields. The prose check strips
 * math, field instructions and field results from the paragraph's OOXML with regexes, then tests
 * the remaining text runs. Every check returns false when the COM call or parsing throws.
 */
using System;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        /// <summary>
        /// Any exception, such as a range without an OMaths member, is treated as "no formula".
        /// </summary>
        private static bool HasFormula(dynamic range)
        {
            try { return (int)range.OMaths.Count > 0; }
            catch { return false; }
        }

        /// <summary>
        /// 提取指定段落的 OOXML，判定其中是否含有行内可见文本：
        ///   <br/>① 剔除公式 m:oMath / 域指令 instrText / 简单域 fldSimple / 已渲染域结果 fldChar 区；
        ///   <br/>② 拼接剩余 w:t 文本，去除「半角括号() / 全角括号（） / 空格 / 制表符 / 全角空格 \u3000 / 省略号… / 间隔号·」及回车换行后，
        ///        还有任何字符 → 返回 true；否则或解析异常 → 返回 false。
        /// </summary>
        private static bool ParagraphHasInlineProse(dynamic doc, int paragraphNumber)
        {
            try
            {
                var rng = doc.Paragraphs[paragraphNumber].Range; // 将作用域还原到本段
                string xml = Convert.ToString(rng.WordOpenXML) ?? string.Empty;
                if (string.IsNullOrEmpty(xml)) return false;
                var o = System.Text.RegularExpressions.RegexOptions.Singleline;
                // Singleline lets .*? span line breaks, and the lazy match ends each removal at
                // the nearest closing tag.
                xml = System.Text.RegularExpressions.Regex.Replace(xml, @"<m:oMathPara>.*?</m:oMathPara>|<m:oMath>.*?</m:oMath>", string.Empty, o);
                xml = System.Text.RegularExpressions.Regex.Replace(xml, @"<w:instrText>.*?</w:instrText>", string.Empty, o);
                xml = System.Text.RegularExpressions.Regex.Replace(xml, @"<w:fldSimple>.*?</w:fldSimple>", string.Empty, o);
                // The region between a field's separate and end markers is its rendered result, so
                // dropping it keeps values such as page numbers from counting as prose.
                xml = System.Text.RegularExpressions.Regex.Replace(xml,
                    @"<w:fldChar[^>]*w:fldCharType=""separate""[^>]*>.*?<w:fldChar[^>]*w:fldCharType=""end""[^>]*>", string.Empty, o);
                xml = System.Text.RegularExpressions.Regex.Replace(xml, @"<w:fldChar[^>]*/>", string.Empty);

                var sb = new System.Text.StringBuilder();
                // The optional attribute group also matches runs like <w:t xml:space="preserve">.
                foreach (System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(xml, @"<w:t(?:\s[^>]*)?>(.*?)</w:t>"))
                    sb.Append(m.Groups[1].Value);
                // 散落填充：括号、制表符、空格、全角空格 \u3000、省略号、间隔号、回车换行
                return System.Text.RegularExpressions.Regex.Replace(sb.ToString(), @"[\(（\)）\t \u3000…·\r\n]", string.Empty).Length > 0;
            }
            catch (Exception ex) { Diag.Log("WordBridge：独占行判定解析异常（放行）：" + ex.Message); return false; }
        }

        /// <summary>
        /// 判定 range 所在段落是否为空行。
        /// 去除段落标记与表格单元格结束符后无文本返回 true；含公式或含文本 返回 false；异常时返回 false。
        /// </summary>
        private static bool IsBlankParagraph(dynamic range)
        {
            try
            {
                // This check runs first because a formula-only paragraph can have near-empty Text
                // yet must not count as blank.
                if (HasFormula(range)) return false;
                var text = (Convert.ToString(range.Text) ?? string.Empty)
                    .Replace("\r", string.Empty)
                    .Replace("\u0007", string.Empty)     // 表格单元格结束符
                    .Replace("\u0001", "X").Replace("\u0002", "X") // 批注/脚注占位符 = 明确文本
                    .Trim();
                return text.Length == 0;
            }
            catch { return false; }
        }
    } // closes WordBridge
} // closes namespace GBTHelper.Core
