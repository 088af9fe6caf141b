/*
 * Reads one paragraph's font size and name from a late-bound document and returns them as text,
 * reporting any failure as a message instead of throwing.
 */
using System;
namespace GBTHelper.Diagnostics
{
    internal static partial class TableFormulaLab
    {
        private static string RangeFontSize(dynamic doc, int index)
        {
            try
            {
                dynamic paragraph = doc.Paragraphs[index];
                return "size=" + Convert.ToString(paragraph.Range.Font.Size) + " name=" + Convert.ToString(paragraph.Range.Font.Name);
            }
            catch (Exception ex)
            {
                // Any exception, including a bad index or missing member, becomes a returned
                // string.
                return "读取失败:" + ex.Message;
            }
        }
    }
}
