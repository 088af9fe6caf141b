/*
 * Collects the text of a document's bookmarks whose names begin with a fixed prefix, joined in
 * collection order with no separator.
 */
using System;
using System.Linq;
using System.Text;

namespace GBTHelper.Diagnostics
{
    internal static partial class FormulaLab
    {
        private static string BookmarkText(dynamic doc)
        {
            // Any failure in the late-bound calls yields an empty string, discarding any text
            // gathered so far.
            try
            {
                var sb = new System.Text.StringBuilder();
                int count = Convert.ToInt32(doc.Bookmarks.Count);
                // Indexes run from 1 through Count inclusive, matching a one-based collection.
                for (int i = 1; i <= count; i++)
                {
                    var bm = doc.Bookmarks[i];
                    // A null name becomes empty so StartsWith cannot throw.
                    string name = Convert.ToString(bm.Name) ?? string.Empty;
                    if (name.StartsWith("GBFormulaRef", StringComparison.Ordinal))
                        sb.Append(Convert.ToString(bm.Range.Text));
                }
                return sb.ToString();
            }
            catch { return string.Empty; }
        }
    }
}
