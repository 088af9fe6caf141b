/*
 * Holds the ribbon's informational UI: an environment diagnostic report, the usage guide, the
 * about dialog, and shared helpers for info, errors, toast results and status-bar text. ShowInfo
 * and ShowError both log through Diag before showing their message box, so the log records each of
 * those dialogs. ShowResult tries a toast first and falls back to ShowInfo. StatusBar writes to
 * the host application and only logs when that fails.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Word;
using GBTHelper.Core;
using GBTHelper.Diagnostics;
using GBTHelper.Ui;
using GBTHelper.Rules;

namespace GBTHelper
{
    /// <summary>
    /// 功能区实现。
    /// </summary>
    public partial class GBTHelperRibbon : IRibbonExtensibility
    {
        /// <summary>
        /// Builds one text report with these sections: the host and its probed capabilities, active
        /// document stats, loaded rules and word lists, template extraction, the last check summary
        /// and the log path. It shows the report in a single dialog. An exception in any step goes
        /// to ShowError instead, so a partial report is never displayed.
        /// </summary>
        internal static void ProbeHostReport()
        {
            try
            {
                var sb = new System.Text.StringBuilder();
                sb.AppendLine("宿主：" + GBTHelper.Core.WordBridge.HostName);
                foreach (var line in GBTHelper.Diagnostics.InteractionLab.ProbeCapabilities())
                    sb.AppendLine("  " + line);
                sb.AppendLine();

                var probe = GBTHelper.Core.WordBridge.ActiveDocument();
                // With no active document this section shrinks to one line, and the rest of the
                // report still follows.
                if (probe == null)
                {
                    sb.AppendLine("当前没有打开的文档。");
                }
                else
                {
                    sb.AppendLine("当前文档：" + System.Convert.ToString(probe.Name));
                    sb.AppendLine("  段落数：" + System.Convert.ToString(probe.Paragraphs.Count));
                    sb.AppendLine("  「GBalritro_*」样式：" + GBTHelper.Core.WordBridge.CountStandardStyles(probe) + " 个");
                }

                sb.AppendLine();
                var r = GBTHelper.Core.AppState.Rules;
                sb.AppendLine("规则：" + r.Rules.Count + " 条（来源：" + r.SourcePath + "）");
                sb.AppendLine("词表：" + r.List("modal_words").Count + " 个助动词、" +
                              r.List("legal_terms").Count + " 个法规用语、" +
                              r.List("list_prefix_symbols").Count + " 个禁用列项符号");

                sb.AppendLine();
                sb.AppendLine("模板库：" + GBTHelper.Core.AppPaths.TemplateDir);
                // Counts template files already present on disk against the library's full list;
                // for example "3 / 5" when two local paths do not exist yet.
                int got = 0;
                foreach (var p in GBTHelper.Core.TemplateLibrary.LocalPaths())
                    if (File.Exists(p)) got++;
                sb.AppendLine("  已释放 " + got + " / " + GBTHelper.Core.TemplateLibrary.All.Length + " 个模板");
                sb.AppendLine();
                sb.AppendLine(GBTHelper.Core.AppState.LastReportSummary());
                sb.AppendLine();
                sb.AppendLine("日志：" + Diag.LogPath);
                ShowInfo("环境诊断", sb.ToString());
            }
            catch (Exception ex)
            {
                ShowError("环境诊断", ex);
            }
        }

        public void OnOpenGuide(IRibbonControl control)
        {
            ShowGuide();
        }

        internal static void ShowGuide()
        {
            ShowInfo("使用说明",
                "【推荐流程】\r\n" +
                "1. 「模板新建」→ 选一类标准，得到符合 GB/T 1.1 骨架的文件（封面、目次、前言、正文、附录，样式齐备）。\r\n" +
                "2. 正常编写内容。\r\n" +
                "3. 选中一段，用「选段套格式」把它设为章标题 / 条标题 / 列项 / 图表标题等规定格式；样式不在文档时会自动安装。\r\n" +
                "4. 点「全文体检」，按三级方式处理问题：\r\n" +
                "     · 自动修复 —— 措辞与标点的规范化，可一键批改，也能 Ctrl+Z 撤销；\r\n" +
                "     · 待确认 —— 有多种合规写法（如列项用冒号还是句号收束），弹窗让你选；\r\n" +
                "     · 仅报告 —— 悬置段、冗余标题这类需要重构内容的，只给意见不动原文。\r\n" +
                "5. 「导出意见表」生成送审用的「序号 / 章条编号 / 意见」三列表格。\r\n" +
                "\r\n" +
                "【已内置的检查】\r\n" +
                "表述层：要求性助动词（必须/需要）、法律法规与合同用语、模糊表述、模糊引用提示、术语条目中的要求性内容、范围与前言引言中的要求型条款。\r\n" +
                "结构层：必备要素完整性、要素顺序、层次跳跃、悬置段、冗余标题、采标方式一致性、列项引导语与标点、缩略语排序与使用、正文提及文件未列入引用文件或参考文献。\r\n" +
                "格式层：标准样式缺失、正文使用内置样式、直接格式覆盖、半角标点、首尾空格、禁用列项符号。\r\n" +
                "\r\n" +
                "【自定义】\r\n" +
                "「设置」里可勾选启用哪些规则，点「打开规则文件」直接编辑词表与处置方式（YAML），改完点「重新加载规则」立即生效。");
        }

        public void OnAbout(IRibbonControl control)
        {
            Diag.Log("UI：关于 GBTHelper");
            using (var form = new AboutForm()) form.ShowDialog();
        }

        private static void ShowInfo(string title, string message)
        {
            Diag.Log("UI：" + title);
            MessageBox.Show(message, "GBTHelper — " + title, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Samples the process's total CPU time, sleeps the calling thread for the given seconds,
        /// then returns the CPU seconds the whole process used meanwhile. The caller's thread is
        /// blocked for that whole time.
        /// </summary>
        private static double MeasureCpuSeconds(int seconds)
        {
            var before = System.Diagnostics.Process.GetCurrentProcess().TotalProcessorTime;
            System.Threading.Thread.Sleep(seconds * 1000);
            return (System.Diagnostics.Process.GetCurrentProcess().TotalProcessorTime - before).TotalSeconds;
        }

        /// <summary>
        /// Logs the full exception text, including its stack trace, but shows the user only its
        /// Message plus a hint to attach recent log lines.
        /// </summary>
        private static void ShowError(string title, Exception ex)
        {
            Diag.Log("UI 出错：" + title + "：" + ex);
            MessageBox.Show(ex.Message + "\r\n\r\n如果反复出现，可在「关于」→「打开日志目录」里带上最近几行反馈。",
                "GBTHelper — " + title + "出错", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>先用轻提示条显示结果，失败时改用对话框。</summary>
        private static void ShowResult(string caption, string title, string summary, string detail, ToastKind kind)
        {
            // t stays null when Toast.Show throws or returns null; in either case the detail is
            // shown in a dialog, so the user gets the toast or the dialog.
            ToastForm t = null;
            try
            {
                var target = GBTHelper.Core.WordBridge.HostWindowHandle();
                t = Toast.Show(target, kind, title, summary, 12000,
                    new[] { new ToastAction("看详情", () => ShowInfo(caption, detail)) });
            }
            catch (Exception ex)
            {
                Diag.Log("UI：轻提示条失败，改用对话框：" + ex.Message);
            }
            if (t == null) ShowInfo(caption, detail);
        }

        /// <summary>只写状态栏。</summary>
        private static void StatusBar(string message)
        {
            // Null or empty messages are ignored. The property is set late-bound, and any
            // exception from it is logged and swallowed, so callers never fail over a status
            // message.
            if (string.IsNullOrEmpty(message)) return;
            try
            {
                dynamic application = GBTHelper.Core.WordBridge.Application;
                if (application != null) application.StatusBar = message;
            }
            catch (Exception ex) { Diag.Log("状态栏提示失败（不影响功能）：" + ex.Message); }
        }
    }
}
