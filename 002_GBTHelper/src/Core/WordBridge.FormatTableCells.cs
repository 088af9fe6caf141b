/*
 * Formats every cell of a Word table through late-bound COM calls, one cell at a time. Each cell's
 * text is cleaned, an empty cell gets a dash placeholder, and then a table-cell style plus fixed
 * font, size, alignment and indent settings are applied. Two flags record problems found along the
 * way: a slash in a first-row cell, and a cell reading exactly "同上" or "同左". After the loop, each
 * flag adds one note to the caller's skipped list. The method returns the cell count, or 0 when
 * that count can't be read.
 */
using System;
using System.Collections.Generic;

namespace GBTHelper.Core {
    internal static partial class WordBridge {
        // 逐格套用"表格单元格文字"样式。
        // 对表头(跨行合并)取不到的格跳过，不影响整体。
        // 逐格处理（清理文字 + 应用样式）。返回表格的单元格总数。
        private static int FormatTableCells(object table, List<string> skipped) {
            int count = 0;
            bool headerDiagonal = false;
            bool hasDittoMark = false;
            // If the cell count itself can't be read, no cell is formatted and the skipped list is
            // left unchanged.
            try { count = (int)(((dynamic)table).Range.Cells.Count); }
            catch { return 0; }
            // Word's Cells collection is 1-based, so a table of 12 cells is visited as i = 1
            // through 12 inclusive.
            for (int i = 1; i <= count; i++) {
                try {
                    // A failure here or anywhere below is logged and only this cell is skipped, so
                    // one merged cell doesn't stop the rest.
                    dynamic cell = ((dynamic)table).Range.Cells[i];
                    int row0 = 1;
                    // If RowIndex can't be read, row0 stays 1, so the cell is still checked as a
                    // header cell.
                    try { row0 = (int)cell.RowIndex; } catch (Exception e1) { Diag.Log("静默忽略 [WordBridge.cs:2675 (int)cell.RowIndex 失败]：" + e1.Message); }

                    string txt = WordBridge.CleanParagraphText(Convert.ToString(cell.Range.Text)).Trim();
                    if (txt.Length == 0) {
                        // txt is updated to the dash too, so the checks below see the same text as
                        // the cell.
                        WordBridge.SetCellText(cell, "—");
                        txt = "—";
                    } else {
                        if (row0 == 1) {
                            // Both the ASCII slash and the full-width slash count.
                            if (txt.IndexOf('/') >= 0 || txt.IndexOf('／') >= 0)
                                headerDiagonal = true;
                        }
                        // Only exact matches after trimming count, so "同上。" would not set the
                        // flag.
                        if (txt == "同上" || txt == "同左") hasDittoMark = true;
                    }

                    try { WordBridge.ApplyTableCellStyle(cell); } catch (Exception e2) { Diag.Log("静默忽略 [WordBridge.cs:2692 ApplyTableCellStyle(cell) 失败]：" + e2.Message); }
                    // Each setting has its own try, so one failure doesn't block the others.
                    // Because these run after ApplyTableCellStyle, they take precedence over
                    // whatever the style set for the same properties.
                    try { cell.Range.Font.Name = "宋体"; } catch (Exception e3) { Diag.Log("静默忽略 [WordBridge.cs:2693 cell.Range.Font.Name 失败]：" + e3.Message); }
                    try { cell.Range.Font.NameFarEast = "宋体"; } catch (Exception e4) { Diag.Log("静默忽略 [WordBridge.cs:2694 cell.Range.Font.NameFarEast 失败]：" + e4.Message); }
                    try { cell.Range.Font.Size = 9f; } catch (Exception e5) { Diag.Log("静默忽略 [WordBridge.cs:2695 cell.Range.Font.Size 失败]：" + e5.Message); }
                    try { cell.Range.Font.Bold = 0; } catch (Exception e6) { Diag.Log("静默忽略 [WordBridge.cs:2696 cell.Range.Font.Bold 失败]：" + e6.Message); }
                    // In Word's object model, 1 means centered: horizontally for the paragraph
                    // here, and vertically for the cell further down.
                    try { cell.Range.ParagraphFormat.Alignment = 1; } catch (Exception e7) { Diag.Log("静默忽略 [WordBridge.cs:2697 cell.Range.ParagraphFormat.Alignment 失败]：" + e7.Message); }
                    try { cell.Range.ParagraphFormat.LeftIndent = 0; } catch (Exception e8) { Diag.Log("静默忽略 [WordBridge.cs:2698 cell.Range.ParagraphFormat.LeftIndent 失败]：" + e8.Message); }
                    try { cell.Range.ParagraphFormat.FirstLineIndent = 0; } catch (Exception e9) { Diag.Log("静默忽略 [WordBridge.cs:2699 cell.Range.ParagraphFormat.FirstLineIndent 失败]：" + e9.Message); }
                    try { cell.Range.ParagraphFormat.CharacterUnitFirstLineIndent = 0; } catch (Exception e10) { Diag.Log("静默忽略 [WordBridge.cs:2700 cell.Range.ParagraphFormat.CharacterUnitFirstLineIndent 失败]：" + e10.Message); }
                    try { cell.VerticalAlignment = 1; } catch (Exception e11) { Diag.Log("静默忽略 [WordBridge.cs:2701 cell.VerticalAlignment 失败]：" + e11.Message); }
                } catch (Exception e12) { Diag.Log("静默忽略 [WordBridge.cs:2703 合并单元格等取不到的格跳过]：" + e12.Message); }
            }
            // Each note is added at most once per table, however many cells triggered it.
            if (headerDiagonal)
                skipped.Add("表头含斜线，应改为分行表头或单位行（未自动改写）");
            if (hasDittoMark)
                skipped.Add("表中出现“同上/同左”，应重复具体内容或通栏表示");
            return count;
        }
    }
}
