// Stand-in for Word's object model (Microsoft.Office.Interop.Word): reading .docx / .dotx / Flat OPC into the
// in-memory model. Not Word itself.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using DocumentFormat.OpenXml.Packaging;

namespace Microsoft.Office.Interop.Word
{
    internal static partial class Docx
    {
        public static Document Load(Application app, string path)
        {
            if (!File.Exists(path)) throw Com.Fail("找不到文件：" + path);
            string ext = System.IO.Path.GetExtension(path).ToLowerInvariant();
            Document doc = app.NewDocument(System.IO.Path.GetFileName(path));
            doc.FilePath = System.IO.Path.GetFullPath(path);
            if (ext == ".txt")
            {
                string text = File.ReadAllText(path).Replace("\r\n", "\r").Replace("\n", "\r");
                doc.Main.Insert(0, text, new Props(), null);
            }
            else
            {
                byte[] bytes = File.ReadAllBytes(path);
                using (var ms = new MemoryStream())
                {
                    ms.Write(bytes, 0, bytes.Length);
                    ms.Position = 0;
                    using (var pkg = WordprocessingDocument.Open(ms, false))
                    {
                        new Reader(doc, pkg.MainDocumentPart).ReadAll();
                    }
                }
            }
            doc.IsSaved = true;
            return doc;
        }

        /// <summary>Read a package (from a Flat OPC string) into a fresh, unlisted document.</summary>
        internal static Document LoadPackage(Application app, WordprocessingDocument pkg)
        {
            Document doc = app.NewDocument("xml");
            new Reader(doc, pkg.MainDocumentPart).ReadAll();
            return doc;
        }

        private static float Pt(XAttribute a) { return a == null ? 0f : float.Parse(a.Value, CultureInfo.InvariantCulture) / 20f; }
        private static string Val(XElement e) { return e == null ? null : (string)e.Attribute(W + "val"); }
        private static bool On(XElement e)
        {
            if (e == null) return false;
            string v = Val(e);
            return v == null || v == "1" || v == "true" || v == "on";
        }

        private static int Bgr(string hex)
        {
            if (hex == null || hex == "auto" || hex.Length != 6) return -16777216;
            int rgb = int.Parse(hex, NumberStyles.HexNumber);
            return ((rgb & 0xFF) << 16) | (rgb & 0xFF00) | ((rgb >> 16) & 0xFF);
        }

        private sealed class Reader
        {
            private readonly Document _doc;
            private readonly MainDocumentPart _main;
            private readonly Dictionary<string, string> _styleNames = new Dictionary<string, string>(StringComparer.Ordinal);
            private readonly Dictionary<string, ListTemplate> _lists = new Dictionary<string, ListTemplate>(StringComparer.Ordinal);

            public Reader(Document doc, MainDocumentPart main)
            {
                _doc = doc;
                _main = main;
            }

            public void ReadAll()
            {
                if (_main.StyleDefinitionsPart != null) ReadStyles(XDocument.Parse(Read(_main.StyleDefinitionsPart)));
                if (_main.NumberingDefinitionsPart != null) ReadNumbering(XDocument.Parse(Read(_main.NumberingDefinitionsPart)));
                if (_main.DocumentSettingsPart != null) ReadSettings(XDocument.Parse(Read(_main.DocumentSettingsPart)));
                XDocument d = XDocument.Parse(Read(_main));
                XElement body = d.Root.Element(W + "body");
                var sects = new List<KeyValuePair<Ch, XElement>>();
                _doc.Main.Chars.Clear();
                ReadBlocks(body.Elements(), _doc.Main, _main, sects);
                if (_doc.Main.Chars.Count == 0 || !_doc.Main.Chars[_doc.Main.Chars.Count - 1].EndsParagraph || _doc.Main.Chars[_doc.Main.Chars.Count - 1].Section != null)
                    _doc.Main.Chars.Add(new Ch { C = '\r', Para = new Props() });
                // A paragraph carrying a sectPr ends its section: its terminator becomes the section break.
                foreach (var kv in sects)
                {
                    kv.Key.C = '\f';
                    kv.Key.Section = ReadSect(kv.Value);
                }
                XElement last = body.Element(W + "sectPr");
                if (last != null) _doc.LastSect = ReadSect(last);
                ResolveHeaderLinks();
                _doc.Main.Changed();
            }

            private void ReadSettings(XDocument s)
            {
                XElement prot = s.Root.Element(W + "documentProtection");
                if (prot != null && ((string)prot.Attribute(W + "enforcement") == "1" || (string)prot.Attribute(W + "enforcement") == "true"))
                {
                    string edit = (string)prot.Attribute(W + "edit");
                    _doc.Protection = edit == "readOnly" ? 3 : edit == "forms" ? 2 : edit == "comments" ? 1 : 0;
                }
            }

