// Stand-in for Word's object model (Microsoft.Office.Interop.Word): paragraphs, characters, fields, bookmarks,
// content controls, hyperlinks, list formats and Find. Not Word itself.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Word
{
    public partial class Paragraphs : IEnumerable
    {
        private readonly Story _story;
        private readonly int _first;
        private readonly int _last;

        internal Paragraphs(Story story, int start, int end)
        {
            _story = story;
            _first = story.ParagraphIndexAt(Math.Min(start, story.Length - 1));
            _last = story.ParagraphIndexAt(Math.Max(Math.Min(start, story.Length - 1), Math.Min(end, story.Length) - 1));
        }

        public int Count { get { return _last - _first + 1; } }
        [System.Runtime.CompilerServices.IndexerName("Default")]
        public Paragraph this[object index] { get { return Item(index); } }
        public Paragraph First { get { return Item(1); } }
        public Paragraph Last { get { return Item(Count); } }

        public Paragraph Item(object index)
        {
            int i = Com.I(index);
            if (i < 1 || i > Count) throw Com.NoMember();
            return new Paragraph(_story, _story.Chars[_story.ParagraphEnds[_first + i - 2]]);
        }

        public IEnumerator GetEnumerator()
        {
            var list = new List<Paragraph>();
            for (int i = 1; i <= Count; i++) list.Add(Item(i));
            return list.GetEnumerator();
        }

        /// <summary>A new blank paragraph before Range, or at the end of the document.</summary>
        public Paragraph Add(object Range = null)
        {
            var r = Range as Range;
            if (r == null)
            {
                new Range(_story, _story.Length - 1, _story.Length - 1).InsertParagraphAfter();
                return new Paragraph(_story, _story.Chars[_story.Length - 1]);
            }
            int at = r.Story.ParagraphStartAt(r.S);
            r.Story.Insert(at, "\r", r.RunAt(at), null);
            return new Paragraph(r.Story, r.Story.Chars[at]);
        }
    }

    /// <summary>A paragraph, identified by its terminator (paragraph mark, cell mark or section break).</summary>
    public partial class Paragraph
    {
        internal readonly Story Story;
        internal readonly Ch Mark;

        internal Paragraph(Story story, Ch mark)
        {
            Story = story;
            Mark = mark;
        }

        private int EndIndex
        {
            get
            {
                int at = Story.IndexOf(Mark);
                if (at < 0) throw Com.Fail("该段落已被删除。");
                return at;
            }
        }

        public Range Range
        {
            get
            {
                int end = EndIndex;
                return new Range(Story, Story.ParagraphStartAt(end), end + 1);
            }
        }

        public object Style { get { return Range.Style; } set { Range.Style = value; } }
        /// <summary>
        /// The setter drops its value, whereas in Word assigning Format applies that paragraph
        /// formatting to the paragraph.
        /// </summary>
        public ParagraphFormat Format { get { return Range.ParagraphFormat; } set { } }
        public object Alignment { get { return Format.Alignment; } set { Format.Alignment = value; } }
        public object LeftIndent { get { return Format.LeftIndent; } set { Format.LeftIndent = value; } }
        public object RightIndent { get { return Format.RightIndent; } set { Format.RightIndent = value; } }
        public object FirstLineIndent { get { return Format.FirstLineIndent; } set { Format.FirstLineIndent = value; } }
        public object CharacterUnitFirstLineIndent { get { return Format.CharacterUnitFirstLineIndent; } set { Format.CharacterUnitFirstLineIndent = value; } }
        public object SpaceBefore { get { return Format.SpaceBefore; } set { Format.SpaceBefore = value; } }
        public object SpaceAfter { get { return Format.SpaceAfter; } set { Format.SpaceAfter = value; } }
        public object LineSpacing { get { return Format.LineSpacing; } set { Format.LineSpacing = value; } }
        public object LineSpacingRule { get { return Format.LineSpacingRule; } set { Format.LineSpacingRule = value; } }
        public object OutlineLevel { get { return Format.OutlineLevel; } set { Format.OutlineLevel = value; } }
        public object PageBreakBefore { get { return Format.PageBreakBefore; } set { Format.PageBreakBefore = value; } }
        public object KeepWithNext { get { return Format.KeepWithNext; } set { Format.KeepWithNext = value; } }
        public TabStops TabStops { get { return Format.TabStops; } }
        public Borders Borders { get { return Format.Borders; } }

        public Paragraph Next(object Count = null)
        {
            int n = Story.ParagraphIndexAt(EndIndex) + Com.I(Count, 1);
            if (n < 1 || n > Story.ParagraphCount) return null;
            return new Paragraph(Story, Story.Chars[Story.ParagraphEnds[n - 1]]);
        }

        public Paragraph Previous(object Count = null)
        {
            int n = Story.ParagraphIndexAt(EndIndex) - Com.I(Count, 1);
            if (n < 1 || n > Story.ParagraphCount) return null;
            return new Paragraph(Story, Story.Chars[Story.ParagraphEnds[n - 1]]);
        }

        public override bool Equals(object obj) { var p = obj as Paragraph; return p != null && p.Mark == Mark; }
        public override int GetHashCode() { return Mark.GetHashCode(); }
    }

    public partial class Characters : IEnumerable
    {
        private readonly Range _r;
        internal Characters(Range r) { _r = r; }
        public int Count { get { return _r.E - _r.S; } }
        [System.Runtime.CompilerServices.IndexerName("Default")]
        public Range this[object index] { get { return Item(index); } }
        public Range First { get { return Item(1); } }
        public Range Last { get { return Item(Count); } }
        public Range Item(object index)
        {
            int i = Com.I(index);
            if (i < 1 || i > Count) throw Com.NoMember();
            return new Range(_r.Story, _r.S + i - 1, _r.S + i);
        }
        public IEnumerator GetEnumerator() { for (int i = 1; i <= Count; i++) yield return Item(i); }
    }

    /// <summary>A list of anchored things that overlap a span, as Word's range-scoped collections give them.</summary>
    /// <summary>A collection as Word hands it out: 1-based, a snapshot of its items.</summary>
    public abstract class ComCollection<T> : IEnumerable where T : class
    {
        internal readonly List<T> Items;
        internal ComCollection(List<T> items) { Items = items; }
        public int Count { get { return Items.Count; } }
        [System.Runtime.CompilerServices.IndexerName("Default")]
        public T this[object index] { get { return Item(index); } }
        public virtual T Item(object index)
        {
            int i = Com.I(index);
            if (i < 1 || i > Items.Count) throw Com.NoMember();
            return Items[i - 1];
        }
        public IEnumerator GetEnumerator() { return Items.ToList().GetEnumerator(); }

        internal static List<TA> Within<TA>(IEnumerable<TA> all, int start, int end) where TA : IAnchored
        {
            return all.Where(a => a.AnchorEnd > start && a.AnchorStart < Math.Max(end, start + 1) || (a.AnchorStart == a.AnchorEnd && a.AnchorStart >= start && a.AnchorStart <= end))
                      .OrderBy(a => a.AnchorStart).ToList();
        }
    }

    public partial class Fields : ComCollection<Field>
    {
        private readonly Story _story;
        private readonly int _s, _e;
        internal Fields(Story story, int start, int end) : base(Within(story.Fields, start, end)) { _story = story; _s = start; _e = end; }

        public Field Add(Range Range, object Type = null, object Text = null, object PreserveFormatting = null)
        {
            string code = Com.S(Text) ?? string.Empty;
            int type = Com.I(Type, -1);
            if (type != -1 && code.Length == 0) code = FieldCode.NameOf(type);
            else if (type != -1) code = FieldCode.NameOf(type) + " " + code;
            Range.Story.Delete(Range.S, Range.E);
            var f = new Field(Range.Story, Range.S, Range.S, code.Trim().Length == 0 ? code : " " + code.Trim() + " ");
            Range.Story.Fields.Add(f);
            f.Update();
            Range.E = f.AnchorEnd;
            return f;
        }

        /// <summary>
        /// Always returns 0, whereas Word returns 0 only when no field fails and otherwise gives
        /// the index of the first field with an error.
        /// </summary>
        public int Update()
        {
            foreach (Field f in Items.ToList()) f.Update();
            return 0;
        }

        public void Unlink() { foreach (Field f in Items.ToList()) f.Unlink(); }

        /// <summary>
        /// A mix of locked and unlocked fields reads as 0 here, whereas Word reports wdUndefined
        /// for a mix.
        /// </summary>
        public object Locked { get { return Items.All(f => f.IsLocked) ? -1 : 0; } set { foreach (Field f in Items) f.IsLocked = Com.B(value); } }
    }

    /// <summary>A field: its code and the result text it shows, which sits in the story.</summary>
    public partial class Field : IAnchored
    {
        internal readonly Story Story;
        internal string CodeText;
        internal bool IsLocked;
        internal List<int> PendingTocLevels;
        public int AnchorStart { get; set; }
        public int AnchorEnd { get; set; }

        internal Field(Story story, int start, int end, string code)
        {
            Story = story;
            AnchorStart = start;
            AnchorEnd = end;
            CodeText = code ?? string.Empty;
        }

        public FieldCodeRange Code { get { return new FieldCodeRange(this); } set { CodeText = value == null ? string.Empty : value.Text; } }
        public Range Result { get { return new ResultRange(this); } set { } }
        public object Type { get { return FieldCode.TypeOf(CodeText); } }
        public object Locked { get { return IsLocked; } set { IsLocked = Com.B(value); } }
        public object ShowCodes { get; set; } = false;
        /// <summary>
        /// Always 2 (wdFieldKindWarm), whatever the field, whereas Word gives the kind that goes
        /// with the field's type.
        /// </summary>
        public int Kind { get { return 2; } }
        public Application Application { get { return Story.Doc.App; } }

        public bool Update()
        {
            if (IsLocked) return false;
            string result = FieldCode.Evaluate(this);
            if (result == null) return false;
            SetResult(result);
            return true;
        }

        internal void SetResult(string text)
        {
            var r = new Range(Story, AnchorStart, AnchorEnd);
            // A table of contents is formatted by its 目录 n styles alone.
            Props run = PendingTocLevels != null ? new Props() : AnchorEnd > AnchorStart ? Story.Chars[AnchorStart].Run.Clone() : r.RunAt(AnchorStart);
            int at = AnchorStart, oldEnd = AnchorEnd;
            var spanning = Story.Bookmarks.Where(b => b.AnchorStart <= at && b.AnchorEnd >= oldEnd && b.AnchorEnd > b.AnchorStart).Select(b => new { b, b.AnchorStart, b.AnchorEnd }).ToList();
            Story.Delete(AnchorStart, AnchorEnd);
            if (!Story.Fields.Contains(this)) Story.Fields.Add(this);
            AnchorStart = at;
            AnchorEnd = at;
            int n = Story.Insert(at, text, run, this);
            AnchorStart = at;
            AnchorEnd = at + n;
            foreach (var k in spanning) { k.b.AnchorStart = k.AnchorStart; k.b.AnchorEnd = k.AnchorEnd - (oldEnd - at) + n; }
            FieldCode.StyleTocLines(this);
        }

        public void Unlink() { Story.Fields.Remove(this); Story.Changed(); }

        public void Delete() { int s = AnchorStart, e = AnchorEnd; Story.Fields.Remove(this); Story.Delete(s, e); }

        public void Select() { Result.Select(); }
    }

    /// <summary>Field.Result: writing its text replaces the result and keeps the field, as in Word.</summary>
    internal sealed class ResultRange : Range
    {
        private readonly Field _f;
        internal ResultRange(Field f) : base(f.Story, f.AnchorStart, f.AnchorEnd) { _f = f; }

        public override string Text
        {
            get { return base.Text; }
            set { _f.SetResult(value ?? string.Empty); S = _f.AnchorStart; E = _f.AnchorEnd; }
        }
    }

    /// <summary>Field.Code: the field's code text (kept outside the story, so offsets are the shown text).</summary>
    public partial class FieldCodeRange
    {
        private readonly Field _f;
        internal FieldCodeRange(Field f) { _f = f; }
        public string Text { get { return _f.CodeText; } set { _f.CodeText = value ?? string.Empty; _f.Story.Changed(); } }
        public int Start { get { return _f.AnchorStart; } }
        /// <summary>
        /// End gives the field's start, the same as Start, so the code spans no characters here,
        /// whereas in Word the field code occupies its own characters inside the field.
        /// </summary>
        public int End { get { return _f.AnchorStart; } }
        public override string ToString() { return _f.CodeText; }
    }

    public partial class Bookmarks : ComCollection<Bookmark>
    {
        private readonly Story _story;
        private readonly int _start;
        internal Bookmarks(Story story, int start, int end) : base(start == 0 && end >= story.Length ? story.Bookmarks.OrderBy(b => b.BookmarkName, StringComparer.Ordinal).ToList() : Within(story.Bookmarks, start, end)) { _story = story; _start = start; }

        public override Bookmark Item(object index)
        {
            if (index is string name)
            {
                // The predefined "\page" bookmark: the page holding the range's start (pages by the plain rule, Model.cs).
                if (string.Equals(name, "\\page", StringComparison.OrdinalIgnoreCase) && _story == _story.Doc.Main)
                {
                    Document doc = _story.Doc;
                    int page = doc.PageAt(_story, _start);
                    return new Bookmark(_story, name, doc.PageStart(page), page < doc.PageCount ? doc.PageStart(page + 1) : _story.Length);
                }
                // Of Word's predefined bookmarks only \page is recognized here, so names such as
                // \sel or \para find nothing and throw.
                Bookmark b = _story.Bookmarks.FirstOrDefault(x => string.Equals(x.BookmarkName, name, StringComparison.OrdinalIgnoreCase));
                if (b == null) throw Com.NoMember();
                return b;
            }
            return base.Item(index);
        }

        public bool Exists(string Name) { return _story.Bookmarks.Any(x => string.Equals(x.BookmarkName, Name, StringComparison.OrdinalIgnoreCase)); }

        public Bookmark Add(string Name, object Range = null)
        {
            if (!Regex.IsMatch(Name ?? string.Empty, @"^[\p{L}_][\p{L}\p{N}_]{0,39}$")) throw Com.Fail("书签名无效。");
            var r = Range as Range ?? _story.Doc.App.Selection;
            _story.Bookmarks.RemoveAll(x => string.Equals(x.BookmarkName, Name, StringComparison.OrdinalIgnoreCase));
            var b = new Bookmark(r.Story, Name, r.S, r.E);
            r.Story.Bookmarks.Add(b);
            r.Story.Changed();
            return b;
        }

        /// <summary>
        /// This is only stored: the collection holds every bookmark either way, whereas Word leaves
        /// hidden bookmarks out while ShowHidden is false.
        /// </summary>
        public object ShowHidden { get; set; } = false;
    }

    public partial class Bookmark : IAnchored
    {
        internal readonly Story Story;
        internal readonly string BookmarkName;
        public int AnchorStart { get; set; }
        public int AnchorEnd { get; set; }

        internal Bookmark(Story story, string name, int start, int end)
        {
            Story = story;
            BookmarkName = name;
            AnchorStart = start;
            AnchorEnd = end;
        }

        public string Name { get { return BookmarkName; } }
        public Range Range { get { return new Range(Story, AnchorStart, AnchorEnd); } }
        public int Start { get { return AnchorStart; } set { AnchorStart = value; } }
        public int End { get { return AnchorEnd; } set { AnchorEnd = value; } }
        public bool Empty { get { return AnchorStart == AnchorEnd; } }
        public void Delete() { Story.Bookmarks.Remove(this); Story.Changed(); }
        public void Select() { Range.Select(); }
    }

    public partial class ContentControls : ComCollection<ContentControl>
    {
        private readonly Story _story;
        internal ContentControls(Story story, int start, int end) : base(Within(story.Controls, start, end)) { _story = story; }

        public ContentControl Add(object Type = null, object Range = null)
        {
            var r = Range as Range ?? _story.Doc.App.Selection;
            var c = new ContentControl(r.Story, Com.I(Type, 0), r.S, r.E);
            r.Story.Controls.Add(c);
            if (c.ControlType == 6 && r.E == r.S) { }
            r.Story.Changed();
            return c;
        }
    }

    public partial class ContentControl : IAnchored
    {
        internal readonly Story Story;
        internal int ControlType;
        public int AnchorStart { get; set; }
        public int AnchorEnd { get; set; }
        private static int _ids = 100;
        private readonly string _id = (++_ids).ToString();

        internal ContentControl(Story story, int type, int start, int end)
        {
            Story = story;
            ControlType = type;
            AnchorStart = start;
            AnchorEnd = end;
        }

        public string ID { get { return _id; } }
        public Range Range { get { return new Range(Story, AnchorStart, AnchorEnd); } }
        public string Tag { get; set; } = string.Empty;
        public string Title { get; set; } = string.Empty;
        public string DateDisplayFormat { get; set; } = "yyyy/M/d";
        public object DateDisplayLocale { get; set; } = 2052;
        public object Type { get { return ControlType; } }
        public bool LockContents { get; set; }
        public bool LockContentControl { get; set; }
        public bool Temporary { get; set; }
        public bool ShowingPlaceholderText { get { return AnchorStart == AnchorEnd; } }
        public object Appearance { get; set; } = 0;
        public string PlaceholderTextValue { get; set; } = string.Empty;
        public Document Document { get { return Story.Doc; } }

        /// <summary>
        /// BuildingBlock and Range are ignored and only Text becomes the placeholder, whereas Word
        /// can take the placeholder from either of them.
        /// </summary>
        public void SetPlaceholderText(object BuildingBlock = null, object Range = null, object Text = null) { PlaceholderTextValue = Com.S(Text) ?? string.Empty; }

        public void Delete(object DeleteContents = null)
        {
            if (LockContentControl) throw Com.Fail("内容控件已锁定，不能删除。");
            int s = AnchorStart, e = AnchorEnd;
            Story.Controls.Remove(this);
            if (Com.B(DeleteContents)) Story.Delete(s, e);
            Story.Changed();
        }
    }

    /// <summary>Legacy form fields: the stand-in's documents hold none.</summary>
    public partial class FormFields : IEnumerable
    {
        public int Count { get { return 0; } }
        public IEnumerator GetEnumerator() { yield break; }
    }

    public partial class Hyperlinks : ComCollection<Hyperlink>
    {
        internal Hyperlinks(Story story, int start, int end) : base(Within(story.Links, start, end)) { }
    }

    public partial class Hyperlink : IAnchored
    {
        internal readonly Story Story;
        public int AnchorStart { get; set; }
        public int AnchorEnd { get; set; }
        internal Hyperlink(Story story, int start, int end, string address) { Story = story; AnchorStart = start; AnchorEnd = end; Address = address; }
        public string Address { get; set; }
        public string SubAddress { get; set; } = string.Empty;
        public Range Range { get { return new Range(Story, AnchorStart, AnchorEnd); } }
        /// <summary>
        /// Read-only here, whereas in Word TextToDisplay can also be set.
        /// </summary>
        public string TextToDisplay { get { return Range.Text; } }
        public void Delete() { Story.Links.Remove(this); Story.Changed(); }
    }

    /// <summary>List membership of a range's first paragraph.</summary>
    public partial class ListFormat
    {
        private readonly Range _r;
        internal ListFormat(Range r) { _r = r; }

        private Ch Mark { get { return _r.Story.TerminatorAt(_r.S); } }

        public string ListString { get { return _r.Doc.ListString(_r.Story, Mark); } }

        /// <summary>
        /// Only no list, bullet, simple numbering and outline numbering come out here, whereas Word
        /// can also report other list types, such as mixed or picture-bullet lists.
        /// </summary>
        public object ListType
        {
            get
            {
                ListTemplate t; int level;
                _r.Doc.ListOf(Mark, out t, out level);
                if (t == null) return 0;                      // wdListNoNumbering
                if (t.Levels[level].Style == 23) return 2;    // wdListBullet
                return t.Outline ? 4 : 3;                     // wdListOutlineNumbering / wdListSimpleNumbering
            }
        }

        public ListTemplate ListTemplate { get { ListTemplate t; int level; _r.Doc.ListOf(Mark, out t, out level); return t; } }
        public int ListLevelNumber
        {
            get { ListTemplate t; int level; _r.Doc.ListOf(Mark, out t, out level); return level; }
            set { foreach (Ch m in _r.Terminators()) m.Para["ListLevel"] = value; _r.Story.Changed(); }
        }

        public object ListValue
        {
            get
            {
                string s = ListString;
                var m = Regex.Match(s, @"(\d+)(?!.*\d)");
                return m.Success ? int.Parse(m.Groups[1].Value) : 0;
            }
        }

        /// <summary>
        /// ContinuePreviousList, ApplyTo and DefaultListBehavior are ignored, so the template and
        /// level are set on each paragraph in the range regardless of them.
        /// </summary>
        public void ApplyListTemplateWithLevel(ListTemplate ListTemplate, object ContinuePreviousList = null, object ApplyTo = null,
            object DefaultListBehavior = null, object ApplyLevel = null)
        {
            int level = Com.I(ApplyLevel, 1);
            foreach (Ch m in _r.Terminators())
            {
                m.Para["NoList"] = null;
                m.Para["ListTemplate"] = ListTemplate;
                m.Para["ListLevel"] = level;
            }
            _r.Story.Changed();
        }

        public void ApplyListTemplate(ListTemplate ListTemplate, object ContinuePreviousList = null, object ApplyTo = null, object DefaultListBehavior = null)
        {
            ApplyListTemplateWithLevel(ListTemplate, ContinuePreviousList, ApplyTo, DefaultListBehavior, 1);
        }

        /// <summary>
        /// NumberType is ignored, and list membership is removed from every paragraph in the range.
        /// </summary>
        public void RemoveNumbers(object NumberType = null)
        {
            foreach (Ch m in _r.Terminators())
            {
                m.Para["ListTemplate"] = null;
                m.Para["ListLevel"] = null;
                m.Para["NoList"] = 1;
            }
            _r.Story.Changed();
        }
    }

    /// <summary>Plain-text Find / Replace over a range, and the format-only search by paragraph style.</summary>
    public partial class Find
    {
        private readonly Range _r;
        internal Find(Range r) { _r = r; Replacement = new Replacement(); }

        public string Text { get; set; } = string.Empty;
        public Replacement Replacement { get; private set; }
        public bool Forward { get; set; } = true;
        public object Wrap { get; set; } = 0;
        public bool Format { get; set; }
        public bool MatchCase { get; set; }
        public bool MatchWholeWord { get; set; }
        public bool MatchWildcards { get; set; }
        public bool MatchSoundsLike { get; set; }
        public bool MatchAllWordForms { get; set; }
        public object Style { get; set; }
        public bool Found { get; private set; }

        public void ClearFormatting() { Style = null; Format = false; }

        public bool Execute(object FindText = null, object MatchCase = null, object MatchWholeWord = null, object MatchWildcards = null,
            object MatchSoundsLike = null, object MatchAllWordForms = null, object Forward = null, object Wrap = null, object Format = null,
            object ReplaceWith = null, object Replace = null, object MatchKashida = null, object MatchDiacritics = null,
            object MatchAlefHamza = null, object MatchControl = null)
        {
            // MatchWholeWord, MatchSoundsLike, MatchAllWordForms and Wrap are never read, whether
            // passed here or set as properties. Whole-word, sounds-like, word-form and wrap-around
            // searches therefore run as plain ones, whereas Word honours them.
            string text = Com.S(FindText, Text) ?? string.Empty;
            bool matchCase = Com.B(MatchCase, this.MatchCase);
            bool forward = Com.B(Forward, this.Forward);
            bool wildcards = Com.B(MatchWildcards, this.MatchWildcards);
            string with = Com.S(ReplaceWith, Replacement.Text);
            int replace = Com.I(Replace, 0);
            // Word supports wildcard searches, but this stub throws instead.
            if (wildcards) throw Com.Fail("通配符查找不受支持。");
            Story story = _r.Story;
            int s = _r.S, e = _r.E;
            if (s == e) { s = forward ? s : 0; e = forward ? story.Length : e; }
            string styleName = Style == null ? null : (Style is Style st ? st.LocalName : _r.Doc.StyleList.Resolve(Style).LocalName);
            bool any = false;
            int from = forward ? s : e;
            while (true)
            {
                int hitS, hitE;
                if (!Next(story, s, e, text, matchCase, forward, styleName, ref from, out hitS, out hitE)) break;
                any = true;
                if (replace == 0)
                {
                    _r.S = hitS; _r.E = hitE;
                    _r.Moved();
                    break;
                }
                var hit = new Range(story, hitS, hitE);
                hit.Replace(with ?? string.Empty);
                int delta = hit.E - hitE;
                e += delta;
                from = forward ? hit.E : hitS;
                if (replace == 1) { _r.S = hit.S; _r.E = hit.E; _r.Moved(); break; }
            }
            Found = any;
            return any;
        }

        private bool Next(Story story, int s, int e, string text, bool matchCase, bool forward, string styleName, ref int from, out int hitS, out int hitE)
        {
            hitS = hitE = -1;
            if (text.Length == 0)
            {
                if (styleName == null) return false;
                var ends = story.ParagraphEnds;
                var order = forward ? ends.AsEnumerable() : ends.AsEnumerable().Reverse();
                foreach (int end in order)
                {
                    int ps = story.ParagraphStartAt(end);
                    if (ps < s || end + 1 > Math.Max(e, s)) { if (!(ps < e && end >= s)) continue; }
                    if (forward ? ps < from : end + 1 > from) continue;
                    if (_r.Doc.ParagraphStyle(story.Chars[end]).LocalName != styleName) continue;
                    hitS = Math.Max(ps, s); hitE = Math.Min(end + 1, e);
                    from = forward ? hitE : hitS - 1;
                    return true;
                }
                return false;
            }
            string hay = story.Text(0, story.Length);
            var cmp = matchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            // Text positions match offsets except where a cell mark shows as two characters.
            var map = new List<int>();
            for (int i = 0; i < story.Length; i++) { map.Add(i); if (story.Chars[i].C == '\a') map.Add(i); }
            while (true)
            {
                int idx;
                if (forward)
                {
                    int tFrom = map.IndexOf(Math.Max(from, s));
                    if (tFrom < 0) return false;
                    idx = hay.IndexOf(text, tFrom, cmp);
                }
                else
                {
                    int tTo = map.IndexOf(Math.Min(from, e) - 1 < 0 ? 0 : Math.Min(from, e) - 1);
                    if (tTo < 0 || from <= s) return false;
                    idx = hay.LastIndexOf(text, tTo, cmp);
                }
                if (idx < 0) return false;
                int os = map[idx];
                int oe = map[Math.Min(map.Count - 1, idx + text.Length - 1)] + 1;
                if (os < s || oe > e) return false;
                if (styleName != null && _r.Doc.ParagraphStyle(story.TerminatorAt(os)).LocalName != styleName)
                {
                    from = forward ? oe : os;
                    continue;
                }
                hitS = os; hitE = oe;
                return true;
            }
        }
    }

    public partial class Replacement
    {
        public string Text { get; set; } = string.Empty;
        /// <summary>
        /// The body is empty and Execute never reads Replacement.Style, so a replacement carries no
        /// formatting, whereas Word can apply the replacement's style.
        /// </summary>
        public void ClearFormatting() { }
        public object Style { get; set; }
    }
}
