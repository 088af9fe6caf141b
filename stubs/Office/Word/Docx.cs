// Stand-in for Word's object model (Microsoft.Office.Interop.Word): reading and writing .docx / .dotx through
// DocumentFormat.OpenXml (the package and its parts) with the part XML written and read here. Not Word itself.
// Covered: paragraphs and runs with the formatting the model keeps, styles, numbering, sections with page setup
// and headers / footers, fields, bookmarks, content controls, hyperlinks, tables, equations (as text), inline
// pictures and text boxes (as VML).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;

namespace Microsoft.Office.Interop.Word
{
    internal static partial class Docx
    {
        internal const string WNs = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
        internal const string RNs = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
        internal const string MNs = "http://schemas.openxmlformats.org/officeDocument/2006/math";
        internal const string VNs = "urn:schemas-microsoft-com:vml";
        internal const string ONs = "urn:schemas-microsoft-com:office:office";
        internal const string WpNs = "http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing";
        internal const string ANs = "http://schemas.openxmlformats.org/drawingml/2006/main";
        internal const string PicNs = "http://schemas.openxmlformats.org/drawingml/2006/picture";
        internal static readonly XNamespace W = WNs, R = RNs, M = MNs, V = VNs, O = ONs, Wp = WpNs, A = ANs, Pic = PicNs;

        private const string Header =
            "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>";
        private const string NsDecl =
            " xmlns:w=\"" + WNs + "\" xmlns:r=\"" + RNs + "\" xmlns:m=\"" + MNs + "\" xmlns:v=\"" + VNs + "\" xmlns:o=\"" + ONs +
            "\" xmlns:wp=\"" + WpNs + "\" xmlns:a=\"" + ANs + "\" xmlns:pic=\"" + PicNs +
            "\" xmlns:mc=\"http://schemas.openxmlformats.org/markup-compatibility/2006\" xmlns:wps=\"http://schemas.microsoft.com/office/word/2010/wordprocessingShape\"";

        // ================================================================ save

        public static void Save(Document doc, string path, int format)
        {
            string ext = System.IO.Path.GetExtension(path ?? string.Empty).ToLowerInvariant();
            if (format == 2 || format == 7 || ext == ".txt")
            {
                File.WriteAllText(path, doc.Main.Text(0, doc.Main.Length).Replace("\r\a", "\t").Replace("\r", "\r\n"), new UTF8Encoding(true));
                return;
            }
            if (format == 17 || ext == ".pdf") { Pdf.Write(doc, path); return; }
            // A .dotm path gets a plain template package in this stub, with no macro content,
            // whereas Word saves a .dotm as a macro-enabled template.
            bool template = format == 14 || format == 15 || ext == ".dotx" || ext == ".dotm";
            // Any other format code or extension, .doc, .rtf and .html included, still gets a
            // .docx package in this stub, whereas Word writes the format it is asked for.
            using (var ms = new MemoryStream())
            {
                SaveTo(doc, ms, template);
                File.WriteAllBytes(path, ms.ToArray());
            }
        }

        public static void SaveTo(Document doc, Stream stream, bool template)
        {
            using (var pkg = WordprocessingDocument.Create(stream, template ? WordprocessingDocumentType.Template : WordprocessingDocumentType.Document))
            {
                MainDocumentPart main = pkg.AddMainDocumentPart();
                var ctx = new Writer(doc, main);
                Put(main.AddNewPart<StyleDefinitionsPart>(), ctx.StylesXml());
                Put(main.AddNewPart<NumberingDefinitionsPart>(), ctx.NumberingXml());
                Put(main.AddNewPart<DocumentSettingsPart>(), ctx.SettingsXml());
                Put(main, ctx.DocumentXml());
            }
        }

        internal static void Put(OpenXmlPart part, string xml)
        {
            using (var s = part.GetStream(FileMode.Create, FileAccess.Write))
            using (var w = new StreamWriter(s, new UTF8Encoding(false)))
            {
                w.Write(xml);
            }
        }

        internal static string Read(OpenXmlPart part)
        {
            using (var s = part.GetStream(FileMode.Open, FileAccess.Read))
            using (var r = new StreamReader(s, Encoding.UTF8))
            {
                return r.ReadToEnd();
            }
        }

        private static string Esc(string s)
        {
            var sb = new StringBuilder(s.Length);
            foreach (char c in s)
            {
                switch (c)
                {
                    case '&': sb.Append("&amp;"); break;
                    case '<': sb.Append("&lt;"); break;
                    case '>': sb.Append("&gt;"); break;
                    case '"': sb.Append("&quot;"); break;
                    default: if (c >= ' ' || c == '\t') sb.Append(c); break;
                }
            }
            return sb.ToString();
        }

        private static string Tw(object pt) { return ((int)Math.Round(Com.F(pt) * 20)).ToString(CultureInfo.InvariantCulture); }

        private static string Hex(int bgr)
        {
            if (bgr == -16777216 || bgr < 0) return "auto";
            int r = bgr & 0xFF, g = (bgr >> 8) & 0xFF, b = (bgr >> 16) & 0xFF;
            return r.ToString("X2") + g.ToString("X2") + b.ToString("X2");
        }

        private static readonly string[] Highlights = { "none", "black", "blue", "cyan", "green", "magenta", "red", "yellow", "white", "darkBlue", "darkCyan", "darkGreen", "darkMagenta", "darkRed", "darkYellow", "darkGray", "lightGray" };
        private static readonly string[] Aligns = { "left", "center", "right", "both", "distribute" };
        private static readonly string[] BorderSides = { null, "top", "left", "bottom", "right", "insideH", "insideV" };

        private sealed class Writer
        {
            private readonly Document _doc;
            private readonly MainDocumentPart _main;
            private readonly Dictionary<string, string> _styleIds = new Dictionary<string, string>(StringComparer.Ordinal);
            private int _bookmarkIds;

