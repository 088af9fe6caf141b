/*
 * Scans at most the first 45 paragraphs for a short cover line ending in "发布" with no digits,
 * replaces the first such line's text with "×××发布", and logs rather than throws on any failure.
 * IsStillBlocked tests whether the document accepts edits by writing and undoing one character.
 */
using System;
using Word = Microsoft.Office.Interop.Word;
namespace GBTHelper.Core
{
    internal static partial class SkeletonBuilder
    {
        private static readonly char[] Digits = new[]
        {
            '0','1','2','3','4','5','6','7','8','9'
        };

        private static void MarkCoverPublisher(dynamic doc)
        {
            try
            {
                var count = (int)doc.Paragraphs.Count;
                var n = Math.Min(count, 45);
                for (int i = 1; i <= n; i++)
                {
                    string text = SafeText(doc, i);
                    // Empty lines and lines over 30 characters are skipped, so longer body text
                    // ending in "发布" is left alone.
                    if (text.Length == 0 || text.Length > 30) continue;
                    if (!text.EndsWith("发布", StringComparison.Ordinal)) continue;
                    // Any digit rules out a line, such as a dated release line ending in "发布".
                    if (text.IndexOfAny(Digits) >= 0) continue;
                    var range = doc.Paragraphs[i].Range;
                    // Shrinking the range by one character keeps the paragraph mark out of the
                    // replacement; if that fails, the whole paragraph range is used.
                    try { range.MoveEnd(Word.WdUnits.wdCharacter, -1); }
                    catch (Exception ex) { Diag.Log("静默忽略 [SkeletonBuilder.cs:353 空段时用整段范围]：" + ex.Message); }
                    range.Text = "×××发布";
                    Diag.Log("SkeletonBuilder：封面发布单位行已标成「×××发布」（第 " + i + " 段）");
                    return;
                }
                Diag.Log("SkeletonBuilder：封面没有文字型发布单位行（发布机构在图片里），保持原样");
            }
            catch (Exception ex)
            {
                Diag.Log("SkeletonBuilder：标记封面发布单位行失败：" + ex.Message);
            }
        }

        private static string SafeText(dynamic doc, int number)
        {
            try
            {
                // Any read failure yields an empty string, which the caller skips.
                return WordBridge.GetParagraphText(doc, number).Replace("\r", string.Empty).Trim();
            }
            catch
            {
                return string.Empty;
            }
        }

        private static bool IsStillBlocked(dynamic doc)
        {
            int count;
            try { count = (int)doc.Paragraphs.Count; }
            catch { return false; }
            // An unreadable count or an empty document is reported as not blocked.
            if (count < 1) return false;
            try
            {
                var range = doc.Paragraphs[count].Range;
                // The inserted ideographic space is deleted at once, so a successful probe leaves
                // the text unchanged.
                range.InsertBefore("\u3000");
                range.Characters[1].Delete();
                return false;
            }
            catch (Exception ex)
            {
                Diag.Log("SkeletonBuilder：试探写入被拒：" + ex.Message);
                return true;
            }
        }
    }
}
