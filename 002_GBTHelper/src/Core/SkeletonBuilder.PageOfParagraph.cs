/*
 * Reads a paragraph's page number through late-bound calls on a document, and deletes the annex
 * page nearest the cursor through another overload.
 */
using System;
using System.IO.Compression;
using System.Windows.Forms;

namespace GBTHelper.Core
{
    internal static partial class SkeletonBuilder
    {
        static int PageOfParagraph(dynamic doc, int index)
        {
            // Any failure, such as an out-of-range index, returns 0 instead of throwing.
            try { return Convert.ToInt32(doc.Paragraphs[index].Range.Information(1)); } catch { return 0; }
        }

        public static bool DeleteAnnexPage(dynamic doc, out string message)
        {
            return DeleteAnnexPage(doc, FindAnnexMarkNearCursor(doc), out message);
        }
    }
}
