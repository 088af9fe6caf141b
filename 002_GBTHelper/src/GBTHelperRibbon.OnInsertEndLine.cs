/*
 * Ribbon button handlers for inserting an end line at the end of the document, exporting the
 * revision-comment report, and opening settings, each wrapping its work in try/catch so errors
 * reach ShowError under the button's title. Export reuses the report cached in
 * AppState.LastReport, and only checks the active document when no cached report exists.
 */
using System;
using System.Windows.Forms;
using Microsoft.Office.Core;
using GBTHelper.Core;
using GBTHelper.Rules;
using GBTHelper.Reporting;
using GBTHelper.Ui;

namespace GBTHelper
{
    public partial class GBTHelperRibbon : IRibbonExtensibility
    {
        public void OnInsertEndLine(IRibbonControl control)
        {
            try
            {
                var doc = WordBridge.ActiveDocument();
                if (doc == null) { ShowInfo("插入终结线", "当前没有打开的文档，请先新建或打开一个文件。"); return; }
                string message, note;
                // InsertEndLine reports success by its return value; message explains a failure,
                // while note is an optional warning that is appended to the success text only when
                // non-empty.
                if (WordBridge.InsertEndLine(doc, out message, out note))
                {
                    ShowInfo("插入终结线", "已在文件末尾（最后一个要素的内容之下）插入终结线。" +
                        "\r\n\r\n终结线是居中的粗实线，长度为版心宽度的四分之一；实现上是一条只有下边框的空段落，不占用行内字符，删除该段落即可撤销。" +
                        (string.IsNullOrEmpty(note) ? string.Empty : "\r\n\r\n注意：" + note));
                }
                else
                {
                    ShowInfo("插入终结线", message);
                }
            }
            catch (Exception ex) { ShowError("插入终结线", ex); }
        }

        public void OnExportReport(IRibbonControl control)
        {
            try { ExportReport(control); }
            catch (Exception ex) { ShowError("导出意见表", ex); }
        }

        // 优先使用「自动格式化并自检」刚生成的结果；若没有，则现场对当前文档做一次检查再导出。
        void ExportReport(IRibbonControl control)
        {
            CheckReport report = AppState.LastReport;
            if (report == null)
            {
                var doc = WordBridge.ActiveDocument();
                if (doc == null) { ShowInfo("导出意见表", "当前没有打开的文档。"); return; }
                report = RunFullCheck(doc, false);
            }

            string message, plain;
            // A null path means the export failed and message says why; otherwise plain, when
            // present, is appended as a plain-text copy of the report.
            var path = ReportExporter.Export(report, out message, out plain);
            if (path == null)
            {
                ShowInfo("导出意见表", message);
            }
            else
            {
                var text = "修改意见表已导出：\r\n" + path;
                if (!string.IsNullOrEmpty(plain)) text += "\r\n\r\n纯文本版（便于粘贴到邮件或意见回复系统）：\r\n" + plain;
                ShowInfo("导出意见表", text);
            }
        }

        public void OnOpenSettings(IRibbonControl control)
        {
            // The form edits the shared AppState.Rules, and the using block disposes it once the
            // modal dialog closes.
            try { using (var form = new SettingsForm(AppState.Rules)) form.ShowDialog(); }
            catch (Exception ex) { ShowError("设置", ex); }
        }

        public void OnProbeHost(IRibbonControl control)
        {
            ProbeHostReport();
        }
    }
}
