/*
 * Checks the guard in WordBridge.InsertFormulaNumber against two fresh Word documents with
 * standard styles applied. In the first, a formula shares a paragraph with text, and the call must
 * fail with a message containing 独占一行. In the second, the paragraph holds only a formula, and that
 * message must not appear. Results go through Check, any exception is logged and marked failed,
 * and the finally block closes the current document.
 */
using System;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Word = Microsoft.Office.Interop.Word;
using Core = GBTHelper.Core;

namespace GBTHelper.Diagnostics
{
    internal static partial class FormulaLab
    {
            private static void ScenarioInlineFormulaGuard(dynamic app)
        {
            Log("==== F10 独占行守卫：行内公式拦截、独占公式放行 ====");
            dynamic a = null;
            try
            {
                a = app.Documents.Add();
                // A：装配样式 + 行内公式（文字与公式同段）→ 守卫必须拦截
                Core.WordBridge.EnsureStandardStyles(a, out int _, out string _);
                a.Content.Text = "根据公式 ";
                // The count includes the closing paragraph mark: "根据公式 " gives 6, so pos is 6 and
                // end is 9 after "x=y", and Range(5, 8) covers exactly "x=y".
                int pos = Convert.ToInt32(a.Characters.Count);
                a.Content.InsertAfter("x=y");
                int end = Convert.ToInt32(a.Characters.Count);
                dynamic r1 = a.Range(pos - 1, end - 1);
                r1.OMaths.Add(r1);
                a.Content.InsertAfter(" 计算可得结果。");
                // InsertFormulaNumber takes no document argument, so the paragraph is selected and
                // its document activated first.
                a.Paragraphs[1].Range.Select();
                a.Activate();
                string m1;
                bool ok1 = Core.WordBridge.InsertFormulaNumber(out m1);
                Check("F10 行内公式被守卫拦截", !ok1 && m1.Contains("独占一行"), ok1 ? "竟然通过了编号" : "已拦截：" + m1);
                CloseDoc(a);

                // B：独占一行公式 → 守卫放行
                a = app.Documents.Add();
                Core.WordBridge.EnsureStandardStyles(a, out int _, out string _);
                a.Content.Text = "a+b=c";
                a.Paragraphs[1].Range.Select();
                a.Activate();
                dynamic sel = app.Selection;
                dynamic om = sel.OMaths.Add(sel.Range).OMaths[1];
                try
                {
                    // Display type, then BuildUp, so the paragraph holds a display formula rather
                    // than linear text.
                    om.Type = 0;
                    om.BuildUp();
                }
                catch (Exception w)
                {
                    Diag.Log("静默忽略 [FormulaLab.cs F10 om 失败]：" + w.Message);
                }
                a.Paragraphs[1].Range.Select();
                a.Activate();
                string i2;
                bool ok2 = Core.WordBridge.InsertFormulaNumber(out i2);
                // Only the absence of the guard message is asserted; ok2 is reported for
                // information.
                Check("F10 独占公式不被守卫误拦", i2.Contains("独占一行") == false,
                    !i2.Contains("独占一行") ? ("放行（ok=" + ok2 + " 段文本=" + Escape(ParaText(a, 1).TrimEnd('\r', '\a')) + "）") : "被误拦：" + i2);
            }
            catch (Exception ex) { Log(ex.ToString()); Fail("F10 异常", ex.Message); }
            finally { CloseDoc(a); }
        }
    }
}
