/*
 * Finds each landscape section that is followed by a non-landscape one, and refills that next
 * section's blank primary header, its blank even-page header when odd/even headers are on, and its
 * blank primary footer. RestoreOneHeader and SetFooterPageField do the rebuilding, and every
 * failure only goes to Diag.Log.
 */
using System;
using System.Windows.Forms;
using Microsoft.Office.Interop.Word;
using _W = Microsoft.Office.Interop.Word;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        /// <summary>补横页干扰后检查后续单双数纵排节书眉/页码；只输出诊断，不打断刷新。</summary>
        private static int RepairFollowingVerticalStories(dynamic doc)
        {
            int repaired = 0;
            try
            {
                int n = (int)doc.Sections.Count;
                // The loop stops at n-1 so each section pairs with its successor; with 3 sections
                // it checks (1,2) and (2,3).
                for (int s = 1; s < n; s++)
                {
                    // In Word's WdOrientation, 1 is landscape.
                    if (Convert.ToInt32(doc.Sections[s].PageSetup.Orientation) != 1) continue;
                    int s2 = s + 1;
                    if (s2 > n) break;
                    if (Convert.ToInt32(doc.Sections[s2].PageSetup.Orientation) == 1) continue;

                    bool changed = false;
                    // Each story has its own try, so one failure doesn't skip the other two.
                    try
                    {
                        if (IsBlankStory(doc.Sections[s2].Headers[1]))
                        {
                            RestoreOneHeader(doc, s2, 1, null, false); changed = true;
                        }
                    }
                    catch (Exception ex) { Diag.Log("WordBridge：补横页后单数页书眉失败：" + ex.Message); }

                    try
                    {
                        bool oddEven = Convert.ToBoolean(doc.Sections[s2].PageSetup.OddAndEvenPagesHeaderFooter);
                        // Index 3 is the even-pages header, which Word only uses when odd/even
                        // headers are enabled.
                        if (oddEven && IsBlankStory(doc.Sections[s2].Headers[3]))
                        {
                            RestoreOneHeader(doc, s2, 3, null, true); changed = true;
                        }
                    }
                    catch (Exception ex) { Diag.Log("WordBridge：补横页后双数页书眉失败：" + ex.Message); }

                    try
                    {
                        if (IsBlankStory(doc.Sections[s2].Footers[1]))
                        {
                            SetFooterPageField(doc.Sections[s2], (int)_W.WdHeaderFooterIndex.wdHeaderFooterPrimary, false);
                            changed = true;
                        }
                    }
                    catch (Exception ex) { Diag.Log("WordBridge：补横页后单数页页码失败：" + ex.Message); }

                    // A section counts once even if several of its stories were refilled.
                    if (changed) repaired++;
                }
            }
            catch (Exception ex) { Diag.Log("WordBridge：补横页后纵排节书眉页码失败（不拦刷新）：" + ex.Message); }
            // After an outer failure, the count reached so far is returned.
            return repaired;
        }
    }
}
