// Stand-in for Word's object model (Microsoft.Office.Interop.Word): WordOpenXML (a Flat OPC package of the
// document or of a range) and InsertXML. Not Word itself. A range package whose range ended at a paragraph
// mark carries one extra empty paragraph, so inserting it back gives whole paragraphs again.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using DocumentFormat.OpenXml.Packaging;

namespace Microsoft.Office.Interop.Word
{
    internal static class FlatOpc
    {
        public static string DocumentXml(Document doc)
        {
            using (var ms = new MemoryStream())
            {
                Docx.SaveTo(doc, ms, false);
                ms.Position = 0;
                using (var pkg = WordprocessingDocument.Open(ms, false)) return pkg.ToFlatOpcString();
            }
        }

        public static string RangeXml(Range r)
        {
            Document temp = CopyOf(r);
            return DocumentXml(temp);
        }

        /// <summary>A detached document holding the range's content (and the source's styles and lists).</summary>
        private static Document CopyOf(Range r)
        {
            Document src = r.Doc;
            Document temp = src.App.NewDocument("range");
            temp.StyleList.Items.Clear();
            foreach (Style s in src.StyleList.Items)
                temp.StyleList.Items.Add(new Style(temp, s.LocalName, s.StyleType) { EnglishName = s.EnglishName, IsBuiltIn = s.IsBuiltIn, BaseName = s.BaseName, NextName = s.NextName, RunProps = s.RunProps.Clone(), ParaProps = s.ParaProps.Clone(), StyleId = s.StyleId });
            var listMap = new System.Collections.Generic.Dictionary<ListTemplate, ListTemplate>();
            foreach (ListTemplate lt in src.ListTemplateList.Items)
            {
                ListTemplate copy = temp.ListTemplateList.Add(lt.Outline, lt.TemplateName);
                for (int i = 1; i <= 9; i++)
                {
                    copy.Levels[i].Format = lt.Levels[i].Format; copy.Levels[i].Style = lt.Levels[i].Style; copy.Levels[i].Start = lt.Levels[i].Start; copy.Levels[i].Reset = lt.Levels[i].Reset;
                    if (lt.Levels[i].Linked != null) copy.Levels[i].LinkedStyle = lt.Levels[i].Linked;
                }
                listMap[lt] = copy;
            }
            Story from = r.Story;
            var chars = from.CopyChars(r.S, r.E);
            foreach (Ch c in chars)
                if (c.Para != null && c.Para["ListTemplate"] is ListTemplate lt && listMap.ContainsKey(lt)) c.Para["ListTemplate"] = listMap[lt];
            bool endsWithMark = r.E > r.S && from.Chars[r.E - 1].EndsParagraph;
            Story to = temp.Main;
            to.Chars.Clear();
            to.Chars.AddRange(chars);
            if (endsWithMark || to.Chars.Count == 0) to.Chars.Add(new Ch { C = '\r', Para = new Props() });
            else to.Chars.Add(new Ch { C = '\r', Para = from.TerminatorAt(Math.Max(r.S, r.E - 1)).Para.Clone() });
            foreach (Field f in from.Fields.Where(f => f.AnchorStart >= r.S && f.AnchorEnd <= r.E))
                to.Fields.Add(new Field(to, f.AnchorStart - r.S, f.AnchorEnd - r.S, f.CodeText));
            foreach (Bookmark b in from.Bookmarks.Where(b => b.AnchorStart >= r.S && b.AnchorEnd <= r.E))
                to.Bookmarks.Add(new Bookmark(to, b.BookmarkName, b.AnchorStart - r.S, b.AnchorEnd - r.S));
            foreach (ContentControl c in from.Controls.Where(c => c.AnchorStart >= r.S && c.AnchorEnd <= r.E))
                to.Controls.Add(new ContentControl(to, c.ControlType, c.AnchorStart - r.S, c.AnchorEnd - r.S) { Tag = c.Tag, Title = c.Title, DateDisplayFormat = c.DateDisplayFormat, LockContents = c.LockContents, LockContentControl = c.LockContentControl });
            foreach (OMath m in src.OMathList.Where(m => m.Story == from && m.AnchorStart >= r.S && m.AnchorEnd <= r.E))
                temp.OMathList.Add(new OMath(to, m.AnchorStart - r.S, m.AnchorEnd - r.S));
            to.Changed();
            return temp;
        }

