/*
 * Exposes internal helpers of the partial WordBridge class. One places the host selection at the
 * start of a numbered table and runs the table-format routine, returning its message. The others
 * forward to the previous-table lookup and the continuation-text builder. Two of them log failures
 * and return text instead of throwing.
 */
using System;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        internal static string FixTableFormatWithMessageForTest(dynamic doc, int tableOrdinal)
        {
            var app = Application;
            if (app == null) return "无法访问 " + HostName;
            try
            {
                dynamic tbl = doc.Tables[tableOrdinal];
                dynamic sel = app.Selection;
                // FixTableFormat takes no table argument, so this collapsed caret at the table's
                // start is the only table context set here.
                sel.SetRange((int)tbl.Range.Start, (int)tbl.Range.Start);
                string message;
                FixTableFormat(out message);
                return message;
            }
            catch (Exception ex)
            {
                Diag.Log("WordBridge：规范表格失败：" + ex.Message);
                return "异常：" + ex.Message;
            }
        }

        internal static dynamic FindPreviousTableForInternalUse(dynamic doc, int beforePosition)
        {
            return FindPreviousTable(doc, beforePosition);
        }
        internal static string BuildContinuationTextForTest(dynamic doc, dynamic table)
        {
            // On failure the caller gets an empty string, which looks the same as a table with no
            // continuation text.
            try { return BuildContinuationText(doc, table); }
            catch (Exception ex) { Diag.Log("WordBridge：续表文本读取失败：" + ex.Message); return string.Empty; }
        }

    }
}
