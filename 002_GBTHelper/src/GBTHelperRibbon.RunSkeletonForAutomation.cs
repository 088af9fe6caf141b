/*
 * Builds a document skeleton from a chosen template for automated acceptance runs, then acts on
 * environment variables: it can save Word's active document, write a text inventory of its
 * paragraphs and export a PDF. Each stage writes its outcome to Diag.Log. A failed save or
 * inventory is logged and does not stop the later stages. A failed build, a missing active
 * document or an unset output path ends the run early.
 */
using System;
using System.IO;
using System.Text;
using Microsoft.Office.Core;
using GBTHelper.Core;

namespace GBTHelper
{
    public partial class GBTHelperRibbon : IRibbonExtensibility
    {
        /// <summary>骨架验收用（正式分发版不自动触发）：
        /// WINWORD.EXE /q /mGBTHelper.GBTHelperRibbon.RunSkeletonForAutomation
        ///   set GBTHELPER_AUTORUN_TPL=研究总结报告（可选）     要生成的模板
        ///   set GBTHELPER_AUTORUN_OUT=D:\xxx.docx             另存为（可选）；同时写出 <同名>.txt 内容清单
        ///   set GBTHELPER_AUTORUN_PDF=D:\xxx.pdf              额外导出成 PDF（可选）</summary>
        private static void RunSkeletonForAutomation()
        {
            // Defaults to the first template. A name in GBTHELPER_AUTORUN_TPL overrides it on the
            // first exact (case-sensitive) display-name match or case-insensitive key match; an
            // unmatched name silently keeps the default.
            var tpl = TemplateLibrary.All[0];
            string name = Environment.GetEnvironmentVariable("GBTHELPER_AUTORUN_TPL");
            if (!string.IsNullOrEmpty(name))
                foreach (var t in TemplateLibrary.All)
                    if (string.Equals(t.DisplayName, name, StringComparison.Ordinal) ||
                        string.Equals(t.Key, name, StringComparison.OrdinalIgnoreCase)) { tpl = t; break; }

            Diag.Log("AutoRun：骨架验收用模板 —— " + tpl.DisplayName);
            string note;
            // A null result means failure, with the reason left in note; every later step reads
            // fields of r.
            var r = SkeletonBuilder.Build(tpl, out note);
            if (r == null) { Diag.Log("AutoRun：骨架生成失败 —— " + note); return; }
            Diag.Log($"AutoRun：骨架已生成 —— 页面 {r.Pages.Count} 个，日期输入组 {r.DateGroups} 组，文档可写 {(r.Unprotected ? "是" : "否")}，清空段 {r.TrimmedBlanks}，更新目次 {(r.TocUpdated ? "是" : "否")}");

            // The remaining steps act on Word's active document, so with none the run stops after
            // the build log.
            dynamic doc = WordBridge.ActiveDocument();
            if (doc == null) return;
            Diag.Log($"AutoRun：生成收尾 —— {r.LockNote}｜文档受保护={(r.Locked ? "是" : "否")}");
            string outPath = Environment.GetEnvironmentVariable("GBTHELPER_AUTORUN_OUT");
            if (string.IsNullOrEmpty(outPath)) return;
            try
            {
                dynamic d = doc;
                d.SaveAs2(outPath);
                Diag.Log("AutoRun：骨架已另存为 " + outPath);
            }
            catch (Exception ex) { Diag.Log("AutoRun：骨架另存失败：" + ex.Message); }

            // 内容清单：同名 .txt，样式⟶文本；需要作者填写的位置给 ` 标记
            try
            {
                // For example, D:\a.docx gives D:\a.txt beside the saved copy.
                string txt = Path.ChangeExtension(outPath, ".txt");
                var sb = new StringBuilder();
                sb.AppendLine("【生成的骨架内容】（样式 ⟶ 正文；` 标记为需要作者填写的位置）");
                sb.AppendLine();
                int n = (int)doc.Paragraphs.Count;
                // Word paragraph indices start at 1, so the loop runs from 1 through Count
                // inclusive.
                for (int i = 1; i <= n; i++)
                {
                    string t = WordBridge.GetParagraphText(doc, i)
                        .Replace("\r", string.Empty).Replace("\n", string.Empty).Trim();
                    // Blank paragraphs are skipped, but the printed number is still Word's index,
                    // so gaps show where blanks were.
                    if (t.Length == 0) continue;
                    string sty = WordBridge.GetParagraphStyle(doc, i);
                    bool hasPlaceholder = t.IndexOf("[请按实际情况修改", StringComparison.Ordinal) >= 0;
                    // Right-aligns the index in 3 columns and left-pads the style name to 26, so
                    // the text column lines up.
                    sb.AppendLine($"{i,3} | {sty,-26} | {(hasPlaceholder ? "` " : "  ")}{t}");
                }
                // UTF8Encoding(true) writes a byte-order mark.
                File.WriteAllText(txt, sb.ToString(), new UTF8Encoding(true));
                Diag.Log("AutoRun：骨架内容清单已写出 " + txt);
            }
            catch (Exception ex) { Diag.Log("AutoRun：写出骨架内容清单失败：" + ex.Message); }

            // 导出 PDF（wdExportFormatPDF = 17）；失败则退回另存为 PDF（wdFormatPDF = 17）
            string pdfPath = Environment.GetEnvironmentVariable("GBTHELPER_AUTORUN_PDF");
            if (!string.IsNullOrEmpty(pdfPath))
            {
                try { doc.ExportAsFixedFormat(pdfPath, 17, false); Diag.Log("AutoRun：骨架已导出 PDF " + pdfPath); }
                catch (Exception ex) { Diag.Log("AutoRun：导出 PDF 失败：" + ex.Message); try { doc.SaveAs2(pdfPath, 17); Diag.Log("AutoRun：骨架已另存为 PDF " + pdfPath); } catch (Exception e2) { Diag.Log("AutoRun：另存 PDF 也失败：" + e2.Message); } }
                // Clears Word's unsaved-changes flag; this only happens when a PDF path is set.
                try { doc.Saved = true; } catch (Exception ex) { Diag.Log("静默忽略 [GBTHelperRibbon.cs:342 doc.Saved 失败]：" + ex.Message); }
            }
        }

        /// <summary>自动化验收用：取 GBTHELPER_AUTORUN_COVER 指定的封面模板，未指定或找不到则取默认模板。</summary>
        private static TemplateInfo ResolveCoverTemplateForAutomation()
        {
            // A null from Find, for an unset or unknown name, falls back to the first template.
            return TemplateLibrary.Find(Environment.GetEnvironmentVariable("GBTHELPER_AUTORUN_COVER")) ?? TemplateLibrary.All[0];
        }
    }
}
