/*
 * Fetches a table by position from a late-bound document object and looks backwards from it for
 * the nearest non-empty paragraph, returning null or -1 instead of throwing.
 */
using System;
using GBTHelper.Core;
using System.IO.Compression;
using System.Windows.Forms;

namespace GBTHelper.Diagnostics
{
    internal static partial class TableFormulaLab
    {
        // -------- 通用 --------
        private static dynamic TableAt(dynamic doc, int ordinal)
        {
            try { return doc.Tables[ordinal]; } catch { return null; }
        }
        private static int FindCaptionIndex(dynamic doc, int tableOrdinal)
        {
            try
            {
                dynamic tbl = doc.Tables[tableOrdinal];
                // The paragraph count of the text before the table is used as the index of the
                // last paragraph preceding it.
                int firstP = (int)doc.Range(0, tbl.Range.Start).Paragraphs.Count;
                // Checks at most ten paragraphs and never goes below 1; for example, firstP = 25
                // checks 25 down to 16.
                for (int i = firstP; i >= 1 && i > firstP - 10; i--)
                {
                    string t = ParaText(doc, i).Trim();
                    if (t.Length > 0) return i;
                }
            }
            catch (Exception ex) { Diag.Log("静默忽略 [TableFormulaLab.cs:545 未注明原因]：" + ex.Message); }
            // -1 means no non-empty paragraph was found in that window, or a call failed.
            return -1;
        }

    }
}
