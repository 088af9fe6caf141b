/*
 * Implements the full-document check command and the command that reopens the last check's issue
 * list. OnFullCheck runs the check and reads its outcome from AppState.LastReport. OnShowIssueList
 * reuses that stored report only after confirming it belongs to the active document. GuardBusy
 * lets other commands refuse to run while a check or batch fix is in progress.
 */
using System;
using System.Windows.Forms;
using Microsoft.Office.Core;
using GBTHelper.Core;
using GBTHelper.Rules;
using GBTHelper.Ui;

namespace GBTHelper
{
    public partial class GBTHelperRibbon
    {
        // ---- 全文体检 ----
        public void OnFullCheck(IRibbonControl control)
        {
            // A click while work is running is ignored silently, unlike GuardBusy, which tells the
            // user why.
            if (_busy || AppState.Busy) return;
            try
            {
                dynamic doc = WordBridge.ActiveDocument();
                if (doc == null)
                {
                    ShowInfo("全文体检", "当前没有打开的文档，请先新建或打开一个文件。");
                    return;
                }
                RunFullCheck(doc, false);
                // RunFullCheck hands back its result through AppState.LastReport, not a return
                // value; a null report ends the command with no further message.
                CheckReport report = AppState.LastReport;
                if (report == null) return;

                if (report.Issues.Count == 0)
                {
                    ShowInfo("全文体检",
                        "体检完成，未发现不符合 GB/T 1.1-2020 的问题。\r\n\r\n" +
                        "文件：" + report.FileName + "\r\n" +
                        "段落数：" + report.ParagraphCount + "\r\n" +
                        "检查规则：" + AppState.Rules.Rules.Count + " 条");
                    return;
                }

                using (IssueListForm form = new IssueListForm(report))
                {
                    form.ShowDialog();
                }
            }
            catch (Exception ex) { ShowError("全文体检", ex); }
        }

        // ---- 问题清单 ----
        public void OnShowIssueList(IRibbonControl control)
        {
            try
            {
                if (AppState.LastReport == null)
                {
                    ShowInfo("问题清单", "暂无体检结果。\r\n\r\n请先点「全文体检」。");
                    return;
                }
                dynamic doc = WordBridge.ActiveDocument();
                // Keeps one document's issues from being shown against another; the report stores
                // the checked document's path and name for this comparison.
                if (!WordBridge.SameDocument(doc, AppState.LastReport.DocumentPath, AppState.LastReport.DocumentName))
                {
                    // An unsaved document has an empty path, so the message names it by document
                    // name instead.
                    string target = string.IsNullOrEmpty(AppState.LastReport.DocumentPath)
                        ? "「" + AppState.LastReport.DocumentName + "」（未保存的文档）"
                        : "「" + AppState.LastReport.DocumentPath + "」";
                    MessageBox.Show("上次体检针对的是 " + target + "，当前文档不是它。\r\n\r\n" +
                                    "为避免把 A 文档的问题套到 B 文档上，请切换回原文档，或对当前文档重新执行「全文体检」。",
                                    "GBTHelper — 文档不匹配", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                using (IssueListForm form = new IssueListForm(AppState.LastReport))
                {
                    form.ShowDialog();
                }
            }
            catch (Exception ex) { ShowError("问题清单", ex); }
        }

        /// <summary>
        /// Returns true, after telling the user to wait, when the shared busy flag is set; callers
        /// are expected to abort on true.
        /// </summary>
        private bool GuardBusy(string action)
        {
            if (AppState.Busy)
            {
                ShowInfo(action, "正在执行体检或批量修复，请等它结束后再操作。");
                return true;
            }
            return false;
        }
    }
}
