// Stand-in for Word's object model (Microsoft.Office.Interop.Word): Document. Not Word itself.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Globalization;

namespace Microsoft.Office.Interop.Word
{
    public partial class Document : DocumentEvents2_Event
    {
        internal readonly Application App;
        internal readonly Story Main;
        internal readonly Styles StyleList;
        internal readonly ListTemplates ListTemplateList;
        internal readonly List<OMath> OMathList = new List<OMath>();
        internal readonly List<InlineShape> InlineList = new List<InlineShape>();
        internal Sect LastSect = new Sect();
        internal int ListIds;
        internal string FilePath;
        internal string DisplayName;
        internal bool IsSaved = true;
        internal bool IsReadOnly;
        internal int Protection = -1;           // wdNoProtection
        internal string ProtectionPassword;
        internal int Revision;
        internal Window Win;
        internal Props Settings = new Props();
        internal bool Closed;

        public event DocumentEvents2_ContentControlOnExitEventHandler ContentControlOnExit;

        internal Document(Application app, string name)
        {
            App = app;
            DisplayName = name;
            StyleList = new Styles(this);
            StyleList.AddBuiltins();
            ListTemplateList = new ListTemplates(this);
            Main = new Story(this, StoryKind.Main);
            Main.Chars[0].Para["Style"] = "正文";
            LastSect.Setup["PageWidth"] = 595.3f;
            LastSect.Setup["PageHeight"] = 841.9f;
            LastSect.Setup["TopMargin"] = 72f;
            LastSect.Setup["BottomMargin"] = 72f;
            LastSect.Setup["LeftMargin"] = 90f;
            LastSect.Setup["RightMargin"] = 90f;
            LastSect.Setup["HeaderDistance"] = 42.55f;
            LastSect.Setup["FooterDistance"] = 49.6f;
            LastSect.Setup["Gutter"] = 0f;
            LastSect.Setup["Orientation"] = 0;
            Win = new Window(this);
        }

        internal void Touch()
        {
            Revision++;
            IsSaved = false;
        }

        internal void RaiseContentControlOnExit(ContentControl control, ref bool cancel)
        {
            var handler = ContentControlOnExit;
            if (handler != null) handler(control, ref cancel);
        }

        // ---------------------------------------------------------------- public surface

        public string Name { get { if (Closed) throw Com.Fail("该文档已关闭。"); return DisplayName; } }
        public string FullName { get { return FilePath ?? DisplayName; } }
        public string Path { get { return FilePath == null ? string.Empty : System.IO.Path.GetDirectoryName(FilePath); } }
        public Application Application { get { return App; } }
        public bool Saved { get { return IsSaved; } set { IsSaved = value; } }
        public bool ReadOnly { get { return IsReadOnly; } }
        public object ProtectionType { get { return Protection; } }

        public Range Content { get { return new Range(Main, 0, Main.Length); } }
        public Range Range(object Start = null, object End = null)
        {
            int s = Com.I(Start, 0);
            int e = Com.Given(End) ? Com.I(End) : Main.Length;
            return new Range(Main, s, e);
        }

        public Paragraphs Paragraphs { get { return new Paragraphs(Main, 0, Main.Length); } }
        public Characters Characters { get { return Content.Characters; } }
        public Styles Styles { get { return StyleList; } }
        public ListTemplates ListTemplates { get { return ListTemplateList; } }
        public Sections Sections { get { return new Sections(this, 1, SectionSpans().Count); } }
        public Tables Tables { get { return new Tables(Main, 0, Main.Length); } }
        public Fields Fields { get { return new Fields(Main, 0, Main.Length); } }
        public Bookmarks Bookmarks { get { return new Bookmarks(Main, 0, Main.Length); } }
        public ContentControls ContentControls { get { return new ContentControls(Main, 0, Main.Length); } }
        public InlineShapes InlineShapes { get { return new InlineShapes(Main, 0, Main.Length); } }
        public Shapes Shapes { get { return new Shapes(Main); } }
        public OMaths OMaths { get { return new OMaths(Main, 0, Main.Length); } }
        public Hyperlinks Hyperlinks { get { return new Hyperlinks(Main, 0, Main.Length); } }
        public FormFields FormFields { get { return new FormFields(); } }
        public TablesOfContents TablesOfContents { get { return new TablesOfContents(this); } }
        /// <summary>
        /// Only the first section's page setup is returned, whereas Word's document-level PageSetup
        /// covers all sections and applies changes to every section.
        /// </summary>
        public PageSetup PageSetup { get { return Sections[1].PageSetup; } }
        public Window ActiveWindow { get { if (Closed) throw Com.Fail("该文档已关闭。"); return Win; } }
        public Windows Windows { get { return new Windows(new List<Window> { Win }); } }
        public Selection Selection { get { return App.Selection; } }

