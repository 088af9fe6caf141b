/*
 * Inserts a lettered, superscript footnote mark at the cursor inside a Word table, then writes a
 * matching note paragraph below the table. It scans the paragraphs right after the table for
 * existing notes, by style name or text pattern, to choose the next letter and where the new line
 * goes. The mark is inserted first, so a failure while building the note line still returns true,
 * with a message asking for the line to be added by hand.
 */
using System;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        public static bool InsertTableFootnote(out string message)
        {
            message = null;
            dynamic app = Application;
            if (app == null) { message = "无法访问 " + HostName + "。"; return false; }
            using (EditGate(app.ActiveDocument))
            {
                try
                {
                    dynamic doc = app.ActiveDocument;
                    dynamic sel = app.Selection;
                    if ((int)sel.Tables.Count == 0) { message = "光标不在表格里。表格脚注标记要放在表格（或图片段）内。"; return false; }
                    dynamic table = sel.Tables[1];
                    int tEnd = (int)table.Range.End;
                    int existing = 0;
                    int lastExisting = -1;
                    int paraCount = (int)doc.Paragraphs.Count;
                    int afterIndex = -1;
                    try
                    {
                        dynamic next = doc.Range(tEnd, tEnd).Paragraphs[1];
                        // Counting paragraphs from the document start through the one holding the
                        // table's end gives afterIndex, the 1-based index of the first paragraph
                        // after the table.
                        afterIndex = (int)doc.Range(0, (int)next.Range.End).Paragraphs.Count;
                    }
                    catch { afterIndex = -1; }
                    if (afterIndex > 0)
                    {
                        // Stops at the first paragraph that is neither in a footnote style nor
                        // matches the mark pattern, so only notes directly after the table are
                        // counted.
                        for (int wi = afterIndex; wi <= paraCount; wi++)
                        {
                            string at = GetParagraphStyle(doc, wi) ?? string.Empty;
                            string by = (GetParagraphText(doc, wi) ?? string.Empty).Trim();
                            if (at.IndexOf("图表脚注", StringComparison.Ordinal) >= 0 || Patterns.FootnoteMark.IsMatch(by))
                            { existing++; lastExisting = wi; continue; }
                            break;
                        }
                    }

                    // Math.Min caps the letter at 'z'; for example, two existing notes give
                    // existing = 2 and label "c".
                    string label = ((char)('a' + Math.Min(existing, 25))).ToString();
                    int markPos = (int)sel.Start;
                    dynamic mark = doc.Range(markPos, markPos);
                    // This inserts no paragraph break, so the paragraph indices gathered above
                    // stay valid for the steps below.
                    mark.Text = label + ")";
                    // Word's COM interface uses -1 for true.
                    try { mark.Font.Superscript = -1; } catch (Exception ex) { Diag.Log("静默忽略 [WordBridge.cs:2995 上标失败不影响内容]：" + ex.Message); }

                    try
                    {
                        dynamic note;
                        if (lastExisting > 0)
                        {
                            dynamic cur = doc.Paragraphs[lastExisting + 1];
                            // The new paragraph takes index lastExisting + 1, placing it after the
                            // last existing note.
                            cur.Range.InsertParagraphBefore();
                            note = doc.Paragraphs[lastExisting + 1];
                        }
                        else
                        {
                            // When the following paragraph could not be located, the anchor is the
                            // count of paragraphs up to the table end plus one.
                            int anchor = afterIndex <= 0 ? (int)doc.Range(0, tEnd).Paragraphs.Count + 1 : afterIndex;
                            dynamic after = doc.Paragraphs[anchor];
                            after.Range.InsertParagraphBefore();
                            note = doc.Paragraphs[anchor];
                        }
                        // End - 1 leaves out the paragraph mark, so only the text is replaced and
                        // the paragraph itself is kept.
                        dynamic body = doc.Range((int)note.Range.Start, (int)note.Range.End - 1);
                        body.Text = label + ") [请按实际情况修改：脚注内容]";
                        string[] styleNames = { "GBalritro_图表脚注说明", "GBalritro_脚注内容", "GBalritro_图表脚注内容" };
                        int noteIndex = (int)doc.Range(0, (int)note.Range.End).Paragraphs.Count;
                        foreach (string styleName in styleNames)
                        {
                            try
                            {
                                // Looking up a missing style throws, which skips to the next
                                // candidate; the first style that exists is applied.
                                object probe = doc.Styles[styleName];
                                doc.Paragraphs[noteIndex].Style = styleName;
                                break;
                            }
                            catch (Exception ex) { Diag.Log("静默忽略 [WordBridge.cs:3036 换下一个候选样式]：" + ex.Message); }
                        }
                        // Removes list numbering from the note line, so the letter label is its
                        // only marker.
                        try { doc.Paragraphs[noteIndex].Range.ListFormat.RemoveNumbers(); }
                        catch (Exception ex) { Diag.Log("WordBridge：清除脚注行自动编号失败 —— " + ex.Message); }
                    }
                    catch (Exception ex) { Diag.Log("WordBridge：脚注内容行写入失败：" + ex.Message); message = "标记 " + label + ") 已插入，但表格下方脚注行生成失败，请手动补一行。"; return true; }
                    message = "已插入脚注标记 " + label + ")，并在表格下方生成对应脚注行。";
                    return true;
                }
                catch (Exception ex)
                {
                    message = "插入表格脚注失败：" + ex.Message;
                    Diag.Log("WordBridge：" + message);
                    return false;
                }
            }
        }
    }
}
