/*
 * Appends a caption paragraph and an empty anchor paragraph to a Word document, adds a
 * rows-by-cols table at the anchor, fills it with seed-based text and returns its table index, or
 * -1 on failure.
 */
using System;

namespace GBTHelper.Diagnostics
{
    internal static partial class InteractionLab
    {
        // 在文档末尾插入表格：先补表题段落，再在末段插表，按 doc.Tables[idx] 填单元格。
        private static int InsertTableAtEnd(dynamic doc, string caption,
            int rows, int cols, int seed)
        {
            try
            {
                // 先补一段正文
                AppendParagraph(doc, caption, null);
                // The table goes into this empty paragraph, so the caption stays separate; an
                // index below 1 aborts.
                int lastPara = AppendParagraph(doc, string.Empty, null);
                if (lastPara < 1) { return -1; }
                dynamic anchor = doc.Paragraphs[lastPara].Range;
                doc.Tables.Add(anchor, rows, cols);
                // The new table is read back at index Tables.Count.
                int tc = Convert.ToInt32(doc.Tables.Count);
                dynamic t = doc.Tables[tc];
                // 用 seed 填内容
                for (int r = 1; r <= rows; r++)
                {
                    for (int c = 1; c <= cols; c++)
                    {
                        // Row 1 holds headers; with seed 7, row 2, column 3 yields "数据7-23".
                        string txt = r == 1 ? "项目" + c : "数据" + seed + "-" + r + c;
                        // A failed cell is logged and skipped, so the remaining cells still get
                        // filled.
                        try { t.Cell(r, c).Range.Text = txt; } catch (Exception ex)
                        { Diag.Log("静默忽略 [InsertTableAtEnd 填单元格]：" + ex.Message); }
                    }
                }
                return tc;
            }
            catch (Exception ex)
            {
                Diag.Log("InteractionLab：InsertTableAtEnd 失败：" + ex.Message);
                return -1;
            }
        }
    }
}
