/*
 * Creates a temporary Word document with two formula paragraphs, applies the formula style, and
 * runs the normalize and tab-fix helpers on each paragraph in turn. It then logs diagnostics for
 * each paragraph and checks that both number runs share a font size and that both right-edge tab
 * stops use a middle-dot leader. An exception is reported through Fail, and the document is closed
 * in finally.
 */
using System;
using GBTHelper.Core;

namespace GBTHelper.Diagnostics
{
    internal static partial class TableFormulaLab
    {
        // T1：两段公式的编号字号必须一致，右缘制表位必须为点线前导
        private static void T1_FormulaDotSize(dynamic app)
        {
            Log("==== T1 公式编号圆点字号 ====");
            // Declared outside the try so the finally block can pass it to CloseDoc.
            dynamic doc = null;
            string l1 = null, l2 = null;
            try
            {
                doc = app.Documents.Add();
                InstallStyles(doc);
                // Each \r ends a paragraph, so paragraphs 1 and 2 exist for the style and index
                // calls below.
                doc.Content.Text = "x + y = z\r第二段公式\r";

                // A failed style assignment is logged and skipped, so the checks still run and
                // report.
                try { doc.Paragraphs[1].Style = "GBalritro_正文公式"; } catch (Exception ex) { Diag.Log("静默忽略 [TableFormulaLab.cs:96 doc.Paragraphs[1].Style 失败]：" + ex.Message); }
                try { doc.Paragraphs[2].Style = "GBalritro_正文公式"; } catch (Exception ex) { Diag.Log("静默忽略 [TableFormulaLab.cs:97 doc.Paragraphs[2].Style 失败]：" + ex.Message); }

                // Each paragraph gets its own number text before its tabs are fixed.
                GBTHelper.Core.WordBridge.NormalizeFormulaForTest(doc, 1, "(1)", out l1);
                GBTHelper.Core.WordBridge.FixFormulaTabsForTest(doc, 1);
                GBTHelper.Core.WordBridge.NormalizeFormulaForTest(doc, 2, "(2)", out l2);
                GBTHelper.Core.WordBridge.FixFormulaTabsForTest(doc, 2);

                for (int i = 1; i <= 2; i++)
                {
                    Log("  -- 第 " + i + " 段 --");
                    Log("     样式 = " + StyleOf(doc, i));
                    Log("     文本 = " + Escape(ParaText(doc, i)));
                    Log("     编号 run 字号 = " + NumberFontSize(doc, i));
                    Log("     整段字号 = " + RangeFontSize(doc, i));
                    Log("     制表位 = " + TabInfo(doc, i));
                    Log("     run 明细 = " + RunDetail(doc, i));
                }

                string l1Size = NumberFontSize(doc, 1);
                string l2Size = NumberFontSize(doc, 2);
                Check("T1 两段编号字号一致（点的视觉大小由它决定）",
                    l1Size == l2Size, "第1段=" + l1Size + " 第2段=" + l2Size);
                // Passes when the tab description contains "middleDot"; the full description is
                // passed as the detail.
                Check("T1 第1段右缘制表位为点线前导",
                    TabInfo(doc, 1).Contains("middleDot"), TabInfo(doc, 1));
                Check("T1 第2段右缘制表位为点线前导",
                    TabInfo(doc, 2).Contains("middleDot"), TabInfo(doc, 2));
            }
            catch (Exception ex) { Fail("T1 异常", ex.Message); }
            finally { CloseDoc(doc); }
        }
    }
}