            public Writer(Document doc, MainDocumentPart main)
            {
                _doc = doc;
                _main = main;
                var used = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (Style s in doc.StyleList.Items)
                {
                    string id = s.StyleId ?? (s.EnglishName != null ? s.EnglishName.Replace(" ", string.Empty) : new string(s.LocalName.Where(char.IsLetterOrDigit).ToArray()));
                    if (id.Length == 0) id = "S";
                    string unique = id;
                    for (int n = 1; !used.Add(unique); n++) unique = id + n;
                    _styleIds[s.LocalName] = unique;
                }
            }

            private string IdOf(string styleName)
            {
                string id;
                return styleName != null && _styleIds.TryGetValue(styleName, out id) ? id : null;
            }

            // ---------------------------------------------------------------- styles / numbering / settings

            public string StylesXml()
            {
                var sb = new StringBuilder(Header + "<w:styles" + NsDecl + ">");
                // These run and paragraph defaults are fixed and the same for every document,
                // whereas Word writes the document's own default font, size, language and
                // alignment.
                sb.Append("<w:docDefaults><w:rPrDefault><w:rPr><w:rFonts w:ascii=\"Times New Roman\" w:hAnsi=\"Times New Roman\" w:eastAsia=\"宋体\" w:cs=\"Times New Roman\"/><w:kern w:val=\"2\"/><w:sz w:val=\"21\"/><w:szCs w:val=\"21\"/><w:lang w:val=\"en-US\" w:eastAsia=\"zh-CN\"/></w:rPr></w:rPrDefault><w:pPrDefault><w:pPr><w:jc w:val=\"both\"/></w:pPr></w:pPrDefault></w:docDefaults>");
                foreach (Style s in _doc.StyleList.Items)
                {
                    string type = s.StyleType == 2 ? "character" : s.StyleType == 3 ? "table" : s.StyleType == 4 ? "numbering" : "paragraph";
                    sb.Append("<w:style w:type=\"" + type + "\" w:styleId=\"" + Esc(IdOf(s.LocalName)) + "\"" + (s.LocalName == "正文" || s.LocalName == "默认段落字体" || s.LocalName == "普通表格" ? " w:default=\"1\"" : string.Empty)
                        + (s.IsBuiltIn ? string.Empty : " w:customStyle=\"1\"") + ">");
                    sb.Append("<w:name w:val=\"" + Esc(s.EnglishName ?? s.LocalName) + "\"/>");
                    if (s.EnglishName != null) sb.Append("<w:aliases w:val=\"" + Esc(s.LocalName) + "\"/>");
                    if (IdOf(s.BaseName) != null) sb.Append("<w:basedOn w:val=\"" + Esc(IdOf(s.BaseName)) + "\"/>");
                    if (IdOf(s.NextName) != null) sb.Append("<w:next w:val=\"" + Esc(IdOf(s.NextName)) + "\"/>");
                    // Every style is marked for the quick style gallery in this stub, whereas Word
                    // writes this flag only for styles that are shown in that gallery.
                    sb.Append("<w:qFormat/>");
                    if (s.StyleType != 2) sb.Append(PPr(s.ParaProps, null, s));
                    sb.Append(RPr(s.RunProps));
                    sb.Append("</w:style>");
                }
                sb.Append("</w:styles>");
                return sb.ToString();
            }

            public string NumberingXml()
            {
                var sb = new StringBuilder(Header + "<w:numbering" + NsDecl + ">");
                foreach (ListTemplate t in _doc.ListTemplateList.Items)
                {
                    sb.Append("<w:abstractNum w:abstractNumId=\"" + t.Id + "\"><w:multiLevelType w:val=\"" + (t.Outline ? "multilevel" : "singleLevel") + "\"/>");
                    if (!string.IsNullOrEmpty(t.TemplateName)) sb.Append("<w:name w:val=\"" + Esc(t.TemplateName) + "\"/>");
                    for (int i = 1; i <= 9; i++)
                    {
                        ListLevel l = t.Levels[i];
                        string fmt = l.Style == 1 ? "upperRoman" : l.Style == 2 ? "lowerRoman" : l.Style == 3 ? "upperLetter" : l.Style == 4 ? "lowerLetter" : l.Style == 23 ? "bullet" : "decimal";
                        string text = l.Format ?? string.Empty;
                        for (int k = 1; k <= 9; k++) text = text.Replace("%" + k, "%" + k);
                        sb.Append("<w:lvl w:ilvl=\"" + (i - 1) + "\"><w:start w:val=\"" + l.Start + "\"/><w:numFmt w:val=\"" + fmt + "\"/>");
                        if (l.Reset != i - 1) sb.Append("<w:lvlRestart w:val=\"" + l.Reset + "\"/>");
                        if (l.Linked != null && IdOf(l.Linked) != null) sb.Append("<w:pStyle w:val=\"" + Esc(IdOf(l.Linked)) + "\"/>");
                        sb.Append("<w:suff w:val=\"" + (Com.I(l.TrailingCharacter) == 1 ? "space" : Com.I(l.TrailingCharacter) == 2 ? "nothing" : "tab") + "\"/>");
                        // Every list level is written left-aligned in this stub, whatever
                        // alignment the level holds, whereas Word writes the level's own number
                        // alignment.
                        sb.Append("<w:lvlText w:val=\"" + Esc(text) + "\"/><w:lvlJc w:val=\"left\"/>");
                        sb.Append("<w:pPr><w:ind w:left=\"" + Tw(l.TextPosition) + "\" w:hanging=\"" + Tw(Math.Max(0f, Com.F(l.TextPosition) - Com.F(l.NumberPosition))) + "\"/></w:pPr>");
                        sb.Append("</w:lvl>");
                    }
                    sb.Append("</w:abstractNum>");
                }
                foreach (ListTemplate t in _doc.ListTemplateList.Items)
                    sb.Append("<w:num w:numId=\"" + t.Id + "\"><w:abstractNumId w:val=\"" + t.Id + "\"/></w:num>");
                sb.Append("</w:numbering>");
                return sb.ToString();
            }

