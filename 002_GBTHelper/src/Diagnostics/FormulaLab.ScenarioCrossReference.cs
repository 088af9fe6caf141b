/*
 * Builds a numbered formula in a new live Word document, appends text citing it, then checks that
 * WordBridge turns the citation into a REF cross-reference. Failures are reported through Check
 * and Fail, and the document is closed in finally even if a step throws.
 */
using System;
using GBTHelper.Core;

namespace GBTHelper.Diagnostics
{
    /// <summary>
    /// 公式交叉引用专项实验；真实 Word 会话，结束后关闭文档。
    /// </summary>
    internal static partial class FormulaLab
    {
        private static void ScenarioCrossReference(dynamic app)
        {
            Log("==== F6 公式交叉引用（REF）====");
            dynamic doc = null;
            try
            {
                doc = app.Documents.Add();
                BuildFormula(doc, true, true);

                // Word paragraph indexes start at 1, so a value below 1 means no formula paragraph
                // was found.
                int pi = FindFormulaParagraph(doc);
                if (pi < 1) { Fail("F6 定位到公式段", "未找到含公式的段落"); return; }

                string buildEvidence;
                if (!WordBridge.NormalizeFormulaForTest(doc, pi, "(1)", out buildEvidence))
                { Fail("F6 建立编号域", buildEvidence); return; }

                WordBridge.FixFormulaTabsForTest(doc, pi);

                // The leading \r starts a new paragraph, so the citation becomes the last
                // paragraph, which ParaCount later indexes.
                doc.Content.InsertAfter("\r按式(1)计算。");
                bool ok = WordBridge.UpdateFormulaCrossReferences(doc, out string reason);
                string shown = ParaText(doc, ParaCount(doc));
                Check("F6 交叉引用更新返回", ok, ok ? "true" : "false：" + reason);

                // Trailing paragraph and cell marks are trimmed before matching.
                Check("F6 引用显示 (1)", shown.TrimEnd('\r', '\x07').Contains("按式(1)计算"),
                      "Text=" + Escape(shown));
                Check("F6 引用是 REF 域",
                      HasFieldCode(doc, "REF GBFormulaRef"),
                      "Fields=" + FieldCodes(doc));
            }
            catch (Exception ex) { Fail("F6 异常", ex.Message); }
            finally { CloseDoc(doc); }
        }
    }
}
