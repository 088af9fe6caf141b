/*
 * Runs two simulated user checks against an open Word document through Core.WordBridge, each
 * adding a numbered section to the shared log. The style check finds paragraphs, applies three
 * probe styles through the selection and then puts each paragraph's style back. The formula check
 * inserts formula numbers three times at the document end, types demo text after each, adds a 式中
 * explanation and then hands off to the renumbering check. Both checks always select or move the
 * cursor before calling a WordBridge action, because those actions work on the current selection.
 */
using System;
using System.Text;

namespace GBTHelper.Diagnostics
{
    /// <summary>
    /// 模拟用户日常操作的测试 —— 验证真实用法是否生效。
    /// </summary>
    static partial class UserSimulator
    {
        // ---- 5. 选段 + 套格式（反复 3 次，避免碰巧） ----
        // ⚠ 只从【不同样式的段落】取脚手架，否则样式名相同、自己选自己，
        //   会把标准正文段套成标准正文 —— 那这个测试什么也验证不了。
        private static void TestApplyStyle(dynamic doc, StringBuilder log)
        {
            log.AppendLine("[5] 选段套格式（3 次，不同样式/段落）：");

            // Indexed with t % probes.Length, so the three passes each use a different probe.
            string[] probes = new string[]
            {
                "GBalritro_破折号列项", "GBalritro_术语条一", "GBalritro_正文公式"
            };

            // 先扫描全文，找出所有标准正文段（基线样式，也是"还原"的目标样式）
            int paraCount = (int)((dynamic)doc).Paragraphs.Count;
            var stdIdx = new System.Collections.Generic.List<int>();
            // Paragraph indices run from 1 to Count. A null style becomes empty, so it never
            // counts as a standard body paragraph.
            for (int i = 1; i <= paraCount; i++)
            {
                string s = Core.WordBridge.GetParagraphStyle(doc, i) ?? string.Empty;
                if (string.Equals(s, "GBalritro_标准正文", StringComparison.Ordinal))
                    stdIdx.Add(i);
            }

            for (int t = 0; t < 3; t++)
            {
                int p;
                if (stdIdx.Count > 0)
                {
                    // Starts from the middle of the matches. With 7 matches, passes pick 3, 4 and
                    // 5. With 2 matches, pick 1 and then 2, and 2 is clamped to 1, so the same
                    // paragraph is reused.
                    int pick = stdIdx.Count / 2 + t;      // 文档中部的标准正文段
                    if (pick >= stdIdx.Count) pick = stdIdx.Count - 1;
                    p = stdIdx[pick];
                }
                else
                {
                    // With 5 paragraphs, passes use 2, 3 and 4. The clamps keep p inside
                    // 1..paraCount.
                    p = paraCount / 2 + t;                // 回退：文档中部任意段
                    if (p < 1) p = 1;
                    if (p > paraCount) p = paraCount;
                }
                // 记住原样式 —— 下面要还原
                string origStyle = Core.WordBridge.GetParagraphStyle(doc, p)
                                   ?? "GBalritro_标准正文";
                // ApplyStyleToSelection takes no paragraph index, so paragraph p must be selected
                // first.
                Core.WordBridge.SelectParagraph(doc, p);
                string err;
                bool ok = Core.WordBridge.ApplyStyleToSelection(probes[t % probes.Length], out err);
                log.AppendLine("   · 第 " + p + " 段 → " + probes[t % probes.Length]
                    + "：" + (ok ? "成功" : "失败 —— " + err));
                // 还原：把刚改的段落套回原样式
                if (ok)
                {
                    // Selects p again so the restore hits the same paragraph wherever the apply
                    // left the selection. A restore runs only after a successful apply.
                    Core.WordBridge.SelectParagraph(doc, p);
                    string restErr;
                    bool restOk = Core.WordBridge.ApplyStyleToSelection(origStyle, out restErr);
                    log.AppendLine("     · 还原为 " + origStyle + "："
                        + (restOk ? "成功" : "失败 —— " + restErr));
                }
            }
        }

        // ---- 6. 公式编号 + 式中说明（反复 3 次，验证累加编号） ----
        private static void TestFormula(dynamic doc, StringBuilder log)
        {
            log.AppendLine("[6] 公式编号（3 次）+ 式中说明：");
            for (int t = 0; t < 3; t++)
            {
                // 先定位到正文末尾插公式编号（插在当前光标处），
                // 再用键盘输入一行演示公式文本。
                MoveToEnd(doc);
                string err;
                // Inserts at the cursor that MoveToEnd just placed. Repeating this three times
                // lets the check see the numbers accumulate.
                bool ok = Core.WordBridge.InsertFormulaNumber(out err);
                log.AppendLine("   · 公式 " + (t + 1) + " 编号：" + (ok ? "成功" : "失败 —— " + err));
                // Typing is only demo content. A failure here goes to Diag.Log and does not change
                // the logged result for the number.
                try
                {
                    var sel = Core.WordBridge.Application.Selection;
                    sel.TypeText("X_" + (t + 1) + " = a + b × c");
                }
                catch (Exception ex) { Diag.Log("静默忽略 [UserSimulator.cs:598 公式内容仅为演示文本，写不进不影响编号验证]：" + ex.Message); }
            }

            // 式中说明：先插"式中："，再写一段演示文本
            MoveToEnd(doc);
            string err2;
            // Like the formula numbers, this inserts at the end position MoveToEnd just set.
            bool ok2 = Core.WordBridge.InsertShizhong(out err2);
            log.AppendLine("   · 式中说明：" + (ok2 ? "成功" : "失败 —— " + err2));
            try
            {
                var sel = Core.WordBridge.Application.Selection;
                sel.TypeText("X—— 表示待测组分的含量；");
            }
            catch (Exception ex) { Diag.Log("静默忽略 [UserSimulator.cs:609 演示文本]：" + ex.Message); }

            // 公式编号插入后的重编号检测
            TestFormulaRenumber(doc, log);
        }
    }
}
