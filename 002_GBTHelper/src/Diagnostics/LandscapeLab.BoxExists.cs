/*
 * Finds shapes in a document's Shapes collection by exact, case-sensitive name through late-bound
 * dynamic calls. One helper reports whether a match exists and the other deletes one. Errors are
 * logged through Diag.Log and turned into a false result instead of being thrown.
 */
using System;

namespace GBTHelper.Diagnostics
{
    internal static partial class LandscapeLab
    {
        private static bool BoxExists(object doc, string fullName)
        {
            try
            {
                dynamic shs = ((dynamic)doc).Shapes;
                // The collection is indexed from 1, and Count is read again on every pass.
                for (int i = 1; i <= (int)shs.Count; i++)
                {
                    // A shape whose name cannot be read is logged and skipped, and the scan goes
                    // on.
                    try { if (string.Equals(Convert.ToString(shs[i].Name), fullName, StringComparison.Ordinal)) return true; }
                    catch (Exception ex) { Diag.Log("LandscapeLab：读形状名失败：" + ex.Message); }
                }
            }
            catch (Exception e) { Diag.Log("LandscapeLab：查框失败：" + e.Message); }
            return false;
        }
        private static bool DeleteShape(object doc, string fullName)
        {
            try
            {
                dynamic shs = ((dynamic)doc).Shapes;
                int n = (int)shs.Count;
                // The scan runs from the end, so if several shapes share the name, only the
                // highest-indexed one is deleted.
                for (int i = n; i >= 1; i--)
                {
                    try
                    {
                        if (string.Equals(Convert.ToString(shs[i].Name), fullName, StringComparison.Ordinal))
                        { shs[i].Delete(); return true; }
                    }
                    catch (Exception e) { Diag.Log("LandscapeLab：删框失败：" + e.Message); }
                }
            }
            catch (Exception ex) { Diag.Log("LandscapeLab：遍历形状失败：" + ex.Message); }
            // False means either that no shape matched or that the scan failed; callers cannot
            // tell which.
            return false;
        }
    }
}
