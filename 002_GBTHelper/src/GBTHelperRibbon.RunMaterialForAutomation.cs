/*
 * Two unattended automation runs drive the active Word document, log each step through Diag.Log
 * and stop early on failure rather than throwing. The material run prepares standard styles,
 * completes the document skeleton from the "enterprise" template, optionally saves to the path in
 * GBTHELPER_AUTORUN_OUT, runs a full check, writes a readable listing of the check beside that
 * path through DumpReport, then exports a PDF. The report run performs the same check and exports
 * an opinion table to that path, using environment overrides for company, standard name and
 * number, then exports a PDF.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using GBTHelper.Core;
using GBTHelper.Rules;
using Microsoft.Office.Core;
using Word = Microsoft.Office.Interop.Word;

namespace GBTHelper
{
    public partial class GBTHelperRibbon : IRibbonExtensibility
    {

        // 自动化出图：准备文档 → 补齐要素 →（可选另存）→ 全文体检 → 把体检结果清单写到 outPath 旁边的 .体检结果.txt，再导出 PDF。
        private void RunMaterialForAutomation()
        {
            // Declared outside the try so it is usable afterwards; the catch always returns, so
            // document is assigned past this block.
            dynamic document;
            string error = null;
            try
            {
                document = WordBridge.ActiveDocument();
                if (ReferenceEquals(document, null)) { Diag.Log("AutoRun：没有打开的文档，跳过 material。"); return; }
                int added; string missing;
                WordBridge.EnsureStandardStyles(document, out added, out missing);
                Diag.Log("AutoRun：样式准备 —— " + added + " 个标准样式" + (string.IsNullOrEmpty(missing) ? string.Empty : "（" + missing + "）"));
            }
            catch (Exception ex) { Diag.Log("AutoRun：准备文档失败：" + ex.Message); return; }
            // A null report signals failure, with the reason in error; later steps are skipped.
            SkeletonReport skeleton = SkeletonBuilder.CompleteDocument(document, TemplateLibrary.Find("enterprise"), out error);
            if (skeleton == null) { Diag.Log("AutoRun：补齐要素失败 —— " + error); return; }
            Diag.Log(string.Format("AutoRun：要素补齐完成 —— 新增页面 {0} 个（{1}），日期输入组 {2} 组，更新目次 {3}",
                skeleton.Pages.Count, string.Join("、", skeleton.Pages), skeleton.DateGroups, skeleton.TocUpdated ? "是" : "否"));
            // This single variable is both the save target and the base path for the listing; when
            // unset, nothing is saved or listed, but the check and PDF export still run.
            string autoSave = System.Environment.GetEnvironmentVariable("GBTHELPER_AUTORUN_OUT");
            if (!string.IsNullOrEmpty(autoSave))
            {
                // A failed save is only logged, so the check and the listing continue with the
                // same path.
                try { document.SaveAs2(autoSave); Diag.Log("AutoRun：完整标准已另存为 " + autoSave); }
                catch (Exception ex) { Diag.Log("AutoRun：另存失败：" + ex.Message); }
            }
            CheckReport result = RunFullCheck(document, false);
            if (result == null) { Diag.Log("AutoRun：全文体检没有返回结果。"); return; }
            DumpReport(result, autoSave);
            ExportPdf(document, "完整标准");
        }

        // 把体检结果写成同目录下的可读清单。
        private static void DumpReport(CheckReport report, string outPath)
        {
            // No output path means no listing is written.
            if (string.IsNullOrEmpty(outPath)) return;
            try
            {
                var sb = new StringBuilder();
                sb.AppendLine("【全文体检结果】文件：" + report.FileName);
                sb.AppendLine(string.Format("段落 {0} 段；问题 {1} 个（严重 {2} / 警告 {3} / 提示 {4}）",
                    report.ParagraphCount, report.Issues.Count,
                    report.CountOf(Severity.Error), report.CountOf(Severity.Warning), report.CountOf(Severity.Info)));
                sb.AppendLine(string.Format("处置分布：自动修复 {0} / 待确认 {1} / 仅报告 {2}",
                    report.CountOf(Decision.AutoFix), report.CountOf(Decision.AskUser), report.CountOf(Decision.ReportOnly)));
                // The cancellation notice follows the summary counts, so a reader sees that those
                // counts are partial.
                if (report.Cancelled)
                {
                    sb.AppendLine();
                    sb.AppendLine("⚠ 本次体检已被用户中止，以上结果不完整（部分规则未执行），请重新体检。");
                }
                if (report.Warnings.Count > 0)
                {
                    sb.AppendLine();
                    sb.AppendLine("警告：");
                    foreach (string w in report.Warnings) sb.AppendLine("  · " + w);
                }
                sb.AppendLine();
                sb.AppendLine("明细（序号 | 位置 | 严重度 | 规则 | 处置 | 问题）");
                int n = 0;
                foreach (Issue issue in report.Issues)
                {
                    n++;
                    // {0,3} right-aligns the running number in three characters; an empty location
                    // label falls back to the paragraph number, e.g. "第 12 段".
                    sb.AppendLine(string.Format("{0,3} | {1} | {2} | {3} | {4} | {5}",
                        n, string.IsNullOrEmpty(issue.LocationLabel) ? "第 " + issue.ParagraphNumber + " 段" : issue.LocationLabel,
                        issue.SeverityLabel, issue.RuleId, issue.DecisionLabel, issue.Message));
                    // Line breaks in the suggestion become spaces so every entry keeps its
                    // one-line layout.
                    if (!string.IsNullOrEmpty(issue.Suggest))
                        sb.AppendLine("     建议：" + issue.Suggest.Replace("\r", " ").Replace("\n", " "));
                }
                // Only the last extension is replaced, so C:\out\std.docx yields
                // C:\out\std.体检结果.txt next to the saved document.
                string path = Path.ChangeExtension(outPath, ".体检结果.txt");
                // The true flag writes a UTF-8 byte order mark, which lets plain text viewers
                // detect the encoding of the Chinese text.
                File.WriteAllText(path, sb.ToString(), new UTF8Encoding(true));
                Diag.Log("AutoRun：体检结果清单已写出 " + path);
            }
            catch (Exception ex) { Diag.Log("AutoRun：写出体检结果失败：" + ex.Message); }
        }

        // 自动化出意见表：全文体检后按环境变量导出意见表，成功后再把活动文档导出 PDF。
        private void RunReportForAutomation()
        {
            dynamic document = WordBridge.ActiveDocument();
            if (ReferenceEquals(document, null)) { Diag.Log("AutoRun：没有打开的文档，跳过 report。"); return; }
            CheckReport result = RunFullCheck(document, false);
            if (result == null) { Diag.Log("AutoRun：全文体检没有返回结果。"); return; }
            string outPath = System.Environment.GetEnvironmentVariable("GBTHELPER_AUTORUN_OUT");
            if (string.IsNullOrEmpty(outPath)) { Diag.Log("AutoRun：未设 GBTHELPER_AUTORUN_OUT，跳过意见表导出。"); return; }
            // Company defaults to empty, while an unset or empty name or number falls back to what
            // the check read from the document.
            string company = System.Environment.GetEnvironmentVariable("GBTHELPER_AUTORUN_COMPANY") ?? string.Empty;
            string standardName = System.Environment.GetEnvironmentVariable("GBTHELPER_AUTORUN_STDNAME");
            if (string.IsNullOrEmpty(standardName)) standardName = result.StandardName;
            string standardNumber = System.Environment.GetEnvironmentVariable("GBTHELPER_AUTORUN_STDNUM");
            if (string.IsNullOrEmpty(standardNumber)) standardNumber = result.StandardNumber;
            string error, textPath;
            string saved = GBTHelper.Reporting.ReportExporter.ExportTo(result, outPath, company, standardName, standardNumber, out error, out textPath);
            // saved is null on failure, and then error explains why; the text version is logged
            // only when one was produced.
            Diag.Log("AutoRun：意见表导出 —— " + (saved ?? "失败：" + error) + (textPath != null ? "；文本版 " + textPath : string.Empty));
            if (saved == null) return;
            // The active document is read again here, so the PDF comes from whichever document is
            // active after the export.
            dynamic active = WordBridge.ActiveDocument();
            if (active != null) ExportPdf(active, "修改意见表");
        }
    }
}
