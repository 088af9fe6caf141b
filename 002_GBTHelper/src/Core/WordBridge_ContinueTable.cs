/*
 * Writes a continuation caption (续表题) into the paragraph at the cursor, numbered after the nearest
 * table that comes before the cursor. The method gets the active document and opens an edit gate
 * on it. Inside the gate it works out which paragraph to write to and which table came before it.
 * It checks that this paragraph is empty or already holds a continuation caption, then formats the
 * caption there. Each failure returns false with a message for the user, and exceptions are also
 * logged.
 */
using System;
using System.Linq;

namespace GBTHelper.Core
{
    /// <summary>
    /// Word 文档桥接 —— 将与 Word COM 交互的操作集中于此。
    /// </summary>
    internal static partial class WordBridge
    {
        /// <summary>
        /// Returns true on success; on every return path, success or failure, message is set to
        /// text for the user.
        /// </summary>
        public static bool ContinueTableCaption(out string message)
        {
            message = null;
            dynamic app = Application;
            if (app == null)
            {
                message = "无法访问 " + HostName + "。";
                return false;
            }

            dynamic activeDoc;
            // Reading ActiveDocument can throw through COM, and the edit gate needs the document,
            // so that failure is reported before the gate opens.
            try
            {
                activeDoc = app.ActiveDocument;
            }
            catch (Exception ex)
            {
                message = "表格续编号失败：" + ex.Message;
                Diag.Log("WordBridge：" + message);
                return false;
            }

            // The gate object is disposed when the block ends, whichever return is taken.
            using (EditGate(activeDoc))
            {
                try
                {
                    dynamic doc = app.ActiveDocument;
                    dynamic selection = app.Selection;
                    var selectionStart = (int)selection.Start;
                    dynamic currentTable = null;
                    int cursorParaIndex;
                    dynamic previousTable;
                    if ((int)selection.Tables.Count > 0)
                    {
                        currentTable = selection.Tables[1];
                        // Counting paragraphs from 0 to the table's start gives the paragraph just
                        // above the table: with two paragraphs before it, the index is 2.
                        cursorParaIndex = (int)doc.Range(0, currentTable.Range.Start).Paragraphs.Count;
                        previousTable = FindPreviousTable(doc, (int)currentTable.Range.Start);
                    }
                    else
                    {
                        dynamic paragraph = selection.Paragraphs[1];
                        // Outside a table, counting up to the current paragraph's end gives the
                        // index of the cursor's own paragraph.
                        cursorParaIndex = (int)doc.Range(0, paragraph.Range.End).Paragraphs.Count;
                        previousTable = FindPreviousTable(doc, selectionStart);
                    }
                    if (previousTable == null)
                    {
                        message = "光标之前没有表格，无法自动生成续表题。";
                        return false;
                    }

                    if (cursorParaIndex < 1 || cursorParaIndex > (int)doc.Paragraphs.Count)
                    {
                        message = "找不到可写入续表题的空段，请把光标放到续表上方的空段中。";
                        return false;
                    }
                    string captionPrefix = BuildContinuationText(doc, previousTable);
                    string currentText = CleanParagraphText(GetParagraphText(doc, cursorParaIndex)).Trim();
                    // Text that is already a continuation caption is accepted, so running the
                    // command again rewrites it, while any other text is left alone.
                    if (currentText.Length > 0 && !Patterns.ContinuationLine.IsMatch(currentText) && !IsContinuationCaption(currentText))
                    {
                        message = "当前段已有文字“" + currentText + "”。请把光标放到续表上方的空段，或先删除旧内容。";
                        return false;
                    }
                    // The annex flag can only be true when the cursor is inside a table; otherwise
                    // it stays false.
                    bool isAnnex = currentTable != null && IsTableInAnnex(doc, currentTable);
                    string error;
                    if (!ApplyTableCaptionFormat(doc, cursorParaIndex, captionPrefix, true, isAnnex, false, out error))
                    {
                        message = "续表题写入失败：" + (error ?? "未知错误");
                        return false;
                    }
                    message = "已按上一张表生成「" + captionPrefix + "」。";
                    return true;
                }
                catch (Exception ex)
                {
                    message = "表格续编号失败：" + ex.Message;
                    Diag.Log("WordBridge：" + message);
                    return false;
                }
            }
        }
    }
}
