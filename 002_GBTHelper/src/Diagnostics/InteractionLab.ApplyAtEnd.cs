/*
 * Appends a labelled paragraph at the end of the document, applies the requested style to it
 * through WordBridge, and writes one report line comparing the requested style with what Word
 * actually applied. Returns the new paragraph's 1-based index, or -1 on error.
 */
using System;
using System.Text;
using System.Windows.Forms;
using GBTHelper.Core;

namespace GBTHelper.Diagnostics
{
    internal static partial class InteractionLab
    {
        private static int ApplyAtEnd(dynamic app, dynamic doc, StringBuilder report, string styleName, string label)
        {
            try
            {
                dynamic sel = app.Selection;
                // 把光标放到文档最末尾，起说新建待写行。
                sel.EndKey(6); // wdStory
                sel.TypeParagraph();
                sel.TypeText("条目（" + label + "）");
                string errOut;
                string usedOut;
                // The result is not checked before reading back, so the report still records a
                // failed attempt.
                bool ok = WordBridge.ApplyStyleToSelection(styleName, out errOut, out usedOut);

                dynamic para = sel.Paragraphs[1];
                // The paragraphs before this one are counted and one is added, so with four
                // paragraphs before it the result is 5.
                int lastIndex = Convert.ToInt32(doc.Range(0, Convert.ToInt32(para.Range.Start)).Paragraphs.Count) + 1;
                string styleName2 = Convert.ToString(para.Style.NameLocal);
                dynamic listFormat = para.Range.ListFormat;
                string numText = Convert.ToString(listFormat.ListString);

                report.AppendLine("  " + label + "：请求「" + styleName + "」→ 实际「" + usedOut +
                    "」/ 段落样式「" + styleName2 + "」/ 编号「" + numText + "」" +
                    (ok ? string.Empty : "（失败：" + errOut + "）"));
                return lastIndex;
            }
            catch (Exception ex)
            {
                report.AppendLine("  " + label + "：异常 " + ex.Message);
                // -1 tells the caller that no index was obtained.
                return -1;
            }
        }
    }
}
