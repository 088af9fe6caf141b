/*
 * Builds a skeleton document from the "national" template, or from the first template if that one
 * is not found, then deletes only its table-of-contents page. The document's state, sections and
 * Open XML are recorded into the shared report and outDir before and after the delete. The result
 * is saved as .docx and .pdf, and the document is closed without saving once it has been opened.
 */
using System;
using System.IO;
using System.Text;
using GBTHelper.Core;

namespace GBTHelper.Diagnostics
{
    internal static partial class InteractionLab
    {
        /// <summary>只删目录页、不做任何重建，先确认「删除」本身是否干净。kind 只用于标记输出。结果单独写进一份文档。</summary>
        private static void LabDeleteOne(StringBuilder report, string outDir, string kind)
        {
            dynamic app = WordBridge.Application;
            string err;
            var template = TemplateLibrary.Find("national") ?? TemplateLibrary.All[0];
            if (SkeletonBuilder.Build(template, out err) == null)
            {
                report.AppendLine("[delete" + kind + "] 骨架生成失败：" + err);
                return;
            }
            // Build's return value is only checked for null, so the document it produced is taken
            // from the active document.
            dynamic doc = app.ActiveDocument;
            try
            {
                ReportDocState(doc, report, "[delete" + kind + "] 删除前");
                ReportSections(doc, report, "    分节");
                DumpOpenXml(doc, Path.Combine(outDir, "lab_deleteonly_" + kind + "_before.xml"), report);
                // The after-state is dumped even when ok is false, so a failed delete still leaves
                // a record.
                bool ok = SkeletonBuilder.DeleteTocPage(doc, out err);
                // err may be null, and double line breaks become " / " so the message stays on one
                // report line.
                report.AppendLine("[delete" + kind + "] 删除 → " + (ok ? "成功" : "失败") + " —— " + (err ?? string.Empty).Replace("\r\n\r\n", " / "));
                ReportDocState(doc, report, "    删后");
                ReportSections(doc, report, "    分节");
                DumpOpenXml(doc, Path.Combine(outDir, "lab_deleteonly_" + kind + "_after.xml"), report);
                SaveLabDoc(doc, Path.Combine(outDir, "lab_deleteonly_" + kind + ".docx"), report);
                ExportLabPdf(doc, Path.Combine(outDir, "lab_deleteonly_" + kind + ".pdf"), report);
            }
            catch (Exception ex) { report.AppendLine("[delete" + kind + "] 异常：" + ex.Message); }
            finally { try { doc.Close(false); } catch (Exception ex) { Diag.Log("静默忽略 [InteractionLab.cs LabDeleteOne 关闭文档]：" + ex.Message); } }
        }
    }
}
