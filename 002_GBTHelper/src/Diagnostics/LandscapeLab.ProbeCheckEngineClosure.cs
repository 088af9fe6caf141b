/*
 * Runs an end-to-end self-test on a live document: it deletes one existing box, runs CheckEngine
 * and expects a "landscape_boxes" issue marked AutoFix, applies FixEngine to that issue, then
 * re-runs the check and expects the issue gone. Each failed step appends a FAIL line to the shared
 * report and adds one to the returned count. The second method counts shapes whose names start
 * with BoxPrefix.
 */
using System;
using System.Text;

using GBTHelper.Rules;

namespace GBTHelper.Diagnostics
{
    /// <summary>
    /// 横排页「页脚书眉页码」自查。
    ///
    /// 横排区段的书眉/页码框以 <c>GBTHelper横排书眉页码&lt;kind&gt;</c> 命名。
    /// <list type="bullet">
    /// <item><description><see cref="ProbeCheckEngineClosure"/>：造缺口 → 体检必须报警 → AutoFix 自动添平 → 二次体检清零。</description></item>
    /// <item><description><see cref="CountBoxes"/>：数出现存的横排书眉页码框。</description></item>
    /// </list>
    /// </summary>
    internal static partial class LandscapeLab
    {

        /// <summary>体检 → AutoFix → 二次体检，端到端验证。返回失败项数。</summary>
        private static int ProbeCheckEngineClosure(dynamic doc, StringBuilder report)
        {
            int fail = 0;
            string name = (string)FirstBoxName(doc);
            // 故意删掉一个，制造「缺书眉页码」的状态
            if (name == null || !DeleteShape(doc, name))
            {
                // Without a gap the later checks would prove nothing, so this returns 1 straight
                // away and runs none of them.
                Line(report, "  FAIL 无法制造缺口，本项跳过");
                return 1;
            }

            Line(report, $"  已删掉「{name}」制造缺口");

            RuleSet rules = RuleSet.Load();
            Line(report, $"  规则集：{rules.Rules.Count} 条，spec 段={(rules.Spec != null ? "已加载" : "缺失")}");

            bool sawLandscape = false;
            Issue found = null;
            // An empty decision means no matching issue was seen, so the AutoFix test below is
            // skipped and a missing issue counts only once.
            string decision = string.Empty;
            try
            {
                // If this first run throws, the method returns at once with fail still 0, so the
                // result is 1 and the fix and recheck never run.
                CheckReport rep = CheckEngine.Run(doc, rules);
                foreach (var x in rep.Issues)
                {
                    if (!string.Equals(x.RuleId, "landscape_boxes", StringComparison.Ordinal)) continue;
                    sawLandscape = true;
                    // If several matching issues come back, the last one is kept and is the one
                    // handed to FixEngine.
                    found = x;
                    decision = x.Decision.ToString();
                    Line(report, $"  体检命中：{x.Title} ｜ 处置={decision} ｜ {x.Suggest}");
                }
            }
            catch (Exception ex) { Line(report, $"  FAIL 体检抛异常：{ex.Message}"); return fail + 1; }

            if (!sawLandscape) { Line(report, "  FAIL 缺了书眉页码，体检却没报 landscape_boxes"); fail++; }
            // Compares the enum value's name case-insensitively, so "autofix" would also pass.
            if (decision.Length > 0 &&
                !string.Equals(decision, "AutoFix", StringComparison.OrdinalIgnoreCase))
            { Line(report, $"  FAIL 这条规则不是「自动修复」，处置={decision}"); fail++; }

            if (found != null)
            {
                try
                {
                    FixOutcome outc = FixEngine.Apply(doc, found, rules);
                    Line(report, $"  自动修正：{(outc.Applied ? "已应用" : "未应用")}（{outc.Note}）");
                    if (!outc.Applied) { Line(report, "  FAIL 自动修正没有应用"); fail++; }
                }
                catch (Exception ex) { Line(report, $"  FAIL 自动修正抛异常：{ex.Message}"); fail++; }
            }

            // Runs even when no issue was found or the fix failed. It uses the same rules object,
            // so check and fix are judged by one rule set.
            try
            {
                CheckReport rep2 = CheckEngine.Run(doc, rules);
                bool still = false;
                foreach (var x in rep2.Issues)
                    if (string.Equals(x.RuleId, "landscape_boxes", StringComparison.Ordinal)) still = true;
                if (still) { Line(report, "  FAIL 修完体检仍报 landscape_boxes —— 检查与修复不一致"); fail++; }
                else Line(report, "  修完体检不再报：全文检查与自动修复同一判据 ✓");
            }
            catch (Exception ex) { Line(report, $"  FAIL 二次体检抛异常：{ex.Message}"); fail++; }
            return fail;
        }

        /// <summary>
        /// 数出现存的横排书眉页码形状。
        /// </summary>
        private static int CountBoxes(dynamic doc)
        {
            int n = 0;
            try
            {
                dynamic shapes = doc.Shapes;
                // Shapes is walked from 1 to Count inclusive, and Count is read again on each
                // pass.
                for (int i = 1; i <= (int)shapes.Count; i++)
                {
                    try
                    {
                        string nm = Convert.ToString(shapes[i].Name) ?? string.Empty;
                        // The prefix match is ordinal and case-sensitive. A shape whose name
                        // cannot be read is logged and not counted.
                        if (nm.StartsWith(BoxPrefix, StringComparison.Ordinal)) n++;
                    }
                    catch (Exception ex) { Diag.Log("LandscapeLab：读形状名失败：" + ex.Message); }
                }
            }
            catch (Exception ex) { Diag.Log("LandscapeLab：数框失败：" + ex.Message); }
            // If reading the collection itself fails, this returns the count reached so far, which
            // may be 0.
            return n;
        }
    }
}
