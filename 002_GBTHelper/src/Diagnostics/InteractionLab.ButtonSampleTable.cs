/*
 * Moves the Word selection, inserts a 3-by-3 table there, labels every cell with its row and
 * column, and returns a status string with the document's table count.
 */
using System;

namespace GBTHelper.Diagnostics
{
    internal static partial class InteractionLab
    {
        private sealed partial class LabButtonContext
        {
            internal string AddSampleTable()
            {
                ((dynamic)app).Selection.EndKey(6);
                dynamic sampleTable = ((dynamic)doc).Tables.Add(((dynamic)app).Selection.Range, 3, 3);
                for (int i = 1; i <= 3; i++)
                {
                    for (int j = 1; j <= 3; j++)
                    {
                        dynamic tableCell = sampleTable.Cell(i, j);
                        // Word cell indices start at 1, so cell (2,3) gets the prefix followed by
                        // "23".
                        tableCell.Range.Text = "单元格" + i.ToString() + j.ToString();
                    }
                }
                // The count includes every table in the document, not only the one just added.
                return "✔ 表数 " + Convert.ToInt32(((dynamic)doc).Tables.Count);
            }
        }
    }
}