        /// <summary>A Flat OPC string as a zipped package (each pkg:part becomes a zip entry).</summary>
        private static MemoryStream Unflatten(string xml)
        {
            XNamespace pkgNs = "http://schemas.microsoft.com/office/2006/xmlPackage";
            XDocument flat = XDocument.Parse(xml);
            var ms = new MemoryStream();
            using (var zip = new System.IO.Compression.ZipArchive(ms, System.IO.Compression.ZipArchiveMode.Create, true))
            {
                var types = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?><Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\">");
                foreach (XElement part in flat.Root.Elements(pkgNs + "part"))
                {
                    string name = (string)part.Attribute(pkgNs + "name");
                    string type = (string)part.Attribute(pkgNs + "contentType");
                    if (!name.EndsWith(".rels", StringComparison.OrdinalIgnoreCase))
                        types.Append("<Override PartName=\"" + name + "\" ContentType=\"" + type + "\"/>");
                    XElement data = part.Element(pkgNs + "xmlData");
                    XElement binary = part.Element(pkgNs + "binaryData");
                    byte[] bytes = data != null
                        ? new UTF8Encoding(false).GetBytes(data.Elements().First().ToString(SaveOptions.DisableFormatting))
                        : Convert.FromBase64String(binary == null ? string.Empty : binary.Value);
                    using (var s = zip.CreateEntry(name.TrimStart('/')).Open()) s.Write(bytes, 0, bytes.Length);
                }
                types.Append("<Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/></Types>");
                byte[] t = new UTF8Encoding(false).GetBytes(types.ToString());
                using (var s = zip.CreateEntry("[Content_Types].xml").Open()) s.Write(t, 0, t.Length);
            }
            ms.Position = 0;
            return ms;
        }

