/*
 * Builds a one-line diagnostic summary of a Word document's fields: each field's trimmed code, its
 * result's start and end positions, and its result text passed through Escape.
 */
using System;
using System.Text;
using GBTHelper.Core;

namespace GBTHelper.Diagnostics
{
    /// <summary>域公式开发实验台（内部诊断用）</summary>
    internal static partial class FormulaLab
    {
        private static string FieldDump(dynamic doc)
        {
            // Any exception while reading fields turns the whole dump into "?", never a partial
            // string.
            try
            {
                int n = Convert.ToInt32(doc.Fields.Count);
                var sb = new StringBuilder();
                // Word's Fields collection is 1-based, so the loop runs from 1 to Count inclusive.
                for (int i = 1; i <= n; i++)
                {
                    if (sb.Length > 0) sb.Append(" | ");
                    dynamic f = doc.Fields[i];
                    // For example, code PAGE with result range 10-12 showing 3 gives
                    // "PAGE@10-12=3".
                    sb.Append(WordBridge.FieldCodeText(f).Trim())
                      .Append("@").Append(Convert.ToString(f.Result.Start))
                      .Append("-").Append(Convert.ToString(f.Result.End))
                      .Append("=").Append(Escape(Convert.ToString(f.Result.Text)));
                }
                return sb.ToString();
            }
            catch { return "?"; }
        }
    }
}