            public string SettingsXml()
            {
                var sb = new StringBuilder(Header + "<w:settings" + NsDecl + ">");
                if (_doc.Protection != -1)
                {
                    string kind = _doc.Protection == 3 ? "readOnly" : _doc.Protection == 2 ? "forms" : _doc.Protection == 1 ? "comments" : "trackedChanges";
                    sb.Append("<w:documentProtection w:edit=\"" + kind + "\" w:enforcement=\"1\"/>");
                }
                if (Enumerable.Range(1, _doc.SectionSpans().Count).Any(i => _doc.SectSettings(i).OddEven)) sb.Append("<w:evenAndOddHeaders/>");
                // The default tab stop and the compatibility mode are fixed values in this stub,
                // whereas Word writes the document's own default tab stop.
                sb.Append("<w:defaultTabStop w:val=\"420\"/><w:compat><w:compatSetting w:name=\"compatibilityMode\" w:uri=\"http://schemas.microsoft.com/office/word\" w:val=\"15\"/></w:compat>");
                sb.Append("</w:settings>");
                return sb.ToString();
            }

            // ---------------------------------------------------------------- formatting

            private string RPr(Props run)
            {
                var sb = new StringBuilder();
                object v;
                if ((v = run["CharStyle"]) != null && IdOf(Com.S(v)) != null) sb.Append("<w:rStyle w:val=\"" + Esc(IdOf(Com.S(v))) + "\"/>");
                string ascii = Com.S(run["NameAscii"]), other = Com.S(run["NameOther"]), east = Com.S(run["NameFarEast"]);
                if (ascii != null || other != null || east != null)
                    sb.Append("<w:rFonts" + (ascii != null ? " w:ascii=\"" + Esc(ascii) + "\"" : string.Empty) + (other != null ? " w:hAnsi=\"" + Esc(other) + "\"" : string.Empty)
                        + (east != null ? " w:eastAsia=\"" + Esc(east) + "\"" : string.Empty) + "/>");
                if ((v = run["Bold"]) != null) sb.Append(Com.B(v) ? "<w:b/><w:bCs/>" : "<w:b w:val=\"0\"/><w:bCs w:val=\"0\"/>");
                if ((v = run["Italic"]) != null) sb.Append(Com.B(v) ? "<w:i/>" : "<w:i w:val=\"0\"/>");
                if ((v = run["StrikeThrough"]) != null) sb.Append(Com.B(v) ? "<w:strike/>" : "<w:strike w:val=\"0\"/>");
                if ((v = run["Outline"]) != null && Com.B(v)) sb.Append("<w:outline/>");
                if ((v = run["Hidden"]) != null) sb.Append(Com.B(v) ? "<w:vanish/>" : "<w:vanish w:val=\"0\"/>");
                if ((v = run["Color"]) != null) sb.Append("<w:color w:val=\"" + Hex(Com.I(v)) + "\"/>");
                if ((v = run["Spacing"]) != null) sb.Append("<w:spacing w:val=\"" + Tw(v) + "\"/>");
                if ((v = run["Scaling"]) != null) sb.Append("<w:w w:val=\"" + Com.I(v) + "\"/>");
                if ((v = run["Position"]) != null) sb.Append("<w:position w:val=\"" + (int)Math.Round(Com.F(v) * 2) + "\"/>");
                if ((v = run["Size"]) != null) { int hp = (int)Math.Round(Com.F(v) * 2); sb.Append("<w:sz w:val=\"" + hp + "\"/><w:szCs w:val=\"" + hp + "\"/>"); }
                if ((v = run["HighlightColorIndex"]) != null && Com.I(v) > 0 && Com.I(v) < Highlights.Length) sb.Append("<w:highlight w:val=\"" + Highlights[Com.I(v)] + "\"/>");
                // Only three underline kinds come out here: zero gives none, 3 gives double, and
                // any other value gives single. Word writes dotted, wavy, thick and its other
                // kinds as they are.
                if ((v = run["Underline"]) != null) sb.Append("<w:u w:val=\"" + (Com.I(v) == 0 ? "none" : Com.I(v) == 3 ? "double" : "single") + "\"/>");
                if (Com.B(run["Superscript"])) sb.Append("<w:vertAlign w:val=\"superscript\"/>");
                else if (Com.B(run["Subscript"])) sb.Append("<w:vertAlign w:val=\"subscript\"/>");
                return sb.Length == 0 ? string.Empty : "<w:rPr>" + sb + "</w:rPr>";
            }

