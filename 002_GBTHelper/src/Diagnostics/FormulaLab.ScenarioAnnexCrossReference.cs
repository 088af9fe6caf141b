/*
 * Builds a throwaway Word document with one formula and numbers it as annex formula "(A.1)"
 * through a field. It then appends a body sentence citing that number and checks that
 * UpdateFormulaCrossReferences turned the citation into a cross-reference. The checks cover the
 * displayed text, a SEQ GBFormulaA numbering field, a REF GBFormulaRef reference field, the
 * numbering field sitting outside m:oMath, and bookmark text containing A.1. The finally block
 * closes the document on every path, including early returns.
 */
using System;
using System.IO;
using System.Linq;
using GBTHelper.Core;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.VisualStudio.Tools.Applications.Runtime;

namespace GBTHelper.Diagnostics
{
    internal static partial class FormulaLab
    {
        // ------------------------------------------------------------------ F7：附录公式编号与引用
        // GB/T 附录公式编号与正文引用：附录公式带前缀字母（如 (A.1)），正文应写「按式(A.1)计算」。
        // 本场景建立一个附录式公式编号域（(A.1)）并追加引用正文，再由 UpdateFormulaCrossReferences
        // 物化「按式(A.1)计算」；验证：引用显示带前缀字母的编号、引用是 REF 域、编号域不在
        // m:oMath 内、书签覆盖 A.1。

        private static void ScenarioAnnexCrossReference(dynamic app)
        {
            Log("==== F7 附录公式编号与引用 (A.1) ====");
            dynamic doc = null;
            string formulaNo = null;
            string err = null;
            try
            {
                doc = app.Documents.Add();
                BuildFormula(doc, true, true);
                int fp = FindFormulaParagraph(doc);
                // An index below 1 means no formula paragraph was found, so the scenario stops
                // here.
                if (fp < 1) { Fail("F7 定位到公式段", "未找到含公式的段落"); return; }

                // On failure the out value formulaNo carries the failure detail.
                if (!WordBridge.NormalizeFormulaForTest(doc, fp, "(A.1)", out formulaNo))
                { Fail("F7 建立附录编号域", formulaNo); return; }
                WordBridge.FixFormulaTabsForTest(doc, fp);
                Log("    [dbg] F7 公式段：" + Escape(ParaText(doc, fp)) + "；书签：" +
                    BookmarkDump(doc) + "；域：" + FieldDump(doc));
                // The save is only a debugging aid, so a failure is logged and the checks go on.
                try { doc.SaveAs(Path.Combine(Path.GetTempPath(), "gbt_f7.docx")); }
                catch (Exception e) { Log("    [dbg] F7 保存失败：" + e.Message); }

                doc.Content.InsertAfter("\r按式(A.1)计算。");
                WordBridge.UpdateFormulaCrossReferences(doc, out err);
                string txt = (string)ParaText(doc, ParaCount(doc));
                // Word paragraph and cell-end marks are trimmed before the substring check.
                Check("F7 附录引用显示 (A.1)", txt.TrimEnd('\r', '\a').Contains("按式(A.1)计算"), "Text=" + Escape(txt));
                Check("F7 使用附录序列 GBFormulaA", FieldCodes(doc).Contains("SEQ GBFormulaA"),
                      "Fields=" + FieldCodes(doc));
                Check("F7 附录引用是 REF 域", HasFieldCode(doc, "REF GBFormulaRef"),
                      "Fields=" + FieldCodes(doc));
                Check("F7 附录编号域在公式外", !FormulaFieldInsideMath(doc, fp),
                      FormulaFieldInsideMath(doc, fp) ? "SEQ 域仍在 m:oMath 内" : "SEQ 域在公式域外");
                // The err text from the update call is added to help explain a missing bookmark.
                Check("F7 书签覆盖 A.1", BookmarkText(doc).Contains("A.1"),
                      "书签=" + BookmarkDump(doc) + "｜" + err);
            }
            catch (Exception e)
            {
                Fail("F7 异常", e.Message);
            }
            finally
            {
                CloseDoc(doc);
            }
        }
    }
}
