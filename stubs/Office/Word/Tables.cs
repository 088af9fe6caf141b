// Stand-in for Word's object model (Microsoft.Office.Interop.Word): tables, rows, columns and cells. Not Word
// itself. A cell is its paragraphs in the story; its last paragraph ends with the cell end mark.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Interop.Word
{
    public partial class Tables : IEnumerable
    {
        private readonly Story _story;
        private readonly List<TableData> _items;

        internal Tables(Story story, int start, int end)
        {
            _story = story;
            int e = Math.Max(end, start + 1);
            _items = story.Tables.Where(t => t.AnchorEnd > start && t.AnchorStart < e).OrderBy(t => t.AnchorStart).ToList();
        }

        public int Count { get { return _items.Count; } }
        [System.Runtime.CompilerServices.IndexerName("Default")]
        public Table this[object index] { get { return Item(index); } }
        /// <summary>
        /// This is fixed at 1 here and in Table, whereas Word reports how deeply the tables are
        /// nested.
        /// </summary>
        public int NestingLevel { get { return 1; } }

        public Table Item(object index)
        {
            int i = Com.I(index);
            if (i < 1 || i > _items.Count) throw Com.NoMember();
            return new Table(_items[i - 1]);
        }

        public IEnumerator GetEnumerator() { return _items.Select(t => new Table(t)).ToList().GetEnumerator(); }

        /// <summary>Insert a table of empty cells before the paragraph holding the range.</summary>
        public Table Add(Range Range, int NumRows, int NumColumns, object DefaultTableBehavior = null, object AutoFitBehavior = null)
        {
            // DefaultTableBehavior and AutoFitBehavior are ignored, and every new table gets
            // single borders on all six edges. In Word, AutoFitBehavior sets how the columns fit
            // their content.
            Story story = Range.Story;
            Ch host = story.TerminatorAt(Range.S);
            if (Range.E > Range.S) story.Delete(Range.S, Range.E);
            int at = story.ParagraphStartAt(Range.S);
            // Inside a paragraph the text before the point stays above the table.
            if (at < Range.S) { story.Insert(Range.S, "\r", Range.RunAt(Range.S), null); at = Range.S; }
            var t = new TableData { Story = story, AnchorStart = at, AnchorEnd = at };
            t.Borders["Border-1Style"] = 1; t.Borders["Border-2Style"] = 1; t.Borders["Border-3Style"] = 1;
            t.Borders["Border-4Style"] = 1; t.Borders["Border-5Style"] = 1; t.Borders["Border-6Style"] = 1;
            var chars = new List<Ch>();
            for (int r = 0; r < NumRows; r++)
            {
                var row = new List<Ch>();
                for (int c = 0; c < NumColumns; c++)
                {
                    var mark = new Ch { C = '\a', Para = host.Para == null ? new Props() : host.Para.Clone(), Cell = new CellMark { Table = t } };
                    mark.Para["PageBreakBefore"] = null;
                    row.Add(mark);
                    chars.Add(mark);
                }
                t.Rows.Add(row);
            }
            story.Tables.Add(t);
            story.InsertRaw(at, chars, t);
            t.AnchorStart = at;
            Range.S = Range.E = at;
            return new Table(t);
        }
    }

    public partial class Table
    {
        internal readonly TableData Data;

        internal Table(TableData data)
        {
            Data = data;
            if (data.Wrapper == null) data.Wrapper = this;
        }

        private Story Story { get { return Data.Story; } }

        public Range Range { get { return new Range(Story, Data.AnchorStart, Data.AnchorEnd); } }
        public Rows Rows { get { return new Rows(Data, Data.Rows); } }
        public Columns Columns { get { return new Columns(Data); } }
        public Borders Borders { get { return new Borders(new PropsHost(Data.Borders, Story.Doc), "Border"); } }
        public Shading Shading { get { return new Shading(Data.TableProps, Story.Doc); } }
        /// <summary>
        /// Word returns the tables nested inside this table. This stub instead returns the tables
        /// of the story that overlap position 0, whichever table it is called on.
        /// </summary>
        public Tables Tables { get { return new Tables(Story, 0, 0) ; } }
        public int NestingLevel { get { return 1; } }
        public bool Uniform { get { return Data.Rows.All(r => r.Count == Data.Rows[0].Count); } }
        public object Style { get { return Data.StyleName == null ? null : Story.Doc.StyleList.Find(Data.StyleName); } set { Data.StyleName = value is Style s ? s.LocalName : Com.S(value); } }
        public object PreferredWidthType { get { return Com.I(Data.TableProps["PreferredWidthType"], 1); } set { Data.TableProps["PreferredWidthType"] = Com.I(value); } }
        public object PreferredWidth { get { return Com.F(Data.TableProps["PreferredWidth"]); } set { Data.TableProps["PreferredWidth"] = Com.F(value); } }
        public object AllowAutoFit { get { return Com.B(Data.TableProps["AllowAutoFit"], true); } set { Data.TableProps["AllowAutoFit"] = Com.B(value); } }

        public Cell Cell(int Row, int Column)
        {
            if (Row < 1 || Row > Data.Rows.Count) throw Com.NoMember();
            var row = Data.Rows[Row - 1];
            if (Column < 1 || Column > row.Count) throw Com.NoMember();
            return new Cell(row[Column - 1]);
        }

        /// <summary>
        /// The value is only stored, whereas Word resizes the columns to the content or the window
        /// at once.
        /// </summary>
        public void AutoFitBehavior(object Behavior) { Data.TableProps["AutoFit"] = Com.I(Behavior); }

        public void Select() { Range.Select(); }

        public void Delete()
        {
            int s = Data.AnchorStart, e = Data.AnchorEnd;
            Story.Tables.Remove(Data);
            Story.Delete(s, e, true);
        }

        /// <summary>Split before BeforeRow: the rows from there on become a new table after an empty paragraph.</summary>
        public Table Split(object BeforeRow)
        {
            int index = BeforeRow is Row r ? Data.Rows.IndexOf(r.Cells1) + 1 : Com.I(BeforeRow);
            if (index <= 1 || index > Data.Rows.Count) throw Com.Fail("不能在此处拆分表格。");
            int at = new Row(Data, Data.Rows[index - 1]).Range.S;
            var second = new TableData { Story = Story, TableProps = Data.TableProps.Clone(), Borders = Data.Borders.Clone(), StyleName = Data.StyleName };
            second.Rows.AddRange(Data.Rows.Skip(index - 1));
            Data.Rows.RemoveRange(index - 1, Data.Rows.Count - index + 1);
            foreach (Ch m in second.Rows.SelectMany(x => x)) m.Cell.Table = second;
            second.AnchorStart = at;
            second.AnchorEnd = Data.AnchorEnd;
            Data.AnchorEnd = at;
            Story.Tables.Add(second);
            Ch host = second.Rows[0][0];
            var para = new Ch { C = '\r', Para = new Props(), Run = new Props() };
            para.Para["Style"] = host.Para["Style"];
            Story.InsertRaw(at, new List<Ch> { para }, null);
            Data.AnchorEnd = at;
            second.AnchorStart = at + 1;
            return new Table(second);
        }
    }

    public partial class Rows : IEnumerable
    {
        private readonly TableData _t;
        private readonly List<List<Ch>> _rows;

        internal Rows(TableData t, List<List<Ch>> rows)
        {
            _t = t;
            _rows = rows;
        }

        public int Count { get { return _rows.Count; } }
        [System.Runtime.CompilerServices.IndexerName("Default")]
        public Row this[object index] { get { return Item(index); } }
        public Row First { get { return Item(1); } }
        public Row Last { get { return Item(Count); } }

        public Row Item(object index)
        {
            int i = Com.I(index);
            if (i < 1 || i > _rows.Count) throw Com.NoMember();
            return new Row(_t, _rows[i - 1]);
        }

        public IEnumerator GetEnumerator() { return _rows.ToList().Select(r => new Row(_t, r)).GetEnumerator(); }

        public object WrapAroundText { get { return Com.I(_t.TableProps["WrapAroundText"]); } set { _t.TableProps["WrapAroundText"] = Com.I(value); } }
        public object Alignment { get { return Com.I(_t.TableProps["Alignment"]); } set { _t.TableProps["Alignment"] = Com.I(value); } }
        public object LeftIndent { get { return Com.F(_t.TableProps["LeftIndent"]); } set { _t.TableProps["LeftIndent"] = Com.F(value); } }
        public object HeadingFormat { get { return All("HeadingFormat"); } set { foreach (var r in _rows) new Row(_t, r).HeadingFormat = value; } }
        public object AllowBreakAcrossPages { get { return All("AllowBreakAcrossPages"); } set { foreach (var r in _rows) new Row(_t, r).AllowBreakAcrossPages = value; } }
        public object Height { get { return new Row(_t, _rows[0]).Height; } set { foreach (var r in _rows) new Row(_t, r).Height = value; } }

        private object All(string key)
        {
            var values = _rows.Select(r => Com.I(new Row(_t, r).Get(key), key == "AllowBreakAcrossPages" ? -1 : 0)).Distinct().ToList();
            return values.Count == 1 ? values[0] : Com.Undefined;
        }

        /// <summary>Add a row (copying the column count of its neighbour) before BeforeRow, or at the end.</summary>
        public Row Add(object BeforeRow = null)
        {
            var before = BeforeRow as Row;
            int index = before != null ? _t.Rows.IndexOf(before.Cells1) : _t.Rows.Count;
            var model = _t.Rows[Math.Max(0, Math.Min(index, _t.Rows.Count - 1))];
            int at = index < _t.Rows.Count ? new Row(_t, _t.Rows[index]).Range.S : _t.AnchorEnd;
            var row = new List<Ch>();
            foreach (Ch m in model) row.Add(new Ch { C = '\a', Para = m.Para.Clone(), Run = m.Run.Clone(), Cell = new CellMark { Table = _t, CellProps = m.Cell.CellProps.Clone() } });
            _t.Rows.Insert(index, row);
            _t.Story.InsertRaw(at, row, index >= _t.Rows.Count - 1 ? (IAnchored)_t : null);
            return new Row(_t, row);
        }
    }

    public partial class Row
    {
        internal readonly TableData Table;
        internal readonly List<Ch> Cells1;
        private Props Props { get { return Cells1[0].Cell.CellProps; } }

        internal Row(TableData t, List<Ch> cells)
        {
            Table = t;
            Cells1 = cells;
        }

        internal object Get(string key) { return Props["Row" + key]; }

        public int Index { get { return Table.Rows.IndexOf(Cells1) + 1; } }
        public bool IsFirst { get { return Index == 1; } }
        public bool IsLast { get { return Index == Table.Rows.Count; } }
        public Cells Cells { get { return new Cells(Cells1.Select(m => new Cell(m)).ToList()); } }
        public Borders Borders { get { return new Borders(new PropsHost(Props, Table.Story.Doc), "RowBorder"); } }
        public Shading Shading { get { return new Shading(Props, Table.Story.Doc); } }
        public object HeadingFormat { get { return Com.I(Get("HeadingFormat")); } set { Props["RowHeadingFormat"] = Com.I(value); Table.Story.Changed(); } }
        public object AllowBreakAcrossPages { get { return Com.I(Get("AllowBreakAcrossPages"), -1); } set { Props["RowAllowBreakAcrossPages"] = Com.I(value); Table.Story.Changed(); } }
        public object Height { get { return Com.F(Get("Height")); } set { Props["RowHeight"] = Com.F(value); } }
        public object HeightRule { get { return Com.I(Get("HeightRule")); } set { Props["RowHeightRule"] = Com.I(value); } }
        public Row Next { get { int i = Index; return i < Table.Rows.Count ? new Row(Table, Table.Rows[i]) : null; } }
        public Row Previous { get { int i = Index; return i > 1 ? new Row(Table, Table.Rows[i - 2]) : null; } }

        public Range Range
        {
            get
            {
                int first = new Cell(Cells1[0]).Range.S;
                int last = Table.Story.IndexOf(Cells1[Cells1.Count - 1]) + 1;
                return new Range(Table.Story, first, last);
            }
        }

        public void Select() { Range.Select(); }

        public void Delete()
        {
            Range r = Range;
            Table.Rows.Remove(Cells1);
            if (Table.Rows.Count == 0) Table.Story.Tables.Remove(Table);
            Table.Story.Delete(r.S, r.E, true);
        }
    }

    public partial class Columns : IEnumerable
    {
        private readonly TableData _t;
        internal Columns(TableData t) { _t = t; }
        public int Count { get { return _t.Rows.Count == 0 ? 0 : _t.Rows.Max(r => r.Count); } }
        [System.Runtime.CompilerServices.IndexerName("Default")]
        public Column this[object index] { get { return Item(index); } }
        public Column First { get { return Item(1); } }
        public Column Item(object index)
        {
            int i = Com.I(index);
            if (i < 1 || i > Count) throw Com.NoMember();
            return new Column(_t, i);
        }
        public IEnumerator GetEnumerator() { for (int i = 1; i <= Count; i++) yield return new Column(_t, i); }
        public object Width { get { return new Column(_t, 1).Width; } set { for (int i = 1; i <= Count; i++) new Column(_t, i).Width = value; } }
    }

    public partial class Column
    {
        private readonly TableData _t;
        private readonly int _i;
        internal Column(TableData t, int index) { _t = t; _i = index; }
        public int Index { get { return _i; } }
        public Cells Cells { get { return new Cells(_t.Rows.Where(r => r.Count >= _i).Select(r => new Cell(r[_i - 1])).ToList()); } }
        public object Width
        {
            get { var c = _t.Rows.Where(r => r.Count >= _i).Select(r => r[_i - 1]).FirstOrDefault(); return c == null ? 0f : new Cell(c).Width; }
            set { foreach (var r in _t.Rows) if (r.Count >= _i) new Cell(r[_i - 1]).Width = value; }
        }
        /// <summary>
        /// Word selects every cell of the column, but this stub selects only the first cell's
        /// range.
        /// </summary>
        public void Select() { Cells.Items[0].Range.Select(); }
    }

    public partial class Cells : ComCollection<Cell>
    {
        internal Cells(List<Cell> items) : base(items) { }
        public object VerticalAlignment { get { return Items.Select(c => Com.I(c.VerticalAlignment)).Distinct().Count() == 1 ? Items[0].VerticalAlignment : Com.Undefined; } set { foreach (Cell c in Items) c.VerticalAlignment = value; } }
        public Borders Borders { get { return Items[0].Borders; } }
        public Shading Shading { get { return Items[0].Shading; } }
        /// <summary>
        /// Word merges every cell of the collection into one. This stub merges only the first cell
        /// with the last through Cell.Merge, so it takes effect only when both share a row.
        /// </summary>
        public void Merge() { Items[0].Merge(Items[Items.Count - 1]); }
    }

    public partial class Cell
    {
        internal readonly Ch Mark;
        internal Cell(Ch mark) { Mark = mark; }

        private TableData Table { get { return Mark.Cell.Table; } }
        private Story Story { get { return Table.Story; } }
        private List<Ch> RowCells { get { return Table.Rows.First(r => r.Contains(Mark)); } }

        public int RowIndex { get { return Table.Rows.FindIndex(r => r.Contains(Mark)) + 1; } }
        public int ColumnIndex { get { return RowCells.IndexOf(Mark) + 1; } }

        public Range Range
        {
            get
            {
                int end = Story.IndexOf(Mark);
                var all = Table.Rows.SelectMany(r => r).ToList();
                int k = all.IndexOf(Mark);
                int start = k == 0 ? Table.AnchorStart : Story.IndexOf(all[k - 1]) + 1;
                return new Range(Story, start, end + 1);
            }
        }

        public Cell Next
        {
            get
            {
                var all = Table.Rows.SelectMany(r => r).ToList();
                int k = all.IndexOf(Mark);
                return k + 1 < all.Count ? new Cell(all[k + 1]) : null;
            }
        }

        public object VerticalAlignment { get { return Com.I(Mark.Cell.CellProps["VerticalAlignment"]); } set { Mark.Cell.CellProps["VerticalAlignment"] = Com.I(value); Story.Changed(); } }
        public object Width { get { return Com.F(Mark.Cell.CellProps["Width"], 100f); } set { Mark.Cell.CellProps["Width"] = Com.F(value); Story.Changed(); } }
        public object Height { get { return new Row(Table, RowCells).Height; } set { new Row(Table, RowCells).Height = value; } }
        public bool MergeCells { get { return Com.I(Mark.Cell.CellProps["Merged"]) != 0; } }
        public Shading Shading { get { return new Shading(Mark.Cell.CellProps, Story.Doc); } }
        public Borders Borders { get { return new Borders(new CellBorderHost(this), "Border"); } }

        public void Select() { Range.Select(); }

        /// <summary>Merge this cell with MergeTo (same row): the text joins, the others' marks leave the row.</summary>
        public void Merge(Cell MergeTo)
        {
            // Word can merge a rectangular block across rows. Here a MergeTo in another row gives
            // IndexOf -1, so b <= a and the call returns with no change and no error.
            var row = RowCells;
            int a = row.IndexOf(Mark), b = row.IndexOf(MergeTo.Mark);
            if (b <= a) return;
            for (int k = b; k > a; k--)
            {
                Ch m = row[k];
                int at = Story.IndexOf(m);
                row.RemoveAt(k);
                Story.Delete(at, at + 1, true);
            }
            Mark.Cell.CellProps["Merged"] = 1;
            Mark.Cell.CellProps["Span"] = b - a + 1;
        }

        /// <summary>Borders as Word shows them on a cell: its own, else the table's outer or inside lines.</summary>
        private sealed class CellBorderHost : FormatHost
        {
            private readonly Cell _c;
            public CellBorderHost(Cell c) { _c = c; }

            public override object Get(string key)
            {
                object own = _c.Mark.Cell.CellProps[key];
                if (own != null) return own;
                var m = System.Text.RegularExpressions.Regex.Match(key, @"^Border(-?\d+)(\w+)$");
                if (!m.Success) return null;
                int which = int.Parse(m.Groups[1].Value);
                int row = _c.RowIndex, col = _c.ColumnIndex;
                int rows = _c.Table.Rows.Count, cols = _c.RowCells.Count;
                int mapped = which;
                if (which == -1 && row > 1) mapped = -5;
                if (which == -3 && row < rows) mapped = -5;
                if (which == -2 && col > 1) mapped = -6;
                if (which == -4 && col < cols) mapped = -6;
                return _c.Table.Borders["Border" + mapped + m.Groups[2].Value];
            }

            public override void Set(string key, object value)
            {
                // A cell's inside lines are those of its edges that lie inside the table.
                var m = System.Text.RegularExpressions.Regex.Match(key, @"^Border-([56])(\w+)$");
                if (!m.Success) _c.Mark.Cell.CellProps[key] = value;
                else if (m.Groups[1].Value == "5")
                {
                    if (_c.RowIndex > 1) _c.Mark.Cell.CellProps["Border-1" + m.Groups[2].Value] = value;
                    if (_c.RowIndex < _c.Table.Rows.Count) _c.Mark.Cell.CellProps["Border-3" + m.Groups[2].Value] = value;
                }
                else
                {
                    if (_c.ColumnIndex > 1) _c.Mark.Cell.CellProps["Border-2" + m.Groups[2].Value] = value;
                    if (_c.ColumnIndex < _c.RowCells.Count) _c.Mark.Cell.CellProps["Border-4" + m.Groups[2].Value] = value;
                }
                _c.Story.Changed();
            }
        }
    }

    public partial class Shading
    {
        private readonly Props _p;
        private readonly Document _doc;
        internal Shading(Props p, Document doc) { _p = p; _doc = doc; }
        public object BackgroundPatternColor { get { return Com.I(_p["ShadingBack"], -16777216); } set { _p["ShadingBack"] = Com.I(value); _doc.Touch(); } }
        public object ForegroundPatternColor { get { return Com.I(_p["ShadingFore"], -16777216); } set { _p["ShadingFore"] = Com.I(value); _doc.Touch(); } }
        public object Texture { get { return Com.I(_p["ShadingTexture"]); } set { _p["ShadingTexture"] = Com.I(value); _doc.Touch(); } }
    }
}