        /// <summary>
        /// The IncludeFootnotesAndEndnotes argument is ignored, whereas Word adds footnote and
        /// endnote text to the count when it is true.
        /// </summary>
        public int ComputeStatistics(object Statistic, object IncludeFootnotesAndEndnotes = null)
        {
            return Content.ComputeStatistics(Statistic);
        }

        /// <summary>
        /// Repagination is a no-op in this stub, whereas Word recalculates page layout; page
        /// positions here come only from PageStarts.
        /// </summary>
        public void Repaginate() { }
        public void UndoClear() { App.Undo.Clear(this); }
        public bool Undo(object Times = null) { return App.Undo.UndoLast(this, Com.I(Times, 1)); }

        public void Activate()
        {
            App.ActivateDocument(this);
        }

        public void Protect(object Type, object NoReset = null, object Password = null)
        {
            Protection = Com.I(Type);
            ProtectionPassword = Com.S(Password);
            Touch();
        }

        public void Unprotect(object Password = null)
        {
            if (Protection == -1) throw Com.Fail("文档未受保护。");
            if (!string.IsNullOrEmpty(ProtectionPassword) && ProtectionPassword != Com.S(Password)) throw Com.Fail("密码不正确。");
            Protection = -1;
            ProtectionPassword = null;
            Touch();
        }

        /// <summary>
        /// Only FileName and FileFormat are used and every other argument is ignored, so passwords,
        /// for example, do not encrypt or protect the saved file as they do in Word.
        /// </summary>
        public void SaveAs2(object FileName = null, object FileFormat = null, object LockComments = null, object Password = null,
            object AddToRecentFiles = null, object WritePassword = null, object ReadOnlyRecommended = null, object EmbedTrueTypeFonts = null,
            object SaveNativePictureFormat = null, object SaveFormsData = null, object SaveAsAOCELetter = null, object Encoding = null,
            object InsertLineBreaks = null, object AllowSubstitutions = null, object LineEnding = null, object AddBiDiMarks = null,
            object CompatibilityMode = null)
        {
            string path = Com.S(FileName) ?? FullName;
            App.RaiseBeforeSave(this, true);
            Docx.Save(this, path, Com.I(FileFormat, 16));
            FilePath = System.IO.Path.GetFullPath(path);
            DisplayName = System.IO.Path.GetFileName(path);
            IsSaved = true;
        }

        public void SaveAs(object FileName = null, object FileFormat = null) { SaveAs2(FileName, FileFormat); }

        /// <summary>
        /// An unsaved document throws here, whereas Word shows the Save As dialog, and format 16 is
        /// always written rather than the document's current format.
        /// </summary>
        public void Save()
        {
            if (FilePath == null) throw Com.Fail("文档还没有保存位置，请用另存为。");
            App.RaiseBeforeSave(this, false);
            Docx.Save(this, FilePath, 16);
            IsSaved = true;
        }

        public void SaveCopyAs(object FileName) { Docx.Save(this, Com.S(FileName), 16); }

