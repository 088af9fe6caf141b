/*
 * Inserts landscape sections at chosen pages of a Word document through WordBridge and reports the
 * resulting section layout. It opens the document named by an environment variable, or else builds
 * a 60-paragraph test document. For each target page it moves the caret there and calls
 * InsertLandscapeSection, then walks every section to record orientation, header and footer text,
 * shape counts and first-paragraph style. The result is saved as .docx, exported to PDF and
 * closed.
 */
using System;
using System.IO;
using System.Text;
using GBTHelper.Core;

namespace GBTHelper.Diagnostics
{
    internal static partial class InteractionLab
    {
        private static void LabLandscape(StringBuilder report, string outDir)
        {
            dynamic app = WordBridge.Application;
            // An unset variable becomes empty, so the check below falls through to building a test
            // document.
            string labDoc = Environment.GetEnvironmentVariable("GBTHELPER_LAB_DOC") ?? "";
            dynamic doc;
            dynamic sel;
            int[] targets;
            if (!string.IsNullOrEmpty(labDoc) && File.Exists(labDoc))
            {
                doc = app.Documents.Open(labDoc, false, false);
                sel = app.Selection;
                report.AppendLine("[landscape] 底稿 = " + Path.GetFileName(labDoc) + "（" +
                    doc.ComputeStatistics(2) + " 页）");
                // A supplied document is only tested at page 5, while the generated one is tested
                // at pages 1, 3 and 5.
                targets = new[] { 5 };
            }
            else
            {
                doc = app.Documents.Add();
                sel = app.Selection;
                // Sixty typed paragraphs make the document span several pages, so the later page
                // jumps have somewhere to land.
                for (int i = 0; i < 60; i++)
                {
                    sel.TypeText("这是第 " + (i + 1) + " 段正文内容，用于撑出页面结构，让文档跨若干页以便在不同页尾插入横排页。");
                    sel.TypeParagraph();
                }
                WordBridge.ApplyPageNumberLayout(doc);
                targets = new[] { 1, 3, 5 };
            }
            for (int n = 0; n < targets.Length; n++)
            {
                try
                {
                    // GoTo(1, 1, n) jumps to absolute page n, and collapsing to the start leaves a
                    // bare caret at the top of that page.
                    sel.GoTo(1, 1, targets[n]);
                    sel.Collapse(1);
                }
                catch (Exception ex)
                {
                    report.AppendLine("[landscape " + (n + 1) + "] 跳页 " + targets[n] + " 失败：" + ex.Message);
                    // A failed jump skips only this target, and the remaining targets still run.
                    continue;
                }
                string reason;
                bool ok = WordBridge.InsertLandscapeSection(doc, out reason);
                report.AppendLine("[landscape " + (n + 1) + "] 目标第 " + targets[n] + " 页 → " +
                    (ok ? "成功" : "失败 —— " + reason));
            }
            // The count is read after all insertions, so it includes every section they added.
            int count = (int)doc.Sections.Count;
            report.AppendLine("  节数: " + count);
            for (int i = 1; i <= count; i++)
            {
                dynamic s = doc.Sections[i];
                string dir = Convert.ToString(s.PageSetup.Orientation);
                // Index 1 is Word's primary header or footer and index 3 is the even-page one.
                string headFirst = Convert.ToString(s.Footers[1].Range.Text).Trim();
                string footFirst = Convert.ToString(s.Footers[3].Range.Text).Trim();
                string headOdd = Convert.ToString(s.Headers[1].Range.Text).Trim();
                string headEven = Convert.ToString(s.Headers[3].Range.Text).Trim();
                int hCount = 0;
                int fCount = 0;
                // Shape counts stay 0 if either collection can't be read, and the failure is only
                // logged.
                try { hCount = (int)s.Headers[1].Shapes.Count + (int)s.Headers[3].Shapes.Count; } catch (System.Exception ex) {
                    Diag.Log("静默忽略 [InteractionLab.cs:483 忽略：读不到形状集合时留 0]：" + ex.Message); }
                try { fCount = (int)s.Footers[1].Shapes.Count + (int)s.Footers[3].Shapes.Count; } catch (System.Exception ex) {
                    Diag.Log("静默忽略 [InteractionLab.cs:485 忽略：读不到形状集合时留 0]：" + ex.Message); }
                // Paragraph marks (\r) and cell-end marks (\a) become spaces so the excerpt stays
                // on one report line. A 40-character section then keeps only its first 16
                // characters.
                string text = (Convert.ToString(s.Range.Text) ?? string.Empty).Replace("\r", " ").Replace("\a", " ").Trim();
                if (text.Length > 16) { text = text.Substring(0, 16); }
                string stylePara = "";
                try { stylePara = Convert.ToString(s.Range.Paragraphs[1].Style.NameLocal); } catch (System.Exception ex) {
                    Diag.Log("静默忽略 [InteractionLab.cs:490 Convert.ToString(s.Range.Paragraphs[1].Style.NameLocal) 失败]：" + ex.Message); }
                report.AppendLine("  节" + i + " 方向=" + dir + " 眉框=" + hCount + " 脚框=" + fCount +
                    " 奇脚=[" + headFirst + "] 偶脚=[" + footFirst + "] 奇眉=[" + headOdd + "] 偶眉=[" + headEven +
                    "] 首段样式=" + stylePara + " 文「" + text + "」");
            }
            SaveLabDoc(doc, Path.Combine(outDir, "lab_landscape.docx"), report);
            try
            {
                // 17 is Word's PDF export format. A failure is reported rather than thrown, so the
                // document still gets closed.
                doc.ExportAsFixedFormat(Path.Combine(outDir, "lab_landscape.pdf"), 17);
                report.AppendLine("  已导出: " + Path.Combine(outDir, "lab_landscape.pdf"));
            }
            catch (Exception ex)
            {
                report.AppendLine("  PDF 导出失败: " + ex.Message);
            }
            // Passing false discards unsaved changes, since SaveLabDoc has already written the
            // .docx.
            doc.Close(false);
        }
    }
}
