/*
 * Appends a paragraph to a Word document through late-bound calls and returns its 1-based index,
 * or -1 on failure. It first inserts a paragraph mark after the last paragraph and writes the text
 * there. If that fails, it appends the text plus a carriage return to the document content. The
 * style is applied last, and a style failure is only logged.
 */
using System;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        public static int AppendParagraph(dynamic doc, string text, string style)
        {
            try
            {
                int before = (int)(dynamic)doc.Paragraphs.Count;
                int idx = -1;
                try
                {
                    dynamic existing = doc.Paragraphs[before];
                    existing.Range.InsertParagraphAfter();
                    int after = (int)(dynamic)doc.Paragraphs.Count;
                    // Only a higher count proves a paragraph was added; otherwise idx stays -1 and
                    // the append fallback runs.
                    if (after > before) idx = after;
                }
                catch (Exception exIns)
                {
                    Diag.Log("WordBridge：另起段落失败，退回追加方式：" + exIns.Message);
                }

                if (idx < 1)
                {
                    doc.Content.InsertAfter((text ?? "") + "\r");
                    int after2 = (int)(dynamic)doc.Paragraphs.Count;
                    idx = after2;
                    // Appending "\r" can leave an empty trailing paragraph: with a count of 5 and
                    // paragraph 5 blank, the text is in paragraph 4.
                    if (after2 > 1 && Normalize(GetParagraphText(doc, after2)).Length == 0)
                        idx = after2 - 1;
                    if (idx < 1 || idx > after2) idx = before + 1;
                }
                else if (!string.IsNullOrEmpty(text))
                {
                    SetParagraphText(doc, idx, text);
                }

                if (!string.IsNullOrEmpty(style))
                {
                    try
                    {
                        dynamic p = doc.Paragraphs[idx];
                        p.Style = style;
                    }
                    catch (Exception exSty)
                    {
                        Diag.Log("WordBridge：追加段落的样式 " + style + " 不可用：" + exSty.Message);
                    }
                }

                return idx;
            }
            catch (Exception ex)
            {
                Diag.Log("WordBridge：追加段落失败：" + ex.Message);
                return -1;
            }
        }
    }
}
