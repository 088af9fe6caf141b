/*
 * Sets the tab stops of one formula paragraph in a Word document reached by late-bound COM calls.
 * It clears the two formula styles' tab stops, derives a right stop from the column width, then
 * hands off to a layout plan or applies left alignment and measures the formula. Only a formula
 * that fits before the right stop gets its tabs replaced by centre, optional middle and right
 * stops. Errors are logged, not thrown.
 */
using System;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        private static void FixFormulaTabs(dynamic doc, int paragraphNumber)
        {
            try
            {
                var para = doc.Paragraphs[paragraphNumber];

                // 先清公式样式自带的制表位；单个样式失败不影响后续段落级处理。
                string[] formulaStyleNames = { "GBalritro_正文公式", "GBalritro_附录公式" };
                foreach (string formulaStyleName in formulaStyleNames)
                {
                    try
                    {
                        TryClearStyleTabStops(doc, formulaStyleName);
                    }
                    catch (Exception ex)
                    {
                        Diag.Log(
                            "WordBridge：清「"
                            + formulaStyleName
                            + "」样式级制表位异常（继续清段落级）："
                            + ex.Message);
                    }
                }

                double formulaWidth = FormulaColumnWidth(doc, para);
                // Widths under 100 points count as unavailable, so the paragraph is left
                // untouched.
                if (formulaWidth < 100.0)
                {
                    Diag.Log("WordBridge：公式段版心宽取不到且兜底异常，跳过制表位设置");
                    return;
                }

                // 17.00787402 points is 6 mm. For a width of 425 the right stop lands at 407.99.
                // If it falls at or left of the centre, the full width is used instead.
                double rightGapPts = 17.00787402;
                double rightTabPts = formulaWidth - rightGapPts;
                if (rightTabPts <= formulaWidth / 2)
                    rightTabPts = formulaWidth;

                dynamic pFormat = para.TabStops;
                // When a layout plan is consumed, the method stops here and sets no tabs.
                if (TryConsumeFormulaLayoutPlan(doc, paragraphNumber)) { return; }

                ApplyLeftAlignment(pFormat, rightTabPts);

                double formulaTextWidth = MeasureFormulaWidth(doc, para);
                // This assumes the formula is centred: a width of 425 and text of 100 give a right
                // edge of 262.5.
                double formulaRightEdge = formulaWidth / 2.0 + formulaTextWidth / 2.0;

                // Two thirds of 425 is 283.33. If that is not strictly between the centre and the
                // right stop, it moves to their midpoint.
                double midTabPts = formulaWidth * 2.0 / 3.0;
                if (midTabPts <= formulaWidth / 2.0 || midTabPts >= rightTabPts)
                    midTabPts = (formulaWidth / 2.0 + rightTabPts) / 2.0;

                // A negative measured width counts as not fitting. Both edge tests leave a 1-point
                // margin.
                bool fitsOnLine = formulaTextWidth >= 0.0
                    && formulaRightEdge <= (rightTabPts - 1.0);

                // This matches text ending in two tabs and a number in half- or full-width
                // brackets, such as "\t\t(A.12)". Such paragraphs always get the middle stop.
                bool IsLegacyChapterSubHeaderWithLeftTab = System.Text.RegularExpressions.Regex.IsMatch(
                    (Convert.ToString(para.Range.Text) ?? string.Empty).TrimEnd('\r', '\a'),
                    @"\t\t[\(（][A-Z]?\.?\d{1,4}[\)）]\s*$");

                bool appliedMidTab = IsLegacyChapterSubHeaderWithLeftTab
                    || fitsOnLine && formulaRightEdge <= (midTabPts - 1.0);

                LogFormulaTabs(
                    doc, paragraphNumber, para, formulaWidth,
                    rightTabPts, midTabPts,
                    formulaTextWidth,
                    fitsOnLine, appliedMidTab);

                // Here the left alignment and any existing stops stay as they are.
                if (!fitsOnLine)
                {
                    return;
                }
                pFormat.ClearAll();

                // 居中，空白前导符
                pFormat.Add(formulaWidth / 2, 1, 0);

                if (appliedMidTab)
                {
                    // 左对齐，空白前导符
                    pFormat.Add(midTabPts, 0, 0);
                }

                // 右对齐，中点前导符
                pFormat.Add(rightTabPts, 2, 5);
            }
            catch (Exception ex)
            {
                Diag.Log("WordBridge：公式制表位设置失败：" + ex.Message);
            }
        }
    }
}
