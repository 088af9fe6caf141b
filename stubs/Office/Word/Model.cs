// Stand-in for Word's object model (Microsoft.Office.Interop.Word): the in-memory document model behind it.
// Not Word itself. A story is a list of characters; paragraph marks ('\r'), cell end marks ('\a', shown as
// "\r\a") and section breaks ('\f' carrying a Sect) end paragraphs. Ranges, bookmarks, fields and content
// controls are [Start, End) offsets kept right across edits.
// Pages follow a plain rule (there is no layout engine): a page starts at the story start, after every manual
// page break, after every section break that is not continuous, and at every paragraph whose resolved
// PageBreakBefore is on. Lines do not wrap; across a line each character is as wide as its font size (half
// for characters below U+2E80) and a tab moves to the next tab stop.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Microsoft.Office.Interop.Word
{
    internal static class Com
    {
        public const int Undefined = 9999999;

        public static int I(object o, int fallback = 0)
        {
            if (o == null || o == Type.Missing || o is System.Reflection.Missing) return fallback;
            if (o is bool b) return b ? -1 : 0;
            return Convert.ToInt32(o, CultureInfo.InvariantCulture);
        }

        public static float F(object o, float fallback = 0f)
        {
            if (o == null || o is System.Reflection.Missing) return fallback;
            return Convert.ToSingle(o, CultureInfo.InvariantCulture);
        }

        public static bool B(object o, bool fallback = false)
        {
            if (o == null || o is System.Reflection.Missing) return fallback;
            if (o is bool b) return b;
            return Convert.ToInt32(o, CultureInfo.InvariantCulture) != 0;
        }

        public static string S(object o, string fallback = null)
        {
            if (o == null || o is System.Reflection.Missing) return fallback;
            return Convert.ToString(o, CultureInfo.InvariantCulture);
        }

        public static bool Given(object o) { return o != null && !(o is System.Reflection.Missing); }

        public static COMException NoMember() { return new COMException("集合所要求的成员不存在。", unchecked((int)0x800A16DE)); }

        public static COMException Fail(string message) { return new COMException(message, unchecked((int)0x800A1066)); }
    }

    /// <summary>A bag of formatting values (direct formatting or a style's definition).</summary>
    internal sealed class Props
    {
        public readonly Dictionary<string, object> Values = new Dictionary<string, object>(StringComparer.Ordinal);

        public Props Clone()
        {
            var p = new Props();
            foreach (var kv in Values) p.Values[kv.Key] = kv.Value is Props inner ? inner.Clone() : kv.Value;
            return p;
        }

        public bool TryGet(string key, out object value) { return Values.TryGetValue(key, out value); }

        public object this[string key]
        {
            get { object v; return Values.TryGetValue(key, out v) ? v : null; }
            set { if (value == null) Values.Remove(key); else Values[key] = value; }
        }

        public bool SameAs(Props other)
        {
            if (other == null) return Values.Count == 0;
            if (other.Values.Count != Values.Count) return false;
            foreach (var kv in Values)
            {
                object v;
                if (!other.Values.TryGetValue(kv.Key, out v) || !Equals(v, kv.Value)) return false;
            }
            return true;
        }
    }

    /// <summary>One character of a story.</summary>
    internal sealed class Ch
    {
        public char C;
        public Props Run = new Props();      // direct character formatting
        public Props Para;                    // paragraph formatting, on paragraph terminators only
        public Sect Section;                  // on section breaks only
        public CellMark Cell;                 // on cell end marks only
        public InlineShape Inline;            // on '\x01' inline pictures / objects
        public OMath Math;                    // characters of an equation

        public bool EndsParagraph { get { return C == '\r' || C == '\a' || Section != null; } }

        public string Shown { get { return C == '\a' ? "\r\a" : C.ToString(); } }
    }

    /// <summary>The cell end mark of one table cell.</summary>
    internal sealed class CellMark
    {
        public TableData Table;
        public Props CellProps = new Props();  // shading, vertical alignment, borders, width, merge
    }

    internal sealed class TableData : IAnchored
    {
        public int AnchorStart { get; set; }  // start of the first cell
        public int AnchorEnd { get; set; }    // just after the last cell end mark
        public readonly List<List<Ch>> Rows = new List<List<Ch>>();  // cell end marks by row
        public Props TableProps = new Props();
        public Props Borders = new Props();
        public string StyleName;
        public Story Story;
        public Table Wrapper;
    }

    /// <summary>Section settings: page setup and the headers / footers of one section.</summary>
    internal sealed class Sect
    {
        public Props Setup = new Props();
        public int StartType = 2;             // wdSectionNewPage
        public readonly Story[] Headers = new Story[4];  // index: WdHeaderFooterIndex 1..3
        public readonly Story[] Footers = new Story[4];
        public readonly bool[] HeaderLinked = { true, true, true, true };
        public readonly bool[] FooterLinked = { true, true, true, true };
        public bool DifferentFirst;
        public bool OddEven;
        public int PageStart = -1;            // restart numbering at (−1 = continue)
        public int PageNumberStyle;           // 0 arabic, 1 upper roman, 2 lower roman

        public Sect CloneSettings(Document doc)
        {
            var s = new Sect { Setup = Setup.Clone(), StartType = StartType, DifferentFirst = DifferentFirst, OddEven = OddEven };
            for (int i = 1; i <= 3; i++) { s.HeaderLinked[i] = true; s.FooterLinked[i] = true; }
            return s;
        }
    }

    /// <summary>Something that covers [Start, End) of a story and is kept right across edits.</summary>
    internal interface IAnchored
    {
        int AnchorStart { get; set; }
        int AnchorEnd { get; set; }
    }

    internal enum StoryKind { Main = 1, Footnotes = 2, Header = 7, Footer = 9, TextFrame = 5 }

    internal sealed class Story
    {
        public readonly Document Doc;
        public readonly StoryKind Kind;
        public readonly List<Ch> Chars = new List<Ch>();
        public readonly List<WeakReference> Ranges = new List<WeakReference>();
        public readonly List<Field> Fields = new List<Field>();
        public readonly List<Bookmark> Bookmarks = new List<Bookmark>();
        public readonly List<ContentControl> Controls = new List<ContentControl>();
        public readonly List<Hyperlink> Links = new List<Hyperlink>();
        public readonly List<Shape> Shapes = new List<Shape>();
        public readonly List<TableData> Tables = new List<TableData>();
        public Sect Section;                  // for header / footer stories: the section they belong to
        public int Version;
        private int _cacheVersion = -1;
        private List<int> _ends;

        public Story(Document doc, StoryKind kind)
        {
            Doc = doc;
            Kind = kind;
            Chars.Add(new Ch { C = '\r', Para = new Props() });
        }

        public int Length { get { return Chars.Count; } }

        /// <summary>Offsets of every paragraph terminator, in order.</summary>
        public List<int> ParagraphEnds
        {
            get
            {
                if (_cacheVersion != Version || _ends == null)
                {
                    _ends = new List<int>();
                    for (int i = 0; i < Chars.Count; i++) if (Chars[i].EndsParagraph) _ends.Add(i);
                    _cacheVersion = Version;
                }
                return _ends;
            }
        }

        public int ParagraphCount { get { return ParagraphEnds.Count; } }

        private int _indexVersion = -1;
        private Dictionary<Ch, int> _index;

        /// <summary>Offset of a character of this story, or −1.</summary>
        public int IndexOf(Ch c)
        {
            if (_indexVersion != Version || _index == null)
            {
                _index = new Dictionary<Ch, int>(Chars.Count);
                for (int i = 0; i < Chars.Count; i++) _index[Chars[i]] = i;
                _indexVersion = Version;
            }
            int at;
            return _index.TryGetValue(c, out at) ? at : -1;
        }

        /// <summary>[start, end) of paragraph n (1-based), terminator included.</summary>
        public void ParagraphSpan(int n, out int start, out int end)
        {
            var ends = ParagraphEnds;
            if (n < 1 || n > ends.Count) throw Com.NoMember();
            start = n == 1 ? 0 : ends[n - 2] + 1;
            end = ends[n - 1] + 1;
        }

        /// <summary>1-based number of the paragraph holding offset pos.</summary>
        public int ParagraphIndexAt(int pos)
        {
            var ends = ParagraphEnds;
            int lo = 0, hi = ends.Count - 1;
            if (pos > ends[hi]) return ends.Count;
            while (lo < hi)
            {
                int mid = (lo + hi) / 2;
                if (ends[mid] >= pos) hi = mid; else lo = mid + 1;
            }
            return lo + 1;
        }

        public int ParagraphStartAt(int pos)
        {
            int n = ParagraphIndexAt(Math.Max(0, Math.Min(pos, Chars.Count - 1)));
            return n == 1 ? 0 : ParagraphEnds[n - 2] + 1;
        }

        /// <summary>The table holding offset pos, or null.</summary>
        public TableData TableAt(int pos)
        {
            foreach (TableData t in Tables) if (pos >= t.AnchorStart && pos < t.AnchorEnd) return t;
            return null;
        }

        /// <summary>The cell end mark of the cell holding offset pos, or null outside tables.</summary>
        public Ch CellMarkAt(int pos)
        {
            TableData t = TableAt(pos);
            if (t == null) return null;
            for (int i = pos; i < t.AnchorEnd; i++) if (Chars[i].Cell != null) return Chars[i];
            return null;
        }

        public Ch TerminatorAt(int pos)
        {
            var ends = ParagraphEnds;
            int n = ParagraphIndexAt(Math.Max(0, Math.Min(pos, Chars.Count - 1)));
            return Chars[ends[n - 1]];
        }

        public string Text(int start, int end)
        {
            var sb = new StringBuilder(Math.Max(0, end - start));
            for (int i = Math.Max(0, start); i < end && i < Chars.Count; i++) sb.Append(Chars[i].Shown);
            return sb.ToString();
        }

        public void Track(Range r) { Ranges.Add(new WeakReference(r)); if (Ranges.Count % 256 == 0) Ranges.RemoveAll(w => !w.IsAlive); }

        private IEnumerable<IAnchored> Anchors()
        {
            foreach (var w in Ranges)
            {
                var r = w.Target as IAnchored;
                if (r != null) yield return r;
            }
            foreach (var f in Fields) yield return f;
            foreach (var b in Bookmarks) yield return b;
            foreach (var c in Controls) yield return c;
            foreach (var h in Links) yield return h;
            foreach (var tb in Tables) yield return tb;
            foreach (var s in Shapes) if (s.At != null) yield return s.At;
            foreach (var m in Doc.OMathList) if (m.Story == this) yield return m;
        }

        /// <summary>Insert characters at pos; a '\r' in text starts a new paragraph with the formatting of the one split.</summary>
        public int Insert(int pos, string text, Props run, IAnchored grower)
        {
            if (string.IsNullOrEmpty(text)) return 0;
            Ch host = TerminatorAt(Math.Max(0, Math.Min(pos, Chars.Count - 1)));
            var list = new List<Ch>(text.Length);
            foreach (char c in text)
            {
                if (c == '\n' || c == '\a') continue;
                var ch = new Ch { C = c, Run = (run ?? new Props()).Clone() };
                if (ch.C == '\r') ch.Para = host.Para == null ? new Props() : host.Para.Clone();
                list.Add(ch);
            }
            return InsertRaw(pos, list, grower);
        }

        /// <summary>Insert ready-made characters at pos (never after the final paragraph mark) and keep anchors right.</summary>
        public int InsertRaw(int pos, List<Ch> list, IAnchored grower)
        {
            if (list.Count == 0) return 0;
            pos = Math.Max(0, Math.Min(pos, Chars.Count - 1));
            Chars.InsertRange(pos, list);
            int n = list.Count;
            foreach (var a in Anchors().ToList())
            {
                int s = a.AnchorStart, e = a.AnchorEnd;
                // Text at a table's start goes into its first cell, text at an empty equation or content control into it.
                if (ReferenceEquals(a, grower) || a is TableData || ((a is OMath || a is ContentControl) && s == pos && e == pos))
                {
                    if (e > pos || (e == pos && (ReferenceEquals(a, grower) || !(a is TableData)))) a.AnchorEnd = e + n;
                    if (s > pos) a.AnchorStart = s + n;
                    continue;
                }
                if (s >= pos) a.AnchorStart = s + n;
                if (e > pos || (e == pos && s == pos)) a.AnchorEnd = e + n;
            }
            Changed();
            return n;
        }

        /// <summary>Delete [start, end); cell marks and the final paragraph mark stay.</summary>
        public int Delete(int start, int end, bool cellMarks = false)
        {
            start = Math.Max(0, start);
            end = Math.Min(end, Chars.Count);
            if (end <= start) return 0;
            var gone = new List<int>();
            for (int i = start; i < end; i++)
            {
                if ((Chars[i].C == '\a' && !cellMarks) || i == Chars.Count - 1) continue;
                gone.Add(i);
            }
            if (gone.Count == 0) return 0;
            // Fields, controls and equations wholly inside the deleted span go with it.
            Func<IAnchored, bool> covered = a => start <= a.AnchorStart && a.AnchorEnd <= end
                && (a.AnchorStart < a.AnchorEnd || (start < a.AnchorStart && a.AnchorEnd < end));
            Fields.RemoveAll(f => covered(f));
            Controls.RemoveAll(c => covered(c) && (start < c.AnchorStart || c.AnchorEnd < end));  // deleting just its content keeps a control
            Links.RemoveAll(h => covered(h));
            Doc.OMathList.RemoveAll(m => m.Story == this && covered(m));
            var goneSet = new HashSet<int>(gone);
            if (cellMarks) Tables.RemoveAll(tb => tb.Rows.Count == 0 || tb.Rows.All(r => r.All(m => goneSet.Contains(IndexOf(m)))));
            Shapes.RemoveAll(s => s.At != null && goneSet.Contains(s.At.AnchorStart) && goneSet.Contains(ParagraphEnds[ParagraphIndexAt(s.At.AnchorStart) - 1]));
            for (int k = gone.Count - 1; k >= 0; k--)
            {
                Ch c = Chars[gone[k]];
                if (c.Inline != null) Doc.InlineList.Remove(c.Inline);
                Chars.RemoveAt(gone[k]);
            }
            foreach (var a in Anchors().ToList())
            {
                a.AnchorStart = Shift(a.AnchorStart, gone);
                a.AnchorEnd = Math.Max(a.AnchorStart, Shift(a.AnchorEnd, gone));
            }
            Changed();
            return gone.Count;
        }

        private static int Shift(int p, List<int> gone)
        {
            int lo = 0, hi = gone.Count;
            while (lo < hi) { int mid = (lo + hi) / 2; if (gone[mid] < p) lo = mid + 1; else hi = mid; }
            return p - lo;
        }

        public void Changed()
        {
            Version++;
            Doc.Touch();
        }

        /// <summary>Characters of [start, end) as a detached copy (for FormattedText).</summary>
        public List<Ch> CopyChars(int start, int end)
        {
            var list = new List<Ch>();
            for (int i = start; i < end && i < Chars.Count; i++)
            {
                Ch c = Chars[i];
                list.Add(new Ch { C = c.C == '\a' ? '\r' : c.C, Run = c.Run.Clone(), Para = c.Para != null ? c.Para.Clone() : (c.C == '\a' ? new Props() : null), Section = c.Section });
            }
            return list;
        }

        public int InsertChars(int pos, List<Ch> chars, IAnchored grower)
        {
            var list = new List<Ch>();
            foreach (Ch c in chars)
                list.Add(new Ch { C = c.C, Run = c.Run.Clone(), Para = c.Para != null ? c.Para.Clone() : null, Section = c.Section == null ? null : Doc.CopySect(c.Section) });
            return InsertRaw(pos, list, grower);
        }
    }
}
