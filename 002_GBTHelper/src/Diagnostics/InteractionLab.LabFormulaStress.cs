/*
 * Builds a thesis skeleton from the "national" template, or the first template if none is found.
 * It then inserts text and OMath formulas into the body, into appendix A and into a second
 * appendix page, re-inserts a formula into the body, and numbers the first appendix A formula
 * again, recording each outcome in the shared report. Each insertion anchors on the paragraph
 * index returned by the previous one, and the paragraph count is re-read before each appendix
 * batch because insertions shift indices. Finally it lists the paragraphs, writes XML, PDF and
 * docx files into outDir, and closes the document without saving.
 */
using System;
using System.IO;
using System.Text;
using GBTHelper.Core;

namespace GBTHelper.Diagnostics
{
    /// <summary>
    /// 全链路互动实验室：诊断体系里逐项撩拨功能并把过程写进报告。
    /// </summary>
    internal static partial class InteractionLab
    {
        private static void LabFormulaStress(StringBuilder report, string outDir)
        {
            // === 公式编号专项压力验证靶 ===
            // 生成论文骨架后，在正文与附录A/附录B里插入文本公式与 OMath 公式，
            // 再做回插与幂等检查，打出全段落清单，最后导出 OpenXML / PDF / docx 并关闭文档。
            dynamic app = WordBridge.Application;
            string skelLog;
            // Only a null result is checked, with the build log reported. The rest of the lab
            // works on the application's active document, not on the returned object.
            object skelDoc = SkeletonBuilder.Build(
                TemplateLibrary.Find("national") ?? TemplateLibrary.All[0], out skelLog);
            if (skelDoc == null) { report.AppendLine("[formulastress] 骨架生成失败：" + skelLog); return; }
            dynamic doc = app.ActiveDocument;
            int p;
            try
            {
                p = (int)(doc.Paragraphs.Count);
                int markIx = WordBridge.FindParagraphByStyleName(doc, "GAlrador_附录标识");
                report.AppendLine("[formulastress] 骨架 " + p + " 段；附录标识段=" + markIx +
                    "；附录标识样式名=「" + (markIx > 0 ? WordBridge.GetParagraphStyle(doc, markIx) : "?") + "」");
                // —— 正文公式 ——
                int hba = markIx > 1 ? markIx - 1 : p; // 附录标识段的前一段；找不到附录标识则取文末段
                report.AppendLine("[formulastress] 正文锚点=段" + hba + " [" +
                    WordBridge.GetParagraphStyle(doc, hba) + "] " + SafeText(doc, hba));
                for (int hi = 1; hi <= 3; hi++)
                {
                    int hr = AddTextFormula(app, doc, report, hba, "正文文本公式#" + hi, "f" + hi + "=y" + hi);
                    // A result of 0 or less leaves the anchor unchanged, so the next formula
                    // reuses the previous anchor instead of a bad index.
                    if (hr > 0) hba = hr;
                }
                for (int gi = 1; gi <= 2; gi++)
                {
                    int gr = AddMathFormula(app, doc, report, hba, "正文OMath公式#" + gi, "a" + gi + "+b" + gi + "=c" + gi);
                    if (gr > 0) hba = gr;
                }
                // —— 附录A 公式 ——
                int n = (int)(doc.Paragraphs.Count);
                // Appendix A formulas start from whatever is the last paragraph after the body
                // insertions.
                int apIx = n;
                for (int ai = 1; ai <= 2; ai++)
                {
                    int ar = AddTextFormula(app, doc, report, apIx, "附录A文本公式#" + ai, "p" + ai + "=q" + ai);
                    if (ar > 0) apIx = ar;
                }
                int ar2 = AddMathFormula(app, doc, report, apIx, "附录A OMath公式", "u+v=w");
                if (ar2 > 0) apIx = ar2;
                string skelTxt;
                // The label treats this call as appending an appendix page. Blank-line separators
                // in its message are turned into " / " so the entry stays on one report line.
                bool appOk = SkeletonBuilder.InsertPage(doc, "annex", null, out skelTxt);
                report.AppendLine("[formulastress] 追加附录页 → " + (appOk ? "成功" : "失败") + "：" + (skelTxt ?? string.Empty).Replace("\r\n\r\n", " / "));
                // —— 附录B 公式 ——
                n = (int)(doc.Paragraphs.Count);
                // The count is re-read after the page insert, so appendix B formulas anchor on the
                // new last paragraph.
                int apIy = n;
                for (int bi = 1; bi <= 2; bi++)
                {
                    int br = AddTextFormula(app, doc, report, apIy, "附录B文本公式#" + bi, "r" + bi + "=s" + bi);
                    if (br > 0) apIy = br;
                }
                // —— 回插：在正文首个文本公式所在段再插一个文本公式 ——
                int fanchor = FindParagraphByText(doc, "f1=y1");
                report.AppendLine("[formulastress] 回插：正文首个公式在段" + fanchor + "");
                if (fanchor > 0)
                {
                    AddTextFormula(app, doc, report, fanchor, "回插正文公式", "z=0");
                }
                // —— 附录A首个公式幂等检查 ——
                int fb = FindParagraphByText(doc, "p1=q1");
                if (fb > 0)
                {
                    dynamic para = doc.Paragraphs[fb];
                    // A collapsed caret one character into the already numbered paragraph gives
                    // InsertFormulaNumber a selection. The second numbering attempt shows whether
                    // repeated numbering is handled.
                    app.Selection.SetRange(Convert.ToInt32(para.Range.Start) + 1, Convert.ToInt32(para.Range.Start) + 1);
                    string ferr;
                    bool id = WordBridge.InsertFormulaNumber(out ferr);
                    report.AppendLine("  幂等检查：对附录A首个公式再点一次 → " + (id ? "成功" : "失败") + "：" + (ferr ?? string.Empty).Replace("\r\n", " "));
                }
                // —— 全段落清单 ——
                report.AppendLine("[formulastress] === 全段落清单（Tab 记为 → ）===");
                int np = (int)doc.Paragraphs.Count;
                for (int li = 1; li <= np; li++)
                {
                    string st2 = (string)(WordBridge.GetParagraphStyle(doc, li) ?? "?");
                    // Paragraph marks and \a cell marks are stripped and tabs are shown as →. For
                    // example, "a=b\t(1)\r" prints as "a=b→(1)". Empty paragraphs are skipped.
                    string txt = (WordBridge.GetParagraphText(doc, li) ?? string.Empty).Replace("\r", string.Empty).Replace("\a", string.Empty).Replace("\t", "→").Trim();
                    if (txt.Length > 0)
                    {
                        report.AppendLine("  段" + li + " [" + st2 + "] " + txt +
                            (ParagraphHasFormula(doc, li) ? "   <<含oMath " + TabPatrol(doc, li) + ">>" : string.Empty) +
                            (NumberInsideMath(doc, li) ? "  !!编号在公式域内!!" : string.Empty));
                    }
                }
                // —— OpenXML 物证 & 导出 ——
                DumpOpenXml(doc, Path.Combine(outDir, "lab_formulastress.xml"), report);
                ExportLabPdf(doc, Path.Combine(outDir, "lab_formulastress.pdf"), report);
                SaveLabDoc(doc, Path.Combine(outDir, "lab_formulastress.docx"), report);
            }
            catch (Exception ex)
            {
                // A throw anywhere above skips the remaining steps, including the exports, and
                // only the message is recorded.
                report.AppendLine("[formulastress] 异常：" + ex.Message);
            }
            finally
            {
                // Close failures are only logged, so they cannot replace the report's outcome.
                try { doc.Close(false); } catch (Exception ex) { Diag.Log("静默忽略 [InteractionLab.cs LabFormulaStress 关闭文档]：" + ex.Message); }
            }
        }
    }
}
