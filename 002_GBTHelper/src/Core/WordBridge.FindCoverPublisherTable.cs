/*
 * Scans a Word document's tables through late-bound calls and returns the last one whose range
 * reports 1 for Information(2), or null if none matches.
 */
using System;
using System.Windows.Forms;
using Word = Microsoft.Office.Interop.Word;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        private static object FindCoverPublisherTable(object doc)
        {
            object result = null;
            int count = (int)((dynamic)doc).Tables.Count;
            // Word collections start at 1, so the loop runs from 1 through Count inclusive.
            for (int i = 1; i <= count; i++)
            {
                // A table whose lookup throws is skipped, and the scan goes on.
                try
                {
                    object candidate = ((dynamic)doc).Tables[i];
                    if ((int)((dynamic)candidate).Range.Information(2) == 1)
                    {
                        // There is no break, so a later match replaces an earlier one.
                        result = candidate;
                    }
                }
                catch
                {
                }
            }
            return result;
        }
    }
}