            private string PPr(Props p, string sectPr, Style owner)
            {
                var sb = new StringBuilder();
                object v;
                if (owner == null && (v = p["Style"]) != null && IdOf(Com.S(v)) != null) sb.Append("<w:pStyle w:val=\"" + Esc(IdOf(Com.S(v))) + "\"/>");
                if (Com.B(p["KeepWithNext"])) sb.Append("<w:keepNext/>"); else if (p["KeepWithNext"] != null) sb.Append("<w:keepNext w:val=\"0\"/>");
                if (Com.B(p["KeepTogether"])) sb.Append("<w:keepLines/>");
                if (Com.B(p["PageBreakBefore"])) sb.Append("<w:pageBreakBefore/>"); else if (p["PageBreakBefore"] != null) sb.Append("<w:pageBreakBefore w:val=\"0\"/>");
                if (p["WidowControl"] != null) sb.Append(Com.B(p["WidowControl"]) ? "<w:widowControl/>" : "<w:widowControl w:val=\"0\"/>");
                if (p["ListTemplate"] is ListTemplate lt) sb.Append("<w:numPr><w:ilvl w:val=\"" + (Com.I(p["ListLevel"], 1) - 1) + "\"/><w:numId w:val=\"" + lt.Id + "\"/></w:numPr>");
                else if (Com.I(p["NoList"]) != 0) sb.Append("<w:numPr><w:numId w:val=\"0\"/></w:numPr>");
                else if (owner != null && owner.LinkedList != null)
                    sb.Append("<w:numPr><w:ilvl w:val=\"" + (owner.LinkedLevel - 1) + "\"/><w:numId w:val=\"" + owner.LinkedList.Id + "\"/></w:numPr>");
                var borders = new StringBuilder();
                foreach (int side in new[] { -1, -2, -3, -4 })
                {
                    int style = Com.I(p["Border" + side + "Style"]);
                    if (p["Border" + side + "Style"] == null) continue;
                    // Any nonzero border style is written as a single line in this stub, whereas
                    // Word writes double, dashed, dotted and its other border kinds as they are.
                    borders.Append("<w:" + BorderSides[-side] + " w:val=\"" + (style == 0 ? "nil" : "single") + "\" w:sz=\"" + Com.I(p["Border" + side + "Width"], 4) + "\" w:space=\"" + Com.I(p["Border" + side + "Distance"]) + "\" w:color=\"" + Hex(Com.I(p["Border" + side + "Color"], -16777216)) + "\"/>");
                }
                if (borders.Length > 0) sb.Append("<w:pBdr>" + borders + "</w:pBdr>");
                string tabs = Com.S(p["Tabs"]);
                if (tabs != null)
                {
                    var parts = tabs.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length > 0)
                    {
                        sb.Append("<w:tabs>");
                        foreach (string part in parts)
                        {
                            var f = part.Split(':');
                            int al = (int)float.Parse(f[1], CultureInfo.InvariantCulture), ld = (int)float.Parse(f[2], CultureInfo.InvariantCulture);
                            sb.Append("<w:tab w:val=\"" + (al == 1 ? "center" : al == 2 ? "right" : al == 3 ? "decimal" : "left") + "\"" + (ld == 1 ? " w:leader=\"dot\"" : ld == 2 ? " w:leader=\"hyphen\"" : ld == 3 ? " w:leader=\"underscore\"" : ld == 5 ? " w:leader=\"middleDot\"" : string.Empty)
                                + " w:pos=\"" + Tw(float.Parse(f[0], CultureInfo.InvariantCulture)) + "\"/>");
                        }
                        sb.Append("</w:tabs>");
                    }
                }
                if (p["SpaceBefore"] != null || p["SpaceAfter"] != null || p["LineSpacingRule"] != null || p["LineSpacing"] != null)
                {
                    sb.Append("<w:spacing");
                    if (p["SpaceBefore"] != null) sb.Append(" w:before=\"" + Tw(p["SpaceBefore"]) + "\"");
                    if (p["SpaceAfter"] != null) sb.Append(" w:after=\"" + Tw(p["SpaceAfter"]) + "\"");
                    if (p["LineSpacingRule"] != null || p["LineSpacing"] != null)
                    {
                        int rule = Com.I(p["LineSpacingRule"]);
                        float line = Com.F(p["LineSpacing"], 12f);
                        if (rule == 3) sb.Append(" w:line=\"" + Tw(line) + "\" w:lineRule=\"atLeast\"");
                        else if (rule == 4) sb.Append(" w:line=\"" + Tw(line) + "\" w:lineRule=\"exact\"");
                        else if (rule == 5) sb.Append(" w:line=\"" + (int)Math.Round(line / 12f * 240) + "\" w:lineRule=\"auto\"");
                        else sb.Append(" w:line=\"" + (rule == 1 ? 360 : rule == 2 ? 480 : 240) + "\" w:lineRule=\"auto\"");
                    }
                    sb.Append("/>");
                }
                if (p["LeftIndent"] != null || p["RightIndent"] != null || p["FirstLineIndent"] != null || p["CharacterUnitFirstLineIndent"] != null || p["CharacterUnitLeftIndent"] != null)
                {
                    sb.Append("<w:ind");
                    if (p["LeftIndent"] != null) sb.Append(" w:left=\"" + Tw(p["LeftIndent"]) + "\"");
                    if (p["RightIndent"] != null) sb.Append(" w:right=\"" + Tw(p["RightIndent"]) + "\"");
                    if (Com.F(p["CharacterUnitLeftIndent"]) != 0) sb.Append(" w:leftChars=\"" + (int)Math.Round(Com.F(p["CharacterUnitLeftIndent"]) * 100) + "\"");
                    if (p["FirstLineIndent"] != null)
                    {
                        float first = Com.F(p["FirstLineIndent"]);
                        sb.Append(first < 0 ? " w:hanging=\"" + Tw(-first) + "\"" : " w:firstLine=\"" + Tw(first) + "\"");
                    }
                    float cu = Com.F(p["CharacterUnitFirstLineIndent"]);
                    if (cu > 0) sb.Append(" w:firstLineChars=\"" + (int)Math.Round(cu * 100) + "\"");
                    else if (cu < 0) sb.Append(" w:hangingChars=\"" + (int)Math.Round(-cu * 100) + "\"");
                    sb.Append("/>");
                }
                if ((v = p["Alignment"]) != null && Com.I(v) >= 0 && Com.I(v) < Aligns.Length) sb.Append("<w:jc w:val=\"" + Aligns[Com.I(v)] + "\"/>");
                if ((v = p["OutlineLevel"]) != null && Com.I(v) >= 1 && Com.I(v) <= 9) sb.Append("<w:outlineLvl w:val=\"" + (Com.I(v) - 1) + "\"/>");
                if (sectPr != null) sb.Append(sectPr);
                return sb.Length == 0 ? string.Empty : "<w:pPr>" + sb + "</w:pPr>";
            }

            // ---------------------------------------------------------------- document

            public string DocumentXml()
            {
                var sb = new StringBuilder(Header + "<w:document" + NsDecl + "><w:body>");
                WriteStory(_doc.Main, _main, sb, true);
                sb.Append(SectPr(_doc.SectionSpans().Count));
                sb.Append("</w:body></w:document>");
                return sb.ToString();
            }

