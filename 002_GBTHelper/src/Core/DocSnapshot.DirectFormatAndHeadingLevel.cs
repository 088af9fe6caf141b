/*
 * Decides whether a paragraph carries direct formatting that departs from its style's baseline,
 * and maps style names to heading levels. HasDirectFormat first compares five paragraph
 * measurements, preferring snapshot values and reading Word only for missing ones. Only if those
 * all match does it compare the western and East Asian font slots. HasDirectFormat and TraceFont
 * draw on one shared log budget, so diagnostics stop once it reaches zero. EffectiveHeadingLevel
 * tries the standard-style mapping, then built-in heading names, then the paragraph's outline
 * level.
 */
using System;
using System.Text.RegularExpressions;

namespace GBTHelper.Core
{
    /// <summary>
    /// 一份 Word 文档的只读快照。
    /// 所有大段文本与字体属性一次性读入本地内存，整个处理过程中
    /// Interop 调用次数近似为 O(1)。这是整个工具提速的基石。
    /// </summary>
    internal sealed partial class DocSnapshot
    {
        public const string StylePrefix = "GBalritro_";
        private const string MathFontName = "Cambria Math";

        /// <summary>
        /// 判段落是否带了与样式定义不一致的「直接格式」：
        /// 段落级属性（首行缩进、左右缩进、段前段后）与西文/中文字体槽。
        /// </summary>
        private static bool HasDirectFormat(
            DocParagraph item,
            object nativeParagraph,
            StyleFormat baseline,
            string styleName)
        {
            // The native range is read even when snapshot values are used, because the font slots
            // and the diagnostic text sample still come from it.
            dynamic range = ((dynamic)nativeParagraph).Range;
            // Paragraph format comes from the snapshot when present, otherwise from a live Interop
            // read on the range.
            dynamic pf = (item != null && item.ParagraphFormat != null)
                ? item.ParagraphFormat
                : range.ParagraphFormat;

            // 缩进 / 段间距：单位一律 pt（浮点），两端公差 0.6 磅。
            // 快照里的值为负时视为未读到，改从 Word 里取。
            float indent1 = (float)(item != null && item.FirstLineIndent >= 0f ? item.FirstLineIndent : ToFloat(pf.FirstLineIndent));
            float indent2 = (float)(item != null && item.LeftIndent >= 0f ? item.LeftIndent : ToFloat(pf.LeftIndent));
            float indent3 = (float)(item != null && item.RightIndent >= 0f ? item.RightIndent : ToFloat(pf.RightIndent));
            float space1 = (float)(item != null && item.SpaceBefore >= 0f ? item.SpaceBefore : ToFloat(pf.SpaceBefore));
            float space2 = (float)(item != null && item.SpaceAfter >= 0f ? item.SpaceAfter : ToFloat(pf.SpaceAfter));
            // Any single measurement out of tolerance returns true at once, so fonts are never
            // examined for that paragraph.
            if (Differs(indent1, baseline.FirstLineIndent)
                || Differs(indent2, baseline.LeftIndent)
                || Differs(indent3, baseline.RightIndent)
                || Differs(space1, baseline.SpaceBefore)
                || Differs(space2, baseline.SpaceAfter))
            {
                // Each logged difference uses up one unit of the budget that TraceFont also
                // spends.
                if (TraceDirectFormat && _directFormatLogBudget > 0)
                {
                    _directFormatLogBudget--;
                    string sample = string.Empty;
                    // The sample is cut to 40 characters; if reading the text fails, the numeric
                    // line is still logged with an empty sample.
                    try { sample = Convert.ToString(range.Text) ?? string.Empty; if (sample.Length > 40) sample = sample.Substring(0, 40); } catch (Exception ex) { Diag.Log("静默忽略 [DocSnapshot.cs:1117 取不到文本就只打数值]：" + ex.Message); }
                    Diag.Log(string.Format(
                        "直格式诊断[段格式] 样式={0} 段首行={1:F1}/{2:F1} 左={3:F1}/{4:F1} 右={5:F1}/{6:F1} 段前={7:F1}/{8:F1} 段后={9:F1}/{10:F1} 文本={11}（实际/基准）",
                        styleName, indent1, baseline.FirstLineIndent, indent2, baseline.LeftIndent,
                        indent3, baseline.RightIndent, space1, baseline.SpaceBefore, space2,
                        baseline.SpaceAfter, sample));
                }
                return true;
            }

            // With no font names in the baseline there is nothing to compare, and returning here
            // avoids the Interop read of the range font.
            if (baseline.FontAscii.Length == 0 && baseline.FontFarEast.Length == 0)
            {
                return false;
            }

            dynamic fnt = range.Font;

            string nameA, nameF;
            // ReadFontSlots fills the ASCII slot into nameA and the East Asian slot into nameF.
            ReadFontSlots(fnt, out nameA, out nameF);

            // 公式：公式的字体一定是 Cambria Math，直接放过。
            if (string.Equals(nameA, MathFontName, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            // 按槽比较：西文取 ASCII 槽，中文取东亚槽，字体名不分大小写。
            if (baseline.FontAscii.Length > 0 &&
                !string.Equals(nameA, baseline.FontAscii, StringComparison.OrdinalIgnoreCase))
            {
                TraceFont(styleName, "西文", nameA, baseline.FontAscii);
                return true;
            }
            if (baseline.FontFarEast.Length > 0 &&
                !string.Equals(nameF, baseline.FontFarEast, StringComparison.OrdinalIgnoreCase))
            {
                TraceFont(styleName, "中文", nameF, baseline.FontFarEast);
                return true;
            }

            return false;
        }

        private static void TraceFont(string styleName, string slot, string actual, string expected)
        {
            // Does nothing when tracing is off or the shared budget is spent.
            if (!TraceDirectFormat || _directFormatLogBudget <= 0) return;
            _directFormatLogBudget--;
            Diag.Log("直格式诊断[字体-" + slot + "] 样式=" + styleName + " 实际=" + actual + " 基准=" + expected);
        }

        private static bool Differs(float actual, float expected)
        {
            // The comparison is strict, so a difference of exactly 0.6 pt still counts as equal.
            return Math.Abs(actual - expected) > 0.6f;
        }

        public bool HasStandardStyles
        {
            get
            {
                // Returns on the first paragraph whose style name starts with the prefix, compared
                // ordinally and case-sensitively.
                foreach (var p in Paragraphs)
                {
                    if (p.StyleName.StartsWith(StylePrefix, StringComparison.Ordinal))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public static bool IsStandardStyle(string styleName)
        {
            return StyleNames.IsStandard(styleName);
        }

        /// <summary>
        /// Returns -1 for non-standard styles, 0 for body text, 1 for chapter and front-matter
        /// titles, and 2 to 6 for level-one to level-five clause titles; clause levels sit one
        /// above their names because 1 is taken by chapter titles.
        /// </summary>
        public static int HeadingLevel(string styleName)
        {
            if (string.IsNullOrEmpty(styleName) || !IsStandardStyle(styleName))
            {
                return -1;
            }
            if (styleName.EndsWith("正文标准名称", StringComparison.Ordinal))
            {
                return 0;
            }
            if (styleName.EndsWith("章标题", StringComparison.Ordinal)
                || styleName.EndsWith("参考文献标题", StringComparison.Ordinal)
                || styleName.EndsWith("目录标题", StringComparison.Ordinal)
                || styleName.EndsWith("前言、引言标题", StringComparison.Ordinal)
                || styleName.EndsWith("前言标题", StringComparison.Ordinal)
                || styleName.EndsWith("引言标题", StringComparison.Ordinal))
            {
                return 1;
            }
            if (styleName.Contains("一级条标题") || styleName.Contains("一级无标题"))
            {
                return 2;
            }
            if (styleName.Contains("二级条标题") || styleName.Contains("二级无标题"))
            {
                return 3;
            }
            if (styleName.Contains("三级条标题") || styleName.Contains("三级无标题"))
            {
                return 4;
            }
            if (styleName.Contains("四级条标题") || styleName.Contains("四级无标题"))
            {
                return 5;
            }
            if (styleName.Contains("五级条标题") || styleName.Contains("五级无标题"))
            {
                return 6;
            }
            // A standard style that matches no pattern lands here; EffectiveHeadingLevel then
            // stops without any fallback.
            return -1;
        }

        /// <summary>当段落使用 Word 内置标题样式时，返回其实际标题级别（1-6）；否则返回 -1。</summary>
        public static int BuiltinHeadingLevel(string styleName)
        {
            if (string.IsNullOrEmpty(styleName))
            {
                return -1;
            }
            // The Chinese prefix is matched exactly, while the English prefix ignores case.
            if (!styleName.StartsWith("标题", StringComparison.Ordinal)
                && !styleName.StartsWith("Heading", StringComparison.OrdinalIgnoreCase))
            {
                return -1;
            }
            // Ordinary and non-breaking spaces are removed, so "Heading 1" becomes "Heading1"
            // before the regex runs; capture group 1 is parsed as the level.
            string normalized = styleName.Replace(" ", string.Empty).Replace("\u00A0", string.Empty).Trim();
            Match match = BuiltinHeadingRegex.Match(normalized);
            if (!match.Success)
            {
                return -1;
            }
            return int.Parse(match.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
        }

        public static int EffectiveHeadingLevel(DocParagraph paragraph)
        {
            if (paragraph == null)
            {
                return -1;
            }
            int byStyle = HeadingLevel(paragraph.StyleName);
            if (byStyle >= 0)
            {
                return byStyle;
            }
            // A standard style that is not a heading returns -1 here, so its outline level is
            // ignored.
            if (IsStandardStyle(paragraph.StyleName))
            {
                return -1;
            }
            int builtin = BuiltinHeadingLevel(paragraph.StyleName);
            // A parsed level of 0 is not accepted and falls through to the outline level.
            if (builtin > 0)
            {
                return builtin;
            }
            // Outline levels outside 1 to 6, such as body-text levels, yield -1.
            if (paragraph.OutlineLevel >= 1 && paragraph.OutlineLevel <= 6)
            {
                return paragraph.OutlineLevel;
            }
            return -1;
        }
    }
}
