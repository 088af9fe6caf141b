/*
 * Runs a self-check of the add-in inside the host Word application and records the outcome as
 * text. Run first exercises the pure pattern functions, then builds a throwaway document with
 * deliberate defects and checks it with CheckEngine against the embedded rules. It compares the
 * rule IDs hit with two expectation lists, applies the auto-fixes, re-checks and exports the
 * report, and ends by validating a generated skeleton in RunSkeletonStage. Every step appends a
 * readable line to a shared log builder and, on failure, one bullet line to a shared failures
 * builder; the conclusion counts the non-blank lines of the latter. The sample and skeleton
 * documents are closed without saving whenever their references were obtained.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using GBTHelper.Core;
using GBTHelper.Rules;

namespace GBTHelper.Diagnostics
{
    /// <summary>
    /// 自检：新建一份样例文档，装样式、追加含典型错误的段落、
    /// 跑一次体检并核对命中的规则，再自动修复、复检、导出修改意见表，
    /// 最后验证标准文件骨架。每一步的成败都登记进结果，
    /// 结果写进诊断日志，并另存为 selftest-last.txt。
    /// </summary>
    internal static class SelfTest
    {
        /// <summary>预期至少应命中的规则。</summary>
        private sealed class Expectation
        {
            /// <summary>
            /// Compared ordinally with Issue.RuleId, so case and spelling must match the rule set
            /// exactly.
            /// </summary>
            public string RuleId;
            /// <summary>
            /// Only printed in the log and failure lines; it never affects matching.
            /// </summary>
            public string Description;
        }

        /// <summary>
        /// Entry point. The whole self-check runs synchronously, and its result goes to the
        /// diagnostic log and the export directory; nothing is returned to the caller.
        /// </summary>
        public static void Run()
        {
            // Without a host application no document can be created, so the method stops before
            // writing any result file; only a diagnostic line remains.
            if (WordBridge.Application == null)
            {
                Diag.Log("SelfTest：无法访问宿主 Application");
                return;
            }

            // Uses the embedded default rules rather than any user-edited set, so the expected
            // hits below stay valid regardless of local configuration.
            var rules = RuleSet.LoadEmbedded();
            Diag.Log("SelfTest：使用内嵌默认规则集，共 " + rules.Rules.Count + " 条");

            // log collects every step's report; failures gets one "·" line per problem and decides
            // the final verdict.
            var log = new StringBuilder();
            var failures = new StringBuilder();

            // Runs before any document exists, so the lexical checks are recorded even when later
            // COM steps throw.
            RunPatternRegression(log, failures);

            // Declared outside the try so the finally block can close it; it may be replaced by a
            // document returned from a fix.
            dynamic testDoc = null;
            try
            {
                testDoc = WordBridge.Application.Documents.Add();

                int copied;
                string installErr;
                // A failed install is recorded but does not stop the run, so later stages still
                // report what they can.
                bool installed = WordBridge.EnsureStandardStyles(testDoc, out copied, out installErr);
                log.AppendLine("[1] 安装样式库：" + (installed ? "成功" : "失败")
                    + "，共 " + copied + " 个「GBalritro_*」样式");
                if (!installed) failures.AppendLine("· 样式库安装失败：" + installErr);

                // The rule expectations below depend on the exact paragraphs and order built here;
                // changing the sample means updating MustHitRules and MustMissRules too.
                BuildSampleDocument(testDoc);
                log.AppendLine("[2] 已构造含 13 类典型问题的样例文档");

                // This first report is also the one exported later; its issues receive Fixed and
                // FixNote during the fix loop.
                CheckReport report = CheckEngine.Run(testDoc, rules);
                log.AppendLine(string.Format(
                    "[3] 首次体检：{0} 段，{1} 个问题（严重 {2} / 警告 {3} / 提示 {4}；自动修复 {5} / 待确认 {6} / 仅报告 {7}）",
                    report.ParagraphCount, report.Issues.Count,
                    report.CountOf(Severity.Error), report.CountOf(Severity.Warning), report.CountOf(Severity.Info),
                    report.CountOf(Decision.AutoFix), report.CountOf(Decision.AskUser), report.CountOf(Decision.ReportOnly)));

                // A rule counts as hit if at least one issue carries its ID; the number of issues
                // per rule is not checked.
                var hit = MustHitRules();
                var mustNotHit = MustMissRules();
                log.AppendLine("[4] 预期命中核对：");
                foreach (var expectation in hit)
                {
                    // Ordinal comparison so rule IDs must match exactly, with no culture or case
                    // folding.
                    bool found = report.Issues.Exists(i => string.Equals(i.RuleId, expectation.RuleId, StringComparison.Ordinal));
                    log.AppendLine("     " + (found ? "✓" : "✗") + " 应命中 " + expectation.RuleId + " —— " + expectation.Description);
                    if (!found) failures.AppendLine("· 应命中但未命中：" + expectation.RuleId + "（" + expectation.Description + "）");
                }
                log.AppendLine("[4b] 预期不命中核对：");
                foreach (var expectation in mustNotHit)
                {
                    // Mirror of the check above: here finding the rule is the failure, so the tick
                    // and cross are swapped.
                    bool found = report.Issues.Exists(i => string.Equals(i.RuleId, expectation.RuleId, StringComparison.Ordinal));
                    log.AppendLine("     " + (found ? "✗" : "✓") + " 不应命中 " + expectation.RuleId + " —— " + expectation.Description);
                    if (found) failures.AppendLine("· 不应命中却命中：" + expectation.RuleId + "（" + expectation.Description + "）");
                }

                // 自动修复 → 复检
                var autoFixable = new List<Issue>();
                // Only issues the engine classed as AutoFix and not already fixed are attempted;
                // AskUser and ReportOnly issues are left alone.
                foreach (var issue in report.Issues)
                    if (issue.Decision == Decision.AutoFix && !issue.Fixed) autoFixable.Add(issue);
                // Sorted by descending paragraph number, so fixes run from the end of the document
                // backwards; a fix that adds or removes paragraphs then cannot shift the paragraph
                // numbers of issues still waiting. For example, issues at paragraphs 5, 20 and 12
                // run in the order 20, 12, 5.
                autoFixable.Sort((a, b) => b.ParagraphNumber.CompareTo(a.ParagraphNumber));

                int fixedCount = 0;
                var fixNotes = new List<string>();
                foreach (var issue in autoFixable)
                {
                    // Each fix receives the current testDoc, which may already be a replacement
                    // returned by an earlier fix.
                    FixOutcome outcome = FixEngine.Apply(testDoc, issue, rules);
                    // When a fix hands back a document, it becomes the target of later fixes, the
                    // re-check and the final close.
                    if (outcome.Document != null) testDoc = outcome.Document;
                    if (outcome.Applied)
                    {
                        issue.Fixed = true;
                        issue.FixNote = outcome.Note;
                        fixedCount++;
                    }
                    else
                    {
                        // Failed fixes are kept with their rule ID and paragraph so the log shows
                        // which fix did not apply and why.
                        fixNotes.Add(issue.RuleId + "@第" + issue.ParagraphNumber + "段：" + outcome.Note);
                    }
                }
                log.AppendLine("[5] 自动修复：" + fixedCount + " 处成功"
                    + (fixNotes.Count > 0 ? "，" + fixNotes.Count + " 处未成功" : ""));
                foreach (var note in fixNotes) log.AppendLine("     ! " + note);
                // A single failure line summarises all unsuccessful fixes; the details are only in
                // the log above.
                if (fixNotes.Count > 0) failures.AppendLine("· 有 " + fixNotes.Count + " 处自动修复未成功");

                // The re-check runs on a fresh scan, so leftover AutoFix issues are those the
                // engine still detects after fixing, not the stale entries of the first report.
                CheckReport report2 = CheckEngine.Run(testDoc, rules);
                log.AppendLine(string.Format(
                    "[6] 复检：{0} 个问题（自动修复类剩 {1} 个，修复前 {2} 个）",
                    report2.Issues.Count, report2.CountOf(Decision.AutoFix), report.CountOf(Decision.AutoFix)));
                // The pass criterion is that no AutoFix issue remains; remaining AskUser or
                // ReportOnly issues are expected and not counted as failures.
                if (report2.CountOf(Decision.AutoFix) > 0)
                    failures.AppendLine("· 自动修复后仍有 " + report2.CountOf(Decision.AutoFix) + " 个自动修复类问题未清零");

                // A null path signals failure, with the reason in exportNote; extraNote is
                // optional extra information on success.
                var path = GBTHelper.Reporting.ReportExporter.Export(report, out string exportNote, out string extraNote);
                if (path != null)
                {
                    // The file size is logged as a quick sign that the export wrote real content.
                    long size = new FileInfo(path).Length;
                    log.AppendLine("[7] 导出修改意见表：成功（" + size + " 字节）");
                    log.AppendLine("     " + path);
                    if (!string.IsNullOrEmpty(extraNote)) log.AppendLine("     " + extraNote);
                }
                else
                {
                    log.AppendLine("[7] 导出修改意见表：失败 —— " + exportNote);
                    failures.AppendLine("· 导出修改意见表失败：" + exportNote);
                }

                // Called inside the try, but it catches its own exceptions, so a skeleton problem
                // does not mark the whole run as aborted.
                RunSkeletonStage(log, failures, rules);
            }
            catch (Exception ex)
            {
                // The full exception, including its stack trace, goes to the log, while failures
                // gets only the message so it stays one line in most cases.
                log.AppendLine("[!] 自检异常中断：" + ex);
                failures.AppendLine("· 自检异常：" + ex.Message);
                Diag.Log("SelfTest：异常：" + ex);
            }
            finally
            {
                if (testDoc != null)
                {
                    // Passing 0 discards all changes; the sample document is never saved.
                    try { testDoc.Close(0 /* wdDoNotSaveChanges */); }
                    catch (Exception ex) { Diag.Log("SelfTest：关闭样例文档失败：" + ex.Message); }
                }
            }

            log.AppendLine();
            // The count is the number of non-blank lines in failures, which is one per recorded
            // problem as long as no message spans several lines.
            log.AppendLine(failures.Length == 0
                ? "自检结论：全部通过。"
                : "自检结论：有 " + CountLines(failures.ToString()) + " 项未通过。");
            if (failures.Length > 0)
            {
                log.AppendLine();
                log.AppendLine(failures.ToString());
            }

            var result = log.ToString();
            Diag.Log("SelfTest 结果：\r\n" + result);
            try
            {
                // Overwritten on each run; UTF8Encoding(true) writes a byte-order mark so the
                // Chinese text opens correctly in editors that need one.
                File.WriteAllText(Path.Combine(AppPaths.ExportDir, "selftest-last.txt"),
                    result, new UTF8Encoding(true));
            }
            catch (Exception ex) { Diag.Log("SelfTest：写入结果文件失败：" + ex.Message); }
        }

        /// <summary>
        /// 标准文件骨架验证：先检查模板是否已净化，再用第一个模板生成骨架，
        /// 用体检引擎核对骨架应命中与不应命中的规则。
        /// 生成的骨架文档在验证结束后关闭。
        /// </summary>
        private static void RunSkeletonStage(StringBuilder log, StringBuilder failures, RuleSet rules)
        {
            // Adds a blank separator line before the skeleton section in the log.
            log.AppendLine();
            log.AppendLine("[8] 标准文件骨架生成：");

            // Stays null unless Build succeeds, so an early return leaves nothing for the finally
            // block to close.
            dynamic skeletonDoc = null;
            try
            {
                // 模板净化：无文档保护、无锁定内容控件，封面字段才写得进去
                var templatePath = TemplateLibrary.Ensure(TemplateLibrary.All[0]);
                // Protection and locked controls are checked independently; each adds its own
                // failure line, and the pass line is printed only when neither is found.
                bool protection = TemplateSanitizer.HasProtection(templatePath);
                bool lockedControls = TemplateSanitizer.HasLockedControls(templatePath);
                if (protection)
                {
                    log.AppendLine("     ✗ 模板仍带文档保护：" + templatePath);
                    failures.AppendLine("· 模板仍带文档保护，封面字段写不进去：" + templatePath);
                }
                if (lockedControls)
                {
                    log.AppendLine("     ✗ 模板仍有锁定内容控件：" + templatePath);
                    failures.AppendLine("· 模板仍有锁定内容控件：" + templatePath);
                }
                if (!protection && !lockedControls)
                    log.AppendLine("     ✓ 模板净化：无文档保护、无锁定内容控件");

                // Build returns null on failure and reports the reason through error; the checks
                // below use the returned report's counts.
                var report = SkeletonBuilder.Build(TemplateLibrary.All[0], out string error);
                if (report == null)
                {
                    log.AppendLine("     ✗ 生成失败：" + error);
                    failures.AppendLine("· 骨架生成失败：" + error);
                    // The finally block still runs, but skeletonDoc is null here, so nothing is
                    // closed.
                    return;
                }
                // Relies on Build leaving the new skeleton as the active document; the handle is
                // taken right after building for that reason.
                skeletonDoc = WordBridge.ActiveDocument();

                log.AppendLine("     ✓ 已生成「" + report.Template + "」");
                log.AppendLine("        页面 " + report.Pages.Count + " 个：");
                foreach (var page in report.Pages) log.AppendLine("          · " + page);
                log.AppendLine("        目录域：" + (report.TocFieldInserted ? "已插入" : "未插入"));
                log.AppendLine("        封面日期输入组：" + report.DateGroups + " 组");
                log.AppendLine("        文档可写（无保护、非只读）：" + (report.Unprotected ? "是" : "否"));
                // Two date groups are expected on the cover, one for release and one for
                // implementation; fewer is logged as a failure.
                if (report.DateGroups < 2)
                    failures.AppendLine("· 封面只装上 " + report.DateGroups + " 组日期输入组（发布、实施应各一组），检查文档保护是否已解除");
                if (!report.TocFieldInserted)
                    failures.AppendLine("· 骨架未插入目录域，目次页不会有内容");

                // Without a document handle the rule check cannot run, so the stage ends with a
                // failure line.
                if (skeletonDoc == null) { failures.AppendLine("· 骨架文档对象取不到"); return; }

                // 体检 → 应命中与不应命中
                CheckReport skelReport = CheckEngine.Run(skeletonDoc, rules);
                log.AppendLine(string.Format(
                    "     骨架体检：{0} 段，{1} 个问题（自动修复 {2} / 待确认 {3} / 仅报告 {4}）",
                    skelReport.ParagraphCount, skelReport.Issues.Count,
                    skelReport.CountOf(Decision.AutoFix), skelReport.CountOf(Decision.AskUser), skelReport.CountOf(Decision.ReportOnly)));

                // 骨架应命中（日常使用还需使用者动手）
                string[] mustHit = { "placeholder_left" };
                // A fresh skeleton still contains prompts for the user to fill in, so
                // placeholder_left must be reported.
                log.AppendLine("     应命中：");
                foreach (var id in mustHit)
                {
                    bool found = skelReport.Issues.Exists(i => string.Equals(i.RuleId, id, StringComparison.Ordinal));
                    log.AppendLine("          " + (found ? "✓" : "✗") + " " + id);
                    if (!found) failures.AppendLine("· 骨架应命中但未命中：" + id);
                }

                // 骨架不应命中（骨架已含这些要素）
                string[] mustNotHit =
                {
                    "cover_missing", "cover_field_missing", "toc_missing", "foreword_missing",
                    "cover_header_remnant", "indent_level", "header_number", "styles_missing"
                };
                // Each rule listed here concerns an element the skeleton already provides, so any
                // hit counts as a failure.
                log.AppendLine("     不应命中（骨架已含这些要素）：");
                foreach (var id in mustNotHit)
                {
                    // Find only tells whether the rule fired; the loop below then logs every
                    // matching issue's message so the cause is visible.
                    var found = skelReport.Issues.Find(i => string.Equals(i.RuleId, id, StringComparison.Ordinal));
                    bool present = found != null;
                    log.AppendLine("          " + (present ? "✗" : "✓") + " " + id);
                    if (present)
                    {
                        failures.AppendLine("· 骨架不应命中却命中：" + id);
                        foreach (var issue in skelReport.Issues)
                            if (string.Equals(issue.RuleId, id, StringComparison.Ordinal))
                                log.AppendLine("              → " + issue.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the message goes to log and failures; the full exception goes to the
                // diagnostic log.
                log.AppendLine("     ✗ 骨架验证异常：" + ex.Message);
                failures.AppendLine("· 骨架验证异常：" + ex.Message);
                Diag.Log("SelfTest：骨架验证异常：" + ex);
            }
            finally
            {
                // 自检生成的骨架在此收掉，避免多开几份骨架。
                if (skeletonDoc != null)
                {
                    // Closed without saving so repeated self-checks do not leave skeleton windows
                    // open.
                    try { skeletonDoc.Close(0 /* wdDoNotSaveChanges */); }
                    catch (Exception ex) { Diag.Log("SelfTest：关闭骨架文档失败：" + ex.Message); }
                }
            }
        }

        /// <summary>
        /// Counts non-blank lines after splitting on '\n'; trimming removes the trailing '\r' of
        /// AppendLine. For example "· a\r\n· b\r\n" splits into "· a\r", "· b\r" and "", giving 2.
        /// </summary>
        private static int CountLines(string text)
        {
            int count = 0;
            // Blank lines are skipped, so an empty string gives 0.
            foreach (var line in text.Split('\n'))
                if (line.Trim().Length > 0) count++;
            return count;
        }

        /// <summary>
        /// 规则用的词法、标题识别纯函数回归。
        /// 助动词容易与普通汉字相连（不得已、可能、应用），
        /// 标题识别容易把引言分条编号当成章编号；
        /// 改动词表或标题识别后在这里复核。
        /// </summary>
        private static void RunPatternRegression(StringBuilder log, StringBuilder failures)
        {
            // Each case compares one pure function's output with a fixed expectation and logs ✓ or
            // ✗; a mismatch adds a failure line with the input, the expected value and, where
            // available, the actual value.
            log.AppendLine("[0] 词法回归：");
            // Cases come in pairs: the same character sequence as a real modal word and inside an
            // ordinary word, so both false hits and misses are caught.
            CheckModalCase(log, failures, "试验设备不得超期使用。", "不得", true, "禁止型“不得”应命中");
            CheckModalCase(log, failures, "这是不得已的办法。", "不得", false, "“不得已”不应命中");
            CheckModalCase(log, failures, "操作人员不可擅自开机。", "不可", true, "禁止型“不可”应命中");
            CheckModalCase(log, failures, "这是不可逆反应。", "不可", false, "“不可逆”不应命中");
            CheckModalCase(log, failures, "本文件适用于可移动式设备。", "可", false, "“可移动”不应命中");
            CheckModalCase(log, failures, "设备应可靠接地。", "可", false, "“可靠”不应命中");
            CheckModalCase(log, failures, "请注意本文件的内容可能涉及专利。", "可", false, "“可能”不应命中");
            CheckModalCase(log, failures, "本文件的应用范围包括饲料。", "应", false, "“应用”不应命中");
            CheckModalCase(log, failures, "采取应对措施。", "应", false, "“应对”不应命中");
            CheckModalCase(log, failures, "试验前应检查设备。", "应", true, "要求型“应”应命中");
            CheckModalCase(log, failures, "必要时可使用备用电源。", "可", true, "允许型“可”应命中");

            // A clause number starting with 0 belongs to the introduction and must not be matched
            // as a chapter heading.
            CheckClauseHead(log, failures, "0.1 背景", false, "引言 0.1 不是章编号");
            CheckClauseHead(log, failures, "1 范围", true, "“1 范围”应识别为章");
            CheckClauseHead(log, failures, "第 3 章", true, "“第 3 章”应识别为章");
            CheckBuiltinHeading(log, failures, "标题 1", 1, "Word 内置“标题 1”");
            CheckBuiltinHeading(log, failures, "Heading 2", 2, "Word 内置“Heading 2”");
            // Expected -1 means the style name must not be recognised as a heading at all.
            CheckBuiltinHeading(log, failures, "标题10", -1, "正文大纲级别不是标题");
            CheckHeadingTitle(log, failures, "1 范围", "范围", "去掉章编号");
            CheckHeadingTitle(log, failures, "3.1 术语", "术语", "去掉条编号");
            // Expected output equals the input, so introduction numbering is kept in the title.
            CheckHeadingTitle(log, failures, "0.1 背景", "0.1 背景", "引言分条编号不按章剥离");
        }

        /// <summary>样式名识别回归；expected 为 -1 表示不是标题。</summary>
        private static void CheckBuiltinHeading(StringBuilder log, StringBuilder failures,
            string styleName, int expected, string description)
        {
            // The actual level is compared as a plain integer, so -1 for "not a heading" must
            // match exactly.
            var actual = DocSnapshot.BuiltinHeadingLevel(styleName);
            bool ok = actual == expected;
            log.AppendLine("     " + (ok ? "✓" : "✗") + " " + description);
            if (!ok) failures.AppendLine("· 标题识别回归失败：" + description
                + "（样式“" + styleName + "”，期望 " + expected + "，实际 " + actual + "）");
        }

        private static void CheckHeadingTitle(StringBuilder log, StringBuilder failures,
            string text, string expected, string description)
        {
            var actual = DocSnapshot.HeadingTitle(text);
            // Ordinal comparison, so any leftover space or number in the title makes the case
            // fail.
            bool ok = string.Equals(actual, expected, StringComparison.Ordinal);
            log.AppendLine("     " + (ok ? "✓" : "✗") + " " + description);
            if (!ok) failures.AppendLine("· 标题文字回归失败：" + description
                + "（文本“" + text + "”，期望“" + expected + "”，实际“" + actual + "”）");
        }

        private static void CheckModalCase(StringBuilder log, StringBuilder failures,
            string text, string word, bool expected, string description)
        {
            // The out value from ContainsModal is discarded; only the boolean result is tested.
            bool ok = CheckEngine.ContainsModal(text, word, out _) == expected;
            log.AppendLine("     " + (ok ? "✓" : "✗") + " " + description);
            if (!ok) failures.AppendLine("· 词法回归失败：" + description
                + "（文本“" + text + "”，词“" + word + "”，期望 " + (expected ? "命中" : "不命中") + "）");
        }

        private static void CheckClauseHead(StringBuilder log, StringBuilder failures,
            string text, bool expected, string description)
        {
            // Uses the shared ClauseHead regex directly, so this checks the same pattern the rules
            // use.
            bool ok = GBTHelper.Core.Patterns.ClauseHead.IsMatch(text) == expected;
            log.AppendLine("     " + (ok ? "✓" : "✗") + " " + description);
            if (!ok) failures.AppendLine("· 词法回归失败：" + description
                + "（文本“" + text + "”" + (expected ? "应命中" : "不应命中") + "）");
        }

        /// <summary>
        /// Each entry matches a defect planted in BuildSampleDocument or an element the sample
        /// deliberately lacks, such as the cover, table of contents, introduction, bibliography,
        /// header number and page number.
        /// </summary>
        private static List<Expectation> MustHitRules()
        {
            return new List<Expectation>
            {
                new Expectation { RuleId = "modal_word", Description = "要求性助动词「必须」" },
                new Expectation { RuleId = "loose_word", Description = "模糊表述「尽量」" },
                new Expectation { RuleId = "legal_term", Description = "法律法规用语" },
                new Expectation { RuleId = "vague_prompt", Description = "模糊引用提示「详见」" },
                new Expectation { RuleId = "list_prefix_symbol", Description = "禁用列项符号 •" },
                new Expectation { RuleId = "list_lead", Description = "列项缺少引导语（前段以逗号收尾）" },
                new Expectation { RuleId = "terms_forbidden_word", Description = "术语条目中的要求性助动词" },
                new Expectation { RuleId = "abbrev_order", Description = "缩略语未按字母排序" },
                new Expectation { RuleId = "normative_intro", Description = "规范性引用文件缺固定引导语" },
                new Expectation { RuleId = "forbidden_section", Description = "禁止使用的要素标题「摘要」" },
                new Expectation { RuleId = "halfwidth_punct", Description = "中文中的半角标点" },
                new Expectation { RuleId = "trailing_space", Description = "段落首尾多余空格" },
                new Expectation { RuleId = "heading_skip_level", Description = "条款层次跳跃" },
                new Expectation { RuleId = "cover_missing", Description = "文档没有封面页" },
                new Expectation { RuleId = "toc_missing", Description = "文档没有目次页" },
                new Expectation { RuleId = "intro_missing", Description = "文档没有引言页" },
                new Expectation { RuleId = "bibliography_missing", Description = "文档没有参考文献页" },
                new Expectation { RuleId = "header_number", Description = "页眉里没有标准编号" },
                new Expectation { RuleId = "page_number_format", Description = "页脚里没有页码" },
                new Expectation { RuleId = "page_margins", Description = "默认页面设置不是 GB/T 1.1 版心" },
                new Expectation { RuleId = "placeholder_left", Description = "文中有未填写的占位提示" }
            };
        }

        /// <summary>
        /// Each entry matches something the sample deliberately contains: styles installed, the
        /// scope, reference and terms chapters, a scope written as statements only, and a foreword.
        /// </summary>
        private static List<Expectation> MustMissRules()
        {
            return new List<Expectation>
            {
                new Expectation { RuleId = "styles_missing", Description = "样例已装样式，不应再报样式缺失" },
                new Expectation { RuleId = "required_section", Description = "样例已含范围/引用文件/术语三要素" },
                new Expectation { RuleId = "scope_requirement", Description = "范围只用陈述句式，不含要求型条款" },
                new Expectation { RuleId = "foreword_missing", Description = "样例已写前言，不应报缺前言" }
            };
        }

        /// <summary>
        /// 构造样例文档。全部通过 COM 动态调用逐段追加并套用样式。
        /// </summary>
        private static void BuildSampleDocument(dynamic doc)
        {
            // The paragraph order matters: several rules look at a paragraph together with its
            // neighbours or its chapter.
            Append(doc, "测试标准名称", "GBalritro_正文标准名称");
            Append(doc, "前言", "GBalritro_前言、引言标题");
            Append(doc, "本文件按照 GB/T 1.1-2020 的规则起草。", "GBalritro_标准正文");
            Append(doc, "范围", "GBalritro_章标题");
            Append(doc, "本文件规定了防护装置的试验方法和检验规则。", "GBalritro_标准正文");
            Append(doc, "本文件适用于各类机械防护装置。", "GBalritro_标准正文");
            Append(doc, "规范性引用文件", "GBalritro_章标题");
            // The reference chapter lists a document without the fixed introductory sentence,
            // which is what normative_intro should report.
            Append(doc, "GB/T 191 包装储运图示标志", "GBalritro_标准正文");
            Append(doc, "术语和定义", "GBalritro_章标题");
            Append(doc, "下列术语和定义适用于本文件。", "GBalritro_标准正文");
            // A term entry containing 必须, the case for terms_forbidden_word.
            Append(doc, "3.1 防护装置 必须能承受规定冲击的装置。", "GBalritro_术语条一");
            Append(doc, "缩略语", "GBalritro_章标题");
            Append(doc, "下列缩略语适用于本文件。", "GBalritro_标准正文");
            // TEST precedes ANSI, so the abbreviation list is out of alphabetical order.
            Append(doc, "TEST 试验缩略语", "GBalritro_标准正文");
            Append(doc, "ANSI 美国国家标准学会", "GBalritro_标准正文");
            Append(doc, "试验方法", "GBalritro_章标题");
            Append(doc, "试验设备必须有有效的检定证书，详见第 3 章的规定。", "GBalritro_标准正文");
            // Ends with a comma and is immediately followed by a • item, covering both list_lead
            // and list_prefix_symbol.
            Append(doc, "试验条件包括，", "GBalritro_标准正文");
            Append(doc, "• 第一项试验条件。", "GBalritro_破折号列项");
            Append(doc, "本试验可能涉及法律责任问题。", "GBalritro_标准正文");
            Append(doc, "试验结果应尽量准确。", "GBalritro_标准正文");
            // A half-width comma between Chinese characters, the case for halfwidth_punct.
            Append(doc, "中文,带半角逗号的段落。", "GBalritro_标准正文");
            AppendTrailingSpaceParagraph(doc, "尾部带空格的段落。", "GBalritro_标准正文");
            Append(doc, "4.1 试验条件", "GBalritro_一级条标题");
            Append(doc, "4.1.1.1 试验环境", "GBalritro_三级条标题");
            Append(doc, "试验环境温度为 23 ℃±5 ℃。", "GBalritro_标准正文");
            Append(doc, "摘要", "GBalritro_章标题");
            Append(doc, "本部分是多余的要素。", "GBalritro_标准正文");
            // An unfilled bracketed prompt, the case for placeholder_left.
            Append(doc, "[请按实际情况修改：标准编号，如 GB/T ×××××—××××]", "GBalritro_标准正文");
            Append(doc, "本文件由×××提出。", "GBalritro_标准正文");
        }

        /// <summary>追加一段带尾随空格的正文，复现「段首尾空格」缺陷用。</summary>
        private static void AppendTrailingSpaceParagraph(dynamic doc, string text, string styleName)
        {
            // Styles the paragraph first and then rewrites its text, so the trailing spaces are
            // added after the style is set.
            int idx = Append(doc, text, styleName);
            // Append returns -1 on failure, so nothing is rewritten when the paragraph was never
            // created.
            if (idx <= 0) return;
            try
            {
                WordBridge.SetParagraphText(doc, idx, text + "  ");
                // Reads the text back without the paragraph mark and logs its length, so the log
                // shows whether the two spaces survived in the document.
                string roundTrip = WordBridge.GetParagraphText(doc, idx).Replace("\r", string.Empty);
                Diag.Log("SelfTest：尾随空格段落原文=[" + roundTrip + "]，长度 " + roundTrip.Length);
            }
            catch (Exception ex) { Diag.Log("SelfTest：构造尾随空格失败：" + ex.Message); }
        }

        /// <summary>
        /// 追加一段，返回它的段落序号；失败返回 -1（已写入诊断日志）。
        /// 在文档末尾追加后，若最后一段是空的尾随段落记号，
        /// 新追加的段落取其前一段。
        /// </summary>
        private static int Append(dynamic doc, string text, string styleName)
        {
            try
            {
                // The text ends with "\r", so each call adds one paragraph break.
                doc.Content.InsertAfter(text + "\r");

                var paragraphs = doc.Paragraphs;
                int count = (int)paragraphs.Count;
                // Starts by assuming the new paragraph is the last one in the document.
                int idx = count;
                string ownText = WordBridge.GetParagraphText(doc, idx).Replace("\r", string.Empty).Trim();
                // If the last paragraph is empty, for example 5 paragraphs with number 5 blank,
                // the new text is number 4; with only one paragraph the index stays at 1.
                if (ownText.Length == 0 && count > 1) idx = count - 1;
                // An empty or null style name leaves the paragraph's current style in place.
                if (!string.IsNullOrEmpty(styleName)) paragraphs[idx].Style = styleName;
                return idx;
            }
            catch (Exception ex)
            {
                Diag.Log("SelfTest：追加段落失败（" + text + "）：" + ex.Message);
                // -1 signals failure to callers such as AppendTrailingSpaceParagraph; the sample
                // build carries on with the next paragraph.
                return -1;
            }
        }
    }
}
