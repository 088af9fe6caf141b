/*
 * Tests formula numbering in Word: it opens an empty paragraph after an anchor paragraph, calls
 * WordBridge.InsertFormulaNumber, then types the formula at the selection and calls it again,
 * logging each step to the shared report.
 */
#pragma warning disable
using System;
using System.Text;
using System.Windows.Forms;
using Microsoft.Office.Interop.Word;

namespace GBTHelper.Diagnostics
{
    /// <summary>函数区交互探针（分段编号实测专用）</summary>
    internal static partial class InteractionLab
    {
        /// <summary>
        /// Returns the index of the paragraph holding the selection after numbering, or -1 if
        /// either call fails or an exception escapes.
        /// </summary>
        private static int AddTextFormula(dynamic app, dynamic doc, StringBuilder report, int anchorIndex, string tag, string formula)
        {
            try
            {
                // Range.End lies past the paragraph mark, so subtracting one puts the caret just
                // before that mark.
                int pos = Convert.ToInt32(doc.Paragraphs[anchorIndex].Range.End) - 1;
                if (pos < 0) pos = 0;
                app.Selection.SetRange(pos, pos);
                app.Selection.TypeParagraph();

                string msg1;
                bool ok1 = GBTHelper.Core.WordBridge.InsertFormulaNumber(out msg1);
                string oneClickMsg = msg1;
                bool oneClickOk = ok1;

                if (oneClickOk)
                {
                    string msg2;
                    try
                    {
                        int start = Convert.ToInt32(app.Selection.Start);
                        doc.Range(start, start).Text = formula;
                    }
                    catch (Exception ex)
                    {
                        report.AppendLine("  " + tag + "：输入公式失败 " + ex.Message);
                    }
                    // This second result replaces the first and decides the return value; a failed
                    // formula insert is logged but does not stop this call.
                    oneClickOk = GBTHelper.Core.WordBridge.InsertFormulaNumber(out msg2);
                    report.AppendLine("  " + tag + "：第二次点击（写编号）→ " + (oneClickOk ? "成功" : "失败") + "：" + (msg2 ?? string.Empty).Replace("\r\n", " "));
                }

                int after = CurrentParagraphIndex(app, doc);
                // The hint logged here is the first call's message.
                report.AppendLine("  " + tag + "：锚点" + anchorIndex + " → " + (oneClickOk ? "编号成功" : "编号失败") + "，新段=" + after + "，提示=" + (oneClickMsg ?? string.Empty).Replace("\r\n", " "));
                return oneClickOk ? after : -1;
            }
            catch (Exception ex)
            {
                report.AppendLine("  " + tag + "：异常 " + ex.Message);
                return -1;
            }
        }
    }
}
#pragma warning restore