        /// <summary>
        /// The document is saved only for -1 when a path exists and is otherwise closed without
        /// saving, whereas Word prompts for unsaved changes or for a file name.
        /// </summary>
        public void Close(object SaveChanges = null, object OriginalFormat = null, object RouteDocument = null)
        {
            if (Com.I(SaveChanges, 0) == -1 && FilePath != null) Save();
            App.CloseDocument(this);
        }

        /// <summary>
        /// Nothing is printed: the document's name is recorded in App.Printed once the BeforePrint
        /// handlers leave cancel false, and Background is ignored.
        /// </summary>
        public void PrintOut(object Background = null)
        {
            bool cancel = false;
            App.RaiseBeforePrint(this, ref cancel);
            if (!cancel) App.Printed.Add(Name);
        }

        /// <summary>
        /// Pdf.Write is always called, whereas Word writes XPS when ExportFormat asks for it; the
        /// page range, open-after-export and other options are ignored.
        /// </summary>
        public void ExportAsFixedFormat(object OutputFileName, object ExportFormat, object OpenAfterExport = null, object OptimizeFor = null,
            object Range = null, object From = null, object To = null, object Item = null, object IncludeDocProps = null,
            object KeepIRM = null, object CreateBookmarks = null, object DocStructureTags = null, object BitmapMissingFonts = null,
            object UseISO19005_1 = null)
        {
            Pdf.Write(this, Com.S(OutputFileName));
        }

        public string WordOpenXML { get { return FlatOpc.DocumentXml(this); } }

        public void CopyStylesFromTemplate(string Template)
        {
            Document source = Docx.Load(App, Template);
            foreach (Style s in source.StyleList.Items)
            {
                Style mine = StyleList.Find(s.LocalName);
                if (mine == null) { mine = new Style(this, s.LocalName, s.StyleType); StyleList.Items.Add(mine); }
                mine.EnglishName = s.EnglishName;
                mine.IsBuiltIn = s.IsBuiltIn;
                mine.BaseName = s.BaseName;
                mine.NextName = s.NextName;
                mine.RunProps = s.RunProps.Clone();
                mine.ParaProps = s.ParaProps.Clone();
            }
            var copies = new Dictionary<ListTemplate, ListTemplate>();
            foreach (ListTemplate lt in source.ListTemplateList.Items)
            {
                ListTemplate copy = ListTemplateList.Add(lt.Outline, lt.TemplateName);
                for (int i = 1; i <= 9; i++)
                {
                    ListLevel from = lt.Levels[i], to = copy.Levels[i];
                    to.Format = from.Format; to.Style = from.Style; to.Start = from.Start; to.Reset = from.Reset;
                    if (from.Linked != null) to.LinkedStyle = from.Linked;
                }
                copies[lt] = copy;
            }
            // Each style keeps its own list link (a level names only one style).
            foreach (Style s in source.StyleList.Items)
            {
                Style mine = StyleList.Find(s.LocalName);
                if (s.LinkedList != null && copies.ContainsKey(s.LinkedList)) { mine.LinkedList = copies[s.LinkedList]; mine.LinkedLevel = s.LinkedLevel; }
            }
            Touch();
        }

        // ---------------------------------------------------------------- formatting resolution

        internal Style ParagraphStyle(Ch terminator)
        {
            string name = terminator == null || terminator.Para == null ? null : Com.S(terminator.Para["Style"]);
            return StyleList.Find(name ?? "正文") ?? StyleList.Find("正文");
        }

        internal object ParaValue(Ch terminator, string key)
        {
            object v;
            if (terminator.Para != null && terminator.Para.TryGet(key, out v)) return v;
            return ParagraphStyle(terminator).ParaValue(key) ?? Defaults.Para(key);
        }

        internal object RunValue(Story story, int pos, string key)
        {
            pos = Math.Max(0, Math.Min(pos, story.Length - 1));
            Ch c = story.Chars[pos];
            object v;
            if (c.Run.TryGet(key, out v)) return v;
            string cs = Com.S(c.Run["CharStyle"]);
            if (cs != null)
            {
                Style s = StyleList.Find(cs);
                if (s != null && (v = s.RunValue(key)) != null) return v;
            }
            return ParagraphStyle(story.TerminatorAt(pos)).RunValue(key) ?? Defaults.Run(key);
        }

