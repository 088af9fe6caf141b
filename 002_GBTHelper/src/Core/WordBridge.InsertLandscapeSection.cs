/*
 * Inserts a landscape page after the page holding the cursor in a Word document driven through
 * late-bound COM calls. The method finds where the cursor's page ends, moves that point past a
 * table if needed, and works out the section index there. It first tries to reuse an existing
 * empty landscape section; otherwise it makes two next-page section breaks and sets the middle
 * section to landscape and the one after it to portrait. A chain of helpers then restores headers,
 * footers and page numbering around the new section, and finally the page is refreshed and the
 * caret placed. All of this runs inside EditGate, and every failure path ends with false and a
 * message in error.
 */
using System;
using System.IO.Compression;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        /// <summary>在光标所在页之后插入一节横排页，前后各切一刀分节，横排节之后恢复纵排并续接书眉与页码。</summary>
        public static bool InsertLandscapeSection(dynamic doc, out string error)
        {
            // These constants hold the Word object-model enum values for table detection, adjusted
            // page number, next-page section break, page orientation, header kinds and
            // collapse-to-start.
            const int wdWithInTable = 12;
            const int wdActiveEndAdjustedPageNumber = 1;
            const int wdSectionBreakNextPage = 2;
            const int wdOrientPortrait = 0;
            const int wdOrientLandscape = 1;
            const int wdHeaderFooterPrimary = 1;
            const int wdHeaderFooterEvenPages = 3;
            const int wdCollapseStart = 1;

            error = null;
            // The disposable from EditGate covers the whole edit, so early returns also leave the
            // gate.
            using (EditGate(doc))
            {
                try
                {
                    dynamic app = Application;
                    dynamic sel = app == null ? null : app.Selection;
                    if (sel == null) { error = "没有可用的光标位置。"; return false; }

                    // 光标所在页的范围；取不到页书签就用光标范围。
                    dynamic pageRange;
                    // "\page" is Word's predefined bookmark for the page the selection is on; if
                    // it cannot be read, only the selection's own range is used.
                    try { pageRange = sel.Bookmarks["\\page"].Range; }
                    catch { pageRange = sel.Range; }
                    int pageEnd = (int)pageRange.End;

                    // 光标在表格里时，刀口挪到整张表之后，避免把表格拆开。
                    try
                    {
                        // If the page end falls inside a table, the cut moves to the end of that
                        // table, so a section break never splits a table.
                        dynamic endRange = doc.Range(pageEnd > 0 ? pageEnd - 1 : pageEnd, pageEnd > 0 ? pageEnd - 1 : pageEnd);
                        if ((bool)endRange.Information(wdWithInTable))
                            pageEnd = (int)endRange.Tables[1].Range.End;
                    }
                    catch (Exception tex) { Diag.Log("静默忽略 [WordBridge.cs:4075 不在表格里就按原位置]：" + tex.Message); }

                    // The section is read at the character just before the cut, so pageEnd=500
                    // probes position 499; if that fails, the selection's section is used, then 1.
                    int current = 1;
                    try
                    {
                        int probe = pageEnd > 0 ? pageEnd - 1 : pageEnd;
                        current = (int)doc.Range(probe, probe).Sections[1].Index;
                    }
                    catch
                    {
                        try { current = (int)sel.Sections[1].Index; }
                        catch { current = 1; }
                    }

                    // When reuse succeeds, no break is inserted and the method reports success at
                    // once.
                    if (TryReuseFollowingLandscape(doc, current, pageEnd))
                    {
                        Diag.Log("WordBridge：光标页之后已是空横排页，直接复用（不再重复分节）");
                        return true;
                    }

                    int sectionsBefore = (int)doc.Sections.Count;
                    TraceSections(doc, "插横页前");
                    TraceSectionAt(doc, pageEnd - 1, "pageEnd-1");
                    TraceSectionAt(doc, pageEnd, "pageEnd");

                    // 第一刀：光标页末尾插下一页分节符，后面就是横排节。
                    dynamic r1 = doc.Range(pageEnd, pageEnd);
                    // After this break the cursor page stays in section current, and the text from
                    // the cut onward starts a new section that the code assumes is current+1.
                    r1.InsertBreak(wdSectionBreakNextPage);
                    TraceSections(doc, "第一刀后");
                    Diag.Log("WordBridge：[刀口] 第一刀 pageEnd=" + pageEnd.ToString() + "，r1 现为 (" + ((int)r1.Start).ToString() + "," + ((int)r1.End).ToString() + ")");

                    int land = current + 1;
                    // If the section count did not grow past current, no new section can be
                    // assumed, so the method stops here.
                    if (land > (int)doc.Sections.Count) { error = "宿主没有建立新的节，无法插入横向页面。"; return false; }

                    // 第二刀：横排节起点再切一次，横排节之后的内容回到纵排节。
                    int landStart = (int)r1.End;
                    // If r1 did not stretch over the inserted break, its end is no use as a
                    // position, so the start of section land is used instead.
                    if (landStart <= pageEnd)
                        landStart = (int)doc.Sections[land].Range.Start;
                    dynamic r2 = doc.Range(landStart, landStart);
                    // The second break ends section land at landStart, and whatever followed moves
                    // into section land+1, which is tracked as after.
                    r2.InsertBreak(wdSectionBreakNextPage);
                    int after = land + 1;
                    TraceSections(doc, "第二刀后");
                    TraceSectionAt(doc, landStart - 1, "landStart-1");
                    TraceSectionAt(doc, landStart, "landStart");
                    TraceSectionAt(doc, landStart + 1, "landStart+1");

                    // 推算出的横排节若越界或非空，就在邻近几节里找一个空节来用。
                    try
                    {
                        bool outOfRange = land < 1 || land > (int)doc.Sections.Count;
                        // With current=4 and land=5 non-empty, sections 6 and 7 (capped by the
                        // count) are checked and the first empty one becomes land; if none is
                        // found, land stays as computed.
                        if (outOfRange || !IsEmptySection(doc, land))
                        {
                            int cnt = (int)doc.Sections.Count;
                            int found = -1;
                            for (int s = Math.Max(1, current + 1); s <= Math.Min(cnt, current + 3); s++)
                            {
                                if (s != land && IsEmptySection(doc, s)) { found = s; break; }
                            }
                            if (found > 0) { Diag.Log("WordBridge：横排节序号推算得 " + land.ToString() + "（非空），改用邻域空节 " + found.ToString()); land = found; }
                            after = land + 1;
                        }
                    }
                    catch (Exception cex)
                    {
                        Diag.Log("WordBridge：横排节认节复核失败（沿用序号推算）：" + cex.Message);
                        after = land + 1;
                    }
                    Diag.Log("WordBridge：[认节] 最终 land=" + land.ToString() + " after=" + after.ToString() + "（current=" + current.ToString() + " pageEnd=" + pageEnd.ToString() + " landStart=" + landStart.ToString() + "）");

                    if ((int)doc.Sections.Count < after) { error = "宿主没有建立新的节，无法插入横向页面。"; return false; }

                    // The following section is set to portrait explicitly, so the content after
                    // the landscape page keeps an upright layout.
                    doc.Sections[after].PageSetup.Orientation = wdOrientPortrait;
                    dynamic landSection = doc.Sections[land];
                    landSection.PageSetup.Orientation = wdOrientLandscape;

                    // 宿主切横排后纸宽纸高未必对调，宽小于高时手动摆正。
                    try
                    {
                        double pageW = Convert.ToDouble(landSection.PageSetup.PageWidth);
                        double pageH = Convert.ToDouble(landSection.PageSetup.PageHeight);
                        // Example: 595 wide by 842 high after the switch is swapped to 842 by 595,
                        // so the landscape page is really wider than tall.
                        if (pageW < pageH)
                        {
                            landSection.PageSetup.PageWidth = pageH;
                            landSection.PageSetup.PageHeight = pageW;
                        }
                    }
                    catch (Exception mex) { Diag.Log("WordBridge：横排页纸宽纸高摆正失败（沿用宿主默认）：" + mex.Message); }

                    try
                    {
                        dynamic landRange = landSection.Range;
                        // A styling failure is only logged, because the section breaks are already
                        // in place.
                        int paraCount = (int)landRange.Paragraphs.Count;
                        for (int k = 1; k <= paraCount; k++)
                            ApplyBodyStyle(landRange.Paragraphs[k]);
                    }
                    catch (Exception sex) { Diag.Log("静默忽略 [WordBridge.cs:4211 样式设置失败不影响分节]：" + sex.Message); }

                    // The headers of the section before the landscape one are captured first, so
                    // the following helpers can copy them into section after; each stays null if
                    // it cannot be read.
                    dynamic prevOddHeader = null, prevEvenHeader = null;
                    try { prevOddHeader = doc.Sections[land - 1].Headers[wdHeaderFooterPrimary].Range.FormattedText; } catch (Exception hex) { Diag.Log("静默忽略 [WordBridge.cs:4220 prevOddHeader 失败]：" + hex.Message); }
                    try { prevEvenHeader = doc.Sections[land - 1].Headers[wdHeaderFooterEvenPages].Range.FormattedText; } catch (Exception fex) { Diag.Log("静默忽略 [WordBridge.cs:4221 prevEvenHeader 失败]：" + fex.Message); }

                    // The page-break cleanup spans from the section before the landscape one to
                    // the section after after.
                    ClearInheritedPageBreaks(doc, land - 1, after + 1);
                    RestoreFollowingSectionLayout(doc, after, prevOddHeader, prevEvenHeader);
                    // Numbering is continued in both new sections, so the page numbers run on
                    // across the landscape page.
                    ContinuePageNumbering(doc.Sections[land], "横排节");
                    ContinuePageNumbering(doc.Sections[after], "横排节后");
                    EnsureLandscapeHeaderFooters(doc);
                    // The helper returns how many portrait sections it repaired, and that count is
                    // logged only when it is above zero.
                    int bodyFixed = RepairFollowingVerticalStories(doc);
                    if (bodyFixed > 0) Diag.Log("WordBridge：插入横排页后补回 " + bodyFixed.ToString() + " 个纵排节的书眉/页码");
                    EnsureLandscapeTypingLine(landSection);

                    try
                    {
                        // Repagination and screen refresh are cosmetic here; a failure is logged
                        // and the method still returns true.
                        doc.Repaginate();
                        app.ScreenRefresh();
                    }
                    catch (Exception rex) { Diag.Log("WordBridge：插入横排页后立即重排失败（不影响结果）：" + rex.Message); }

                    // 光标落到横排页首段开头。
                    try
                    {
                        // The caret lands at the start of the landscape section's first paragraph,
                        // ready for typing.
                        dynamic caret = landSection.Range.Paragraphs[1].Range;
                        caret.Collapse(wdCollapseStart);
                        caret.Select();
                    }
                    catch (Exception ins) { Diag.Log("静默忽略 [WordBridge.cs:4244 定位光标失败不影响功能]：" + ins.Message); }

                    // The toast shows the page number that Word reports for the end of the
                    // landscape section's range, and only when toasts are enabled; any failure is
                    // ignored.
                    try { if (GBTHelper.Ui.Toast.Enabled) { int pNo = Convert.ToInt32(doc.Sections[land].Range.Information(wdActiveEndAdjustedPageNumber)); GBTHelper.Ui.Toast.Show(HostWindowHandle(), GBTHelper.Ui.ToastKind.Success, "已插入横排页（第 " + pNo.ToString() + " 页）", "点一下页面就能开始输入，书眉页码会自动补。", 5000); } } catch (Exception toex) { Diag.Log("WordBridge：插入横排页的提示条失败（忽略）：" + toex.Message); }

                    Diag.Log("WordBridge：已在光标页后插入横向页面（横排节 " + land.ToString() + "；节数 " + sectionsBefore.ToString() + " → " + ((int)doc.Sections.Count).ToString() + "，第二刀落点 " + landStart.ToString() + "，pageEnd " + pageEnd.ToString() + "）");
                    return true;
                }
                catch (Exception ex)
                {
                    // Any exception not caught by the inner blocks is turned into the error text
                    // and a false result.
                    error = "插入横向页面失败：" + ex.Message;
                    Diag.Log("WordBridge：" + error);
                    return false;
                }
            }
        }
    }
}
