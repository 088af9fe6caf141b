// Stand-in for Word's object model (Microsoft.Office.Interop.Word): styles, fonts, paragraph formats, borders,
// tab stops, list templates and list formats. Not Word itself. Values resolve as Word does: direct formatting,
// then the character style, then the paragraph style and its base styles, then the document defaults.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Interop.Word
{
    public partial class Style
    {
        internal readonly Document Doc;
        internal string LocalName;
        internal string EnglishName;
        internal int StyleType;                // WdStyleType
        internal string BaseName;
        internal string NextName;
        internal Props RunProps = new Props();
        internal Props ParaProps = new Props();
        internal ListTemplate LinkedList;
        internal int LinkedLevel;
        internal bool IsBuiltIn;
        internal string StyleId;

        internal Style(Document doc, string localName, int type)
        {
            Doc = doc;
            LocalName = localName;
            StyleType = type;
        }

        public string NameLocal { get { return LocalName; } set { LocalName = value; Doc.Touch(); } }
        public object Type { get { return StyleType; } }
        public bool BuiltIn { get { return IsBuiltIn; } }
        /// <summary>
        /// This is always true here. In Word, InUse reports whether the style has been used or
        /// changed in the document.
        /// </summary>
        public bool InUse { get { return true; } }
        /// <summary>
        /// Word's Description lists the style's font and paragraph formatting. This stub gives only
        /// the base style and whether it is a character or paragraph style.
        /// </summary>
        public string Description { get { return (BaseName != null ? "基于：" + BaseName + "；" : string.Empty) + "样式：" + (StyleType == 2 ? "字符" : "段落"); } }

        public object BaseStyle
        {
            get { return BaseName == null ? (object)string.Empty : Doc.StyleList.Find(BaseName); }
            set { BaseName = value == null ? null : (value is Style s ? s.LocalName : Doc.StyleList.Resolve(value).LocalName); if (BaseName == string.Empty) BaseName = null; Doc.Touch(); }
        }

        public object NextParagraphStyle
        {
            get { return Doc.StyleList.Find(NextName ?? LocalName) ?? this; }
            set { NextName = value is Style s ? s.LocalName : Doc.StyleList.Resolve(value).LocalName; Doc.Touch(); }
        }

        /// <summary>
        /// Assigning a Font to a style is ignored here, while Word applies the assigned font's
        /// formatting. Changes must go through the returned object's own properties.
        /// </summary>
        public Font Font { get { return new Font(new StyleFontHost(this)); } set { } }
        /// <summary>
        /// Assigning a ParagraphFormat to a style is ignored here, while Word applies it.
        /// </summary>
        public ParagraphFormat ParagraphFormat { get { return new ParagraphFormat(new StyleParaHost(this)); } set { } }
        public Borders Borders { get { return ParagraphFormat.Borders; } }
        public TabStops TabStops { get { return ParagraphFormat.TabStops; } }
        public ListTemplate ListTemplate { get { return LinkedList; } }
        public int ListLevelNumber { get { return LinkedLevel; } }

        public void LinkToListTemplate(ListTemplate listTemplate, object ListLevelNumber = null)
        {
            int level = Com.I(ListLevelNumber, 1);
            listTemplate.ListLevels[level].LinkedStyle = LocalName;
        }

        public void Delete()
        {
            if (IsBuiltIn) throw Com.Fail("不能删除内置样式。");
            Doc.StyleList.Items.Remove(this);
            Doc.Touch();
        }

        /// <summary>The style and its base styles, nearest first.</summary>
        internal IEnumerable<Style> Chain()
        {
            var seen = new HashSet<Style>();
            for (Style s = this; s != null && seen.Add(s); s = s.BaseName == null ? null : Doc.StyleList.Find(s.BaseName))
                yield return s;
        }

        internal object RunValue(string key)
        {
            foreach (Style s in Chain())
            {
                object v;
                if (s.RunProps.TryGet(key, out v)) return v;
            }
            return null;
        }

        internal object ParaValue(string key)
        {
            foreach (Style s in Chain())
            {
                object v;
                if (s.ParaProps.TryGet(key, out v)) return v;
            }
            return null;
        }
    }

    public partial class Styles : IEnumerable
    {
        internal readonly Document Doc;
        internal readonly List<Style> Items = new List<Style>();

        internal Styles(Document doc) { Doc = doc; }

        public int Count { get { return Items.Count; } }

        [System.Runtime.CompilerServices.IndexerName("Default")]
        public Style this[object index] { get { return Resolve(index); } }

        public Style Item(object index) { return Resolve(index); }

        public Style Add(string Name, object Type = null)
        {
            if (Find(Name) != null) throw Com.Fail("该样式名称已存在。");
            var s = new Style(Doc, Name, Com.I(Type, 1)) { BaseName = Com.I(Type, 1) == 2 ? null : "正文" };
            Items.Add(s);
            Doc.Touch();
            return s;
        }

        public IEnumerator GetEnumerator() { return Items.ToList().GetEnumerator(); }

        internal Style Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            foreach (Style s in Items)
                if (string.Equals(s.LocalName, name, StringComparison.Ordinal) || string.Equals(s.EnglishName, name, StringComparison.OrdinalIgnoreCase)) return s;
            return null;
        }

        internal Style Resolve(object index)
        {
            if (index is Style st) return st;
            if (index is string name)
            {
                Style s = Find(name);
                if (s == null) throw Com.NoMember();
                return s;
            }
            int i = Com.I(index);
            // Only the built-in constants that BuiltinName maps resolve here, and any other
            // negative index throws. Word accepts every WdBuiltinStyle value.
            if (i < 0)
            {
                string english = BuiltinName(i);
                Style s = english == null ? null : Find(english);
                if (s == null) throw Com.NoMember();
                return s;
            }
            if (i < 1 || i > Items.Count) throw Com.NoMember();
            return Items[i - 1];
        }

        private static string BuiltinName(int id)
        {
            if (id == -1) return "Normal";
            if (id <= -2 && id >= -10) return "Heading " + (-1 - id);
            if (id <= -20 && id >= -28) return "TOC " + (-19 - id);
            if (id == -35) return "Caption";
            if (id == -32) return "Header";
            if (id == -33) return "Footer";
            if (id == -66) return "Default Paragraph Font";
            return null;
        }

        /// <summary>
        /// A new document gets only these built-ins, while Word supplies many more, such as Title
        /// or List Paragraph. Asking for any other built-in style by its Word name finds nothing.
        /// </summary>
        internal void AddBuiltins()
        {
            Builtin("正文", "Normal", 1, null);
            for (int i = 1; i <= 9; i++)
            {
                Style h = Builtin("标题 " + i, "Heading " + i, 1, "正文");
                h.ParaProps["OutlineLevel"] = i;
                h.ParaProps["KeepWithNext"] = -1;
                h.RunProps["Bold"] = -1;
            }
            for (int i = 1; i <= 9; i++)
            {
                Style t = Builtin("目录 " + i, "TOC " + i, 1, "正文");
                t.ParaProps["LeftIndent"] = (float)((i - 1) * 10.5);
            }
            Builtin("题注", "Caption", 1, "正文");
            Builtin("页眉", "Header", 1, "正文").ParaProps["Alignment"] = 1;
            Builtin("页脚", "Footer", 1, "正文");
            Builtin("默认段落字体", "Default Paragraph Font", 2, null);
            Builtin("普通表格", "Normal Table", 3, null);
            Builtin("超链接", "Hyperlink", 2, "默认段落字体");
        }

        private Style Builtin(string local, string english, int type, string baseName)
        {
            var s = new Style(Doc, local, type) { EnglishName = english, BaseName = baseName, IsBuiltIn = true };
            Items.Add(s);
            return s;
        }
    }

    /// <summary>Where a Font or ParagraphFormat reads and writes its values.</summary>
    internal abstract class FormatHost
    {
        public abstract object Get(string key);
        public abstract void Set(string key, object value);
        public virtual void Reset() { }
        public virtual float FontSize { get { return Com.F(Get("Size"), 10.5f); } }
    }

    internal static class Defaults
    {
        public static object Run(string key)
        {
            switch (key)
            {
                case "NameAscii": case "NameOther": return "Times New Roman";
                case "NameFarEast": return "宋体";
                case "Size": return 10.5f;
                case "Color": return -16777216;
                case "ColorIndex": return 0;
                case "HighlightColorIndex": return 0;
                case "Scaling": return 100;
                case "Position": case "Spacing": return 0f;
                default: return 0;
            }
        }

        public static object Para(string key)
        {
            switch (key)
            {
                case "Alignment": return 3;
                case "OutlineLevel": return 10;
                case "LineSpacing": return 12f;
                case "LineSpacingRule": return 0;
                case "WidowControl": return -1;
                case "LeftIndent": case "RightIndent": case "FirstLineIndent": case "SpaceBefore": case "SpaceAfter":
                case "CharacterUnitLeftIndent": case "CharacterUnitRightIndent": case "CharacterUnitFirstLineIndent":
                    return 0f;
                default: return 0;
            }
        }
    }

    internal sealed class StyleFontHost : FormatHost
    {
        private readonly Style _style;
        public StyleFontHost(Style style) { _style = style; }
        public override object Get(string key) { return _style.RunValue(key) ?? Defaults.Run(key); }
        public override void Set(string key, object value) { _style.RunProps[key] = value; _style.Doc.Touch(); }
        public override void Reset() { _style.RunProps.Values.Clear(); _style.Doc.Touch(); }
    }

    internal sealed class StyleParaHost : FormatHost
    {
        private readonly Style _style;
        public StyleParaHost(Style style) { _style = style; }
        public override object Get(string key) { return _style.ParaValue(key) ?? Defaults.Para(key); }
        public override void Set(string key, object value) { _style.ParaProps[key] = value; _style.Doc.Touch(); }
        public override void Reset() { _style.ParaProps.Values.Clear(); _style.Doc.Touch(); }
        public override float FontSize { get { return Com.F(_style.RunValue("Size"), 10.5f); } }
    }

    public partial class Font
    {
        internal readonly FormatHost Host;
        internal Font(FormatHost host) { Host = host; }

        private object Int(string key) { return Com.I(Host.Get(key)); }
        private void SetInt(string key, object v) { Host.Set(key, Com.I(v)); }

        public object Name
        {
            get { return Host.Get("NameAscii"); }
            set { string s = Com.S(value); Host.Set("NameAscii", s); Host.Set("NameOther", s); if (s != null && IsEastAsian(s)) Host.Set("NameFarEast", s); }
        }
        public object NameAscii { get { return Host.Get("NameAscii"); } set { Host.Set("NameAscii", Com.S(value)); } }
        public object NameOther { get { return Host.Get("NameOther"); } set { Host.Set("NameOther", Com.S(value)); } }
        public object NameFarEast { get { return Host.Get("NameFarEast"); } set { Host.Set("NameFarEast", Com.S(value)); } }
        public object Size { get { object v = Host.Get("Size"); return v is int i ? i : Com.F(v); } set { Host.Set("Size", Com.F(value)); } }
        public object Bold { get { return Int("Bold"); } set { SetInt("Bold", value); } }
        public object Italic { get { return Int("Italic"); } set { SetInt("Italic", value); } }
        public object Underline { get { return Int("Underline"); } set { SetInt("Underline", value); } }
        public object Color { get { return Int("Color"); } set { SetInt("Color", value); } }
        public object ColorIndex { get { return Int("ColorIndex"); } set { SetInt("ColorIndex", value); } }
        public object StrikeThrough { get { return Int("StrikeThrough"); } set { SetInt("StrikeThrough", value); } }
        public object Superscript { get { return Int("Superscript"); } set { SetInt("Superscript", value); if (Com.B(value)) Host.Set("Subscript", 0); } }
        public object Subscript { get { return Int("Subscript"); } set { SetInt("Subscript", value); if (Com.B(value)) Host.Set("Superscript", 0); } }
        public object Hidden { get { return Int("Hidden"); } set { SetInt("Hidden", value); } }
        public object Outline { get { return Int("Outline"); } set { SetInt("Outline", value); } }
        public object Scaling { get { return Int("Scaling"); } set { SetInt("Scaling", value); } }
        public object Position { get { return Com.F(Host.Get("Position")); } set { Host.Set("Position", Com.F(value)); } }
        public object Spacing { get { return Com.F(Host.Get("Spacing")); } set { Host.Set("Spacing", Com.F(value)); } }

        public void Reset() { Host.Reset(); }

        private static bool IsEastAsian(string name)
        {
            foreach (char c in name) if (c > 0x2E80) return true;
            return false;
        }
    }

    /// <summary>Late-bound callers may write Borders(-3), as COM hands the index on to the collection.</summary>
    public partial class ParagraphFormat : System.Dynamic.DynamicObject
    {
        internal readonly FormatHost Host;
        internal ParagraphFormat(FormatHost host) { Host = host; }

        public override bool TryInvokeMember(System.Dynamic.InvokeMemberBinder binder, object[] args, out object result)
        {
            result = binder.Name == "Borders" && args.Length == 1 ? Borders.Item(args[0]) : null;
            return result != null;
        }

        private object Pt(string key) { return Com.F(Host.Get(key)); }
        private object Int(string key) { return Com.I(Host.Get(key)); }

        public object Alignment { get { return Int("Alignment"); } set { Host.Set("Alignment", Com.I(value)); } }
        public object LeftIndent { get { return Pt("LeftIndent"); } set { Host.Set("LeftIndent", Com.F(value)); Host.Set("CharacterUnitLeftIndent", 0f); } }
        public object RightIndent { get { return Pt("RightIndent"); } set { Host.Set("RightIndent", Com.F(value)); Host.Set("CharacterUnitRightIndent", 0f); } }
        public object FirstLineIndent { get { return Pt("FirstLineIndent"); } set { Host.Set("FirstLineIndent", Com.F(value)); Host.Set("CharacterUnitFirstLineIndent", 0f); } }
        public object CharacterUnitLeftIndent { get { return Pt("CharacterUnitLeftIndent"); } set { float v = Com.F(value); Host.Set("CharacterUnitLeftIndent", v); Host.Set("LeftIndent", v * Host.FontSize); } }
        public object CharacterUnitRightIndent { get { return Pt("CharacterUnitRightIndent"); } set { float v = Com.F(value); Host.Set("CharacterUnitRightIndent", v); Host.Set("RightIndent", v * Host.FontSize); } }
        public object CharacterUnitFirstLineIndent { get { return Pt("CharacterUnitFirstLineIndent"); } set { float v = Com.F(value); Host.Set("CharacterUnitFirstLineIndent", v); Host.Set("FirstLineIndent", v * Host.FontSize); } }
        public object SpaceBefore { get { return Pt("SpaceBefore"); } set { Host.Set("SpaceBefore", Com.F(value)); } }
        public object SpaceAfter { get { return Pt("SpaceAfter"); } set { Host.Set("SpaceAfter", Com.F(value)); } }
        public object LineSpacing { get { return Pt("LineSpacing"); } set { Host.Set("LineSpacing", Com.F(value)); } }
        public object LineSpacingRule { get { return Int("LineSpacingRule"); } set { Host.Set("LineSpacingRule", Com.I(value)); } }
        public object OutlineLevel { get { return Int("OutlineLevel"); } set { Host.Set("OutlineLevel", Com.I(value)); } }
        public object KeepWithNext { get { return Int("KeepWithNext"); } set { Host.Set("KeepWithNext", Com.I(value)); } }
        public object KeepTogether { get { return Int("KeepTogether"); } set { Host.Set("KeepTogether", Com.I(value)); } }
        public object PageBreakBefore { get { return Int("PageBreakBefore"); } set { Host.Set("PageBreakBefore", Com.I(value)); } }
        public object WidowControl { get { return Int("WidowControl"); } set { Host.Set("WidowControl", Com.I(value)); } }
        public Borders Borders { get { return new Borders(Host, "Border"); } }
        public TabStops TabStops { get { return new TabStops(Host); } }

        public void Reset() { Host.Reset(); }
    }

    public partial class Borders : IEnumerable
    {
        internal readonly FormatHost Host;
        internal readonly string Prefix;
        internal Borders(FormatHost host, string prefix) { Host = host; Prefix = prefix; }

        [System.Runtime.CompilerServices.IndexerName("Default")]
        public Border this[object index] { get { return new Border(this, Com.I(index)); } }
        public Border Item(object index) { return new Border(this, Com.I(index)); }
        public int Count { get { return 6; } }

        public object Enable
        {
            get { return new[] { -1, -2, -3, -4 }.All(i => Com.I(new Border(this, i).LineStyle) != 0) ? -1 : 0; }
            set { int style = Com.B(value) ? 1 : 0; foreach (int i in new[] { -1, -2, -3, -4, -5, -6 }) new Border(this, i).LineStyle = style; }
        }

        public object InsideLineStyle { get { return new Border(this, -5).LineStyle; } set { new Border(this, -5).LineStyle = value; new Border(this, -6).LineStyle = value; } }
        public object OutsideLineStyle { get { return new Border(this, -1).LineStyle; } set { foreach (int i in new[] { -1, -2, -3, -4 }) new Border(this, i).LineStyle = value; } }
        public object InsideLineWidth { get { return new Border(this, -5).LineWidth; } set { new Border(this, -5).LineWidth = value; new Border(this, -6).LineWidth = value; } }
        public object OutsideLineWidth { get { return new Border(this, -1).LineWidth; } set { foreach (int i in new[] { -1, -2, -3, -4 }) new Border(this, i).LineWidth = value; } }

        public IEnumerator GetEnumerator() { foreach (int i in new[] { -1, -2, -3, -4, -5, -6 }) yield return new Border(this, i); }
    }

    public partial class Border
    {
        private readonly Borders _owner;
        private readonly int _which;
        internal Border(Borders owner, int which) { _owner = owner; _which = which; }

        private string Key(string what) { return _owner.Prefix + _which + what; }

        public object LineStyle
        {
            get { return Com.I(_owner.Host.Get(Key("Style"))); }
            set { int v = Com.I(value); _owner.Host.Set(Key("Style"), v); if (v != 0 && Com.I(_owner.Host.Get(Key("Width"))) == 0) _owner.Host.Set(Key("Width"), 4); }
        }
        public object LineWidth { get { int s = Com.I(LineStyle); return s == 0 ? 0 : Com.I(_owner.Host.Get(Key("Width")), 4); } set { _owner.Host.Set(Key("Width"), Com.I(value)); } }
        public object Color { get { return Com.I(_owner.Host.Get(Key("Color")), -16777216); } set { _owner.Host.Set(Key("Color"), Com.I(value)); } }
        public object Visible { get { return Com.I(LineStyle) != 0; } set { LineStyle = Com.B(value) ? 1 : 0; } }
        public object DistanceFromBottom { get { return Com.I(_owner.Host.Get(Key("Distance"))); } set { _owner.Host.Set(Key("Distance"), Com.I(value)); } }
    }

    /// <summary>Tab stops, kept as "position:alignment:leader" entries under the key "Tabs".</summary>
    public partial class TabStops : IEnumerable
    {
        private readonly FormatHost _host;
        internal TabStops(FormatHost host) { _host = host; }

        internal List<float[]> List
        {
            get
            {
                var list = new List<float[]>();
                string raw = Com.S(_host.Get("Tabs")) ?? string.Empty;
                if (raw == "0") raw = string.Empty;
                foreach (string part in raw.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var f = part.Split(':');
                    list.Add(new[] { float.Parse(f[0], System.Globalization.CultureInfo.InvariantCulture), float.Parse(f[1]), float.Parse(f[2]) });
                }
                return list;
            }
        }

        private void Save(List<float[]> list)
        {
            list.Sort((a, b) => a[0].CompareTo(b[0]));
            _host.Set("Tabs", string.Join(";", list.Select(t => t[0].ToString(System.Globalization.CultureInfo.InvariantCulture) + ":" + t[1] + ":" + t[2]).ToArray()));
        }

        public int Count { get { return List.Count; } }

        [System.Runtime.CompilerServices.IndexerName("Default")]
        public TabStop this[object index] { get { return Item(index); } }

        public TabStop Item(object index)
        {
            var list = List;
            int i = Com.I(index);
            if (i < 1 || i > list.Count) throw Com.NoMember();
            return new TabStop(list[i - 1]);
        }

        public TabStop Add(object Position, object Alignment = null, object Leader = null)
        {
            var list = List;
            float pos = Com.F(Position);
            list.RemoveAll(t => Math.Abs(t[0] - pos) < 0.01f);
            var tab = new[] { pos, (float)Com.I(Alignment), (float)Com.I(Leader) };
            list.Add(tab);
            Save(list);
            return new TabStop(tab);
        }

        public void ClearAll() { _host.Set("Tabs", string.Empty); }

        public IEnumerator GetEnumerator() { return List.Select(t => new TabStop(t)).ToList().GetEnumerator(); }
    }

    public partial class TabStop
    {
        private readonly float[] _tab;
        internal TabStop(float[] tab) { _tab = tab; }
        /// <summary>
        /// Position, Alignment and Leader are read-only here, and a tab stop has no Clear. In Word
        /// these properties can be set and a single stop can be cleared. Changes go only through
        /// TabStops.Add or ClearAll.
        /// </summary>
        public object Position { get { return _tab[0]; } }
        public object Alignment { get { return (int)_tab[1]; } }
        public object Leader { get { return (int)_tab[2]; } }
    }

    public partial class ListTemplates : IEnumerable
    {
        internal readonly Document Doc;
        internal readonly List<ListTemplate> Items = new List<ListTemplate>();
        internal ListTemplates(Document doc) { Doc = doc; }

        public int Count { get { return Items.Count; } }
        [System.Runtime.CompilerServices.IndexerName("Default")]
        public ListTemplate this[object index] { get { return Item(index); } }

        public ListTemplate Item(object index)
        {
            if (index is string name)
            {
                ListTemplate t = Items.FirstOrDefault(x => x.TemplateName == name);
                if (t == null) throw Com.NoMember();
                return t;
            }
            int i = Com.I(index);
            if (i < 1 || i > Items.Count) throw Com.NoMember();
            return Items[i - 1];
        }

        public ListTemplate Add(object OutlineNumbered = null, object Name = null)
        {
            var t = new ListTemplate(Doc) { TemplateName = Com.S(Name) ?? string.Empty, Outline = Com.B(OutlineNumbered) };
            Items.Add(t);
            Doc.Touch();
            return t;
        }

        public IEnumerator GetEnumerator() { return Items.ToList().GetEnumerator(); }
    }

    public partial class ListTemplate
    {
        internal readonly Document Doc;
        internal string TemplateName;
        internal bool Outline;
        internal readonly ListLevel[] Levels = new ListLevel[10];
        internal int Id;

        internal ListTemplate(Document doc)
        {
            Doc = doc;
            Id = ++doc.ListIds;
            for (int i = 1; i <= 9; i++) Levels[i] = new ListLevel(this, i);
        }

        public string Name { get { return TemplateName; } set { TemplateName = value; } }
        public bool OutlineNumbered { get { return Outline; } set { Outline = value; } }
        public ListLevels ListLevels { get { return new ListLevels(this); } }
    }

    public partial class ListLevels : IEnumerable
    {
        private readonly ListTemplate _t;
        internal ListLevels(ListTemplate t) { _t = t; }
        public int Count { get { return 9; } }
        [System.Runtime.CompilerServices.IndexerName("Default")]
        public ListLevel this[object index] { get { return Item(index); } }
        public ListLevel Item(object index)
        {
            int i = Com.I(index);
            if (i < 1 || i > 9) throw Com.NoMember();
            return _t.Levels[i];
        }
        public IEnumerator GetEnumerator() { for (int i = 1; i <= 9; i++) yield return _t.Levels[i]; }
    }

    public partial class ListLevel
    {
        internal readonly ListTemplate Template;
        internal readonly int Level;
        internal string Format;
        internal int Style;                    // WdListNumberStyle: 0 arabic, 1 upper roman, 2 lower roman, 3 upper letter, 4 lower letter, 23 bullet
        internal int Start = 1;
        internal string Linked;
        internal int Reset;                    // the level whose number restarts this one (0: never)

        internal ListLevel(ListTemplate template, int level)
        {
            Template = template;
            Level = level;
            Reset = level - 1;
            var parts = new List<string>();
            for (int i = 1; i <= level; i++) parts.Add("%" + i);
            Format = template.Outline ? string.Join(".", parts.ToArray()) : "%" + level + ".";
        }

        public int Index { get { return Level; } }
        public string NumberFormat { get { return Format; } set { Format = value ?? string.Empty; Template.Doc.Touch(); } }
        public object NumberStyle { get { return Style; } set { Style = Com.I(value); Template.Doc.Touch(); } }
        public object StartAt { get { return Start; } set { Start = Com.I(value, 1); Template.Doc.Touch(); } }
        public object TrailingCharacter { get; set; } = 0;
        public object NumberPosition { get; set; } = 0f;
        public object TextPosition { get; set; } = 0f;
        public object TabPosition { get; set; } = 0f;
        public object Alignment { get; set; } = 0;
        public object ResetOnHigher { get { return Reset; } set { Reset = Com.I(value); Template.Doc.Touch(); } }
        public Font Font { get { return new Font(new PropsHost(_font, Template.Doc)); } }
        private readonly Props _font = new Props();

        public string LinkedStyle
        {
            get { return Linked ?? string.Empty; }
            set
            {
                Linked = string.IsNullOrEmpty(value) ? null : value;
                Style s = Linked == null ? null : Template.Doc.StyleList.Find(Linked);
                if (s != null) { s.LinkedList = Template; s.LinkedLevel = Level; }
                Template.Doc.Touch();
            }
        }
    }

    /// <summary>A plain bag as a format host (list level fonts, shapes).</summary>
    internal sealed class PropsHost : FormatHost
    {
        private readonly Props _props;
        private readonly Document _doc;
        public PropsHost(Props props, Document doc) { _props = props; _doc = doc; }
        public override object Get(string key) { return _props[key] ?? Defaults.Run(key); }
        public override void Set(string key, object value) { _props[key] = value; if (_doc != null) _doc.Touch(); }
        public override void Reset() { _props.Values.Clear(); }
    }
}
