/*
 * Holds a document snapshot's paragraph list plus header, footer, page-setup and table data, and
 * answers structural questions over it using 0-based indexes into Paragraphs. Heading lookups rely
 * on EffectiveHeadingLevel and on heading text with its clause number stripped and whitespace
 * removed. BuildContexts walks every paragraph once, keeping a running chapter, clause counters
 * and annex state. It stores one ParagraphContext per paragraph in a parallel list, which
 * ContextOf rebuilds whenever its length no longer matches Paragraphs.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace GBTHelper.Core
{
    /// <summary>
    /// 快照的数据与查询：段落表、页眉页脚、页面设置、表格区间，以及按章节定位、按段落取章条语境。
    /// 段落下标一律是 <see cref="Paragraphs"/> 的 0 基下标。
    /// </summary>
    internal sealed partial class DocSnapshot
    {
        /// <summary>样式在中性基底上的格式（缩进、段间距单位 pt；字体槽为空表示没读到）。</summary>
        internal sealed class StyleFormat
        {
            public float FirstLineIndent;
            public float LeftIndent;
            public float RightIndent;
            public float SpaceBefore;
            public float SpaceAfter;
            public string FontAscii = string.Empty;
            public string FontFarEast = string.Empty;
        }

        private static readonly object CacheLock = new object();
        /// <summary>
        /// Static, so one dictionary is shared by every snapshot in the process; keys compare
        /// ordinally and case-sensitively.
        /// </summary>
        private static readonly Dictionary<string, StyleFormat> MeasurementCache = new Dictionary<string, StyleFormat>(StringComparer.Ordinal);
        /// <summary>
        /// Matches a built-in heading style name with no space before the digit and captures the
        /// level: "heading2" gives 2, while "Heading 2" doesn't match.
        /// </summary>
        private static readonly Regex BuiltinHeadingRegex = new Regex(@"^(?:标题|Heading)([1-9])$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>设 GBTHELPER_TRACE_DIRECT_FORMAT=1 时把直接格式的判定依据写进日志（每个进程最多 40 条）。</summary>
        private static readonly bool TraceDirectFormat = Environment.GetEnvironmentVariable("GBTHELPER_TRACE_DIRECT_FORMAT") == "1";
        private static int _directFormatLogBudget = 40;

        public string FileName = string.Empty;
        public readonly List<DocParagraph> Paragraphs = new List<DocParagraph>();
        public readonly List<TableRange> TableRanges = new List<TableRange>();
        public readonly List<string> HeaderTexts = new List<string>();
        public readonly List<string> FooterTexts = new List<string>();
        public readonly List<string> CoverHeaderTexts = new List<string>();
        public readonly List<string> CoverFooterTexts = new List<string>();
        public readonly List<WordBridge.FurnitureInfo> HeaderInfos = new List<WordBridge.FurnitureInfo>();
        public readonly List<WordBridge.FurnitureInfo> FooterInfos = new List<WordBridge.FurnitureInfo>();
        public readonly List<WordBridge.PageSetupInfo> PageSetups = new List<WordBridge.PageSetupInfo>();
        /// <summary>
        /// Parallel to Paragraphs: entry i is the context of paragraph i.
        /// </summary>
        private readonly List<ParagraphContext> _contexts = new List<ParagraphContext>();

        public int IndexOfFirst(Predicate<DocParagraph> match)
        {
            return Paragraphs.FindIndex(match);
        }

        /// <summary>index 之前最近的非空段落；没有时返回 null。</summary>
        public DocParagraph PreviousNonEmpty(int index)
        {
            // Clamping to Count lets callers pass an index past the end; an index of 0 or less
            // returns null.
            for (int i = Math.Min(index, Paragraphs.Count) - 1; i >= 0; i--)
            {
                if (!Paragraphs[i].IsEmpty) return Paragraphs[i];
            }
            return null;
        }

        /// <summary>标题为 title 的章：Start 是章标题段，End 是下一个同级或更高级标题段（或段落总数）。</summary>
        public SectionRange FindChapter(string title)
        {
            return FindLevelOne(p => HeadingTextEquals(p, title));
        }

        public SectionRange FindForeword()
        {
            return FindLevelOne(p => HeadingTextEquals(p, "前言"));
        }

        public SectionRange FindIntroduction()
        {
            return FindLevelOne(p => HeadingTextEquals(p, "引言"));
        }

        private SectionRange FindLevelOne(Predicate<DocParagraph> match)
        {
            // Only effective level-1 paragraphs are candidates; without a match, the range is
            // Start 0, End -1, Found false.
            int start = IndexOfFirst(p => EffectiveHeadingLevel(p) == 1 && match(p));
            if (start < 0) return new SectionRange { Start = 0, End = -1, Found = false };
            int end = start + 1;
            // The scan stops at the first later paragraph whose effective level is 0 or 1, or at
            // the paragraph count.
            while (end < Paragraphs.Count)
            {
                int level = EffectiveHeadingLevel(Paragraphs[end]);
                if (level == 0 || level == 1) break;
                end++;
            }
            return new SectionRange { Start = start, End = end, Found = true };
        }

        public static bool IsHeading(DocParagraph paragraph)
        {
            return EffectiveHeadingLevel(paragraph) >= 1;
        }

        /// <summary>列项样式：破折号 / 圆点 / 字母 / 数字编号列项，以及一级 ~ 三级项。</summary>
        public static bool IsListParagraph(string styleName)
        {
            if (string.IsNullOrEmpty(styleName)) return false;
            // True if the name contains 列项 anywhere, or if it ends with 级项 and IsStandardStyle
            // accepts it.
            return styleName.IndexOf("列项", StringComparison.Ordinal) >= 0
                || (IsStandardStyle(styleName) && styleName.EndsWith("级项", StringComparison.Ordinal));
        }

        /// <summary>标题文字去掉章条编号（"1 范围" → "范围"，"第 3 章 …" → "…"）；引言的 0.x 编号不剥。</summary>
        public static string HeadingTitle(string text)
        {
            string t = (text ?? string.Empty).Trim();
            Match head = Patterns.ClauseHead.Match(t);
            if (head.Success) t = t.Substring(head.Length);
            return t.Trim().Trim('\u3000');
        }

        /// <summary>标题文字（去编号、去各种空白后）与 title 相同。</summary>
        public static bool HeadingTextEquals(DocParagraph paragraph, string title)
        {
            if (paragraph == null) return false;
            // Both sides go through Collapse, so spacing differences such as "前 言" versus "前言"
            // still compare equal.
            return string.Equals(Collapse(HeadingTitle(paragraph.Text)), Collapse(title), StringComparison.Ordinal);
        }

        private static string Collapse(string text)
        {
            return Patterns.WhitespaceRun.Replace(text ?? string.Empty, string.Empty).Replace("\u3000", string.Empty);
        }

        /// <summary>封面元数据、目次条目与图表题注的样式：规则按语境跳过这些段落。</summary>
        private static bool IsCaptionOrFrontStyle(string styleName)
        {
            if (string.IsNullOrEmpty(styleName)) return false;
            foreach (string key in CaptionOrFrontKeys)
            {
                // Uses a case-insensitive substring match, so a style named "TOC 2" or "图标题" is
                // caught.
                if (styleName.IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0) return true;
            }
            return false;
        }

        private static readonly string[] CaptionOrFrontKeys =
        {
            "封面", "标准标志", "标准称谓", "ICS", "文件编号", "文件名称", "标准名称", "发布", "实施日期",
            "图标题", "表标题", "表格续", "目录", "目次", "TOC", "题注", "Caption"
        };

        /// <summary>
        /// 为每段推出所在章条：章标题取自动编号或文字里的编号，没有时按顺序计数；条标题逐级计数。
        /// 附录里的条按 A.1、A.1.1 编号；前言、引言等无编号的一级标题段只给位置标签。
        /// </summary>
        public void BuildContexts()
        {
            _contexts.Clear();
            // numbers[k] counts headings at level k within the current chapter; slot 0 is unused.
            var numbers = new int[7];
            string chapter = string.Empty;
            string clauseId = string.Empty;
            string clauseTitle = string.Empty;
            string label = string.Empty;
            bool inAnnex = false;
            // Starts one before A, so the first annex marker with no readable letter becomes A,
            // the next B, and so on.
            char annexLetter = '@';
            foreach (DocParagraph p in Paragraphs)
            {
                int level = EffectiveHeadingLevel(p);
                string style = p.StyleName ?? string.Empty;
                // A paragraph marks an annex either by its style name or by text that starts with
                // 附录 followed by a capital letter, with or without spaces.
                bool annexMark = style.IndexOf("附录标识", StringComparison.Ordinal) >= 0
                    || Regex.IsMatch(p.Text ?? string.Empty, @"^附\s*录\s*[A-Z]\b");
                if (annexMark)
                {
                    inAnnex = true;
                    Match letter = Regex.Match(p.ListNumber + " " + p.Text, @"附\s*录\s*([A-Z])");
                    // The letter is searched in the list number and text together; when a letter
                    // is found, it resets the sequence, so a later unlettered annex follows it.
                    annexLetter = letter.Success ? letter.Groups[1].Value[0] : (char)(annexLetter + 1);
                    // Clause counters restart, so the annex's own clauses begin at A.1.
                    Array.Clear(numbers, 0, numbers.Length);
                    chapter = annexLetter.ToString();
                    clauseId = string.Empty;
                    clauseTitle = HeadingTitle(p.Text);
                    label = "附录 " + chapter;
                }
                else if (level == 1)
                {
                    string title = HeadingTitle(p.Text);
                    string number = LeadingNumber(p.ListNumber);
                    if (number.Length == 0) number = LeadingNumber(p.Text);
                    // A level-1 heading counts as a numbered chapter if a number was found in its
                    // list number or text, or if its style ends in 章标题; inside an annex it never
                    // counts.
                    bool numbered = number.Length > 0
                        || (style.EndsWith("章标题", StringComparison.Ordinal) && !inAnnex);
                    if (numbered && !inAnnex)
                    {
                        // An explicit number is used as it is, so "第 3 章" sets 3; otherwise the
                        // previous chapter number plus one is used. Deeper counters are reset
                        // either way.
                        numbers[1] = number.Length > 0 ? int.Parse(number) : numbers[1] + 1;
                        for (int k = 2; k < numbers.Length; k++) numbers[k] = 0;
                        chapter = numbers[1].ToString();
                        clauseId = chapter;
                        label = chapter;
                    }
                    else
                    {
                        // 前言、引言、参考文献等：出了编号章，后面的段落不再算条文。
                        inAnnex = false;
                        // With chapter empty, later level-2 and deeper headings are ignored, and
                        // their paragraphs keep this label.
                        chapter = string.Empty;
                        clauseId = string.Empty;
                        label = Collapse(title);
                    }
                    clauseTitle = title;
                }
                else if (level >= 2 && chapter.Length > 0)
                {
                    // For chapter 5, a level-2 heading followed by a level-3 heading gives 5.1 and
                    // 5.1.1; inside annex A, the same headings give A.1 and A.1.1.
                    numbers[level]++;
                    for (int k = level + 1; k < numbers.Length; k++) numbers[k] = 0;
                    var id = new System.Text.StringBuilder(chapter);
                    // A skipped level shows as 1: a level-3 heading directly after chapter 5 is
                    // labelled 5.1.1, not 5.0.1.
                    for (int k = 2; k <= level; k++) id.Append('.').Append(Math.Max(1, numbers[k]));
                    clauseId = id.ToString();
                    clauseTitle = HeadingTitle(p.Text);
                    label = clauseId;
                }
                // Non-heading paragraphs, and headings that changed nothing, inherit the current
                // chapter, clause and label.
                _contexts.Add(new ParagraphContext { ClauseId = clauseId, ClauseTitle = clauseTitle, LocationLabel = label });
            }
        }

        /// <summary>第 index 段（0 基）所在章条；下标越界时返回 null。</summary>
        public ParagraphContext ContextOf(int index)
        {
            // Contexts are rebuilt lazily when the paragraph count no longer matches, so callers
            // need not call BuildContexts first.
            if (_contexts.Count != Paragraphs.Count) BuildContexts();
            if (index < 0 || index >= _contexts.Count) return null;
            return _contexts[index];
        }

        private static string LeadingNumber(string text)
        {
            // Matches an optional 第, then a number without a leading zero, followed by whitespace,
            // 章 or the end. "1 范围" and "第 3 章" give the number; "1.2" and "01" give nothing.
            Match m = Regex.Match((text ?? string.Empty).Trim(), @"^(?:第\s*)?([1-9]\d*)(?=\s|章|$)");
            return m.Success ? m.Groups[1].Value : string.Empty;
        }
    }
}