            private string SectPr(int index)
            {
                Sect s = _doc.SectSettings(index);
                var sb = new StringBuilder("<w:sectPr>");
                for (int k = 1; k <= 3; k++)
                {
                    string type = k == 1 ? "default" : k == 2 ? "first" : "even";
                    if (s.Headers[k] != null && (index == 1 || !s.HeaderLinked[k])) sb.Append("<w:headerReference w:type=\"" + type + "\" r:id=\"" + Part(s.Headers[k], true) + "\"/>");
                    if (s.Footers[k] != null && (index == 1 || !s.FooterLinked[k])) sb.Append("<w:footerReference w:type=\"" + type + "\" r:id=\"" + Part(s.Footers[k], false) + "\"/>");
                }
                if (index > 1 || s.StartType != 2) sb.Append("<w:type w:val=\"" + (s.StartType == 0 ? "continuous" : s.StartType == 3 ? "evenPage" : s.StartType == 4 ? "oddPage" : "nextPage") + "\"/>");
                var ps = s.Setup;
                sb.Append("<w:pgSz w:w=\"" + Tw(ps["PageWidth"] ?? 595.3f) + "\" w:h=\"" + Tw(ps["PageHeight"] ?? 841.9f) + "\"" + (Com.I(ps["Orientation"]) == 1 ? " w:orient=\"landscape\"" : string.Empty) + "/>");
                sb.Append("<w:pgMar w:top=\"" + Tw(ps["TopMargin"] ?? 72f) + "\" w:right=\"" + Tw(ps["RightMargin"] ?? 90f) + "\" w:bottom=\"" + Tw(ps["BottomMargin"] ?? 72f) + "\" w:left=\"" + Tw(ps["LeftMargin"] ?? 90f)
                    + "\" w:header=\"" + Tw(ps["HeaderDistance"] ?? 42.55f) + "\" w:footer=\"" + Tw(ps["FooterDistance"] ?? 49.6f) + "\" w:gutter=\"" + Tw(ps["Gutter"] ?? 0f) + "\"/>");
                if (s.PageStart >= 0 || s.PageNumberStyle != 0)
                    sb.Append("<w:pgNumType" + (s.PageNumberStyle == 1 ? " w:fmt=\"upperRoman\"" : s.PageNumberStyle == 2 ? " w:fmt=\"lowerRoman\"" : string.Empty) + (s.PageStart >= 0 ? " w:start=\"" + s.PageStart + "\"" : string.Empty) + "/>");
                if (Com.I(ps["Columns"], 1) > 1) sb.Append("<w:cols w:num=\"" + Com.I(ps["Columns"]) + "\"/>");
                if (s.DifferentFirst) sb.Append("<w:titlePg/>");
                if (Com.I(ps["MirrorMargins"]) != 0) sb.Append("<w:mirrorMargins/>");
                sb.Append("</w:sectPr>");
                return sb.ToString();
            }

            private readonly Dictionary<Story, string> _parts = new Dictionary<Story, string>();

            private string Part(Story story, bool header)
            {
                string id;
                if (_parts.TryGetValue(story, out id)) return id;
                OpenXmlPart part = header ? (OpenXmlPart)_main.AddNewPart<HeaderPart>() : _main.AddNewPart<FooterPart>();
                id = _main.GetIdOfPart(part);
                _parts[story] = id;
                var sb = new StringBuilder(Header + (header ? "<w:hdr" : "<w:ftr") + NsDecl + ">");
                WriteStory(story, part, sb, false);
                sb.Append(header ? "</w:hdr>" : "</w:ftr>");
                Put(part, sb.ToString());
                return id;
            }

            private void WriteStory(Story story, OpenXmlPart part, StringBuilder sb, bool main)
            {
                int i = 0;
                int sectionIndex = 1;
                while (i < story.Length)
                {
                    TableData t = story.Tables.FirstOrDefault(x => x.AnchorStart == i && x.Rows.Count > 0);
                    if (t != null)
                    {
                        WriteTable(story, t, part, sb);
                        i = t.AnchorEnd;
                        continue;
                    }
                    int end = i;
                    while (end < story.Length && !story.Chars[end].EndsParagraph) end++;
                    if (end >= story.Length) break;
                    string sect = main && story.Chars[end].Section != null ? SectPr(sectionIndex++) : null;
                    WriteParagraph(story, i, end, part, sb, sect);
                    i = end + 1;
                }
            }

            private void WriteTable(Story story, TableData t, OpenXmlPart part, StringBuilder sb)
            {
                sb.Append("<w:tbl><w:tblPr>");
                if (t.StyleName != null && IdOf(t.StyleName) != null) sb.Append("<w:tblStyle w:val=\"" + Esc(IdOf(t.StyleName)) + "\"/>");
                sb.Append("<w:tblW w:w=\"0\" w:type=\"auto\"/>");
                if (Com.I(t.TableProps["Alignment"]) == 1) sb.Append("<w:jc w:val=\"center\"/>");
                sb.Append("<w:tblBorders>");
                foreach (int side in new[] { -1, -2, -3, -4, -5, -6 })
                {
                    int style = Com.I(t.Borders["Border" + side + "Style"]);
                    sb.Append("<w:" + BorderSides[-side] + " w:val=\"" + (style == 0 ? "nil" : "single") + "\" w:sz=\"" + Com.I(t.Borders["Border" + side + "Width"], 4) + "\" w:space=\"0\" w:color=\"auto\"/>");
                }
                sb.Append("</w:tblBorders><w:tblLook w:val=\"04A0\"/></w:tblPr><w:tblGrid>");
                int cols = t.Rows.Max(r => r.Count);
                for (int c = 0; c < cols; c++) sb.Append("<w:gridCol w:w=\"" + Tw(Com.F(t.Rows[0].Count > c ? t.Rows[0][c].Cell.CellProps["Width"] : null, 100f)) + "\"/>");
                sb.Append("</w:tblGrid>");
                var all = t.Rows.SelectMany(r => r).ToList();
                int cellStart = t.AnchorStart;
                foreach (var row in t.Rows)
                {
                    Props rp = row[0].Cell.CellProps;
                    sb.Append("<w:tr><w:trPr>");
                    if (Com.B(rp["RowHeadingFormat"])) sb.Append("<w:tblHeader/>");
                    if (rp["RowAllowBreakAcrossPages"] != null && !Com.B(rp["RowAllowBreakAcrossPages"])) sb.Append("<w:cantSplit/>");
                    if (Com.F(rp["RowHeight"]) > 0) sb.Append("<w:trHeight w:val=\"" + Tw(rp["RowHeight"]) + "\"" + (Com.I(rp["RowHeightRule"]) == 2 ? " w:hRule=\"exact\"" : string.Empty) + "/>");
                    sb.Append("</w:trPr>");
                    foreach (Ch mark in row)
                    {
                        int markAt = story.IndexOf(mark);
                        Props cp = mark.Cell.CellProps;
                        sb.Append("<w:tc><w:tcPr><w:tcW w:w=\"" + Tw(Com.F(cp["Width"], 100f)) + "\" w:type=\"dxa\"/>");
                        if (Com.I(cp["Span"]) > 1) sb.Append("<w:gridSpan w:val=\"" + Com.I(cp["Span"]) + "\"/>");
                        var cb = new StringBuilder();
                        foreach (int side in new[] { -1, -2, -3, -4 })
                        {
                            if (cp["Border" + side + "Style"] == null) continue;
                            cb.Append("<w:" + BorderSides[-side] + " w:val=\"" + (Com.I(cp["Border" + side + "Style"]) == 0 ? "nil" : "single") + "\" w:sz=\"" + Com.I(cp["Border" + side + "Width"], 4) + "\" w:space=\"0\" w:color=\"auto\"/>");
                        }
                        if (cb.Length > 0) sb.Append("<w:tcBorders>" + cb + "</w:tcBorders>");
                        if (cp["ShadingBack"] != null) sb.Append("<w:shd w:val=\"clear\" w:color=\"auto\" w:fill=\"" + Hex(Com.I(cp["ShadingBack"])) + "\"/>");
                        int va = Com.I(cp["VerticalAlignment"]);
                        if (va != 0) sb.Append("<w:vAlign w:val=\"" + (va == 1 ? "center" : "bottom") + "\"/>");
                        sb.Append("</w:tcPr>");
                        int p = cellStart;
                        while (p <= markAt)
                        {
                            int end = p;
                            while (end < markAt && !story.Chars[end].EndsParagraph) end++;
                            WriteParagraph(story, p, end, part, sb, null);
                            p = end + 1;
                        }
                        sb.Append("</w:tc>");
                        cellStart = markAt + 1;
                    }
                    sb.Append("</w:tr>");
                }
                sb.Append("</w:tbl>");
            }

