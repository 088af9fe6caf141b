// Stand-in for Word's object model (Microsoft.Office.Interop.Word): floating shapes and text boxes, inline
// shapes, equations and tables of contents. Not Word itself (nothing is drawn: shapes keep their settings).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Interop.Word
{
    public partial class Shapes : IEnumerable
    {
        private readonly Story _story;
        internal Shapes(Story story) { _story = story; }

        private List<Shape> All
        {
            get
            {
                // Like Word, a header's Shapes lists the shapes of every header and footer of the document.
                if (_story.Kind == StoryKind.Header || _story.Kind == StoryKind.Footer)
                    return _story.Doc.AllHeaderStories().Distinct().SelectMany(s => s.Shapes).ToList();
                return _story.Shapes.ToList();
            }
        }

        public int Count { get { return All.Count; } }
        [System.Runtime.CompilerServices.IndexerName("Default")]
        public Shape this[object index] { get { return Item(index); } }

        public Shape Item(object index)
        {
            var all = All;
            if (index is string name)
            {
                Shape s = all.FirstOrDefault(x => x.ShapeName == name);
                if (s == null) throw Com.NoMember();
                return s;
            }
            int i = Com.I(index);
            if (i < 1 || i > all.Count) throw Com.NoMember();
            return all[i - 1];
        }

        public IEnumerator GetEnumerator() { return All.GetEnumerator(); }

        public Shape AddTextbox(object Orientation, object Left, object Top, object Width, object Height, object Anchor = null)
        {
            var anchor = Anchor as Range;
            Story owner = anchor != null ? anchor.Story : _story;
            int at = anchor != null ? owner.ParagraphStartAt(anchor.S) : 0;
            var s = new Shape(owner, 17) // msoTextBox
            {
                At = new ShapeAnchor(owner, at),
                Frame = new Story(owner.Doc, StoryKind.TextFrame),
            };
            s.Props["Orientation"] = Com.I(Orientation, 1);
            s.Props["Left"] = Com.F(Left); s.Props["Top"] = Com.F(Top);
            s.Props["Width"] = Com.F(Width); s.Props["Height"] = Com.F(Height);
            owner.Shapes.Add(s);
            owner.Changed();
            return s;
        }

        /// <summary>
        /// Word gives a shape added this way the type msoAutoShape and keeps the Type argument as
        /// its AutoShapeType. This stub stores the argument as the shape's Type.
        /// </summary>
        public Shape AddShape(object Type, object Left, object Top, object Width, object Height, object Anchor = null)
        {
            Shape s = AddTextbox(1, Left, Top, Width, Height, Anchor);
            s.ShapeType = Com.I(Type, 1);
            return s;
        }
    }

    /// <summary>Where a floating shape is anchored: the start of a paragraph, kept right across edits.</summary>
    internal sealed class ShapeAnchor : IAnchored
    {
        public readonly Story Story;
        public int AnchorStart { get; set; }
        public int AnchorEnd { get { return AnchorStart; } set { } }
        public int S { get { return AnchorStart; } }
        public ShapeAnchor(Story story, int at) { Story = story; AnchorStart = at; }
    }

    public partial class Shape
    {
        internal Story Owner;
        internal ShapeAnchor At;
        internal Story Frame;
        internal int ShapeType;
        internal string ShapeName;
        internal readonly Props Props = new Props();
        private static int _ids;

        internal Shape(Story owner, int type)
        {
            Owner = owner;
            ShapeType = type;
            ShapeName = "文本框 " + (++_ids);
        }

        internal Shape CopyTo(Story owner)
        {
            var s = new Shape(owner, ShapeType) { ShapeName = ShapeName, At = new ShapeAnchor(owner, At == null ? 0 : At.AnchorStart) };
            foreach (var kv in Props.Values) s.Props.Values[kv.Key] = kv.Value;
            if (Frame != null) s.Frame = owner.Doc.CopyStory(Frame, null);
            return s;
        }

        public string Name { get { return ShapeName; } set { ShapeName = value; Owner.Changed(); } }
        public object Type { get { return ShapeType; } }
        public Range Anchor { get { return new Range(Owner, At.AnchorStart, At.AnchorStart); } }
        public object Left { get { return Com.F(Props["Left"]); } set { Props["Left"] = Com.F(value); } }
        public object Top { get { return Com.F(Props["Top"]); } set { Props["Top"] = Com.F(value); } }
        public object Width { get { return Com.F(Props["Width"]); } set { Props["Width"] = Com.F(value); } }
        public object Height { get { return Com.F(Props["Height"]); } set { Props["Height"] = Com.F(value); } }
        public object Rotation { get { return Com.F(Props["Rotation"]); } set { Props["Rotation"] = Com.F(value); } }
        public object RelativeHorizontalPosition { get { return Com.I(Props["RelH"]); } set { Props["RelH"] = Com.I(value); } }
        public object RelativeVerticalPosition { get { return Com.I(Props["RelV"]); } set { Props["RelV"] = Com.I(value); } }
        public object LockAnchor { get { return Com.I(Props["LockAnchor"]); } set { Props["LockAnchor"] = Com.I(value); } }
        public object Visible { get { return Com.I(Props["Hidden"]) == 0 ? -1 : 0; } set { Props["Hidden"] = Com.B(value) ? 0 : 1; } }
        public WrapFormat WrapFormat { get { return new WrapFormat(Props); } }
        public FillFormat Fill { get { return new FillFormat(Props, "Fill"); } }
        public FillFormat Line { get { return new FillFormat(Props, "Line"); } }
        public TextFrame TextFrame { get { if (Frame == null) throw Com.Fail("该形状没有文本框。"); return new TextFrame(this); } }
        /// <summary>
        /// Word returns a separate Office TextFrame2 object here, while this stub returns the same
        /// TextFrame as the TextFrame property.
        /// </summary>
        public TextFrame TextFrame2 { get { return TextFrame; } }

        public void Delete()
        {
            Owner.Shapes.Remove(this);
            Owner.Changed();
        }

        /// <summary>
        /// Word selects the shape itself. This stub selects the empty range at the shape's anchor,
        /// so the selection stays in the text.
        /// </summary>
        public void Select() { Anchor.Select(); }
        /// <summary>
        /// The argument is ignored and the stacking order stays as it is, unlike Word, which moves
        /// the shape forward or back.
        /// </summary>
        public void ZOrder(object ZOrderCmd) { }
    }

    public partial class WrapFormat
    {
        private readonly Props _p;
        internal WrapFormat(Props p) { _p = p; }
        public object Type { get { return Com.I(_p["Wrap"]); } set { _p["Wrap"] = Com.I(value); } }
        public object AllowOverlap { get { return Com.I(_p["Overlap"], -1); } set { _p["Overlap"] = Com.I(value); } }
    }

    public partial class FillFormat
    {
        private readonly Props _p;
        private readonly string _k;
        internal FillFormat(Props p, string key) { _p = p; _k = key; }
        public object Visible { get { return Com.I(_p[_k + "Visible"], -1); } set { _p[_k + "Visible"] = Com.I(value); } }
        public object Transparency { get { return Com.F(_p[_k + "Transparency"]); } set { _p[_k + "Transparency"] = Com.F(value); } }
    }

    public partial class TextFrame
    {
        private readonly Shape _s;
        internal TextFrame(Shape s) { _s = s; }
        public Range TextRange { get { return new Range(_s.Frame, 0, _s.Frame.Length); } }
        public Range ContainingRange { get { return TextRange; } }
        public object Orientation { get { return Com.I(_s.Props["Orientation"], 1); } set { _s.Props["Orientation"] = Com.I(value); } }
        public object MarginLeft { get { return Com.F(_s.Props["MarginLeft"], 7.2f); } set { _s.Props["MarginLeft"] = Com.F(value); } }
        public object MarginRight { get { return Com.F(_s.Props["MarginRight"], 7.2f); } set { _s.Props["MarginRight"] = Com.F(value); } }
        public object MarginTop { get { return Com.F(_s.Props["MarginTop"], 3.6f); } set { _s.Props["MarginTop"] = Com.F(value); } }
        public object MarginBottom { get { return Com.F(_s.Props["MarginBottom"], 3.6f); } set { _s.Props["MarginBottom"] = Com.F(value); } }
        public object WordWrap { get { return Com.I(_s.Props["WordWrap"], -1); } set { _s.Props["WordWrap"] = Com.I(value); } }
        public object AutoSize { get { return Com.I(_s.Props["AutoSize"]); } set { _s.Props["AutoSize"] = Com.I(value); } }
        public object HasText { get { return TextRange.Text.Trim('\r').Length > 0 ? -1 : 0; } }
    }

    public partial class ShapeRange : IEnumerable
    {
        private readonly List<Shape> _items;
        internal ShapeRange(List<Shape> items) { _items = items; }
        public int Count { get { return _items.Count; } }
        [System.Runtime.CompilerServices.IndexerName("Default")]
        public Shape this[object index] { get { int i = Com.I(index); if (i < 1 || i > _items.Count) throw Com.NoMember(); return _items[i - 1]; } }
        public IEnumerator GetEnumerator() { return _items.GetEnumerator(); }
        public void Delete() { foreach (Shape s in _items.ToList()) s.Delete(); }
    }

    public partial class InlineShapes : ComCollection<InlineShape>
    {
        private readonly Story _story;

        internal InlineShapes(Story story, int start, int end) : base(story.Chars.Skip(start).Take(Math.Max(end, start + 1) - start).Where(c => c.Inline != null).Select(c => c.Inline).ToList())
        {
            _story = story;
        }

        /// <summary>
        /// LinkToFile and SaveWithDocument are ignored, so the file's bytes are always embedded,
        /// whereas Word can link to the file instead.
        /// </summary>
        public InlineShape AddPicture(string FileName, object LinkToFile = null, object SaveWithDocument = null, object Range = null)
        {
            var r = Range as Range ?? _story.Doc.App.Selection;
            byte[] data = System.IO.File.ReadAllBytes(FileName);
            var shape = new InlineShape(r.Story, 3) { Data = data, FileName = System.IO.Path.GetFileName(FileName) };
            try
            {
                using (var img = System.Drawing.Image.FromStream(new System.IO.MemoryStream(data)))
                {
                    shape.Props["Width"] = img.Width * 72f / Math.Max(1f, img.HorizontalResolution);
                    shape.Props["Height"] = img.Height * 72f / Math.Max(1f, img.VerticalResolution);
                }
            }
            catch (Exception) { shape.Props["Width"] = 100f; shape.Props["Height"] = 100f; }
            r.Story.Delete(r.S, r.E);
            var ch = new Ch { C = '\x01', Run = r.RunAt(r.S), Inline = shape };
            r.Story.InsertRaw(r.S, new List<Ch> { ch }, null);
            r.Story.Doc.InlineList.Add(shape);
            return shape;
        }
    }

    public partial class InlineShape
    {
        internal readonly Story Story;
        internal int ShapeType;                // WdInlineShapeType: 1 embedded OLE, 3 picture
        internal byte[] Data;
        internal string FileName;
        internal string ProgId;
        internal readonly Props Props = new Props();

        internal InlineShape(Story story, int type)
        {
            Story = story;
            ShapeType = type;
        }

        private int At
        {
            get
            {
                for (int i = 0; i < Story.Length; i++) if (Story.Chars[i].Inline == this) return i;
                throw Com.Fail("该对象已被删除。");
            }
        }

        public object Type { get { return ShapeType; } }
        public Range Range { get { int at = At; return new Range(Story, at, at + 1); } }
        public object Width { get { return Com.F(Props["Width"], 100f); } set { Props["Width"] = Com.F(value); } }
        public object Height { get { return Com.F(Props["Height"], 100f); } set { Props["Height"] = Com.F(value); } }
        public object AlternativeText { get { return Com.S(Props["Alt"]) ?? string.Empty; } set { Props["Alt"] = Com.S(value); } }
        public OLEFormat OLEFormat { get { if (ShapeType != 1) throw Com.Fail("不是嵌入对象。"); return new OLEFormat(ProgId); } }
        public void Delete() { Range.Delete(); }
        public void Select() { Range.Select(); }
    }

    public partial class OLEFormat
    {
        internal OLEFormat(string progId) { ProgID = progId ?? string.Empty; }
        public string ProgID { get; private set; }
        public string ClassType { get { return ProgID; } }
    }

    public partial class OMaths : ComCollection<OMath>
    {
        internal OMaths(Story story, int start, int end) : base(Within(story.Doc.OMathList.Where(m => m.Story == story), start, end)) { }

        /// <summary>Turn the range's text into an equation.</summary>
        public Range Add(Range Range)
        {
            int end = Range.E > Range.S && Range.Story.Chars[Range.E - 1].EndsParagraph ? Range.E - 1 : Range.E;  // the paragraph mark stays outside
            var m = new OMath(Range.Story, Range.S, end);
            Range.Story.Doc.OMathList.Add(m);
            Range.Story.Changed();
            return m.Range;
        }

        /// <summary>
        /// BuildUp does nothing in this stub, while Word converts the equations to professional
        /// format.
        /// </summary>
        public void BuildUp() { }
    }

    /// <summary>An equation: its linear text sits in the story, marked as math.</summary>
    public partial class OMath : IAnchored
    {
        internal readonly Story Story;
        public int AnchorStart { get; set; }
        public int AnchorEnd { get; set; }

        internal OMath(Story story, int start, int end)
        {
            Story = story;
            AnchorStart = start;
            AnchorEnd = end;
        }

        public Range Range { get { return new Range(Story, AnchorStart, AnchorEnd); } }
        /// <summary>
        /// Word also reports and accepts wdOMathInline. Here the type is always display, and the
        /// setter ignores its value.
        /// </summary>
        public object Type { get { return 0; } set { } }      // wdOMathDisplay
        public object Justification { get; set; } = 0;
        /// <summary>
        /// Word switches the equation between professional and linear format, but here BuildUp and
        /// Linearize do nothing and the text stays as it is.
        /// </summary>
        public void BuildUp() { }
        public void Linearize() { }
        public void Remove() { Story.Doc.OMathList.Remove(this); Story.Changed(); }
    }

    public partial class TablesOfContents : IEnumerable
    {
        private readonly Document _doc;
        internal TablesOfContents(Document doc) { _doc = doc; }

        private List<Field> Items { get { return _doc.Main.Fields.Where(f => FieldCode.Name(f.CodeText) == "TOC").OrderBy(f => f.AnchorStart).ToList(); } }

        public int Count { get { return Items.Count; } }
        [System.Runtime.CompilerServices.IndexerName("Default")]
        public TableOfContents this[object index] { get { return Item(index); } }
        public TableOfContents Item(object index)
        {
            var items = Items;
            int i = Com.I(index);
            if (i < 1 || i > items.Count) throw Com.NoMember();
            return new TableOfContents(items[i - 1]);
        }
        public IEnumerator GetEnumerator() { return Items.Select(f => new TableOfContents(f)).ToList().GetEnumerator(); }

        public TableOfContents Add(Range Range, object UseHeadingStyles = null, object UpperHeadingLevel = null, object LowerHeadingLevel = null)
        {
            // UseHeadingStyles is ignored and the \o switch is always written. In Word, passing
            // false leaves heading styles out of the table of contents.
            string code = "TOC \\o \"" + Com.I(UpperHeadingLevel, 1) + "-" + Com.I(LowerHeadingLevel, 3) + "\" \\h \\z \\u";
            Field f = new Fields(Range.Story, Range.S, Range.E).Add(Range, -1, code, false);
            return new TableOfContents(f);
        }
    }

    public partial class TableOfContents
    {
        private readonly Field _f;
        internal TableOfContents(Field f) { _f = f; }
        public Range Range { get { return _f.Result; } }
        public void Update() { _f.Update(); }
        /// <summary>
        /// Word refreshes only the page numbers, while this stub updates the whole field, just as
        /// Update does.
        /// </summary>
        public void UpdatePageNumbers() { _f.Update(); }
        public void Delete() { _f.Delete(); }
    }
}
