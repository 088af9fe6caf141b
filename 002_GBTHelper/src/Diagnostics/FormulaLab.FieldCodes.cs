/*
 * Joins the trimmed code text of every field in a late-bound document into one " | "-separated
 * string, returning "?" if any step throws.
 */
using System;
using System.Text;

namespace GBTHelper.Diagnostics
{
    internal static partial class FormulaLab
    {
        private static string FieldCodes(dynamic doc)
        {
            try
            {
                var c = (int)Convert.ToInt32(doc.Fields.Count);
                var sb = new StringBuilder();
                // The Fields collection is indexed from 1, so the loop runs 1 to Count; zero
                // fields returns an empty string.
                for (int i = 1; i <= c; i++)
                {
                    // The separator goes only between entries, so three fields give "a | b | c".
                    if (sb.Length > 0) sb.Append(" | ");
                    sb.Append(GBTHelper.Core.WordBridge.FieldCodeText(doc.Fields[i]).Trim());
                }
                return sb.ToString();
            }
            catch { return "?"; }
        }
    }
}
