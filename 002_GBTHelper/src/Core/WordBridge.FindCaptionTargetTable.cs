/*
 * Finds the Word table that a caption at the selection belongs to, or returns null when no table
 * qualifies or a COM call throws.
 */
using System;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        private static dynamic FindCaptionTargetTable(dynamic doc, dynamic sel)
        {
            try
            {
                // A table inside the selection wins outright; Word collections are 1-based.
                if ((int)sel.Tables.Count > 0) return sel.Tables[1];
                int selStart = (int)sel.Range.Start;
                dynamic best = null;
                int bestStart = int.MaxValue;
                int n = (int)doc.Tables.Count;
                for (int i = 1; i <= n; i++)
                {
                    dynamic t = doc.Tables[i];
                    int start = (int)t.Range.Start;
                    // Keeps the earliest table starting at or after the selection.
                    if (start >= selStart && start < bestStart)
                    {
                        // Skips tables whose span from the selection covers more than two
                        // paragraphs.
                        if ((int)doc.Range(selStart, start).Paragraphs.Count <= 2)
                        {
                            best = t;
                            bestStart = start;
                        }
                    }
                }
                return best;
            }
            catch (Exception ex)
            {
                Diag.Log("WordBridge：查找表题所属表格失败：" + ex.Message);
                return null;
            }
        }
    }
}
