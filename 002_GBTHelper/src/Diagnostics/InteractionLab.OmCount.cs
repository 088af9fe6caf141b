/*
 * Reads a document's equation count and paragraph text through late binding, returning -1 or "?"
 * instead of throwing.
 */
using System;

namespace GBTHelper.Diagnostics
{
    internal static partial class InteractionLab
    {
        private static int OmCount(object doc)
        {
            try { return Convert.ToInt32(((dynamic)doc).OMaths.Count); } catch { return -1; }
        }

        private static string EscParaText(object doc, int idx)
        {
            try
            {
                var t = Convert.ToString(((dynamic)doc).Paragraphs[idx].Range.Text) ?? string.Empty;
                // Shows carriage returns, bell characters and tabs as visible markers, so the text
                // stays on one line.
                return t.Replace("\r", "\\r").Replace("\u0007", "\\a").Replace("\t", "→");
            }
            catch { return "?"; }
        }
    }
}
