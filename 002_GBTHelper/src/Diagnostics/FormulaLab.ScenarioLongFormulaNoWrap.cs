/*
 * Opens a new document through the dynamic `app` object and fixes its page width and margins. It
 * then runs three cases on paragraph 1, each a formula followed by " (1)". Each case calls
 * WordBridge.NormalizeFormulaForTest, then FixFormulaTabsForTest, then reads the paragraph's text
 * (and, in the first two cases, its line count) and reports each outcome through Check. An
 * exception becomes one Fail entry, and the document is closed in finally.
 */
using System;
using GBTHelper.Core;

namespace GBTHelper.Diagnostics
{
    internal static partial class FormulaLab
    {
        // ======================================================================
        // F11：长公式编号「不换行」+ 短公式编号前「不产生多余留白」的诊断
        // ======================================================================
        private static void ScenarioLongFormulaNoWrap(object app)
        {
            Log("==== F11 长公式编号不换行 / 短公式留白 ====");
            // Declared outside the try so finally can reach it; it is still null if Documents.Add
            // throws.
            dynamic doc = null;
            try
            {
                doc = ((dynamic)app).Documents.Add();

                // 用 A4 纸 + 固定页边距，使可用行宽确定
                try
                {
                    // 595.28 minus two 70.87 margins leaves 453.54 points of line width, which the
                    // line-count checks depend on; if this fails, the default layout is used
                    // instead.
                    doc.PageSetup.PageWidth = 595.28;  // A4 宽度（磅）
                    doc.PageSetup.LeftMargin = 70.87;   // 约 2.5 cm
                    doc.PageSetup.RightMargin = 70.87;
                    doc.PageSetup.TopMargin = 70.87;    // 约 2.5 cm
                    doc.PageSetup.BottomMargin = 70.87;
                }
                catch (Exception exPS) { Log("  页边距设置失败（沿用默认）：" + exPS.Message); }

                // ---------- 子场景 1：长公式（y = a1x1 + ... + a10x10），预期编号在段末且不换行 ----------
                string shortFormula = "y = a1x1 + a2x2 + a3x3 + a4x4 + a5x5 + a6x6 + a7x7 + a8x8 + a9x9 + a10x10";
                // Assigning Text replaces the whole body, so paragraph 1 holds only the formula, a
                // space and "(1)".
                dynamic para = ((dynamic)doc).Content;
                para.Text = shortFormula + " (1)";

                // Each case normalizes first and fixes tabs second, and inspects the text only
                // after both calls.
                bool ok1 = WordBridge.NormalizeFormulaForTest(doc, 1, "(1)", out string msg1);
                Check("F11 长公式返回", ok1, ok1 ? "true" : "false：" + msg1);

                WordBridge.FixFormulaTabsForTest(doc, 1);

                string text1 = ParaText(doc, 1);
                // 编号应位于段末
                bool endsWithTabNumber = text1.Replace("\r", "").TrimEnd().EndsWith("(1)");
                Check("F11 长公式编号在段末", endsWithTabNumber, "Text=" + Escape(text1));

                // 长公式不应换行
                int lineCount1 = Convert.ToInt32(((dynamic)doc).Paragraphs[1].Range.ComputeStatistics(1 /*wdStatisticLines*/));
                Check("F11 长公式未换行(1 行)", lineCount1 == 1, "行数=" + lineCount1);

                // ---------- 子场景 2：短公式（a+b=c），预期保留留白且编号不被挤到第二行 ----------
                // 清空上一公式
                doc.Content.Text = "a+b=c (1)";

                bool ok2 = WordBridge.NormalizeFormulaForTest(doc, 1, "(1)", out string msg2);
                Check("F11 短公式返回", ok2, ok2 ? "true" : "false：" + msg2);

                WordBridge.FixFormulaTabsForTest(doc, 1);

                string text2 = ParaText(doc, 1);
                // 编号前应有两个 Tab（保留原先的留白）
                Check("F11 短公式保留留白(两个 Tab)", text2.Replace("\r", "").TrimEnd().EndsWith("\t\t(1)"), "Text=" + Escape(text2));

                int lineCount2 = Convert.ToInt32(((dynamic)doc).Paragraphs[1].Range.ComputeStatistics(1));
                Check("F11 短公式未换行(1 行)", lineCount2 == 1, "行数=" + lineCount2);

                // ---------- 子场景 3：超宽公式（y = a1x1 + ... + a16x16），预期编号仍在段末 ----------
                string wideFormula = "y = a1x1 + a2x2 + a3x3 + a4x4 + a5x5 + a6x6 + a7x7 + a8x8 + a9x9 + a10x10 + a11x11 + a12x12 + a13x13 + a14x14 + a15x15 + a16x16";
                // This case has no line-count check; only the number's place at the paragraph end
                // is verified.
                doc.Content.Text = wideFormula + " (1)";

                bool ok3 = WordBridge.NormalizeFormulaForTest(doc, 1, "(1)", out string msg3);
                Check("F11 超宽公式返回", ok3, ok3 ? "true" : "false：" + msg3);

                WordBridge.FixFormulaTabsForTest(doc, 1);

                string text3 = ParaText(doc, 1);
                bool endsWithTabNumber3 = text3.Replace("\r", "").TrimEnd().EndsWith("(1)");
                Check("F11 超宽公式编号在段末", endsWithTabNumber3, "Text=" + Escape(text3));
            }
            catch (Exception ex)
            {
                // An exception skips any remaining cases.
                Fail("F11 异常", ex.Message);
            }
            finally
            {
                CloseDoc(doc);
            }
        }
    }
}
