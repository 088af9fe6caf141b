/*
 * Reads the page number at a Word range's active end through late-bound calls, logging any failure
 * and returning -1 instead.
 */
using System;
using Microsoft.Office.Interop.Word;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        private static int TryGetPageNumber(dynamic range)
        {
            // Any exception, including a failed conversion, yields -1, so callers must treat
            // negative values as unknown.
            try { return Convert.ToInt32(range.Information((int)WdInformation.wdActiveEndPageNumber)); }
            catch (Exception ex) { Diag.Log("WordBridge：读取页码失败：" + ex.Message); return -1; }
        }
    }
}
