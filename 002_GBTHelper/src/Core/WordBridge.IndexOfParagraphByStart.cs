/*
 * Finds the 1-based index of the Word paragraph whose range starts exactly at the given offset,
 * returning -1 if none matches or the late-bound access throws.
 */
using System;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        private static int IndexOfParagraphByStart(dynamic doc, int startOffset)
        {
            try
            {
                int count = Convert.ToInt32(doc.Paragraphs.Count);
                // Word paragraph indexes are 1-based, so the loop runs from 1 through Count
                // inclusive.
                for (int index = 1; index <= count; index++)
                {
                    if (Convert.ToInt32(doc.Paragraphs[index].Range.Start) == startOffset)
                    {
                        return index;
                    }
                }
            }
            catch (Exception e)
            {
                Diag.Log("WordBridge：段落下标回算失败：" + e.Message);
            }
            return -1;
        }
    }
}
