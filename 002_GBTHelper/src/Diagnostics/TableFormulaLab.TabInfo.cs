/*
 * Builds one-line diagnostic strings for a single paragraph of a dynamically accessed document.
 * One string lists the paragraph's tab stops with position, alignment and leader. The other
 * summarises each text run's font size, tab presence and text, read from the paragraph's XML. Both
 * methods catch any exception and return a failure prefix plus the exception message instead of
 * throwing.
 */
using System;
using System.Text;

namespace GBTHelper.Diagnostics
{
    internal static partial class TableFormulaLab
    {
        private static string TabInfo(dynamic doc, int index)
        {
            try
            {
                dynamic p = doc.Paragraphs[index];
                dynamic tabs = p.TabStops;
                StringBuilder sb = new StringBuilder();
                // Tab stops are read from 1 up to Count inclusive; with no tab stops the loop is
                // skipped and an empty string is returned.
                int n = Convert.ToInt32(tabs.Count);
                for (int i = 1; i <= n; i++)
                {
                    dynamic t = tabs[i];
                    int pos = Convert.ToInt32(t.Position);
                    int align = Convert.ToInt32(t.Alignment);
                    int leader = Convert.ToInt32(t.Leader);
                    sb.Append("[pos=").Append(pos)
                        .Append(" align=").Append(align)
                        .Append(" leader=").Append(LeaderName(leader))
                        .Append("] ");
                }
                return sb.ToString();
            }
            catch (Exception ex)
            {
                return "读取失败:" + ex.Message;
            }
        }

        private static string LeaderName(int leader)
        {
            switch (leader)
            {
                case 0:
                    return "spaces";
                case 1:
                    return "dots";
                case 2:
                    return "dashes";
                case 3:
                    return "lines";
                case 4:
                    return "heavy";
                case 5:
                    return "middleDot";
                // Unlisted leader codes still print, e.g. 7 gives "leader7".
                default:
                    return "leader" + leader;
            }
        }
        private static string RunDetail(dynamic doc, int index)
        {
            try
            {
                string xml = (string)ParagraphXml(doc, index);
                StringBuilder sb = new StringBuilder();
                // Requiring a space or '>' after w:r keeps tags such as w:rPr from being taken as
                // runs; the lazy match with Singleline stops at the nearest closing tag, even
                // across line breaks.
                System.Text.RegularExpressions.MatchCollection runs = System.Text.RegularExpressions.Regex.Matches(xml, "<w:r[ >].*?</w:r>", System.Text.RegularExpressions.RegexOptions.Singleline);
                foreach (System.Text.RegularExpressions.Match ru in runs)
                {
                    string run = ru.Value;
                    System.Text.RegularExpressions.Match sm = System.Text.RegularExpressions.Regex.Match(run, "<w:sz w:val=\"(\\d+)\"");
                    // Only the run's first w:sz is used; with no match the group value is empty
                    // and is shown as "-".
                    string sz = sm.Groups[1].Value;
                    string txt = string.Empty;
                    foreach (System.Text.RegularExpressions.Match dm in System.Text.RegularExpressions.Regex.Matches(run, "<w:t[^>]*>([^<]*)</w:t>"))
                    {
                        txt += dm.Groups[1].Value;
                    }
                    bool hasTab = run.IndexOf("<w:tab/>", StringComparison.Ordinal) >= 0;
                    // Runs with neither text nor a tab, such as empty formatting runs, are left
                    // out of the summary.
                    if (txt.Length == 0 && !hasTab) continue;
                    sb.Append("{sz=").Append(sz.Length == 0 ? "-" : sz)
                        .Append(hasTab ? ",tab" : string.Empty)
                        .Append(",txt=").Append(Escape(txt))
                        .Append("} ");
                }
                return sb.ToString();
            }
            catch (Exception ex)
            {
                return "读取失败:" + ex.Message;
            }
        }
    }
}
