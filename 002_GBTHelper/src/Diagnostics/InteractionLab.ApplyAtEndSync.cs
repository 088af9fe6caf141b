/*
 * Appends a labelled test paragraph to a Word document, puts the cursor at its start, applies the
 * named style through WordBridge, and writes to the report the requested style, the style actually
 * applied, the paragraph's style and its rendered number.
 */
using System;
using System.Text;
using GBTHelper.Core;

namespace GBTHelper.Diagnostics
{
    internal static partial class InteractionLab
    {
        /// <summary>
        /// Returns the new paragraph's index, or -1 if appending fails; a failed style call or an
        /// exception still returns the index.
        /// </summary>
        private static int ApplyAtEndSync(dynamic app, dynamic doc, StringBuilder report,
                                          string styleName, string label)
        {
            int a = AppendParagraph(doc, label, null);
            if (a < 1) { report.AppendLine("  " + label + "：追加段落失败"); return -1; }
            try
            {
                int start = Convert.ToInt32(doc.Paragraphs[a].Range.Start);
                // The selection is collapsed to the paragraph's start so that the style call acts
                // on that paragraph.
                app.Selection.SetRange(start, start);
                string error; string actualStyle;
                bool ok = WordBridge.ApplyStyleToSelection(styleName, out error, out actualStyle);
                report.AppendLine("  " + label + "：请求「" + styleName
                    + "」→ 实际「" + actualStyle + "」/ 段落样式「"
                    + (WordBridge.GetParagraphStyle(doc, a) ?? "?") + "」/ 编号「"
                    + RenderNumber(doc, a)
                    + "」" + (ok ? string.Empty : "（失败：" + error + "）"));
            }
            catch (Exception e)
            {
                report.AppendLine("  " + label + "：异常 " + e.Message);
            }
            return a;
        }
    }
}
