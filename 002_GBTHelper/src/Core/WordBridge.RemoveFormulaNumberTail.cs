/*
 * Strips an old equation number from the end of a Word paragraph through late-bound COM calls. It
 * deletes SEQ GBFormula fields, cuts a trailing bracketed number from the paragraph text, removes
 * a symbol-only tail left after the last OMath, and then trims trailing filler characters one at a
 * time. Each stage rereads the paragraph range because earlier deletions move its end. Failures in
 * the field and OMath-tail stages are logged and skipped, while any other failure returns false
 * with the exception text in message.
 */
using System;
using System.Text.RegularExpressions;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        private static bool RemoveFormulaNumberTail(dynamic doc, int paragraphNumber, out string message)
        {
            message = null;

            try
            {
                dynamic oldParagraph = doc.Paragraphs[paragraphNumber];
                // Every deletion happens inside this paragraph, so its start offset stays usable
                // while the end is reread after each change.
                int oldStart = Convert.ToInt32(oldParagraph.Range.Start);

                dynamic fields = doc.Paragraphs[paragraphNumber].Range.Fields;
                // Walks backwards so deleting field i leaves the indexes of fields not yet visited
                // unchanged.
                for (int i = Convert.ToInt32(fields.Count); i >= 1; i--)
                {
                    try
                    {
                        dynamic field = fields[i];
                        if (FieldCodeStartsWith(field, "SEQ GBFormula"))
                        {
                            field.Delete();
                        }
                    }
                    catch (Exception fieldEx)
                    {
                        Diag.Log("WordBridge：删除旧公式编号域失败（继续清文本）：" + fieldEx.Message);
                    }
                }

                dynamic oldRange = doc.Paragraphs[paragraphNumber].Range;
                // Subtracting one leaves out the paragraph mark.
                int oldEnd = Convert.ToInt32(oldRange.End) - 1;
                if (oldEnd > oldStart)
                {
                    string oldText = Convert.ToString(doc.Range(oldStart, oldEnd).Text) ?? string.Empty;

                    // Accepts half- or full-width brackets holding nothing, 1–4 digits, a letter
                    // and dot, or a letter, dot and digits, followed by spaces, tabs, ideographic
                    // spaces, ellipses or middle dots; for "x=1（A.12）\t" the match starts at "（".
                    Match m = Regex.Match(oldText, @"[\(（](?:[A-Z]\.\d{1,4}|\d{1,4}|[A-Z]\.)?[\)）][\s\t\u3000…·]*$");
                    if (m.Success)
                    {
                        // m.Index counts from oldStart, so the matched tail begins at document
                        // position oldStart + m.Index.
                        dynamic tailRange = doc.Range(oldStart + m.Index, oldEnd);
                        tailRange.Text = string.Empty;
                    }
                }

                try
                {
                    dynamic refreshedRange = doc.Paragraphs[paragraphNumber].Range;
                    int refreshedEnd = Convert.ToInt32(refreshedRange.End);

                    // Ends as the largest end position of any equation in the paragraph; with no
                    // equations it stays oldStart and the next block is skipped.
                    int blankStart = oldStart;
                    for (int count = Convert.ToInt32(refreshedRange.OMaths.Count), i = 1; i <= count; i++)
                    {
                        int end = Convert.ToInt32(refreshedRange.OMaths[i].Range.End);
                        if (end > blankStart)
                        {
                            blankStart = end;
                        }
                    }

                    if (blankStart > oldStart && blankStart < refreshedEnd - 1)
                    {
                        string tailAfterFormula = Convert.ToString(doc.Range(blankStart, refreshedEnd - 1).Text) ?? string.Empty;
                        // Deletes only a tail made of blanks, brackets, uppercase letters, digits
                        // and dots, so real text after the equation is kept.
                        if (Regex.IsMatch(
                            tailAfterFormula,
                            @"^[\s\t\u3000…·()（）A-Z0-9.]*$"))
                        {
                            doc.Range(blankStart, refreshedEnd - 1).Delete();
                        }
                    }
                }
                catch (Exception blankEx)
                {
                    Diag.Log("WordBridge：清理公式后空符号尾巴失败（继续按空白清理）：" + blankEx.Message);
                }

                // Removes one trailing filler character per pass, with 256 as an upper bound on
                // passes.
                for (int guard = 0; guard < 256; guard++)
                {
                    dynamic p = doc.Paragraphs[paragraphNumber];
                    int safeEnd2 = Convert.ToInt32(p.Range.End) - 1;
                    if (safeEnd2 <= oldStart)
                    {
                        break;
                    }

                    // Reads the single character just before the paragraph mark.
                    string tail = Convert.ToString(doc.Range(safeEnd2 - 1, safeEnd2).Text);
                    if (tail == "\t" || tail == " " || tail == "\u3000" || tail == "…" || tail == "·")
                    {
                        doc.Range(safeEnd2 - 1, safeEnd2).Delete();
                    }
                    else
                    {
                        break;
                    }
                }

                // Returns true even when the field or OMath-tail stages logged failures.
                return true;
            }
            catch (Exception ex)
            {
                message = ex.Message;
                Diag.Log("WordBridge：清理旧公式编号失败：" + ex.Message);
                return false;
            }
        }
    }
}
