/*
 * Measures a paragraph's display formula width in points, using Word's page-relative horizontal
 * positions of collapsed ranges at the formula's start and end. If HasFormula finds a formula, the
 * span is the first OMath. Otherwise it is taken from the paragraph text, minus the trailing
 * number and whitespace. It returns 0 when the span is empty. It returns -1 when the two ends sit
 * on different lines, the width fails the column-width check, or any Word call throws.
 */
using System;
using System.Text.RegularExpressions;
using Microsoft.Office.Interop.Word;

// Word 几何量
using Word = Microsoft.Office.Interop.Word;

namespace GBTHelper.Core
{
    // 所有 Word 调用走"尽力而为"风格：任何单段异常只回退为"不加 Tab"，绝不让整个操作崩掉
    internal static partial class WordBridge
    {
        // 测一段公式区独立公式的**实际渲染宽度**（pt）—— 只用于"要不要追加第二个 Tab"的判断
        // 用公式起点、终点两处光标位置的 Information 水平坐标差来量；两处纵坐标相差过大说明公式折行，按长公式处理
        // 不增 / 不减任何 range 元素（只是探测）
        // 返回宽度（pt）；返回 0 表示段内没有公式内容；返回 -1 表示"不可信、别用"，调用方据此退回到"只补一个 Tab"的老行为
        private static double MeasureFormulaWidth(dynamic doc, dynamic para)
        {
            // These are Word's WdInformation codes for page-relative horizontal and vertical
            // position, passed as plain ints to the late-bound Information call.
            const int wdHorizontalPositionRelativeToPage = 5;
            const int wdVerticalPositionRelativeToPage = 6;
            try
            {
                dynamic paraRange = para.Range;
                int paraStart = Convert.ToInt32(paraRange.Start);

                int startC;
                int endC;
                if (HasFormula(paraRange))
                {
                    // 段内有公式容器（oMath）：起止直接取公式本体
                    dynamic om = paraRange.OMaths[1];
                    startC = Convert.ToInt32(om.Range.Start);
                    endC = Convert.ToInt32(om.Range.End);
                }
                else
                {
                    // 无公式容器：按段文本去掉段尾标记和末尾编号"(1)"/"（A.1）"，再去掉首 Tab 与尾部空白
                    string text = (Convert.ToString(paraRange.Text) ?? string.Empty).TrimEnd('\r', '\u0007');
                    // Matches optional tabs/spaces, a half- or full-width bracket, an optional
                    // capital and dot, 1–4 digits and a closing bracket at the end. For
                    // "\tx=y\t(3)" the body is "\tx=y", lead is 1, so startC = paraStart+1 and
                    // endC = paraStart+4.
                    Match numberMatch = Regex.Match(text, "[\\t ]*[\\(（][A-Z]?\\.?\\d{1,4}[\\)）][\\t ]*$");
                    string body = numberMatch.Success ? text.Substring(0, numberMatch.Index) : text;
                    int lead = body.StartsWith("\t") ? 1 : 0;
                    body = body.TrimEnd('\t', ' ', '\u3000');
                    startC = paraStart + lead;
                    endC = paraStart + body.Length;
                }

                // An empty body or an empty OMath range returns 0, not -1.
                if (endC <= startC) return 0d;

                double xStart = Convert.ToDouble(
                    doc.Range(startC, startC).Information(wdHorizontalPositionRelativeToPage));
                double xEnd = Convert.ToDouble(
                    doc.Range(endC, endC).Information(wdHorizontalPositionRelativeToPage));
                double yStart = Convert.ToDouble(
                    doc.Range(startC, startC).Information(wdVerticalPositionRelativeToPage));
                double yEnd = Convert.ToDouble(
                    doc.Range(endC, endC).Information(wdVerticalPositionRelativeToPage));

                // 起止不在同一行：公式已折行，宽度无意义
                if (Math.Abs(yEnd - yStart) > 2d)
                {
                    Diag.Log("WordBridge[量公式宽] 起止不同行（xs=" + xStart.ToString("F1")
                             + " xe=" + xEnd.ToString("F1")
                             + " ys=" + yStart.ToString("F1")
                             + " ye=" + yEnd.ToString("F1")
                             + " fs=" + startC.ToString()
                             + " fe=" + endC.ToString()
                             + " 段=" + Convert.ToInt32(paraRange.Start) + "-" + Convert.ToInt32(paraRange.End)
                             + "），按长公式处理");
                    return -1d;
                }

                double width = xEnd - xStart;

                // 怀疑值：宽度非正 / 超出公式栏宽
                double pageWidth = Convert.ToDouble(FormulaColumnWidth(doc, para));
                // A width wider than the formula column is treated as a measurement error.
                if (width <= 0 || pageWidth <= 0 || width > pageWidth)
                {
                    Diag.Log("WordBridge[量公式宽] 宽度不可信：w=" + width.ToString("F1")
                             + " 版心=" + pageWidth.ToString("F1"));
                    return -1d;   // 不可信 → 回退到 -1，调用方按老行为只补一个 Tab
                }
                return width;
            }
            catch (Exception ex)
            {
                Diag.Log("WordBridge：测公式宽度失败（按长公式处理，只补一个 Tab）：" + ex.Message);
                return -1d;
            }
        }
    }
}
