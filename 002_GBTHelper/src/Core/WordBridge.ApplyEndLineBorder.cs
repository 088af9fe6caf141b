/*
 * Draws a bottom border under one Word paragraph through late-bound COM calls. It first narrows
 * the paragraph's left and right indents so the line spans a set fraction of the text width and
 * stays centred. The text width comes from the column width when that value is plausible, and
 * otherwise from the page width minus margins and gutter. A failure while sizing is logged and
 * sizing stops, but the border is still drawn.
 */
using Microsoft.Office.Interop.Word;
using System;
using Word = Microsoft.Office.Interop.Word;

namespace GBTHelper.Core
{
    /// <summary>
    /// Word 交互封装。COM 调用集中在这里。
    /// </summary>
    internal static partial class WordBridge
    {
        /// <summary>
        /// 给指定段落加终结线（下边框），并收窄段落左右缩进，使线长为版心宽度乘以
        /// GbtSpec.Current.EndLineWidthRatio，线居中。版心优先取栏宽，取不到时按
        /// PageWidth - 左边距 - 右边距 - 装订线 硬算；装订线读不到时按 0 计。
        /// 缩进设置任一环节失败都只打日志，仍然画出通栏线。
        /// </summary>
        private static void ApplyEndLineBorder(dynamic doc, int paragraphNumber)
        {
            // Word's Paragraphs collection is 1-based, so paragraphNumber counts from 1.
            dynamic paragraph = doc.Paragraphs[paragraphNumber];
            try
            {
                dynamic ps = paragraph.Range.PageSetup;
                double pageWidth = Convert.ToDouble(ps.PageWidth);
                double leftM = Convert.ToDouble(ps.LeftMargin);
                double rightM = Convert.ToDouble(ps.RightMargin);

                // 装订线：读不到时按 0 计。
                double gutter = 0;
                try { gutter = Convert.ToDouble(ps.Gutter); }
                catch (Exception ex) { Diag.Log("WordBridge：终结线读取装订线失败（按 0 计）：" + ex.Message); }

                // 版心优先取栏宽。
                double textWidth = 0;
                string textColumnsStage = "TextColumns";
                try
                {
                    dynamic columns = ps.TextColumns;
                    if (columns != null)
                    {
                        double columnWidth = Convert.ToDouble(columns.Width);
                        // A column width of 50pt or less, or one wider than the page, is not
                        // trusted, so textWidth stays 0 and the fallback below runs.
                        if (columnWidth > 50d && columnWidth <= pageWidth)
                        {
                            textWidth = columnWidth;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Diag.Log("WordBridge：终结线读取栏宽失败（改按页宽硬算）：" + ex.Message);
                }
                if (textWidth <= 50d)
                {
                    // 退路：栏宽不可信时按页宽硬算。
                    textWidth = pageWidth - leftM - rightM - gutter;
                    textColumnsStage = "页宽硬算";
                }

                // A width of 100pt or less skips resizing, so the indents are left as they are and
                // the line runs full width.
                if (textWidth > 100d)
                {
                    double target = textWidth * GbtSpec.Current.EndLineWidthRatio;
                    // 左右缩进各为（版心 - 目标线长 + EndLineBorderOverhangPt）/ 2。
                    double overhang = (textWidth - target + EndLineBorderOverhangPt) / 2d;
                    paragraph.Format.LeftIndent = overhang;
                    paragraph.Format.RightIndent = overhang;
                    paragraph.Format.FirstLineIndent = 0;
                    // The multiplier 25.4/72 converts points to millimetres.
                    Diag.Log(string.Format(
                        "WordBridge：终结线 版心 {0:F2}pt（{5}，页宽 {1:F2} 边距 {2:F2}/{3:F2} 装订线 {4:F2}） → 目标线长 {6:F2}pt={7:F2}mm，左右缩进各 {8:F2}pt",
                        textWidth, pageWidth, leftM, rightM, gutter, textColumnsStage,
                        target, target * 25.4 / 72d, overhang));
                }
            }
            catch (Exception ex)
            {
                Diag.Log("WordBridge：终结线缩进设置失败（退化为通栏线）：" + ex.Message);
            }
            dynamic borders = paragraph.Borders;
            dynamic bottom = borders.Item((int)WdBorderType.wdBorderBottom);
            // In Word's enums, 1 is a single line style and 12 is a width of 1.5pt.
            bottom.LineStyle = 1;
            bottom.LineWidth = 12;
        }
    }
}
