/*
 * Checks a Word document against the active rule set and can then apply the fixes the report marks
 * as automatic; it also handles the ribbon's formula-number command. RunFullCheck first logs the
 * active document, then sets the busy flags and locks window input while three best-effort
 * preprocessing steps run, each logging its failure and carrying on. The check engine then runs
 * under a progress window. The resulting report is stored in AppState.LastReport before any
 * fixing. When autoFix is true, AutoFix issues are applied one by one inside a batch write scope,
 * after the busy flags have been cleared.
 */
using System;
using System.Windows.Forms;
using Microsoft.Office.Core;

namespace GBTHelper
{
    public partial class GBTHelperRibbon : IRibbonExtensibility
    {
        /// <summary>
        ///  体检一遍原文、生成报告。
        ///  autoFix：true 时按报告里的自动修复项改文；false 时只读（仅供查看问题 / 导出报告使用）。
        /// </summary>
        private Rules.CheckReport RunFullCheck(dynamic doc, bool autoFix)
        {
            // 体检前记录体检目标（诊断信息）
            StripNormalTemplateDocument();

            // 当前生效的规则集
            var rules = Core.AppState.Rules;

            // 体检「走之前锁住输入」：finally 里统一解锁
            _busy = true;
            Core.AppState.Busy = true;
            Rules.CheckReport report;
            // The timer starts before preprocessing and the progress window, so the logged check
            // time covers those steps too, not only CheckEngine.Run.
            var checkStart = DateTime.UtcNow;
            using (Core.WindowInputLock.Begin(Core.WordBridge.Application))
            {
                try
                {
                    // 0) 预处理：同步正文页名称
                    try { Core.SkeletonBuilder.SyncBodyNameFromCover(doc); }
                    catch (Exception ex) { Diag.Log("RunFullCheck：同步正文页名称失败（继续体检）：" + ex.Message); }

                    // 规范化前言标题
                    try { Core.WordBridge.NormalizeFrontTitles(doc); }
                    catch (Exception ex) { Diag.Log("RunFullCheck：规范化前言标题失败（继续体检）：" + ex.Message); }

                    // 先移走正文末尾的终结线再体检
                    try { Core.WordBridge.TrimBodyEndingLine(doc); }
                    catch (Exception ex) { Diag.Log("RunFullCheck：删除图片终结线失败（继续体检）：" + ex.Message); }

                    // 1) 体检（只读）
                    using (var progress = new Ui.ProgressForm("正在体检全文"))
                    {
                        progress.Begin();
                        progress.ShowOnTop();
                        // A report is still produced when the user cancels, and the finish message
                        // tells the two outcomes apart.
                        report = Rules.CheckEngine.Run(doc, rules, progress);   // 传入进度窗：可中止
                        Diag.Log($"RunFullCheck：体检计算耗时 {(int)(DateTime.UtcNow - checkStart).TotalMilliseconds} ms（{report.ParagraphCount} 段）");
                        progress.Finish(progress.Cancelled ? "已中止体检" : string.Format("体检完成 · {0} 段，{1} 个问题", report.ParagraphCount, report.Issues.Count));
                    }
                }
                finally { _busy = false; Core.AppState.Busy = false; }
            }
            // The report is stored even in read-only mode, and the issues the fix loop marks later
            // belong to this same object.
            Core.AppState.LastReport = report;
            Diag.Log($"RunFullCheck：{report.FileName} 共 {report.ParagraphCount} 段，发现 {report.Issues.Count} 个问题（严重 {report.CountOf(Rules.Severity.Error)} / 警告 {report.CountOf(Rules.Severity.Warning)} / 提示 {report.CountOf(Rules.Severity.Info)}；自动修复 {report.CountOf(Rules.Decision.AutoFix)} / 待确认 {report.CountOf(Rules.Decision.AskUser)} / 仅报告 {report.CountOf(Rules.Decision.ReportOnly)}）");

            if (!autoFix) return report;   // 仅看问题 / 导出报告：不改文

            // 2) 按报告里的自动修复项改文（批量写入）
            int fixedCount = 0;
            var fixStart = DateTime.UtcNow;
            using (Core.WordBridge.BatchWriteScope(doc))
            {
                foreach (var issue in report.Issues)
                {
                    // AskUser and ReportOnly issues are left untouched here.
                    if (issue.Decision != Rules.Decision.AutoFix) continue;
                    Rules.FixOutcome fix = Rules.FixEngine.Apply(doc, issue, rules);
                    // A fix may hand back a replacement document, and every later fix in the loop
                    // works on that document.
                    if (fix.Document != null) doc = fix.Document;
                    if (fix.Applied)
                    {
                        // Marking the issue in place means readers of LastReport can see which
                        // items were fixed and why.
                        issue.Fixed = true;
                        issue.FixNote = fix.Note;
                        fixedCount++;
                    }
                    else if (!string.IsNullOrEmpty(fix.Note))
                    {
                        // A failed fix with an empty note leaves no trace in the log.
                        Diag.Log($"RunFullCheck：{issue.RuleId}@第{issue.ParagraphNumber}段未修复：{fix.Note}");
                    }
                }
            }
            // Seconds are truncated, so a 1.9 s run logs as 1 s.
            Diag.Log($"RunFullCheck：自动修复 {fixedCount} 处，用时 {(int)((DateTime.UtcNow - fixStart).TotalSeconds)} s");
            return report;
        }

        /// <summary>
        ///  体检前记录当前激活文档的描述（诊断信息）。
        /// </summary>
        private static void StripNormalTemplateDocument()
        {
            // Every exception is swallowed, so a diagnostic failure can never stop the check.
            try   // 诊断信息：不能让未预料异常把体检流程一起打断
            {
                var activeDoc = Core.WordBridge.ActiveDocument();
                if (activeDoc != null)
                    Diag.Log("体检目标：" + Core.WordBridge.Describe(activeDoc));
            }
            catch (Exception ex) { Diag.Log("静默忽略 [GBTHelperRibbon.cs:1253 诊断信息失败不影响体检]：" + ex.Message); }
        }

        /// <summary>  插入公式编号。</summary>
        public void OnInsertFormulaNumber(IRibbonControl control)
        {
            // The handler returns at once when GuardBusy reports the add-in as busy.
            if (GuardBusy("公式编号")) return;
            try
            {
                if (Core.WordBridge.ActiveDocument() == null)
                {
                    ShowInfo("公式编号", "当前没有打开的文档，请先新建或打开一个文件。");
                    return;
                }
                // On success the message only goes to the log; on failure the user sees it.
                if (Core.WordBridge.InsertFormulaNumber(out string msg))
                    Diag.Log("OnInsertFormulaNumber：" + msg);
                else
                    ShowInfo("公式编号", msg);
            }
            catch (Exception ex) { ShowError("公式编号", ex); }
        }
    }
}
