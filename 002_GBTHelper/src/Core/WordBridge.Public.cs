/*
 * Rebuilds the rotated file-number and page-number boxes for each page of the document's landscape
 * sections. It collects the landscape section indices, prepares their stories and repairs the
 * portrait sections that follow, then records an anchor and odd/even flag for every page it can
 * anchor. With automatic pagination switched off, it purges old rotated boxes and adds new ones
 * from that plan. Pagination is then restored and the layout refreshed, and any failure is logged
 * rather than thrown.
 */
using System;
using System.Collections.Generic;
using Word = Microsoft.Office.Interop.Word;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        private static void EnsureLandscapeHeaderFooters(dynamic doc)
        {
            // 为横排节逐页重建旋转的文件编号框和页码框。
            try {
                int total = (int)doc.Sections.Count;
                List<int> ls = new List<int>();
                for (int i = 1; i <= total; i++) {
                    dynamic s = doc.Sections[i];
                    // Orientation arrives through the dynamic COM object, so it is converted to
                    // int before comparing with the enum value.
                    if (Convert.ToInt32(s.PageSetup.Orientation) == (int)Word.WdOrientation.wdOrientLandscape) {
                        ls.Add(i);
                    }
                }
                // A document with no landscape sections returns here with nothing repaginated or
                // changed.
                if (ls.Count == 0) {
                    return;
                }

                ForceRepaginate(doc, "重排横排书眉前");
                for (int k = 0; k < ls.Count; k++) {
                    PrepareLandscapeStories(doc.Sections[ls[k]]);
                }
                // Returns how many portrait sections had their headers or page numbers restored; a
                // log line is written only when that count is positive.
                int forced = RepairFollowingVerticalStories(doc);
                if (forced > 0) { Diag.Log("WordBridge：刷新时补回 " + forced + " 个纵排节的书眉/页码"); }
                TraceShapeScopes(doc, "重排前");

                bool hasFname = false;
                // If the lookup throws, hasFname stays false, so only page-number boxes are built.
                try { hasFname = FindParagraph(doc, "GBalritro_文件编号", null) > 0; }
                catch (Exception ex) { Diag.Log("WordBridge：重排时查文件编号段失败：" + ex.Message); }

                // 逐页取锚点，并记下该页按显示页码的奇偶。
                List<LandscapePlanItem> plans = new List<LandscapePlanItem>();
                for (int k = 0; k < ls.Count; k++) {
                    int section = ls[k];
                    dynamic sec = doc.Sections[section];
                    foreach (int pageNo in PagesOfSection(doc, section, sec)) {
                        object prev = null;
                        // Pages with no anchor get no plan entry, so plans can hold fewer entries
                        // than the sections have pages.
                        if (!TryPageAnchorQuiet(doc, pageNo, out prev)) {
                            continue;
                        }
                        plans.Add(new LandscapePlanItem {
                            SectionIndex = section,
                            PageNo = pageNo,
                            Odd = IsOddByDisplayedNumber(doc, pageNo),
                            Anchor = prev
                        });
                    }
                }

                dynamic app = null;
                // Only movedPaginationOff triggers the restore, so pagination is reset only when
                // this code switched it off; if reading the option fails, boxes are built with
                // pagination unchanged.
                bool wasPaginating = true;
                bool movedPaginationOff = false;
                try {
                    app = doc.Application;
                    wasPaginating = Convert.ToBoolean(app.Options.Pagination);
                    if (wasPaginating) { app.Options.Pagination = false; movedPaginationOff = true; }
                }
                catch (Exception ex) { Diag.Log("WordBridge：关闭自动分页失败（按原速建框）：" + ex.Message); }

                try {
                    PurgeRotatedBoxes(doc);
                    for (int k = 0; k < plans.Count; k++) {
                        LandscapePlanItem plan = plans[k];
                        // The section object itself is what gets passed as the header argument.
                        object header = doc.Sections[plan.SectionIndex];
                        // Each plan yields a page-number box, plus a file-number box when that
                        // paragraph exists.
                        if (hasFname) { AddRotatedFieldBox(doc, header, true, plan.Odd,
                            plan.SectionIndex, "STYLEREF  GBalritro_文件编号  \\* MERGEFORMAT", plan.Anchor, plan.PageNo); }
                        AddRotatedFieldBox(doc, header, false, plan.Odd,
                            plan.SectionIndex, "PAGE  \\* MERGEFORMAT", plan.Anchor, plan.PageNo);
                    }
                }
                finally {
                    // Runs even when box building throws, so the user's pagination setting is put
                    // back.
                    if (movedPaginationOff) {
                        try { app.Options.Pagination = wasPaginating; }
                        catch (Exception ex) { Diag.Log("WordBridge：恢复自动分页失败：" + ex.Message); }
                    }
                }

                ForceRepaginate(doc, "重排横排书眉后");
                Diag.Log("WordBridge：已按旋转阅读重排 " + ls.Count + " 个横排节（" + plans.Count + " 页）");
                TraceShapeScopes(doc, "重排后");
            }
            catch (Exception ex) {
                // The exception is swallowed, so the caller continues even if only some boxes were
                // rebuilt.
                Diag.Log("WordBridge：横排节页眉页脚兜底核对失败：" + ex.Message);
            }
        }
    }
}
