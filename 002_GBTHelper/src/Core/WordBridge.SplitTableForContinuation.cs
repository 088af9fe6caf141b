/*
 * Splits the Word table under the cursor so that the cursor's row and every row after it form a
 * continuation table, then puts a continuation caption in the paragraph just above that new table.
 * Before splitting it reads the original table's first row, both as formatted text and as per-cell
 * plain text. After splitting it finds the continuation table again by the original table's start
 * offset, inserts a copy of that header row, and marks header rows to repeat. Failures at most
 * steps are logged and skipped, so the split can succeed even if the header copy fails; the
 * message says which happened.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO.Compression;
using System.Windows.Forms;

namespace GBTHelper.Core
{
    // 表格续页行操作：把原表从光标所在行之前拆开，在续表前写入续表题，并把原表首行复制为续表的重复表头。
    internal static partial class WordBridge
    {
        public static bool SplitTableForContinuation(out string message)
        {
            string captionError = null;
            message = null;
            dynamic app = WordBridge.Application;
            if (app == null)
            {
                message = "无法访问 " + HostName + "。"; return false;
            }
            // Everything below runs inside the gate returned for the active document, and the gate
            // is disposed on every return path.
            using (WordBridge.EditGate(app.ActiveDocument))
            {
                try
                {
                    dynamic doc = app.ActiveDocument;
                    dynamic selection = app.Selection;
                    if ((int)selection.Tables.Count == 0)
                    {
                        message = "光标不在表格里。请把光标放到要拆到续表的那一行。";
                        return false;
                    }
                    // Only the first table in the selection is used, so the cursor row is taken
                    // from that table.
                    dynamic table = selection.Tables[1];

                    int rowIndex;
                    try
                    {
                        rowIndex = (int)selection.Cells[1].RowIndex;
                    }
                    catch (Exception ex)
                    {
                        // If the row number cannot be read, the code assumes row 2 so it can still
                        // attempt the split instead of stopping.
                        Diag.Log("WordBridge：取当前行号失败，按第 2 行处理：" + ex.Message);
                        rowIndex = 2;
                    }
                    // Row 1 is treated as the header, and splitting before it would move the whole
                    // table away and leave no header behind.
                    if (rowIndex <= 1)
                    {
                        message = "光标已在表首（表头行），再往后放一行才能拆分。";
                        return false;
                    }

                    string caption = BuildContinuationText(doc, table);

                    dynamic headerFormatted = null;
                    try
                    {
                        // Row access can throw in some tables, so the code falls back to the table
                        // range's row collection; if both fail, headerFormatted stays null and no
                        // header copy is attempted later.
                        headerFormatted = table.Rows[1].Range.FormattedText;
                    }
                    catch
                    {
                        try
                        {
                            headerFormatted = table.Range.Rows[1].Range.FormattedText;
                        }
                        catch (Exception ex) { Diag.Log("静默忽略 [WordBridge.cs:1541 headerFmt 失败]：" + ex.Message); }
                    }

                    List<string> headerTexts = new List<string>();
                    try
                    {
                        int columnCount = Convert.ToInt32(table.Columns.Count);
                        for (int col = 1; col <= columnCount; col++)
                        {
                            string cellText = Convert.ToString(table.Cell(1, col).Range.Text) ?? string.Empty;
                            headerTexts.Add(cellText.Replace("\r", string.Empty).Replace("\u0007", string.Empty).Trim());
                        }
                    }
                    catch (Exception ex)
                    {
                        Diag.Log("WordBridge：读取表头文字失败（续表表头可能为空）：" + ex.Message);
                    }

                    // After the split, the original table keeps this start offset, and that is the
                    // only reliable way to find it and its neighbour again.
                    int tableStart = (int)table.Range.Start;
                    bool split = false;
                    try
                    {
                        // Selection.SplitTable breaks the table before the cursor row; Table.Split
                        // with the same row is tried next, and if both fail the command stops.
                        selection.SplitTable();
                        split = true;
                    }
                    catch (Exception ex)
                    {
                        Diag.Log("WordBridge：Selection.SplitTable 失败，改试 Table.Split：" + ex.Message);
                    }
                    if (!split)
                    {
                        try
                        {
                            table.Split(selection.Rows[1]);
                            split = true;
                        }
                        catch (Exception ex)
                        {
                            message = "拆分表格失败：" + ex.Message + "（表格含合并单元格时，请先用「表格工具→布局→拆分表格」手工拆一次）";
                            Diag.Log("WordBridge：" + message);
                            return false;
                        }
                    }

                    dynamic nextTable = null;
                    int tableCount = (int)doc.Tables.Count;
                    // The continuation table is the one right after the table still starting at
                    // tableStart; if that table is last in the document, the fallback below is
                    // used.
                    for (int k = 1; k <= tableCount; k++)
                    {
                        if ((int)doc.Tables[k].Range.Start == tableStart)
                        {
                            if (k >= tableCount)
                            {
                                break;
                            }
                            nextTable = doc.Tables[k + 1];
                            break;
                        }
                    }
                    if (nextTable == null)
                    {
                        // Fallback: take the first table in document order whose start lies after
                        // the original table's start.
                        for (int k = 1; k <= tableCount; k++)
                        {
                            dynamic candidate = doc.Tables[k];
                            if ((int)candidate.Range.Start > tableStart)
                            {
                                nextTable = candidate;
                                break;
                            }
                        }
                    }
                    if (nextTable == null)
                    {
                        message = "拆分完成，但没找到续表，续表头未生成。";
                        return false;
                    }

                    // Counting paragraphs from the document start up to the continuation table
                    // gives the index of the paragraph just before it. For example, a count of 12
                    // selects Paragraphs[12], the separator left between the two tables.
                    int paragraphIndex = (int)doc.Range(0, nextTable.Range.Start).Paragraphs.Count;
                    dynamic captionParagraph = doc.Paragraphs[paragraphIndex];
                    // End - 1 leaves out the paragraph mark, so writing the caption replaces only
                    // the text and keeps the paragraph itself.
                    dynamic captionRange = doc.Range((int)captionParagraph.Range.Start, (int)captionParagraph.Range.End - 1);
                    string existingText = Convert.ToString(captionRange.Text) ?? string.Empty;
                    if (existingText.Replace("\r", string.Empty).Replace("\u0007", string.Empty).Trim().Length > 0)
                    {
                        // Collapse(1) moves the range to its start. If the paragraph already holds
                        // text, the caption goes in as a new paragraph before it instead of
                        // overwriting it.
                        captionRange.Collapse(1);
                        captionRange.InsertBefore(caption + "\r");
                    }
                    else
                    {
                        captionRange.Text = caption;
                    }
                    // A formatting failure is only logged; the caption text stays in place and the
                    // split still counts as a success.
                    if (!ApplyTableCaptionFormat(doc, paragraphIndex, caption, true, false, false, out captionError))
                    {
                        Diag.Log("WordBridge：续表题格式设置失败：" + captionError);
                    }

                    bool headerCopied = false;
                    if (headerFormatted != null)
                    {
                        try
                        {
                            // Rows.Add with row 1 as the argument inserts a new empty first row;
                            // the saved header texts are then written into it cell by cell,
                            // skipping any cell that fails.
                            nextTable.Rows.Add(nextTable.Rows[1]);
                            for (int k = 0; k < headerTexts.Count; k++)
                            {
                                try
                                {
                                    nextTable.Cell(1, k + 1).Range.Text = headerTexts[k];
                                }
                                catch (Exception ex) { Diag.Log("静默忽略 [续表表头逐格写入]：" + ex.Message); }
                            }
                            // HeadingFormat -1 is Word's True, so this row repeats as a header
                            // when the table spans pages.
                            nextTable.Rows[1].HeadingFormat = -1;
                            headerCopied = true;
                        }
                        catch (Exception ex)
                        {
                            Diag.Log("WordBridge：续表表头复制失败：" + ex.Message);
                        }
                    }

                    try
                    {
                        doc.Tables[1].Rows[1].HeadingFormat = -1;
                    }
                    catch (Exception ex) { Diag.Log("静默忽略 [WordBridge.cs:1642 拿不到原表句柄时不影响拆分结果]：" + ex.Message); }

                    try
                    {
                        // The original table is found again by its recorded start offset so its
                        // header row is also set to repeat.
                        for (int k = 1; k <= (int)doc.Tables.Count; k++)
                        {
                            if ((int)doc.Tables[k].Range.Start == tableStart)
                            {
                                doc.Tables[k].Rows[1].HeadingFormat = -1;
                                break;
                            }
                        }
                    }
                    catch (Exception ex) { Diag.Log("静默忽略 [WordBridge.cs:1657 合并单元格时行集合不可用，跳过]：" + ex.Message); }

                    // headerCopied is false when the formatted header could not be read or the row
                    // insert threw, so the user is asked to copy the header by hand.
                    message = headerCopied
                        ? "已从当前行之前拆分，并生成「" + caption + "」与重复表头。"
                        : "已从当前行之前拆分，并生成「" + caption + "」。该表含合并单元格，表头没能自动复制，请手动把原表头一行复制到续表顶部。";
                    return true;
                }
                catch (Exception ex)
                {
                    message = "拆分表格失败：" + ex.Message;
                    Diag.Log("WordBridge：" + message);
                    return false;
                }
            }
        }
    }
}
