/*
 * Checks that normalizing a formula paragraph twice gives the same result. It builds a formula in
 * a new document, normalizes that paragraph twice with the same label, and compares the normalized
 * XML after each pass. It also requires exactly one OMaths entry at the end.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Windows.Forms;
using GBTHelper.Core;

namespace GBTHelper.Diagnostics
{
    internal static partial class FormulaLab
    {
        private static void ScenarioIdempotent(dynamic app)
        {
            Log("==== F5 幂等（同一段连跑两次）====");
            dynamic doc = null;
            try
            {
                doc = app.Documents.Add();
                BuildFormula(doc, true, true);
                int p = FindFormulaParagraph(doc);
                // An index below 1 means no formula paragraph was found, so the check fails and
                // returns; the finally block still closes the document.
                if (p < 1) { Fail("F5 定位到公式段", "未找到含公式的段落"); return; }

                WordBridge.NormalizeFormulaForTest(doc, p, "(1)", out string log1);
                string r1 = Normalize(ParagraphXml(doc, p));
                // The second pass uses the same index and label, so any difference from r1 comes
                // from the normalization itself.
                WordBridge.NormalizeFormulaForTest(doc, p, "(1)", out string log2);
                string r2 = Normalize(ParagraphXml(doc, p));

                // 把两次的段落 XML 落盘以便排查差异
                if (r1 != r2)
                {
                    // A failed write is only logged, so the comparison check below still runs.
                    try
                    {
                        string f1 = Path.Combine(Path.GetTempPath(), "gbt-f5-run1.xml");
                        string f2 = Path.Combine(Path.GetTempPath(), "gbt-f5-run2.xml");
                        File.WriteAllText(f1, r1, System.Text.Encoding.UTF8);
                        File.WriteAllText(f2, r2, System.Text.Encoding.UTF8);
                        Log("    [dbg] F5 XML 差异已写入：" + f1 + " / " + f2);
                    }
                    catch (Exception dbg) { Log("    [dbg] F5 XML 差异写盘失败：" + dbg.Message); }
                }
                Check("F5 二次执行结构一致", r1 == r2, r1 == r2 ? "结构一致（忽略 rsid）" : "结构发生变化");
                Check("F5 公式仍只有 1 个", OmCount(doc) == 1, "OMaths.Count=" + OmCount(doc));
            }
            catch (Exception ex) { Fail("F5 异常", ex.Message); }
            finally { CloseDoc(doc); }
        }
    }
}
