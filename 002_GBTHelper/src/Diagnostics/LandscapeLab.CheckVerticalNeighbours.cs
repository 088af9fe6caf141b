/*
 * Checks a Word document, reached late-bound through COM, for portrait sections that directly
 * follow a landscape section. For each one it writes a report line with the section's primary
 * header text, primary footer text and footer field count. A blank header, or a footer with
 * neither text nor fields, is logged as FAIL and counted, and that count is returned.
 */
using System;
using System.Text;
using Microsoft.Office.Interop.Word;

namespace GBTHelper.Diagnostics
{
    internal static partial class LandscapeLab
    {
        private static int CheckVerticalNeighbours(object doc, StringBuilder report, string stage)
        {
            int failures = 0;
            Line(report, "--- 核对横排节之后的纵排页[" + stage + "] ---");
            dynamic d = doc;
            int total = (int)d.Sections.Count;
            int checkedCount = 0;

            // Word sections are 1-based, and stopping before total leaves each landscape section a
            // following section to look at; with 3 sections, only pairs 1→2 and 2→3 are tried.
            for (int i = 1; i < total; i++)
            {
                if (Convert.ToInt32(d.Sections[i].PageSetup.Orientation) != (int)WdOrientation.wdOrientLandscape)
                {
                    continue;
                }
                int next = i + 1;
                if (next > total)
                {
                    continue;
                }
                if (Convert.ToInt32(d.Sections[next].PageSetup.Orientation) == (int)WdOrientation.wdOrientLandscape)
                {
                    continue;
                }

                string header = string.Empty;
                string footer = string.Empty;
                // -1 stands for a field count that could not be read. It also stays -1 when the
                // footer itself cannot be read.
                int fields = -1;
                try
                {
                    header = Shorten(Convert.ToString(d.Sections[next].Headers[(int)WdHeaderFooterIndex.wdHeaderFooterPrimary].Range.Text), 40);
                }
                catch (Exception ex)
                {
                    Line(report, "  节 " + next.ToString() + " 页眉读不到：" + ex.Message);
                }
                try
                {
                    dynamic fh = d.Sections[next].Footers[(int)WdHeaderFooterIndex.wdHeaderFooterPrimary];
                    footer = Shorten(Convert.ToString(fh.Range.Text), 12);
                    try { fields = (int)fh.Range.Fields.Count; } catch { fields = -1; }
                }
                catch (Exception ex)
                {
                    Line(report, "  节 " + next.ToString() + " 页脚读不到：" + ex.Message);
                }

                Line(report, "  横排节 " + i.ToString()
                    + " 之后的纵排节 " + next.ToString()
                    + "：页眉「" + header + "」，页脚「" + footer
                    + "」（域 " + fields.ToString() + " 个）");
                checkedCount++;
                // A header that failed to read stays empty, so it is also counted as a FAIL here.
                if (header.Trim().Length == 0)
                {
                    Line(report, "  FAIL 横排节之后的纵排页丢了页眉文字");
                    failures++;
                }
                // A footer with blank text still passes if it holds at least one field. It fails
                // only when its field count is zero or unreadable (-1).
                if (footer.Trim().Length == 0 && fields <= 0)
                {
                    Line(report, "  FAIL 横排节之后的纵排页丢了页码");
                    failures++;
                }
            }
            // The summary is written only once the whole loop has finished, and it is skipped when
            // failures were already logged.
            if (checkedCount == 0)
            {
                Line(report, "  （没有横排节之后的纵排节可查）");
            }
            else if (failures == 0)
            {
                Line(report, "  本阶段全部通过");
            }
            // Each checked section can add at most two failures, one for the header and one for
            // the footer.
            return failures;
        }
    }
}