        // ---------------------------------------------------------------- numbering

        private int _listCacheRevision = -1;
        private Dictionary<Ch, string> _listStrings;

        internal void ListOf(Ch terminator, out ListTemplate template, out int level)
        {
            template = null;
            level = 0;
            if (terminator.Para == null) return;
            if (Com.I(terminator.Para["NoList"]) != 0) return;
            object direct = terminator.Para["ListTemplate"];
            if (direct is ListTemplate lt) { template = lt; level = Com.I(terminator.Para["ListLevel"], 1); return; }
            foreach (Style s in ParagraphStyle(terminator).Chain())
            {
                if (s.LinkedList != null)
                {
                    template = s.LinkedList;
                    level = s.LinkedLevel;
                    return;
                }
            }
        }

        internal string ListString(Story story, Ch terminator)
        {
            if (_listCacheRevision != Revision || _listStrings == null)
            {
                _listStrings = new Dictionary<Ch, string>();
                _listCacheRevision = Revision;
                foreach (Story s in new[] { Main })
                {
                    var counters = new Dictionary<ListTemplate, int[]>();
                    foreach (int i in s.ParagraphEnds)
                    {
                        Ch t = s.Chars[i];
                        ListTemplate lt; int level;
                        ListOf(t, out lt, out level);
                        if (lt == null) continue;
                        int[] c;
                        if (!counters.TryGetValue(lt, out c)) counters[lt] = c = new int[10];
                        c[level] = c[level] == 0 ? lt.Levels[level].Start : c[level] + 1;
                        for (int k = level + 1; k <= 9; k++) if (level <= lt.Levels[k].Reset) c[k] = 0;
                        string text = lt.Levels[level].Format ?? string.Empty;
                        for (int k = 1; k <= 9; k++)
                        {
                            if (text.IndexOf("%" + k, StringComparison.Ordinal) < 0) continue;
                            int value = c[k] == 0 ? lt.Levels[k].Start : c[k];
                            text = text.Replace("%" + k, FormatNumber(value, lt.Levels[k].Style));
                        }
                        _listStrings[t] = text;
                    }
                }
            }
            string result;
            return _listStrings.TryGetValue(terminator, out result) ? result : string.Empty;
        }

        internal static string FormatNumber(int value, int style)
        {
            switch (style)
            {
                case 1: return Roman(value);
                case 2: return Roman(value).ToLowerInvariant();
                case 3: return Letter(value);
                case 4: return Letter(value).ToLowerInvariant();
                case 23: return string.Empty;
                default: return value.ToString();
            }
        }

        private static string Letter(int value)
        {
            if (value < 1) return string.Empty;
            string s = string.Empty;
            while (value > 0) { value--; s = (char)('A' + value % 26) + s; value /= 26; }
            return s;
        }

