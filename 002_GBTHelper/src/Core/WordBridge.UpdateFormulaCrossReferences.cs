/*
 * Links formula references in body text to the formulas they name, working through Word's object
 * model late-bound. A first pass over all paragraphs maps each formula number to that formula's
 * bookmark. A second pass runs from the last paragraph upward over non-formula paragraphs that
 * hold no fields. In each, it replaces every matched reference number with a REF field pointing at
 * the bookmark. UpdateFormulaFields then runs, and the method returns false only when an exception
 * escapes the passes.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace GBTHelper.Core
{
    // 直接操作 Word 文档对象模型（后期绑定）。
    internal static partial class WordBridge
    {
        // 把非公式段落中的公式引用编号改写为 REF 交叉引用，指向对应公式的书签。
        internal static bool UpdateFormulaCrossReferences(dynamic doc, out string message)
        {
            message = null;
            try
            {
                // 收集每个已编号公式对应的书签名；编号重复的不参与改写。
                Dictionary<string, string> byNumber = new Dictionary<string, string>(StringComparer.Ordinal);
                int paragraphCount = Convert.ToInt32(doc.Paragraphs.Count);

                for (int i = 1; i <= paragraphCount; i++)
                {
                    dynamic paragraphRange = doc.Paragraphs[i].Range;
                    string styleName = ParagraphStyleName(paragraphRange);
                    if (!IsFormulaParagraph(styleName, paragraphRange))
                    {
                        continue;
                    }

                    string rawNumber = ReadFormulaNumber(doc, i);
                    // Strips whitespace and both ASCII and full-width parentheses, so a raw number
                    // "（3.2）" becomes the key "3.2".
                    string paragraphText = rawNumber.Trim().Trim('(', ')', '（', '）').Trim();
                    if (paragraphText.Length == 0)
                    {
                        continue;
                    }

                    string bookmarkName = FindFormulaBookmarkName(doc, i);
                    if (!string.IsNullOrEmpty(bookmarkName))
                    {
                        if (byNumber.ContainsKey(paragraphText))
                        {
                            // A number seen twice keeps its key but maps to null; any later repeat
                            // finds the key and stays null. TryGetValue below then yields null and
                            // the reference is skipped.
                            byNumber[paragraphText] = null;
                        }
                        else
                        {
                            byNumber.Add(paragraphText, bookmarkName);
                        }
                    }
                }

                // With no usable formula bookmarks, this returns success with message still null
                // and skips UpdateFormulaFields.
                if (byNumber.Count == 0)
                {
                    return true;
                }

                // 自底向上遍历段落，把正文段落里的公式引用改写为书签引用。
                int rewrittenCount = 0;
                // Inserting fields shifts the character positions of later text, so working from
                // the end keeps positions in paragraphs not yet visited valid.
                for (int p = paragraphCount; p >= 1; p--)
                {
                    dynamic paragraphRange = doc.Paragraphs[p].Range;
                    string styleName = ParagraphStyleName(paragraphRange);
                    if (IsFormulaParagraph(styleName, paragraphRange) || HasFormula(paragraphRange))
                    {
                        continue;
                    }

                    // 已含域的段落跳过。
                    try
                    {
                        // Any paragraph that already holds a field is skipped, including one
                        // converted on an earlier run, so its references are never rewritten
                        // twice.
                        if (Convert.ToInt32(paragraphRange.Fields.Count) > 0)
                        {
                            continue;
                        }
                    }
                    catch (Exception fieldCountEx)
                    {
                        Diag.Log("WordBridge：读取引用段域数量失败，跳过该段：" + fieldCountEx.Message);
                        continue;
                    }

                    string paragraphText = Convert.ToString(paragraphRange.Text) ?? string.Empty;
                    MatchCollection references = Patterns.FormulaReference.Matches(paragraphText);
                    // Matches are handled last to first so that editing one leaves the offsets of
                    // earlier matches in the same paragraph unchanged.
                    for (int mi = references.Count - 1; mi >= 0; mi--)
                    {
                        Match match = references[mi];
                        string referenceNumber = match.Groups["num"].Value;
                        byNumber.TryGetValue(referenceNumber, out string bookmarkName);
                        if (string.IsNullOrEmpty(bookmarkName))
                        {
                            continue;
                        }

                        try
                        {
                            // Document position is the paragraph start plus the group offset:
                            // start 100 with "num" at index 5, length 3, gives range 100+5=105 to
                            // 108.
                            int numberStart = Convert.ToInt32(paragraphRange.Start) + match.Groups["num"].Index;
                            int numberEnd = numberStart + match.Groups["num"].Length;
                            dynamic range = doc.Range(numberStart, numberEnd);
                            // Only the "num" group is deleted; any other text the pattern matched
                            // stays as plain text around the new field.
                            range.Text = string.Empty;

                            dynamic insertRange = doc.Range(numberStart, numberStart);
                            // 帮助式 REF 域 \h：显示公式编号，点击可跳转到公式。
                            dynamic field = doc.Fields.Add(insertRange, -1, "REF " + bookmarkName + " \\h", false);
                            // Updating at once makes the new field show the bookmarked number
                            // rather than an empty result.
                            field.Update();
                            rewrittenCount++;
                        }
                        catch (Exception ex)
                        {
                            // A failure here is logged for this reference only, and the loop goes
                            // on with the rest.
                            Diag.Log("WordBridge：改写公式引用“" + match.Value + "”失败：" + ex.Message);
                        }
                    }
                }

                // This runs even when no reference was rewritten.
                UpdateFormulaFields(doc);
                if (rewrittenCount > 0)
                {
                    message = "已更新 " + rewrittenCount + " 处公式交叉引用。";
                    Diag.Log("WordBridge：" + message);
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any failure outside the per-paragraph guards ends the whole run, and the text is
                // returned as the message.
                message = "更新公式交叉引用失败：" + ex.Message;
                Diag.Log("WordBridge：" + message);
                return false;
            }
        }
    }
}
