/*
 * Runs a Word experiment on annex headings and writes each step's outcome into the report. It
 * first builds a document from the "national" template, then works on Word's active document. It
 * applies heading styles at the end of that document for annex A, appends an annex page, and
 * applies more heading styles for annex B. It then re-reads the annex A paragraphs and the first
 * chapter heading, saves a copy, and closes the document.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using Microsoft.Office.Interop.Word;
using GBTHelper.Core;

namespace GBTHelper.Diagnostics {
    internal static partial class InteractionLab {
        private static void LabAnnexStyle(StringBuilder report, string outDir) {
            var app = WordBridge.Application;
            // Uses the first entry of TemplateLibrary.All when no template is found under
            // "national".
            var nat = TemplateLibrary.Find("national") ?? TemplateLibrary.All[0];
            string err;
            // A null result means the build failed, so the lab reports err and stops before
            // touching any document.
            if (SkeletonBuilder.Build(nat, out err) == null) { report.AppendLine("[annexstyle] 骨架生成失败：" + err); return; }
            dynamic host = ((dynamic)app).ActiveDocument;
            try {
                // Word reports -1 (wdNoProtection) for an unprotected document. If the value can't
                // be read, the error is reported and the lab continues.
                if (Convert.ToInt32(host.ProtectionType) != -1) { report.AppendLine("[annexstyle] 文档处于保护状态，本实验室不解锁，直接跳过"); return; }
            } catch (Exception ex) { report.AppendLine("[annexstyle] 读取保护状态失败：" + ex.Message); }
            // The finally block always closes the document with SaveChanges false. A failure to
            // close is only logged.
            try {
                int idEnd = WordBridge.FindParagraphByStyleName(host, "GBalritro_附录标识");
                report.AppendLine("[annexstyle] 附录标识段 = 第 " + idEnd + " 段（共 " + host.Paragraphs.Count + " 段）");
                report.AppendLine("[annexstyle] === 附录A ===");
                // Keeps the paragraph index of each annex A heading so it can be checked again
                // after annex B exists.
                var picked = new List<int>();
                picked.Add(InteractionLab.ApplyAtEnd(app, host, report, "GBalritro_章标题", "章"));
                picked.Add(InteractionLab.ApplyAtEnd(app, host, report, "GBalritro_一级条标题", "一级条"));
                picked.Add(InteractionLab.ApplyAtEnd(app, host, report, "GBalritro_二级条标题", "二级条"));
                picked.Add(InteractionLab.ApplyAtEnd(app, host, report, "GBalritro_三级条标题", "三级条"));
                picked.Add(InteractionLab.ApplyAtEnd(app, host, report, "GBalritro_一级无标题", "一级无标题条"));
                string padErr;
                bool insOK = SkeletonBuilder.InsertPage(host, "annex", null, out padErr);
                report.AppendLine("[annexstyle] 追加附录页 → " + (insOK ? "成功" : "失败") + " —— " + padErr);
                report.AppendLine("[annexstyle] === 附录B ===");
                InteractionLab.ApplyAtEnd(app, host, report, "GBalritro_章标题", "章");
                InteractionLab.ApplyAtEnd(app, host, report, "GBalritro_一级条标题", "一级条");
                InteractionLab.ApplyAtEnd(app, host, report, "GBalritro_一级无标题", "一级无标题条");
                report.AppendLine("[annexstyle] === 回查附录A ===");
                // Only positive indices are read back.
                foreach (int p in picked) if (p > 0) report.AppendLine("  段" + p + " [" + WordBridge.GetParagraphStyle(host, p) + "] " + InteractionLab.RenderNumber(host, p) + " " + InteractionLab.SafeText(host, p));
                int first = WordBridge.FindParagraphByStyleName(host, "GBalritro_章标题");
                if (first > 0) { report.AppendLine("[annexstyle] 正文第一处章标题：段" + first + " [" + WordBridge.GetParagraphStyle(host, first) + "] " + InteractionLab.RenderNumber(host, first) + " " + InteractionLab.SafeText(host, first)); }
                InteractionLab.SaveLabDoc(host, System.IO.Path.Combine(outDir, "lab_annexstyle.docx"), report);
            } catch (Exception ex) { report.AppendLine("[annexstyle] 异常：" + ex.Message); } finally { try { host.Close(false); } catch (Exception ex) { Diag.Log("静默忽略 [InteractionLab.cs LabAnnexStyle 关闭文档]：" + ex.Message); } }
        }
    }
}
