using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using GBTHelper.Core;
using Word = Microsoft.Office.Interop.Word;
using Microsoft.Office.Tools.Word;
using Microsoft.Office.Core;

namespace GBTHelper.Diagnostics
{
    /// <summary>
    /// Formula field diagnostics.
    /// Uses late binding so this compiles regardless of the project's Word
    /// interop version.
    /// </summary>
    internal static partial class FormulaLab
    {
        // List every GBFormulaRef* bookmark with its range and text,
        // so the bookmark round-trip of the backup/restore pipeline
        // can be verified.
        private static string BookmarkDump(dynamic doc)
        {
            try
            {
                var sb = new StringBuilder();
                // Word collections are 1-based, so the loop runs from 1 to Count inclusive; an
                // empty collection gives an empty string.
                int n = Convert.ToInt32(doc.Bookmarks.Count);
                for (int i = 1; i <= n; i++)
                {
                    var bm = doc.Bookmarks[i];
                    string nm = Convert.ToString(bm.Name) ?? string.Empty;
                    // Ordinal prefix match keeps the filter independent of culture, and bookmarks
                    // without this prefix are skipped.
                    if (!nm.StartsWith("GBFormulaRef", StringComparison.Ordinal))
                        continue;
                    // The separator goes only between entries, so the result never starts or ends
                    // with " | ".
                    if (sb.Length > 0) sb.Append(" | ");
                    sb.Append(nm).Append('@')
                      .Append(Convert.ToString(bm.Range.Start)).Append('-')
                      .Append(Convert.ToString(bm.Range.End)).Append('=')
                      .Append(Escape(Convert.ToString(bm.Range.Text)));
                }
                return sb.ToString();
            }
            catch
            {
                // Any COM or binding failure yields "?" rather than a partial dump.
                return "?";
            }
        }

    }
}
