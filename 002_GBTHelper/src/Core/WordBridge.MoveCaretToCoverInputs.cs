/*
 * Puts Word's insertion point on a content control in the document's first section (the cover), so
 * the caret lands on a cover input. When preferred is negative it takes the first cover control;
 * otherwise it takes the control whose range contains preferred, or else the nearest one. It reads
 * the late-bound Application property, sets the caret with Selection.SetRange and scrolls the
 * window to it. Every failure is logged through Diag.Log and swallowed.
 */
using System;

namespace GBTHelper.Core
{
    /// <summary>
    /// 只在函数内部临时后绑定 Word.Application。
    /// </summary>
    internal static partial class WordBridge
    {
        // ---------- 锁定封面时插入点归位 ----------
        // 只考虑位于第 1 小节（封面）的内容控件：
        // preferred<0 取第一个；否则取包含 preferred 或距离它最近的那个。
        private static void MoveCaretToCoverInputs(dynamic doc, int preferred)
        {
            // Any COM error below goes to the outer catch, which only logs, so the caller carries
            // on.
            try
            {
                dynamic app = Application;
                if (app == null) return;

                dynamic ccs = doc.ContentControls;
                int ccTotal = (int)ccs.Count;

                if (ccTotal <= 0)
                {
                    return;
                }

                // Word collections are 1-based, so 0 in best and firstVisID means no control
                // chosen yet.
                int best = 0;
                int bestDist = int.MaxValue;
                int firstVisID = 0;

                for (int ci = 1; ci <= ccTotal; ci++)
                {
                    dynamic ccCtrl = ccs[ci];
                    int rs;
                    int re;
                    bool onCover;
                    try
                    {
                        rs = (int)ccCtrl.Range.Start;
                        re = (int)ccCtrl.Range.End;
                        // 2 = wdActiveEndSectionNumber：只认第 1 小节（封面）里的控件
                        onCover = (int)ccCtrl.Range.Information(2) == 1;
                    }
                    catch
                    {
                        // A control whose range or section can't be read is skipped instead of
                        // ending the search.
                        continue;
                    }

                    if (!onCover) continue;

                    if (firstVisID == 0) firstVisID = ci;

                    if (preferred < 0)
                    {
                        best = ci;
                        break;
                    }

                    if (preferred >= rs && preferred <= re)
                    {
                        best = ci;
                        bestDist = 0;
                        break;
                    }

                    // Distance to the nearer end, e.g. preferred 50 with range 60–80 gives 10, and
                    // preferred 90 gives 10; the strict < keeps the earlier control on a tie.
                    int distC = preferred < rs ? rs - preferred : preferred - re;
                    if (distC < bestDist) { bestDist = distC; best = ci; }
                }

                int target = best > 0 ? best : firstVisID;
                // target stays 0 only when no readable cover control was found.
                if (target <= 0)
                {
                    Diag.Log("WordBridge：封面没有内容控件，插入点保持原位。");
                    return;
                }

                dynamic cc = ccs[target];
                dynamic ccRng = cc.Range;
                int pos = (int)ccRng.Start;

                // 把插入点折叠到封面输入控件的起点。
                app.Selection.SetRange(pos, pos);
                // A failed scroll is caught on its own, so the caret move still stands and is
                // logged.
                try
                {
                    app.ActiveWindow.ScrollIntoView(app.Selection.Range);
                }
                catch (System.Exception ex) { Diag.Log("静默忽略 [MoveCaretToCoverInputs 滚动到封面失败]：" + ex.Message); }

                Diag.Log("WordBridge：插入点已放回封面输入框 #" + target + "。");
            }
            catch (Exception ex)
            {
                Diag.Log("WordBridge：把插入点放回封面失败（不影响锁定）：" + ex.Message);
            }
        }
    }
}
