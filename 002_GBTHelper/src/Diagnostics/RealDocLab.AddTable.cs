/*
 * Adds a three-by-three table at the Word selection through late-bound COM calls, fills it with
 * fixed sample rows, and then puts the cursor after it. Errors are logged instead of thrown.
 */
using System;
using System.Windows.Forms;

namespace GBTHelper.Diagnostics
{
    internal static partial class RealDocLab
    {
        private static void AddTable(object app)
        {
            try
            {
                dynamic doc = ((dynamic)app).ActiveDocument;
                dynamic sel = ((dynamic)app).Selection;
                // Collapsing to the end first means the table replaces no selected text.
                sel.Collapse(0);
                dynamic table = doc.Tables.Add(sel.Range, 3, 3);
                // With this inner catch, a failed cell write still lets the cursor move past the
                // table.
                try
                {
                    table.Cell(1, 1).Range.Text = "项目"; table.Cell(1, 2).Range.Text = "指标"; table.Cell(1, 3).Range.Text = "试验方法";
                    table.Cell(2, 1).Range.Text = "含量"; table.Cell(2, 2).Range.Text = "≥98.0 %"; table.Cell(2, 3).Range.Text = "本文件 5.2";
                    table.Cell(3, 1).Range.Text = "水分"; table.Cell(3, 2).Range.Text = "≤1.0 %"; table.Cell(3, 3).Range.Text = "GB/T 6435";
                }
                catch (Exception ex) { Log("填表失败：" + ex.Message); }
                // Selecting the empty range at the table's end makes later input land after the
                // table.
                doc.Range((int)table.Range.End, (int)table.Range.End).Select();
            }
            catch (Exception ex) { Log("插表失败：" + ex.Message); }
        }
    }
}
