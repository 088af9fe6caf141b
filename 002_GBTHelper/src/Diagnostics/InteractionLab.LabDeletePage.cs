/*
 * Builds a skeleton document from the "national" template, or the first template if that one is
 * not found, then deletes six front- and back-matter pages one after another. After each deletion
 * it logs the outcome, the document state and the section layout, and writes an Open XML dump. The
 * result is saved as a .docx, and the finally block closes the document without saving changes.
 */
using System;
using System.IO;
using System.Text;
using Word = Microsoft.Office.Interop.Word;

namespace GBTHelper.Diagnostics
{
    internal static partial class InteractionLab
    {
        private static void LabDeletePage(StringBuilder report, string outDir)
        {
            dynamic app = Core.WordBridge.Application;
            string skelErr;
            // If the build fails the lab stops here, before ActiveDocument is read; when it
            // succeeds, the lab works on whatever document is active afterwards.
            if (Core.SkeletonBuilder.Build(Core.TemplateLibrary.Find("national") ?? Core.TemplateLibrary.All[0], out skelErr) == null)
            { report.AppendLine("[deletepage] 骨架生成失败：" + skelErr); return; }
            dynamic doc = app.ActiveDocument;
            try
            {
                // Intro and bibliography pages are inserted first so their later deletions have
                // content to remove; an insert failure is only logged.
                foreach (string section in new string[] { "intro", "bibliography" })
                {
                    string err;
                    bool ok = Core.SkeletonBuilder.InsertPage(doc, section, null, out err);
                    report.AppendLine("[deletepage] 预备生成「" + section + "」→ " + (ok ? "成功" : "失败") + " —— " + err);
                }
                try { int t = Core.WordBridge.AppendParagraph(doc, "索引", "GBalritro_索引标题"); report.AppendLine("[deletepage] 手工补索引标题段 = " + t); }
                catch (Exception ex) { report.AppendLine("[deletepage] 补索引标题失败：" + ex.Message); }

                ReportDocState(doc, report, "[deletepage] 删除前");
                // Each deletion has its own try, so a throwing step is logged and the remaining
                // sections still run.
                foreach (string section in new string[] { "toc", "foreword", "intro", "annex", "bibliography", "index" })
                {
                    string err = null; bool ok = false;
                    try
                    {
                        switch (section)
                        {
                            case "toc": ok = Core.SkeletonBuilder.DeleteTocPage(doc, out err); break;
                            case "foreword": ok = Core.SkeletonBuilder.DeleteForewordPage(doc, out err); break;
                            case "intro": ok = Core.SkeletonBuilder.DeleteIntroPage(doc, out err); break;
                            case "annex": ok = Core.SkeletonBuilder.DeleteAnnexPage(doc, out err); break;
                            case "bibliography": ok = Core.SkeletonBuilder.DeleteBibliographyPage(doc, out err); break;
                            case "index": ok = Core.SkeletonBuilder.DeleteIndexPage(doc, out err); break;
                        }
                    }
                    catch (Exception ex) { err = "抛出异常：" + ex.Message; }
                    // A null err is logged as empty text, and each blank-line break becomes " / "
                    // so the message stays on one report line.
                    report.AppendLine("[deletepage] 删除「" + section + "」→ " + (ok ? "成功" : "失败") + " —— " + (err ?? string.Empty).Replace("\r\n\r\n", " / "));
                    ReportDocState(doc, report, "    删后");
                    ReportSections(doc, report, "    分节");
                    // Each step writes its own dump, for example lab_delete_toc.xml for the "toc"
                    // step.
                    DumpOpenXml(doc, Path.Combine(outDir, "lab_delete_" + section + ".xml"), report);
                }
                SaveLabDoc(doc, Path.Combine(outDir, "lab_deletepage.docx"), report);
            }
            catch (Exception ex) { report.AppendLine("[deletepage] 异常：" + ex.Message); }
            finally { try { doc.Close(false); } catch (Exception ex) { Diag.Log("静默忽略 [InteractionLab.cs LabDeletePage 关闭文档]：" + ex.Message); } }
        }
    }
}
