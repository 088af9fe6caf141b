// Stand-in for Word's object model (Microsoft.Office.Interop.Word): Selection, the insertion point or the
// selected span of the active document. Moving it raises WindowSelectionChange. Not Word itself.
using System;

namespace Microsoft.Office.Interop.Word
{
    public partial class Selection : Range
    {
        internal Selection(Story story, int start, int end) : base(story, start, end) { }

        internal override void Moved()
        {
            Doc.App.SelectRange(new Range(Story, S, E));
        }

        /// <summary>wdSelectionIP (1) for an insertion point, wdSelectionNormal (2) otherwise.</summary>
        public object Type { get { return S == E ? 1 : 2; } }

        public Range Range { get { return new Range(Story, S, E); } }

        public override void Select() { }

        public void TypeText(string Text)
        {
            Story.Delete(S, E);
            E = S;
            Story.Insert(S, Text, RunAt(S), this);
            S = E;
            Moved();
        }

        public void TypeParagraph() { TypeText("\r"); }

        public void SplitTable()
        {
            Ch m = Story.CellMarkAt(S);
            if (m.Cell == null) throw Com.Fail("此命令无效，因为所选内容不在表格中。");
            new Table(m.Cell.Table).Split(m.Cell.Table.Rows.FindIndex(r => r.Contains(m)) + 1);
        }

        public void ClearCharacterDirectFormatting() { new RangeFontHost(this).Reset(); }

        public void ClearParagraphDirectFormatting() { new RangeParaHost(this).Reset(); }

        /// <summary>
        /// Word moves to the start or end of the displayed line for the default unit and returns
        /// how far the selection moved. Here HomeKey and EndKey use the paragraph's bounds instead
        /// and return 1.
        /// </summary>
        public int HomeKey(object Unit = null, object Extend = null)
        {
            int unit = Com.I(Unit, 5);
            int target = unit == 6 ? 0 : Story.ParagraphStartAt(S);
            if (Com.I(Extend) != 0) S = target; else { S = target; E = target; }
            Moved();
            return 1;
        }

        public int EndKey(object Unit = null, object Extend = null)
        {
            int unit = Com.I(Unit, 5);
            int target = unit == 6 ? Story.Length - 1 : Story.ParagraphEnds[Story.ParagraphIndexAt(Math.Max(S, E - 1)) - 1];
            if (Com.I(Extend) != 0) E = target; else { S = target; E = target; }
            Moved();
            return 1;
        }
    }
}