        /// <summary>Replace the range with the content of a Flat OPC package (or a bare w:document).</summary>
        public static void InsertInto(Range r, string xml)
        {
            Document src;
            string trimmed = (xml ?? string.Empty).TrimStart();
            if (trimmed.IndexOf("pkg:package", StringComparison.Ordinal) >= 0)
            {
                using (var ms = Unflatten(xml))
                using (var pkg = WordprocessingDocument.Open(ms, false)) src = Docx.LoadPackage(r.Doc.App, pkg);
            }
            else
            {
                using (var ms = new MemoryStream())
                {
                    using (var pkg = WordprocessingDocument.Create(ms, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
                    {
                        MainDocumentPart main = pkg.AddMainDocumentPart();
                        Docx.Put(main, xml);
                    }
                    ms.Position = 0;
                    using (var pkg = WordprocessingDocument.Open(ms, false)) src = Docx.LoadPackage(r.Doc.App, pkg);
                }
            }
            Document target = r.Doc;
            foreach (Style s in src.StyleList.Items)
                if (target.StyleList.Find(s.LocalName) == null)
                    target.StyleList.Items.Add(new Style(target, s.LocalName, s.StyleType) { EnglishName = s.EnglishName, BaseName = s.BaseName, NextName = s.NextName, RunProps = s.RunProps.Clone(), ParaProps = s.ParaProps.Clone() });
            Story from = src.Main;
            int take = from.Length - 1;   // the package's final paragraph mark stays behind
            var chars = from.Chars.Take(take).ToList();
            foreach (Ch c in chars)
            {
                if (c.Para == null || !(c.Para["ListTemplate"] is ListTemplate lt)) continue;
                // The stub matches list templates only by a non-empty name, and any list without a
                // match loses its numbering. Word brings the package's own numbering definitions
                // into the document.
                ListTemplate same = target.ListTemplateList.Items.FirstOrDefault(x => x.TemplateName == lt.TemplateName && !string.IsNullOrEmpty(x.TemplateName));
                if (same != null) c.Para["ListTemplate"] = same; else c.Para["ListTemplate"] = null;
            }
            Story to = r.Story;
            to.Delete(r.S, r.E);
            int at = r.S;
            r.E = r.S;
            to.InsertRaw(at, chars, r);
            foreach (Field f in from.Fields.Where(f => f.AnchorEnd <= take))
                to.Fields.Add(new Field(to, f.AnchorStart + at, f.AnchorEnd + at, f.CodeText));
            foreach (Bookmark b in from.Bookmarks.Where(b => b.AnchorEnd <= take))
            {
                to.Bookmarks.RemoveAll(x => string.Equals(x.BookmarkName, b.BookmarkName, StringComparison.OrdinalIgnoreCase));
                to.Bookmarks.Add(new Bookmark(to, b.BookmarkName, b.AnchorStart + at, b.AnchorEnd + at));
            }
            foreach (ContentControl c in from.Controls.Where(c => c.AnchorEnd <= take))
                to.Controls.Add(new ContentControl(to, c.ControlType, c.AnchorStart + at, c.AnchorEnd + at) { Tag = c.Tag, Title = c.Title, DateDisplayFormat = c.DateDisplayFormat });
            foreach (OMath m in src.OMathList.Where(m => m.AnchorEnd <= take))
                target.OMathList.Add(new OMath(to, m.AnchorStart + at, m.AnchorEnd + at));
            foreach (TableData t in from.Tables.Where(t => t.AnchorEnd <= take))
            {
                t.Story = to;
                t.AnchorStart += at;
                t.AnchorEnd += at;
                to.Tables.Add(t);
            }
            foreach (InlineShape s in src.InlineList) target.InlineList.Add(s);
            to.Changed();
        }
    }

    /// <summary>PDF export: one page per stand-in page, the text of each paragraph on its own line.</summary>
    internal static class Pdf
    {
        /// <summary>
        /// Word lays out and renders the real pages. This export writes only text, one line per
        /// paragraph, with no wrapping, formatting, tables, images, headers or footers.
        /// </summary>
        public static void Write(Document doc, string path)
        {
            var pages = new System.Collections.Generic.List<string>();
            var starts = doc.PageStarts;
            for (int i = 0; i < starts.Count; i++)
            {
                int end = i + 1 < starts.Count ? starts[i + 1] : doc.Main.Length;
                pages.Add(doc.Main.Text(starts[i], end));
            }
            var objects = new System.Collections.Generic.List<string>();
            objects.Add("<< /Type /Catalog /Pages 2 0 R >>");
            objects.Add(null);
            objects.Add("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>");
            var kids = new StringBuilder();
            foreach (string page in pages)
            {
                var content = new StringBuilder("BT /F1 10 Tf 50 800 Td 14 TL ");
                foreach (string line in page.Split('\r', '\f'))
                {
                    var ascii = new StringBuilder();
                    // Every character above 127 becomes '?', so Chinese text does not survive.
                    // Parentheses, backslashes and control characters become spaces rather than
                    // being escaped as PDF strings allow.
                    foreach (char c in line) ascii.Append(c < 128 && c >= ' ' && c != '(' && c != ')' && c != '\\' ? c : c >= 128 ? '?' : ' ');
                    content.Append("(" + ascii + ") ' ");
                }
                content.Append("ET");
                objects.Add("<< /Length " + content.Length + " >>\nstream\n" + content + "\nendstream");
                int contentId = objects.Count;
                objects.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents " + contentId + " 0 R >>");
                kids.Append(objects.Count + " 0 R ");
            }
            objects[1] = "<< /Type /Pages /Kids [" + kids + "] /Count " + pages.Count + " >>";
            var sb = new StringBuilder("%PDF-1.4\n");
            var offsets = new System.Collections.Generic.List<int>();
            for (int i = 0; i < objects.Count; i++)
            {
                offsets.Add(Encoding.ASCII.GetByteCount(sb.ToString()));
                sb.Append((i + 1) + " 0 obj\n" + objects[i] + "\nendobj\n");
            }
            int xref = Encoding.ASCII.GetByteCount(sb.ToString());
            sb.Append("xref\n0 " + (objects.Count + 1) + "\n0000000000 65535 f \n");
            foreach (int o in offsets) sb.Append(o.ToString("D10") + " 00000 n \n");
            sb.Append("trailer\n<< /Size " + (objects.Count + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
            File.WriteAllText(path, sb.ToString(), Encoding.ASCII);
        }
    }
}