            private void WriteParagraph(Story story, int start, int end, OpenXmlPart part, StringBuilder sb, string sectPr)
            {
                Ch mark = story.Chars[end];
                sb.Append("<w:p>");
                sb.Append(PPr(mark.Para ?? new Props(), sectPr, null).Replace("</w:pPr>", RPrMark(mark) + "</w:pPr>"));
                var events = new List<Event>();
                foreach (Bookmark b in story.Bookmarks)
                {
                    bool empty = b.AnchorStart == b.AnchorEnd;
                    if (b.AnchorStart >= start && b.AnchorStart <= end) events.Add(new Event(b.AnchorStart, 1, "bookmarkStart", b));
                    if (b.AnchorEnd >= start && b.AnchorEnd <= end && (b.AnchorEnd > start || empty || b.AnchorStart < start)) events.Add(new Event(b.AnchorEnd, empty ? 1.1 : 0, null, b));
                }
                foreach (Field f in story.Fields)
                {
                    bool empty = f.AnchorStart == f.AnchorEnd;
                    if (f.AnchorStart >= start && f.AnchorStart <= end)
                        events.Add(new Event(f.AnchorStart, 2, "<w:r><w:fldChar w:fldCharType=\"begin\"/></w:r><w:r><w:instrText xml:space=\"preserve\">" + Esc(f.CodeText) + "</w:instrText></w:r><w:r><w:fldChar w:fldCharType=\"separate\"/></w:r>", f));
                    if (f.AnchorEnd >= start && f.AnchorEnd <= end)
                        events.Add(new Event(f.AnchorEnd, empty ? 2.1 : -1, "<w:r><w:fldChar w:fldCharType=\"end\"/></w:r>", f));
                }
                foreach (ContentControl c in story.Controls)
                {
                    if (c.AnchorStart < start || c.AnchorEnd > end) continue;
                    // Only date and plain-text controls get a type element in this stub. Other
                    // kinds, such as drop-down lists, combo boxes and check boxes, lose their type
                    // and entries, whereas Word writes them. The date locale is also fixed rather
                    // than taken from the control.
                    string tag = c.ControlType == 6
                        ? "<w:date><w:dateFormat w:val=\"" + Esc(c.DateDisplayFormat) + "\"/><w:lid w:val=\"zh-CN\"/></w:date>"
                        : c.ControlType == 1 ? "<w:text/>" : string.Empty;
                    string locks = c.LockContents && c.LockContentControl ? "<w:lock w:val=\"sdtContentLocked\"/>" : c.LockContents ? "<w:lock w:val=\"contentLocked\"/>" : c.LockContentControl ? "<w:lock w:val=\"sdtLocked\"/>" : string.Empty;
                    events.Add(new Event(c.AnchorStart, 3, "<w:sdt><w:sdtPr><w:alias w:val=\"" + Esc(c.Title) + "\"/><w:tag w:val=\"" + Esc(c.Tag) + "\"/><w:id w:val=\"" + c.ID + "\"/>" + locks + tag + "</w:sdtPr><w:sdtContent>", c));
                    events.Add(new Event(c.AnchorEnd, c.AnchorStart == c.AnchorEnd ? 3.1 : -3, "</w:sdtContent></w:sdt>", c));
                }
                foreach (Hyperlink h in story.Links)
                {
                    if (h.AnchorStart < start || h.AnchorEnd > end) continue;
                    string rid = part.AddHyperlinkRelationship(new Uri(h.Address, UriKind.RelativeOrAbsolute), true).Id;
                    events.Add(new Event(h.AnchorStart, 4, "<w:hyperlink r:id=\"" + rid + "\">", h));
                    events.Add(new Event(h.AnchorEnd, h.AnchorStart == h.AnchorEnd ? 4.1 : -4, "</w:hyperlink>", h));
                }
                foreach (OMath m in story.Doc.OMathList)
                {
                    if (m.Story != story || m.AnchorStart < start || m.AnchorEnd > end) continue;
                    events.Add(new Event(m.AnchorStart, 5, "<m:oMath>", m));
                    events.Add(new Event(m.AnchorEnd, m.AnchorStart == m.AnchorEnd ? 5.1 : -5, "</m:oMath>", m));
                }
                // At one offset: closings first (innermost first), then openings (outermost first).
                events.Sort((x, y) => x.At != y.At ? x.At.CompareTo(y.At) : x.Order.CompareTo(y.Order));
                int e = 0;
                bool inMath = false;
                var run = new StringBuilder();
                Props runProps = null;
                Action flush = () =>
                {
                    if (run.Length == 0) return;
                    if (inMath) sb.Append("<m:r><m:t>" + run + "</m:t></m:r>");
                    else sb.Append("<w:r>" + RPr(runProps) + "<w:t xml:space=\"preserve\">" + run + "</w:t></w:r>");
                    run.Clear();
                };
                for (int i = start; i <= end; i++)
                {
                    while (e < events.Count && events[e].At == i)
                    {
                        flush();
                        Event ev = events[e++];
                        if (ev.Xml == "bookmarkStart")
                        {
                            var b = (Bookmark)ev.Owner;
                            _bookmarkIdOf[b] = ++_bookmarkIds;
                            sb.Append("<w:bookmarkStart w:id=\"" + _bookmarkIds + "\" w:name=\"" + Esc(b.BookmarkName) + "\"/>");
                        }
                        else if (ev.Xml == null)
                        {
                            int id;
                            if (_bookmarkIdOf.TryGetValue((Bookmark)ev.Owner, out id)) sb.Append("<w:bookmarkEnd w:id=\"" + id + "\"/>");
                        }
                        else sb.Append(ev.Xml);
                        if (ev.Order == 5) inMath = true;
                        if (ev.Order == -5 || ev.Order == 5.1) inMath = false;
                    }
                    if (i == end) break;
                    Ch c = story.Chars[i];
                    if (runProps != null && !c.Run.SameAs(runProps)) flush();
                    runProps = c.Run;
                    switch (c.C)
                    {
                        case '\t': flush(); sb.Append("<w:r>" + RPr(c.Run) + "<w:tab/></w:r>"); break;
                        case '\v': flush(); sb.Append("<w:r>" + RPr(c.Run) + "<w:br/></w:r>"); break;
                        case '\f': flush(); sb.Append("<w:r>" + RPr(c.Run) + "<w:br w:type=\"page\"/></w:r>"); break;
                        case '\x01': flush(); sb.Append("<w:r>" + RPr(c.Run) + Inline(c.Inline, part) + "</w:r>"); break;
                        default:
                            if (c.C == '&') run.Append("&amp;");
                            else if (c.C == '<') run.Append("&lt;");
                            else if (c.C == '>') run.Append("&gt;");
                            else if (c.C >= ' ') run.Append(c.C);
                            break;
                    }
                }
                flush();
                foreach (Shape s in story.Shapes.Where(x => x.At != null && x.At.AnchorStart == start)) sb.Append("<w:r>" + TextBox(s, part) + "</w:r>");
                sb.Append("</w:p>");
            }