            private void ReadStyles(XDocument s)
            {
                var pending = new List<KeyValuePair<Style, XElement>>();
                foreach (XElement e in s.Root.Elements(W + "style"))
                {
                    string id = (string)e.Attribute(W + "styleId");
                    string name = Val(e.Element(W + "name")) ?? id;
                    string alias = Val(e.Element(W + "aliases"));
                    string type = (string)e.Attribute(W + "type");
                    Style st = _doc.StyleList.Find(name) ?? (alias != null ? _doc.StyleList.Find(alias.Split(',')[0]) : null);
                    if (st == null)
                    {
                        st = new Style(_doc, alias != null ? alias.Split(',')[0] : name, type == "character" ? 2 : type == "table" ? 3 : type == "numbering" ? 4 : 1);
                        if (alias != null) st.EnglishName = name;
                        _doc.StyleList.Items.Add(st);
                    }
                    st.StyleId = id;
                    st.RunProps = new Props();
                    st.ParaProps = new Props();
                    _styleNames[id] = st.LocalName;
                    pending.Add(new KeyValuePair<Style, XElement>(st, e));
                }
                foreach (var kv in pending)
                {
                    Style st = kv.Key;
                    XElement e = kv.Value;
                    string b = Val(e.Element(W + "basedOn"));
                    st.BaseName = b != null && _styleNames.ContainsKey(b) ? _styleNames[b] : (st.LocalName == "正文" ? null : st.BaseName);
                    string n = Val(e.Element(W + "next"));
                    st.NextName = n != null && _styleNames.ContainsKey(n) ? _styleNames[n] : null;
                    ReadPPr(e.Element(W + "pPr"), st.ParaProps, st);
                    ReadRPr(e.Element(W + "rPr"), st.RunProps);
                }
            }

            private void ReadNumbering(XDocument n)
            {
                var abstracts = new Dictionary<string, XElement>();
                foreach (XElement a in n.Root.Elements(W + "abstractNum")) abstracts[(string)a.Attribute(W + "abstractNumId")] = a;
                foreach (XElement num in n.Root.Elements(W + "num"))
                {
                    string id = (string)num.Attribute(W + "numId");
                    XElement a;
                    if (!abstracts.TryGetValue(Val(num.Element(W + "abstractNumId")) ?? string.Empty, out a)) continue;
                    ListTemplate t = _doc.ListTemplateList.Add(Val(a.Element(W + "multiLevelType")) != "singleLevel", Val(a.Element(W + "name")) ?? string.Empty);
                    foreach (XElement lvl in a.Elements(W + "lvl"))
                    {
                        int i = int.Parse((string)lvl.Attribute(W + "ilvl")) + 1;
                        if (i < 1 || i > 9) continue;
                        ListLevel l = t.Levels[i];
                        l.Start = int.Parse(Val(lvl.Element(W + "start")) ?? "1");
                        string fmt = Val(lvl.Element(W + "numFmt"));
                        // Any numFmt other than these five reads as 0 (wdListNumberStyleArabic) in
                        // this stub. Word keeps its own value for other formats, for example
                        // wdListNumberStyleArabicLZ for leading-zero numbers or
                        // wdListNumberStyleOrdinal.
                        l.Style = fmt == "upperRoman" ? 1 : fmt == "lowerRoman" ? 2 : fmt == "upperLetter" ? 3 : fmt == "lowerLetter" ? 4 : fmt == "bullet" ? 23 : 0;
                        l.Format = Val(lvl.Element(W + "lvlText")) ?? string.Empty;
                        if (lvl.Element(W + "lvlRestart") != null) l.Reset = int.Parse(Val(lvl.Element(W + "lvlRestart")));
                        string suff = Val(lvl.Element(W + "suff"));
                        l.TrailingCharacter = suff == "space" ? 1 : suff == "nothing" ? 2 : 0;
                        string ps = Val(lvl.Element(W + "pStyle"));
                        if (ps != null && _styleNames.ContainsKey(ps)) l.LinkedStyle = _styleNames[ps];
                    }
                    _lists[id] = t;
                }
                // Styles whose pPr names a list link to that level.
                foreach (Style st in _doc.StyleList.Items)
                {
                    string later = Com.S(st.ParaProps["NumIdLater"]);
                    if (later == null) continue;
                    int level = Com.I(st.ParaProps["ListLevel"], 1);
                    _pendingNum.Remove(st.ParaProps);
                    st.ParaProps["NumIdLater"] = null;
                    st.ParaProps["ListLevel"] = null;
                    ListTemplate lt;
                    if (_lists.TryGetValue(later, out lt)) lt.Levels[level].LinkedStyle = st.LocalName;
                }
            }

