/*
 * Sandbox scenario that builds a throwaway Word document with two numbered formula paragraphs and
 * a body line citing formula (2). It then inserts a new formula before the second one and checks
 * that renumbering turns both that formula and the citation into (3). The order matters: styles
 * first, then numbering, cross-reference creation, insertion and renumbering. The document is
 * closed in finally, even after an exception.
 */
using System;

namespace GBTHelper.Diagnostics
{
    /// <summary>v1.1.45 沙箱：“插入公式后既有 REF 编号随之更新”验证。</summary>
    internal static partial class FormulaLab
    {
        private static void ScenarioCrossReferenceRenumber(dynamic app)
        {
            Log("==== F9 插入公式后既有 REF 随编号更新 ====");
            dynamic doc = null;
            try
            {
                dynamic docs = app.Documents;
                doc = docs.Add();
                GBTHelper.Core.WordBridge.EnsureStandardStyles(doc, out int paraCount, out string styleError);
                doc.Content.Text = "a=1";
                doc.Paragraphs[1].Range.Style = "GBalritro_正文公式";
                // The leading "\r" starts a new paragraph, so Paragraphs[2] exists for the style
                // assignment.
                doc.Content.InsertAfter("\rb=2");
                doc.Paragraphs[2].Range.Style = "GBalritro_正文公式";

                string s1 = null, s2 = null;
                bool o1 = GBTHelper.Core.WordBridge.NormalizeFormulaForTest(doc, 1, "(1)", out s1);
                // && skips the second numbering once the first fails, and s1 ?? s2 reports
                // whichever error was set.
                bool o2 = o1 && GBTHelper.Core.WordBridge.NormalizeFormulaForTest(doc, 2, "(2)", out s2);
                if (!o2) { Fail("F9 建立两个公式", s1 ?? s2); return; }

                doc.Content.InsertAfter("\r按式(2)计算。");
                doc.Paragraphs[3].Range.Style = "GBalritro_标准正文";
                string newRef = null;
                // newRef only appears later in the failure text of the (3) check.
                GBTHelper.Core.WordBridge.UpdateFormulaCrossReferences(doc, out newRef);
                string before = ParaText(doc, 3).TrimEnd('\r', '\a');
                Check("F9 初始引用为 (2)", before.Contains("按式(2)计算"), "Text=" + Escape(before));

                // 在既有公式前插入一段新公式，既有公式编号 (2)->(3)。
                dynamic f2 = doc.Paragraphs[2];
                // Adding at the old second formula's range puts an empty paragraph before it, so
                // "b=2" shifts to paragraph 3 and the citation to paragraph 4.
                dynamic f2New = doc.Paragraphs.Add(f2.Range);
                f2New.Range.Style = "GBalritro_正文公式";
                // End - 1 leaves the paragraph mark out, so "c=3" fills the new paragraph without
                // merging it into the next one.
                doc.Range(Convert.ToInt32(f2New.Range.Start), Convert.ToInt32(f2New.Range.End) - 1).Text = "c=3";
                Log("    [dbg] F9 插入后段落：" + ParagraphDump(doc));
                string renumError = null;
                bool sharedOk = GBTHelper.Core.WordBridge.RenumberFormulasForTest(doc, 1, out renumError);
                Log("    [dbg] F9 重编号后段落：" + ParagraphDump(doc));
                Check("F9 重编号返回", sharedOk, sharedOk ? "true" : "false：" + renumError);
                // The citation is read as the last paragraph because the insertion moved it off
                // paragraph 3.
                string after = ParaText(doc, ParaCount(doc)).TrimEnd('\r', '\a');
                Check("F9 引用随编号更新为 (3)", after.Contains("按式(3)计算"), "Text=" + Escape(after) + "｜" + newRef);
                Check("F9 原公式确实变为 (3)", ParaText(doc, 3).TrimEnd('\r', '\a').Contains("(3)"), "第3段=" + Escape(ParaText(doc, 3)));
            }
            catch (Exception ex) { Log(ex.ToString()); Fail("F9 异常", ex.Message); }
            finally { CloseDoc(doc); }
        }
    }
}
