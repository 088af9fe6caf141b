/*
 * Checks late-bound whether any field code in a Word document starts with a prefix, logging COM
 * failures and returning false.
 */
using System;
using System.IO.Compression;
using GBTHelper.Core;
using Word = Microsoft.Office.Interop.Word;

namespace GBTHelper.Diagnostics
{
    internal static partial class FormulaLab
    {
        private static bool HasFieldCode(object doc, string prefix)
        {
            try
            {
                int n = Convert.ToInt32(((dynamic)doc).Fields.Count);
                // Word's Fields collection is 1-based.
                for (int i = 1; i <= n; i++)
                {
                    // Leading whitespace is trimmed before a case-insensitive match, so " EQ
                    // \f(1,2)" matches prefix "eq".
                    if (((string)WordBridge.FieldCodeText(((dynamic)doc).Fields[i]).TrimStart()).StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                        return true;
                }
            }
            catch (Exception ex) { Diag.Log("FormulaLab：读取域代码失败：" + ex.Message); }
            // Also reached after an exception ends the scan.
            return false;
        }

    }
}
