/*
 * Adds a tab run right after the last top-level formula in the first formula paragraph of a Word
 * flat XML package string, returning the rewritten package. It parses the package, walks from the
 * /word/document.xml part to its body, and leaves the text unchanged if a tab run already follows
 * the formula. Problems come back as false with a message, and exceptions are also logged through
 * Diag.
 */
using System;
using System.Linq;
using Word = Microsoft.Office.Interop.Word;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        /// <summary>
        /// On success message stays null; when a tab is already present, modified is the untouched
        /// input, so callers can treat both true cases alike.
        /// </summary>
        private static bool TryAddTrailingTabToPackage(string package, out string modified, out string message)
        {
            modified = null;
            message = null;
            try
            {
                System.Xml.Linq.XNamespace pkg = "http://schemas.microsoft.com/office/2006/xmlPackage";
                System.Xml.Linq.XNamespace w = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
                System.Xml.Linq.XNamespace m = "http://schemas.openxmlformats.org/officeDocument/2006/math";
                // PreserveWhitespace keeps spacing inside text runs intact through the round trip.
                var doc = System.Xml.Linq.XDocument.Parse(package, System.Xml.Linq.LoadOptions.PreserveWhitespace);
                var document = doc.Descendants(pkg + "part")
                    .FirstOrDefault(e => string.Equals((string)e.Attribute(pkg + "name"), "/word/document.xml", StringComparison.OrdinalIgnoreCase));
                var documentData = document?.Element(pkg + "xmlData");
                var word = documentData?.Elements().FirstOrDefault();
                var body = word?.Element(w + "body");
                var formulaParagraph = body?.Descendants(w + "p").FirstOrDefault(p => p.Descendants(m + "oMath").Any());
                if (formulaParagraph == null) { message = "OpenXML 中找不到含公式的段落。"; return false; }
                // Only direct children count, so a formula nested inside another element yields
                // the second error instead.
                var mathNode = formulaParagraph.Elements().LastOrDefault(e => e.Name == m + "oMath" || e.Name == m + "oMathPara");
                if (mathNode == null) { message = "OpenXML 中公式不在段落顶层。"; return false; }
                // Only the first following non-pPr sibling is checked; a tab run further along
                // still gets a new tab inserted.
                var next = mathNode.ElementsAfterSelf().FirstOrDefault(e => e.Name != w + "pPr");
                if (next != null && next.Name == w + "r" && next.Elements(w + "tab").Any())
                {
                    modified = package;
                    return true;
                }
                var tabRun = new System.Xml.Linq.XElement(w + "r", new System.Xml.Linq.XElement(w + "tab"));
                mathNode.AddAfterSelf(tabRun);
                // ToString writes no XML declaration, so one is prepended below only when the
                // input began with one.
                modified = doc.ToString(System.Xml.Linq.SaveOptions.DisableFormatting);
                if (package.TrimStart().StartsWith("<?xml", StringComparison.OrdinalIgnoreCase))
                    modified = "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>" + modified;
                return true;
            }
            catch (Exception ex)
            {
                message = "修改公式段 OpenXML（后置 Tab）失败：" + ex.Message;
                Diag.Log("WordBridge：" + message);
                return false;
            }
        }
    }
}