            private void ReadRPr(XElement rPr, Props p)
            {
                if (rPr == null) return;
                XElement e;
                if ((e = rPr.Element(W + "rStyle")) != null && _styleNames.ContainsKey(Val(e))) p["CharStyle"] = _styleNames[Val(e)];
                if ((e = rPr.Element(W + "rFonts")) != null)
                {
                    if (e.Attribute(W + "ascii") != null) p["NameAscii"] = (string)e.Attribute(W + "ascii");
                    if (e.Attribute(W + "hAnsi") != null) p["NameOther"] = (string)e.Attribute(W + "hAnsi");
                    if (e.Attribute(W + "eastAsia") != null) p["NameFarEast"] = (string)e.Attribute(W + "eastAsia");
                }
                if ((e = rPr.Element(W + "b")) != null) p["Bold"] = On(e) ? -1 : 0;
                if ((e = rPr.Element(W + "i")) != null) p["Italic"] = On(e) ? -1 : 0;
                if ((e = rPr.Element(W + "strike")) != null) p["StrikeThrough"] = On(e) ? -1 : 0;
                if ((e = rPr.Element(W + "outline")) != null) p["Outline"] = On(e) ? -1 : 0;
                if ((e = rPr.Element(W + "vanish")) != null) p["Hidden"] = On(e) ? -1 : 0;
                if ((e = rPr.Element(W + "color")) != null) p["Color"] = Bgr(Val(e));
                if ((e = rPr.Element(W + "spacing")) != null) p["Spacing"] = Pt(e.Attribute(W + "val"));
                if ((e = rPr.Element(W + "w")) != null) p["Scaling"] = int.Parse(Val(e));
                if ((e = rPr.Element(W + "position")) != null) p["Position"] = float.Parse(Val(e), CultureInfo.InvariantCulture) / 2f;
                if ((e = rPr.Element(W + "sz")) != null) p["Size"] = float.Parse(Val(e), CultureInfo.InvariantCulture) / 2f;
                if ((e = rPr.Element(W + "highlight")) != null) p["HighlightColorIndex"] = Math.Max(0, Array.IndexOf(Highlights, Val(e)));
                // Every underline value except none and double becomes 1 (wdUnderlineSingle) in
                // this stub. Word reports the actual kind, such as wdUnderlineWords,
                // wdUnderlineDotted or wdUnderlineWavy.
                if ((e = rPr.Element(W + "u")) != null) p["Underline"] = Val(e) == "none" ? 0 : Val(e) == "double" ? 3 : 1;
                if ((e = rPr.Element(W + "vertAlign")) != null)
                {
                    p["Superscript"] = Val(e) == "superscript" ? -1 : 0;
                    p["Subscript"] = Val(e) == "subscript" ? -1 : 0;
                }
            }

            private void ReadPPr(XElement pPr, Props p, Style owner)
            {
                if (pPr == null) return;
                XElement e;
                if (owner == null && (e = pPr.Element(W + "pStyle")) != null && _styleNames.ContainsKey(Val(e))) p["Style"] = _styleNames[Val(e)];
                if ((e = pPr.Element(W + "keepNext")) != null) p["KeepWithNext"] = On(e) ? -1 : 0;
                if ((e = pPr.Element(W + "keepLines")) != null) p["KeepTogether"] = On(e) ? -1 : 0;
                if ((e = pPr.Element(W + "pageBreakBefore")) != null) p["PageBreakBefore"] = On(e) ? -1 : 0;
                if ((e = pPr.Element(W + "widowControl")) != null) p["WidowControl"] = On(e) ? -1 : 0;
                if ((e = pPr.Element(W + "numPr")) != null)
                {
                    string numId = Val(e.Element(W + "numId"));
                    int level = int.Parse(Val(e.Element(W + "ilvl")) ?? "0") + 1;
                    if (numId == "0") p["NoList"] = 1;
                    else if (numId != null) { p["NumId"] = numId; p["ListLevel"] = level; }
                }
                if ((e = pPr.Element(W + "pBdr")) != null)
                {
                    foreach (XElement side in e.Elements())
                    {
                        int which = -Array.IndexOf(BorderSides, side.Name.LocalName);
                        if (which == 1) continue;
                        string val = Val(side);
                        p["Border" + which + "Style"] = val == "nil" || val == "none" ? 0 : 1;
                        if (side.Attribute(W + "sz") != null) p["Border" + which + "Width"] = int.Parse((string)side.Attribute(W + "sz"));
                        if (side.Attribute(W + "space") != null) p["Border" + which + "Distance"] = int.Parse((string)side.Attribute(W + "space"));
                        if (side.Attribute(W + "color") != null) p["Border" + which + "Color"] = Bgr((string)side.Attribute(W + "color"));
                    }
                }
                if ((e = pPr.Element(W + "tabs")) != null)
                {
                    var parts = new List<string>();
                    foreach (XElement tab in e.Elements(W + "tab"))
                    {
                        string val = Val(tab);
                        if (val == "clear") continue;
                        string leader = (string)tab.Attribute(W + "leader");
                        // Bar tabs read as 0 (left) here, and heavy leaders read as 0 (spaces) on
                        // the next line. Word gives wdAlignTabBar and wdTabLeaderHeavy for these.
                        int al = val == "center" ? 1 : val == "right" ? 2 : val == "decimal" ? 3 : 0;
                        int ld = leader == "dot" ? 1 : leader == "hyphen" ? 2 : leader == "underscore" ? 3 : leader == "middleDot" ? 5 : 0;
                        parts.Add(Pt(tab.Attribute(W + "pos")).ToString(CultureInfo.InvariantCulture) + ":" + al + ":" + ld);
                    }
                    p["Tabs"] = string.Join(";", parts.ToArray());
                }
                if ((e = pPr.Element(W + "spacing")) != null)
                {
                    if (e.Attribute(W + "before") != null) p["SpaceBefore"] = Pt(e.Attribute(W + "before"));
                    if (e.Attribute(W + "after") != null) p["SpaceAfter"] = Pt(e.Attribute(W + "after"));
                    if (e.Attribute(W + "line") != null)
                    {
                        string rule = (string)e.Attribute(W + "lineRule") ?? "auto";
                        float line = float.Parse((string)e.Attribute(W + "line"), CultureInfo.InvariantCulture);
                        if (rule == "atLeast") { p["LineSpacingRule"] = 3; p["LineSpacing"] = line / 20f; }
                        else if (rule == "exact") { p["LineSpacingRule"] = 4; p["LineSpacing"] = line / 20f; }
                        else if (Math.Abs(line - 240) < 1) { p["LineSpacingRule"] = 0; p["LineSpacing"] = 12f; }
                        else if (Math.Abs(line - 360) < 1) { p["LineSpacingRule"] = 1; p["LineSpacing"] = 18f; }
                        else if (Math.Abs(line - 480) < 1) { p["LineSpacingRule"] = 2; p["LineSpacing"] = 24f; }
                        else { p["LineSpacingRule"] = 5; p["LineSpacing"] = line / 240f * 12f; }
                    }
                }
                if ((e = pPr.Element(W + "ind")) != null)
                {
                    XAttribute a;
                    if ((a = e.Attribute(W + "left") ?? e.Attribute(W + "start")) != null) p["LeftIndent"] = Pt(a);
                    if ((a = e.Attribute(W + "right") ?? e.Attribute(W + "end")) != null) p["RightIndent"] = Pt(a);
                    if ((a = e.Attribute(W + "firstLine")) != null) p["FirstLineIndent"] = Pt(a);
                    if ((a = e.Attribute(W + "hanging")) != null) p["FirstLineIndent"] = -Pt(a);
                    if ((a = e.Attribute(W + "leftChars")) != null) p["CharacterUnitLeftIndent"] = float.Parse(a.Value, CultureInfo.InvariantCulture) / 100f;
                    if ((a = e.Attribute(W + "firstLineChars")) != null) p["CharacterUnitFirstLineIndent"] = float.Parse(a.Value, CultureInfo.InvariantCulture) / 100f;
                    if ((a = e.Attribute(W + "hangingChars")) != null) p["CharacterUnitFirstLineIndent"] = -float.Parse(a.Value, CultureInfo.InvariantCulture) / 100f;
                }
                if ((e = pPr.Element(W + "jc")) != null)
                {
                    string v = Val(e) == "start" ? "left" : Val(e) == "end" ? "right" : Val(e);
                    int i = Array.IndexOf(Aligns, v);
                    if (i >= 0) p["Alignment"] = i;
                }
                if ((e = pPr.Element(W + "outlineLvl")) != null) p["OutlineLevel"] = int.Parse(Val(e)) + 1;
                ResolveList(p);
            }

