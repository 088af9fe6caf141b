/*
 * Runs an unattended page-generation pass on the active Word document. It prepares the standard
 * styles, inserts each page kind listed in SkeletonBuilder.PageKinds plus a landscape section, and
 * logs every outcome while building a text report. If the GBTHELPER_AUTORUN_OUT variable holds a
 * path, the document is saved there, the report plus a paragraph and style listing is written
 * beside it, and a PDF is exported.
 */
using System;
using System.Drawing.Drawing2D;
using System.IO;
using System.Text;
using System.Windows.Forms;
using GBTHelper.Core;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Word;

namespace GBTHelper
{
    public partial class GBTHelperRibbon : IRibbonExtensibility
    {
        /// <summary>
        /// If no document is open or style preparation throws, the method returns before any page
        /// is inserted.
        /// </summary>
        static void RunPageBuildForAutomation()
        {
            dynamic doc;
            try
            {
                doc = WordBridge.ActiveDocument();
                if (doc == null) { Diag.Log("AutoRun：没有打开的文档，跳过 pages。"); return; }
                int cnt; string formats;
                WordBridge.EnsureStandardStyles(doc, out cnt, out formats);
                Diag.Log("AutoRun：样式准备 —— " + cnt + " 个标准样式" + (string.IsNullOrEmpty(formats) ? "" : "（" + formats + "）"));
            }
            catch (Exception ex) { Diag.Log("AutoRun：准备文档失败：" + ex.Message); return; }

            var report = new StringBuilder();
            report.AppendLine("【单页生成结果】（样式 ⟶ 正文）");
            report.AppendLine();
            foreach (var k in SkeletonBuilder.PageKinds)
            {
                // Only the "cover" kind gets a resolved template; every other kind passes null.
                // k[0] is the key InsertPage receives, and k[1] is the label used in the log and
                // the report.
                TemplateInfo t = string.Equals(k[0], "cover", StringComparison.Ordinal) ? ResolveCoverTemplateForAutomation() : null;
                string msg;
                bool ok = SkeletonBuilder.InsertPage(doc, k[0], t, out msg);
                Diag.Log("AutoRun：生成「" + k[1] + "」→ " + (ok ? "成功" : "失败") + "：" + msg);
                report.AppendLine("· " + k[1] + "：" + (ok ? "成功" : "失败") + " —— " + msg);
            }
            string lm;
            bool ls = WordBridge.InsertLandscapeSection(doc, out lm);
            Diag.Log("AutoRun：插入横向页面 → " + (ls ? "成功" : lm));
            report.AppendLine();
            report.AppendLine("· 横向页面：" + (ls ? "成功" : "失败") + " —— " + lm);

            // 把单页生成结果落到独立文件，便于自动校验。
            string outDoc = Environment.GetEnvironmentVariable("GBTHELPER_AUTORUN_OUT");
            if (!string.IsNullOrEmpty(outDoc))
            {
                try
                {
                    doc.SaveAs2(outDoc);
                    Diag.Log("AutoRun：单页生成结果已另存为 " + outDoc);
                }
                catch (Exception ex) { Diag.Log("AutoRun：另存失败：" + ex.Message); }
                // 同时把每个正文段落及其样式写成清单，便于不依赖正文关键词做校验。
                try
                {
                    // Word paragraph indices are 1-based, so the loop runs from 1 to Count
                    // inclusive. Count is read after all insertions.
                    int total = (int)doc.Paragraphs.Count;
                    for (int i = 1; i <= total; i++)
                    {
                        // Removing line breaks keeps each listing row on one line. Blank
                        // paragraphs are skipped but keep their true index.
                        string text = WordBridge.GetParagraphText(doc, i).Replace("\r", "").Replace("\n", "").Trim();
                        if (text.Length == 0) continue;
                        report.AppendLine(string.Format("{0,4} | {1,-24} | {2}", i, WordBridge.GetParagraphStyle(doc, i), text));
                    }
                    // For an output path of out\r.docx, the report goes to out\r.txt as UTF-8 with
                    // a byte-order mark.
                    File.WriteAllText(Path.ChangeExtension(outDoc, ".txt"), report.ToString(), new System.Text.UTF8Encoding(true));
                }
                catch (Exception ex) { Diag.Log("AutoRun：写出清单失败：" + ex.Message); }
                // 把单页生成结果导出为 PDF。
                ExportPdf(doc, "单页生成结果");
            }
        }

    }
}
