/*
 * Refreshes headers and page numbers of the landscape sections in a Word document through
 * late-bound COM calls and reports the outcome as a user-facing message. It counts landscape
 * sections first and returns false if there are none. Otherwise it repaginates, splits landscape
 * sections, restores their header/footers and repairs the vertical sections that follow, all in
 * one EditGate scope, then recounts.
 */
using System;

namespace GBTHelper.Core
{
    // Direct Word object helpers.
    internal static partial class WordBridge
    {
        internal static bool RefreshLandscapeHeaders(dynamic doc, out string message)
        {
            message = null;
            if (doc == null)
            {
                message = "当前没有打开的文档。";
                return false;
            }

            try
            {
                const int landscape = 1;

                int total = (int)doc.Sections.Count;
                int initialCount = 0;
                for (int i = 1; i <= total; i++)
                {
                    try
                    {
                        dynamic sec = doc.Sections[i];
                        // A section whose orientation cannot be read is left out of the count
                        // instead of failing the whole refresh.
                        if (Convert.ToInt32(sec.PageSetup.Orientation) == landscape) initialCount++;
                    }
                    catch { /* ignore individual section */ }
                }
                if (initialCount == 0)
                {
                    message = "这份文档里没有横向页面，不需要刷新。";
                    return false;
                }

                using (EditGate(doc))
                {
                    // Repagination comes first, so the splitting and header steps below work from
                    // the current page breaks.
                    ForceRepaginate(doc, "拆页前");
                    int splitCount = SplitMultiPageLandscapeSections(doc);
                    if (splitCount > 0)
                    {
                        Diag.Log("WordBridge：刷新时把跨页横排节拆成 " + splitCount + " 个新节");
                    }

                    EnsureLandscapeHeaderFooters(doc);
                    int repaired = RepairFollowingVerticalStories(doc);
                    if (repaired > 0)
                    {
                        Diag.Log("WordBridge：刷新时补回 " + repaired + " 个纵排节的书眉/页码");
                    }
                }

                int changedCount = 0;
                // The section count is read again on each pass because splitting may have added
                // sections, so changedCount can differ from initialCount.
                for (int i = 1; i <= (int)doc.Sections.Count; i++)
                {
                    try
                    {
                        dynamic sec = doc.Sections[i];
                        if (Convert.ToInt32(sec.PageSetup.Orientation) == landscape) changedCount++;
                    }
                    catch { /* ignore individual section */ }
                }

                message = "已按当前分页重排 " + changedCount + " 个横向节的书眉与页码。";
                return true;
            }
            catch (Exception ex)
            {
                // Any exception, including one thrown inside the EditGate scope, becomes a false
                // result carrying the exception text.
                message = "刷新横向页书眉失败：" + ex.Message;
                Diag.Log("WordBridge：" + message);
                return false;
            }
        }
    }
}
