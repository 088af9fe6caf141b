/*
 * Centers and re-indents the first and last cells of the cover publisher table in a Word document
 * through late-bound COM calls, returning true only when every setting was applied.
 */
using System;
using Word = Microsoft.Office.Interop.Word;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        /// <summary>
        /// 定位标准封二上的发布单位表，并校正其首末单元格的对齐、边距与缩进。
        /// 表格须为 4 列且共 4 个单元格，否则不做处理。
        /// </summary>
        public static bool NormalizeCoverPublisherTable(object doc)
        {
            try
            {
                dynamic d = doc;
                dynamic table = FindCoverPublisherTable(d);
                if (table == null) return false;

                int colCount = Convert.ToInt32(table.Columns.Count);
                dynamic cells = table.Range.Cells;
                // Exactly 4 columns and 4 cells means a single row; any other shape returns false
                // with nothing changed.
                if (colCount != 4 || Convert.ToInt32(cells.Count) != 4) return false;

                dynamic firstCell = cells.Item(1);
                dynamic lastCell = cells.Item(4);

                firstCell.VerticalAlignment = (int)Word.WdCellVerticalAlignment.wdCellAlignVerticalCenter;
                lastCell.VerticalAlignment = (int)Word.WdCellVerticalAlignment.wdCellAlignVerticalCenter;
                firstCell.LeftPadding = (float)0;
                firstCell.RightPadding = (float)0;

                dynamic firstP = firstCell.Range.ParagraphFormat;
                firstP.Alignment = (int)Word.WdParagraphAlignment.wdAlignParagraphCenter;
                // Indents are in points: 0.75 pt × 20 = 15 twips, as the log reports.
                firstP.RightIndent = (float)0.75;

                dynamic lastP = lastCell.Range.ParagraphFormat;
                lastP.Alignment = (int)Word.WdParagraphAlignment.wdAlignParagraphCenter;
                // Negative indents push text past the cell edges: -9.25 pt = -185 twips, -7.35 pt
                // = -147 twips.
                lastP.LeftIndent = (float)(-9.25);
                lastP.RightIndent = (float)(-7.35);

                Diag.Log("WordBridge：发布单位表首末格缩进已校（右 15 / 左 -185 右 -147 twips）");
                return true;
            }
            catch (Exception exOuter)
            {
                // A failure partway leaves earlier cell settings applied even though false is
                // returned.
                Diag.Log("WordBridge：校正发布单位表首末列失败：" + exOuter.Message);
                return false;
            }
        }
    }
}
