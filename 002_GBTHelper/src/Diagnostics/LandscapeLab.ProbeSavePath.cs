/*
 * Runs a live check of the landscape save path on an open Word document. It deletes one existing
 * plugin box, adds a misplaced textbox, then calls WordBridge.FillMissingLandscapeBoxes and
 * WordBridge.RefreshLandscapeHeaders in that order, checking box presence and counts after each
 * step. Results go into the report, and every failed check raises the returned failure count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GBTHelper.Core;

namespace GBTHelper.Diagnostics
{
    internal static partial class LandscapeLab
    {
        /// <summary>
        /// 删掉 1 个正常框再补回来，再造 1 个错位框，走一遍「补缺 + 刷新」的真实路径。
        /// 这里只验行为。
        /// </summary>
        private static int ProbeSavePath(dynamic doc, StringBuilder report)
        {
            int fail = 0;

            string 被删 = FirstBoxName(doc);
            // Section number that PagesOf uses below to pick a page to anchor the misplaced box
            // to.
            int 原总 = LastLandscapeSection(doc);
            if (被删 == null)
            {
                Line(report, "  FAIL 找不到可删的正常框");
                return 1;
            }

            int 刷新前框数 = CountBoxes(doc);
            bool 删除成功 = DeleteShape(doc, 被删);
            Line(report, "  删掉「" + 被删 + "」：" + (删除成功 ? "成功" : "失败"));
            if (!删除成功)
            {
                Line(report, "  FAIL 删不掉正常框，本项无法验证");
                return 1;
            }

            // 再造 1 个错位框，让「删 1 + 加 1」的总数尽量持平。
            // 造不出来不影响其余验证，所以失败只记一笔就跳过。
            string 造框 = "GBTHelper横排书眉页码脚99p1";
            bool 造成 = false;
            try
            {
                // The anchor page defaults to 1; if the section reports pages, its first page is
                // used, clamped to at least 1, so a first page of 0 still gives 1.
                int 跟随页 = 1;
                List<int> pages = PagesOf(doc, 原总);
                if (pages.Count > 0) { 跟随页 = Math.Max(1, pages[0]); }
                // Word GoTo with 1, 1 means go to an absolute page number.
                dynamic 锚点 = doc.Content.GoTo(1, 1, 跟随页);
                dynamic 错位 = doc.Shapes.AddTextbox(1, 0f, 0f, 20f, 20f, 锚点);
                错位.Name = 造框;
                造成 = true;
            }
            catch (Exception 造异常) { Line(report, "  造错位框失败（跳过这一条）：" + 造异常.Message); }
            Line(report, "  造错位框「" + 造框 + "」：" + (造成 ? "成功" : "失败"));

            // Despite the variable name, this is the number of boxes added, as the log line
            // states.
            int 补缺后总 = WordBridge.FillMissingLandscapeBoxes(doc);
            Line(report, "  FillMissingLandscapeBoxes 返回新增 " + 补缺后总 + " 个");
            int 被删还在吗总 = CountBoxes(doc);
            Line(report, "  插件框总数：" + 刷新前框数 + " → " + 被删还在吗总
                         + "（删 1 加 1 再清 1，应回到原值）");
            if (!BoxExists(doc, 被删))
            {
                Line(report, "  FAIL 被删的框没有补回来：" + 被删);
                fail++;
            }

            // This is only logged and not counted, because filling missing boxes does not remove
            // extra ones.
            if (造成 && BoxExists(doc, 造框))
            {
                Line(report, "  错位框暂留（补缺不删框，等刷新时清）：" + 造框);
            }

            string 归位提示;
            try
            {
                // A failed refresh is logged but not counted, so the stale-box and count checks
                // below still run.
                WordBridge.RefreshLandscapeHeaders(doc, out 归位提示);
                Line(report, "  归位后刷新：" + (归位提示 ?? "(无消息)"));
            }
            catch (Exception 归位异常)
            {
                Line(report, "  归位刷新失败：" + 归位异常.Message);
            }

            if (造成 && BoxExists(doc, 造框))
            {
                Line(report, "  FAIL 刷新后错位框仍在：" + 造框
                            + "（刷新应全量重建、把它清掉）");
                fail++;
            }

            int 刷新后每页上限 = ExpectedBoxCount(doc);
            int 刷新后框总 = CountBoxes(doc);
            Line(report, "  归位后插件框 " + 刷新后框总 + " 个"
                         + "（每页 2 个的话上限 " + 刷新后每页上限 + " 个）");
            // An upper limit of 0 skips this check.
            if (刷新后每页上限 > 0 && 刷新后框总 > 刷新后每页上限)
            {
                Line(report, "  FAIL 框数超过每页 2 个的上限（多出来的是旧页码的框没清掉）");
                fail++;
            }

            // Failures from the common box checks are added to this stage's total.
            fail += CheckBoxes(doc, report, "保存路径之后");

            if (fail == 0)
            {
                Line(report, "  本阶段全部通过");
            }
            return fail;
        }
    }
}
