/*
 * Inserts a 2x2 sample table at the Word cursor through late-bound COM, fills its cells, then
 * places the cursor after it, logging failures instead of throwing.
 */
using System;

namespace GBTHelper.Diagnostics {
    internal static partial class AnnexRenumberLab {
        /// <summary>在当前选区光标处插入示例表格</summary>
        private static void AddTable(dynamic app) {
            try {
                dynamic doc = app.ActiveDocument;
                dynamic sel = app.Selection;
                // Collapsing first keeps the new table from replacing any selected text.
                sel.Collapse(0); // wdCollapseEnd
                dynamic rng = doc.Tables.Add(sel.Range, 2, 2);

                // A failed cell fill is logged here, so the cursor still moves past the table.
                try {
                    // 填表头
                    rng.Cell(1,1).Range.Text = "项目";
                    rng.Cell(1,2).Range.Text = "指标";
                    rng.Cell(2,1).Range.Text = "甲";
                    rng.Cell(2,2).Range.Text = "1";
                } catch(Exception e) {
                    Log($"填表内容失败：{e.Message}");
                }

                // 光标移到表格之后
                doc.Range((int)rng.Range.End, (int)rng.Range.End).Select();
            } catch(Exception h) {
                Log($"插表失败：{h.Message}");
            }
        }
    }
}
