/*
 * Runs a Word cursor experiment: it opens a blank document, parks the caret in an anchor
 * paragraph, then calls WordBridge.InsertFormulaNumber three times and records caret positions,
 * paragraph indices and every paragraph's text in the report.
 */
using System;
using System.Text;
using GBTHelper.Core;

namespace GBTHelper.Diagnostics
{
    internal static partial class InteractionLab
    {
        /// <summary>诊断H：连续插入公式编号，记录插入前后的光标位置、所在段与总段数。</summary>
        private static void LabCursorProbe(dynamic app, StringBuilder report, string outDir)
        {
            report.AppendLine("==== H-新建公式段后的光标位置 ====");
            dynamic doc = null;
            try {
                doc = app.Documents.Add();
                doc.Content.Text = "锚点段";
                // A paragraph's End includes its paragraph mark, so subtracting 1 puts the caret
                // after the anchor text but before the mark (End 4 gives anchor 3).
                int anchor = Convert.ToInt32(doc.Paragraphs[1].Range.End) - 1;
                app.Selection.SetRange(anchor, anchor);
                for (int i = 1; i <= 3; i++)
                {
                    int before = Convert.ToInt32(app.Selection.Start);
                    int paraBefore = CurrentParagraphIndex(app, doc);
                    string cap;
                    bool ok = WordBridge.InsertFormulaNumber(out cap);
                    int after = Convert.ToInt32(app.Selection.Start);
                    int paraAfter = CurrentParagraphIndex(app, doc);
                    int total = Convert.ToInt32(doc.Paragraphs.Count);
                    report.AppendLine("  第" + i + "次：ok=" + ok + " 光标 前=" + before + "(段" + paraBefore + ") 后=" + after + "(段" + paraAfter + ") 总段数=" + total);
                    // Typing only on success lets the following dump show which paragraph the
                    // caret was left in.
                    if (ok) { app.Selection.TypeText("F" + i + "=X"); }
                    report.AppendLine("        输入后：段" + paraAfter + "=" +
                        EscParaText(doc, paraAfter) + "；总段数=" + Convert.ToInt32(doc.Paragraphs.Count));
                    // The count is re-read on each pass, so paragraphs added by the insert are
                    // listed too.
                    for (int j = 1; j <= Convert.ToInt32(doc.Paragraphs.Count); j++)
                        report.AppendLine("        段" + j + "=" + EscParaText(doc, j));
                }
            } catch (Exception ex) {
                report.AppendLine("  H 异常：" + ex.Message);
            } finally {
                // Closes without saving; a failed close is logged rather than thrown, so the
                // report is kept.
                try { if (doc != null) doc.Close(false); } catch (Exception ex) { Diag.Log("静默忽略 [LabCursorProbe 关闭]：" + ex.Message); }
            }
        }
    }
}