            private string RPrMark(Ch mark)
            {
                string r = RPr(mark.Run);
                return r;
            }

            private sealed class Event
            {
                public readonly int At;
                public readonly double Order;
                public readonly string Xml;
                public readonly object Owner;
                public Event(int at, double order, string xml, object owner) { At = at; Order = order; Xml = xml; Owner = owner; }
            }

            private readonly Dictionary<Bookmark, int> _bookmarkIdOf = new Dictionary<Bookmark, int>();

            private int _pictures;

            private string Inline(InlineShape shape, OpenXmlPart part)
            {
                if (shape == null || shape.Data == null) return string.Empty;
                // Only the first two bytes are tested. Data with a PNG signature is labelled PNG,
                // and all other picture data, GIF or BMP included, is labelled JPEG, whereas Word
                // stores each picture under its real type.
                bool png = shape.Data.Length > 4 && shape.Data[0] == 0x89 && shape.Data[1] == 0x50;
                string rid;
                if (part is MainDocumentPart md)
                {
                    ImagePart img = md.AddImagePart(png ? "image/png" : "image/jpeg");
                    using (var s = img.GetStream(FileMode.Create)) s.Write(shape.Data, 0, shape.Data.Length);
                    rid = md.GetIdOfPart(img);
                }
                else if (part is HeaderPart hp)
                {
                    ImagePart img = hp.AddImagePart(png ? "image/png" : "image/jpeg");
                    using (var s = img.GetStream(FileMode.Create)) s.Write(shape.Data, 0, shape.Data.Length);
                    rid = hp.GetIdOfPart(img);
                }
                else return string.Empty;
                long cx = (long)(Com.F(shape.Width) * 12700), cy = (long)(Com.F(shape.Height) * 12700);
                int id = ++_pictures;
                return "<w:drawing><wp:inline distT=\"0\" distB=\"0\" distL=\"0\" distR=\"0\"><wp:extent cx=\"" + cx + "\" cy=\"" + cy + "\"/><wp:docPr id=\"" + id + "\" name=\"图片 " + id + "\" descr=\"" + Esc(Com.S(shape.AlternativeText) ?? string.Empty) + "\"/>"
                    + "<a:graphic><a:graphicData uri=\"http://schemas.openxmlformats.org/drawingml/2006/picture\"><pic:pic><pic:nvPicPr><pic:cNvPr id=\"" + id + "\" name=\"" + Esc(shape.FileName ?? "image") + "\"/><pic:cNvPicPr/></pic:nvPicPr>"
                    + "<pic:blipFill><a:blip r:embed=\"" + rid + "\"/><a:stretch><a:fillRect/></a:stretch></pic:blipFill><pic:spPr><a:xfrm><a:off x=\"0\" y=\"0\"/><a:ext cx=\"" + cx + "\" cy=\"" + cy + "\"/></a:xfrm><a:prstGeom prst=\"rect\"><a:avLst/></a:prstGeom></pic:spPr></pic:pic></a:graphicData></a:graphic></wp:inline></w:drawing>";
            }

