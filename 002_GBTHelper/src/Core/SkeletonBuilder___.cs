/*
 * Finds the document's cover name by scanning its content controls through late binding for one
 * tagged StdName, ignoring case, and returning its cleaned text, or empty on no match or error;
 * SameName compares two names after the same cleaning.
 */
using System;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Office.Tools.Word;
using Microsoft.Office.Interop.Word;
using W = Microsoft.Office.Interop.Word;

namespace GBTHelper.Core
{
    internal static partial class SkeletonBuilder
    {
        private static string CoverNameFromControls(object doc)
        {
            try
            {
                dynamic ccs = ((dynamic)doc).ContentControls;
                int count = (int)ccs.Count;
                // Word collections are 1-based, so the loop runs from 1 to Count inclusive.
                for (int c = 1; c <= count; c++)
                {
                    dynamic cc = ccs[c];
                    string tag;
                    // A Tag read that throws counts as an empty tag, so that control is skipped.
                    try { tag = (Convert.ToString(cc.Tag) ?? string.Empty); }
                    catch { tag = string.Empty; }
                    if (!string.Equals(tag, "StdName", StringComparison.OrdinalIgnoreCase)) continue;
                    string t = CleanCoverName(Convert.ToString(cc.Range.Text) ?? string.Empty);
                    // A StdName control whose text cleans to empty is passed over, and the search
                    // moves on to the next match.
                    if (t.Length > 0) return t;
                }
            }
            catch (Exception e) { Diag.Log("SkeletonBuilder：读封面名称控件失败：" + e.Message); }
            return string.Empty;
        }

        private static bool SameName(string a, string b)
        {
            // Both sides are cleaned first, then compared exactly, so case differences still
            // count.
            return string.Equals(CleanCoverName(a), CleanCoverName(b), StringComparison.Ordinal);
        }
    }
}
