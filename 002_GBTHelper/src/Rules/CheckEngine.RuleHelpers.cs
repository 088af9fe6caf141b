/*
 * Helpers that the CheckEngine rules share, plus one rule that checks body line spacing against
 * the Word document. Each finding goes through Add, which builds an Issue from the rule definition
 * and the paragraph's context in _doc and appends it to _report. The scope helpers return
 * paragraph indexes from the _doc snapshot that rules can iterate over, and they use the section
 * bounds already stored in _bibliographyStart, _normativeChapter and _termsChapter. The static
 * regexes, word lists and payload classes are shared data for the rules; a payload rides on
 * Issue.Payload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using GBTHelper.Core;
using static GBTHelper.Core.Patterns;

namespace GBTHelper.Rules
{
    internal sealed partial class CheckEngine
    {
        // ---------------------------------------------------------------
        #region 行距

        /// <summary>检查正文样式的行距设置是否符合 spec.BodyLineRule。</summary>
        private void CheckBodyLineSpacing(RuleDefinition rule)
        {
            // The outer catch logs and gives up the whole check if the active document or the spec
            // cannot be read.
            try
            {
                dynamic doc = WordBridge.ActiveDocument();
                if (doc == null)
                {
                    return;
                }

                var spec = GbtSpec.Current;
                // expect is compared with the style's LineSpacingRule code as an int, and ruleText
                // is the human label for the same spec value.
                int expect = GbtSpec.LineRuleValue(spec.BodyLineRule);
                string ruleText = RuleText(spec.BodyLineRule);

                // 样式行距（样式列表从 GbtSpec 读取）
                var styleNames = spec.BodyStyleList();
                foreach (var name in styleNames)
                {
                    // Each style has its own try, so a style that cannot be looked up or read is
                    // logged and the remaining styles are still checked.
                    try
                    {
                        var style = doc.Styles[name];
                        int lineRule = Convert.ToInt32(style.ParagraphFormat.LineSpacingRule);
                        if (lineRule == expect)
                        {
                            continue;
                        }

                        // Turns the style's spacing code into the label shown in the message; for
                        // code 4 it also shows the point value from LineSpacing, and unknown codes
                        // fall back to the raw number.
                        string actual;
                        switch (lineRule)
                        {
                            case 1: actual = "1.5 倍行距"; break;
                            case 2: actual = "双倍行距"; break;
                            case 3: actual = "最小值"; break;
                            case 4: actual = "固定值 " + Convert.ToString(style.ParagraphFormat.LineSpacing) + " 磅"; break;
                            case 5: actual = "多倍行距"; break;
                            default: actual = "行距规则 " + lineRule; break;
                        }

                        // The Message that Add builds is overwritten: {word} becomes the style
                        // name, {expected} becomes ruleText, and the current setting is appended.
                        // Assigning to the return value is safe because Add never returns null.
                        Add(rule, -1, "样式：" + name,
                            "把「" + name + "」的行距改回" + ruleText).Message =
                            Format(rule.Message, name).Replace("{expected}", ruleText) + "（当前为" + actual + "）";
                    }
                    catch (Exception innerEx)
                    {
                        Diag.Log("CheckEngine：检查样式行距失败（" + name + "）：" + innerEx.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                Diag.Log("CheckEngine：检查正文行距失败：" + ex.Message);
            }
        }

        /// <summary>
        /// Takes the spec value case-insensitively and ignores surrounding whitespace, so " Double
        /// " gives 双倍行距. Null, empty or any other value gives the single-spacing label.
        /// </summary>
        private static string RuleText(string rule)
        {
            switch ((rule ?? string.Empty).Trim().ToLowerInvariant())
            {
                case "oneandhalf": return "1.5 倍行距";
                case "double": return "双倍行距";
                default: return "单倍行距";
            }
        }

        #endregion

        // ---------------------------------------------------------------
        #region 工具

        private Issue Add(RuleDefinition rule, int paragraphIndex, string excerpt, string suggest, string[] options = null, object payload = null)
        {
            // An index of -1 or one past the end gives no paragraph, so the issue is
            // document-level and ParagraphNumber stays 0.
            var paragraph = paragraphIndex >= 0 && paragraphIndex < _doc.Paragraphs.Count ? _doc.Paragraphs[paragraphIndex] : null;

            // 模板占位段落只由 placeholder_left 规则登记；其他规则返回不入报告的空问题。
            if (paragraph != null && !string.Equals(rule.Check, "placeholder_left", StringComparison.Ordinal)
                && paragraph.Text.StartsWith("[请按实际情况修改", StringComparison.Ordinal))
            {
                // This fresh Issue is never added to _report, so a caller can still set fields on
                // it with no effect on the report.
                return new Issue();
            }

            var context = _doc.ContextOf(paragraphIndex);
            string message = rule.Message ?? string.Empty;
            if (message.IndexOf("{word}", StringComparison.Ordinal) >= 0)
            {
                // The text for {word} is the trimmed excerpt, or else the paragraph text, or else
                // the generic 该项. It is cut to 40 characters, while Excerpt below is cut to 120.
                string word = !string.IsNullOrEmpty(excerpt) ? excerpt.Trim() : paragraph != null && !string.IsNullOrEmpty(paragraph.Text) ? paragraph.Text : "该项";
                message = Format(message, Trim(word, 40));
            }
            var issue = new Issue
            {
                RuleId = rule.Id,
                Title = rule.Title,
                Standard = rule.Standard,
                Message = message,
                Reason = rule.Reason,
                Suggest = suggest ?? string.Empty,
                Severity = rule.Severity,
                Decision = rule.Decision,
                Category = rule.Category,
                ParagraphNumber = paragraph != null ? paragraph.Number : 0,
                ParagraphIndex = paragraphIndex,
                ClauseId = context != null ? context.ClauseId : string.Empty,
                LocationLabel = context != null ? context.LocationLabel : string.Empty,
                Excerpt = Trim(excerpt, 120),
                Options = options ?? new string[0],
                Payload = payload
            };
            // Each call appends one issue; duplicates are not filtered here.
            _report.Issues.Add(issue);
            return issue;
        }

        /// <summary>问题描述模板替换：{word} → 当前被核查的词</summary>
        private static string Format(string template, string word)
        {
            // Replaces every {word}. A null template or word counts as empty.
            return (template ?? string.Empty).Replace("{word}", word ?? string.Empty);
        }

        /// <summary>
        /// Null or empty text gives an empty string. With max 120, a 130-character text becomes its
        /// first 120 characters plus "…", which is 121 characters in all.
        /// </summary>
        private static string Trim(string text, int max)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }

            return text.Length > max ? text.Substring(0, max) + "…" : text;
        }

        private int IndexOf(DocParagraph paragraph)
        {
            // Fast path: it assumes Number is the 1-based position, so Number 5 is tried at index
            // 4. If the object found there is a different one, it falls back to a linear scan by
            // reference. It returns -1 when the paragraph is not in _doc.
            int n = paragraph.Number - 1;
            if (n >= 0 && n < _doc.Paragraphs.Count && ReferenceEquals(_doc.Paragraphs[n], paragraph))
            {
                return n;
            }

            for (int i = 0; i < _doc.Paragraphs.Count; i++)
            {
                if (ReferenceEquals(_doc.Paragraphs[i], paragraph))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Collects each paragraph's Number in list order; these are not looked up as positions in
        /// _doc.
        /// </summary>
        private static List<int> IndexesOf(List<DocParagraph> paragraphs)
        {
            var indexes = new List<int>();
            foreach (var p in paragraphs)
            {
                indexes.Add(p.Number);
            }

            return indexes;
        }

        /// <summary>
        /// Lazily yields every index from 0 to Count-1, including empty paragraphs.
        /// </summary>
        private IEnumerable<int> AllIndexes()
        {
            for (int i = 0; i < _doc.Paragraphs.Count; i++)
            {
                yield return i;
            }
        }

        /// <summary>
        /// Yields only the body paragraphs that can hold clauses. It skips empty paragraphs,
        /// caption and front-matter paragraphs, and everything from _bibliographyStart on (when it
        /// is set, meaning 0 or more). A paragraph is kept only when its context's ClauseId matches
        /// the ClauseId pattern.
        /// </summary>
        private IEnumerable<int> ClauseScope()
        {
            for (int i = 0; i < _doc.Paragraphs.Count; i++)
            {
                var paragraph = _doc.Paragraphs[i];
                if (paragraph.IsEmpty || IsCaptionOrFront(paragraph))
                {
                    continue;
                }

                if (_bibliographyStart >= 0 && i >= _bibliographyStart)
                {
                    continue;
                }

                var context = _doc.ContextOf(i);
                if (context != null && ClauseId.IsMatch(context.ClauseId))
                {
                    yield return i;
                }
            }
        }

        /// <summary>段落是否位于规范性引用文件章或术语和定义章之内（不含区间两端）</summary>
        private bool InReferenceOrTermsChapter(int index)
        {
            return InRange(_normativeChapter, index) || InRange(_termsChapter, index);
        }

        private static bool InRange(SectionRange range, int index)
        {
            // Both ends are exclusive: with Start 10 and End 20, only 11 through 19 count, so the
            // chapter heading at Start is never inside. A range that was not Found contains
            // nothing.
            return range.Found && index > range.Start && index < range.End;
        }

        /// <summary>
        /// Returns the indexes, in document order, of paragraphs that DocSnapshot.IsHeading
        /// accepts.
        /// </summary>
        private List<int> HeadingIndexes()
        {
            var indexes = new List<int>();
            for (int i = 0; i < _doc.Paragraphs.Count; i++)
            {
                if (DocSnapshot.IsHeading(_doc.Paragraphs[i]))
                {
                    indexes.Add(i);
                }
            }

            return indexes;
        }

        /// <summary>封面元数据、图表题注等段落（由 DocParagraph.IsCaptionOrFront 标记），按语境跳过。</summary>
        private static bool IsCaptionOrFront(DocParagraph paragraph)
        {
            return paragraph != null && paragraph.IsCaptionOrFront;
        }

        /// <summary>返回文档的列表段落区间列表（按文档顺序、不嵌套）。</summary>
        private List<ListRange> ListRanges()
        {
            // Groups runs of consecutive list-style paragraphs, and here End is inclusive. With
            // styles list, list, normal, list at indexes 0 to 3, the result is [0,1] and [3,3].
            var ranges = new List<ListRange>();
            int i = 0;
            while (i < _doc.Paragraphs.Count)
            {
                var p = _doc.Paragraphs[i];
                if (!DocSnapshot.IsListParagraph(p.StyleName))
                {
                    i++;
                    continue;
                }

                var range = new ListRange { Start = i, End = i };
                while (range.End + 1 < _doc.Paragraphs.Count
                    && DocSnapshot.IsListParagraph(_doc.Paragraphs[range.End + 1].StyleName))
                {
                    range.End++;
                }

                ranges.Add(range);
                // Scanning resumes after the run, so runs never overlap.
                i = range.End + 1;
            }

            return ranges;
        }

        private string RangeText(SectionRange range)
        {
            var sb = new System.Text.StringBuilder();
            // Unlike ListRange, End is exclusive here, and the loop also stops at the paragraph
            // count. Empty paragraphs are left out, and each kept paragraph ends with a line
            // break.
            for (int i = range.Start; i < range.End && i < _doc.Paragraphs.Count; i++)
            {
                if (!_doc.Paragraphs[i].IsEmpty)
                {
                    sb.AppendLine(_doc.Paragraphs[i].Text);
                }
            }

            return sb.ToString();
        }

        /// <summary>把换行替换为空格并截断，避免报告里的摘录占太多行</summary>
        private static string Summarize(string text)
        {
            return Trim(text.Replace("\r", " ").Replace("\n", " "), 120);
        }

        /// <summary>
        /// Matches a standards-body prefix followed by a code that contains at least one digit,
        /// with an optional (所有部分) suffix; matching ignores case.
        /// </summary>
        private static readonly Regex StandardRefRegex = new Regex(
            @"(?:GB(?:/T)?|ISO|IEC|RFC|SMPTE|ITU|IANA|W3C|GY/T|DY/T|SJ/T|JB/T|NY/T|HG/T|QB/T|YS/T|DL/T)\s*[A-Z0-9./\-—]*\d[A-Z0-9./\-—]*(?:\(\s*所有部分\s*\))?",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Matches halfwidth ( ) , ; : ? ! right before or after a CJK ideograph, with optional
        /// spaces or tabs between, so both "中(" and ", 文" match.
        /// </summary>
        private static readonly Regex HalfwidthPunctRegex = new Regex(
            @"[\u4e00-\u9fff][ \t]*[(),;:?!]|[(),;:?!][ \t]*[\u4e00-\u9fff]",
            RegexOptions.Compiled);
        /// <summary>
        /// Matches formula references such as 公式 (3), and allows whitespace inside the parentheses.
        /// </summary>
        internal static readonly Regex FormulaNumberRegex = new Regex(
            @"公式\s*\(\s*\d+\s*\)",
            RegexOptions.Compiled);
        /// <summary>
        /// Matches the annex nature marker 规范性 or 资料性 in either full-width or halfwidth
        /// parentheses.
        /// </summary>
        internal static readonly Regex AnnexNatureRegex = new Regex(
            @"[（(]\s*(?:规范性|资料性)\s*[）)]",
            RegexOptions.Compiled);
        // 标准编号，如 "GB/T X.1—2023"
        private static readonly Regex StandardNumberRegex = new Regex(
            @"(?:GB|GB/T|GB/Z|DB\d{2,3}/T|T/[A-Z0-9]+|Q/[A-Z0-9]+|[A-Z]{2,4}/T)\s*[\dA-Z]{1,10}\s*[\.\d]*\s*[—–\-]\s*\d{4}",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);
        // 编号位上的未定制占位槽：日期后缀带空格也在 slot 里
        private static readonly Regex NumberSlotRegex = new Regex(
            @"[A-Z]{1,5}[A-Z0-9]{0,3}[ \t]*/[ \t]*[TZ]?[ \t]*[\dA-Z][\dA-Z. \t\u00A0]{0,15}[\dA-Z][ \t]*[—–\-][ \t]*[Xx\d]{4}",
            RegexOptions.Compiled);
        // 日期占位槽：YYYY—XX—XX
        private static readonly Regex DateRegex = new Regex(
            @"[Xx\d]{4}\s*[—–\-]\s*[Xx\d]{1,2}\s*[—–\-]\s*[Xx\d]{1,2}",
            RegexOptions.Compiled);
        /// <summary>
        /// Matches a parenthesised number at the very end of the text, with optional trailing
        /// whitespace.
        /// </summary>
        internal static readonly Regex TrailingParenNumberRegex = new Regex(
            @"\(\s*\d+\s*\)\s*$",
            RegexOptions.Compiled);

        /// <summary>
        /// CoverFields holds the seven cover fields; the two lists after it separate banned wording
        /// from the narrow modal words.
        /// </summary>
        private static readonly string[] CoverFields = { "ICS 号", "CCS 号", "标准编号", "标准名称", "发布日期", "实施日期", "发布机构" };
        private static readonly string[] ModalAutoWords = { "不准", "禁止", "严禁" };   // 禁用词
        private static readonly string[] FrontModalWords = { "应", "不应", "宜", "不宜", "可", "不得", "必须" };   // 狭义情态副词
        /// <summary>以"可"开头的常用词</summary>
        private static readonly string[] LexicalKeWords = new[]
        {
            "可能","可靠","可行","可见","可比","可逆","可燃","可溶","可控","可视","可调","可读",
            "可写","可选","可扩展","可操作","可移动","可携带","可回收","可降解","可重复","可追溯",
            "可测量","可检验","可验证","可接受","可容忍","可疑","可取","可观","可达","可变",
            "可分","可解","可是","可谓"
        };
        /// <summary>
        /// Common words that begin with 应 but are not the modal 应.
        /// </summary>
        private static readonly string[] LexicalYingWords = new[]
        {
            "应用","应对","应急","应诉","应酬","应变","应力","应答","应声","应征","应聘","应约",
            "应战","应运","应时","应季"
        };
        /// <summary>
        /// Phrases that begin with 不得 or 不可 but are ordinary words, not prohibitions.
        /// </summary>
        private static readonly string[] LexicalProhibitionWords = new[]
        {
            "不得不","不得已","不得而知","不得人心","不可逆","不可燃","不可溶","不可分","不可见",
            "不可数","不可测","不可控","不可变","不可恢复","不可替代","不可忽略","不可避免",
            "不可靠","不可或缺","不可分割","不可估量","不可一世","不可开交","不可同日而语"
        };
        /// <summary>
        /// These are the same halfwidth characters that HalfwidthPunctRegex looks for.
        /// </summary>
        private static readonly char[] HalfwidthCandidates = { '(', ')', ',', ';', ':', '?', '!' };

        /// <summary>
        /// Target body-paragraph formatting values. LineSpacingRule and Alignment start at -1,
        /// while the float fields start at 0 and FontName starts empty.
        /// </summary>
        private sealed class BodyTarget
        {
            public float LeftIndent;
            public float FirstLineIndent;
            public float SpaceBefore;
            public float SpaceAfter;
            public float LineSpacing;
            public int LineSpacingRule = -1;
            public int Alignment = -1;
            public float FontSize;
            public string FontName = string.Empty;
        }

        /// <summary>
        /// Start and End are both inclusive indexes into _doc.Paragraphs, as ListRanges builds
        /// them.
        /// </summary>
        private sealed class ListRange { public int Start; public int End; }

        /// <summary>
        /// Each payload class below carries the data its rule records in an issue; Add stores it
        /// unchanged in Issue.Payload.
        /// </summary>
        internal sealed class ModalPayload { public string Word; public string Target; public int Position; }
        internal sealed class LoosePayload { public string Word; }
        internal sealed class TermPayload { public string Word; public string Target; }
        internal sealed class SymbolPayload { public string Symbol; }
        internal sealed class TermsPayload { public string Word; public int Position; }
        internal sealed class ScopePayload { public string Word; public int Position; }
        internal sealed class FrontPayload { public int Position; }
        internal sealed class SectionPayload { public string SectionTitle; }
        /// <summary>
        /// Holds the bounds and numbering of a list run; StartIndex and EndIndex refer to paragraph
        /// positions.
        /// </summary>
        internal sealed class ListPayload { public int StartIndex, EndIndex, PrevNumber, StartNumber, EndNumber; }
        internal sealed class PunctPayload { public string Expected; }

        /// <summary>
        /// Holds the halfwidth text that was found; the constructor does nothing beyond the
        /// defaults.
        /// </summary>
        internal sealed class HalfwidthPayload
        {
            public string Text;
            public HalfwidthPayload() {
            }
        }
        /// <summary>
        /// A list of ints, such as those that IndexesOf returns.
        /// </summary>
        internal sealed class AbbrevPayload { public List<int> Indexes; }
        internal sealed class AbbrevUsePayload { public string Code; }
        /// <summary>
        /// Describes where intro text goes relative to a chapter: InsertBefore chooses the side,
        /// and AllowedList and TargetText hold the text involved.
        /// </summary>
        internal sealed class IntroPayload
        {
            public string ChapterTitle;
            public bool InsertBefore;
            public string AllowedList;
            public string TargetText;
            public IntroPayload() {
            }
        }
        internal sealed class RefPayload { public string Code; }
        /// <summary>
        /// The style name proposed for the paragraph.
        /// </summary>
        internal sealed class StylePayload { public string SuggestedStyle; }
        #endregion
    }
}
