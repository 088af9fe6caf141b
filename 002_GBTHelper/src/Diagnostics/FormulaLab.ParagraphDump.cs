/*
 * Builds one diagnostic line listing each paragraph of a dynamic document as index:style=text,
 * joined by " | ".
 */
using System;
using System.Linq;

namespace GBTHelper.Diagnostics {
    internal static partial class FormulaLab {
        private static string ParagraphDump(dynamic doc) {
            try {
                var sb = new System.Text.StringBuilder();
                // Paragraphs are indexed from 1 through Count inclusive, and Count is read only
                // once, before the loop starts.
                for (int i = 1, n = global::System.Convert.ToInt32(doc.Paragraphs.Count); i <= n; i++) {
                    var p = doc.Paragraphs[i];
                    if (sb.Length > 0) sb.Append(" | ");
                    sb.Append(i).Append(":")
                      .Append(global::System.Convert.ToString(p.Range.Style.NameLocal)).Append("=")
                      .Append(Escape(global::System.Convert.ToString(p.Range.Text)));
                }
                return sb.ToString();
            } catch {
                // Any exception while reading the dynamic object returns "?" and drops whatever
                // was already built.
                return "?";
            }
        }
    }
}
