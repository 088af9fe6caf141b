/*
 * Checks a document snapshot against formatting and table rules: each check walks paragraphs from
 * AllIndexes() or tables from _doc.TableRanges and records problems through Add. Some checks then
 * overwrite the returned issue's Message with rule.Message, formatted with a detail such as a
 * symbol, count or word. The table checks share one skip test: floating tables are skipped, and so
 * are tables whose first paragraph lies before the first content heading. That heading position is
 * cached in _firstContentIndex. Small helpers turn measured widths and sizes into point text for
 * the messages.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using GBTHelper.Core;

namespace GBTHelper.Rules
{
    /// <summary>格式检查引擎。</summary>
    internal sealed partial class CheckEngine
    {
        // ------------------------------------------ 内容字体 ------------------------------------------

        private static void AddDiffPt(List<string> diffs, float actual, float expected, string what)
        {
            // Differences of up to 1 pt either way are tolerated; actual 10.5 against expected 10
            // adds nothing, while 12 against 10.5 adds "… 12 磅，应为 10.5 磅".
            if (Math.Abs(actual - expected) > 1.0f)
                diffs.Add(string.Format("{0} {1:0.#} 磅，应为 {2:0.#} 磅", what, actual, expected));
        }

        /// <summary>
        /// Maps line-spacing rule codes 0 to 5 to their labels; any other code falls back to "规则 "
        /// plus the number, so an unexpected value still yields readable text.
        /// </summary>
        private static string LineRuleName(int rule)
        {
            switch (rule)
            {
                case 0: return "单倍";
                case 1: return "1.5 倍";
                case 2: return "双倍";
                case 3: return "最小值";
                case 4: return "固定值";
                case 5: return "多倍";
                default: return "规则 " + rule;
            }
        }

        // ------------------------------------------ 直接格式 ------------------------------------------

        private void CheckStyleDirectFormat(RuleDefinition rule)
        {
            // A paragraph is reported only if it is non-empty, carries direct formatting, uses a
            // standard style, falls in the body or list-item scope and is not inside a table.
            foreach (int index in AllIndexes())
            {
                DocParagraph p = _doc.Paragraphs[index];
                if (p.IsEmpty || !p.HasDirectFormat) continue;
                if (!DocSnapshot.IsStandardStyle(p.StyleName)) continue;
                if (!InDirectFormatScope(p)) continue;
                // 表格内段落的直接格式不报（12 = wdWithInTable）
                try { dynamic native = p.Native; if (native != null && Convert.ToInt32(native.Range.Information(12)) != 0) continue; } catch (Exception ex) { Diag.Log("CheckEngine：判断直接格式段落是否在表格内失败（按不在表格处理）：" + ex.Message); }
                // One issue per qualifying paragraph. If the in-table query above throws, the
                // failure is logged and the paragraph is still reported here.
                Add(rule, index, p.Text, "清除直接格式，恢复由样式控制");
            }
        }

        /// <summary>直接格式只查标准正文与列项样式的段落。</summary>
        private static bool InDirectFormatScope(DocParagraph paragraph)
        {
            // A null style becomes empty so the comparisons and IndexOf below cannot throw.
            string style = paragraph.StyleName ?? string.Empty;
            if (style == "GBalritro_标准正文" || style == "GBalritro_标准正文") return true;
            // Any style whose name contains "列项" anywhere counts as a list-item style.
            return style.IndexOf("列项", StringComparison.Ordinal) >= 0;
        }

        /// <summary>半角标点：先把公式编号、段尾括号编号和附录性质标注替换掉，再找第一处半角标点，
        /// 命中的符号在 halfwidth_puncts 里时报出来。</summary>
        private void CheckHalfwidthPunct(RuleDefinition rule)
        {
            // HalfwidthCandidates serves as a cheap prefilter before any regex work is done on a
            // paragraph.
            char[] chars = HalfwidthCandidates;
            foreach (int index in AllIndexes())
            {
                DocParagraph p = _doc.Paragraphs[index];
                if (p.IsEmpty || IsCaptionOrFront(p)) continue;
                if (p.Text.IndexOfAny(chars) < 0) continue;   // 没有半角候选字符的段落直接跳过
                // Formula numbers, trailing parenthesised numbers and annex-nature labels are
                // replaced first, so they are removed before the halfwidth search runs.
                string text = FormulaNumberRegex.Replace(p.Text, "公式N");
                text = TrailingParenNumberRegex.Replace(text, "N");
                text = AnnexNatureRegex.Replace(text, "附录性质");
                // Only the first regex match is examined, so a paragraph yields at most one issue
                // however many halfwidth marks it holds.
                Match hit = HalfwidthPunctRegex.Match(text);
                if (!hit.Success) continue;
                // A match is reported only when it contains the first character of some
                // halfwidth_puncts entry; otherwise the paragraph is silently skipped.
                string symbol = FindHalfwidthSymbol(hit.Value);
                if (symbol == null) continue;
                // The issue and its payload keep the original, unmasked paragraph text; only the
                // message carries the detected symbol.
                Issue f = Add(rule, index, p.Text, "改为全角标点", null, new HalfwidthPayload { Text = p.Text });
                f.Message = Format(rule.Message, symbol);
            }
        }

        private string FindHalfwidthSymbol(string fragment)
        {
            // Entries are tried in list order and only each entry's first character is used, so
            // the first listed mark found wins; for fragment "," with list [";", ","] the result
            // is ",".
            foreach (string punct in _rules.List("halfwidth_puncts"))
            {
                if (!string.IsNullOrEmpty(punct) && fragment.IndexOf(punct[0]) >= 0)
                    return punct[0].ToString(CultureInfo.InvariantCulture);
            }
            // Null means no configured punctuation occurs in the fragment, and the caller then
            // reports nothing.
            return null;
        }

        // ------------------------------------------ 列项缩进 ------------------------------------------

        /// <summary>标题段应顶格；列项的缩进合计不应超过 72 磅，也不应同时设左缩进与首行缩进。</summary>
        private void CheckIndentLevel(RuleDefinition rule)
        {
            foreach (int index in AllIndexes())
            {
                DocParagraph p = _doc.Paragraphs[index];
                // Paragraphs with a negative left indent are skipped by every branch below.
                if (p.IsEmpty || p.LeftIndent < 0) continue;
                string styleName = p.StyleName ?? string.Empty;
                // The heading test comes first, so a paragraph that is both heading-like and
                // list-styled is judged only as a heading.
                bool headingLike = DocSnapshot.EffectiveHeadingLevel(p) >= 1;
                bool listItem = styleName.IndexOf("列项", StringComparison.Ordinal) >= 0;
                if (headingLike)
                {
                    // Up to 3 pt of left indent is tolerated before a heading is reported.
                    if (p.LeftIndent > 3)
                        Add(rule, index, p.Text, string.Format("左缩进 {0:0.#} 磅，应顶格（把左缩进改回 0）", p.LeftIndent));
                }
                else if (listItem)
                {
                    float total = p.LeftIndent + (p.FirstLineIndent > 0 ? p.FirstLineIndent : 0);
                    // The overlap message can only appear when the total is 72 or less, so an
                    // over-indented item gets just the total message.
                    if (total > 72)
                        Add(rule, index, p.Text, string.Format("列项缩进合计 {0:0.#} 磅（约 {1:0.#} 个汉字），应为两个汉字距", total, total / 12));
                    else if (p.LeftIndent > 0 && p.FirstLineIndent > 0)
                        Add(rule, index, p.Text, "列项同时设了左缩进与首行缩进，两套缩进叠用容易错位");
                }
            }
        }

        // ------------------------------------------ 首尾空格 ------------------------------------------

        private void CheckTrailingSpace(RuleDefinition rule)
        {
            foreach (int index in AllIndexes())
            {
                DocParagraph p = _doc.Paragraphs[index];
                // Whether leading or trailing spaces exist is taken entirely from the snapshot's
                // HasEdgeSpace flag.
                if (p.IsEmpty || !p.HasEdgeSpace) continue;
                Add(rule, index, p.Text, "删除首尾多余空格");
            }
        }

        // ------------------------------------------ 表格 ------------------------------------------

        /// <summary>表格框线（GB/T 1.1 10.4.2.2）：上边缘、左边缘、表头下边的横线应为 1 磅（线宽 8），表内各条横线与纵线统一为 0.5 磅（线宽 4）——
        /// 按线位逐条量，只要有一条不对就报出来，让人点「修正表格」规范框线。</summary>
        private void CheckTableBorders(RuleDefinition rule)
        {
            // Widths are in eighths of a point: 8 means 1 pt and 4 means 0.5 pt. A negative width
            // skips that line's comparison.
            foreach (TableRange range in _doc.TableRanges)
            {
                if (range.IsFloatingTable || IsCoverAreaTable(range)) continue;   // 浮动表与封面区的表不查
                // Tables whose format cannot be obtained are skipped without any report.
                TableFormat fmt = range.EnsureFormat();
                if (fmt == null) continue;
                int paragraphIndex = ParagraphIndexOfTable(range);
                List<string> problems = new List<string>();
                if (fmt.OuterTopWidth >= 0 && fmt.OuterTopWidth != 8)
                    problems.Add("表的上边框为 " + WidthText(fmt.OuterTopWidth) + "，应为 1 磅粗实线");
                if (fmt.OuterLeftWidth >= 0 && fmt.OuterLeftWidth != 8)
                    problems.Add("表的左边框为 " + WidthText(fmt.OuterLeftWidth) + "，应为 1 磅粗实线");
                if (fmt.HeadBottomWidth >= 0 && fmt.HeadBottomWidth != 8)
                    problems.Add("表头下框线为 " + WidthText(fmt.HeadBottomWidth) + "，应为 1 磅粗实线");
                if (fmt.InsideVerticalWidth >= 0 && fmt.InsideVerticalWidth != 4)
                    problems.Add("表内竖线为 " + WidthText(fmt.InsideVerticalWidth) + "，应为 0.5 磅细实线");
                if (fmt.InsideHorizontalWidth >= 0 && fmt.InsideHorizontalWidth != 4)
                    problems.Add("表内横线为 " + WidthText(fmt.InsideHorizontalWidth) + "，应为 0.5 磅细实线");
                if (problems.Count == 0) continue;
                // One issue per table lists every wrong line, joined with "；". It is anchored at
                // the table's paragraph and offers the fix action or leaving things as they are.
                Add(rule, paragraphIndex, "第 " + range.Index + " 张表",
                    "表格框线不符合 GB/T 1.1 10.4.2.2：" + string.Join("；", problems.ToArray()) + "。可点「修正表格」按标准规范框线。",
                    new string[] { "点「修正表格」规范框线", "保留现状" });
            }
        }

        /// <summary>表格内字体（GB/T 1.1 附录 F）：表头和表内文字都应是小五号（9 磅）宋体——
        /// 只量了字号和字体名，加粗/颜色不计。</summary>
        private void CheckTableFont(RuleDefinition rule)
        {
            foreach (TableRange range in _doc.TableRanges)
            {
                if (range.IsFloatingTable || IsCoverAreaTable(range)) continue;
                TableFormat fmt = range.EnsureFormat();
                if (fmt == null) continue;
                int paragraphIndex = ParagraphIndexOfTable(range);
                List<string> problems = new List<string>();
                // Sizes within 0.3 pt of 9 pass, so 9.25 is accepted and 10.5 is reported. A size
                // of zero or less or an empty font name skips that check. Font names pass if they
                // merely contain "宋体".
                if (fmt.HeaderFontSize > 0 && Math.Abs(fmt.HeaderFontSize - 9f) > 0.3f)
                    problems.Add("表头文字为 " + SizeText(fmt.HeaderFontSize) + "，应为小五号（9 磅）");
                if (fmt.HeaderFontName.Length > 0 && fmt.HeaderFontName.IndexOf("宋体", StringComparison.Ordinal) < 0)
                    problems.Add("表头文字为“" + fmt.HeaderFontName + "”，应为宋体");
                if (fmt.BodyFontSize > 0 && Math.Abs(fmt.BodyFontSize - 9f) > 0.3f)
                    problems.Add("表内文字为 " + SizeText(fmt.BodyFontSize) + "，应为小五号（9 磅）");
                if (fmt.BodyFontName.Length > 0 && fmt.BodyFontName.IndexOf("宋体", StringComparison.Ordinal) < 0)
                    problems.Add("表内文字为“" + fmt.BodyFontName + "”，应为宋体");
                if (problems.Count == 0) continue;
                Add(rule, paragraphIndex, "第 " + range.Index + " 张表",
                    "表内文字不符合 GB/T 1.1 附录F：" + string.Join("；", problems.ToArray()) + "。可点「修正表格」按标准规范表内文字。",
                    new string[] { "点「修正表格」规范表内文字", "保留现状" });
            }
        }

        /// <summary>
        /// Merged cells are skipped, and only text that is exactly empty counts as blank, so null
        /// or whitespace-only cells are not reported. Positions are shown 1-based.
        /// </summary>
        private void CheckTableBlankCell(RuleDefinition rule)
        {
            foreach (TableRange range in _doc.TableRanges)
            {
                if (range.IsFloatingTable || IsCoverAreaTable(range)) continue;
                TableCells cells = range.EnsureCells();
                if (cells == null || cells.Texts == null) continue;
                List<string> blanks = new List<string>();
                for (int row = 0; row < cells.Rows; row++)
                {
                    for (int col = 0; col < cells.Columns; col++)
                    {
                        if (cells.Merged[row, col]) continue;
                        string t = cells.Texts[row, col];
                        if (t != null && t.Length == 0)
                            blanks.Add("第 " + (row + 1) + " 行第 " + (col + 1) + " 列");
                    }
                }
                // The anchoring paragraph is looked up only for tables that actually have blanks.
                if (blanks.Count == 0) continue;
                int paragraphIndex = ParagraphIndexOfTable(range);
                Issue f = Add(rule, paragraphIndex, "第 " + range.Index + " 张表有 " + blanks.Count + " 个空白单元格",
                    "把空白单元格填上一字线“—”：" + string.Join("、", blanks.ToArray()),
                    new string[] { "我知道了", "保留现状" });
                // The rule message receives the blank-cell count as its argument.
                f.Message = Format(rule.Message, blanks.Count.ToString());
            }
        }

        /// <summary>表内整格只写了省略词（table_repeat_words 里列出的词）——
        /// 这里只报出表格与命中的词，是否要改成通栏表示（合并单元格）由作者自己看。</summary>
        private void CheckTableSameContent(RuleDefinition rule)
        {
            // If no repeat words are configured, the whole check is skipped.
            List<string> words = _rules.List("table_repeat_words");
            if (words.Count == 0) return;
            foreach (TableRange range in _doc.TableRanges)
            {
                if (range.IsFloatingTable || IsCoverAreaTable(range)) continue;
                TableCells cells = range.EnsureCells();
                if (cells == null || cells.Texts == null) continue;
                List<string> hits = new List<string>();
                string sample = string.Empty;
                for (int row = 0; row < cells.Rows; row++)
                {
                    for (int col = 0; col < cells.Columns; col++)
                    {
                        string text = cells.Texts[row, col];
                        if (string.IsNullOrEmpty(text)) continue;
                        foreach (string word in words)
                        {
                            // The whole cell text must equal a word exactly (ordinal); a word
                            // inside longer text does not match. The break lists each cell only
                            // once.
                            if (!string.Equals(text, word, StringComparison.Ordinal)) continue;
                            // The first matched word in the table is kept as the sample for the
                            // rule message.
                            if (sample.Length == 0) sample = word;
                            hits.Add("第 " + (row + 1) + " 行第 " + (col + 1) + " 列“" + text + "”");
                            break;
                        }
                    }
                }
                if (hits.Count == 0) continue;
                int paragraphIndex = ParagraphIndexOfTable(range);
                Issue f = Add(rule, paragraphIndex,
                    "第 " + range.Index + " 张表使用了省略表述：" + string.Join("、", hits.ToArray()),
                    "改为通栏表示（合并单元格）或写上具体数字/文字");
                f.Message = Format(rule.Message, sample);
            }
        }

        /// <summary>
        /// Returns the Number (not the list position) of the first paragraph whose start lies in
        /// [Start, End), scanning the paragraph list in order.
        /// </summary>
        private int ParagraphIndexOfTable(TableRange table)
        {
            for (int i = 0; i < _doc.Paragraphs.Count; i++)
                if (_doc.Paragraphs[i].RangeStart >= table.Start && _doc.Paragraphs[i].RangeStart < table.End)
                    return _doc.Paragraphs[i].Number;
            // A table with no paragraph inside its range falls back to 1.
            return 1;
        }

        // ------------------------------------------ 封面区表格 ------------------------------------------

        /// <summary>第一个目录标题、前言/引言标题、标准名称或章标题段的位置（只算一次）；
        /// 在它之前的表格算封面区表格，不查。没找到时为 0。</summary>
        private int FirstContentParagraphIndex()
        {
            // -2 marks "not yet computed"; any other value is the cached result.
            if (_firstContentIndex != -2) return _firstContentIndex;
            // Zero is stored before searching, so a document without a content heading caches 0
            // and the scan is not repeated.
            _firstContentIndex = 0;
            foreach (int index in AllIndexes())
            {
                string style = _doc.Paragraphs[index].StyleName ?? string.Empty;
                // Style names must match one of these five exactly; the first match in AllIndexes
                // order wins.
                if (style == "GBalritro_目录标题" || style == "GBalritro_前言、引言标题" || style == "GBalritro_引言标题" || style == "GBalritro_正文标准名称" || style == "GBalritro_章标题")
                {
                    _firstContentIndex = index;
                    break;
                }
            }
            return _firstContentIndex;
        }

        private bool IsCoverAreaTable(TableRange table)
        {
            int first = FirstContentParagraphIndex();
            // With no content heading found (0), there is no cover area and every table is
            // checked.
            if (first <= 0) return false;
            int owner = ParagraphIndexOfTable(table);
            // A table counts as a cover table only if its paragraph lies strictly before the first
            // content heading.
            return owner > 0 && owner < first;
        }

        private static string WidthText(int width)
        {
            // WdLineWidth 枚举值 = 磅值 × 8（24 = 3 磅、36 = 4.5 磅、48 = 6 磅），按 1/8 磅读回来
            double pt = width / 8.0;
            // Whole points print without decimals: 8 gives "1 磅". Others keep up to two decimals:
            // 4 gives "0.5 磅" and 6 gives "0.75 磅".
            if (Math.Abs(pt - Math.Round(pt)) < 0.01)
                return Math.Round(pt).ToString("0") + " 磅";
            return pt.ToString("0.##") + " 磅";
        }

        private static string SizeText(float size)
        {
            // Up to two decimals are kept, so 10.5 prints as "10.5 磅" and 9 as "9 磅".
            return size.ToString("0.##") + " 磅";
        }
    }
}
