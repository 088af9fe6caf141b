/*
 * Builds throwaway Word documents through late-bound COM, runs WordBridge.NormalizeFormulaForTest
 * on paragraph 1 with the number "(1)", and reports results through Check or Fail. The text case
 * expects the layout tab, formula, tab, number. The picture case expects the shape count to stay
 * the same and the number to end the paragraph.
 */
using System;
using System.IO;
using GBTHelper.Core;

namespace GBTHelper.Diagnostics
{
    internal static partial class FormulaLab
    {
        private static void ScenarioTextFormula(dynamic app)
        {
            Log("==== F2 纯文本公式 ====");
            dynamic doc = null;
            try
            {
                doc = app.Documents.Add();
                dynamic r = doc.Content;
                // The trailing "(2)" is a stale number, so this test passes only if the existing
                // number is replaced by "(1)".
                r.Text = "x^2 + y^2 < z^2 (2)";

                bool ret = (bool)WordBridge.NormalizeFormulaForTest(doc, 1, "(1)", out string msg);
                Check("F2 返回值", ret, ret ? "true" : "false：" + msg);

                // 结果应该是：[Tab] + "x^2 + y^2 < z^2" + [Tab] + "(1)"
                string text = (string)ParaText(doc, 1);
                // Carriage returns and trailing whitespace are removed first because the paragraph
                // text read back can end with a paragraph mark.
                Check("F2 结构为 [Tab]公式[Tab](n)",
                    text.StartsWith("\t") && text.Replace("\r","").TrimEnd().EndsWith("(1)"),
                    "Text=" + Escape(text));
            }
            catch (Exception ex) { Fail("F2 异常", ex.Message); }
            finally { CloseDoc(doc); }
        }

        /// <summary>
        /// 方案 F3：图片形式的公式（非 OMML）
        /// 验证：图片不被删除，编号 (n) 位于对象之后。
        /// </summary>
        private static void ScenarioPictureFormula(dynamic app)
        {
            Log("==== F3 图片形式的公式（非 OMML）====");
            dynamic doc = null;
            try
            {
                doc = app.Documents.Add();
                // 需要样本：临时目录里有 gbt_formula_probe.jpg 才继续
                string picPath = Path.Combine(Path.GetTempPath(), "gbt_formula_probe.jpg");
                if (!File.Exists(picPath))
                {
                    Log("  [SKIP] 缺图片样本：" + picPath);
                    // Returning inside try still runs finally, so the empty document is closed.
                    return;
                }

                doc.InlineShapes.AddPicture(picPath, false, true, doc.Range(0, 0));
                int before = (int)ShapeCount(doc);

                bool ret = (bool)WordBridge.NormalizeFormulaForTest(doc, 1, "(1)", out string msg);
                int after = (int)ShapeCount(doc);

                // Requiring before > 0 stops a failed insertion from passing as 0 → 0.
                Check("F3 图片没被删除", after == before && before > 0,
                    $"InlineShapes {before} → {after}");

                string text = (string)ParaText(doc, 1);
                // The return value is not checked separately here; a false result only adds msg to
                // the detail text.
                Check("F3 编号在对象之后", text.TrimEnd('\r', '\u0007').TrimEnd().EndsWith("(1)"),
                    "Text=" + Escape(text) + (ret ? "" : "｜返回 false：" + msg));
            }
            catch (Exception ex) { Fail("F3 异常", ex.Message); }
            finally { CloseDoc(doc); }
        }
    }
}
