/*
 * Reads one Word paragraph's text or Open XML through late-bound COM calls and tests that XML for
 * formula markers: a given number inside an equation, a SEQ GBFormula or GBFormulaRef field inside
 * it, or a bookmark named GBFormulaRef_ something. The three XML checks go through ParagraphXml,
 * so a COM failure becomes an empty string and they return false.
 */
using System;
namespace GBTHelper.Diagnostics
{
    internal static partial class FormulaLab
    {
        private static string ParaText(dynamic doc, int index)
        {
            try { return Convert.ToString(doc.Paragraphs[index].Range.Text) ?? string.Empty; }
            catch { return string.Empty; }
        }

        private static string ParagraphXml(dynamic doc, int index)
        {
            try
            {
                string xml = Convert.ToString(doc.Paragraphs[index].Range.WordOpenXML) ?? string.Empty;
                // The lazy pattern keeps only the first w:p element; if none matches, the whole
                // package XML is returned.
                var m = System.Text.RegularExpressions.Regex.Match(xml, "<w:p[ >].*?</w:p>", System.Text.RegularExpressions.RegexOptions.Singleline);
                return m.Success ? m.Value : xml;
            }
            catch { return string.Empty; }
        }

        private static string Normalize(string xml)
        {
            // Strips rsid attributes with their leading whitespace, so XML differing only in
            // revision ids becomes identical text.
            return System.Text.RegularExpressions.Regex.Replace(xml ?? string.Empty, @"\s+w:rsid\w*=""[0-9A-Fa-f]*""", string.Empty);
        }

        private static bool NumberInsideMath(dynamic doc, int index, string number)
        {
            string xml = ParagraphXml(doc, index);
            // Only the first m:oMath in the paragraph is searched.
            var m = System.Text.RegularExpressions.Regex.Match(xml, "<m:oMath[ >].*?</m:oMath>", System.Text.RegularExpressions.RegexOptions.Singleline);
            if (!m.Success) return false;
            // The escaped number may be padded by whitespace but must fill the m:t text, so 12
            // matches <m:t> 12 </m:t> but not <m:t>(12)</m:t>.
            return System.Text.RegularExpressions.Regex.IsMatch(m.Value, @"<m:t[^>]*>\s*" + System.Text.RegularExpressions.Regex.Escape(number) + @"\s*</m:t>");
        }

        private static bool FormulaFieldInsideMath(dynamic doc, int index)
        {
            string xml = ParagraphXml(doc, index);
            var m = System.Text.RegularExpressions.Regex.Match(xml, "<m:oMath[ >].*?</m:oMath>", System.Text.RegularExpressions.RegexOptions.Singleline);
            return m.Success && System.Text.RegularExpressions.Regex.IsMatch(m.Value, "SEQ\\s+GBFormula|GBFormulaRef", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        }

        private static bool HasFormulaBookmark(dynamic doc, int index)
        {
            return System.Text.RegularExpressions.Regex.IsMatch((string)ParagraphXml(doc, index), "<w:bookmarkStart[^>]*w:name=\"GBFormulaRef_");
        }
    }
}