            /// <summary>A text box as Word writes it: DrawingML (wps) with a VML fallback; the text direction is bodyPr vert.</summary>
            private string TextBox(Shape s, OpenXmlPart part)
            {
                var style = string.Format(CultureInfo.InvariantCulture,
                    "position:absolute;margin-left:{0}pt;margin-top:{1}pt;width:{2}pt;height:{3}pt;rotation:{4};mso-position-horizontal-relative:{5};mso-position-vertical-relative:{6}",
                    Com.F(s.Left), Com.F(s.Top), Com.F(s.Width), Com.F(s.Height), Com.F(s.Rotation),
                    Com.I(s.RelativeHorizontalPosition) == 1 ? "page" : "margin", Com.I(s.RelativeVerticalPosition) == 1 ? "page" : "margin");
                // msoTextOrientation: 2 upward (bottom to top), 3 downward (top to bottom), 4/5 upright vertical.
                int orient = Com.I(s.TextFrame.Orientation);
                string vert = orient == 2 ? "vert270" : orient == 3 ? "vert" : orient == 4 || orient == 5 ? "eaVert" : "horz";
                string flow = orient == 2 ? "layout-flow:vertical;mso-layout-flow-alt:bottom-to-top" : orient == 3 ? "layout-flow:vertical" : orient == 4 || orient == 5 ? "layout-flow:vertical-ideographic" : string.Empty;
                var inner = new StringBuilder();
                if (s.Frame != null) WriteStory(s.Frame, part, inner, false);
                Func<object, long> emu = v => (long)Math.Round(Com.F(v) * 12700);
                string rel = Com.I(s.RelativeHorizontalPosition) == 1 ? "page" : "margin", relV = Com.I(s.RelativeVerticalPosition) == 1 ? "page" : "margin";
                int id = ++_pictures;
                string drawing = "<w:drawing><wp:anchor distT=\"0\" distB=\"0\" distL=\"0\" distR=\"0\" simplePos=\"0\" relativeHeight=\"" + id + "\" behindDoc=\"0\" locked=\"0\" layoutInCell=\"1\" allowOverlap=\"1\">"
                    + "<wp:simplePos x=\"0\" y=\"0\"/><wp:positionH relativeFrom=\"" + rel + "\"><wp:posOffset>" + emu(s.Left) + "</wp:posOffset></wp:positionH>"
                    + "<wp:positionV relativeFrom=\"" + relV + "\"><wp:posOffset>" + emu(s.Top) + "</wp:posOffset></wp:positionV>"
                    + "<wp:extent cx=\"" + emu(s.Width) + "\" cy=\"" + emu(s.Height) + "\"/><wp:effectExtent l=\"0\" t=\"0\" r=\"0\" b=\"0\"/>"
                    + (Com.I(s.WrapFormat.Type) == 3 ? "<wp:wrapNone/>" : "<wp:wrapSquare wrapText=\"bothSides\"/>")
                    + "<wp:docPr id=\"" + id + "\" name=\"" + Esc(s.ShapeName) + "\"/><wp:cNvGraphicFramePr/>"
                    + "<a:graphic><a:graphicData uri=\"http://schemas.microsoft.com/office/word/2010/wordprocessingShape\"><wps:wsp><wps:cNvSpPr txBox=\"1\"/>"
                    + "<wps:spPr><a:xfrm rot=\"" + (long)Math.Round(Com.F(s.Rotation) * 60000) + "\"><a:off x=\"0\" y=\"0\"/><a:ext cx=\"" + emu(s.Width) + "\" cy=\"" + emu(s.Height) + "\"/></a:xfrm><a:prstGeom prst=\"rect\"><a:avLst/></a:prstGeom>"
                    + (Com.B(s.Fill.Visible) ? "<a:solidFill><a:srgbClr val=\"FFFFFF\"/></a:solidFill>" : "<a:noFill/>") + (Com.B(s.Line.Visible) ? "<a:ln><a:solidFill><a:srgbClr val=\"000000\"/></a:solidFill></a:ln>" : "<a:ln><a:noFill/></a:ln>") + "</wps:spPr>"
                    + "<wps:txbx><w:txbxContent>" + inner + "</w:txbxContent></wps:txbx>"
                    + "<wps:bodyPr rot=\"0\" vert=\"" + vert + "\" wrap=\"" + (Com.B(s.TextFrame.WordWrap) ? "square" : "none") + "\" lIns=\"" + emu(s.TextFrame.MarginLeft) + "\" tIns=\"" + emu(s.TextFrame.MarginTop) + "\" rIns=\"" + emu(s.TextFrame.MarginRight) + "\" bIns=\"" + emu(s.TextFrame.MarginBottom) + "\"><a:noAutofit/></wps:bodyPr>"
                    + "</wps:wsp></a:graphicData></a:graphic></wp:anchor></w:drawing>";
                string pict = "<w:pict><v:shape id=\"" + Esc(s.ShapeName) + "\" type=\"#_x0000_t202\" style=\"" + style + "\" filled=\"" + (Com.B(s.Fill.Visible) ? "t" : "f") + "\" stroked=\"" + (Com.B(s.Line.Visible) ? "t" : "f") + "\">"
                    + "<v:textbox style=\"" + flow + "\" inset=\""
                    + Com.F(s.TextFrame.MarginLeft).ToString(CultureInfo.InvariantCulture) + "pt," + Com.F(s.TextFrame.MarginTop).ToString(CultureInfo.InvariantCulture) + "pt,"
                    + Com.F(s.TextFrame.MarginRight).ToString(CultureInfo.InvariantCulture) + "pt," + Com.F(s.TextFrame.MarginBottom).ToString(CultureInfo.InvariantCulture) + "pt\"><w:txbxContent>"
                    + inner + "</w:txbxContent></v:textbox>" + (Com.I(s.WrapFormat.Type) == 3 ? "<w10:wrap xmlns:w10=\"urn:schemas-microsoft-com:office:word\" type=\"none\"/>" : string.Empty) + "</v:shape></w:pict>";
                return "<mc:AlternateContent><mc:Choice Requires=\"wps\">" + drawing + "</mc:Choice><mc:Fallback>" + pict + "</mc:Fallback></mc:AlternateContent>";
            }
        }
    }
}
