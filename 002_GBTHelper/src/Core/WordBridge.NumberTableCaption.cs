/*
 * Numbers the caption of the table near the cursor in the active document, or hands off to
 * ContinueTableCaption when the caption slot is a continued-table caption or sits directly under
 * another table. The paragraph that receives the caption is chosen first; if it cannot take a
 * caption, an empty paragraph is inserted above the table. Every write happens inside one undo
 * scope and an edit gate, so all of it can be undone in one step. Failures return false with a
 * user-facing message instead of throwing.
 */
using System;
using GBTHelper.Ui;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        /// <summary>
        /// 给光标附近的表格写表题编号；表题位置紧接在上一张表之后时改走续表题注。
        /// </summary>
        public static bool NumberTableCaption(out string message)
        {
            message = null;

            dynamic app = Application;
            if (app == null)
            {
                message = "无法访问 " + HostName + "。";
                return false;
            }
            // The document count is read before ActiveDocument is used, because ActiveDocument
            // cannot be read when no document is open.
            if ((int)app.Documents.Count == 0)
            {
                message = "请先打开一个文档。";
                return false;
            }

            // Both scopes stay open until the method returns, including the early returns and the
            // continuation call below.
            using (UndoScope.Begin("表编号"))
            using (EditGate(app.ActiveDocument))
            {
                try
                {
                    var doc = app.ActiveDocument;
                    string gateMessage;
                    if (!EnsureWritable(doc, out gateMessage))
                    {
                        message = gateMessage;
                        return false;
                    }

                    var sel = app.Selection;

                    // ---- ① 找光标附近的表格和要写表题的段落 ----
                    dynamic table = FindCaptionTargetTable(doc, sel);
                    int tableParaIndex = CaptionSlotParagraph(doc, sel, table);
                    // A paragraph index below 1 means no caption slot was found.
                    if (tableParaIndex < 1)
                    {
                        message = "找不到可写表题的段落，请把光标放到表格内或表格上方的空段里。";
                        return false;
                    }
                    // This is the cleaned text of the paragraph just above the table, with an
                    // empty result marking the paragraph as free for a caption.
                    string rightAbove = CleanParagraphText(GetParagraphText(doc, tableParaIndex)).Trim();

                    // 表题位置不能用时，在表格前插入一个空段，再取表格正上方那一段
                    if (table != null && !IsCaptionSlotUsable(doc, tableParaIndex, rightAbove))
                    {
                        try
                        {
                            int tableStart = (int)table.Range.Start;
                            // The break goes in one character before the table start, ahead of the
                            // mark that ends the preceding paragraph, which leaves an empty
                            // paragraph next to the table. Math.Max keeps the position at 0 for a
                            // table at the very start of the document.
                            doc.Range(Math.Max(0, tableStart - 1), Math.Max(0, tableStart - 1)).InsertAfter("\r");
                            // Counting the paragraphs from 0 to the table's new start gives the
                            // index of the paragraph directly above it. For example, if the table
                            // now starts at 121, every paragraph before 121 is counted and the
                            // last one is the new empty paragraph.
                            tableParaIndex = (int)doc.Range(0, (int)table.Range.Start).Paragraphs.Count;
                            rightAbove = CleanParagraphText(GetParagraphText(doc, tableParaIndex)).Trim();
                        }
                        catch (Exception insertEx)
                        {
                            message = "表格上方没有空段可写表题，请先插入一个空行：" + insertEx.Message;
                            return false;
                        }
                        // If that paragraph still has text, the insert did not give an empty slot,
                        // so the method stops here instead of overwriting content.
                        if (rightAbove.Length > 0)
                        {
                            message = "表格上方没有空段可写表题，请在表格上方留一个空行后再点。";
                            return false;
                        }
                    }

                    // ---- ② 续表判定：段落本身是续表题注，或是紧挨在上一张表下方的空段 ----
                    bool isContinuation = IsContinuationCaption(rightAbove)
                                          || (rightAbove.Length == 0 && IsTableRightAbove(doc, tableParaIndex));

                    if (isContinuation)
                    {
                        // This result and message are passed on unchanged, and the undo and gate
                        // scopes still cover the call.
                        return ContinueTableCaption(out message);
                    }

                    // With no table found, the method only continues if the slot sits under a
                    // table or is usable on its own.
                    if (table == null && !IsTableRightAbove(doc, tableParaIndex) && !IsCaptionSlotUsable(doc, tableParaIndex, rightAbove))
                    {
                        message = "光标附近没有找到表格。\r\n\r\n请把光标放到表格里面，或者表格上方的那一段（表题要写的位置），再点一次；\r\n要标注续表，就把光标放到两张表中间的那一段。";
                        return false;
                    }

                    // ---- ③ 写入新表题编号 ----
                    if (!ApplyCaptionNumbering(doc, tableParaIndex, false, rightAbove, out message))
                    {
                        // Here message already holds the reason that ApplyCaptionNumbering
                        // returned.
                        return false;
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    // Any exception from the document calls above ends up here, gets logged, and
                    // returns as a message.
                    message = "表编号失败：" + ex.Message;
                    Diag.Log("WordBridge：" + message);
                    return false;
                }
            }
        }
    }
}
