/*
 * Finds an unused bookmark name for formula references by probing the Word document's bookmarks,
 * and refreshes the formula fields in two passes. SEQ numbering fields are updated before the REF
 * fields that point at them. Failures are logged rather than rethrown.
 */
namespace GBTHelper.Core;

using System;

internal static partial class WordBridge
{
    private static string NextFormulaBookmarkName(dynamic doc)
    {
        try
        {
            // Returns the first free sequential name, e.g. GBFormulaRef_3 when _1 and _2 already
            // exist.
            for (int n = 1; n < 100000; n++)
            {
                string candidate = "GBFormulaRef_" + n.ToString();
                if (!doc.Bookmarks.Exists(candidate))
                    return candidate;
            }
        }
        catch (Exception ex)
        {
            Diag.Log("WordBridge：生成公式书签名失败：" + ex.Message);
        }
        // Used when probing throws or all 99,999 candidates are taken; this name is not checked
        // against existing bookmarks.
        return "GBFormulaRef_" + DateTime.Now.Ticks.ToString();
    }

    private static void UpdateFormulaFields(dynamic doc)
    {
        try
        {
            // 域代码 SEQ 的编号/样式格式化在插入当次可能不立刻写回正文，须对编号与 REF 两段都跑方法 Update。
            for (int pass = 0; pass <= 1; pass++)
            {
                // Fields are indexed from 1, and the count is read again on each pass.
                int n = Convert.ToInt32(doc.Fields.Count);
                for (int i = 1; i <= n; i++)
                {
                    try
                    {
                        dynamic field = doc.Fields[i];
                        // TrimStart lets field codes that begin with spaces still match the prefix
                        // tests.
                        string code = FieldCodeText(field).TrimStart();
                        bool match =
                            (pass == 0
                                ? code.StartsWith("SEQ GBFormula", StringComparison.OrdinalIgnoreCase)
                                : code.StartsWith("REF GBFormulaRef", StringComparison.OrdinalIgnoreCase));
                        if (!match)
                            continue;
                        field.Update();
                    }
                    catch (Exception inner)
                    {
                        // This per-field catch lets one failing field be skipped without stopping
                        // the rest.
                        Diag.Log("WordBridge：刷新公式域时跳过一项：" + inner.Message);
                    }
                }
            }
        }
        catch (Exception e)
        {
            Diag.Log("WordBridge：刷新公式域失败（不影响文档内容）：" + e.Message);
        }
    }
}
