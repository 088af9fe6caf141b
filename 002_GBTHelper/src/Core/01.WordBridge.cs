/*
 * Finds the caption slot as a paragraph count from the document start up to the table's start, or
 * to the selection's start when no table is given.
 */
using System;
using Microsoft.Office.Interop.Word;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        private static int CaptionSlotParagraph(object doc, object sel, object table)
        {
            try
            {
                if (table != null)
                {
                    return (int)((dynamic)doc).Range(0, (int)((dynamic)table).Range.Start).Paragraphs.Count;
                }
                return (int)((dynamic)doc).Range(0, (int)((dynamic)sel).Range.Start).Paragraphs.Count;
            }
            catch (Exception ex)
            {
                Diag.Log("WordBridge：定位表题段失败：" + ex.Message);
                // Failures are logged and yield 0 instead of throwing.
                return 0;
            }
        }
    }
}
