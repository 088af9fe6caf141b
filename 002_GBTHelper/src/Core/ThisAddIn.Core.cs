/*
 * Finds and normalizes table captions in a Word document reached through late-bound `dynamic`
 * objects. TryGetTableCaption searches upward from a table for its caption paragraph and reports
 * its index, display text, style and whether it carries a list number. IsContinuationCaption tests
 * text for a continuation marker. NormalizeTableCaption rebuilds a caption as "表 number title",
 * calling NormalizeTableNumber to unify the number; no state is shared between calls.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        /// <summary>
        /// 从表格上方最多 10 段内查找表题段落；遇到空段跳过，
        /// 注/脚注段落最多跳过两段，其余非表题段落即停止查找。
        /// </summary>
        private static bool TryGetTableCaption(
            dynamic doc,
            dynamic table,
            out int captionIndex,
            out string displayText,
            out string styleName,
            out bool autoNumbered)
        {
            // These defaults are what callers receive whenever false is returned, including after
            // an exception.
            captionIndex = -1;
            displayText = string.Empty;
            styleName = string.Empty;
            autoNumbered = false;
            try
            {
                // The count of paragraphs from the document start to the table start serves as the
                // 1-based index of the paragraph just above the table.
                int idx = (int)doc.Range(0, table.Range.Start).Paragraphs.Count;
                int skippedNotes = 0;
                // At most 10 paragraphs are examined, and the loop stops at index 1 so tp never
                // reaches 0.
                for (int tblIdx = 0; tblIdx < 10 && idx - tblIdx >= 1; tblIdx++)
                {
                    int tp = idx - tblIdx;
                    string txt = CleanParagraphText(GetParagraphText(doc, tp)).Trim();
                    if (txt.Length == 0) continue;
                    string st = GetParagraphStyleName(doc, tp);
                    // A paragraph is accepted when its text matches the number pattern, its style
                    // is one of the three named styles, or its style name contains 表标题 or 表题.
                    if (!Patterns.TableCaptionNumber.IsMatch(txt) &&
                        st != "GBalritro_正文表标题" &&
                        st != "GBalritro_附录表标题" &&
                        st != "GBalritro_表格续" &&
                        st.IndexOf("表标题", StringComparison.Ordinal) < 0 &&
                        st.IndexOf("表题", StringComparison.Ordinal) < 0)
                    {
                        // A non-caption paragraph is skipped only if it looks like a note (its
                        // style contains 注 or its text starts with 注) and fewer than two notes
                        // have been skipped; any other paragraph ends the search.
                        if ((st.IndexOf("脚注", StringComparison.Ordinal) < 0 &&
                            st.IndexOf("注", StringComparison.Ordinal) < 0 &&
                            !txt.StartsWith("注", StringComparison.Ordinal)) ||
                            skippedNotes >= 2) break;
                        skippedNotes++;
                        continue;
                    }

                    captionIndex = tp;
                    styleName = st;
                    // 列表编号串非空即视为自动编号的表题
                    bool listAutoNumbered = false;
                    displayText = GetParagraphDisplayText(doc, tp);
                    // Any failure while reading the list string counts as not auto-numbered
                    // instead of aborting the lookup.
                    try { listAutoNumbered = ((string)Convert.ToString(doc.Paragraphs[tp].Range.ListFormat.ListString) ?? string.Empty).Trim().Length > 0; }
                    catch { listAutoNumbered = false; }
                    autoNumbered = listAutoNumbered;
                    return true;
                }
            }
            catch (Exception ex) { Diag.Log("静默忽略 [WordBridge.cs:2269 取不到表题]：" + ex.Message); }
            return false;
        }

        private static bool IsContinuationCaption(string text)
        {
            if (string.IsNullOrEmpty(text)) return false;
            string t = text.Trim();
            // For example, "续表 3" and "表 3 参数(续)" both return true, matching either full- or
            // half-width brackets.
            if (t.StartsWith("续表", StringComparison.Ordinal)) return true;
            return t.EndsWith("（续）", StringComparison.Ordinal) ||
                   t.EndsWith("(续)", StringComparison.Ordinal);
        }

        private static string NormalizeTableCaption(string text, bool continuation,
            out string number, out string title)
        {
            number = null;
            title = CleanParagraphText(text).Trim();
            if (title.Length == 0) return string.Empty;

            // 去掉末尾的“（续）”标记，续表与原表保持同一表号和标题。
            title = Regex.Replace(title, @"\s*[（(]\s*续\s*[）)]\s*$", string.Empty).Trim();

            Match m = Patterns.TableCaption.Match(title);
            // With no recognizable number, number stays null and the cleaned text is returned,
            // re-suffixed with （续） if requested.
            if (!m.Success) return title + (continuation ? "（续）" : string.Empty);
            number = NormalizeTableNumber(m.Groups["number"].Value);
            title = m.Groups["title"].Value.Trim();
            // Strips separators such as full-width spaces, dashes and colons left between the
            // number and the title.
            title = title.TrimStart(new char[] { ' ', '\u3000', '-', '—', '－', ':', '：' });
            title = Regex.Replace(title, @"\s*[（(]\s*续\s*[）)]\s*$", string.Empty).Trim();

            // For example, a number group "３.１" and title "尺寸" with continuation set give "表 3.1
            // 尺寸（续）".
            string normalized = "表 " + number;
            if (title.Length > 0) normalized += " " + title;
            if (continuation) normalized += "（续）";
            return normalized;
        }

        private static string NormalizeTableNumber(string number)
        {
            if (string.IsNullOrEmpty(number)) return number;
            var sb = new StringBuilder(number.Length);
            foreach (char c in number)
            {
                // 全角数字（U+FF10..FF19）→ 半角。
                if (c >= '\uFF10' && c <= '\uFF19') sb.Append((char)('0' + (c - '\uFF10')));
                else sb.Append(c);
            }
            string normalized = sb.ToString();
            // “a.1” 这类附录编号的小写首字母转为大写。
            if (normalized.Length >= 3 && normalized[1] == '.' && char.IsLower(normalized[0]))
                normalized = char.ToUpperInvariant(normalized[0]) + normalized.Substring(1);
            return normalized;
        }
    }
}
