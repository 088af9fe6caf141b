/*
 * Counts `<w:tab/>` elements in one Word paragraph's OpenXML, split into those inside Office Math
 * blocks and those outside, and returns both counts as a text line. Errors come back as a message
 * rather than being thrown.
 */
using System;
using System.Text.RegularExpressions;

namespace GBTHelper.Diagnostics
{
    internal static partial class InteractionLab
    {
        private static string TabPatrol(dynamic doc, int idx)
        {
            try
            {
                var p = doc.Paragraphs[idx];
                string xml = Convert.ToString(p.Range.WordOpenXML) ?? string.Empty;
                var m = Regex.Match(xml, "<w:p[ >].*?</w:p>", RegexOptions.Singleline);
                // If no `<w:p>` element matches, the whole package XML is scanned instead.
                string paraXml = m.Success ? m.Value : xml;
                int inMath = 0;
                int outMath = 0;
                string rem = paraXml;
                foreach (Match mm in Regex.Matches(paraXml, "<m:oMath[ >].*?</m:oMath>", RegexOptions.Singleline))
                {
                    inMath += Regex.Matches(mm.Value, "<w:tab/>").Count;
                    // Swapping each math block for a placeholder keeps its tabs out of the outside
                    // count.
                    rem = rem.Replace(mm.Value, "[OMATH]");
                }
                outMath = Regex.Matches(rem, "<w:tab/>").Count;
                return "域外Tab=" + outMath.ToString() + " 域内Tab=" + inMath.ToString();
            }
            catch (Exception ex)
            {
                // `idx` goes straight to the `Paragraphs` collection, so a bad index ends up here.
                return "TabPatrol 失败：" + ex.Message;
            }
        }
    }
}
