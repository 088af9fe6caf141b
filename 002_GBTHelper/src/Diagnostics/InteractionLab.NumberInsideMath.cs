/*
 * Checks whether a Word paragraph's math zones contain a parenthesized label such as (2) or (A.1),
 * by matching its WordOpenXML.
 */
using System;
using System.IO.Compression;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Word;
using Microsoft.Office.Tools.Ribbon;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using Word = Microsoft.Office.Interop.Word;
using ContainerDepthSkipTuple = System.ValueTuple<bool, int?, int?, int?>;

namespace GBTHelper.Diagnostics {
    internal static partial class InteractionLab {
        private static bool NumberInsideMath(object doc, int paragraphNumber) {
            try {
                string raw = System.Convert.ToString(((dynamic)doc).Paragraphs[paragraphNumber].Range.WordOpenXML) ?? string.Empty;
                // Lazy match keeps only the first w:p element; without one, the whole package text
                // is searched.
                var block = Regex.Match(raw, @"<w:p[ >].*?</w:p>", RegexOptions.Singleline);
                string context = block.Success ? block.Value : raw;
                // A label must fill an entire m:t run, with ASCII or full-width parentheses, so
                // "x(3)" fails.
                foreach (Match m in Regex.Matches(context, @"<m:oMath[ >].*?</m:oMath>", RegexOptions.Singleline))
                    if (Regex.IsMatch(m.Value, @"<m:t[^>]*>\s*[\(（][A-Z0-9.]+[\)）]\s*</m:t>"))
                        return true;
            }
            catch (Exception ex){Diag.Log("静默忽略 [InteractionLab.cs NumberInsideMath]："+ex.Message);}
            // Also reached after any exception, which is logged and swallowed.
            return false;
        }
    }
}
