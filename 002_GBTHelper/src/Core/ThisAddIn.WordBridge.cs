/*
 * Inserts a tab run at the start of the first paragraph that contains an Office Math element,
 * inside a Word flat XML package string. The package is parsed, the document part's body is
 * searched, and the new string is returned through modified. A paragraph that already starts with
 * a tab run is left as it is. A missing part, a missing paragraph or any exception gives false
 * with a message.
 */
namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        private static bool TryAddLeadingTabToPackage(string package, out string modified, out string message)
        {
            modified = null;
            message = null;
            try
            {
                System.Xml.Linq.XNamespace pkgNs = "http://schemas.microsoft.com/office/2006/xmlPackage";
                System.Xml.Linq.XNamespace wNs = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
                System.Xml.Linq.XNamespace mNs = "http://schemas.openxmlformats.org/officeDocument/2006/math";
                System.Xml.Linq.XDocument doc = System.Xml.Linq.XDocument.Parse(package, System.Xml.Linq.LoadOptions.PreserveWhitespace);
                System.Collections.Generic.IEnumerable<System.Xml.Linq.XElement> parts = doc.Descendants(pkgNs + "part");
                // The part name is matched case-insensitively; if it is missing, each following
                // lookup yields null, so the paragraph check below reports the failure.
                System.Xml.Linq.XElement documentPart = System.Linq.Enumerable.FirstOrDefault(parts, e => string.Equals((string)e.Attribute(pkgNs + "name"), "/word/document.xml", System.StringComparison.OrdinalIgnoreCase));
                System.Xml.Linq.XElement xmlData = documentPart == null ? null : documentPart.Element(pkgNs + "xmlData");
                // The first child element of xmlData is taken as the document root without
                // checking its name.
                System.Xml.Linq.XElement documentNode = xmlData == null ? null : System.Linq.Enumerable.FirstOrDefault(xmlData.Elements());
                System.Xml.Linq.XElement body = documentNode == null ? null : documentNode.Element(wNs + "body");
                // Descendants also reaches paragraphs nested in tables, and the first one holding
                // any oMath wins.
                System.Xml.Linq.XElement paragraph = body == null ? null : System.Linq.Enumerable.FirstOrDefault(body.Descendants(wNs + "p"), p => System.Linq.Enumerable.Any(p.Descendants(mNs + "oMath")));
                if (paragraph == null)
                {
                    message = "OpenXML 中找不到含公式的段落。";
                    return false;
                }
                System.Xml.Linq.XElement firstContent = System.Linq.Enumerable.FirstOrDefault(paragraph.Elements(), e => e.Name != wNs + "pPr");
                // Skipping pPr looks at the first real content, so repeated calls add at most one
                // tab and otherwise return the package unchanged.
                if (firstContent != null && firstContent.Name == wNs + "r" && System.Linq.Enumerable.Any(firstContent.Elements(wNs + "tab")))
                {
                    modified = package;
                    return true;
                }
                System.Xml.Linq.XElement tabRun = new System.Xml.Linq.XElement(wNs + "r", new System.Xml.Linq.XElement(wNs + "tab"));
                System.Xml.Linq.XElement pPr = paragraph.Element(wNs + "pPr");
                if (pPr != null)
                {
                    // Paragraph properties must stay the paragraph's first child, so the run goes
                    // directly after them.
                    pPr.AddAfterSelf(tabRun);
                }
                else
                {
                    paragraph.AddFirst(tabRun);
                }
                // ToString omits the XML declaration, so a fixed one is restored below whenever
                // the input began with any declaration.
                modified = doc.ToString(System.Xml.Linq.SaveOptions.DisableFormatting);
                if (package.TrimStart().StartsWith("<?xml", System.StringComparison.OrdinalIgnoreCase))
                {
                    modified = "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>" + modified;
                }
                return true;
            }
            catch (System.Exception xmlEx)
            {
                message = "修改 OpenXML 失败：" + xmlEx.Message;
                Diag.Log("WordBridge：" + message);
                return false;
            }
        }
    }
}
