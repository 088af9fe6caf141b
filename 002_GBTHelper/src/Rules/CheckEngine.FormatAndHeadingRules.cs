/*
 * Checks a captured Word document against formatting and structure rules: header and footer
 * furniture, page setup, cover-section remnants, heading hierarchy and chapter numbering, required
 * section order, foreword adoption wording, list leads and punctuation, the abbreviation chapter,
 * fixed chapter intros, cited standards and body-style use. Each Check method takes a
 * RuleDefinition, reads the shared `_doc` snapshot and the precomputed ranges (`_foreword`,
 * `_abbrevChapter`, `_normativeChapter`, `_termsChapter`, `_scopeChapter`, `_bibliographyStart`),
 * and reports through `Add`. Most checks then set the returned issue's Message from
 * `rule.Message`, either through `Format` or by replacing named placeholders. Helpers such as
 * `AbbrevEntries`, `IsFixedIntro` and `CanonicalRefCode` are shared by several checks, so a change
 * to them alters more than one rule.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using GBTHelper.Core;
using static GBTHelper.Core.WordBridge;

namespace GBTHelper.Rules
{
    internal sealed partial class CheckEngine
    {
        /// <summary>
        /// Maps an alignment keyword to a short Chinese label, ignoring case. A null input is read
        /// as empty only for the switch. The default branch returns the argument unchanged, so
        /// "right" comes back as "right" and null comes back as null.
        /// </summary>
        private static string AlignmentLabel(string alignment)
        {
            switch ((alignment ?? string.Empty).ToLowerInvariant())
            {
                case "center": return "居中";
                case "justify": return "两端";
                case "distribute": return "分散";
                case "left": return "左";
                default: return alignment;
            }
        }

        // ======================= header and footer ==================

        private void CheckHeaderBold(RuleDefinition rule)
        {
            // Without captured header/footer data there is nothing to inspect, so the check
            // reports nothing rather than treating missing data as a fault.
            if (!_doc.FurnitureCaptured) return;
            // Yields one issue per body header that is both bold and non-empty. Index -1 is passed
            // instead of a paragraph position because header text is not one of `_doc.Paragraphs`.
            foreach (var h in BodyFurniture(header: true))
            {
                if (h.Bold && !string.IsNullOrEmpty(h.Text))
                    Add(rule, -1, h.Text, "取消页眉文字的加粗（五号黑体，不加粗）")
                        .Message = Format(rule.Message, "页眉文字带粗体");
            }
        }

        /// <summary>
        /// Flags empty paragraphs between an annex title and its first clause.
        /// </summary>
        private void CheckAnnexBlankLine(RuleDefinition rule)
        {
            var ps = _doc.Paragraphs;
            for (int i = 0; i < ps.Count; i++)
            {
                // Only paragraphs whose style name equals the annex style exactly (ordinal
                // comparison) start a scan.
                if (!string.Equals(ps[i].StyleName, "GBalritro_附录标识", StringComparison.Ordinal)) continue;

                // Skip the （规范性）/（资料性） line that follows the title.
                int after = i + 1;
                // Skips any number of lines that open with the normative or informative marker, in
                // full-width or half-width brackets, after trimming. Null text is read as empty.
                while (after < ps.Count &&
                       ((ps[after].Text ?? string.Empty).Trim().StartsWith("（规范性）", StringComparison.Ordinal) ||
                        (ps[after].Text ?? string.Empty).Trim().StartsWith("（资料性）", StringComparison.Ordinal) ||
                        (ps[after].Text ?? string.Empty).Trim().StartsWith("(规范性)", StringComparison.Ordinal) ||
                        (ps[after].Text ?? string.Empty).Trim().StartsWith("(资料性)", StringComparison.Ordinal)))
                    after++;

                int empties = 0;
                // Counts the run of empty paragraphs that follows. Example: title, （规范性）, empty,
                // empty, then clause 1 gives empties = 2, and the issue is anchored at the title.
                // Empty lines placed before the marker line are counted as well, because the
                // marker loop stops at the first line that does not match.
                while (after < ps.Count && ps[after].IsEmpty) { empties++; after++; }
                if (empties > 0)
                    Add(rule, i, ps[i].Text, "删掉附录标识与首个条款之间的空段落（" + empties + " 个）")
                        .Message = Format(rule.Message, empties + " 个空段落");
            }
        }

        private void CheckHeaderFormat(RuleDefinition rule)
        {
            if (!_doc.FurnitureCaptured) return;
            foreach (var h in BodyFurniture(header: true))
            {
                if (string.IsNullOrEmpty(h.Text)) continue;
                var problems = new List<string>();
                // A size of 0 or less is not checked. Otherwise the tolerance is 0.3 pt around
                // 10.5: 10.7 passes, while 12 (off by 1.5) is flagged.
                if (h.FontSize > 0 && Math.Abs(h.FontSize - 10.5f) > 0.3f)
                    problems.Add(string.Format("书眉字号为 {0:0.#} 磅，应为五号（10.5 磅）", h.FontSize));
                if (!IsHeiti(h.FontName))
                    problems.Add("书眉字体为“" + h.FontName + "”，应为黑体");
                // All problems for one header are joined with full-width semicolons into a single
                // issue.
                if (problems.Count > 0)
                    Add(rule, -1, h.Text, "书眉文字改为五号黑体，单数页靠右、双数页靠左")
                        .Message = Format(rule.Message, string.Join("；", problems.ToArray()));
            }
        }

        private void CheckPageNumberFormat(RuleDefinition rule)
        {
            if (!_doc.FurnitureCaptured) return;
            var footers = BodyFurniture(header: false);
            // When no body section has a footer, one issue is raised at index 1, but only if the
            // document has no footer text anywhere. If footer text exists outside the body,
            // nothing is reported.
            if (footers.Count == 0)
            {
                if (_doc.FooterTexts.Count == 0)
                    Add(rule, 1, "正文各节都没有页脚", "在正文页脚插入页码，并使用小五号宋体");
                return;
            }
            foreach (var f in footers)
            {
                // A footer with neither a page field nor text is reported as empty, and its font
                // checks are skipped.
                if (!f.HasPageField && string.IsNullOrEmpty(f.Text))
                {
                    Add(rule, -1, "第 " + f.SectionIndex + " 节页脚为空", "在正文页脚插入页码；单数页右下角、双数页左下角，小五号宋体");
                    continue;
                }
                var problems = new List<string>();
                // Same tolerance scheme as the header: 9 pt ± 0.3, and sizes of 0 or less are not
                // checked.
                if (f.FontSize > 0 && Math.Abs(f.FontSize - 9f) > 0.3f)
                    problems.Add(string.Format("页码字号为 {0:0.#} 磅，应为小五号（9 磅）", f.FontSize));
                if (!IsSongti(f.FontName))
                    problems.Add("页码字体为“" + f.FontName + "”，应为宋体");
                if (problems.Count > 0)
                    Add(rule, -1, f.Text, "页码改为小五号宋体；单数页靠右、双数页靠左，距边缘 24 mm、距下边缘 20 mm")
                        .Message = Format(rule.Message, string.Join("；", problems.ToArray()));
            }
        }

        private void CheckPageMargins(RuleDefinition rule)
        {
            if (!_doc.FurnitureCaptured || _doc.PageSetups.Count == 0) return;
            foreach (var ps in _doc.PageSetups)
            {
                // Cover sections are left to CheckCoverHeaderRemnant and get no page-setup checks
                // here.
                if (ps.Cover) continue;
                var problems = new List<string>();
                // A4 is accepted in either orientation within 1 mm per side. 210.5 × 297.3 passes;
                // 216 × 279 fails both tests.
                bool a4 = Math.Abs(ps.PageWidth - 210f) <= 1f && Math.Abs(ps.PageHeight - 297f) <= 1f;
                bool a4Landscape = Math.Abs(ps.PageWidth - 297f) <= 1f && Math.Abs(ps.PageHeight - 210f) <= 1f;
                if (!a4 && !a4Landscape)
                    problems.Add(string.Format("纸张为 {0:0.#} mm × {1:0.#} mm，应为 A4（210 mm × 297 mm）", ps.PageWidth, ps.PageHeight));
                // Landscape sections are checked only for paper size. The margin checks below
                // assume portrait layout, so they are skipped.
                if (ps.Landscape)
                {
                    if (problems.Count > 0)
                        Add(rule, -1, "第 " + ps.SectionIndex + " 节（横向页）", "横向页也应为 A4；其余版心参数请人工核对")
                            .Message = Format(rule.Message, string.Join("；", problems.ToArray()));
                    continue;
                }
                // The top margin allows ±1.2 mm around 32.8. 30 mm is off by 2.8 and is flagged;
                // 33.5 mm passes.
                if (Math.Abs(ps.Top - 32.8f) > 1.2f)
                    problems.Add(string.Format("上边距 {0:0.#} mm，应为 32.8 mm（标准编号文字顶距页顶 25 mm + 编号底至正文首行 5 mm）", ps.Top));
                if (Math.Abs(ps.Bottom - 20f) > 1f)
                    problems.Add(string.Format("下边距 {0:0.#} mm，应为 20 mm", ps.Bottom));
                if (Math.Abs(ps.Footer - 20f) > 1f)
                    problems.Add(string.Format("页脚距 {0:0.#} mm，页码距下边缘应为 20 mm", ps.Footer));
                // With mirrored margins, Left is read as the inside edge and Right as the outside
                // edge, and the gutter is also checked. Without mirroring the gutter is not
                // checked at all.
                if (ps.MirrorMargins)
                {
                    if (Math.Abs(ps.Left - 25f) > 1f || Math.Abs(ps.Right - 20f) > 1f || Math.Abs(ps.Gutter - 5f) > 1f)
                        problems.Add(string.Format("对称页边距为内（订口）{0:0.#}/外 {1:0.#}/装订线 {2:0.#} mm，应内 25/外 20/装订线 5 mm（单数页版心左缘 25、右缘 20；双数页反之）",
                            ps.Left, ps.Right, ps.Gutter));
                }
                else if (Math.Abs(ps.Left - 25f) > 1f || Math.Abs(ps.Right - 20f) > 1f)
                    problems.Add(string.Format("版心边距为左 {0:0.#}/右 {1:0.#} mm，单数页应为左 25、右 20 mm", ps.Left, ps.Right));
                // Each section yields at most one issue, listing every deviation found for it.
                if (problems.Count > 0)
                    Add(rule, -1, "第 " + ps.SectionIndex + " 节", "页面设置改为 A4；上 32.8 mm（编号顶 25 mm + 编号底至正文 5 mm）、下 20 mm、页脚 20 mm；单数页左 25/右 20、双数页左 20/右 25 mm")
                        .Message = Format(rule.Message, string.Join("；", problems.ToArray()));
            }
        }

        private void CheckCoverHeaderRemnant(RuleDefinition rule)
        {
            // Needs at least two sections, so that section 1 can be a separate cover. It also
            // needs some cover header or footer text to report.
            if (!_doc.FurnitureCaptured || _doc.SectionCount < 2) return;
            if (_doc.CoverHeaderTexts.Count == 0 && _doc.CoverFooterTexts.Count == 0) return;
            var parts = new List<string>();
            foreach (var t in _doc.CoverHeaderTexts) parts.Add("页眉：" + t);
            foreach (var t in _doc.CoverFooterTexts) parts.Add("页脚：" + t);
            // Header entries come first, then footer entries, joined by a separator and shortened
            // by Summarize. A single issue is raised at index 0.
            string detail = Summarize(string.Join(" ｜ ", parts.ToArray()));
            Add(rule, 0, detail, "清空第 1 节（封面）的页眉与页脚；书眉、页码都从目次页开始排")
                .Message = Format(rule.Message, detail);
        }

        // ======================= manuscript structure ================

        /// <summary>
        /// Joins the text of the non-empty paragraphs among the first <paramref name="count"/> ones.
        /// </summary>
        private string FirstTexts(int count)
        {
            var sb = new System.Text.StringBuilder();
            // Clamps the count to the paragraph total, so asking for more paragraphs than exist is
            // harmless. A count of 0 or less passes an empty string to Summarize.
            int limit = Math.Min(_doc.Paragraphs.Count, count);
            for (int i = 0; i < limit; i++)
            {
                if (_doc.Paragraphs[i].IsEmpty) continue;
                if (sb.Length > 0) sb.Append(" / ");
                sb.Append(_doc.Paragraphs[i].Text);
            }
            return Summarize(sb.ToString());
        }

        private void CheckHangingParagraph(RuleDefinition rule)
        {
            var headings = HeadingIndexes();
            for (int h = 0; h < headings.Count; h++)
            {
                int idx = headings[h];
                int level = DocSnapshot.EffectiveHeadingLevel(_doc.Paragraphs[idx]);
                // Only heading levels 1–5 are examined; a level-6 heading has no deeper level here
                // to compare against.
                if (level < 1 || level >= 6) continue;

                bool hasChild = false;
                bool hasBullet = false;
                bool bulletIsBoilerplate = true;
                // Scans until the next heading at the same or a higher level. Text counts as
                // "hanging" only if it appears before the first direct child heading. Everything
                // after that child belongs to the child and is ignored.
                for (int i = idx + 1; i < _doc.Paragraphs.Count; i++)
                {
                    int l = DocSnapshot.EffectiveHeadingLevel(_doc.Paragraphs[i]);
                    if (l >= 1 && l <= level) break;
                    if (l == level + 1) { hasChild = true; continue; }
                    if (hasChild) continue;
                    // Any level of 0 or more (including deeper headings such as level+2) is
                    // skipped here. Only paragraphs with a negative level, meaning non-headings,
                    // count as body text.
                    if (_doc.Paragraphs[i].IsEmpty || l >= 0 || IsCaptionOrFront(_doc.Paragraphs[i])) continue;

                    hasBullet = true;
                    // The boilerplate exemption holds only if every counted body paragraph
                    // contains the fixed terms phrase.
                    if (_doc.Paragraphs[i].Text.IndexOf("下列术语和定义适用于本文件", StringComparison.Ordinal) < 0)
                        bulletIsBoilerplate = false;
                }

                if (hasChild && hasBullet)
                {
                    // A terms clause whose only content is the fixed "下列术语和定义适用于本文件" boilerplate legitimately
                    // combines free text with sub-clause headings; nothing is wrong with it, so do not flag it.
                    if (bulletIsBoilerplate && _doc.Paragraphs[idx].Text.IndexOf("术语和定义", StringComparison.Ordinal) >= 0) continue;
                    // The issue is anchored at the parent heading, not at the stray body
                    // paragraph.
                    Add(rule, idx, _doc.Paragraphs[idx].Text, "把该正文段并入某个子条款，或调整为有编号的条款正文");
                }
            }
        }

        private void CheckRedundantHeading(RuleDefinition rule)
        {
            var headings = HeadingIndexes();
            for (int h = 0; h < headings.Count; h++)
            {
                int idx = headings[h];
                int level = DocSnapshot.EffectiveHeadingLevel(_doc.Paragraphs[idx]);
                if (level < 1 || level >= 6) continue;
                var children = new List<int>();
                // Collects only direct children (level+1) until a heading at the same or a higher
                // level. Deeper headings are not counted.
                for (int i = idx + 1; i < _doc.Paragraphs.Count; i++)
                {
                    int l = DocSnapshot.EffectiveHeadingLevel(_doc.Paragraphs[i]);
                    if (l >= 1 && l <= level) break;
                    if (l == level + 1) children.Add(i);
                }
                // Exactly one subheading directly under this heading: the structure is redundant.
                if (children.Count == 1)
                {
                    var childParagraph = _doc.Paragraphs[children[0]];
                    // Example: clause 5 whose only direct child is 5.1 (even if 5.1 has 5.1.1 and
                    // 5.1.2) is flagged, and the issue points at 5.1.
                    Add(rule, children[0], childParagraph.Text, "取消该唯一子标题，直接并回父条款下");
                }
            }
        }

        private void CheckHeadingSkipLevel(RuleDefinition rule)
        {
            var headings = HeadingIndexes();
            // Starting at -1 means the first heading is never flagged. Headings with level below 1
            // are skipped without resetting prevLevel.
            int prevLevel = -1;
            for (int h = 0; h < headings.Count; h++)
            {
                int idx = headings[h];
                int level = DocSnapshot.EffectiveHeadingLevel(_doc.Paragraphs[idx]);
                if (level < 1) continue;
                // Only downward jumps of more than one level count. Going from level 1 to level 3
                // is reported with {from} = 1 and {to} = 3, while any move upward is fine.
                // prevLevel then becomes 3, so a level-4 heading after it passes.
                if (prevLevel > 0 && level > prevLevel + 1)
                    Add(rule, idx, _doc.Paragraphs[idx].Text, "补足中间层次，或把该标题提升到相邻层次")
                        .Message = rule.Message.Replace("{from}", "第 " + prevLevel + " 级").Replace("{to}", "第 " + level + " 级");
                prevLevel = level;
            }
        }

        /// <summary>
        /// Reads the chapter number a heading's displayed text carries. The number can sit at the start of the
        /// text or only after a "第…章" prefix; a chapter title with no number returns -1.
        /// </summary>
        private static int ChapterNumberOfText(string text)
        {
            if (string.IsNullOrEmpty(text)) return -1;
            // Matches either "第N章" or a leading number, optionally followed by ".digits" groups,
            // and then a space or ideographic space. "3 范围" gives 3, "第4章 术语" gives 4, and "4.2
            // 要求" gives 4. "3范围" with no separator fails this pattern. The number must start with
            // 1–9.
            var chapter = Regex.Match(text, @"^\s*(?:第\s*([1-9]\d*)\s*章|([1-9]\d*)(?:\.\d+)*[\s\u3000])");
            if (chapter.Success)
            {
                int n;
                // TryParse fails on a digit run too long for int, which yields -1.
                if (!int.TryParse(chapter.Groups[1].Success ? chapter.Groups[1].Value : chapter.Groups[2].Value, out n)) return -1;
                return n;
            }
            // A bare number and nothing else (left behind after text was moved out).
            var bare = Regex.Match(text, @"^\s*第?\s*([1-9]\d*)\s*章?\s*$");
            if (bare.Success)
            {
                int n2;
                if (!int.TryParse(bare.Groups[1].Value, out n2)) return -1;
                return n2;
            }
            return -1;
        }

        private void CheckChapterNumber(RuleDefinition rule)
        {
            var headings = new List<int>();
            var numbers = new List<int>();
            for (int i = 0; i < _doc.Paragraphs.Count; i++)
            {
                var p = _doc.Paragraphs[i];
                if (DocSnapshot.EffectiveHeadingLevel(p) != 1) continue;
                // Uses the list-number string when one is present, otherwise the visible text.
                // Chapter headings without a readable number are left out, so they neither count
                // nor break the sequence.
                int n = ChapterNumberOfText(p.ListNumber.Length > 0 ? p.ListNumber : p.Text);
                if (n <= 0) continue;
                headings.Add(p.Number);
                numbers.Add(n);
            }
            int expected = 1;
            for (int i = 0; i < numbers.Count; i++)
            {
                // Example: the numbers 1, 2, 4, 5 flag only the 4 (expected 3). Expected is then
                // reset to 4 and incremented, so 5 matches. With 1, 3, 3, both 3s are flagged: the
                // second one is compared against 4.
                if (numbers[i] != expected)
                {
                    // headings keep p.Number, the 1-based paragraph position; Add takes the
                    // 0-based index, Number - 1.
                    Add(rule, headings[i] - 1, _doc.Paragraphs[headings[i] - 1].Text, "把本章编号改为 " + expected + "，并同步调整后续各章编号与正文交叉引用")
                        .Message = rule.Message.Replace("{expected}", expected.ToString()).Replace("{found}", numbers[i].ToString());
                    expected = numbers[i];  // stop cascading: the later chapters are wrong as a consequence of this one
                }
                expected++;
            }
        }

        private void CheckReservedOrder(RuleDefinition rule)
        {
            // The configured list gives titles in their required order. Each title is located at
            // its first level-1 heading; titles that are absent are ignored.
            var order = _rules.List("required_sections");
            int lastIdx = -1;
            string lastTitle = string.Empty;
            foreach (var title in order)
            {
                int found = _doc.IndexOfFirst(p =>
                    DocSnapshot.EffectiveHeadingLevel(p) == 1 && DocSnapshot.HeadingTextEquals(p, title));
                if (found < 0) continue;
                // A title found before the previously found one is reported with that previous
                // title as {prev}. Example: order A, B, C with B at paragraph 10 and C at
                // paragraph 5 flags C.
                if (lastIdx >= 0 && found < lastIdx)
                    Add(rule, found, title, "调整要素顺序")
                        .Message = rule.Message.Replace("{word}", title).Replace("{prev}", lastTitle);
                // The position is updated even when a title was flagged, so the next title is
                // compared against the one just found.
                lastIdx = found;
                lastTitle = title;
            }
        }

        private void CheckAdoptionConflict(RuleDefinition rule)
        {
            if (!_foreword.Found) return;
            var text = RangeText(_foreword);
            // Raises one issue at the foreword start when both adoption phrases appear anywhere in
            // the foreword.
            if (text.Contains("等同采用") && text.Contains("修改采用"))
                Add(rule, _foreword.Start, Summarize(text), "统一采标方式表述");
        }

        private void CheckModDifferences(RuleDefinition rule)
        {
            if (!_foreword.Found) return;
            var text = RangeText(_foreword);
            // Runs only for a plain modified-adoption statement. A foreword that also says
            // identical adoption is left to CheckAdoptionConflict.
            if (!text.Contains("修改采用") || text.Contains("等同采用")) return;

            bool hasTech = text.Contains("技术差异") || text.Contains("技术性差异");
            bool hasStruct = text.Contains("结构调整") || text.Contains("结构编号");
            if (!hasTech || !hasStruct)
            {
                var missing = new System.Text.StringBuilder();
                if (!hasTech) missing.Append("未说明技术差异");
                // Lists whichever statements are missing, joined with a full-width semicolon, and
                // appends them to the message in full-width parentheses.
                if (!hasStruct) { if (missing.Length > 0) missing.Append("；"); missing.Append("未说明结构调整"); }
                Add(rule, _foreword.Start, Summarize(text), "在前言中补充技术差异与结构调整说明，并设置相应附录")
                    .Message = rule.Message + "（" + missing + "）";
            }
        }

        private void CheckListLead(RuleDefinition rule)
        {
            foreach (var blk in ListRanges())
            {
                // The lead sentence is the nearest non-empty paragraph before the list. A list
                // with no such paragraph is skipped.
                var lead = _doc.PreviousNonEmpty(blk.Start);
                if (lead == null) continue;
                // Only a full-width colon or a full-width period is accepted as the lead's ending.
                if (lead.Text.EndsWith("：", StringComparison.Ordinal) || lead.Text.EndsWith("。", StringComparison.Ordinal)) continue;
                var issue = Add(rule, blk.Start, lead.Text, "在引导语末尾加冒号或句号，明确列项形式",
                    new[] { "引导语以冒号结尾", "引导语以句号结尾", "改为并段表述" },
                    new ListPayload { StartIndex = blk.Start, EndIndex = blk.End,
                        PrevNumber = lead.Number, StartNumber = _doc.Paragraphs[blk.Start].Number, EndNumber = _doc.Paragraphs[blk.End].Number });
                // The issue's index stays at the list start, but its paragraph number and excerpt
                // are redirected to the lead sentence. The payload carries both the indexes and
                // the 1-based paragraph numbers of the block.
                issue.ParagraphNumber = lead.Number;
                issue.Excerpt = lead.Text;
            }
        }

        private void CheckListPunctuation(RuleDefinition rule)
        {
            foreach (var blk in ListRanges())
            {
                var lead = _doc.PreviousNonEmpty(blk.Start);
                // Middle items end with a period if the lead ends with a period, and with a
                // semicolon otherwise. The last item always ends with a period. Example: the lead
                // "…如下：" expects items ending "；", "；", "。".
                string mid = lead != null && lead.Text.EndsWith("。", StringComparison.Ordinal) ? "。" : "；";
                for (int i = blk.Start; i <= blk.End; i++)
                {
                    var p = _doc.Paragraphs[i];
                    // Empty paragraphs are skipped. If the block's last paragraph is empty, no
                    // item is checked for the closing period.
                    if (p.IsEmpty) continue;
                    string expected = (i == blk.End) ? "。" : mid;
                    if (!p.Text.EndsWith(expected, StringComparison.Ordinal))
                        Add(rule, i, p.Text, "按当前列项上下文统一结尾标点", new[] { "统一为 " + expected, "保留原文", "我另行指定" },
                            new PunctPayload { Expected = expected })
                            .Message = Format(rule.Message, expected);
                }
            }
        }

        private void CheckListLeadPunct(RuleDefinition rule)
        {
            var seen = new HashSet<int>();
            foreach (var blk in ListRanges())
            {
                var lead = _doc.PreviousNonEmpty(blk.Start);
                // Looks for a lead ending in a half-width colon.
                if (lead == null || lead.IsEmpty || !lead.Text.EndsWith(":", StringComparison.Ordinal)) continue;
                int idx = IndexOf(lead);
                // The seen set stops two list blocks that share one lead sentence from reporting
                // it twice.
                if (idx < 0 || !seen.Add(idx)) continue;
                Add(rule, idx, lead.Text, "改为全角冒号“：”", null, new HalfwidthPayload { Text = lead.Text })
                    .Message = Format(rule.Message, ":");
            }
        }

        private void CheckAbbrevOrder(RuleDefinition rule)
        {
            var entries = AbbrevEntries();
            // Order needs at least two entries to be meaningful.
            if (entries.Count < 2) return;
            var codes = new List<string>();
            foreach (var p in entries) codes.Add(AbbrevCode(p.Text));
            var sorted = new List<string>(codes);
            sorted.Sort(StringComparer.OrdinalIgnoreCase);
            // Codes are compared with the same case-insensitive ordinal rule used to sort them.
            // Example: UV, ABS sorts to ABS, UV, so the order is flagged. A single issue at the
            // first entry lists every code.
            if (AreSameOrder(codes, sorted)) return;
            Add(rule, IndexOf(entries[0]), string.Join(" / ", codes.ToArray()), "按字母顺序重排缩略语条目", null,
                new AbbrevPayload { Indexes = IndexesOf(entries) })
                    .Message = Format(rule.Message, string.Join(" / ", codes.ToArray()));
        }

        private void CheckAbbrevUnused(RuleDefinition rule)
        {
            var entries = AbbrevEntries();
            if (entries.Count == 0) return;
            string body = TextOutsideAbbrevChapter();
            foreach (var p in entries)
            {
                string code = AbbrevCode(p.Text);
                // Entries without a code are skipped. This also keeps CountWord from receiving an
                // empty word, which would never advance its position.
                if (code.Length == 0) continue;
                // Counting is a case-insensitive substring search, so "AC" is also counted inside
                // "ACCESS".
                if (CountWord(body, code) > 0) continue;
                Add(rule, IndexOf(p), p.Text, "在正文中补用该缩略语，或从缩略语章节删除该条目",
                    new[] { "在正文补用", "从缩略语章节删除", "保留不改" },
                    new AbbrevUsePayload { Code = code })
                    .Message = Format(rule.Message, code);
            }
        }

        private List<DocParagraph> AbbrevEntries()
        {
            var list = new List<DocParagraph>();
            if (!_abbrevChapter.Found) return list;
            // Scans strictly between the chapter title and the chapter end. It skips empty lines
            // and allowed intro lines, and keeps only paragraphs that start with a Latin word.
            for (int i = _abbrevChapter.Start + 1; i < _abbrevChapter.End; i++)
            {
                var p = _doc.Paragraphs[i];
                if (p.IsEmpty || IsFixedIntro(p.Text, "abbrev_intro_allowed")) continue;
                if (!Core.Patterns.LatinLeadWord.IsMatch(p.Text)) continue;
                list.Add(p);
            }
            return list;
        }

        private static string AbbrevCode(string text)
        {
            var m = Core.Patterns.LatinLead.Match(text);
            // Returns the leading Latin run, or an empty string when nothing matches.
            return m.Success ? m.Value : string.Empty;
        }

        private string TextOutsideAbbrevChapter()
        {
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < _doc.Paragraphs.Count; i++)
            {
                if (InRange(_abbrevChapter, i)) continue;
                // Writes one line per paragraph so that text from adjacent paragraphs cannot join
                // into a false code.
                sb.AppendLine(_doc.Paragraphs[i].Text);
            }
            return sb.ToString();
        }

        private static int CountWord(string text, string word)
        {
            int count = 0, pos = 0;
            while (true)
            {
                int hit = text.IndexOf(word, pos, StringComparison.OrdinalIgnoreCase);
                if (hit < 0) return count;
                count++;
                // Matches do not overlap, because the search resumes after each hit. Counting "AA"
                // in "AAA" gives 1.
                pos = hit + word.Length;
            }
        }

        private static bool AreSameOrder(List<string> a, List<string> b)
        {
            if (a.Count != b.Count) return false;
            for (int i = 0; i < a.Count; i++)
                if (!string.Equals(a[i], b[i], StringComparison.OrdinalIgnoreCase)) return false;
            return true;
        }

        private void CheckNormativeIntro(RuleDefinition rule)
        {
            CheckFixedIntro(rule, _normativeChapter, "normative_intro_allowed",
                new[] { "替换为固定引导语", "本文件没有规范性引用文件", "保留不改" });
        }

        private void CheckTermsIntro(RuleDefinition rule)
        {
            CheckFixedIntro(rule, _termsChapter, "terms_intro_allowed",
                new[] { "替换为推荐引导语", "保留不改" });
        }

        private void CheckAbbrevIntro(RuleDefinition rule)
        {
            // Unlike the normative and terms checks, a missing abbreviation chapter is normal, so
            // this returns early.
            if (!_abbrevChapter.Found) return;
            CheckFixedIntro(rule, _abbrevChapter, "abbrev_intro_allowed",
                new[] { "替换为标准引导语", "保留不改" });
        }

        private void CheckFixedIntro(RuleDefinition rule, SectionRange chapter, string listName, string[] options)
        {
            if (!chapter.Found) return;
            int content = -1;
            // The first paragraph after the title that is neither empty nor a caption or front
            // item is the one checked as the intro. A chapter with no such paragraph produces
            // nothing.
            for (int i = chapter.Start + 1; i < chapter.End; i++)
            {
                var p = _doc.Paragraphs[i];
                if (p.IsEmpty || IsCaptionOrFront(p)) continue;
                content = i;
                break;
            }
            if (content < 0) return;

            var para = _doc.Paragraphs[content];
            if (IsFixedIntro(para.Text, listName)) return;

            // A first paragraph that already cites a standard is an entry, not an intro: the intro is inserted
            // before it instead of replacing it.
            bool mergedWithReal = StandardRefRegex.IsMatch(para.Text);

            // The insert flag is copied onto the issue, so the intro is inserted before the entry
            // instead of replacing it.
            Add(rule, content, para.Text, mergedWithReal ? "在条目之前插入标准固定引导语" : "替换为标准固定引导语", options,
                new IntroPayload
                {
                    ChapterTitle = _doc.Paragraphs[chapter.Start].Text,
                    InsertBefore = mergedWithReal,
                    AllowedList = listName,
                    TargetText = BuildIntroTargetText(listName, chapter, para.Text),
                }).IsInsert = mergedWithReal;
        }

        private string BuildIntroTargetText(string listName, SectionRange chapter, string firstBodyText)
        {
            // Only the abbreviation chapter offers a composite intro; others get no target text.
            if (!string.Equals(listName, "abbrev_intro_allowed", StringComparison.Ordinal))
                return string.Empty;

            var combos = _rules.List(listName);
            if (combos.Count == 0) return string.Empty;

            bool hasRealContent = false;
            for (int i = chapter.Start + 1; i < chapter.End; i++)
            {
                var p = _doc.Paragraphs[i];
                if (p.IsEmpty || IsCaptionOrFront(p)) continue;
                hasRealContent = true;
                break;
            }
            // Chooses among the configured variants. With no content, the second variant is used
            // (or the first if only one exists). When the title mentions symbols and there are at
            // least three variants, the third is used. Otherwise the first is used.
            if (!hasRealContent)
                return combos.Count >= 2 ? combos[1] : combos[0];

            var chapterTitle = _doc.Paragraphs[chapter.Start].Text;
            if (chapterTitle.IndexOf("符号", StringComparison.Ordinal) >= 0 && combos.Count >= 3)
                return combos[2];
            return combos[0];
        }

        private bool IsFixedIntro(string text, string listName)
        {
            var variants = _rules.List(listName);
            foreach (var v in variants)
            {
                // A prefix match is enough, so an allowed variant followed by further text still
                // counts as a fixed intro.
                if (text.StartsWith(v, StringComparison.Ordinal)) return true;
            }

            // A leading standard code is read as the ellipsis the allowed variants use in its place.
            var m = StandardRefRegex.Match(text);
            if (m.Success && m.Index == 0)
            {
                // Replaces the leading standard code with two ellipsis characters. This lets a
                // variant written with "……" in place of a code match text that names a real code.
                string stripped = "…" + "…" + text.Substring(m.Length);
                foreach (var v in variants)
                    if (stripped.StartsWith(v, StringComparison.Ordinal)) return true;
            }

            return false;
        }

        private void CheckReferenceMention(RuleDefinition rule)
        {
            if (!_normativeChapter.Found) return;

            var listed = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Builds the set of listed codes from the normative chapter and from the bibliography
            // through to the document end. Only the first code in each paragraph is used, and
            // codes are canonicalised.
            for (int i = _normativeChapter.Start + 1; i < _normativeChapter.End; i++)
            {
                string code = ExtractRefCode(_doc.Paragraphs[i].Text);
                if (code != null) listed.Add(code);
            }
            int bibEnd = _doc.Paragraphs.Count;
            if (_bibliographyStart >= 0)
            {
                for (int i = _bibliographyStart + 1; i < bibEnd; i++)
                {
                    string code = ExtractRefCode(_doc.Paragraphs[i].Text);
                    if (code != null) listed.Add(code);
                }
            }

            // Body mentions are gathered from after the scope chapter (or, failing that, after the
            // normative chapter) up to the bibliography. Every match in a paragraph counts.
            int bodyStart = _scopeChapter.Found ? _scopeChapter.End : _normativeChapter.End;
            int bodyEnd = _bibliographyStart >= 0 ? _bibliographyStart : _doc.Paragraphs.Count;
            var mentions = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            for (int i = bodyStart; i < bodyEnd; i++)
            {
                foreach (Match m in StandardRefRegex.Matches(_doc.Paragraphs[i].Text))
                {
                    string code = CanonicalRefCode(m.Value);
                    // Keeps only the first paragraph where each canonical code appears, so each
                    // unlisted code yields one issue at its first mention.
                    if (!mentions.ContainsKey(code)) mentions[code] = i;
                }
            }

            foreach (var kv in mentions)
            {
                if (listed.Contains(kv.Key)) continue;
                Add(rule, kv.Value, kv.Key, "把该文件补入规范性引用文件或参考文献",
                    new[] { "补入规范性引用文件", "补入参考文献", "仅保留正文提及", "删除该提及" },
                    new RefPayload { Code = kv.Key })
                    .Message = Format(rule.Message, kv.Key);
            }
        }

        private static string ExtractRefCode(string text)
        {
            if (string.IsNullOrEmpty(text)) return null;
            var m = StandardRefRegex.Match(text);
            return m.Success ? CanonicalRefCode(m.Value) : null;
        }

        private static string CanonicalRefCode(string text)
        {
            // Canonicalises a code: whitespace runs are collapsed, em dashes become hyphens, the
            // full-width "all parts" brackets become half-width, whatever YearSuffix matches is
            // removed, and the result is upper-cased. Example: "gb/t  1.1" becomes "GB/T 1.1", so
            // listings and mentions compare equal.
            string code = Core.Patterns.WhitespaceRun.Replace(text.Trim(), " ");
            code = code.Replace('—', '-').Replace("（所有部分）", "(所有部分)");
            code = Core.Patterns.YearSuffix.Replace(code, string.Empty);
            return code.ToUpperInvariant();
        }

        private void CheckStylesMissing(RuleDefinition rule)
        {
            if (_doc.HasStandardStyles) return;
            // A single issue at index 1 when the standard style library is absent from the
            // document.
            Add(rule, 1, string.Empty, "点「安装样式库」把标准样式写入当前文档", new[] { "立即安装样式库", "暂不安装" });
        }

        private void CheckStyleDefaultBody(RuleDefinition rule)
        {
            var def = Core.GbtSpec.Current;
            string bodyStyle = def.BodyStyle;
            BodyTarget target = ReadBodyTarget(bodyStyle);
            // Without a readable target format for the body style there is nothing to compare
            // against, so nothing is reported.
            if (target == null) return;

            foreach (int i in ClauseScope())
            {
                var p = _doc.Paragraphs[i];
                if (p.IsEmpty || IsCaptionOrFront(p) || DocSnapshot.IsHeading(p)) continue;
                string styleName = p.StyleName ?? string.Empty;
                if (StyleNames.IsStructuralStyle(styleName)) continue;

                // A paragraph already in the body style with no direct formatting is accepted
                // without comparison. Any other paragraph is flagged only if its formatting
                // actually differs from the target.
                if (string.Equals(styleName, bodyStyle, StringComparison.Ordinal) && !p.HasDirectFormat) continue;

                var deviations = CompareBodyFormat(p, target);
                if (deviations.Count == 0) continue;

                Add(rule, i, p.Text, "套用「" + bodyStyle + "」（会同时清掉手工改的格式）", new[] { "套用「" + bodyStyle + "」", "保留不改" },
                    new StylePayload { SuggestedStyle = bodyStyle })
                    .Message = Format(rule.Message, string.Join("；", deviations.ToArray()));
            }
        }
    }
}
