/*
 * Runs two acceptance scenarios on fresh blank Word documents and a screenshot entry for the about
 * page. Each scenario installs standard styles, inserts pages through SkeletonBuilder, and appends
 * each outcome to the shared report. It then dumps the resulting element order and exports output
 * to outDir before closing the document without saving. The first scenario has no cover and the
 * second adds a cover first. The about entry opens its dialog modally and logs the close or the
 * exception message.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using GBTHelper.Core;
using GBTHelper.Ui;

namespace GBTHelper.Diagnostics
{
    /// <summary>
    /// 验收实验台：跑场景测试，另存文档 / PDF，并打印最终要素次序；外加一条「关于页截图」入口。
    /// </summary>
    internal static partial class InteractionLab
    {
        /// <summary>场景③：没有封面、没有正文——从空白文档起建骨架。</summary>
        private static void LabNoBody(StringBuilder report, string outDir)
        {
            dynamic app = WordBridge.Application;
            dynamic doc = app.Documents.Add();
            int fixedCount; string fixDetail;
            WordBridge.EnsureStandardStyles(doc, out fixedCount, out fixDetail);
            report.AppendLine($"[nobody-A] 空白文档（无封面、无正文）；已装标准样式 {fixedCount} 个" + (string.IsNullOrEmpty(fixDetail) ? "" : "（" + fixDetail + "）"));
            // The list runs opposite to the order the dump heading expects, so the dump shows
            // whether each element lands at its proper position regardless of call order.
            foreach (string el in new[] { "bibliography", "annex", "foreword", "toc" })
            {
                string insDetail;
                bool ok = SkeletonBuilder.InsertPage(doc, el, null, out insDetail);
                report.AppendLine($"[nobody-A] 生成「{el}」→ {(ok ? "成功" : "失败")} —— {insDetail}");
            }
            DumpElementOrder(doc, report, "[nobody-A] 最终要素次序（应为 目次 → 前言 → 附录 → 参考文献）");
            SaveLabDoc(doc, Path.Combine(outDir, "lab_nobody.docx"), report);
            ExportLabPdf(doc, Path.Combine(outDir, "lab_nobody.pdf"), report);
            // Passing false closes without saving changes; the files were already written by
            // SaveLabDoc and ExportLabPdf.
            doc.Close(false);

            // 场景③' 有封面、无正文。
            doc = app.Documents.Add();
            // The style counts are overwritten here but not reported for this scenario.
            WordBridge.EnsureStandardStyles(doc, out fixedCount, out fixDetail);
            string coverDetail;
            bool coverOk = SkeletonBuilder.InsertPage(doc, "cover", null, out coverDetail);
            report.AppendLine($"[nobody-B] 先生成封面 → {(coverOk ? "成功" : "失败")} —— {coverDetail}");
            // Unlike scenario A, elements go in their expected order, and only a PDF is exported.
            foreach (string el in new[] { "toc", "foreword", "annex", "bibliography" })
            {
                string insDetail;
                bool ok = SkeletonBuilder.InsertPage(doc, el, null, out insDetail);
                report.AppendLine($"[nobody-B] 生成「{el}」→ {(ok ? "成功" : "失败")} —— {insDetail}");
            }
            DumpElementOrder(doc, report, "[nobody-B] 最终要素次序（封面之后应依次是 目次 → 前言 → 附录 → 参考文献）");
            ExportLabPdf(doc, Path.Combine(outDir, "lab_nobody_cover.pdf"), report);
            doc.Close(false);
        }

        /// <summary>打开关于页，供外部截图；关闭后记录结果。</summary>
        private static void LabAboutShot(StringBuilder report)
        {
            report.AppendLine("[about] 打开关于页，等外部截图……");
            try
            {
                // ShowDialog blocks until the form closes, so the closed line follows the
                // screenshot; using disposes the form.
                using (var f = new AboutForm()) f.ShowDialog();
                report.AppendLine("[about] 已关闭");
            }
            catch (Exception ex) { report.AppendLine("[about] 打开失败：" + ex.Message); }
        }
    }
}