            private void ResolveList(Props p)
            {
                string numId = Com.S(p["NumId"]);
                if (numId == null) return;
                p["NumId"] = null;
                ListTemplate t;
                if (_lists.TryGetValue(numId, out t)) p["ListTemplate"] = t;
                else if (numId != null) { _pendingNum.Add(p); p["NumIdLater"] = numId; }
            }

            private readonly List<Props> _pendingNum = new List<Props>();

            private Sect ReadSect(XElement s)
            {
                var sect = new Sect();
                XElement e;
                string type = Val(s.Element(W + "type"));
                // A nextColumn section type falls to 2 (wdSectionNewPage) in this stub. Word
                // reports wdSectionNewColumn for it.
                sect.StartType = type == "continuous" ? 0 : type == "evenPage" ? 3 : type == "oddPage" ? 4 : 2;
                if ((e = s.Element(W + "pgSz")) != null)
                {
                    sect.Setup["PageWidth"] = Pt(e.Attribute(W + "w"));
                    sect.Setup["PageHeight"] = Pt(e.Attribute(W + "h"));
                    sect.Setup["Orientation"] = (string)e.Attribute(W + "orient") == "landscape" ? 1 : 0;
                }
                if ((e = s.Element(W + "pgMar")) != null)
                {
                    foreach (var pair in new[] { "top:TopMargin", "bottom:BottomMargin", "left:LeftMargin", "right:RightMargin", "header:HeaderDistance", "footer:FooterDistance", "gutter:Gutter" })
                    {
                        var kv = pair.Split(':');
                        if (e.Attribute(W + kv[0]) != null) sect.Setup[kv[1]] = Pt(e.Attribute(W + kv[0]));
                    }
                }
                if ((e = s.Element(W + "pgNumType")) != null)
                {
                    string fmt = (string)e.Attribute(W + "fmt");
                    // Letter page-number formats fall to 0 (arabic) here. Word has
                    // wdPageNumberStyleUppercaseLetter and wdPageNumberStyleLowercaseLetter for
                    // them.
                    sect.PageNumberStyle = fmt == "upperRoman" ? 1 : fmt == "lowerRoman" ? 2 : 0;
                    if (e.Attribute(W + "start") != null) sect.PageStart = int.Parse((string)e.Attribute(W + "start"));
                }
                if ((e = s.Element(W + "cols")) != null && e.Attribute(W + "num") != null) sect.Setup["Columns"] = int.Parse((string)e.Attribute(W + "num"));
                sect.DifferentFirst = On(s.Element(W + "titlePg"));
                if (On(s.Element(W + "mirrorMargins"))) sect.Setup["MirrorMargins"] = -1;
                foreach (XElement r in s.Elements(W + "headerReference").Concat(s.Elements(W + "footerReference")))
                {
                    bool header = r.Name.LocalName == "headerReference";
                    string t = (string)r.Attribute(W + "type");
                    int k = t == "first" ? 2 : t == "even" ? 3 : 1;
                    string id = (string)r.Attribute(R + "id");
                    OpenXmlPart part = _main.GetPartById(id);
                    Story story = ReadHeaderFooter(part, header, sect);
                    if (header) { sect.Headers[k] = story; sect.HeaderLinked[k] = false; }
                    else { sect.Footers[k] = story; sect.FooterLinked[k] = false; }
                }
                return sect;
            }

