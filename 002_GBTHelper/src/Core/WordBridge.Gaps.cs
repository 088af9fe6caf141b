/*
 * Adds Word glue to WordBridge: one-time application event hooks, page-start anchors, per-document
 * content-control exit hooks, and paragraph edits. The edits append to a chapter, replace closing
 * punctuation, or clear coloured change marks. Paragraph methods take 1-based paragraph numbers
 * and go through the GetParagraph* and SetParagraphText helpers, and most of them log failures and
 * return false instead of throwing. Small helpers bring a document window forward and tag log
 * lines with a document name.
 */
using System;
using System.Collections.Generic;
using Word = Microsoft.Office.Interop.Word;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        /// <summary>启动时挂一次应用程序事件：保存前、打印前、选区变化、打开与新建文档。</summary>
        internal static void HookApplicationEvents(object application)
        {
            // _beforeSaveHooked turns later calls into no-ops, so the handlers are attached at
            // most once.
            if (_beforeSaveHooked || application == null) return;
            _appEvents = (Word.ApplicationEvents4_Event)application;
            // Handlers are held in static fields, which keeps these delegate instances referenced
            // after the method returns.
            _beforeSaveHandler = OnDocumentBeforeSave;
            _beforePrintHandler = OnDocumentBeforePrint;
            _selectionHandler = OnWindowSelectionChange;
            _appEvents.DocumentBeforeSave += _beforeSaveHandler;
            _appEvents.DocumentBeforePrint += _beforePrintHandler;
            _appEvents.WindowSelectionChange += _selectionHandler;
            // Opened and newly created documents both go through HookDocumentEvents.
            _appEvents.DocumentOpen += HookDocumentEvents;
            _appEvents.NewDocument += HookDocumentEvents;
            _beforeSaveHooked = true;
        }

        /// <summary>
        /// 取第 pageNo 页（物理页）开头的位置作锚点；GoTo 落到别的页（页不存在）时返回 false。
        /// </summary>
        internal static bool TryPageAnchor(object doc, int pageNo, out object anchor)
        {
            // Same result as the quiet variant, but a miss is also logged.
            if (TryPageAnchorQuiet(doc, pageNo, out anchor)) return true;
            Diag.Log("WordBridge：取不到第 " + pageNo + " 页的锚点");
            return false;
        }

        internal static bool TryPageAnchorQuiet(object doc, int pageNo, out object anchor)
        {
            anchor = null;
            try
            {
                // GoTo past the last page lands on another page; for example, asking for page 7 of
                // a 5-page document returns a range on page 5.
                dynamic ws = ((dynamic)doc).Content.GoTo(1, 1, pageNo); // wdGoToPage, wdGoToAbsolute
                // Comparing the active end's page number with pageNo turns that case into false
                // instead of a wrong anchor.
                if (ws == null || Convert.ToInt32(ws.Information(3)) != pageNo) return false; // wdActiveEndPageNumber
                anchor = ws;
                return true;
            }
            catch
            {
                // Any COM error also means no anchor.
                return false;
            }
        }

        /// <summary>
        /// 给文档挂一次内容控件退出事件（日期校验、封面名称同步）；同一文档只挂一次，顺带清掉已关闭文档的记录。
        /// </summary>
        private static void HookDateEvents(dynamic doc)
        {
            if (doc == null) return;
            try
            {
                // Hosts of closed documents are dropped before the duplicate check.
                PruneClosedHosts();
                foreach (DateEventHost h in DateEventHosts)
                    if (ReferenceEquals(h.Document, (object)doc)) return;
                var document = (Microsoft.Office.Interop.Word.Document)doc;
                var host = new DateEventHost
                {
                    Document = document,
                    Exit = OnDateControlExit,
                };
                ((Microsoft.Office.Interop.Word.DocumentEvents2_Event)document).ContentControlOnExit += host.Exit;
                DateEventHosts.Add(host);
                Diag.Log("WordBridge：已挂日期控件事件 —— " + document.Name);
            }
            catch (Exception ex)
            {
                Diag.Log("WordBridge：挂日期控件事件失败：" + ex.Message);
            }
        }

        /// <summary>
        /// 在标题为 chapterTitle 的一级章（或参考文献）末尾追加一段；paragraphNumber 为新段序号。
        /// </summary>
        public static bool AppendToChapter(dynamic doc, string chapterTitle, string text, string styleName, out int paragraphNumber)
        {
            paragraphNumber = -1;
            try
            {
                int count = (int)doc.Paragraphs.Count;
                int head = -1;
                // The first level-1 heading or references title whose text matches chapterTitle
                // becomes the chapter head, and the loop stops at that match.
                for (int i = 1; i <= count && head < 0; i++)
                {
                    var p = new DocParagraph { StyleName = GetParagraphStyleName(doc, i), Text = CleanParagraphText(GetParagraphText(doc, i)).Trim() };
                    if ((DocSnapshot.EffectiveHeadingLevel(p) == 1 || p.StyleName.EndsWith("参考文献标题", StringComparison.Ordinal))
                        && DocSnapshot.HeadingTextEquals(p, chapterTitle)) head = i;
                }
                if (head < 0) return false;
                int last = head;
                // Scans forward until the next level-0 or level-1 heading, an annex mark, a
                // references title, or the end of a section; a paragraph that ends a section is
                // still considered before the loop stops.
                for (int i = head + 1; i <= count; i++)
                {
                    var p = new DocParagraph { StyleName = GetParagraphStyleName(doc, i), Text = CleanParagraphText(GetParagraphText(doc, i)).Trim() };
                    int level = DocSnapshot.EffectiveHeadingLevel(p);
                    if (level == 0 || level == 1 || p.StyleName.IndexOf("附录标识", StringComparison.Ordinal) >= 0
                        || p.StyleName.EndsWith("参考文献标题", StringComparison.Ordinal)) break;
                    // last tracks the last non-empty paragraph, so trailing empty paragraphs stay
                    // after the new one. Example: head 10, paragraph 11 has text, 12 is empty and
                    // 13 is a level-1 heading, so last = 11 and the new paragraph is 12.
                    if (!p.IsEmpty) last = i;
                    if (EndsSection(doc, i)) break;
                }
                dynamic range = doc.Paragraphs[last].Range;
                // InsertParagraphAfter makes the new paragraph number last + 1, which is then
                // filled and styled by that number.
                range.InsertParagraphAfter();
                paragraphNumber = last + 1;
                SetParagraphText(doc, paragraphNumber, text);
                if (!string.IsNullOrEmpty(styleName))
                {
                    // A missing style leaves the text in place and the method still returns true.
                    try { doc.Paragraphs[paragraphNumber].Style = styleName; }
                    catch (Exception ex) { Diag.Log("WordBridge：段落样式 " + styleName + " 不可用（文字已写入）：" + ex.Message); }
                }
                return true;
            }
            catch (Exception ex)
            {
                Diag.Log("WordBridge：在「" + chapterTitle + "」末尾补段失败：" + ex.Message);
                return false;
            }
        }

        /// <summary>把段尾的标点（trailingMarks 里的任意个）换成 mark。</summary>
        public static bool ReplaceEndingPunctuation(dynamic doc, int paragraphNumber, string mark, string[] trailingMarks)
        {
            try
            {
                string text = CleanParagraphText(GetParagraphText(doc, paragraphNumber)).TrimEnd();
                bool stripped = true;
                // Repeats until a full pass strips nothing, so stacked marks go in any order.
                // Example: "结束。；" with marks {"。", "；"}: the first pass strips "；", the second
                // strips "。", and the third finds none, giving "结束" + mark.
                while (stripped && text.Length > 0)
                {
                    stripped = false;
                    foreach (string m in trailingMarks)
                    {
                        // Empty marks are skipped, because an empty string always matches and the
                        // loop would never end.
                        if (m.Length > 0 && text.EndsWith(m, StringComparison.Ordinal))
                        {
                            text = text.Substring(0, text.Length - m.Length).TrimEnd();
                            stripped = true;
                        }
                    }
                }
                // The whole paragraph is rewritten with mark appended; a paragraph made only of
                // these marks becomes just mark.
                return SetParagraphText(doc, paragraphNumber, text + mark);
            }
            catch (Exception ex)
            {
                Diag.Log("WordBridge：改第 " + paragraphNumber + " 段结尾标点失败：" + ex.Message);
                return false;
            }
        }

        /// <summary>把标成改动色 color 的文字恢复为自动颜色。</summary>
        public static bool ClearChangeMarks(dynamic doc, int color, out string reason)
        {
            reason = null;
            if (doc == null) { reason = "当前没有打开的文档。"; return false; }
            int cleared = 0;
            try
            {
                int count = (int)doc.Paragraphs.Count;
                for (int i = 1; i <= count; i++)
                {
                    dynamic range = doc.Paragraphs[i].Range;
                    // A paragraph in one colour reports that colour directly and is reset in one
                    // step, counting once.
                    int whole = Convert.ToInt32(range.Font.Color);
                    if (whole == color)
                    {
                        range.Font.Color = ColorAutomatic;
                        cleared++;
                        continue;
                    }
                    if (whole != 9999999) continue; // wdUndefined：段内颜色不一，逐字看
                    // With mixed colours, each character is checked and reset on its own, and each
                    // counts once.
                    dynamic chars = range.Characters;
                    int n = (int)chars.Count;
                    for (int k = 1; k <= n; k++)
                    {
                        dynamic ch = chars[k];
                        if (Convert.ToInt32(ch.Font.Color) == color) { ch.Font.Color = ColorAutomatic; cleared++; }
                    }
                }
                // cleared adds up paragraphs and characters that were reset; it is only logged.
                Diag.Log("WordBridge：已清除改动标记 " + cleared + " 处");
                return true;
            }
            catch (Exception ex)
            {
                reason = ex.Message;
                Diag.Log("WordBridge：清除改动标记失败：" + ex.Message);
                return false;
            }
        }
    }

    /// <summary>窗口工具。</summary>
    internal static class Utils
    {
        /// <summary>把文档窗口提到前台；文档已关闭（取不到窗口）时返回 false。</summary>
        public static bool BringWindowToFront(dynamic doc)
        {
            try
            {
                dynamic window = doc.ActiveWindow;
                if (window == null) return false;
                // A failed activation is only logged, and the method still returns true because
                // the window exists.
                try { window.Activate(); }
                catch (Exception ex) { Diag.Log("静默忽略 [Utils.BringWindowToFront 激活窗口失败]：" + ex.Message); }
                return true;
            }
            catch
            {
                return false;
            }
        }
    }

    /// <summary>日志里标明是哪份文档。</summary>
    internal static class DocSession
    {
        public static string FormatRunLog(dynamic doc)
        {
            // Reading Name from a closed document throws, which gives the closed-document tag
            // instead.
            try { return "[" + Convert.ToString(doc.Name) + "]"; }
            catch { return "[（已关闭的文档）]"; }
        }
    }
}
