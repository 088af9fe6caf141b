// Stand-in for Word's object model (Microsoft.Office.Interop.Word): sections, page setup, headers and footers.
// Not Word itself. A section's settings ride on its closing section break (the last section's on the document).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Interop.Word
{
    public partial class Sections : IEnumerable
    {
        private readonly Document _doc;
        private readonly int _first;
        private readonly int _last;

        internal Sections(Document doc, int first, int last)
        {
            _doc = doc;
            _first = first;
            _last = Math.Max(first, last);
        }

        public int Count { get { return _last - _first + 1; } }
        [System.Runtime.CompilerServices.IndexerName("Default")]
        public Section this[object index] { get { return Item(index); } }
        public Section First { get { return Item(1); } }
        public Section Last { get { return Item(Count); } }

        public Section Item(object index)
        {
            int i = Com.I(index);
            if (i < 1 || i > Count) throw Com.NoMember();
            return new Section(_doc, _first + i - 1);
        }

        public IEnumerator GetEnumerator() { for (int i = 1; i <= Count; i++) yield return Item(i); }

        /// <summary>
        /// This returns only the first section's page setup, so setting through it changes that
        /// section alone, whereas Word's Sections.PageSetup applies to every section in the
        /// collection.
        /// </summary>
        public PageSetup PageSetup { get { return Item(1).PageSetup; } }

        public Section Add(object Range = null, object Start = null)
        {
            var r = Range as Range ?? _doc.Range(_doc.Main.Length - 1, _doc.Main.Length - 1);
            _doc.InsertSectionBreak(_doc.Main, r.S, Com.I(Start, 2));
            return new Section(_doc, _doc.SectionIndexAt(_doc.Main, r.S + 1));
        }
    }

    public partial class Section
    {
        internal readonly Document Doc;
        internal readonly int Number;

        internal Section(Document doc, int number)
        {
            Doc = doc;
            Number = number;
        }

        internal Sect Settings { get { return Doc.SectSettings(Number); } }

        public int Index { get { return Number; } }
        public Application Application { get { return Doc.App; } }

        public Range Range
        {
            get
            {
                var spans = Doc.SectionSpans();
                if (Number > spans.Count) throw Com.Fail("该节已不存在。");
                return new Range(Doc.Main, spans[Number - 1][0], spans[Number - 1][1]);
            }
        }

        /// <summary>
        /// The setter ignores its value here, whereas in Word assigning Section.PageSetup applies
        /// those settings to the section.
        /// </summary>
        public PageSetup PageSetup { get { return new PageSetup(Doc, Settings); } set { } }
        public HeadersFooters Headers { get { return new HeadersFooters(this, true); } }
        public HeadersFooters Footers { get { return new HeadersFooters(this, false); } }
        public object ProtectedForForms { get; set; } = false;
    }

    public partial class PageSetup
    {
        private readonly Document _doc;
        private readonly Sect _s;

        internal PageSetup(Document doc, Sect s)
        {
            _doc = doc;
            _s = s;
        }

        private object Pt(string key, float fallback) { return Com.F(_s.Setup[key], fallback); }
        private void Set(string key, object v) { _s.Setup[key] = Com.F(v); _doc.Touch(); }

        public object PageWidth { get { return Pt("PageWidth", 595.3f); } set { Set("PageWidth", value); } }
        public object PageHeight { get { return Pt("PageHeight", 841.9f); } set { Set("PageHeight", value); } }
        public object TopMargin { get { return Pt("TopMargin", 72f); } set { Set("TopMargin", value); } }
        public object BottomMargin { get { return Pt("BottomMargin", 72f); } set { Set("BottomMargin", value); } }
        public object LeftMargin { get { return Pt("LeftMargin", 90f); } set { Set("LeftMargin", value); } }
        public object RightMargin { get { return Pt("RightMargin", 90f); } set { Set("RightMargin", value); } }
        public object Gutter { get { return Pt("Gutter", 0f); } set { Set("Gutter", value); } }
        public object HeaderDistance { get { return Pt("HeaderDistance", 42.55f); } set { Set("HeaderDistance", value); } }
        public object FooterDistance { get { return Pt("FooterDistance", 49.6f); } set { Set("FooterDistance", value); } }
        public object MirrorMargins { get { return Com.I(_s.Setup["MirrorMargins"]); } set { _s.Setup["MirrorMargins"] = Com.I(value); _doc.Touch(); } }
        public object SectionStart { get { return _s.StartType; } set { _s.StartType = Com.I(value); _doc.Touch(); } }
        public object DifferentFirstPageHeaderFooter { get { return _s.DifferentFirst ? -1 : 0; } set { _s.DifferentFirst = Com.B(value); _doc.Touch(); } }
        public object OddAndEvenPagesHeaderFooter { get { return _s.OddEven ? -1 : 0; } set { _s.OddEven = Com.B(value); _doc.Touch(); } }
        public TextColumns TextColumns { get { return new TextColumns(_s, this); } }

        /// <summary>Setting the orientation swaps width and height, as Word does.</summary>
        public object Orientation
        {
            get { return Com.I(_s.Setup["Orientation"]); }
            set
            {
                int o = Com.I(value);
                if (o == Com.I(_s.Setup["Orientation"])) return;
                object w = _s.Setup["PageWidth"] ?? 595.3f, h = _s.Setup["PageHeight"] ?? 841.9f;
                _s.Setup["PageWidth"] = h;
                _s.Setup["PageHeight"] = w;
                _s.Setup["Orientation"] = o;
                _doc.Touch();
            }
        }
    }

    public partial class TextColumns
    {
        private readonly Sect _s;
        private readonly PageSetup _ps;
        internal TextColumns(Sect s, PageSetup ps) { _s = s; _ps = ps; }
        public int Count { get { return Com.I(_s.Setup["Columns"], 1); } }
        /// <summary>Width of one column: the text area split evenly.</summary>
        public object Width
        {
            // The width ignores the spacing between columns and has no setter in this stub,
            // whereas Word subtracts the column spacing and lets Width be set.
            get
            {
                float area = Com.F(_ps.PageWidth) - Com.F(_ps.LeftMargin) - Com.F(_ps.RightMargin) - Com.F(_ps.Gutter);
                return area / Math.Max(1, Count);
            }
        }
        public void SetCount(int NumColumns) { _s.Setup["Columns"] = NumColumns; }
    }

    public partial class HeadersFooters : IEnumerable
    {
        private readonly Section _section;
        private readonly bool _header;

        internal HeadersFooters(Section section, bool header)
        {
            _section = section;
            _header = header;
        }

        public int Count { get { return 3; } }
        [System.Runtime.CompilerServices.IndexerName("Default")]
        public HeaderFooter this[object index] { get { return Item(index); } }
        public HeaderFooter Item(object index)
        {
            int i = Com.I(index, 1);
            if (i < 1 || i > 3) throw Com.NoMember();
            return new HeaderFooter(_section, _header, i);
        }
        public IEnumerator GetEnumerator() { for (int i = 1; i <= 3; i++) yield return Item(i); }
    }

    public partial class HeaderFooter
    {
        private readonly Section _section;
        private readonly bool _header;
        private readonly int _index;

        internal HeaderFooter(Section section, bool header, int index)
        {
            _section = section;
            _header = header;
            _index = index;
        }

        private Document Doc { get { return _section.Doc; } }
        private bool[] Linked { get { Sect s = _section.Settings; return _header ? s.HeaderLinked : s.FooterLinked; } }
        private Story[] Stories { get { Sect s = _section.Settings; return _header ? s.Headers : s.Footers; } }

        /// <summary>The story this header / footer shows: its own, or (when linked) the nearest earlier section's.</summary>
        internal Story Story
        {
            get
            {
                for (int n = _section.Number; n >= 1; n--)
                {
                    Sect s = Doc.SectSettings(n);
                    Story[] stories = _header ? s.Headers : s.Footers;
                    bool[] linked = _header ? s.HeaderLinked : s.FooterLinked;
                    if (stories[_index] != null && (!linked[_index] || n == 1)) return stories[_index];
                    if (n == 1 || !linked[_index])
                    {
                        stories[_index] = new Story(Doc, _header ? StoryKind.Header : StoryKind.Footer) { Section = s };
                        stories[_index].Chars[0].Para["Style"] = _header ? "页眉" : "页脚";
                        return stories[_index];
                    }
                }
                return null;
            }
        }

        public Range Range { get { Story st = Story; return new Range(st, 0, st.Length); } }
        /// <summary>
        /// The Exists setter does nothing here, whereas in Word setting it turns on the first-page
        /// or odd-and-even header or footer.
        /// </summary>
        public bool Exists { get { return _index == 1 || (_index == 2 ? _section.Settings.DifferentFirst : _section.Settings.OddEven); } set { } }
        public bool IsHeader { get { return _header; } }
        public Application Application { get { return Doc.App; } }
        public int Index { get { return _index; } }
        public Shapes Shapes { get { return new Shapes(Story); } }
        public PageNumbers PageNumbers { get { return new PageNumbers(_section.Settings, Doc); } }

        public bool LinkToPrevious
        {
            get { return _section.Number > 1 && Linked[_index]; }
            set
            {
                if (_section.Number == 1) return;
                bool link = value;
                if (Linked[_index] == link) return;
                if (!link)
                {
                    // Unlinking keeps what the section showed: it gets its own copy of the linked story.
                    Story shown = Story;
                    Stories[_index] = Doc.CopyStory(shown, _section.Settings);
                }
                Linked[_index] = link;
                Doc.Touch();
            }
        }
    }

    public partial class PageNumbers
    {
        private readonly Sect _s;
        private readonly Document _doc;
        internal PageNumbers(Sect s, Document doc) { _s = s; _doc = doc; }
        public object RestartNumberingAtSection { get { return _s.PageStart >= 0; } set { if (!Com.B(value)) _s.PageStart = -1; else if (_s.PageStart < 0) _s.PageStart = 1; _doc.Touch(); } }
        public object StartingNumber { get { return Math.Max(0, _s.PageStart); } set { _s.PageStart = Com.I(value); _doc.Touch(); } }
        public object NumberStyle { get { return _s.PageNumberStyle; } set { _s.PageNumberStyle = Com.I(value); _doc.Touch(); } }
        /// <summary>
        /// Count is fixed at 0 here, whereas Word returns how many page numbers the collection
        /// holds.
        /// </summary>
        public int Count { get { return 0; } }
    }
}