            private readonly Dictionary<OpenXmlPart, Story> _hf = new Dictionary<OpenXmlPart, Story>();

            private Story ReadHeaderFooter(OpenXmlPart part, bool header, Sect owner)
            {
                Story st;
                if (_hf.TryGetValue(part, out st)) return _doc.CopyStory(st, owner);
                st = new Story(_doc, header ? StoryKind.Header : StoryKind.Footer) { Section = owner };
                st.Chars.Clear();
                XDocument x = XDocument.Parse(Read(part));
                ReadBlocks(x.Root.Elements(), st, part, null);
                if (st.Chars.Count == 0) st.Chars.Add(new Ch { C = '\r', Para = new Props() });
                st.Changed();
                _hf[part] = st;
                return st;
            }

            private void ResolveHeaderLinks()
            {
                int count = _doc.SectionSpans().Count;
                for (int i = 2; i <= count; i++)
                {
                    Sect s = _doc.SectSettings(i);
                    for (int k = 1; k <= 3; k++)
                    {
                        if (s.Headers[k] == null) s.HeaderLinked[k] = true;
                        if (s.Footers[k] == null) s.FooterLinked[k] = true;
                    }
                }
                foreach (Props p in _pendingNum)
                {
                    ListTemplate t;
                    if (_lists.TryGetValue(Com.S(p["NumIdLater"]), out t)) p["ListTemplate"] = t;
                    p["NumIdLater"] = null;
                }
            }

            // ---------------------------------------------------------------- blocks and runs

            private void ReadBlocks(IEnumerable<XElement> blocks, Story story, OpenXmlPart part, List<KeyValuePair<Ch, XElement>> sects)
            {
                foreach (XElement b in blocks)
                {
                    if (b.Name == W + "p") ReadParagraph(b, story, part, sects, null);
                    else if (b.Name == W + "tbl") ReadTable(b, story, part);
                    else if (b.Name == W + "sdt")
                    {
                        int start = story.Chars.Count;
                        XElement content = b.Element(W + "sdtContent");
                        if (content != null) ReadBlocks(content.Elements(), story, part, sects);
                        AddControl(story, b.Element(W + "sdtPr"), start, Math.Max(start, story.Chars.Count - 1));
                    }
                    else if (b.Name == W + "customXml" || b.Name == W + "ins")
                        ReadBlocks(b.Elements(), story, part, sects);
                }
            }

            private void ReadTable(XElement tbl, Story story, OpenXmlPart part)
            {
                var t = new TableData { Story = story, AnchorStart = story.Chars.Count };
                XElement tblPr = tbl.Element(W + "tblPr");
                if (tblPr != null)
                {
                    string style = Val(tblPr.Element(W + "tblStyle"));
                    if (style != null && _styleNames.ContainsKey(style)) t.StyleName = _styleNames[style];
                    if (Val(tblPr.Element(W + "jc")) == "center") t.TableProps["Alignment"] = 1;
                    XElement borders = tblPr.Element(W + "tblBorders");
                    if (borders != null)
                        foreach (XElement side in borders.Elements())
                        {
                            string name = side.Name.LocalName == "start" ? "left" : side.Name.LocalName == "end" ? "right" : side.Name.LocalName;
                            int which = -Array.IndexOf(BorderSides, name);
                            if (which == 1) continue;
                            t.Borders["Border" + which + "Style"] = Val(side) == "nil" || Val(side) == "none" ? 0 : 1;
                            if (side.Attribute(W + "sz") != null) t.Borders["Border" + which + "Width"] = int.Parse((string)side.Attribute(W + "sz"));
                        }
                }
                foreach (XElement tr in tbl.Elements(W + "tr"))
                {
                    var row = new List<Ch>();
                    XElement trPr = tr.Element(W + "trPr");
                    foreach (XElement tc in tr.Elements(W + "tc"))
                    {
                        var paras = tc.Elements().Where(x => x.Name == W + "p" || x.Name == W + "tbl" || x.Name == W + "sdt").ToList();
                        var mark = new CellMark { Table = t };
                        XElement tcPr = tc.Element(W + "tcPr");
                        if (tcPr != null)
                        {
                            XElement w = tcPr.Element(W + "tcW");
                            if (w != null && (string)w.Attribute(W + "type") == "dxa") mark.CellProps["Width"] = Pt(w.Attribute(W + "w"));
                            string va = Val(tcPr.Element(W + "vAlign"));
                            if (va == "center") mark.CellProps["VerticalAlignment"] = 1; else if (va == "bottom") mark.CellProps["VerticalAlignment"] = 3;
                            XElement shd = tcPr.Element(W + "shd");
                            if (shd != null && (string)shd.Attribute(W + "fill") != null && (string)shd.Attribute(W + "fill") != "auto") mark.CellProps["ShadingBack"] = Bgr((string)shd.Attribute(W + "fill"));
                            string span = Val(tcPr.Element(W + "gridSpan"));
                            if (span != null) { mark.CellProps["Span"] = int.Parse(span); mark.CellProps["Merged"] = 1; }
                            XElement cb = tcPr.Element(W + "tcBorders");
                            if (cb != null)
                                foreach (XElement side in cb.Elements())
                                {
                                    int which = -Array.IndexOf(BorderSides, side.Name.LocalName);
                                    if (which == 1) continue;
                                    mark.CellProps["Border" + which + "Style"] = Val(side) == "nil" || Val(side) == "none" ? 0 : 1;
                                    if (side.Attribute(W + "sz") != null) mark.CellProps["Border" + which + "Width"] = int.Parse((string)side.Attribute(W + "sz"));
                                }
                        }
                        if (trPr != null)
                        {
                            if (trPr.Element(W + "tblHeader") != null) mark.CellProps["RowHeadingFormat"] = On(trPr.Element(W + "tblHeader")) ? -1 : 0;
                            if (trPr.Element(W + "cantSplit") != null) mark.CellProps["RowAllowBreakAcrossPages"] = On(trPr.Element(W + "cantSplit")) ? 0 : -1;
                            XElement h = trPr.Element(W + "trHeight");
                            if (h != null) { mark.CellProps["RowHeight"] = Pt(h.Attribute(W + "val")); if ((string)h.Attribute(W + "hRule") == "exact") mark.CellProps["RowHeightRule"] = 2; }
                        }
                        for (int k = 0; k < paras.Count; k++)
                        {
                            if (paras[k].Name != W + "p") { ReadBlocks(new[] { paras[k] }, story, part, null); continue; }
                            ReadParagraph(paras[k], story, part, null, k == paras.Count - 1 ? mark : null);
                        }
                        if (paras.Count == 0 || paras[paras.Count - 1].Name != W + "p")
                            story.Chars.Add(new Ch { C = '\a', Para = new Props(), Cell = mark });
                        // Each cell ends in a single '\a' character, and no end-of-row mark is
                        // added. In Word a cell's text ends in "\r\a", and each row ends with its
                        // own end-of-row mark.
                        row.Add(story.Chars[story.Chars.Count - 1]);
                    }
                    if (row.Count > 0) t.Rows.Add(row);
                }
                t.AnchorEnd = story.Chars.Count;
                if (t.Rows.Count > 0) story.Tables.Add(t);
            }

