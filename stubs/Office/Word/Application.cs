// Stand-in for Word's object model (Microsoft.Office.Interop.Word): Application, Documents, Window, View,
// Options, UndoRecord. Not Word itself. The host program (stubs/Word) creates one Application and shows it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Interop.Word
{
    public partial class Application : ApplicationEvents4_Event
    {
        internal readonly List<Document> Docs = new List<Document>();
        internal Document Active;
        internal Selection Sel;
        internal List<Ch> Clipboard;
        internal readonly List<string> Printed = new List<string>();
        internal readonly UndoRecord Undo;
        private int _untitled;

        public event ApplicationEvents4_DocumentBeforeSaveEventHandler DocumentBeforeSave;
        public event ApplicationEvents4_DocumentBeforePrintEventHandler DocumentBeforePrint;
        public event ApplicationEvents4_WindowSelectionChangeEventHandler WindowSelectionChange;
        public event ApplicationEvents4_DocumentOpenEventHandler DocumentOpen;
        // As in Word's interop, NewDocument is reached through ApplicationEvents4_Event.
        private ApplicationEvents4_NewDocumentEventHandler _newDocument;
        event ApplicationEvents4_NewDocumentEventHandler ApplicationEvents4_Event.NewDocument { add { _newDocument += value; } remove { _newDocument -= value; } }

        /// <summary>Raised by the stand-in whenever a document is opened, created, activated or closed (for the host's view).</summary>
        public event EventHandler DocumentsChanged;

        public Application()
        {
            Undo = new UndoRecord(this);
            Options = new Options();
        }

        public string Name { get { return "Microsoft Word"; } }
        /// <summary>
        /// Version and Build are fixed here, with Build an int of 16. Word reports the installed
        /// version, and its Build is a string holding the version and build number.
        /// </summary>
        public string Version { get { return "16.0"; } }
        public int Build { get { return 16; } }
        /// <summary>
        /// Gives the host process's base folder, whereas Word's Application.Path is the folder that
        /// holds the Word program.
        /// </summary>
        public string Path { get { return AppDomain.CurrentDomain.BaseDirectory; } }
        public object Visible { get { return _visible; } set { _visible = Com.B(value); } }
        public object ScreenUpdating { get { return _screenUpdating; } set { _screenUpdating = Com.B(value); } }
        private bool _visible = true;
        private bool _screenUpdating = true;
        public object DisplayAlerts { get; set; } = 0;
        private string _statusBar = string.Empty;
        /// <summary>The status bar text; assigning false hands the bar back (it goes empty).</summary>
        public object StatusBar { get { return _statusBar; } set { _statusBar = value is bool ? string.Empty : Convert.ToString(value) ?? string.Empty; } }
        public object WindowState { get; set; } = 0;
        public Options Options { get; private set; }
        public UndoRecord UndoRecord { get { return Undo; } }
        public Documents Documents { get { return new Documents(this); } }

        /// <summary>The native handle of the host window (the stand-in Word window sets it).</summary>
        public int HostHwnd { get; set; }

        public Document ActiveDocument
        {
            get
            {
                if (Active == null) throw Com.Fail("命令无效，因为没有打开的文档。");
                return Active;
            }
        }

        public Selection Selection
        {
            get
            {
                if (Active == null) throw Com.Fail("没有活动文档。");
                if (Sel == null || Sel.Story.Doc != Active) Sel = new Selection(Active.Main, 0, 0);
                return Sel;
            }
        }

        public Window ActiveWindow
        {
            get
            {
                if (Active == null) throw Com.Fail("没有活动窗口。");
                return Active.Win;
            }
        }

        public Windows Windows { get { return new Windows(Docs.Select(d => d.Win).ToList()); } }

        /// <summary>
        /// The body is empty, so nothing is redrawn, whereas Word refreshes the screen.
        /// </summary>
        public void ScreenRefresh() { }

        /// <summary>
        /// SaveChanges is ignored: every document is closed unsaved and the application object
        /// stays usable, whereas Word honours SaveChanges and exits.
        /// </summary>
        public void Quit(object SaveChanges = null)
        {
            foreach (Document d in Docs.ToList()) CloseDocument(d);
        }

        // ---------------------------------------------------------------- stand-in plumbing

        internal Document NewDocument(string name)
        {
            var d = new Document(this, name ?? ("文档" + (++_untitled)));
            return d;
        }

        internal void AddDocument(Document d, bool opened)
        {
            Docs.Add(d);
            ActivateDocument(d);
            if (opened) { if (DocumentOpen != null) DocumentOpen(d); }
            else if (_newDocument != null) _newDocument(d);
        }

        internal void ActivateDocument(Document d)
        {
            if (!Docs.Contains(d)) throw Com.Fail("文档已关闭。");
            if (Active == d) return;
            Active = d;
            Sel = new Selection(d.Main, 0, 0);
            Changed();
        }

        internal void CloseDocument(Document d)
        {
            Docs.Remove(d);
            d.Closed = true;
            if (Active == d)
            {
                Active = Docs.LastOrDefault();
                Sel = Active == null ? null : new Selection(Active.Main, 0, 0);
            }
            Changed();
        }

        internal void Changed()
        {
            var h = DocumentsChanged;
            if (h != null) h(this, EventArgs.Empty);
        }

        /// <summary>Move the selection to a range; fires ContentControlOnExit for a control left and WindowSelectionChange.</summary>
        internal void SelectRange(Range r)
        {
            if (r.Story.Doc != Active && Docs.Contains(r.Story.Doc)) ActivateDocument(r.Story.Doc);
            Selection sel = Selection;
            ContentControl left = sel.Story.Controls.FirstOrDefault(c => c.AnchorStart <= sel.S && sel.S <= c.AnchorEnd);
            sel.Story = r.Story;
            sel.S = r.S;
            sel.E = r.E;
            if (left != null && !(left.Story == r.Story && left.AnchorStart <= r.S && r.S <= left.AnchorEnd))
            {
                bool cancel = false;
                left.Story.Doc.RaiseContentControlOnExit(left, ref cancel);
            }
            var h = WindowSelectionChange;
            if (h != null) h(sel);
        }

        internal void RaiseBeforeSave(Document d, bool saveAsUi)
        {
            var h = DocumentBeforeSave;
            if (h == null) return;
            bool cancel = false;
            h(d, ref saveAsUi, ref cancel);
            if (cancel) throw Com.Fail("保存已取消。");
        }

        internal void RaiseBeforePrint(Document d, ref bool cancel)
        {
            var h = DocumentBeforePrint;
            if (h != null) h(d, ref cancel);
        }
    }

    public partial class Documents : IEnumerable
    {
        private readonly Application _app;
        internal Documents(Application app) { _app = app; }

        public int Count { get { return _app.Docs.Count; } }

        [System.Runtime.CompilerServices.IndexerName("Default")]
        public Document this[object index] { get { return Item(index); } }

        public Document Item(object index)
        {
            if (index is string name)
            {
                Document d = _app.Docs.FirstOrDefault(x => x.Name == name || x.FullName == name);
                if (d == null) throw Com.NoMember();
                return d;
            }
            int i = Com.I(index);
            if (i < 1 || i > _app.Docs.Count) throw Com.NoMember();
            return _app.Docs[_app.Docs.Count - i];   // Word lists the newest first
        }

        /// <summary>
        /// NewTemplate, DocumentType and Visible are ignored. In Word, Visible false opens the
        /// document in a window whose Visible property is false.
        /// </summary>
        public Document Add(object Template = null, object NewTemplate = null, object DocumentType = null, object Visible = null)
        {
            string template = Com.S(Template);
            Document d = string.IsNullOrEmpty(template) ? _app.NewDocument(null) : Docx.Load(_app, template);
            if (!string.IsNullOrEmpty(template)) { d.FilePath = null; d.DisplayName = "文档" + (_app.Docs.Count + 1); d.IsSaved = true; }
            _app.AddDocument(d, false);
            return d;
        }

        /// <summary>
        /// Only FileName and ReadOnly are read. Passwords, format, encoding, visibility and the
        /// other arguments that Word honours have no effect here.
        /// </summary>
        public Document Open(object FileName, object ConfirmConversions = null, object ReadOnly = null, object AddToRecentFiles = null,
            object PasswordDocument = null, object PasswordTemplate = null, object Revert = null, object WritePasswordDocument = null,
            object WritePasswordTemplate = null, object Format = null, object Encoding = null, object Visible = null,
            object OpenAndRepair = null, object DocumentDirection = null, object NoEncodingDialog = null, object XMLTransform = null)
        {
            string path = System.IO.Path.GetFullPath(Com.S(FileName));
            Document open = _app.Docs.FirstOrDefault(x => string.Equals(x.FilePath, path, StringComparison.OrdinalIgnoreCase));
            if (open != null) { _app.ActivateDocument(open); return open; }
            Document d = Docx.Load(_app, path);
            d.IsReadOnly = Com.B(ReadOnly);
            _app.AddDocument(d, true);
            return d;
        }

        public IEnumerator GetEnumerator() { return _app.Docs.AsEnumerable().Reverse().ToList().GetEnumerator(); }
    }

    public partial class Window
    {
        internal readonly Document Doc;
        private static int _next = 0x1000;
        private readonly int _ownHwnd = ++_next;

        internal Window(Document doc)
        {
            Doc = doc;
            View = new View();
        }

        public Document Document { get { return Doc; } }
        public View View { get; private set; }
        public object Visible { get; set; } = true;
        public object WindowState { get; set; } = 0;
        public string Caption { get { return Doc.Name + " - Word"; } }
        public Selection Selection { get { return Doc.App.Selection; } }

        /// <summary>The window handle: the host window's when the stand-in Word window shows this document.</summary>
        public int Hwnd { get { return Doc.App.HostHwnd != 0 && Doc.App.Active == Doc ? Doc.App.HostHwnd : _ownHwnd; } }

        public Panes Panes { get { return new Panes(this); } }

        public void Activate() { Doc.App.ActivateDocument(Doc); }

        /// <summary>
        /// The body is empty, so the view never scrolls, whereas Word scrolls the object into view.
        /// </summary>
        public void ScrollIntoView(object Obj, object Start = null) { }
    }

    public partial class Windows : ComCollection<Window>
    {
        internal Windows(List<Window> items) : base(items) { }
    }

    public partial class Panes : IEnumerable
    {
        private readonly Window _w;
        internal Panes(Window w) { _w = w; }
        /// <summary>
        /// There is always one pane, and the indexer ignores its argument. In Word a split window
        /// has two panes, and an index out of range fails.
        /// </summary>
        public int Count { get { return 1; } }
        [System.Runtime.CompilerServices.IndexerName("Default")]
        public Pane this[object index] { get { return new Pane(_w); } }
        public IEnumerator GetEnumerator() { yield return new Pane(_w); }
    }

    public partial class Pane
    {
        private readonly Window _w;
        internal Pane(Window w) { _w = w; }
        public View View { get { return _w.View; } }
        public Selection Selection { get { return _w.Selection; } }
    }

    public partial class View
    {
        public object Type { get; set; } = 3;   // wdPrintView
        public bool ShowAll { get; set; }
        public bool ShowParagraphs { get; set; }
        public bool ShowTextBoundaries { get; set; }
        public bool ShowCropMarks { get; set; }
        public bool ShowDrawings { get; set; } = true;
        public bool ShowPicturePlaceholders { get; set; }
        public bool ShowFieldCodes { get; set; }
        public object SeekView { get; set; } = 0;
        public object Zoom { get; set; } = 100;
        public bool TableGridlines { get; set; } = true;
    }

    public partial class Options
    {
        private bool _pagination = true;
        public object Pagination { get { return _pagination; } set { _pagination = Com.B(value); } }
        public bool CheckSpellingAsYouType { get; set; } = true;
        public bool CheckGrammarAsYouType { get; set; } = true;
    }

    /// <summary>Word's custom undo record: StartCustomRecord / EndCustomRecord group a job into one undo entry.</summary>
    public partial class UndoRecord
    {
        private readonly Application _app;
        private readonly List<KeyValuePair<Document, string>> _entries = new List<KeyValuePair<Document, string>>();
        private int _depth;
        private string _name;

        internal UndoRecord(Application app) { _app = app; }

        public bool IsRecordingCustomRecord { get { return _depth > 0; } }
        public string CustomRecordName { get { return _name ?? string.Empty; } }

        public void StartCustomRecord(object Name = null)
        {
            if (_depth++ == 0) _name = Com.S(Name) ?? string.Empty;
        }

        public void EndCustomRecord()
        {
            if (_depth == 0) return;
            if (--_depth == 0 && _app.Active != null) _entries.Add(new KeyValuePair<Document, string>(_app.Active, _name));
        }

        /// <summary>The names of the undo entries recorded for a document, oldest first.</summary>
        public IList<string> EntriesOf(Document d) { return _entries.Where(e => e.Key == d).Select(e => e.Value).ToList(); }

        internal void Clear(Document d) { _entries.RemoveAll(e => e.Key == d); }

        internal bool UndoLast(Document d, int times)
        {
            int removed = 0;
            for (int i = _entries.Count - 1; i >= 0 && removed < times; i--)
                if (_entries[i].Key == d) { _entries.RemoveAt(i); removed++; }
            return removed > 0;
        }
    }
}
