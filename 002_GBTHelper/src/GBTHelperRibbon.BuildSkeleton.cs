/*
 * Builds a standard-document skeleton, explains that layout locking is gone, and saves the active
 * document under its standard name. BuildSkeleton sets the shared AppState.Busy flag, locks window
 * input and shows a marquee progress form while SkeletonBuilder.Build runs, then clears the flag.
 * After the progress form closes it reports either a failure or a summary plus detail text.
 * OnSaveAsStandardName reads the standard name, turns it into a file name, saves as .docx through
 * a dialog, then reopens the saved file and reports whether page numbering was written.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Timers;
using System.Windows.Forms;
using Microsoft.Office.Core;
using GBTHelper.Core;
using GBTHelper.Ui;
using Word = GBTHelper.Core.WordBridge;

namespace GBTHelper
{
    public partial class GBTHelperRibbon : IRibbonExtensibility
    {
        /// <summary>统一生成入口：一次生成封面、前言/引言、目次、正文起始页。</summary>
        private void BuildSkeleton(TemplateInfo info)
        {
            // Refusing while another long run is active keeps two operations off the document at
            // once; returning here leaves the flag untouched.
            if (AppState.Busy)
            {
                ShowInfo("正在忙", "正在执行全文体检或批量修复，请等它结束后再试。");
                return;
            }
            AppState.Busy = true;
            string warning;
            SkeletonReport report;
            // Nested usings dispose inner first, so the progress form closes before the input lock
            // is released; the cast lets whatever Begin returns sit in a using block.
            using ((IDisposable)WindowInputLock.Begin(Word.Application))
            using (var pf = new ProgressForm("正在生成标准文件"))
            {
                pf.Begin();
                pf.SetMarquee(true);   // 装配页面时长度说不准，只显示“在干活”，不显示进度条
                pf.SetStage("正在装配封面与正文页…");
                pf.ShowOnTop();
                try
                {
                    // Build reports stage text through the pf.SetStage callback and signals
                    // failure with a null report, describing the cause in warning.
                    report = SkeletonBuilder.Build(info, out warning, pf.SetStage);
                }
                finally
                {
                    // Clearing the flag in finally matters: if Build throws, skipping it would
                    // leave every later command refused as busy.
                    AppState.Busy = false;
                }
                pf.Finish(report == null ? "生成失败" : "标准文件已生成");
            }
            // 进度条已经关掉了，对话框可以弹了（ShowResult 里带“看详情”按钮）
            if (report == null)
            {
                // warning may be null even on failure, hence the generic fallback text.
                ShowInfo("生成失败", (warning ?? "没有生成成功，请稍后重试。") +
                    "\r\n\r\n如果反复失败，可在「关于」→「打开日志目录」里查看详情。");
                return;
            }

            Diag.Log($"BuildSkeleton：已生成「{report.Template}」，页面 {report.Pages.Count} 个，" +
                    $"日期输入组 {report.DateGroups} 组，目录域 {(report.TocFieldInserted ? "已插入" : "未插入")}");

            // An explicit LockNote from the builder wins; otherwise the note is derived from the
            // Locked flag.
            var lockNote = string.IsNullOrEmpty(report.LockNote)
                ? (report.Locked ? "封面已锁定。" : "未能锁定版面。")
                : report.LockNote;
            var detail = new StringBuilder();
            detail.AppendLine("已按「" + report.Template + "」生成完整骨架。");
            detail.AppendLine();
            detail.AppendLine("生成的页面：");
            foreach (var p in report.Pages) detail.AppendLine("  · " + p);
            detail.AppendLine();
            detail.AppendLine("目录域：" + (report.TocFieldInserted ? "已插入（在目次页，可右键「更新域」刷新页码）" : "未插入"));
            // The date-picker line is added only when at least one date group was created.
            if (report.DateGroups > 0)
                detail.AppendLine("发布/实施日期：已按 GB/T 1.1 封面格式（2026-10-25 发布 / 2026-10-25 实施）" +
                    "做成 " + report.DateGroups + " 个日期选择器，已预填今天的日期；要改日期就点控件右侧的下拉箭头，在日历里选。");
            detail.AppendLine("需要填写的位置都标成「×××」，选中直接覆盖输入即可。");
            detail.AppendLine();
            detail.AppendLine("版面已自动锁定：" + lockNote);
            detail.AppendLine();
            detail.AppendLine("接下来：");
            detail.AppendLine("1. 把每一处「×××」换成实际内容（封面各字段务必填全）；");
            detail.AppendLine("2. 需要按规定格式排版时，用「要素样式 / 层次样式」套样式；");
            detail.AppendLine("3. 点「全文体检」检查是否还有不符合 GB/T 1.1-2020 的地方。");
            if (!string.IsNullOrEmpty(report.PageNumberWarning))
            {
                detail.AppendLine();
                detail.AppendLine("⚠ " + report.PageNumberWarning);
            }

            // A page-number warning both appends a pointer to the details and switches the toast
            // from Success to Warning.
            var summary = "已按「" + report.Template + "」生成 " + report.Pages.Count + " 个页面" +
                (report.TocFieldInserted ? "，目录域已插入" : "，目录域未插入")
                + "；待填位置都标成「×××」。" +
                (string.IsNullOrEmpty(report.PageNumberWarning) ? "" : " 页码体系未写入，详见“看详情”。");
            ShowResult("生成结果", "标准文件已生成", summary, detail.ToString(),
                string.IsNullOrEmpty(report.PageNumberWarning) ? ToastKind.Success : ToastKind.Warning);
        }

        /// <summary>
        /// Only shows an explanation; the catch sends any failure while showing it through
        /// ShowError.
        /// </summary>
        public void OnProtectLayout(IRibbonControl control)
        {
            try
            {
                ShowInfo("本版本没有锁定功能",
                    "插件不再锁定文档、也不再设置任何密码：封面和正文都可以直接编辑。\r\n\r\n" +
                    "如果打开的是一份旧版本（或别人）锁定过的文档，插件不会代为解锁，请自己解除：\r\n" +
                    "  审阅 → 限制编辑 → 停止保护。");
            }
            catch (Exception ex) { ShowError("文件保护已取消", ex); }
        }

// ---------------- 按规定名称保存 ----------------

        /// <summary>
        /// 从文档里读出标准名称作为默认文件名，弹出保存框另存为 .docx；取不到名称就提示原因，不擅自起名。
        /// 保存后重新打开文件，并报告页码体系是否已写入。
        /// </summary>
        public void OnSaveAsStandardName(IRibbonControl control)
        {
            if (GuardBusy("按标准名称保存")) return;
            try
            {
                var doc = Word.ActiveDocument();
                if (doc == null) { ShowInfo("按标准名称保存", "当前没有打开的文档，请先新建或打开一个文件。"); return; }

                string warn;
                string stdName = Word.ReadStandardName(doc, out warn);
                if (string.IsNullOrEmpty(stdName))
                {
                    ShowInfo("按标准名称保存", warn ?? "取不到标准名称，无法据此命名。");
                    return;
                }
                // Each character Windows rejects in file names becomes an underscore, e.g. "A/B:C"
                // becomes "A_B_C", before trimming and cutting to 80 characters.
                foreach (var ch in Path.GetInvalidFileNameChars())
                    stdName = stdName.Replace(ch, '_');
                stdName = stdName.Trim();
                if (stdName.Length > 80) stdName = stdName.Substring(0, 80);

                using (var dlg = new SaveFileDialog())
                {
                    dlg.Title = "按标准名称保存";
                    dlg.Filter = "Word 文档 (*.docx)|*.docx";
                    dlg.DefaultExt = "docx";
                    dlg.FileName = stdName + ".docx";
                    try
                    {
                        // An unsaved document has no file on disk, so the File.Exists check and
                        // the catch both leave the dialog on its default folder.
                        string cur = Convert.ToString(doc.FullName);
                        if (!string.IsNullOrEmpty(cur) && File.Exists(cur))
                            dlg.InitialDirectory = Path.GetDirectoryName(cur);
                    }
                    catch (Exception ex)
                    {
                        Diag.Log("静默忽略 [GBTHelperRibbon.cs:1861 未命名文档没有 FullName，用默认目录即可]：" + ex.Message);
                    }

                    // Cancelling the dialog ends the command without any message.
                    if (dlg.ShowDialog() != DialogResult.OK) return;
                    try
                    {
                        // 16 = wdFormatXMLDocument（.docx）。
                        doc.SaveAs2(dlg.FileName, 16);
                        Diag.Log("OnSaveAsStandardName：已保存到 " + dlg.FileName);

                        string pageNote = "";
                        bool pageNumbersApplied; string warnMsg;
                        // If the reopen yields no document but claims numbering was applied, the
                        // success note is skipped and warnMsg is shown instead; with no warning
                        // either, no note is added.
                        var newDoc = Word.ReopenPatchedFile(doc, dlg.FileName, out pageNumbersApplied, out warnMsg);
                        if (newDoc != null && pageNumbersApplied)
                            pageNote = "\r\n页码体系（前置大写罗马 / 正文阿拉伯）已写入并生效。";
                        else if (!string.IsNullOrEmpty(warnMsg))
                            pageNote = "\r\n提示：" + warnMsg;

                        ShowInfo("按标准名称保存", "已保存到：\r\n" + dlg.FileName + pageNote);
                    }
                    catch (Exception saveEx)
                    {
                        // Save and reopen errors are caught here, inside the dialog's using block,
                        // so the dialog is still disposed.
                        ShowError("按标准名称保存", saveEx);
                    }
                }
            }
            catch (Exception ex) { ShowError("按标准名称保存", ex); }
        }
    }
}
