using System;
using System.Collections.Generic;
using System.Text;

namespace GBTHelper.Diagnostics
{
    /// <summary>
    /// 横向流程图排版实验室（只产 txt 报告，不改文档、不参与主配方）。
    ///
    /// 它核实的是「横向流程图」这一版式的一致性——同一张流程图在几何与文本两边是否说法一致，
    /// 两边任一处漂移都会让图表失配。
    ///
    /// 缘起：5a8997c 之后几何已由 CERT_PARAM_MATCH 自证（单位/候选集/返工边/q），这里补文本侧。
    ///
    /// 它只核实四件事，不是完整的图表校验器：
    ///   1) 横向框的既成事实反查（均宽/伸缩性/水平位置）
    ///   2) 主文本方块数 与 流程图 A*.shapes.txt 实得方块数
    ///   3) 主文本连线数 与 流程图 A*.connectors.txt 实得连线数
    ///   4) 按流程图结点识别逐方块核主文本方块数
    ///
    /// 范围：A（横向） A2/A3/A4 已有独立 A*.shapes.txt 数量源；
    ///   B（竖向）与 A1 主文本与图同为 …A1.… 串，链接混淆，留待目录隔离。
    ///
    /// 输入：(input)。梗概/ 下 A2/A3/A4 三页的 part1.xml（主文本）与
    ///       流程图 .../LandscapeGraphics/ 下的 A2.*/A3.*/A4.*（raw 与 flownodes）。
    /// 只读，写 %TEMP%\LandscapeLab.txt。
    /// </summary>
    internal static partial class LandscapeLab
    {
        // ----------------------------------------------------------------------
        // 小工具
        // ----------------------------------------------------------------------
        private static int CountOf(string text, string needle)
        {
            // Null or empty input counts as zero, and an empty needle is rejected because IndexOf
            // would match it at every position and never advance.
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(needle)) return 0;
            int c = 0, i = 0;
            // Matches do not overlap: the search resumes after the whole needle, so "aa" in "aaaa"
            // counts 2, not 3.
            while ((i = text.IndexOf(needle, i, StringComparison.Ordinal)) >= 0) { c++; i += needle.Length; }
            return c;
        }

        /// <summary>
        /// Returns 1 on a failure and 0 on a pass, so callers can add the results up into a failure
        /// count.
        /// </summary>
        private static int RequireBox(StringBuilder report, Dictionary<string, int> counts,
            Dictionary<string, int> anchorPage, string key, int expectPage, string what)
        {
            if (!counts.ContainsKey(key)) { Line(report, "  FAIL 第 " + expectPage + " 页缺" + what + "：" + key); return 1; }
            // A key with no recorded anchor gets -1, which never equals a real page, so it is
            // reported as being on the wrong page.
            int ap = anchorPage.ContainsKey(key) ? anchorPage[key] : -1;
            if (ap != expectPage) { Line(report, "  FAIL " + what + "锚错页：" + key + " 实际锚在第 " + ap + " 页"); return 1; }
            return 0;
        }
    }
}