        private static string Roman(int value)
        {
            int[] n = { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
            string[] r = { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < n.Length; i++) while (value >= n[i]) { sb.Append(r[i]); value -= n[i]; }
            return sb.ToString();
        }

        // ---------------------------------------------------------------- sections

        /// <summary>[start, end) of every section of the main story (end is just past its break).</summary>
        internal List<int[]> SectionSpans()
        {
            var spans = new List<int[]>();
            int start = 0;
            for (int i = 0; i < Main.Length; i++)
            {
                if (Main.Chars[i].Section != null) { spans.Add(new[] { start, i + 1 }); start = i + 1; }
            }
            spans.Add(new[] { start, Main.Length });
            return spans;
        }

        internal Sect SectSettings(int index)
        {
            int n = 0;
            foreach (Ch c in Main.Chars)
            {
                if (c.Section == null) continue;
                if (++n == index) return c.Section;
            }
            return LastSect;
        }

        internal int SectionIndexAt(Story story, int pos)
        {
            if (story != Main)
            {
                var all = SectionSpans();
                for (int i = 1; i <= all.Count; i++)
                {
                    Sect s = SectSettings(i);
                    if (s.Headers.Contains(story) || s.Footers.Contains(story)) return i;
                }
                return 1;
            }
            int n = 1;
            for (int i = 0; i < pos && i < Main.Length; i++) if (Main.Chars[i].Section != null) n++;
            return n;
        }

        internal void InsertSectionBreak(Story story, int pos, int startType)
        {
            if (story != Main) throw Com.Fail("只能在正文中插入分节符。");
            pos = Math.Min(pos, Main.Length - 1);   // never after the final paragraph mark
            int index = SectionIndexAt(Main, pos);
            Sect after = SectSettings(index);
            Sect before = CopySect(after);
            for (int i = 1; i <= 3; i++)
            {
                after.HeaderLinked[i] = true;
                after.FooterLinked[i] = true;
            }
            after.StartType = startType;
            after.PageStart = -1;
            Ch host = Main.TerminatorAt(pos);
            Main.Insert(pos, "\f", Main.Chars[Math.Min(pos, Main.Length - 1)].Run, null);
            Main.Chars[pos].Section = before;
            Main.Chars[pos].Para = host.Para == null ? new Props() : host.Para.Clone();
            Main.Changed();
        }

        /// <summary>A section's settings with its own copies of the headers and footers (this document's).</summary>
        internal Sect CopySect(Sect source)
        {
            Sect copy = source.CloneSettings(this);
            for (int i = 1; i <= 3; i++)
            {
                copy.HeaderLinked[i] = source.HeaderLinked[i];
                copy.FooterLinked[i] = source.FooterLinked[i];
                copy.Headers[i] = source.Headers[i] == null ? null : CopyStory(source.Headers[i], copy);
                copy.Footers[i] = source.Footers[i] == null ? null : CopyStory(source.Footers[i], copy);
            }
            copy.PageStart = source.PageStart;
            copy.PageNumberStyle = source.PageNumberStyle;
            return copy;
        }

        internal Story CopyStory(Story source, Sect owner)
        {
            var copy = new Story(this, source.Kind) { Section = owner };
            copy.Chars.Clear();
            copy.Chars.AddRange(source.CopyChars(0, source.Length));
            foreach (Field f in source.Fields) copy.Fields.Add(new Field(copy, f.AnchorStart, f.AnchorEnd, f.CodeText));
            foreach (Shape s in source.Shapes) copy.Shapes.Add(s.CopyTo(copy));
            copy.Changed();
            return copy;
        }

        // ---------------------------------------------------------------- pages (plain rule, see Model.cs)

        private int _pageRevision = -1;
        private List<int> _pageStarts;

        /// <summary>
        /// Pages start only at manual page breaks, PageBreakBefore paragraphs outside tables and
        /// non-continuous section breaks, whereas in Word text that overflows a page also begins a
        /// new one.
        /// </summary>
        internal List<int> PageStarts
        {
            get
            {
                if (_pageRevision == Revision && _pageStarts != null) return _pageStarts;
                var starts = new List<int> { 0 };
                int paraStart = 0;
                for (int i = 0; i < Main.Length; i++)
                {
                    Ch c = Main.Chars[i];
                    if (c.C == '\f' && c.Section == null && i + 1 < Main.Length) Add(starts, i + 1);
                    if (c.EndsParagraph)
                    {
                        if (i + 1 < Main.Length && Main.TableAt(paraStart) == null && Com.I(ParaValue(c, "PageBreakBefore")) != 0 && paraStart > 0)
                            Add(starts, paraStart);
                        if (c.Section != null)
                        {
                            int index = SectionIndexAt(Main, i) + 1;
                            if (SectSettings(index).StartType != 0 && i + 1 < Main.Length) Add(starts, i + 1);
                        }
                        paraStart = i + 1;
                    }
                }
                starts.Sort();
                _pageStarts = starts;
                _pageRevision = Revision;
                return starts;
            }
        }

        private static void Add(List<int> starts, int pos) { if (!starts.Contains(pos)) starts.Add(pos); }

        internal int PageCount { get { return PageStarts.Count; } }

        internal int PageStart(int page) { return PageStarts[Math.Max(1, Math.Min(page, PageCount)) - 1]; }

        internal int PageAt(Story story, int pos)
        {
            if (story != Main)
            {
                if (story.Kind == StoryKind.TextFrame)
                {
                    Shape owner = Main.Shapes.Concat(AllHeaderStories().SelectMany(h => h.Shapes)).FirstOrDefault(s => s.Frame == story);
                    if (owner != null && owner.At != null) return PageAt(owner.At.Story, owner.At.S);
                    return 1;
                }
                int first = SectionSpans()[SectionIndexAt(story, 0) - 1][0];
                return PageAt(Main, first);
            }
            var starts = PageStarts;
            int page = 1;
            for (int k = 0; k < starts.Count; k++) if (starts[k] <= pos) page = k + 1;
            return page;
        }

        internal int DisplayedPageAt(Story story, int pos)
        {
            int page = PageAt(story, pos);
            int number = 0;
            int lastSection = 0;
            for (int p = 1; p <= page; p++)
            {
                int sec = SectionIndexAt(Main, PageStart(p));
                Sect s = SectSettings(sec);
                if (sec != lastSection && s.PageStart >= 0) number = s.PageStart;
                else number++;
                lastSection = sec;
            }
            return number;
        }

        internal IEnumerable<Story> AllHeaderStories()
        {
            int count = SectionSpans().Count;
            for (int i = 1; i <= count; i++)
            {
                Sect s = SectSettings(i);
                for (int k = 1; k <= 3; k++)
                {
                    if (s.Headers[k] != null) yield return s.Headers[k];
                    if (s.Footers[k] != null) yield return s.Footers[k];
                }
            }
        }

        /// <summary>
        /// Text is measured with fixed widths here: half the font size below U+2E80, the full size
        /// above it, and default tab stops every 21 points. Word measures the real fonts.
        /// </summary>
        internal object HorizontalPosition(Story story, int pos)
        {
            Sect s = SectSettings(SectionIndexAt(story, pos));
            Ch term = story.TerminatorAt(pos);
            float x = Com.F(ParaValue(term, "LeftIndent")) + Com.F(ParaValue(term, "FirstLineIndent"));
            var stops = (Com.S(ParaValue(term, "Tabs")) ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(t => float.Parse(t.Split(':')[0], CultureInfo.InvariantCulture)).OrderBy(t => t).ToList();
            int start = pos;
            while (start > 0 && !story.Chars[start - 1].EndsParagraph) start--;
            for (int i = start; i < pos; i++)
            {
                char c = story.Chars[i].C;
                float size = Com.F(RunValue(story, i, "Size"), 10.5f);
                if (c == '\t') { float at = x; x = stops.Where(t => t > at + 0.01f).DefaultIfEmpty((float)(Math.Floor(at / 21f) + 1) * 21f).First(); }
                else x += c < 0x2E80 ? size / 2f : size;
            }
            return Com.F(s.Setup["LeftMargin"], 90f) + x;
        }

        internal object VerticalPosition(Story story, int pos)
        {
            Sect s = SectSettings(SectionIndexAt(story, pos));
            return Com.F(s.Setup["TopMargin"], 72f) + (LineOnPage(story, pos) - 1) * 15.6f;
        }

        /// <summary>
        /// Each paragraph counts as one line and lines are a fixed 15.6 points apart, whereas Word
        /// wraps long paragraphs over several lines and uses the real line spacing.
        /// </summary>
        internal int LineOnPage(Story story, int pos)
        {
            if (story != Main) return 1;
            int start = PageStart(PageAt(Main, pos));
            return Main.ParagraphIndexAt(pos) - Main.ParagraphIndexAt(start) + 1;
        }
    }
}
