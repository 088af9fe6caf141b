/*
 * Runs check scenario F1 against a late-bound Word application. It adds a new document, builds a
 * formula in it and finds the formula's paragraph. It then puts the paragraph through the
 * WordBridge test hooks with number "(1)". The checks confirm that one formula remains, that the
 * number, its SEQ field and its bookmark sit outside the math zone, and that the number ends the
 * paragraph.
 */
using System;
using GBTHelper.Core;

namespace GBTHelper.Diagnostics
{
    internal static partial class FormulaLab
    {
        private static void ScenarioDisplayFormula(dynamic app)
        {
            Log("==== F1 显示公式 + 旧编号吸收进域 ====");
            // Declared outside the try so that finally can close whatever document was created.
            dynamic doc = null;
            try
            {
                doc = app.Documents.Add();
                BuildFormula(doc, true, true);
                int p = FindFormulaParagraph(doc);
                Check("F1 定位到公式段", p > 0, "段号=" + p);
                // The check above already logs this miss, and returning still runs finally.
                if (p < 1) return;

                string err;
                bool ok = WordBridge.NormalizeFormulaForTest(doc, p, "(1)", out err);
                // Tabs are fixed even when normalization failed; the result is only checked
                // afterwards.
                WordBridge.FixFormulaTabsForTest(doc, p);
                Check("F1 返回值", ok, ok ? "true" : "false：" + err);

                Check("F1 公式没丢", OmCount(doc) == 1,
                    "OMaths.Count=" + OmCount(doc));
                Check("F1 编号不在公式域内",
                    !NumberInsideMath(doc, p, "(1)"),
                    NumberInsideMath(doc, p, "(1)") ? "编号仍在 m:oMath 内" : "编号在域外");
                Check("F1 编号域不在公式域内",
                    !FormulaFieldInsideMath(doc, p),
                    FormulaFieldInsideMath(doc, p) ? "SEQ 域仍在 m:oMath 内" : "SEQ 域在公式域外");
                Check("F1 编号书签存在",
                    HasFormulaBookmark(doc, p),
                    HasFormulaBookmark(doc, p) ? "有 GBFormulaRef 书签" : "缺公式编号书签");
                string para = ParaText(doc, p);
                // Word ends paragraph text with a paragraph mark and ends table-cell text with a
                // cell mark, so both are trimmed first; "x\t(1)\r" passes.
                Check("F1 编号在段末", para.TrimEnd('\r', '\a').EndsWith("(1)"),
                    "Text=" + Escape(para));
            }
            catch (Exception ex) { Fail("F1 异常", ex.Message); }
            finally { CloseDoc(doc); }
        }
    }
}
