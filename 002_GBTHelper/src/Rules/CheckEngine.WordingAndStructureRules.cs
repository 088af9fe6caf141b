/*
 * Checks a standards document snapshot for wording and structure problems: vague or conditional
 * words, self-references, listed terms and list symbols, modal verbs in the terms, scope and
 * front-matter sections, and missing or forbidden sections. It also checks cover fields, the table
 * of contents, leftover placeholders, page headers, landscape boxes and cover number alignment.
 * Each Check method reads its word lists from _rules by key and walks _doc.Paragraphs, usually
 * inside a section range the engine already holds, such as _scopeChapter, _termsChapter,
 * _foreword, _introduction or _normativeChapter, or from _bibliographyStart on. Findings go
 * through Add, and most set Message by formatting rule.Message with the matched word. The cover
 * checks share CoverScanLimit, which stops their scan at the first table-of-contents, foreword,
 * introduction or heading paragraph.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using GBTHelper.Core;
using static GBTHelper.Core.WordBridge;

namespace GBTHelper.Rules
{
    internal sealed partial class CheckEngine
    {
        // ====== 辅助判定 ======

        private static bool IsExternalConstraint(string text, List<string> markers)
        {
            // With no text or no markers there is no match. Empty markers are skipped because
            // IndexOf with an empty string returns 0 and would match any text. Any marker found
            // anywhere in the text, compared ordinally, is enough.
            if (string.IsNullOrEmpty(text) || markers == null || markers.Count == 0) return false;
            foreach (string marker in markers)
            {
                if (!string.IsNullOrEmpty(marker) && text.IndexOf(marker, StringComparison.Ordinal) >= 0) return true;
            }
            return false;
        }

        /// <summary>
        /// True when the modal word at position is the start of a longer allowed combination. For
        /// example, with word "ab" at position 4 and an entry "abc", the result is true only if
        /// text[4..7) equals "abc".
        /// </summary>
        private static bool IsModalEquivalentAllowed(string text, int position, string word, List<string> equivalentAllowed)
        {
            if (equivalentAllowed == null || equivalentAllowed.Count == 0) return false;
            if (position < 0 || position >= text.Length) return false;
            foreach (string combined in equivalentAllowed)
            {
                // Only real extensions of the word are considered: entries that are not longer
                // than the word, or do not start with it, are ignored.
                if (string.IsNullOrEmpty(combined) || combined.Length <= word.Length) continue;
                if (!combined.StartsWith(word, StringComparison.Ordinal)) continue;
                // This bounds check keeps CompareOrdinal from reading past the end of the text
                // when the combination would run off it.
                if (position + combined.Length > text.Length) continue;
                if (string.CompareOrdinal(text, position, combined, 0, combined.Length) == 0) return true;
            }
            return false;
        }

        private static bool IsLexicalModalOccurrence(string text, int offset, string word)
        {
            // Each modal word has its own list of lexical words, and "不可" and "不得" share one list.
            // Any other word returns false.
            switch (word)
            {
                case "可": return StartsWithAny(text, offset, LexicalKeWords);
                case "应": return StartsWithAny(text, offset, LexicalYingWords);
                case "不可":
                case "不得": return StartsWithAny(text, offset, LexicalProhibitionWords);
                default: return false;
            }
        }

        private static bool StartsWithAny(string text, int offset, string[] words)
        {
            foreach (string w in words)
            {
                // Words longer than the text left after offset are skipped, so an offset at or
                // past the end gives false for every non-empty word.
                if (w.Length > text.Length - offset) continue;
                if (string.CompareOrdinal(text, offset, w, 0, w.Length) == 0) return true;
            }
            return false;
        }

        // ====== 文本条规则 ======

        private void CheckLooseWord(RuleDefinition rule)
        {
            // A new list is built so that AddRange changes only this copy, not the list returned
            // by _rules.
            List<string> looseWords = new List<string>(_rules.List("loose_words"));
            List<string> conditional = _rules.List("loose_words_conditional");
            looseWords.AddRange(conditional);
            // Sorting by length, longest first, makes a longer word that contains a shorter one
            // win. Because of the break below, each paragraph yields at most one finding.
            looseWords.Sort((a, b) => b.Length.CompareTo(a.Length));
            HashSet<string> conditionalSet = new HashSet<string>(conditional, StringComparer.Ordinal);

            foreach (int i in ClauseScope())
            {
                if (InReferenceOrTermsChapter(i) || InRange(_abbrevChapter, i)) continue; // 术语定义语境
                DocParagraph paragraph = _doc.Paragraphs[i];
                string text = paragraph.Text;
                foreach (string word in looseWords)
                {
                    int at = text.IndexOf(word, StringComparison.Ordinal);
                    if (at < 0) continue;
                    // A conditional word counts only when its own clause also carries a
                    // requirement modal.
                    if (conditionalSet.Contains(word) && !ClauseHasRequirement(text, at)) continue;
                    Add(rule, i, paragraph.Text, "建议改为可判定的表述", new[] { "改写为具体数值/条件", "删除该限定词", "保留不改" },
                        new LoosePayload { Word = word }).Message = Format(rule.Message, word);
                    break;
                }
            }
        }

        private static bool ClauseHasRequirement(string text, int at)
        {
            // The clause is the span between the nearest break characters (full-width punctuation
            // or line breaks) on each side of at. With "ab，cXd应e。f" and at = 4, the start is 3 and
            // the end is 8, so the clause is "cXd应e". That clause is then passed to ContainsModal
            // for "应" and for "不应".
            if (string.IsNullOrEmpty(text) || at < 0 || at >= text.Length) return false;
            char[] breaks = { '，', '。', '；', '！', '？', '：', '\r', '\n' };
            int start = text.LastIndexOfAny(breaks, at);
            start = start < 0 ? 0 : start + 1;
            int end = text.IndexOfAny(breaks, at);
            if (end < 0) end = text.Length;
            string clause = text.Substring(start, end - start);
            int pos;
            return ContainsModal(clause, "应", out pos) || ContainsModal(clause, "不应", out pos);
        }

        /// <summary>
        /// Paragraphs in the clause scope are checked, plus the foreword and introduction ranges
        /// when those were found; each range is also capped at the paragraph count.
        /// </summary>
        private void CheckSelfReference(RuleDefinition rule)
        {
            List<string> words = _rules.List("self_reference_words");
            if (words.Count == 0) return;
            foreach (int i in ClauseScope()) CheckSelfReferenceAt(rule, i, words);
            foreach (SectionRange section in new[] { _foreword, _introduction })
            {
                if (!section.Found) continue;
                for (int i = section.Start; i < section.End && i < _doc.Paragraphs.Count; i++)
                    CheckSelfReferenceAt(rule, i, words);
            }
        }

        private void CheckSelfReferenceAt(RuleDefinition rule, int index, List<string> words)
        {
            DocParagraph paragraph = _doc.Paragraphs[index];
            // Empty paragraphs and captions or front-matter lines are skipped. Only the first
            // listed word found is reported, and the suggestion is to replace it with "本文件".
            if (paragraph.IsEmpty || IsCaptionOrFront(paragraph)) return;
            foreach (string word in words)
            {
                if (paragraph.Text.IndexOf(word, StringComparison.Ordinal) < 0) continue;
                Add(rule, index, paragraph.Text, "把“" + word + "”改为“本文件”", null, new TermPayload { Word = word, Target = "本文件" })
                    .Message = Format(rule.Message, word);
                return;
            }
        }

        /// <summary>
        /// Unlike most checks here, every listed item found in a paragraph is reported, so one
        /// paragraph can yield several findings. The caller supplies the list key, the options and
        /// the suggestion format.
        /// </summary>
        private void CheckTermList(RuleDefinition rule, string listName, string[] options, string suggestion)
        {
            List<string> items = _rules.List(listName);
            foreach (DocParagraph paragraph in _doc.Paragraphs)
            {
                if (paragraph.IsEmpty || IsCaptionOrFront(paragraph)) continue;
                int index = IndexOf(paragraph);
                if (InRange(_normativeChapter, index)) continue; // 规范性引用文件中标准名称带出版年代很正常
                if (_bibliographyStart >= 0 && index >= _bibliographyStart) continue; // 参考文献条目：强制性标准是客观事实
                foreach (string item in items)
                {
                    if (paragraph.Text.IndexOf(item, StringComparison.Ordinal) < 0) continue;
                    Add(rule, index, paragraph.Text, Format(suggestion, item), options, new TermPayload { Word = item })
                        .Message = Format(rule.Message, item);
                }
            }
        }

        private void CheckListPrefixSymbol(RuleDefinition rule)
        {
            // A paragraph that starts with more than one configured symbol gets one finding per
            // symbol.
            List<string> symbols = _rules.List("list_prefix_symbols");
            foreach (DocParagraph paragraph in _doc.Paragraphs)
            {
                if (paragraph.IsEmpty) continue;
                foreach (string symbol in symbols)
                {
                    if (!paragraph.Text.StartsWith(symbol, StringComparison.Ordinal)) continue;
                    Add(rule, IndexOf(paragraph), paragraph.Text, "删除符号，改用破折号列项或字母/数字编号列项样式", null, new SymbolPayload { Symbol = symbol })
                        .Message = Format(rule.Message, symbol);
                }
            }
        }

        private void CheckTermsForbiddenWord(RuleDefinition rule)
        {
            if (!_termsChapter.Found) return;
            List<string> words = _rules.List("terms_forbidden_words");
            // Scanning starts after the chapter's Start paragraph and stops before End. Fixed
            // intro sentences listed under "terms_intro_allowed" are exempt.
            for (int i = _termsChapter.Start + 1; i < _termsChapter.End; i++)
            {
                DocParagraph paragraph = _doc.Paragraphs[i];
                if (paragraph.IsEmpty || IsCaptionOrFront(paragraph)) continue;
                if (IsFixedIntro(paragraph.Text, "terms_intro_allowed")) continue;
                foreach (string word in words)
                {
                    int pos;
                    // Each forbidden word is reported separately, with the position that
                    // ContainsModal returned, so a paragraph can produce several findings.
                    if (!ContainsModal(paragraph.Text, word, out pos)) continue;
                    Add(rule, i, paragraph.Text, "改写成陈述式定义，去掉要求性助动词", new[] { "改为陈述式定义", "保留不改", "我另行指定" },
                        new TermsPayload { Word = word, Position = pos }).Message = Format(rule.Message, word);
                }
            }
        }

        private void CheckScopeRequirement(RuleDefinition rule)
        {
            if (!_scopeChapter.Found) return;
            List<string> words = _rules.List("scope_requirement_words");
            // Same walk as the terms check, over the scope chapter. Every requirement word found
            // is reported with its position.
            for (int i = _scopeChapter.Start + 1; i < _scopeChapter.End; i++)
            {
                DocParagraph paragraph = _doc.Paragraphs[i];
                if (paragraph.IsEmpty || IsCaptionOrFront(paragraph)) continue;
                foreach (string word in words)
                {
                    int pos;
                    if (!ContainsModal(paragraph.Text, word, out pos)) continue;
                    Add(rule, i, paragraph.Text, "改为“本文件规定了……”“本文件适用于……”的陈述句式",
                        new[] { "改写为陈述句式", "移入正文条款", "保留不改" }, new ScopePayload { Word = word, Position = pos })
                        .Message = Format(rule.Message, word);
                }
            }
        }

        private void CheckScopeTemplate(RuleDefinition rule)
        {
            if (!_scopeChapter.Found) return;
            List<string> templates = _rules.List("scope_allowed_templates");
            bool hasWording = false;
            bool matched = false;
            // It is enough for any one countable paragraph to start with an allowed template; the
            // first match ends both loops.
            for (int i = _scopeChapter.Start + 1; i < _scopeChapter.End; i++)
            {
                DocParagraph paragraph = _doc.Paragraphs[i];
                if (paragraph.IsEmpty || IsCaptionOrFront(paragraph)) continue;
                hasWording = true;
                foreach (string template in templates)
                {
                    if (!paragraph.Text.StartsWith(template, StringComparison.Ordinal)) continue;
                    matched = true;
                    break;
                }
                if (matched) break;
            }
            // Reported once, on the paragraph after Start. If the scope has no countable paragraph
            // at all, nothing is reported.
            if (hasWording && !matched)
                Add(rule, _scopeChapter.Start + 1, FirstScopeText(), "按固定句式改写范围首句", null, null);
        }

        private string FirstScopeText()
        {
            // Gives the first non-empty paragraph text after the scope's Start, or an empty string
            // if there is none.
            for (int i = _scopeChapter.Start + 1; i < _scopeChapter.End; i++)
                if (!_doc.Paragraphs[i].IsEmpty) return _doc.Paragraphs[i].Text;
            return string.Empty;
        }

        private void CheckFrontRequirement(RuleDefinition rule, SectionRange range)
        {
            if (!range.Found) return;
            for (int i = range.Start + 1; i < range.End; i++)
            {
                DocParagraph paragraph = _doc.Paragraphs[i];
                if (paragraph.IsEmpty || IsCaptionOrFront(paragraph)) continue;
                int pos = -1;
                foreach (string word in FrontModalWords)
                {
                    // pos is set back to -1 on each miss, so that after the loop it holds the
                    // position of the first FrontModalWords entry that matched, or -1 if none did.
                    // Each paragraph yields at most one finding.
                    if (!ContainsModal(paragraph.Text, word, out pos)) { pos = -1; continue; }
                    break;
                }
                if (pos < 0) continue;
                Add(rule, i, paragraph.Text, "弱化为资料性说明，或把要求性内容移入正文条款",
                    new[] { "改写为资料性表述", "移入正文条款", "保留不改" }, new FrontPayload { Position = pos });
            }
        }

        private void CheckIntroClauseNumber(RuleDefinition rule)
        {
            if (!_introduction.Found) return;
            Regex clauseHead = Patterns.ClauseHead;
            for (int i = _introduction.Start + 1; i < _introduction.End; i++)
            {
                DocParagraph p = _doc.Paragraphs[i];
                // Any non-empty introduction paragraph that matches Patterns.ClauseHead is
                // flagged, and the suggestion asks for 0.1, 0.2 style numbering.
                if (p.IsEmpty || !clauseHead.IsMatch(p.Text)) continue;
                Add(rule, i, p.Text, "改为 0.1、0.2 形式的分条编号，或不编号", null, null);
            }
        }

        private void CheckForbiddenSection(RuleDefinition rule)
        {
            List<string> titles = _rules.List("forbidden_section_titles");
            foreach (int index in HeadingIndexes())
            {
                DocParagraph paragraph = _doc.Paragraphs[index];
                foreach (string title in titles)
                {
                    // The title is matched as a substring, so a forbidden title inside a longer
                    // heading still counts. Each title that matches gets its own finding.
                    if (paragraph.Text.IndexOf(title, StringComparison.Ordinal) < 0) continue;
                    Add(rule, index, paragraph.Text, "删除该要素，或改为标准规定的要素名称", null, null)
                        .Message = Format(rule.Message, title);
                }
            }
        }

        private void CheckRequiredSection(RuleDefinition rule)
        {
            foreach (string title in _rules.List("required_sections"))
            {
                // A required section counts as present only as a level-1 heading whose text
                // HeadingTextEquals the title. Missing ones are reported at index 1 with empty
                // text.
                int index = _doc.IndexOfFirst(p => DocSnapshot.EffectiveHeadingLevel(p) == 1 && DocSnapshot.HeadingTextEquals(p, title));
                if (index >= 0) continue;
                Add(rule, 1, string.Empty, "补充该要素（「模板新建」可一键生成含完整要素骨架的文件）",
                    new[] { "在文末补入该要素", "暂不处理" }, new SectionPayload { SectionTitle = title })
                    .Message = Format(rule.Message, title);
            }
        }

        // ====== 封面/目次章 ======

        private bool CoverDetected()
        {
            int count = _doc.Paragraphs.Count;
            // 扫描窗口止于目次页/前言：封面之后的**质量承诺**页常见"本标准由…标准化中心提出"而无 ICS/CCS 号
            int coverLimit = CoverScanLimit(_doc);
            // 封面内容主要是文本框，Range.Text 不返回文本框文字，必须同时查样式名
            for (int i = 0; i < coverLimit; i++)
            {
                // The cover is detected if any paragraph before the scan limit has a cover-related
                // style name. That is the first of three tests; any hit returns true.
                string style = _doc.Paragraphs[i].StyleName ?? string.Empty;
                if (style.Contains("封面") || style.Contains("标准称谓") || style.Contains("文件名称")
                    || style.Contains("文件编号") || style.Contains("发布部门") || style.Contains("标准标志")
                    || style.Contains("发布日期") || style.Contains("实施日期"))
                    return true;
            }
            // The second test looks at the first 8 paragraphs, whatever the cover limit is. It
            // looks for ICS or CCS in any case, or the country name together with "标准".
            int limit = Math.Min(count, 8);
            for (int i = 0; i < limit; i++)
            {
                string text = _doc.Paragraphs[i].Text;
                if (text.Length == 0) continue;
                if (text.IndexOf("ICS", StringComparison.OrdinalIgnoreCase) >= 0 || text.IndexOf("CCS", StringComparison.OrdinalIgnoreCase) >= 0) return true;
                if (text.IndexOf("中华人民共和国", StringComparison.Ordinal) >= 0 && text.IndexOf("标准", StringComparison.Ordinal) >= 0) return true;
            }
            // The last test looks for ICS or CCS in any page header.
            foreach (string header in _doc.HeaderTexts)
            {
                if (header.IndexOf("ICS", StringComparison.OrdinalIgnoreCase) >= 0 || header.IndexOf("CCS", StringComparison.OrdinalIgnoreCase) >= 0) return true;
            }
            return false;
        }

        private static int CoverScanLimit(DocSnapshot snapshot)
        {
            // Returns the index of the first paragraph that looks like a TOC, foreword or
            // introduction, by style or by its exact trimmed text, or that has any heading level.
            // If none is found it returns min(count, 120). For example, with the cover in
            // paragraphs 0–14 and "目次" at 15, it returns 15 and callers scan 0–14.
            int probe = Math.Min(snapshot.Paragraphs.Count, 120);
            for (int i = 0; i < probe; i++)
            {
                DocParagraph p = snapshot.Paragraphs[i];
                string style = p.StyleName ?? string.Empty;
                string text = (p.Text ?? string.Empty).Trim();
                if (style.Contains("目录标题") || style.Contains("目次") || style.Contains("前言") || style.Contains("引言标题")) return i;
                if (string.Equals(text, "目次", StringComparison.Ordinal) || string.Equals(text, "目录", StringComparison.Ordinal)
                    || string.Equals(text, "前言", StringComparison.Ordinal) || string.Equals(text, "引言", StringComparison.Ordinal)) return i;
                if (DocSnapshot.EffectiveHeadingLevel(p) >= 1) return i;
            }
            return probe;
        }

        private void CheckCoverMissing(RuleDefinition rule)
        {
            if (CoverDetected()) return;
            // Reported at index 1, with the first five texts from FirstTexts(5) as context.
            Add(rule, 1, FirstTexts(5), "用「文件 — 新建标准文件」一键生成含完整封面的文件，或在本文件最前面补上封面（ICS 号、CCS 号、标准编号、标准名称、发布日期与实施日期、发布机构）", null, null);
        }

        private void CheckCoverFields(RuleDefinition rule)
        {
            // Runs only when a cover was detected, and each missing field becomes its own finding.
            if (!CoverDetected()) return;
            List<string> missing = MissingCoverFields();
            foreach (string field in missing)
            {
                Add(rule, 1, string.Empty, "在封面补上“" + field + "”", null, new SectionPayload { SectionTitle = field })
                    .Message = Format(rule.Message, field);
            }
        }

        private List<string> MissingCoverFields()
        {
            List<string> missing = new List<string>();
            int coverLimit = CoverScanLimit(_doc);
            bool hasIcs = false;
            bool hasCcs = false;
            bool hasNumber = false;
            bool hasName = false;
            bool hasPublish = false;
            bool hasPractice = false;
            bool hasPublisher = false;
            // Each of the seven flags is tested only while it is still false, and each is set by
            // the first paragraph that satisfies it.
            for (int i = 0; i < coverLimit; i++)
            {
                DocParagraph p = _doc.Paragraphs[i];
                string text = p.Text ?? string.Empty;
                string style = p.StyleName ?? string.Empty;
                // A style name containing "ISC" also counts toward the ICS flag.
                if (!hasIcs && (text.IndexOf("ICS", StringComparison.OrdinalIgnoreCase) >= 0 || style.IndexOf("ICS", StringComparison.OrdinalIgnoreCase) >= 0 || style.IndexOf("ISC", StringComparison.OrdinalIgnoreCase) >= 0)) hasIcs = true;
                if (!hasCcs && (text.IndexOf("CCS", StringComparison.OrdinalIgnoreCase) >= 0 || style.IndexOf("CCS", StringComparison.OrdinalIgnoreCase) >= 0)) hasCcs = true;
                // The number counts if either number pattern matches the text, or if a non-empty
                // paragraph has the 文件编号 style.
                if (!hasNumber && (NumberSlotRegex.IsMatch(text) || StandardNumberRegex.IsMatch(text) || (style.Contains("文件编号") && text.Length > 0))) hasNumber = true;
                if (!hasName && text.Length > 0 && (style.Contains("文件名称") || style.Contains("封面标准名称") || style.Contains("标准名称标题"))) hasName = true;
                // A date is paired with the publish word here and with the implement word on the
                // next line, so one paragraph holding both words sets both flags.
                if (!hasPublish && DateRegex.IsMatch(text) && text.IndexOf("发布", StringComparison.Ordinal) >= 0) hasPublish = true;
                if (!hasPractice && DateRegex.IsMatch(text) && text.IndexOf("实施", StringComparison.Ordinal) >= 0) hasPractice = true;
                if (!hasPublisher && text.Length > 0)
                {
                    // 发布机构可能是标签（"发布"）/白标签（"发布机构"紧跟部门名）/落款拆行等多种形态
                    if (style.Contains("发布部门") || text.IndexOf("市场监督管理", StringComparison.Ordinal) >= 0 || text.IndexOf("标准化管理委员会", StringComparison.Ordinal) >= 0
                        || (text.IndexOf("发布", StringComparison.Ordinal) >= 0 && text.IndexOf("标准", StringComparison.Ordinal) >= 0)
                        || text.IndexOf("国家标准", StringComparison.Ordinal) >= 0 || text.IndexOf("行业标准", StringComparison.Ordinal) >= 0
                        || text.IndexOf("地方标准", StringComparison.Ordinal) >= 0 || text.IndexOf("团体标准", StringComparison.Ordinal) >= 0
                        || text.IndexOf("企业标准", StringComparison.Ordinal) >= 0 || text.IndexOf("指导性技术文件", StringComparison.Ordinal) >= 0) hasPublisher = true;
                }
            }
            // If the publisher is still missing, the split-line label layout is tried through
            // HasPublisherSlot.
            if (!hasPublisher) hasPublisher = HasPublisherSlot(coverLimit);
            // Page headers can supply ICS and CCS only. The other fields must come from the cover
            // paragraphs.
            foreach (string header in _doc.HeaderTexts)
            {
                if (header.IndexOf("ICS", StringComparison.OrdinalIgnoreCase) >= 0) hasIcs = true;
                if (header.IndexOf("CCS", StringComparison.OrdinalIgnoreCase) >= 0) hasCcs = true;
            }
            // CoverFields indexes 0–6 follow the flag order ICS, CCS, number, name, publish date,
            // implement date, publisher, so the missing list always comes out in that order.
            if (!hasIcs) missing.Add(CoverFields[0]);
            if (!hasCcs) missing.Add(CoverFields[1]);
            if (!hasNumber) missing.Add(CoverFields[2]);
            if (!hasName) missing.Add(CoverFields[3]);
            if (!hasPublish) missing.Add(CoverFields[4]);
            if (!hasPractice) missing.Add(CoverFields[5]);
            if (!hasPublisher) missing.Add(CoverFields[6]);
            return missing;
        }

        // 发布机构可能表现为落款上下两行（部门名常常不带"标准"字样）：
        // 找到"发布"/"发布机构"标签后向上回看最多 3 段，遇到非空、非标签、非日期的段落即视为存在发布机构
        private bool HasPublisherSlot(int limit)
        {
            for (int i = 0; i < limit; i++)
            {
                string text = (_doc.Paragraphs[i].Text ?? string.Empty).Trim();
                if (!IsPublishLabel(text)) continue;
                // A label at paragraph 0 or 1 has fewer than three paragraphs above it. Example:
                // label at 10, 9 empty, 8 a date, 7 a department line, gives true.
                for (int back = 1; back <= 3; back++)
                {
                    int j = i - back;
                    if (j < 0) break;
                    string prev = (_doc.Paragraphs[j].Text ?? string.Empty).Trim();
                    if (prev.Length == 0 || IsPublishLabel(prev) || DateRegex.IsMatch(prev)) continue;
                    return true;
                }
            }
            return false;
        }

        private static bool IsPublishLabel(string text)
        {
            // Normal spaces, no-break spaces, ideographic spaces and tabs are removed before the
            // comparison, so a spaced-out label such as "发 布" still counts.
            string collapsed = text.Replace(" ", string.Empty).Replace("\u00A0", string.Empty).Replace("\u3000", string.Empty).Replace("\t", string.Empty);
            return string.Equals(collapsed, "发布", StringComparison.Ordinal) || string.Equals(collapsed, "发布机构", StringComparison.Ordinal);
        }

        private bool TocDetected()
        {
            // A TOC field is enough on its own. Otherwise a paragraph with a 目录 or 目次 style, or
            // whose text is exactly that word, counts; the text is not trimmed here.
            if (_doc.TocFieldCount > 0) return true;
            return _doc.IndexOfFirst(p => (!string.IsNullOrEmpty(p.StyleName) && (p.StyleName.Contains("目录") || p.StyleName.Contains("目次")))
                || string.Equals(p.Text, "目次", StringComparison.Ordinal)
                || string.Equals(p.Text, "目录", StringComparison.Ordinal)) >= 0;
        }

        private void CheckTocMissing(RuleDefinition rule)
        {
            if (TocDetected()) return;
            // Reported at index 1 with empty text, like the other missing-element checks.
            Add(rule, 1, string.Empty, "在封面之后、前言之前插入目次页（「文件 — 新建标准文件」会自动生成目次页与目录域）", null, null);
        }

        private void CheckForewordMissing(RuleDefinition rule)
        {
            if (_foreword.Found) return;
            Add(rule, 1, string.Empty, "补写前言：起草依据、与所代替文件的关系、采标情况、提出与归口单位、起草单位与主要起草人（「新建标准文件」会自动生成前言页骨架）", null, null);
        }

        private void CheckIntroMissing(RuleDefinition rule)
        {
            if (_introduction.Found) return;
            Add(rule, 1, string.Empty, "如有必要，在正文之前补写引言（点「整页生成 — 生成引言页」可一键插入；引言是可选要素，确实不需要时本条可忽略）", null, null);
        }

        private void CheckBibliographyMissing(RuleDefinition rule)
        {
            // The bibliography counts as present if _bibliographyStart was set, or if a level-1
            // heading's HeadingTitle equals "参考文献".
            if (_bibliographyStart >= 0 || _doc.IndexOfFirst(p => DocSnapshot.EffectiveHeadingLevel(p) == 1 && string.Equals(DocSnapshot.HeadingTitle(p.Text), "参考文献", StringComparison.Ordinal)) >= 0) return;
            Add(rule, 1, string.Empty, "正文中有资料性引用的文件时，在文末补上“参考文献”要素（点「整页生成 — 生成参考文献页」可一键插入；没有资料性引用时可忽略本条）", null, null);
        }

        private void CheckPlaceholderLeft(RuleDefinition rule)
        {
            foreach (int index in AllIndexes())
            {
                DocParagraph p = _doc.Paragraphs[index];
                if (p.IsEmpty) continue;
                // Two placeholder forms are recognized. When both appear in one paragraph, the
                // marker named in the suggestion is "×××".
                bool zh = p.Text.IndexOf("[请按实际情况修改", StringComparison.Ordinal) >= 0;
                bool en = p.Text.IndexOf("×××", StringComparison.Ordinal) >= 0;
                if (!zh && !en) continue;
                // TOC entries are skipped here even when they contain a marker.
                if (IsTocEntry(p)) continue;
                string hint = ExtractPlaceholderHint(p.Text);
                string marker = en ? "×××" : "[请按实际情况修改……]";
                Add(rule, index, p.Text,
                    string.IsNullOrEmpty(hint) ? "把本行的占位标记「" + marker + "」替换为实际内容" : "本行该填的是：" + hint + "；选中占位文字直接覆盖输入",
                    null, null);
            }
        }

        private static bool IsTocEntry(DocParagraph paragraph)
        {
            string style = paragraph.StyleName ?? string.Empty;
            // A TOC style starts with "TOC" or "目录项", or is 目录 or 目次 followed by optional
            // whitespace and digits, such as "目次 2".
            if (style.StartsWith("TOC", StringComparison.OrdinalIgnoreCase) || style.StartsWith("目录项", StringComparison.Ordinal)) return true;
            return System.Text.RegularExpressions.Regex.IsMatch(style, @"^(?:目录|目次)\s*\d+$");
        }

        private static string ExtractPlaceholderHint(string text)
        {
            // The hint is the trimmed text between the first full-width colon after the marker and
            // the first ']' after it. For example, "[请按实际情况修改：单位名称]" gives "单位名称". The result is
            // empty if either is missing or the colon comes after the bracket.
            int open = text.IndexOf("[请按实际情况修改", StringComparison.Ordinal);
            if (open < 0) return string.Empty;
            int colon = text.IndexOf('：', open);
            int close = text.IndexOf(']', open);
            if (colon < 0 || close < 0 || colon > close) return string.Empty;
            return text.Substring(colon + 1, close - colon - 1).Trim();
        }

        private void CheckHeaderNumber(RuleDefinition rule)
        {
            // The check is skipped entirely unless header and footer data was captured.
            if (!_doc.FurnitureCaptured) return;
            List<FurnitureInfo> body = BodyFurniture(true);
            // When no body headers are left after filtering, the check falls back to the raw
            // header texts. It passes only if every header text matches a number pattern.
            if (body.Count == 0)
            {
                if (_doc.HeaderTexts.Count == 0)
                {
                    Add(rule, 1, string.Empty, "为文件设置页眉，并在页眉中写入标准编号", null, null);
                    return;
                }
                int numberSized = 0;
                foreach (string header in _doc.HeaderTexts) if (IsHeaderNumberText(header)) numberSized++;
                if (numberSized == _doc.HeaderTexts.Count) return;
                Add(rule, 1, Summarize(string.Join(" ｜ ", _doc.HeaderTexts.ToArray())), "从目次页开始，所有页眉都写入标准编号，形如 GB/T XXXXX—XXXX（模板用 STYLEREF 域自动取自封面，改封面编号即可）", null, null);
                return;
            }
            int withNumber = 0;
            int empty = 0;
            StringBuilder detail = new StringBuilder();
            foreach (FurnitureInfo info in body)
            {
                // A header with no text and no page field counts as empty. It is listed by section
                // and by odd or even page for the report, e.g. "第 2 节双数页".
                if (string.IsNullOrEmpty(info.Text) && !info.HasPageField)
                {
                    empty++;
                    if (detail.Length > 0) detail.Append("、");
                    detail.Append("第 ").Append(info.SectionIndex).Append(" 节")
                        .Append(string.Equals(info.Type, "even", StringComparison.Ordinal) ? "双数页" : "单数页");
                    continue;
                }
                if (IsHeaderNumberText(info.Text)) withNumber++;
            }
            // Passes only with no empty headers and every body header showing a number. Since
            // empty headers never add to withNumber, any empty header fails the check.
            if (empty == 0 && withNumber == body.Count) return;
            // When there are empty headers the report lists them; otherwise it shows a summary of
            // all header texts.
            string problem = empty > 0 ? "空页眉：" + detail.ToString() : Summarize(string.Join(" ｜ ", _doc.HeaderTexts.ToArray()));
            Add(rule, 1, problem, "从目次页开始，所有页眉都写入标准编号，形如 GB/T XXXXX—XXXX（模板用 STYLEREF 域自动取自封面，改封面编号即可）", null, null);
        }

        /// <summary>
        /// 横向页书眉/页码是**浮动对象**，页眉页脚扫描看不到，需单独检查。
        /// </summary>
        private void CheckLandscapeBoxes(RuleDefinition rule)
        {
            LandscapeInspection inspection = WordBridge.InspectLandscapeBoxes(_document);
            // Reported at index -1 and only when at least one landscape page is missing its header
            // or page number. The page detail comes from the inspection.
            if (inspection.MissingPages <= 0) return;
            Add(rule, -1, "横向页" + inspection.Detail + "缺书眉或页码",
                "点「刷新横排书眉」按当前分页重排一次即可补齐（书眉与页码由页面左右两侧的旋转文本框承载）", null, null);
        }

        private static bool IsHeaderNumberText(string header)
        {
            // A null header is treated as an empty string before either pattern is tried.
            return StandardNumberRegex.IsMatch(header ?? string.Empty)
                || NumberSlotRegex.IsMatch(header ?? string.Empty);
        }

        private List<FurnitureInfo> BodyFurniture(bool header)
        {
            List<FurnitureInfo> result = new List<FurnitureInfo>();
            // Header or footer entries are chosen by the flag. Cover entries, "first" type entries
            // and entries in landscape sections are left out.
            List<FurnitureInfo> source = header ? _doc.HeaderInfos : _doc.FooterInfos;
            HashSet<int> landscapeSections = new HashSet<int>();
            foreach (PageSetupInfo info in _doc.PageSetups)
            {
                if (info.Landscape) landscapeSections.Add(info.SectionIndex);
            }
            foreach (FurnitureInfo info in source)
            {
                if (info.Cover || string.Equals(info.Type, "first", StringComparison.Ordinal)) continue;
                if (landscapeSections.Contains(info.SectionIndex)) continue; // 横向页眉是旋转文本框，别按书眉查
                result.Add(info);
            }
            return result;
        }

        // ====== 第 6 章：排版·字体 ======

        private static bool IsHeiti(string fontName)
        {
            // A missing font name counts as a match. Otherwise the name must contain a known Heiti
            // name, compared ignoring case.
            if (string.IsNullOrEmpty(fontName)) return true;
            return fontName.IndexOf("黑体", StringComparison.OrdinalIgnoreCase) >= 0
                || fontName.IndexOf("SimHei", StringComparison.OrdinalIgnoreCase) >= 0
                || fontName.IndexOf("Heiti", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private static bool IsSongti(string fontName)
        {
            // As with IsHeiti, an empty font name counts as Songti.
            if (string.IsNullOrEmpty(fontName)) return true;
            return fontName.IndexOf("宋体", StringComparison.OrdinalIgnoreCase) >= 0
                || fontName.IndexOf("SimSun", StringComparison.OrdinalIgnoreCase) >= 0
                || fontName.IndexOf("Songti", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        // ====== 第 7 章：封面 ======

        private void CheckCoverCodeAlign(RuleDefinition rule)
        {
            foreach (DocParagraph cover in _doc.Paragraphs)
            {
                // Only non-empty paragraphs styled as 文件编号 are checked. An unset alignment passes;
                // any set value other than "right" is reported, with its label in the message.
                if (cover.StyleName.IndexOf("文件编号", StringComparison.Ordinal) < 0) continue;
                if (cover.IsEmpty) continue;
                if (!string.IsNullOrEmpty(cover.Alignment) && !string.Equals(cover.Alignment, "right", StringComparison.OrdinalIgnoreCase))
                {
                    Add(rule, cover.Number - 1, cover.Text, "把这一段设为右对齐（右端与标准名称块右缘齐平）", null, null)
                        .Message = Format(rule.Message, "当前为" + AlignmentLabel(cover.Alignment) + "对齐");
                }
            }
        }
    }
}
