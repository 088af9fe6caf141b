/*
 * Checks that landscape-box inspection and automatic repair agree on the same document, which it
 * changes. It deletes the first box to make a gap, confirms InspectLandscapeBoxes reports missing
 * pages, runs RefreshLandscapeHeaders, then inspects again expecting none missing. Each step
 * writes a line to the report, and the return value counts failures.
 */
using GBTHelper.Core;

namespace GBTHelper.Diagnostics
{
    internal static partial class LandscapeLab
    {
        private static int ProbeCheckFixClosure(dynamic doc, System.Text.StringBuilder report)
        {
            int fails = 0;

            string first = FirstBoxName(doc);
            if (first == null)
            {
                Line(report, "  FAIL 找不到可删的框，本项无法验证");
                // Without a deletable box no gap can be made, so the whole check counts as one
                // failure.
                return 1;
            }
            if (!DeleteShape(doc, first))
            {
                Line(report, "  FAIL 删不掉框：" + first);
                return 1;
            }
            Line(report, "  已删掉「" + first + "」制造缺口");

            GBTHelper.Core.WordBridge.LandscapeInspection gap = GBTHelper.Core.WordBridge.InspectLandscapeBoxes(doc);
            Line(report, "  检查结果：缺 " + gap.MissingPages + " 页 " + gap.Detail);
            if (gap.MissingPages <= 0)
            {
                Line(report, "  FAIL 删了框却检查不出来 —— 判据失效，后面的修复也没意义");
                // If the gap goes undetected, repair is not attempted; fails is still 0 here, so
                // this returns 1.
                return fails + 1;
            }

            string msg;
            bool ok = GBTHelper.Core.WordBridge.RefreshLandscapeHeaders(doc, out msg);
            Line(report, "  自动修复：" + (ok ? "成功" : "失败") + "（" + (msg ?? "无消息") + "）");
            // A failed repair is counted but the re-inspection still runs, so at most two failures
            // are returned.
            if (!ok) { Line(report, "  FAIL 自动修复返回失败"); fails++; }

            GBTHelper.Core.WordBridge.LandscapeInspection after = GBTHelper.Core.WordBridge.InspectLandscapeBoxes(doc);
            Line(report, "  修复后检查：缺 " + after.MissingPages + " 页 " + after.Detail);
            if (after.MissingPages > 0)
            {
                Line(report, "  FAIL 修完仍报缺 —— 检查与修复标准不一致（正是要消除的问题）");
                fails++;
            }
            if (fails == 0) Line(report, "  闭环成立：修完即合格");
            return fails;
        }
    }
}