            private sealed class OpenField
            {
                public int Begin;
                public int ResultStart = -1;
                public string Code = string.Empty;
            }

            private readonly Stack<OpenField> _fields = new Stack<OpenField>();
            private readonly Dictionary<string, int> _bookmarkStarts = new Dictionary<string, int>();
            private readonly Dictionary<string, string> _bookmarkNames = new Dictionary<string, string>();

            private void ReadParagraph(XElement p, Story story, OpenXmlPart part, List<KeyValuePair<Ch, XElement>> sects, CellMark cell)
            {
                int start = story.Chars.Count;
                var para = new Props();
                XElement pPr = p.Element(W + "pPr");
                ReadPPr(pPr, para, null);
                var markRun = new Props();
                if (pPr != null) ReadRPr(pPr.Element(W + "rPr"), markRun);
                ReadInline(p.Elements(), story, part, new Props(), start);
                var mark = new Ch { C = cell != null ? '\a' : '\r', Para = para, Run = markRun, Cell = cell };
                story.Chars.Add(mark);
                XElement sectPr = pPr == null ? null : pPr.Element(W + "sectPr");
                if (sectPr != null && sects != null) sects.Add(new KeyValuePair<Ch, XElement>(mark, sectPr));
            }

            private void ReadInline(IEnumerable<XElement> items, Story story, OpenXmlPart part, Props inherited, int paraStart)
            {
                foreach (XElement x in items)
                {
                    string n = x.Name.LocalName;
                    if (x.Name.Namespace == W)
                    {
                        switch (n)
                        {
                            case "r":
                                ReadRun(x, story, part, paraStart);
                                break;
                            case "hyperlink":
                                {
                                    int s = story.Chars.Count;
                                    ReadInline(x.Elements(), story, part, inherited, paraStart);
                                    string rid = (string)x.Attribute(R + "id");
                                    string address = (string)x.Attribute(W + "anchor") ?? string.Empty;
                                    if (rid != null)
                                    {
                                        var rel = part.HyperlinkRelationships.FirstOrDefault(h => h.Id == rid);
                                        if (rel != null) address = rel.Uri.OriginalString;
                                    }
                                    story.Links.Add(new Hyperlink(story, s, story.Chars.Count, address));
                                }
                                break;
                            case "sdt":
                                {
                                    int s = story.Chars.Count;
                                    XElement content = x.Element(W + "sdtContent");
                                    if (content != null) ReadInline(content.Elements(), story, part, inherited, paraStart);
                                    AddControl(story, x.Element(W + "sdtPr"), s, story.Chars.Count);
                                }
                                break;
                            case "fldSimple":
                                {
                                    int s = story.Chars.Count;
                                    ReadInline(x.Elements(), story, part, inherited, paraStart);
                                    story.Fields.Add(new Field(story, s, story.Chars.Count, (string)x.Attribute(W + "instr") ?? string.Empty));
                                }
                                break;
                            case "bookmarkStart":
                                {
                                    string id = (string)x.Attribute(W + "id");
                                    _bookmarkStarts[id] = story.Chars.Count;
                                    _bookmarkNames[id] = (string)x.Attribute(W + "name");
                                }
                                break;
                            case "bookmarkEnd":
                                {
                                    string id = (string)x.Attribute(W + "id");
                                    int s;
                                    // Only _GoBack is left out here, so other bookmarks whose
                                    // names start with an underscore (such as _Toc entries) join
                                    // story.Bookmarks. Word's Bookmarks collection hides every
                                    // such hidden bookmark unless ShowHidden is set to true.
                                    if (_bookmarkStarts.TryGetValue(id, out s) && _bookmarkNames[id] != null && _bookmarkNames[id] != "_GoBack")
                                        story.Bookmarks.Add(new Bookmark(story, _bookmarkNames[id], s, story.Chars.Count));
                                }
                                break;
                            case "smartTag": case "customXml": case "ins": case "dir": case "bdo":
                                ReadInline(x.Elements(), story, part, inherited, paraStart);
                                break;
                        }
                    }
                    else if (x.Name.Namespace == M && (n == "oMath" || n == "oMathPara"))
                    {
                        foreach (XElement math in n == "oMathPara" ? x.Elements(M + "oMath") : new[] { x })
                        {
                            int s = story.Chars.Count;
                            foreach (XElement t in math.Descendants(M + "t"))
                                foreach (char c in t.Value) story.Chars.Add(new Ch { C = c, Run = new Props() });
                            var m = new OMath(story, s, story.Chars.Count);
                            _doc.OMathList.Add(m);
                        }
                    }
                }
            }

