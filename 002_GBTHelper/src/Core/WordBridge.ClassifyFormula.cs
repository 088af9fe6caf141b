/*
 * Classifies what kind of formula a Word range holds by probing its OMaths, then its inline
 * shapes, then its fields through late-bound calls, and returns the first kind that matches. Each
 * probe logs and swallows its own exceptions, so a host without a collection falls through to the
 * next probe. Anything escaping the probes yields Unknown.
 */
using System;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        public static FormulaKind ClassifyFormula(dynamic range)
        {
            try
            {
                try
                {
                    // Because this check runs first, an OMath outranks any shapes or fields in the
                    // same range.
                    if ((int)(range.OMaths.Count) > 0) return FormulaKind.OMath;
                }
                catch (Exception ex)
                {
                    Diag.Log("静默忽略 [WordBridge.cs:3171 宿主不支持 OMaths]：" + ex.Message);
                }
                try
                {
                    int n = Convert.ToInt32(range.InlineShapes.Count);
                    // Word collections are indexed from 1.
                    for (int i = 1; i <= n; i++)
                    {
                        var sh = range.InlineShapes[i];
                        int t = -1;
                        // An unreadable type stays -1, so it never matches.
                        try { t = Convert.ToInt32(sh.Type); } catch (Exception ex) { Diag.Log("静默忽略 [WordBridge.cs:3180 Convert.ToInt32(sh.Type) 失败]：" + ex.Message); }
                        if (t == 1) return FormulaKind.Ole;
                    }
                    // Shapes are present but none has type 1, so they count as a picture.
                    if (n > 0) return FormulaKind.Picture;
                }
                catch (Exception ex)
                {
                    Diag.Log("静默忽略 [WordBridge.cs:3192 宿主不支持 InlineShapes]：" + ex.Message);
                }
                try
                {
                    int n = Convert.ToInt32(range.Fields.Count);
                    for (int i = 1; i <= n; i++)
                    {
                        var f = range.Fields[i];
                        int t = -1;
                        try { t = Convert.ToInt32(f.Type); } catch (Exception ex) { Diag.Log("静默忽略 [WordBridge.cs:3201 Convert.ToInt32(f.Type) 失败]：" + ex.Message); }
                        string code = FieldCodeText(f);
                        // Either test is enough. A field of another type whose code reads " eq
                        // ..." still matches after trimming and a case-insensitive comparison.
                        if (t == 49 || code.TrimStart().StartsWith("EQ", StringComparison.OrdinalIgnoreCase))
                            return FormulaKind.EqField;
                    }
                }
                catch (Exception ex)
                {
                    Diag.Log("静默忽略 [WordBridge.cs:3211 宿主不支持 Fields]：" + ex.Message);
                }
                // This is also reached when fields exist but none of them matches.
                return FormulaKind.None;
            }
            catch
            {
                return FormulaKind.Unknown;
            }
        }
    }
}
