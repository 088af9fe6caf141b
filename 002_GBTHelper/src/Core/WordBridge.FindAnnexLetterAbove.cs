/*
 * Works out which annex letter applies at the Word cursor, for when the cursor sits in annex body
 * text. It finds the nearest annex-tag paragraph above the cursor and rejects it if a chapter,
 * references or index heading comes after it. It then takes the letter from the first source that
 * works: the tag's list string, the tag's text, or the tag's position among all tags. Any failure
 * gives null.
 */
using System.Windows.Forms;
using Microsoft.Office.Core;
using Word=Microsoft.Office.Interop.Word;
using System;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.IO.Compression;
using System.Windows.Forms.Design;
using Application = Microsoft.Office.Interop.Word.Application;
using System.Xml.Serialization;
namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        #region 向上智能找附录字母
        /// <summary>
        /// 光标回落到附录正文时，向上找到所在附录的标识字母。
        /// </summary>
        private static string FindAnnexLetterAbove(dynamic doc)
        {
            try
            {
                dynamic app = Application;
                if (app == null || doc == null) return null;

                int cursorStart = Convert.ToInt32(app.Selection.Range.Start);

                // The result is used as a paragraph index. Zero or less means no annex tag lies
                // above the cursor.
                int tagPos = FindLastParagraphIndexByStyle(doc, "GBalritro_附录标识", cursorStart);
                if (tagPos <= 0) return null;

                string[] boundaryStyles = new string[] { "GBalritro_参考文献标题", "GBalritro_索引标题" };
                foreach (string st in boundaryStyles)
                {
                    int boundaryPos = FindLastParagraphIndexByStyle(doc, st, cursorStart);
                    // A references or index heading after the tag means the cursor has left the
                    // annex.
                    if (boundaryPos > tagPos) return null;
                }

                int chapPos = FindLastParagraphIndexByStyle(doc, "GBalritro_章标题", cursorStart);
                if (chapPos > tagPos) return null;

                dynamic tagPara = doc.Paragraphs[tagPos];

                try
                {
                    // The letter is taken first from Word's rendered list numbering, using the
                    // first capital letter found. If reading it throws, the error is logged and
                    // the paragraph text is tried next.
                    string lsRaw = Convert.ToString(tagPara.Range.ListFormat.ListString);
                    System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex.Match(
                        lsRaw ?? string.Empty, @"[A-Z]");
                    if (m.Success) return m.Value;
                }
                catch (Exception exLs)
                {
                    Diag.Log("WordBridge：读附录标识 ListString 失败（退回段落文本）：" + exLs.Message);
                }

                try
                {
                    // The second source needs "附录" followed by optional spaces and then a capital
                    // letter in the tag text.
                    string txt = Convert.ToString(Convert.ToString(tagPara.Range.Text) ?? string.Empty);
                    System.Text.RegularExpressions.Match m2 = System.Text.RegularExpressions.Regex.Match(
                        txt ?? string.Empty, @"附录\s*([A-Z])");
                    if (m2.Success) return m2.Groups[1].Value;
                }
                catch (Exception exInside)
                {
                    Diag.Log("WordBridge：从附录标识文本抓字母失败：" + exInside.Message);
                }

                int tagOccurrence = 0;
                int totalParas = Convert.ToInt32(doc.Paragraphs.Count);
                // As a last resort, the tag's position among annex tags gives the letter. For
                // example, a third tag gives "C". A tag count over 26 gives null.
                for (int i = 1; i <= tagPos && i <= totalParas; i++)
                {
                    string st = ParagraphStyleName(doc.Paragraphs[i].Range);
                    if (st != null && st.IndexOf("GBalritro_附录标识", StringComparison.Ordinal) >= 0)
                        tagOccurrence++;
                }
                if (tagOccurrence >= 1 && tagOccurrence <= 26)
                    return ((char)('A' + tagOccurrence - 1)).ToString();

                return null;
            }
            catch (Exception ex)
            {
                // Null here makes the caller treat the cursor as ordinary body text.
                Diag.Log("WordBridge：向上找附录字母失败（按正文处理）：" + ex.Message);
                return null;
            }
        }
        #endregion
    }
}