            private void ReadRun(XElement r, Story story, OpenXmlPart part, int paraStart)
            {
                var props = new Props();
                ReadRPr(r.Element(W + "rPr"), props);
                foreach (XElement x in r.Elements().SelectMany(e => e.Name.LocalName == "AlternateContent" ? e.Elements().Where(c => c.Name.LocalName == "Fallback").SelectMany(c => c.Elements()) : new[] { e }))
                {
                    string n = x.Name.LocalName;
                    if (x.Name.Namespace != W) continue;
                    switch (n)
                    {
                        case "t":
                            foreach (char c in x.Value) story.Chars.Add(new Ch { C = c, Run = props.Clone() });
                            break;
                        case "tab":
                            story.Chars.Add(new Ch { C = '\t', Run = props.Clone() });
                            break;
                        case "br":
                        case "cr":
                            // A column break (type="column") becomes '\v' in this stub, the same
                            // character as a line break. Word represents a column break as
                            // character 14 and a line break as character 11.
                            story.Chars.Add(new Ch { C = (string)x.Attribute(W + "type") == "page" ? '\f' : '\v', Run = props.Clone() });
                            break;
                        case "noBreakHyphen":
                            // A non-breaking hyphen is stored as a plain '-' here. Word's range
                            // text shows it as character 30.
                            story.Chars.Add(new Ch { C = '-', Run = props.Clone() });
                            break;
                        case "sym":
                            story.Chars.Add(new Ch { C = (char)int.Parse((string)x.Attribute(W + "char") ?? "20", NumberStyles.HexNumber), Run = props.Clone() });
                            break;
                        case "fldChar":
                            {
                                string type = (string)x.Attribute(W + "fldCharType");
                                if (type == "begin") _fields.Push(new OpenField { Begin = story.Chars.Count });
                                else if (type == "separate" && _fields.Count > 0) _fields.Peek().ResultStart = story.Chars.Count;
                                else if (type == "end" && _fields.Count > 0)
                                {
                                    OpenField f = _fields.Pop();
                                    int s = f.ResultStart >= 0 ? f.ResultStart : story.Chars.Count;
                                    story.Fields.Add(new Field(story, s, story.Chars.Count, f.Code));
                                }
                            }
                            break;
                        case "instrText":
                            if (_fields.Count > 0) _fields.Peek().Code += x.Value;
                            break;
                        case "drawing":
                            ReadDrawing(x, story, part, props, paraStart);
                            break;
                        case "pict":
                        case "object":
                            ReadPict(x, story, part, props, paraStart);
                            break;
                    }
                }
            }

            private void ReadDrawing(XElement drawing, Story story, OpenXmlPart part, Props props, int paraStart)
            {
                XElement blip = drawing.Descendants(A + "blip").FirstOrDefault();
                XElement extent = drawing.Descendants(Wp + "extent").FirstOrDefault();
                // Every DrawingML drawing, including anchored floating pictures and charts,
                // becomes an inline shape of type 3 (wdInlineShapePicture) placed in the text
                // flow. Word lists anchored drawings in Shapes, not InlineShapes, and gives charts
                // their own inline shape type.
                var shape = new InlineShape(story, 3);
                if (blip != null)
                {
                    string rid = (string)blip.Attribute(R + "embed");
                    try
                    {
                        var img = part.GetPartById(rid);
                        using (var s = img.GetStream())
                        using (var ms = new MemoryStream()) { s.CopyTo(ms); shape.Data = ms.ToArray(); }
                    }
                    catch (Exception) { }
                }
                if (extent != null)
                {
                    shape.Props["Width"] = long.Parse((string)extent.Attribute("cx")) / 12700f;
                    shape.Props["Height"] = long.Parse((string)extent.Attribute("cy")) / 12700f;
                }
                XElement docPr = drawing.Descendants(Wp + "docPr").FirstOrDefault();
                if (docPr != null && docPr.Attribute("descr") != null) shape.Props["Alt"] = (string)docPr.Attribute("descr");
                story.Chars.Add(new Ch { C = '\x01', Run = props.Clone(), Inline = shape });
                _doc.InlineList.Add(shape);
            }

