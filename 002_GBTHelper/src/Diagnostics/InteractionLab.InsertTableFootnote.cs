/*
 * Builds a small Word test case: it adds a 2×2 table at the document end, writes and selects its
 * first cell, then lets WordBridge insert a table footnote and reports the outcome.
 */
#nullable disable

using System;
using System.Linq;
using GBTHelper.Core;

namespace GBTHelper.Diagnostics
{
    internal static partial class InteractionLab
    {
        /// <summary>文末插入 2×2 表格, 首格写表头并选中, 再插入表格脚注。</summary>
        public static string InsertTableFootnote()
        {
            var app = WordBridge.Application;
            if (app == null) return "✗ 没拿到 Word";
            dynamic doc = app.ActiveDocument;
            // Unit 6 is Word's whole-story unit, so the table is added at the end of the document.
            app.Selection.EndKey(6);
            dynamic table = doc.Tables.Add(app.Selection.Range, 2, 2);
            table.Cell(1, 1).Range.Text = "附录表头";
            // The selection stays inside the table for the bridge call that follows.
            table.Cell(1, 1).Range.Select();
            string msg;
            // The bridge's result picks the ✔ or ✗ prefix, and its message is appended in both
            // cases.
            return $"{(GBTHelper.Core.WordBridge.InsertTableFootnote(out msg) ? "✔ " : "✗ ")}{msg}";
        }
    }
}
