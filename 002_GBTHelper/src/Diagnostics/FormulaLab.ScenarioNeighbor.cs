/*
 * Checks that normalizing a formula paragraph in Word leaves the following body paragraph intact.
 * It builds a two-paragraph document, normalizes paragraph 1 with label "(1)", then checks
 * paragraph 2's text, the paragraph count and the return value. The document is closed whether or
 * not these steps succeed.
 */
using System;
using GBTHelper.Core;

namespace GBTHelper.Diagnostics
{
    internal static partial class FormulaLab
    {
        private static void ScenarioNeighbor(dynamic app)
        {
            Log("==== F4 公式段后接正文段 ====");
            dynamic dNe = null;
            string note = null;
            try
            {
                dNe = app.Documents.Add();
                // The \r makes Word split this text into two paragraphs, so paragraph 2 is the one
                // that must survive.
                dNe.Content.Text = "占位\r下一段不得被覆盖";
                BuildFormula(dNe, true, false);
                bool ok = WordBridge.NormalizeFormulaForTest(dNe, 1, "(1)", out note);
                string nx = ParaText(dNe, 2);
                // Word paragraph text ends with \r, or \a in table cells, so these are trimmed
                // before comparing.
                Check("F4 下一段未被覆盖", nx.TrimEnd('\r', '\a').Trim() == "下一段不得被覆盖", "第2段=" + Escape(nx));
                Check("F4 段数不变", (ParaCount(dNe) == 2), "Paragraphs.Count=" + ParaCount(dNe));
                Check("F4 返回值", ok, ok ? "true" : "false：" + note);
            }
            catch (Exception ex) { Fail("F4 异常", ex.Message); }
            finally { CloseDoc(dNe); }
        }
    }
}
