/*
 * Checks whether one page's landscape running-head page-number frame sits on the correct half of
 * the page for its parity. The frame is found by its composed shape name, and its Top and printed
 * text are read. Odd or even comes from the printed number, else Word's adjusted page number, else
 * the physical page number. The frame's Top is then compared against half the section's page
 * height.
 */
using System;
using System.Text;

namespace GBTHelper.Diagnostics
{
    internal static partial class LandscapeLab
    {
        /// <summary>
        /// 判读横排书眉页码框的单双页位置：单页页码应在下端，双页页码应在上端。
        /// 找不到页码框时不计入；位置不符返回 1，其余返回 0。
        /// </summary>
        private static int CheckParityPlacement(dynamic doc, StringBuilder report, int sectionIndex, int pageNo)
        {
            try
            {
                // Matched by exact ordinal comparison; for example, section 2, page 5 gives a name
                // ending "2p5".
                string frameName = "GBTHelper横排书眉页码脚" + sectionIndex.ToString() + "p" + pageNo.ToString();
                dynamic shapes = doc.Shapes;
                double? frameTop = null;
                string printed = null;
                for (int k = 1; k <= (int)shapes.Count; k++)
                {
                    try
                    {
                        // Errors on a single shape are swallowed, so one unreadable shape does not
                        // stop the scan.
                        if (!string.Equals(Convert.ToString(shapes[k].Name), frameName, StringComparison.Ordinal))
                            continue;
                        frameTop = Convert.ToDouble(shapes[k].Top);
                        try
                        {
                            printed = Clean(Convert.ToString(shapes[k].TextFrame.TextRange.Text));
                        }
                        catch (Exception ex)
                        {
                            Diag.Log("LandscapeLab：读页码框文字失败：" + ex.Message);
                        }
                        break;
                    }
                    catch
                    {
                    }
                }

                // A page without its frame is not counted at all.
                if (!frameTop.HasValue)
                    return 0;

                bool? isOdd = null;
                int printedNo = 0;
                // For example, printed "12" makes the page even; empty or non-numeric text falls
                // through to the next source.
                if (!string.IsNullOrEmpty(printed) && int.TryParse(printed, out printedNo))
                    isOdd = printedNo % 2 == 1;

                if (!isOdd.HasValue)
                {
                    try
                    {
                        const int wdGoToPage = 1;
                        const int wdGoToAbsolute = 1;
                        const int wdActiveEndAdjustedPageNumber = 1;
                        // Jumps to physical page pageNo and asks Word for its adjusted number,
                        // which follows any renumbering; zero or less is ignored.
                        dynamic pageRange = doc.Content.GoTo(wdGoToPage, wdGoToAbsolute, pageNo);
                        int adjusted = Convert.ToInt32(pageRange.Information(wdActiveEndAdjustedPageNumber));
                        if (adjusted > 0)
                        {
                            printedNo = adjusted;
                            isOdd = adjusted % 2 == 1;
                        }
                    }
                    catch
                    {
                    }
                }

                if (!isOdd.HasValue)
                    isOdd = pageNo % 2 == 1;

                double pageHeight = Convert.ToDouble(doc.Sections[sectionIndex].PageSetup.PageHeight);
                // For example, a height of 595 gives a midpoint of 297.5, so a Top of 40 counts as
                // upper half.
                bool upperHalf = frameTop.Value < pageHeight / 2d;
                Line(report, "    第 " + pageNo.ToString() + " 页（物理）印出页码「" + (printed ?? "?") + "」→ " + (isOdd.Value ? "单页" : "双页") + "，框" + (upperHalf ? "在上" : "在下") + "半页");
                // Odd pages belong low and even pages high, so equality means the frame is
                // misplaced.
                if (isOdd.Value == upperHalf)
                {
                    Line(report, "  FAIL 第 " + pageNo.ToString() + " 页（" + (isOdd.Value ? "单页" : "双页") + "）页码落在" + (upperHalf ? "上" : "下") + "半页，应为" + (isOdd.Value ? "下端" : "上端"));
                    return 1;
                }
                return 0;
            }
            catch (Exception ex)
            {
                Line(report, "  第 " + pageNo.ToString() + " 页位置判读跳过：" + ex.Message);
                return 0;
            }
        }
    }
}
