// Stand-in for Word's object model (Microsoft.Office.Interop.Word): Range, the span [Start, End) of a story.
// Not Word itself.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Microsoft.Office.Interop.Word
{
    public partial class Range : IAnchored
    {
        internal Story Story;
        internal int S;
        internal int E;

        internal Range(Story story, int start, int end)
        {
            Story = story;
            S = Math.Max(0, Math.Min(start, story.Length));
            E = Math.Max(S, Math.Min(end, story.Length));
            story.Track(this);
        }

        int IAnchored.AnchorStart { get { return S; } set { S = value; } }
        int IAnchored.AnchorEnd { get { return E; } set { E = value; } }

        internal Document Doc { get { return Story.Doc; } }

        public Document Document { get { return Story.Doc; } }
        public Application Application { get { return Story.Doc.App; } }
        public object Parent { get { return Story.Doc; } }
        public int StoryType { get { return (int)Story.Kind; } }
        public int StoryLength { get { return Story.Length; } }

        public virtual int Start
        {
            get { return S; }
            set { S = Math.Max(0, Math.Min(Com.I(value), Story.Length)); if (E < S) E = S; Moved(); }
        }

        public virtual int End
        {
            get { return E; }
            set { E = Math.Max(0, Math.Min(Com.I(value), Story.Length)); if (S > E) S = E; Moved(); }
        }

        internal virtual void Moved() { }

        public virtual string Text
        {
            get { return Story.Text(S, E); }
            set { Replace(value ?? string.Empty); }
        }

        internal Props RunAt(int pos)
        {
            if (Story.Length == 0) return new Props();
            int i = pos > 0 && pos - 1 < Story.Length && !Story.Chars[pos - 1].EndsParagraph ? pos - 1 : Math.Min(pos, Story.Length - 1);
            Props p = Story.Chars[i].Run.Clone();
            return p;
        }

        internal void Replace(string text)
        {
            Props run = S < E && S < Story.Length ? Story.Chars[S].Run.Clone() : RunAt(S);
            Story.Delete(S, E);
            E = S;
            Story.Insert(S, text, run, this);
            Moved();
        }

        public Range Duplicate { get { return new Range(Story, S, E); } }

        public virtual Range FormattedText
        {
            get { return new Range(Story, S, E); }
            set
            {
                List<Ch> chars = value.Story.CopyChars(value.S, value.E);
                var fields = value.Story.Fields.Where(f => f.AnchorStart >= value.S && f.AnchorEnd <= value.E).ToList();
                Story.Delete(S, E);
                E = S;
                int at = S;
                Story.InsertChars(at, chars, this);
                foreach (Field f in fields)
                    Story.Fields.Add(new Field(Story, f.AnchorStart - value.S + at, f.AnchorEnd - value.S + at, f.CodeText));
            }
        }

        /// <summary>
        /// The Font setter ignores its value in this stub, whereas assigning Range.Font in Word
        /// applies that font's formatting to the range.
        /// </summary>
        public Font Font { get { return new Font(new RangeFontHost(this)); } set { } }
        public ParagraphFormat ParagraphFormat
        {
            get { return new ParagraphFormat(new RangeParaHost(this)); }
            set
            {
                // Assigning a paragraph's format copies its direct paragraph formatting (style included).
                var from = value == null ? null : value.Host as RangeParaHost;
                if (from == null) return;
                Props source = from.Range.Terminators().First().Para;
                foreach (Ch t in Terminators()) t.Para = source == null ? new Props() : source.Clone();
                Story.Changed();
            }
        }

        public object Bold { get { return Font.Bold; } set { Font.Bold = value; } }
        public object Italic { get { return Font.Italic; } set { Font.Italic = value; } }
        public object HighlightColorIndex { get { return Font.Host.Get("HighlightColorIndex"); } set { Font.Host.Set("HighlightColorIndex", Com.I(value)); } }

        /// <summary>The paragraph style of the first paragraph (or the character style spanning the whole range).</summary>
        public object Style
        {
            get
            {
                string cs = null;
                bool same = true;
                for (int i = S; i < E; i++)
                {
                    string s = Com.S(Story.Chars[i].Run["CharStyle"]);
                    if (i == S) cs = s; else if (s != cs) { same = false; break; }
                }
                if (same && cs != null && E > S) return Doc.StyleList.Find(cs);
                return Doc.ParagraphStyle(Story.TerminatorAt(S));
            }
            set
            {
                Style style = Doc.StyleList.Resolve(value);
                if (style.StyleType == 2)
                {
                    for (int i = S; i < E; i++) Story.Chars[i].Run["CharStyle"] = style.LocalName;
                }
                else
                {
                    var ends = Story.ParagraphEnds;
                    for (int n = Story.ParagraphIndexAt(S); n <= Story.ParagraphIndexAt(Math.Max(S, E - 1)); n++)
                    {
                        Ch t = Story.Chars[ends[n - 1]];
                        t.Para.Values.Clear();
                        t.Para["Style"] = style.LocalName;
                        // As in Word, direct character formatting that covers more than half of the paragraph goes.
                        var chars = Story.Chars.GetRange(n == 1 ? 0 : ends[n - 2] + 1, ends[n - 1] - (n == 1 ? 0 : ends[n - 2] + 1) + 1);
                        foreach (string key in chars.SelectMany(c => c.Run.Values.Keys).Distinct().Where(k => k != "CharStyle").ToList())
                            if (chars.Count(c => c.Run[key] != null) * 2 > chars.Count) foreach (Ch c in chars) c.Run[key] = null;
                    }
                }
                Story.Changed();
            }
        }

        internal IEnumerable<Ch> Terminators()
        {
            int first = Story.ParagraphIndexAt(S);
            int last = Story.ParagraphIndexAt(Math.Max(S, E - 1));
            var ends = Story.ParagraphEnds;
            for (int n = first; n <= last; n++) yield return Story.Chars[ends[n - 1]];
        }

        // ---------------------------------------------------------------- collections

        public Paragraphs Paragraphs { get { return new Paragraphs(Story, S, E); } }
        public Characters Characters { get { return new Characters(this); } }
        public Fields Fields { get { return new Fields(Story, S, E); } }
        public Bookmarks Bookmarks { get { return new Bookmarks(Story, S, E); } }
        public ContentControls ContentControls { get { return new ContentControls(Story, S, E); } }
        public Hyperlinks Hyperlinks { get { return new Hyperlinks(Story, S, E); } }
        public Tables Tables { get { return new Tables(Story, S, E); } }
        public InlineShapes InlineShapes { get { return new InlineShapes(Story, S, E); } }
        public OMaths OMaths { get { return new OMaths(Story, S, E); } }
        public ShapeRange ShapeRange { get { return new ShapeRange(Story.Shapes.Where(sh => sh.At != null && sh.At.S >= Story.ParagraphStartAt(S) && sh.At.S < Math.Max(E, S + 1)).ToList()); } }
        public Sections Sections { get { return new Sections(Doc, Doc.SectionIndexAt(Story, S), Doc.SectionIndexAt(Story, Math.Max(S, E - 1))); } }
        public ListFormat ListFormat { get { return new ListFormat(this); } }
        public PageSetup PageSetup { get { return new Section(Doc, Doc.SectionIndexAt(Story, S)).PageSetup; } }
        public Find Find { get { return new Find(this); } }

        public Cells Cells
        {
            get
            {
                var list = new List<Cell>();
                foreach (Ch mark in CellMarksIn()) list.Add(new Cell(mark));
                if (list.Count == 0) throw Com.Fail("此对象不在表格中。");
                return new Cells(list);
            }
        }

        public Rows Rows
        {
            get
            {
                var marks = CellMarksIn().ToList();
                if (marks.Count == 0) throw Com.Fail("此对象不在表格中。");
                TableData t = marks[0].Cell.Table;
                var rows = t.Rows.Where(r => r.Any(m => marks.Contains(m))).ToList();
                return new Rows(t, rows);
            }
        }

        public Columns Columns
        {
            get
            {
                var marks = CellMarksIn().ToList();
                if (marks.Count == 0) throw Com.Fail("此对象不在表格中。");
                // Columns here always covers every column of the first table the range touches,
                // whereas Word's Range.Columns holds only the columns the range spans.
                return new Columns(marks[0].Cell.Table);
            }
        }

        /// <summary>Cell end marks of the cells the range touches, in document order.</summary>
        internal IEnumerable<Ch> CellMarksIn()
        {
            int end = Math.Max(E, S + 1);
            foreach (TableData t in Story.Tables.OrderBy(x => x.AnchorStart))
            {
                if (t.AnchorEnd <= S || t.AnchorStart >= end) continue;
                int cellStart = t.AnchorStart;
                foreach (Ch m in t.Rows.SelectMany(r => r))
                {
                    int at = Story.Chars.IndexOf(m);
                    if (at >= S && cellStart < end) yield return m;
                    cellStart = at + 1;
                }
            }
        }

        // ---------------------------------------------------------------- editing

        public void InsertBefore(string Text)
        {
            int at = S, end = E;
            var owners = Story.Controls.Where(c => c.AnchorStart == at && c.AnchorEnd == end && at < end).ToList();
            int n = Story.Insert(S, Text, RunAt(S), this);
            foreach (ContentControl c in owners) c.AnchorStart = at;   // a control's own range grows, as in Word
            Moved();
        }

        public void InsertAfter(string Text)
        {
            int at = Math.Min(E, Story.Length - 1), start = S;
            var owners = Story.Controls.Where(c => c.AnchorStart == start && c.AnchorEnd == at && start < at).ToList();
            int n = Story.Insert(at, Text, RunAt(at), this);
            foreach (ContentControl c in owners) c.AnchorEnd = at + n;
            Moved();
        }

        public void InsertParagraphAfter() { InsertAfter("\r"); }
        public void InsertParagraphBefore() { InsertBefore("\r"); }
        public void InsertParagraph() { Replace("\r"); }

        public void InsertBreak(object Type = null)
        {
            int type = Com.I(Type, 7);
            Story.Delete(S, E);
            int at = S;
            // A column break (8) is stored as the same "\f" as a page break here, while Word
            // inserts its own column-break character. Any type code not matched below becomes a
            // next-page section break.
            if (type == 6 || type == 11) Story.Insert(at, "\v", RunAt(at), null);
            else if (type == 7 || type == 8) Story.Insert(at, "\f", RunAt(at), null);
            // Section breaks: 2 next page, 3 continuous, 4 even page, 5 odd page.
            else Doc.InsertSectionBreak(Story, at, type == 3 ? 0 : type == 4 ? 3 : type == 5 ? 4 : 2);
            S = E = at + 1;
            Moved();
        }

        /// <summary>
        /// Unit is ignored here, so a collapsed range always deletes Count characters, whereas Word
        /// deletes Count of the given unit, such as words.
        /// </summary>
        public object Delete(object Unit = null, object Count = null)
        {
            if (S == E)
            {
                int n = Com.I(Count, 1);
                int from = n > 0 ? S : Math.Max(0, S + n);
                int to = n > 0 ? Math.Min(Story.Length, S + n) : S;
                int d = Story.Delete(from, to);
                Moved();
                return d;
            }
            // Deleting whole paragraphs up to the final mark removes the mark before them; the final mark takes its formatting.
            if (E >= Story.Length && S > 0 && Story.Chars[S - 1].C == '\r' && Story.Chars[S - 1].Cell == null)
            {
                Ch final = Story.Chars[Story.Length - 1], before = Story.Chars[S - 1];
                final.Para = before.Para == null ? new Props() : before.Para.Clone();
                final.Run = before.Run.Clone();
                S--;
            }
            // As in Word, a table that the range holds with more around it goes with it.
            foreach (TableData t in Story.Tables.Where(t => S <= t.AnchorStart && t.AnchorEnd <= E && E - S > t.AnchorEnd - t.AnchorStart).ToList())
            {
                Story.Tables.Remove(t);
                Story.Delete(t.AnchorStart, t.AnchorEnd, true);
            }
            int removed = Story.Delete(S, E);
            Moved();
            return removed;
        }

        /// <summary>
        /// Cut only deletes in this stub and leaves App.Clipboard as it was, unlike Word, whose Cut
        /// also puts the text on the clipboard.
        /// </summary>
        public void Cut() { Delete(); }

        /// <summary>Removes direct character and paragraph formatting (styles stay).</summary>
        public void ClearFormatting()
        {
            new RangeFontHost(this).Reset();
            new RangeParaHost(this).Reset();
        }

        public void Copy() { Doc.App.Clipboard = Story.CopyChars(S, E); }

        public void Paste()
        {
            var clip = Doc.App.Clipboard;
            if (clip == null) return;
            Story.Delete(S, E);
            E = S;
            Story.InsertChars(S, clip, this);
            S = E;
            Moved();
        }

        // ---------------------------------------------------------------- moving

        public virtual void Collapse(object Direction = null)
        {
            int dir = Com.I(Direction, 1);
            if (dir == 0)
            {
                // Collapsing past the final paragraph mark stops before it.
                if (E == Story.Length && E > S) E = Math.Max(S, Story.Length - 1);
                S = E;
            }
            else E = S;
            Moved();
        }

        public void SetRange(object Start, object End)
        {
            int s = Math.Max(0, Math.Min(Com.I(Start), Story.Length));
            int e = Math.Max(0, Math.Min(Com.I(End), Story.Length));
            if (e < s) { int t = s; s = e; e = t; }
            S = s; E = e;
            Moved();
        }

        public int Move(object Unit = null, object Count = null)
        {
            int n = Com.I(Count, 1);
            Collapse(n > 0 ? 0 : 1);
            int p = S;
            int moved = Step(ref p, Com.I(Unit, 1), n);
            S = E = p;
            Moved();
            return moved;
        }

        public int MoveStart(object Unit = null, object Count = null)
        {
            int p = S;
            int moved = Step(ref p, Com.I(Unit, 1), Com.I(Count, 1));
            S = p;
            if (E < S) E = S;
            Moved();
            return moved;
        }

        public int MoveEnd(object Unit = null, object Count = null)
        {
            int p = E;
            int moved = Step(ref p, Com.I(Unit, 1), Com.I(Count, 1));
            // When the end would land before the start, this stub leaves the range unchanged and
            // returns 0, whereas Word collapses the range at the new position.
            if (p < S) { return 0; }
            E = p;
            Moved();
            return moved;
        }

        /// <summary>
        /// Count is ignored, so the search only runs forward from End. When no character of Cset is
        /// found, the range still collapses at the story end and returns that distance, whereas
        /// Word leaves the range unchanged and returns 0.
        /// </summary>
        public int MoveUntil(object Cset, object Count = null)
        {
            string set = Com.S(Cset) ?? string.Empty;
            int p = E;
            int start = p;
            while (p < Story.Length && set.IndexOf(Story.Chars[p].C) < 0) p++;
            S = E = p;
            Moved();
            return p - start;
        }

        public int Expand(object Unit = null)
        {
            int unit = Com.I(Unit, 2);
            int s0 = S, e0 = E;
            // Line (5) expands to whole paragraphs here rather than to a single line as in Word,
            // and sentence falls through to the word case below.
            if (unit == 4 || unit == 5)
            {
                S = Story.ParagraphStartAt(S);
                int last = Story.ParagraphIndexAt(Math.Max(S, E - 1));
                E = Story.ParagraphEnds[last - 1] + 1;
            }
            else if (unit == 6) { S = 0; E = Story.Length; }
            else if (unit == 12)
            {
                Ch mark = CellMarksIn().FirstOrDefault();
                if (mark != null) { var c = new Cell(mark); S = c.Range.S; E = c.Range.E; }
            }
            else if (unit == 15 || unit == 10)
            {
                Ch mark = CellMarksIn().FirstOrDefault();
                if (mark != null)
                {
                    var t = new Table(mark.Cell.Table);
                    Range r = unit == 15 ? t.Range : new Row(mark.Cell.Table, mark.Cell.Table.Rows.First(rw => rw.Contains(mark))).Range;
                    S = r.S; E = r.E;
                }
            }
            else
            {
                while (S > 0 && IsWordChar(Story.Chars[S - 1].C)) S--;
                while (E < Story.Length && IsWordChar(Story.Chars[E].C)) E++;
                if (E == S && E < Story.Length) E++;
            }
            Moved();
            return (S != s0 || E != e0) ? 1 : 0;
        }

        private static bool IsWordChar(char c) { return char.IsLetterOrDigit(c) && c < 0x2E80; }

        /// <summary>Move position p by count units; returns the units moved (signed).</summary>
        private int Step(ref int p, int unit, int count)
        {
            int moved = 0;
            int dir = Math.Sign(count);
            for (int k = 0; k < Math.Abs(count); k++)
            {
                int before = p;
                switch (unit)
                {
                    case 1: // character
                        p = Math.Max(0, Math.Min(Story.Length, p + dir));
                        break;
                    // A line step moves by a whole paragraph in this stub, unlike Word, and
                    // sentence units (3) take the word branch below.
                    case 4: case 5: // paragraph, line
                        if (dir > 0)
                        {
                            int n = Story.ParagraphIndexAt(Math.Min(p, Story.Length - 1));
                            p = p >= Story.Length ? p : Story.ParagraphEnds[n - 1] + 1;
                        }
                        else
                        {
                            int ps = Story.ParagraphStartAt(p);
                            p = ps < p ? ps : (p == 0 ? 0 : Story.ParagraphStartAt(p - 1));
                        }
                        break;
                    case 6: // story
                        p = dir > 0 ? Story.Length : 0;
                        break;
                    case 12: // cell
                        {
                            Ch here = Story.CellMarkAt(Math.Min(p, Story.Length - 1));
                            if (here == null) break;
                            var row = here.Cell.Table.Rows.SelectMany(r => r).ToList();
                            int idx = row.IndexOf(here) + dir;
                            if (idx < 0 || idx >= row.Count) break;
                            p = new Cell(row[idx]).Range.S;
                        }
                        break;
                    default: // word, sentence: next run boundary
                        if (dir > 0) { p++; while (p < Story.Length && IsWordChar(Story.Chars[p - 1].C) && IsWordChar(Story.Chars[p].C)) p++; }
                        else { p--; while (p > 0 && IsWordChar(Story.Chars[p - 1].C) && IsWordChar(Story.Chars[p].C)) p--; }
                        p = Math.Max(0, Math.Min(Story.Length, p));
                        break;
                }
                if (p == before) break;
                moved += dir;
            }
            return moved;
        }

        public virtual void Select()
        {
            Doc.App.SelectRange(this);
        }

        // ---------------------------------------------------------------- layout answers

        public object Information(object Type)
        {
            int type = Com.I(Type);
            int at = Math.Max(S, E - 1);
            switch (type)
            {
                case 1: return Doc.DisplayedPageAt(Story, at);
                case 2: return Doc.SectionIndexAt(Story, at);
                case 3: return Doc.PageAt(Story, at);
                case 4: return Doc.PageCount;
                case 5: return Doc.HorizontalPosition(Story, S);
                case 6: return Doc.VerticalPosition(Story, S);
                case 10: return Doc.LineOnPage(Story, S);
                case 12: return Story.TableAt(S) != null;
                case 13: case 14:
                    {
                        Ch m = Story.CellMarkAt(type == 13 ? S : at);
                        return m.Cell == null ? -1 : m.Cell.Table.Rows.FindIndex(r => r.Contains(m)) + 1;
                    }
                case 16: case 17:
                    {
                        Ch m = Story.CellMarkAt(type == 16 ? S : at);
                        return m.Cell == null ? -1 : m.Cell.Table.Rows.First(r => r.Contains(m)).IndexOf(m) + 1;
                    }
                case 15: { Ch m = Story.CellMarkAt(S); return m.Cell == null ? -1 : m.Cell.Table.Rows.Count; }
                case 18: { Ch m = Story.CellMarkAt(S); return m.Cell == null ? -1 : m.Cell.Table.Rows.Max(r => r.Count); }
                case 28: return Story.Kind == StoryKind.Header || Story.Kind == StoryKind.Footer;
                // Information types not handled above give 0 in this stub, whereas Word returns
                // the real answer for each of them.
                default: return 0;
            }
        }

        public int ComputeStatistics(object Statistic)
        {
            int kind = Com.I(Statistic);
            string text = Text;
            switch (kind)
            {
                case 2: return Doc.PageAt(Story, Math.Max(S, E - 1)) - Doc.PageAt(Story, S) + 1;
                case 4: return Paragraphs.Count;
                case 3: return text.Count(c => !char.IsWhiteSpace(c) && c >= ' ');
                case 5: return text.Count(c => c >= ' ');
                case 6: return text.Count(c => c > 0x2E80);
                // The line statistic (1) returns the paragraph count in this stub, whereas Word
                // counts the lines of laid-out text.
                case 1: return Paragraphs.Count;
                default: return text.Split(new[] { ' ', '\r', '\t', '\f', '\v' }, StringSplitOptions.RemoveEmptyEntries).Length + text.Count(c => c > 0x2E80);
            }
        }

        public Range GoTo(object What = null, object Which = null, object Count = null, object Name = null)
        {
            int what = Com.I(What, 1);
            int which = Com.I(Which, 1);
            int count = Com.I(Count, 1);
            switch (what)
            {
                case 1: // page
                    {
                        int current = Doc.PageAt(Story, S);
                        int target = which == 2 ? current + count : which == 3 ? current - count : which == -1 ? Doc.PageCount : count;
                        target = Math.Max(1, Math.Min(Doc.PageCount, target));
                        int pos = Doc.PageStart(target);
                        return new Range(Doc.Main, pos, pos);
                    }
                case 0: // section
                    {
                        var secs = Doc.SectionSpans();
                        int target = Math.Max(1, Math.Min(secs.Count, which == 2 ? Doc.SectionIndexAt(Story, S) + count : count));
                        return new Range(Doc.Main, secs[target - 1][0], secs[target - 1][0]);
                    }
                case -1: // bookmark
                    {
                        Bookmark b = Doc.Main.Bookmarks.FirstOrDefault(x => x.BookmarkName == Com.S(Name));
                        if (b == null) throw Com.NoMember();
                        return b.Range;
                    }
                case 2: // table
                    {
                        var tables = new Tables(Doc.Main, 0, Doc.Main.Length);
                        return tables.Item(Math.Max(1, Math.Min(tables.Count, count))).Range;
                    }
                // Other GoTo targets, such as lines and fields, return the collapsed start of this
                // range, whereas Word moves to the requested item.
                default:
                    return new Range(Story, S, S);
            }
        }

        // ---------------------------------------------------------------- package XML

        public string WordOpenXML { get { return FlatOpc.RangeXml(this); } }

        /// <summary>
        /// Transform is ignored here, whereas Word applies the given XSL transformation to the XML
        /// before inserting it.
        /// </summary>
        public void InsertXML(string XML, object Transform = null)
        {
            FlatOpc.InsertInto(this, XML);
        }

        public override string ToString() { return Text; }
    }

    /// <summary>Character formatting of a range: uniform values, or wdUndefined / "" when mixed.</summary>
    internal sealed class RangeFontHost : FormatHost
    {
        private readonly Range _r;
        public RangeFontHost(Range r) { _r = r; }

        private IEnumerable<int> Positions()
        {
            if (_r.E > _r.S)
            {
                bool any = false;
                for (int i = _r.S; i < _r.E && i < _r.Story.Length; i++)
                {
                    if (_r.Story.Chars[i].EndsParagraph && _r.E - _r.S > 1 && i == _r.E - 1) continue;
                    any = true;
                    yield return i;
                }
                if (any) yield break;
            }
            int p = _r.S > 0 && _r.S <= _r.Story.Length && !_r.Story.Chars[_r.S - 1].EndsParagraph ? _r.S - 1 : Math.Min(_r.S, _r.Story.Length - 1);
            yield return p;
        }

        public override object Get(string key)
        {
            object first = null;
            bool set = false;
            foreach (int i in Positions())
            {
                object v = _r.Doc.RunValue(_r.Story, i, key);
                if (!set) { first = v; set = true; }
                else if (!Equals(v, first)) return key.StartsWith("Name", StringComparison.Ordinal) ? (object)string.Empty : Com.Undefined;
            }
            return first;
        }

        public override void Set(string key, object value)
        {
            int end = Math.Max(_r.E, _r.S);
            for (int i = _r.S; i < end && i < _r.Story.Length; i++) _r.Story.Chars[i].Run[key] = value;
            _r.Story.Changed();
        }

        public override void Reset()
        {
            for (int i = _r.S; i < _r.E && i < _r.Story.Length; i++)
            {
                object cs = _r.Story.Chars[i].Run["CharStyle"];
                _r.Story.Chars[i].Run = new Props();
                if (cs != null) _r.Story.Chars[i].Run["CharStyle"] = cs;
            }
            _r.Story.Changed();
        }
    }

    /// <summary>Paragraph formatting of every paragraph a range touches.</summary>
    internal sealed class RangeParaHost : FormatHost
    {
        private readonly Range _r;
        public RangeParaHost(Range r) { _r = r; }
        internal Range Range { get { return _r; } }

        public override object Get(string key)
        {
            object first = null;
            bool set = false;
            foreach (Ch t in _r.Terminators())
            {
                object v = _r.Doc.ParaValue(t, key);
                if (!set) { first = v; set = true; }
                else if (!Equals(v, first)) return Com.Undefined;
            }
            return first;
        }

        public override void Set(string key, object value)
        {
            foreach (Ch t in _r.Terminators()) t.Para[key] = value;
            _r.Story.Changed();
        }

        public override void Reset()
        {
            foreach (Ch t in _r.Terminators())
            {
                object style = t.Para["Style"];
                object lt = t.Para["ListTemplate"], lv = t.Para["ListLevel"];
                t.Para.Values.Clear();
                if (style != null) t.Para["Style"] = style;
                if (lt != null) { t.Para["ListTemplate"] = lt; t.Para["ListLevel"] = lv; }
            }
            _r.Story.Changed();
        }

        public override float FontSize { get { return Com.F(_r.Doc.RunValue(_r.Story, _r.S, "Size"), 10.5f); } }
    }
}
