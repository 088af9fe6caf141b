/*
 * Turns the cover page's ICS and CCS number lines into fillable Word text content controls, then
 * moves a label containing "代替" that sits in front of the replaced-standard number control into
 * that control. The wrapping pass first collects the ranges of existing controls. It then walks at
 * most the first 80 paragraphs while they stay in section 1, wrapping each ICS or CCS paragraph
 * that overlaps none of those ranges. Each new control's range joins the list, and WrapInlineRange
 * builds every control. Failures are logged through Diag and skipped rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Office.Interop.Word;

namespace GBTHelper.Core
{
    /// <summary>
    /// 封面「标准号」两行（"ICS 11.020" 行 + "CCS A 01" 行）做成可填的文字内容控件：
    ///   - 只看第一节（封面）的前 80 段；
    ///   - 已落在某个内容控件里的段落不动。
    /// 宁可漏填也绝不把草稿字和标签一起搅没。
    /// </summary>
    internal static class CoverInputs
    {
        /// <summary>
        /// Matches "ICS", optional whitespace, then a digit, ignoring case: "ICS 11.020" matches,
        /// but a bare "ICS" does not.
        /// </summary>
        private static readonly Regex IcsPattern = new Regex(
            @"^ICS\s*\d", RegexOptions.IgnoreCase);
        /// <summary>
        /// Any letter or digit may follow "CCS", so "CCS A 01" matches.
        /// </summary>
        private static readonly Regex CcsPattern = new Regex(
            @"^CCS\s*[A-Za-z0-9]", RegexOptions.IgnoreCase);

        /// <summary>
        /// 先补齐封面 ICS / CCS 输入框，再把「代替」标签并入被代替标准编号控件；
        /// 返回新补的输入框个数。合并标签失败只记日志，不影响填写。
        /// </summary>
        public static int Ensure(dynamic doc)
        {
            if ((bool)(doc == null)) return 0;
            // The label merge runs only after wrapping and has its own catch, so a merge failure
            // never loses the count of added controls.
            int added = EnsureCore(doc);
            try
            {
                if ((bool)PullReplaceLabel(doc))
                    Diag.Log("CoverInputs：「代替」二字已并入被代替标准编号控件");
            }
            catch (Exception exc)
            {
                Diag.Log("CoverInputs：合并「代替」二字失败（不影响填写）：" + exc.Message);
            }
            return added;
        }

        private static int EnsureCore(dynamic doc)
        {
            if ((bool)(doc == null)) return 0;
            List<int[]> spans;
            // Without the existing spans no overlap check is possible, so the whole pass is
            // skipped instead of risking a nested control.
            try { spans = (List<int[]>)(CollectControlSpans(doc)); }
            catch (Exception exc)
            {
                Diag.Log("CoverInputs：读取现有内容控件失败，跳过补齐：" + exc.Message);
                return 0;
            }
            int added = 0;
            int total;
            try { total = (int)(doc.Paragraphs.Count); }
            catch (Exception exc) { Diag.Log("CoverInputs：读取段落数失败：" + exc.Message); return 0; }
            // A 120-paragraph document is scanned up to paragraph 80; a 30-paragraph one only up
            // to 30.
            int limit = Math.Min(total, 80);    // 封面前部，取前 80 段
            for (int i = 1; i <= limit; i++)
            {
                string t; int pStart; int pEnd; int endMarker;
                try
                {
                    dynamic p = (dynamic)(doc.Paragraphs[i]);
                    dynamic range = (dynamic)(p.Range);
                    // Removes the paragraph mark and the cell-end mark before trimming, so a
                    // paragraph holding only its mark yields empty text and is skipped.
                    t = (string)((string)(range.Text) ?? string.Empty)
                        .Replace("\r", string.Empty).Replace("\a", string.Empty).Trim();
                    pStart = (int)(range.Start);
                    pEnd = (int)(range.End);
                    endMarker = (int)(range.Information(WdInformation.wdActiveEndSectionNumber));
                }
                catch (Exception exc) { Diag.Log("CoverInputs：读第 " + i + " 段失败，跳过：" + exc.Message); continue; }
                // Uses break rather than continue: once a paragraph's end lies past section 1, no
                // later paragraph can be in it.
                if (endMarker != 1) break;          // 过了封面，停止
                if (t.Length == 0 || InsideAny(spans, pStart, pEnd)) continue;
                string tag = Classify(t);
                if (tag == null) continue;
                try
                {
                    ContentControl wrapped = WrapInline(doc, i, "GBTHelper/Cover/" + tag, tag);
                    // Records the new control so a later paragraph overlapping it is treated as
                    // already wrapped.
                    spans.Add(new int[] { wrapped.Range.Start, wrapped.Range.End });
                    added += 1;
                    Diag.Log("CoverInputs：第 " + i + " 段「" + t + "」已装成输入框（" + tag + "）");
                }
                catch (Exception exc)
                {
                    Diag.Log("CoverInputs：第 " + i + " 段装输入框失败：" + exc.Message);
                }
            }
            if (added > 0) Diag.Log("CoverInputs：封面共补齐 " + added + " 个输入框");
            return added;
        }

        /// <summary>
        /// 把第 paragraphIndex 段整段包成文字控件，再设好 Tag / Title。
        /// </summary>
        private static ContentControl WrapInline(dynamic doc, int paragraphIndex, string tag, string title)
        {
            dynamic p = (dynamic)(doc.Paragraphs[paragraphIndex]);
            int s = (int)(p.Range.Start);
            int e = (int)(p.Range.End);
            ContentControl control = WrapInlineRange(doc, s, e);
            SetIdentity(control, tag, title);
            return control;
        }

        /// <summary>
        /// [start,end) 为整段（含段落标记）。控件先包住段首字之后、段落标记之前的文字，
        /// 再把段首字移进控件；文字太短时先在段末补一个临时零宽空格，包好后删掉。
        /// </summary>
        private static ContentControl WrapInlineRange(dynamic doc, int start, int end)
        {
            // n counts the characters before the paragraph mark: "ICS 11.020" at [0,11) gives n =
            // 10.
            int n = end - start - 1;
            bool tempInserted = false;
            // With 0 or 1 characters, a zero-width space goes in before the mark and the paragraph
            // is re-read; "A" at [5,7) becomes [5,8), so n = 2.
            if (n < 2)
            {
                doc.Range(end - 1, end - 1).InsertAfter("\u200B");
                dynamic paragraph = doc.Range(start, start).Paragraphs[1];
                start = (int)(paragraph.Range.Start);
                end = (int)(paragraph.Range.End);
                n = end - start - 1;
                tempInserted = n >= 2;
            }
            if (n >= 2)
            {
                // The control covers the characters after the first, stopping before the mark; for
                // "ICS 11.020" at [0,11) that is [1,10), "CS 11.020".
                ContentControl control = doc.ContentControls.Add(WdContentControlType.wdContentControlText, doc.Range(start + 1, end - 1));
                string zw = (string)(doc.Range(start, start + 1).Text);
                // Copies the first character into the start of the control and then deletes the
                // original outside it, so all the paragraph's text ends up inside the control.
                control.Range.InsertBefore(zw);
                doc.Range(start, start + 1).Delete();   // 段首字已并进控件，删掉原位
                if (tempInserted)
                {
                    try
                    {
                        // Finds the temporary zero-width space by its offset in the control text
                        // and deletes only that character.
                        int zwPos = (int)((string)(control.Range.Text ?? string.Empty)).IndexOf('\u200B');
                        if (zwPos >= 0)
                        {
                            int cs = (int)(control.Range.Start);
                            doc.Range(cs + zwPos, cs + zwPos + 1).Delete();
                        }
                    }
                    catch (Exception exc) { Diag.Log("CoverInputs：清掉临时零宽空格失败（不可见，无影响）：" + exc.Message); }
                }
                return control;
            }
            // Reached only if the paragraph still has fewer than 2 characters after the padding
            // attempt; the control then spans everything before the mark.
            ContentControl c = doc.ContentControls.Add(WdContentControlType.wdContentControlText, doc.Range(start, end - 1));
            return c;
        }

        private static void SetIdentity(ContentControl control, string tag, string title)
        {
            // A failure here is logged and the control is still returned, so it stays fillable
            // without its tag or title.
            try { control.Tag = tag; control.Title = title; }
            catch (Exception exc) { Diag.Log("CoverInputs：设置控件属性失败（不影响可填）：" + exc.Message); }
        }

        /// <summary>
        /// 找被代替标准编号的文字控件（Tag 含 ReplaceNumber 或 Title 含「被代替」）：
        /// 同段里控件前面若有含「代替」的标签文字，就把它并进控件并删掉原文字，返回 true。
        /// 控件已在段首则什么都不动（返回 false）——宁可原样也绝不把草稿字和标签一起搅没。
        /// </summary>
        public static bool PullReplaceLabel(dynamic doc)
        {
            int count;
            try { count = (int)(doc.ContentControls.Count); }
            catch { return false; }
            for (int i = 1; i <= count; i++)
            {
                try
                {
                    dynamic cc = (dynamic)(doc.ContentControls[i]);
                    string tag = (string)(cc.Tag) ?? string.Empty;
                    string title = (string)(cc.Title) ?? string.Empty;
                    // A control qualifies if its tag contains "ReplaceNumber", ignoring case, or
                    // its title contains "被代替".
                    if (tag.IndexOf("ReplaceNumber", StringComparison.OrdinalIgnoreCase) < 0
                        && title.IndexOf("被代替", StringComparison.Ordinal) < 0) continue;
                    if ((int)(cc.Type) != (int)WdContentControlType.wdContentControlText) continue;    // 只处理文字控件
                    int ps = (int)(cc.Range.Paragraphs[1].Range.Start);
                    int controlStart = (int)(cc.Range.Start);
                    // Returns false for the whole search, not just this control, so the first
                    // qualifying control that already starts its paragraph ends the search.
                    if (controlStart <= ps) return false;           // 控件已在段首，前面没有标签
                    // Takes the text from the paragraph start up to the control, removing only the
                    // paragraph and cell marks, so its spacing is kept when moved.
                    string text = CleanText((string)(doc.Range(ps, controlStart).Text));
                    if (text.IndexOf("代替", StringComparison.Ordinal) < 0) continue;  // 控件前不是被代替类标签，不动
                    // The label is inserted inside the control before the outside copy is deleted;
                    // only the first merge is done, then the method returns.
                    cc.Range.InsertBefore(text);
                    doc.Range(ps, controlStart).Delete();
                    return true;
                }
                catch (Exception exc)
                {
                    Diag.Log("CoverInputs：处理「代替」二字失败（保持原样）：" + exc.Message);
                }
            }
            return false;
        }

        private static string CleanText(string raw)
        {
            if (string.IsNullOrEmpty(raw)) return string.Empty;
            return raw.Replace("\r", string.Empty).Replace("\a", string.Empty);
        }

        private static string Classify(string text)
        {
            // ICS is tested first. The returned name becomes the control title and the tag suffix,
            // e.g. "GBTHelper/Cover/ICS 号".
            if (IcsPattern.IsMatch(text)) return "ICS 号";
            if (CcsPattern.IsMatch(text)) return "CCS 号";
            return null;
        }

        /// <summary>
        /// 现有内容控件的[start,end) 区间（只读）。
        /// </summary>
        private static List<int[]> CollectControlSpans(dynamic doc)
        {
            var spans = new List<int[]>();
            // A failure reading the count propagates to the caller's catch. A failure on one
            // control only drops that control's span.
            int count = (int)(doc.ContentControls.Count);
            for (int i = 1; i <= count; i++)
            {
                try
                {
                    dynamic cc = (dynamic)(doc.ContentControls[i]);
                    dynamic r = (dynamic)(cc.Range);
                    spans.Add(new int[] { (int)(r.Start), (int)(r.End) });
                }
                catch (Exception exc)
                {
                    Diag.Log("CoverInputs：读第 " + i + " 个控件区间失败：" + exc.Message);
                }
            }
            return spans;
        }

        private static bool InsideAny(List<int[]> spans, int start, int end)
        {
            for (int i = 0; i < spans.Count; i++)
            {
                int[] span = spans[i];
                // Half-open overlap test: with a span [10,20), a paragraph at [20,30) does not
                // overlap, while [15,25) does.
                if (start < span[1] && end > span[0]) return true;
            }
            return false;
        }
    }
}
