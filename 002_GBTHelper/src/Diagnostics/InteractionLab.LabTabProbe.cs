/*
 * For each leading-tab variant, opens a new Word document with one math paragraph and reports
 * paragraph 1's text, OMath count and tab state before and after TryLeadingTab. It then runs the
 * cursor probe.
 */
using System;
using System.Text;
using System.Windows.Forms;
using GBTHelper.Core;

namespace GBTHelper.Diagnostics
{
    internal static partial class InteractionLab
    {
        private static void LabTabProbe(StringBuilder report, string outDir)
        {
            dynamic app = WordBridge.Application;
            string saved = null;
            // The variant string goes to TryLeadingTab, which picks the technique by it. An
            // exception in one variant is written to the report and the loop moves on to the next.
            foreach (var variant in new[] { "A-CutPaste", "B-FormattedText", "D-SelTypeText", "E-OmInsertBefore", "F-ParaInsertBefore", "G-RangeInsertBefore", "I-SplitMerge" })
            {
                dynamic doc = null;
                try
                {
                    doc = app.Documents.Add();
                    BuildMathParagraph(doc, "x+y=z");
                    report.AppendLine("==== " + variant + " ====");
                    report.AppendLine("  前：段1=" + EscParaText(doc, 1) + "；OMaths=" + OmCount(doc) + "；" + TabPatrol(doc, 1));
                    bool manual = TryLeadingTab(app, doc, variant, out saved);
                    report.AppendLine("  后：段1=" + EscParaText(doc, 1) + "；OMaths=" + OmCount(doc) + "；" + TabPatrol(doc, 1)
                        + "；" + (manual ? "返回 true" : "返回 false") + "：" + saved);
                }
                catch (Exception e) { report.AppendLine("  " + variant + " 异常：" + e.Message); }
                finally
                {
                    // Close(false) discards changes, so each scratch document closes without
                    // saving. A failed close is only logged.
                    try { if (doc != null) doc.Close(false); } catch (Exception ex) { Diag.Log("静默忽略 [LabTabProbe 关闭文档]：" + ex.Message); }
                }
            }
            LabCursorProbe(app, report, outDir);
        }
    }
}
