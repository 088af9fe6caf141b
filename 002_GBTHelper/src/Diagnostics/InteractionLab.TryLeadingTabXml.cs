/*
 * Rebuilds the first paragraph of a Word document as tab, equation, tab, "(1)" by cutting its
 * first math object and paragraph properties out of the paragraph's WordOpenXML with regexes and
 * inserting a new paragraph over the original range. The result goes out through msg and the
 * return value, and exceptions are caught rather than thrown.
 */
using System;
using System.Text.RegularExpressions;

namespace GBTHelper.Diagnostics
{
    internal static partial class InteractionLab
    {
        /// <summary>
        /// 取首段的 WordOpenXML，抽出其中的 m:oMath 与 w:pPr，
        /// 按"制表符 + 公式 + 制表符 + (1)"重组后用 InsertXML 写回原段范围。
        /// </summary>
        private static bool TryLeadingTabXml(object doc, out string msg)
        {
            msg = null;
            try
            {
                dynamic d = doc;
                dynamic para = d.Paragraphs[1];
                // Bounds are read before any change so the later Range still covers the original
                // paragraph.
                int start = Convert.ToInt32(para.Range.Start);
                int end = Convert.ToInt32(para.Range.End);
                string xml = Convert.ToString(para.Range.WordOpenXML) ?? string.Empty;

                // The "[ >]" after w:p stops this from matching w:pPr or other w:p-prefixed tags.
                Match paraMatch = Regex.Match(xml, "<w:p[ >].*?</w:p>", RegexOptions.Singleline);
                string paraXml = paraMatch.Success ? paraMatch.Value : xml;

                // Only the first equation in the paragraph is kept.
                Match mathMatch = Regex.Match(paraXml, "<m:oMath[ >].*?</m:oMath>", RegexOptions.Singleline);
                if (!mathMatch.Success)
                {
                    msg = "段里找不到 m:oMath";
                    return false;
                }

                // Matches only a w:pPr tag without attributes; otherwise the stub has no
                // properties.
                Match pPrMatch = Regex.Match(paraXml, "<w:pPr\\s*>.*?</w:pPr>", RegexOptions.Singleline);
                string pPr = pPrMatch.Success ? pPrMatch.Value : string.Empty;

                // Prefixes are declared here because the cut-out fragments use w: and m: without
                // their declarations.
                string stub = "<w:p xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\" " +
                    "xmlns:m=\"http://schemas.openxmlformats.org/officeDocument/2006/math\">" +
                    pPr + "<w:r><w:tab/></w:r>" + mathMatch.Value + "<w:r><w:tab/></w:r>" +
                    "<w:r><w:t>(1)</w:t></w:r></w:p>";

                d.Range(start, end).InsertXML(stub);

                msg = "InsertXML 写回（" + stub.Length + " 字符）";
                return true;
            }
            catch (Exception ex)
            {
                msg = "InsertXML 异常：" + ex.Message;
                return false;
            }
        }
    }
}