            private void ReadPict(XElement pict, Story story, OpenXmlPart part, Props props, int paraStart)
            {
                XElement textbox = pict.Descendants(V + "textbox").FirstOrDefault();
                XElement vshape = pict.Descendants(V + "shape").FirstOrDefault();
                if (textbox != null && vshape != null)
                {
                    var s = new Shape(story, 17) { At = new ShapeAnchor(story, paraStart), Frame = new Story(_doc, StoryKind.TextFrame) };
                    s.ShapeName = (string)vshape.Attribute("id") ?? s.ShapeName;
                    string style = (string)vshape.Attribute("style") ?? string.Empty;
                    foreach (string decl in style.Split(';'))
                    {
                        var kv = decl.Split(':');
                        if (kv.Length != 2) continue;
                        string key = kv[0].Trim(), val = kv[1].Trim();
                        Func<float> num = () => float.Parse(Regex.Match(val, @"-?[\d.]+").Value, CultureInfo.InvariantCulture);
                        if (key == "margin-left") s.Props["Left"] = num();
                        else if (key == "margin-top") s.Props["Top"] = num();
                        else if (key == "width") s.Props["Width"] = num();
                        else if (key == "height") s.Props["Height"] = num();
                        else if (key == "rotation") s.Props["Rotation"] = num();
                        else if (key == "mso-position-horizontal-relative") s.Props["RelH"] = val == "page" ? 1 : 0;
                        else if (key == "mso-position-vertical-relative") s.Props["RelV"] = val == "page" ? 1 : 0;
                    }
                    s.Props["FillVisible"] = (string)vshape.Attribute("filled") == "f" ? 0 : -1;
                    s.Props["LineVisible"] = (string)vshape.Attribute("stroked") == "f" ? 0 : -1;
                    string tbStyle = (string)textbox.Attribute("style") ?? string.Empty;
                    s.Props["Orientation"] = tbStyle.Contains("vertical-ideographic") ? 4 : tbStyle.Contains("bottom-to-top") ? 2 : tbStyle.Contains("layout-flow:vertical") ? 3 : 1;
                    string inset = (string)textbox.Attribute("inset");
                    if (inset != null)
                    {
                        var parts = inset.Split(',').Select(x => float.Parse(Regex.Match(x, @"-?[\d.]+").Value, CultureInfo.InvariantCulture)).ToArray();
                        if (parts.Length == 4) { s.Props["MarginLeft"] = parts[0]; s.Props["MarginTop"] = parts[1]; s.Props["MarginRight"] = parts[2]; s.Props["MarginBottom"] = parts[3]; }
                    }
                    if (pict.Descendants().Any(e => e.Name.LocalName == "wrap" && (string)e.Attribute("type") == "none")) s.Props["Wrap"] = 3;
                    s.Frame.Chars.Clear();
                    XElement content = textbox.Element(W + "txbxContent");
                    if (content != null) ReadBlocks(content.Elements(), s.Frame, part, null);
                    if (s.Frame.Chars.Count == 0) s.Frame.Chars.Add(new Ch { C = '\r', Para = new Props() });
                    s.Frame.Changed();
                    story.Shapes.Add(s);
                    return;
                }
                XElement ole = pict.Descendants(O + "OLEObject").FirstOrDefault();
                var shape = new InlineShape(story, ole != null ? 1 : 3) { ProgId = ole == null ? null : (string)ole.Attribute("ProgID") };
                story.Chars.Add(new Ch { C = '\x01', Run = props.Clone(), Inline = shape });
                _doc.InlineList.Add(shape);
            }

            private void AddControl(Story story, XElement sdtPr, int start, int end)
            {
                if (sdtPr == null) return;
                // Check box, picture, group and building-block gallery controls all read as 0
                // (wdContentControlRichText) in this stub. Word reports each of them with its own
                // content control type.
                int type = sdtPr.Element(W + "date") != null ? 6 : sdtPr.Element(W + "text") != null ? 1 : sdtPr.Element(W + "dropDownList") != null ? 4 : sdtPr.Element(W + "comboBox") != null ? 3 : 0;
                var c = new ContentControl(story, type, start, end)
                {
                    Tag = Val(sdtPr.Element(W + "tag")) ?? string.Empty,
                    Title = Val(sdtPr.Element(W + "alias")) ?? string.Empty,
                };
                string lockVal = Val(sdtPr.Element(W + "lock"));
                c.LockContents = lockVal == "contentLocked" || lockVal == "sdtContentLocked";
                c.LockContentControl = lockVal == "sdtLocked" || lockVal == "sdtContentLocked";
                XElement date = sdtPr.Element(W + "date");
                if (date != null && Val(date.Element(W + "dateFormat")) != null) c.DateDisplayFormat = Val(date.Element(W + "dateFormat"));
                story.Controls.Add(c);
            }
        }
    }
}
