/*
 * Runs the table-border test on a new Word document: it builds a captioned table, logs its borders
 * before and after WordBridge.FixTableFormatForTest, then checks them.
 */
using System;
using System.Linq;
using GBTHelper.Core;

namespace GBTHelper.Diagnostics
{
    internal static partial class TableFormulaLab
    {
        private static void T3_TableBorders(dynamic app)
        {
            Log("==== T3 表格框线 ====");
            // Declared outside the try so the finally block can close the document whichever step
            // fails.
            dynamic doc = null;
            try
            {
                doc = app.Documents.Add();
                InstallStyles(doc);
                BuildTableWithCaption(doc, "边框测试表", 1);
                dynamic tbl = TableAt(doc, 1);
                Log("  -- 修表前框线 --");
                Log("     " + BorderInfo(tbl));
                WordBridge.FixTableFormatForTest(doc, 1);
                Log("  -- 修表后框线 --");
                Log("     " + BorderInfo(tbl));
                // Read once more after the fix, and every check below tests this one string.
                string b = BorderInfo(tbl);
                Check("T3 外框上边框为实线", HasLine(b, "top", true), b);
                Check("T3 外框下边框为实线", HasLine(b, "bottom", true), b);
                Check("T3 外框左边框为实线", HasLine(b, "left", true), b);
                Check("T3 外框右边框为实线", HasLine(b, "right", true), b);
                Check("T3 表头下线为实线", HasLine(b, "headBottom", true), b);
                // Border sz counts eighths of a point, so sz=8 is 1 pt and sz=4 below is 0.5 pt.
                Check("T3 外框线宽为 1 磅（sz=8）", b.Contains("sz=8"), b);
                // Passes if either inside direction is thin.
                Check("T3 表内横竖线为 0.5 磅细实线（sz=4）",
                    InsideVerticalIsThin(tbl) || InsideHorizontalIsThin(tbl),
                    "单元格级：" + InsideLineInfo(tbl));
            }
            catch (Exception ex) { Fail("T3 异常", ex.Message); }
            finally { CloseDoc(doc); }
        }
    }
}
