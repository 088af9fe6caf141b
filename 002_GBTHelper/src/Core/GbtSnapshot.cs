/*
 * Holds a snapshot of a document's paragraphs, tables and sections as plain data objects that
 * other code fills in. Paragraphs keep their text, style and formatting values, plus their COM
 * paragraph object. Tables keep their COM table object and read cells, format and floating state
 * from it lazily, only when first asked. Each lazy read logs or absorbs its failure and returns
 * null or false instead of throwing.
 */
using System;

namespace GBTHelper.Core
{
    // ----------------------------------------------------------------------
    // 文档快照：段落、表格与节的数据
    // ----------------------------------------------------------------------

    internal sealed class DocParagraph
    {
        public int Number;
        public string StyleName = string.Empty;
        public bool HasDirectFormat;
        public bool HasEdgeSpace;
        public string Alignment = string.Empty;
        public string Text = string.Empty;
        public int RangeStart = -1;
        /// <summary>
        /// The numeric format fields start at -1, which a real indent, spacing or level value of
        /// zero cannot be confused with.
        /// </summary>
        public float LeftIndent = -1;
        public float FirstLineIndent = -1;
        public float RightIndent = -1;
        public float SpaceBefore = -1;
        public float SpaceAfter = -1;
        public int OutlineLevel = -1;
        public int HeadingLevel = -1;
        public string ListNumber = string.Empty;
        public object ParagraphFormat;
        public bool IsCaptionOrFront;
        // COM 段落对象
        public object Native;

        /// <summary>
        /// Only a zero-length string counts as empty, so text of only spaces is not empty.
        /// </summary>
        public bool IsEmpty { get { return Text.Length == 0; } }
        /// <summary>
        /// Produces a debugging label such as "#3 [Normal] Scope" from the number, style and text.
        /// </summary>
        public override string ToString() { return "#" + Number + " [" + StyleName + "] " + Text; }
    }

    internal sealed class ParagraphContext
    {
        public string ClauseId = string.Empty;
        public string ClauseTitle = string.Empty;
        public string LocationLabel = string.Empty;
    }

    internal sealed class TableRange
    {
        public int Start;
        public int End;
        public int Index;
        // COM 表格对象，运行时以 dynamic 访问。
        internal object TableObject;
        public TableFormat Format;
        private bool _floatingChecked;
        private bool _isFloating;
        private TableCells _cells;
        private bool _cellsChecked;

        /// <summary>
        /// The checked flag is set before the capture runs, so a null object or a failed capture is
        /// cached as null and never retried on later calls.
        /// </summary>
        internal TableCells EnsureCells()
        {
            if (_cellsChecked) { return _cells; }
            _cellsChecked = true;
            if (TableObject == null) { return null; }
            try { _cells = DocSnapshot.CaptureTableCells(TableObject); }
            catch (Exception ex)
            {
                Diag.Log("DocSnapshot：惰性采集表格单元格失败：" + ex.Message);
                _cells = null;
            }
            return _cells;
        }

        // Rows.WrapAroundText 非零即为浮动表格；读取失败时按普通表格处理。
        public bool IsFloatingTable
        {
            get
            {
                if (!_floatingChecked)
                {
                    _floatingChecked = true;
                    // A null TableObject makes the dynamic access throw, which the catch turns
                    // into false, and that answer is cached like any other.
                    try { _isFloating = (int)((dynamic)TableObject).Rows.WrapAroundText != 0; }
                    catch { _isFloating = false; }
                }
                return _isFloating;
            }
        }

        /// <summary>
        /// No checked flag is kept here, so when the capture fails or returns null, Format stays
        /// null and the next call tries again.
        /// </summary>
        internal TableFormat EnsureFormat()
        {
            if (Format != null) { return Format; }
            if (TableObject == null) { return null; }
            try { Format = DocSnapshot.CaptureTableFormat(TableObject); }
            catch (Exception ex)
            {
                Diag.Log("DocSnapshot：惰性采集表格格式失败：" + ex.Message);
                Format = null;
            }
            return Format;
        }
    }

    internal sealed class TableFormat
    {
        public float HeaderFontSize;
        public float BodyFontSize;
        public string HeaderFontName = string.Empty;
        public string BodyFontName = string.Empty;
        public int HeadBottomWidth = -1;
        public int InsideVerticalWidth = -1;
        public int InsideHorizontalWidth = -1;
        public int OuterLeftWidth = -1;
        public int OuterTopWidth = -1;
    }

    internal sealed class TableCells
    {
        public int Rows;
        public int Columns;
        public string[,] Texts;
        public bool[,] Merged;
    }

    internal sealed class SectionRange
    {
        public int Start;
        public int End;
        public bool Found;
        /// <summary>
        /// Length is End minus Start, for example Start 100 and End 250 give 150.
        /// </summary>
        public int Length { get { return End - Start; } }
    }
}
