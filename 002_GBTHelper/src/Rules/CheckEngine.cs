/*
 * Runs a configured set of checks for standardization documents over a captured snapshot of a Word
 * document and gathers the findings into a single CheckReport. Run reports progress, adds a
 * warning if the document is protected, captures a DocSnapshot, builds an engine around it and
 * pulls the cover name and number. Execute then locates the foreword, introduction, key chapters
 * and bibliography once, and sends each enabled rule to its check method by the rule's Check key.
 * The check methods read those located ranges from fields, so the ranges must be filled before
 * Dispatch runs. A reporter that declines progress yields a report marked Cancelled, and a rule
 * that throws becomes a warning while later rules still run.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using GBTHelper.Core;

// 规则引擎。

namespace GBTHelper.Rules
{
    internal sealed partial class CheckEngine
    {
        /// <summary>
        /// Rule definitions and their named word lists; the check methods read lists from it by
        /// key, such as "modal_words".
        /// </summary>
        readonly RuleSet _rules;
        /// <summary>
        /// Captured paragraphs and structure that every check reads, instead of querying the live
        /// document.
        /// </summary>
        readonly DocSnapshot _doc;
        /// <summary>
        /// The live document object, kept alongside the snapshot for checks that still need it.
        /// </summary>
        readonly object _document;
        /// <summary>
        /// The single report that Run returns; Dispatch and each check method append issues and
        /// warnings to it.
        /// </summary>
        readonly CheckReport _report = new CheckReport();

        /// <summary>
        /// The section ranges below stay at their default values until Execute assigns them, so a
        /// check that runs before Execute would see empty ranges.
        /// </summary>
        SectionRange _foreword;
        SectionRange _introduction;
        SectionRange _scopeChapter;
        SectionRange _termsChapter;
        SectionRange _abbrevChapter;
        SectionRange _normativeChapter;
        /// <summary>
        /// Starts at -1 and is overwritten in Execute with the result of IndexOfFirst for the
        /// bibliography heading.
        /// </summary>
        int _bibliographyStart = -1;
        int _firstContentIndex = -2;

        // 引导词前缀排除清单：模态词前一个字命中本清单时不算模态词。
        const string ModalPrefixExclusions = "不无所还只正更最越将要相对应响适反供效答许认";

        /// <summary>
        /// Private, so an engine only ever comes from Run, after the snapshot has been captured and
        /// the cover identity extracted.
        /// </summary>
        CheckEngine(RuleSet rules, DocSnapshot doc, object document)
        {
            _rules = rules;
            _doc = doc;
            _document = document;
        }

        /// <summary>
        /// Runs without progress reporting, so this overload can never end as Cancelled through the
        /// reporter.
        /// </summary>
        public static CheckReport Run(object document, RuleSet rules)
        {
            return Run(document, rules, null);
        }

        /// <summary>
        /// Progress runs 2 here, 18 after capture, 20–94 across the rules in Execute, then 100; a
        /// false return from any Report call ends the run with Cancelled set.
        /// </summary>
        public static CheckReport Run(object document, RuleSet rules, IProgressReporter reporter)
        {
            // Holds warnings and cancellation state before the engine exists; on an early cancel
            // it is returned as is, with no file name or paragraph count.
            var empty = new CheckReport();
            if (reporter != null && !reporter.Report(2, "正在读取段落与格式……"))
            {
                empty.Cancelled = true;
                return empty;
            }
            // Protection only adds a warning here; the check still runs, because reading works and
            // only automatic repair is affected.
            if (WordBridge.IsProtected(document))
            {
                empty.Warnings.Add(
                    "当前文档处于保护状态（" + WordBridge.DescribeProtection(document) + "），"
                    + "插件不会代为解锁，自动修复会失败。"
                    + "请先在「审阅 → 限制编辑 → 停止保护」里自行解除，再点自动修复。");
            }
            var stopwatch = DateTime.UtcNow;
            // Capture is timed separately from the rule pass so the log line can split the two
            // durations.
            var snapshot = DocSnapshot.Capture(document, reporter);
            var captured = DateTime.UtcNow;
            // A null snapshot means capture was stopped through the reporter, so this run is
            // treated as cancelled rather than as a failure.
            if (snapshot == null)
            {
                empty.Cancelled = true;
                Diag.Log("CheckEngine：快照采集被用户中止，本轮体检作废。");
                return empty;
            }
            if (reporter != null && !reporter.Report(18, "正在推导章条结构与页眉页脚……"))
            {
                empty.Cancelled = true;
                return empty;
            }
            var engine = new CheckEngine(rules, snapshot, document);
            engine._report.FileName = snapshot.FileName;
            engine._report.DocumentPath = WordBridge.FullName(document);
            engine._report.DocumentName = snapshot.FileName;
            engine._report.ParagraphCount = snapshot.TotalParagraphs;
            // Copies the protection warning collected in the holding report into the real report,
            // keeping it ahead of any rule warnings.
            foreach (var warning in empty.Warnings) engine._report.Warnings.Add(warning);
            ExtractCoverIdentity(snapshot, engine._report);
            engine.Execute(reporter);
            Diag.Log(string.Format("CheckEngine：快照采集 {0} ms，规则计算 {1} ms（{2} 段）",
                (int)(captured - stopwatch).TotalMilliseconds,
                (int)(DateTime.UtcNow - captured).TotalMilliseconds,
                snapshot.TotalParagraphs));
            return engine._report;
        }

        /// <summary>
        /// Scans the first CoverScanLimit paragraphs and skips empty ones; for each field the first
        /// qualifying paragraph wins, because later matches only fill a value that is still empty.
        /// </summary>
        static void ExtractCoverIdentity(DocSnapshot snapshot, CheckReport report)
        {
            int scanTo = CoverScanLimit(snapshot);
            for (int index = 0; index < scanTo; index++)
            {
                DocParagraph paragraph = snapshot.Paragraphs[index];
                string text = paragraph.Text ?? string.Empty;
                if (text.Length == 0) continue;
                string style = paragraph.StyleName ?? string.Empty;
                // The name comes only from a cover-style match and never from the text, so a cover
                // without those styles leaves StandardName empty.
                if (report.StandardName.Length == 0
                    && (style.Contains("文件名称") || style.Contains("封面标准名称") || style.Contains("标准名称标题")))
                {
                    report.StandardName = text;
                }
                // A paragraph qualifies by style or by matching StandardNumberRegex; a styled
                // paragraph whose text does not match stores its whole trimmed text instead of a
                // regex match.
                if (report.StandardNumber.Length == 0
                    && (style.Contains("文件编号") || StandardNumberRegex.IsMatch(text)))
                {
                    Match match = StandardNumberRegex.Match(text);
                    report.StandardNumber = match.Success ? match.Value.Trim() : text.Trim();
                }
                // Stops as soon as both fields are set, so later cover paragraphs cannot overwrite
                // them.
                if (report.StandardName.Length > 0 && report.StandardNumber.Length > 0) break;
            }
        }

        /// <summary>
        /// Locates the shared sections first because checks such as the foreword and introduction
        /// requirements take these ranges as input.
        /// </summary>
        void Execute(IProgressReporter reporter)
        {
            _foreword = _doc.FindForeword();
            _introduction = _doc.FindIntroduction();
            _scopeChapter = _doc.FindChapter("范围");
            _termsChapter = _doc.FindChapter("术语和定义");
            _abbrevChapter = _doc.FindChapter("缩略语");
            _normativeChapter = _doc.FindChapter("规范性引用文件");
            // The bibliography is either a paragraph whose style ends with the bibliography-title
            // style name, or a level-1 heading whose title is exactly "参考文献".
            _bibliographyStart = _doc.IndexOfFirst(p =>
                p.StyleName.EndsWith("参考文献标题", StringComparison.Ordinal)
                || (DocSnapshot.EffectiveHeadingLevel(p) == 1
                    && string.Equals(DocSnapshot.HeadingTitle(p.Text), "参考文献", StringComparison.Ordinal)));

            // Enabled rules are counted first so that the progress percentage can be spread evenly
            // across them.
            int enabledCount = 0;
            foreach (var rule in _rules.Rules) if (rule.Enabled) enabledCount++;
            int finished = 0;
            foreach (var rule in _rules.Rules)
            {
                if (!rule.Enabled) continue;
                if (reporter != null)
                {
                    finished++;
                    // Maps the rules onto 20–94 percent; with 4 enabled rules, the first reports
                    // 20 + 1 * 74 / 4 = 38 and the last reports 20 + 74 = 94.
                    int percent = 20 + (enabledCount == 0 ? 70 : finished * 74 / enabledCount);
                    if (!reporter.Report(percent, "正在检查：" + rule.Title))
                    {
                        // Returning here leaves the issues from earlier rules in the report
                        // alongside the Cancelled flag.
                        _report.Cancelled = true;
                        Diag.Log("CheckEngine：用户中止体检，已完成 " + finished + " / " + enabledCount + " 条规则。");
                        return;
                    }
                }
                // Only the rule that throws is lost; its message becomes a report warning, the
                // full exception goes to the log, and the loop continues.
                try
                {
                    Dispatch(rule);
                }
                catch (Exception ex)
                {
                    // 单条规则出问题不得拖垮整份报告：记下来继续。
                    _report.Warnings.Add("规则 " + rule.Id + " 执行失败：" + ex.Message);
                    Diag.Log("CheckEngine：规则 " + rule.Id + " 失败：" + ex);
                }
            }
            // The result of this final Report call is ignored, since all rules have already run.
            if (reporter != null) reporter.Report(100, "体检完成");
        }

        /// <summary>
        /// Maps a rule's Check key to its method; an unknown key is only logged, so it adds no
        /// issue and no warning to the report.
        /// </summary>
        void Dispatch(RuleDefinition rule)
        {
            switch (rule.Check)
            {
                case "modal_word":
                    CheckModalWord(rule);
                    break;
                case "loose_word":
                    CheckLooseWord(rule);
                    break;
                case "legal_term":
                    // The three term-list checks share CheckTermList and differ only in the
                    // word-list key, the action choices offered and the suggestion template, in
                    // which {word} stands for the matched term.
                    CheckTermList(rule, "legal_terms",
                        new[] { "保留不改", "我另行指定" },
                        "确认“{word}”是否适合出现在标准化文件中；标准不宜设定法律责任、行政处罚类条款");
                    break;
                case "contract_term":
                    CheckTermList(rule, "contract_terms",
                        new[] { "保留不改", "我另行指定" },
                        "确认“{word}”是否适合出现在标准化文件中；标准不宜使用合同用语");
                    break;
                case "vague_prompt":
                    CheckTermList(rule, "vague_prompt_words",
                        new[] { "改为“见……”", "改为具体章条编号", "保留不改" },
                        "把“{word}”改为“见……”，或补上具体的章、条、附录、图、表、公式编号");
                    break;
                case "list_prefix_symbol":
                    CheckListPrefixSymbol(rule);
                    break;
                case "terms_forbidden_word":
                    CheckTermsForbiddenWord(rule);
                    break;
                case "scope_requirement":
                    CheckScopeRequirement(rule);
                    break;
                case "scope_no_template":
                    CheckScopeTemplate(rule);
                    break;
                case "foreword_requirement":
                    // The foreword and introduction requirements use the same method, fed with the
                    // range that Execute located for each section.
                    CheckFrontRequirement(rule, _foreword);
                    break;
                case "intro_requirement":
                    CheckFrontRequirement(rule, _introduction);
                    break;
                case "intro_clause_number":
                    CheckIntroClauseNumber(rule);
                    break;
                case "forbidden_section":
                    CheckForbiddenSection(rule);
                    break;
                case "required_section":
                    CheckRequiredSection(rule);
                    break;
                case "cover_missing":
                    CheckCoverMissing(rule);
                    break;
                case "cover_field_missing":
                    CheckCoverFields(rule);
                    break;
                case "toc_missing":
                    CheckTocMissing(rule);
                    break;
                case "foreword_missing":
                    CheckForewordMissing(rule);
                    break;
                case "intro_missing":
                    CheckIntroMissing(rule);
                    break;
                case "bibliography_missing":
                    CheckBibliographyMissing(rule);
                    break;
                case "placeholder_left":
                    CheckPlaceholderLeft(rule);
                    break;
                case "header_number":
                    CheckHeaderNumber(rule);
                    break;
                case "landscape_boxes":
                    CheckLandscapeBoxes(rule);
                    break;
                case "header_format":
                    CheckHeaderFormat(rule);
                    break;
                case "header_bold":
                    CheckHeaderBold(rule);
                    break;
                case "annex_blank_line":
                    CheckAnnexBlankLine(rule);
                    break;
                case "cover_code_align":
                    CheckCoverCodeAlign(rule);
                    break;
                case "page_number_format":
                    CheckPageNumberFormat(rule);
                    break;
                case "page_margins":
                    CheckPageMargins(rule);
                    break;
                case "cover_header_remnant":
                    CheckCoverHeaderRemnant(rule);
                    break;
                case "hanging_paragraph":
                    CheckHangingParagraph(rule);
                    break;
                case "redundant_heading":
                    CheckRedundantHeading(rule);
                    break;
                case "heading_skip_level":
                    CheckHeadingSkipLevel(rule);
                    break;
                case "reserved_heading_order":
                    CheckReservedOrder(rule);
                    break;
                case "adoption_conflict":
                    CheckAdoptionConflict(rule);
                    break;
                case "mod_missing_differences":
                    CheckModDifferences(rule);
                    break;
                case "list_lead":
                    CheckListLead(rule);
                    break;
                case "list_punctuation":
                    CheckListPunctuation(rule);
                    break;
                case "list_lead_punct":
                    CheckListLeadPunct(rule);
                    break;
                case "abbrev_order":
                    CheckAbbrevOrder(rule);
                    break;
                case "abbrev_unused":
                    CheckAbbrevUnused(rule);
                    break;
                case "normative_intro":
                    CheckNormativeIntro(rule);
                    break;
                case "terms_intro":
                    CheckTermsIntro(rule);
                    break;
                case "reference_mention":
                    CheckReferenceMention(rule);
                    break;
                case "styles_missing":
                    CheckStylesMissing(rule);
                    break;
                case "style_default_body":
                    CheckStyleDefaultBody(rule);
                    break;
                case "style_direct_format":
                    CheckStyleDirectFormat(rule);
                    break;
                case "halfwidth_punct":
                    CheckHalfwidthPunct(rule);
                    break;
                case "trailing_space":
                    CheckTrailingSpace(rule);
                    break;
                case "table_borders":
                    CheckTableBorders(rule);
                    break;
                case "table_font":
                    CheckTableFont(rule);
                    break;
                case "table_blank_cell":
                    CheckTableBlankCell(rule);
                    break;
                case "table_same_content":
                    CheckTableSameContent(rule);
                    break;
                case "indent_level":
                    CheckIndentLevel(rule);
                    break;
                case "body_line_spacing":
                    CheckBodyLineSpacing(rule);
                    break;
                case "self_reference":
                    CheckSelfReference(rule);
                    break;
                case "chapter_number":
                    CheckChapterNumber(rule);
                    break;
                case "abbrev_intro":
                    CheckAbbrevIntro(rule);
                    break;
                default:
                    Diag.Log("CheckEngine：未实现的检查器 " + rule.Check);
                    break;
            }
        }

        // ---------------------------------------------------------------
        //  语言风格
        // ---------------------------------------------------------------

        void CheckModalWord(RuleDefinition rule)
        {
            // An empty modal list ends the check at once, with no issues raised.
            var modals = _rules.List("modal_words");
            if (modals.Count == 0) return;
            var equivalentAllowed = _rules.List("modal_equivalent_allowed");
            var constraintMarkers = _rules.List("external_constraint_markers");
            // Only paragraphs from ClauseScope are examined, and those in the normative-reference
            // or terms chapter are skipped.
            foreach (int index in ClauseScope())
            {
                if (InReferenceOrTermsChapter(index)) continue;
                DocParagraph paragraph = _doc.Paragraphs[index];
                // Each modal word can raise at most one issue per paragraph, since ContainsModal
                // reports only its first accepted occurrence.
                foreach (string word in modals)
                {
                    int at;
                    if (!ContainsModal(paragraph.Text, word, out at)) continue;
                    if (IsModalEquivalentAllowed(paragraph.Text, at, word, equivalentAllowed)) continue;
                    // "必须" is left alone when the paragraph contains one of the
                    // external-constraint markers; other modal words get no such exemption.
                    if (word == "必须" && IsExternalConstraint(paragraph.Text, constraintMarkers)) continue;
                    // Words listed in ModalAutoWords get no action list and keep their default
                    // decision; all other words ask the user to choose.
                    bool automatic = Array.IndexOf(ModalAutoWords, word) >= 0;
                    // Prohibitive words map to "不应" and every other word maps to "应"; for example,
                    // "不得" suggests "不应" and "必须" suggests "应".
                    string target = word == "不得" || word == "不可" || word == "不准" || word == "禁止" || word == "严禁" ? "不应" : "应";
                    string[] actions = automatic
                        ? null
                        : new[] { "改为“" + target + "”", "改为“宜”", "保留不改", "我另行指定" };
                    var issue = Add(rule, index, paragraph.Text,
                        "建议把“" + word + "”改为“" + target + "”",
                        actions,
                        new ModalPayload { Word = word, Target = target, Position = at });
                    issue.Message = Format(rule.Message, word);
                    if (!automatic) issue.Decision = Decision.AskUser;
                }
            }
        }

        /// <summary>
        /// Returns the first occurrence of word whose preceding character is not in
        /// ModalPrefixExclusions and that IsLexicalModalOccurrence does not reject; when nothing
        /// qualifies, or either string is null or empty, it returns false with position -1.
        /// </summary>
        internal static bool ContainsModal(string text, string word, out int position)
        {
            position = -1;
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(word)) return false;
            int start = 0;
            while (true)
            {
                int found = text.IndexOf(word, start, StringComparison.Ordinal);
                if (found < 0) return false;
                // A match at the very start has no preceding character, so '\0' is used, which is
                // not in the exclusion list, and the match can be accepted.
                char previous = found > 0 ? text[found - 1] : '\0';
                // Example: for word "应" in "相应地应当", the match at offset 1 follows "相" and is
                // skipped; the search resumes at offset 2 and finds offset 3, which follows "地"
                // and is accepted unless IsLexicalModalOccurrence rejects it.
                if (ModalPrefixExclusions.IndexOf(previous) < 0 && !IsLexicalModalOccurrence(text, found, word))
                {
                    position = found;
                    return true;
                }
                // Resuming past the whole rejected match ensures the loop ends, but a match that
                // overlaps the rejected one is never tried.
                start = found + word.Length;
            }
        }
    }
}
