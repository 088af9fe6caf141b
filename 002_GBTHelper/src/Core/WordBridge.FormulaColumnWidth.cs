/*
 * Works out the usable line width for formulas: the paragraph's page setup is tried first, then
 * the document's, and 400 is the fallback. Each setup's page width and margins are read
 * dynamically, parsed as doubles and range-checked, and a positive gutter is subtracted.
 */
using System;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        private static double FormulaColumnWidth(dynamic doc, dynamic para)
        {
            var width = 0.0;
            if (para != null && TryFormulaColumnWidth(para.Range.PageSetup, out width)) return width;
            if (doc != null && TryFormulaColumnWidth(doc.PageSetup, out width)) return width;
            // Reached when neither setup gives a width in the accepted range.
            return 400.0;
        }

        private static bool TryFormulaColumnWidth(dynamic pageSetup, out double width)
        {
            width = 0.0;
            if (pageSetup == null) return false;

            object pageWidth = null;
            object leftMargin = null;
            object rightMargin = null;
            double pw;
            double lm;
            double rm;
            double gutter = 0.0;
            try
            {
                pageWidth = pageSetup.PageWidth;
                leftMargin = pageSetup.LeftMargin;
                rightMargin = pageSetup.RightMargin;
                if (pageWidth == null || leftMargin == null || rightMargin == null) return false;
                // Values go through string conversion, so any numeric or text value works, and
                // unparseable ones reject this setup.
                if (!double.TryParse(Convert.ToString(pageWidth), out pw)
                    || !double.TryParse(Convert.ToString(leftMargin), out lm)
                    || !double.TryParse(Convert.ToString(rightMargin), out rm)) return false;
                if (double.IsNaN(pw) || double.IsInfinity(pw) || pw <= 0 || lm < 0 || rm < 0) return false;
                // For example, 595 - 72 - 72 = 451.
                width = pw - lm - rm;
                try
                {
                    // A failure reading the gutter keeps the margin-only width.
                    if (double.TryParse(Convert.ToString(pageSetup.Gutter), out gutter)
                        && gutter > 0 && gutter < pw)
                        width = width - gutter;
                }
                catch { gutter = 0; }
                // Widths outside 100 to under 3000 count as failure, so the caller falls back.
                return width >= 100 && width < 3000;
            }
            catch
            {
                return false;
            }
        }
    }
}
