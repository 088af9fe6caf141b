/*
 * Adds an equation in a new paragraph after a given anchor paragraph of a Word document through
 * late-bound calls. It then runs formula numbering on that equation and writes one result line to
 * the report. It returns the new paragraph's index, or -1 if any step outside the inner guards
 * throws.
 */
using System;
using System.Text;
using GBTHelper.Core;

namespace GBTHelper.Diagnostics
{
    internal static partial class InteractionLab
    {
        private static int AddMathFormula(object app, object doc,
                                          StringBuilder report, int anchorIndex,
                                          string tag, string formula)
        {
            try
            {
                // 锚段末尾（Paragraphs[anchor].Range.End-1 的折叠点）+ TypeParagraph 新起一段
                dynamic d = doc;
                dynamic app2 = app;
                // End minus one is the point just before the anchor's paragraph mark, so
                // TypeParagraph leaves the caret in a fresh empty paragraph after the anchor.
                int insAt = Convert.ToInt32(d.Paragraphs[anchorIndex].Range.End) - 1;
                if (insAt < 0) insAt = 0;
                app2.Selection.SetRange(insAt, insAt);
                app2.Selection.TypeParagraph();
                // 在该空段插公式
                int paraStart = Convert.ToInt32(app2.Selection.Paragraphs[1].Range.Start);
                d.OMaths.Add(d.Range(paraStart, paraStart));
                dynamic f = d.OMaths[d.OMaths.Count];
                // The equation is set to inline (1) while its text is built up, then back to
                // display (0); each failure is only logged, so numbering still runs.
                try { f.Type = 1; } catch (Exception e1) { Diag.Log("静默忽略 [LabFormulaStress om.Type=1]：" + e1.Message); }
                f.Range.Text = formula;
                try { f.BuildUp(); } catch (Exception e3) { Diag.Log("静默忽略 [LabFormulaStress om.BuildUp]：" + e3.Message); }
                try { f.Type = 0; } catch (Exception e2) { Diag.Log("静默忽略 [LabFormulaStress om.Type=0]：" + e2.Message); }
                // InsertFormulaNumber is given no position, so the selection is first collapsed to
                // the equation's paragraph.
                app2.Selection.SetRange(paraStart, paraStart);
                string outf;
                bool ok = WordBridge.InsertFormulaNumber(out outf);
                int paraIdx = CurrentParagraphIndex(app2, d);
                // A null hint becomes empty, and line breaks are flattened so the entry stays on
                // one report line.
                report.AppendLine("  " + tag + "：锚点" + anchorIndex + " → " +
                                  (ok ? "编号成功" : "编号失败") + "，段=" + paraIdx +
                                  "，oMath数=" + OmCountInParagraph(d, paraStart) +
                                  "，提示=" + (outf ?? "").Replace("\r\n", " "));
                return paraIdx;
            }
            catch (Exception ex)
            {
                report.AppendLine("  " + tag + "：异常 " + ex.Message);
                return -1;
            }
        }
    }
}
