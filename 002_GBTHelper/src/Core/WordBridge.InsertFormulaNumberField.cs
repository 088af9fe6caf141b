/*
 * Adds a "(prefix N)" formula number to one Word paragraph through COM and bookmarks the visible
 * label. The method checks the prefix, sets a temporary number tab stop, measures the formula, and
 * picks a centred or plain tab layout from the column width and font size. It then appends tabs
 * and "(prefix)", rebuilds the tab stops, and places a SEQ field just before the closing
 * parenthesis. Finally it finds the rendered label and bookmarks it. A bad prefix, a non-numeric
 * field result or a thrown exception returns false with a message, while a bookmark failure is
 * only logged.
 */
using System;
using System.Text.RegularExpressions;
using Word = Microsoft.Office.Interop.Word;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        /// <summary>
        /// Appends "(prefix SEQ)" to the given formula paragraph, lays out its tab stops
        /// and bookmarks the visible number so it can be cross-referenced.
        /// </summary>
        static bool InsertFormulaNumberField(dynamic doc, int paragraphNumber, string prefix, string preferredBookmark, out string bookmarkName, out string message)
        {
            bookmarkName = null;
            message = null;
            prefix = prefix ?? string.Empty;
            // The prefix must be empty or one capital letter followed by a period, such as "A.";
            // anything else returns false before the document is touched.
            if (prefix.Length > 0 && !Regex.IsMatch(prefix, "^[A-Z]\\.$"))
            {
                message = "公式编号附录前缀不正确（应为空或 “A.”）：" + prefix;
                return false;
            }
            // Each appendix letter gets its own SEQ counter: the prefix "B." gives
            // FormulaSequenceBody + "B".
            string sequenceName = prefix.Length > 0 ? FormulaSequenceBody + prefix.Substring(0, 1) : FormulaSequenceBody;
            try
            {
                dynamic paragraph = doc.Paragraphs[paragraphNumber];
                // The paragraph mark and cell-end character are trimmed so that a trailing tab can
                // be detected.
                string paragraphText = (Convert.ToString(paragraph.Range.Text) ?? string.Empty).TrimEnd('\r', '\u0007');
                // One tab already at the end counts toward the tabs wanted later, so only the
                // difference is inserted.
                int existingTabs = paragraphText.EndsWith("\t", StringComparison.Ordinal) ? 1 : 0;

                double columnWidth = FormulaColumnWidth(doc, paragraph);
                // 0.6 cm inset from the right edge of the text column.
                double rightInset = 17.00787402;
                double numberStop = columnWidth - rightInset;
                // If the 0.6 cm inset would put the number at or left of the column middle, the
                // number goes on the right edge instead.
                if (numberStop <= columnWidth / 2d) numberStop = columnWidth;

                dynamic tabStops = paragraph.TabStops;
                // The temporary number stop is set before MeasureFormulaWidth runs, so the
                // measurement sees the paragraph with this stop in place.
                ApplyLeftAlignment(tabStops, numberStop);
                double formulaWidth = MeasureFormulaWidth(doc, paragraph);

                double twoThirdsStop = columnWidth * 2d / 3d;
                // If two-thirds of the column is not strictly between the middle and the number
                // stop, the midpoint of those two is used.
                if (twoThirdsStop <= columnWidth / 2d || twoThirdsStop >= numberStop)
                    twoThirdsStop = (columnWidth / 2d + numberStop) / 2d;

                double fontSize = 10.5;
                try
                {
                    double size = Convert.ToDouble(paragraph.Range.Font.Size);
                    // An unreadable font size, or one outside 6–30 pt, keeps the 10.5 pt default.
                    if (size >= 6d && size <= 30d) fontSize = size;
                }
                catch { }

                // Rough label width: 0.45 em per character for "(", ")", one digit and the prefix,
                // plus 1 pt. At 10.5 pt with no prefix this gives 15.175 pt.
                double numberWidth = 0.45 * fontSize * (3 + prefix.Length) + 1d;
                double formulaRight = columnWidth / 2d + formulaWidth / 2d;
                // A negative width counts as not centred, as does a centred formula whose right
                // edge comes within 1 pt of the number stop.
                bool centered = formulaWidth >= 0d && formulaRight <= numberStop - 1d;
                // With a 425.2 pt column, a 408.2 pt stop, the formula's right edge at 395 pt and
                // a 15.2 pt label: the gap is 13.2 < 21.2 and 395 ≤ 404, so the number moves to
                // 425.2 pt.
                if (centered && formulaRight <= columnWidth - numberWidth - 6d && numberStop - formulaRight < numberWidth + 6d)
                {
                    Diag.Log("WordBridge[公式版式] 段" + paragraphNumber.ToString() + " 编号位由 " + numberStop.ToString("F1") + " 外移到版心右缘 " + columnWidth.ToString("F1") + "（避免编号紧贴公式）");
                    numberStop = columnWidth;
                }
                bool keepsGap = centered && formulaRight <= twoThirdsStop - 1d;
                // Two tabs are used when the formula ends at least 1 pt left of the two-thirds
                // stop; the second tab jumps over that gap stop.
                int wantedTabs = keepsGap ? 2 : 1;
                Diag.Log("WordBridge[公式版式] 段" + paragraphNumber.ToString() + " 版心=" + columnWidth.ToString("F1") + " 右缘位=" + numberStop.ToString("F1") + " 2/3位=" + twoThirdsStop.ToString("F1") + " 公式宽=" + formulaWidth.ToString("F1") + " 编号宽=" + numberWidth.ToString("F1") + " 居中=" + centered.ToString() + " 留白=" + keepsGap.ToString() + " 尾部Tab=" + wantedTabs.ToString());

                int tabsToInsert = wantedTabs - existingTabs;
                if (tabsToInsert < 0) tabsToInsert = 0;
                if (tabsToInsert > 2) tabsToInsert = 2;

                // End − 1 is just before the paragraph mark, so the new text stays inside this
                // paragraph.
                int insertAt = Convert.ToInt32(paragraph.Range.End) - 1;
                doc.Range(insertAt, insertAt).InsertAfter(new string('\t', tabsToInsert) + "(" + prefix + ")");

                // Stops are rebuilt after the insertion. A non-centred layout gets only the number
                // stop, again through ApplyLeftAlignment.
                tabStops.ClearAll();
                if (!centered)
                {
                    ApplyLeftAlignment(tabStops, numberStop);
                }
                else
                {
                    tabStops.Add(columnWidth / 2d, Word.WdTabAlignment.wdAlignTabCenter, Word.WdTabLeader.wdTabLeaderSpaces);
                    if (keepsGap)
                        tabStops.Add(twoThirdsStop, Word.WdTabAlignment.wdAlignTabLeft, Word.WdTabLeader.wdTabLeaderSpaces);
                    tabStops.Add(numberStop, Word.WdTabAlignment.wdAlignTabRight, Word.WdTabLeader.wdTabLeaderMiddleDot);
                }
                MarkFormulaLayoutPlanned(doc, paragraphNumber);

                dynamic paragraphRange = doc.Paragraphs[paragraphNumber].Range;
                // End − 2 falls between "(prefix" and ")", because ")" is the last character
                // before the paragraph mark.
                int fieldAt = Convert.ToInt32(paragraphRange.End) - 2;
                dynamic field = doc.Fields.Add(doc.Range(fieldAt, fieldAt), Word.WdFieldType.wdFieldEmpty, "SEQ " + sequenceName + " \\* ARABIC", false);
                field.Update();
                string number = Convert.ToString(field.Result.Text) ?? string.Empty;
                // The result must be plain digits; if not, the method returns false but leaves the
                // inserted text and field in place.
                if (!Regex.IsMatch(number.Trim(), "^\\d+$"))
                {
                    message = "编号域没有生成阿拉伯数字（实际为“" + number.Trim() + "”），请确认 Word 支持 SEQ 域。";
                    Diag.Log("WordBridge：" + message);
                    return false;
                }

                int numberStart = -1;
                int numberEnd = -1;
                string visibleNumber = "(" + prefix + number.Trim() + ")";
                try
                {
                    dynamic searchParagraph = doc.Paragraphs[paragraphNumber].Range;
                    // The search leaves out the paragraph mark and runs backward, so it finds the
                    // last match in the paragraph.
                    dynamic searchRange = doc.Range(Convert.ToInt32(searchParagraph.Start), Convert.ToInt32(searchParagraph.End) - 1);
                    dynamic find = searchRange.Find;
                    find.ClearFormatting();
                    find.Text = visibleNumber;
                    find.MatchWildcards = false;
                    find.Forward = false;
                    find.Wrap = Word.WdFindWrap.wdFindStop;
                    bool found = false;
                    try
                    {
                        found = (bool)find.Execute();
                    }
                    catch
                    {
                        try
                        {
                            // If the parameterless Execute throws, it is retried with explicit
                            // positional arguments and no replacement.
                            found = (bool)find.Execute(Type.Missing, false, false, true, false, false, false, Word.WdFindWrap.wdFindStop, false, Type.Missing, Word.WdReplace.wdReplaceNone);
                        }
                        catch
                        {
                            found = false;
                        }
                    }
                    if (found)
                    {
                        // After a match, searchRange covers the label; +1 and −1 drop the
                        // parentheses, so the bookmark spans the prefix and digits.
                        numberStart = Convert.ToInt32(searchRange.Start) + 1;
                        numberEnd = Convert.ToInt32(searchRange.End) - 1;
                    }
                }
                catch (Exception ex)
                {
                    Diag.Log("WordBridge：查找可见编号做书签失败：" + ex.Message);
                }

                if (numberStart < 0 || numberEnd <= numberStart)
                {
                    // Fallback: the span comes from the field result, extended back by the prefix
                    // length to cover the prefix letters.
                    numberStart = prefix.Length <= 0
                        ? Convert.ToInt32(field.Result.Start)
                        : Convert.ToInt32(field.Result.Start) - prefix.Length;
                    numberEnd = Convert.ToInt32(field.Result.End);
                }

                // If the preferred name is unusable, the next generated formula bookmark name is
                // used instead.
                string name = !IsUsableFormulaBookmarkName(preferredBookmark) ? NextFormulaBookmarkName(doc) : preferredBookmark;
                try
                {
                    // A bookmark with the same name is deleted first, so the name moves to this
                    // label.
                    if (doc.Bookmarks.Exists(name)) doc.Bookmarks[name].Delete();
                    doc.Bookmarks.Add(name, doc.Range(numberStart, numberEnd));
                    bookmarkName = name;
                }
                catch (Exception ex)
                {
                    Diag.Log("WordBridge：公式编号书签创建失败（编号仍保留）：" + ex.Message);
                }
                // True is returned even when bookmarking failed; in that case bookmarkName stays
                // null.
                return true;
            }
            catch (Exception ex)
            {
                message = "写入公式编号域失败：" + ex.Message;
                Diag.Log("WordBridge：" + message);
                return false;
            }
        }
    }
}
