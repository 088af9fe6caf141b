/*
 * Audits the plugin's text boxes in a Word document after a given stage, reached late-bound
 * through dynamic. It appends report lines and returns the number of failures found. One pass over
 * the document's shapes collects, for names starting with BoxPrefix, a per-name count, the anchor
 * page, the header flag and the left position. Later checks reuse that data for text-direction
 * counts, left/right half placement, duplicate names and per-page header/footer and box checks in
 * landscape sections. A last check makes sure each anchor page lies in a landscape section. Read
 * errors on single shapes are logged through Diag.Log and skipped, not counted as failures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace GBTHelper.Diagnostics
{
    internal static partial class LandscapeLab
    {
        /// <summary>
        /// 核对插件框：个数、文字方向、左右半页、同名重叠、横排节逐页齐全、锚点页所在节。
        /// 返回失败项数。
        /// </summary>
        private static int CheckBoxes(dynamic doc, System.Text.StringBuilder report, string stage)
        {
            // These are the Word enumeration values named in the trailing comments. They are
            // passed to PageSetup.Orientation checks, Range.Information and the Headers/Footers
            // indexers.
            const int OrientLandscape = 1;      // wdOrientLandscape
            const int InfoActiveEndPage = 3;    // wdActiveEndPageNumber
            const int HfPrimary = 1;            // wdHeaderFooterPrimary
            const int HfFirstPage = 2;          // wdHeaderFooterFirstPage
            const int HfEvenPages = 3;          // wdHeaderFooterEvenPages

            int fails = 0;
            Line(report, "--- 核对框[" + stage + "] ---");

            // ---- 枚举形状 ----
            Dictionary<string, int> names = new Dictionary<string, int>(StringComparer.Ordinal);
            // This is keyed by box name, so when names repeat, only the last shape's anchor page
            // is kept.
            Dictionary<string, int> anchorPages = new Dictionary<string, int>(StringComparer.Ordinal);
            // Entries line up by index with dump. A value that could not be read stays -1, and
            // later loops skip it.
            List<double[]> drops = new List<double[]>();   // [文字方向, 是否书眉, left, 锚点页]
            List<string> dump = new List<string>();
            int boxCount = 0;
            try
            {
                dynamic shp = doc.Shapes;
                int n = (int)shp.Count;
                // Word collections are 1-based, so the loop runs from 1 to Count.
                for (int i = 1; i <= n; i++)
                {
                    try
                    {
                        string nm = Convert.ToString(shp[i].Name) ?? string.Empty;
                        if (!nm.StartsWith(BoxPrefix, StringComparison.Ordinal)) continue;
                        boxCount++;
                        // Counts how often each name occurs. Any count above 1 is reported later
                        // as stacked duplicate boxes.
                        names[nm] = names.ContainsKey(nm) ? names[nm] + 1 : 1;

                        // 锚点所在页
                        int anchorPage = -1;
                        // Reads the page where the anchor range ends. On failure it stays -1,
                        // which the final anchor-section check ignores through its page > 0 test.
                        try { anchorPage = Convert.ToInt32(shp[i].Anchor.Information(InfoActiveEndPage)); }
                        catch (Exception ex) { Diag.Log("LandscapeLab：读框锚点页失败：" + ex.Message); }
                        anchorPages[nm] = anchorPage;

                        int dir = -1;
                        try { dir = Convert.ToInt32(shp[i].TextFrame2.Orientation); }
                        catch (Exception ex) { Diag.Log("LandscapeLab：读框文字方向失败：" + ex.Message); }

                        // Names reaching this line already start with BoxPrefix. If the rest of
                        // the name begins with 眉, the box is a header box; any other rest marks a
                        // page-number box.
                        bool isHeader = (nm.StartsWith(BoxPrefix, StringComparison.Ordinal) ? nm.Substring(BoxPrefix.Length) : nm).StartsWith("眉", StringComparison.Ordinal);
                        double left = -1;
                        // If Left cannot be read it stays -1, and the half-page check skips that
                        // entry.
                        try { left = Convert.ToDouble(shp[i].Left); } catch { }

                        // The bool is stored as 1 or 0 so that the whole record fits in one double
                        // array.
                        drops.Add(new double[] { dir, isHeader ? 1 : 0, left, anchorPage });
                        dump.Add(nm);
                    }
                    catch (Exception ex) { Diag.Log("LandscapeLab：读形状失败：" + ex.Message); }
                }
            }
            catch (Exception ex) { Line(report, "  FAIL 读形状集合失败：" + ex.Message); return fails + 1; }
            // Only shapes whose whole try block succeeded are counted here.
            Line(report, "  插件框共 " + boxCount + " 个");

            // ---- 页宽 ----
            // 取第一个横排节的页宽；取不到或不合理时退回第 1 节。
            double pw = 0;
            // If there is no landscape section, pw stays 0 and the width of section 1 is used
            // instead. An implausible width also falls back to section 1.
            try
            {
                int sn = (int)doc.Sections.Count;
                for (int i = 1; i <= sn; i++)
                {
                    if (Convert.ToInt32(doc.Sections[i].PageSetup.Orientation) == OrientLandscape)
                    {
                        pw = Convert.ToDouble(doc.Sections[i].PageSetup.PageWidth);
                        break;
                    }
                }
                if (pw <= 0 || pw > 100000)
                    pw = Convert.ToDouble(doc.Sections[1].PageSetup.PageWidth);
            }
            catch (Exception ex) { Diag.Log("LandscapeLab：读页宽失败：" + ex.Message); }
            // A width that is still implausible is set to 0. This turns off the half-page check,
            // which stops as soon as pw <= 0.
            if (pw > 100000) pw = 0;

            // ---- 文字方向 ----
            string body = null;
            // The counts below come from the whole document's XML text. They are not limited to
            // shapes whose names start with BoxPrefix.
            try { body = Convert.ToString(doc.WordOpenXML); } catch (Exception ex) { Diag.Log("LandscapeLab：取 WordOpenXML 失败：" + ex.Message); }
            if (!string.IsNullOrEmpty(body))
            {
                int vert = CountOf(body, "vert=\"eaVert\"");
                int rotDown = CountOf(body, "vert=\"vert\"");
                int rotUp = CountOf(body, "vert=\"vert270\"");
                Line(report, "  文字方向统计：vert=" + rotDown + "（正确，逆时针读）、vert270=" + rotUp + "（顺时针读）、eaVert=" + vert + "（正立竖排）");
                if (vert > 0) { Line(report, "  FAIL 有 " + vert + " 个框是 eaVert（正立竖排），横排页的书眉页码必须是旋转 90° 的字"); fails++; }
                if (rotUp > 0) { Line(report, "  FAIL 有 " + rotUp + " 个框是 vert270（顺时针读），本版按逆时针读排，应为 vert"); fails++; }
                // Each box is expected to use vert. For example, 4 boxes with only 3 vert
                // attributes gives one failure.
                if (boxCount > 0 && rotDown < boxCount)
                { Line(report, "  FAIL 只有 " + rotDown + " 个框是 vert，插件框共 " + boxCount + " 个"); fails++; }
            }

            // ---- 左右半边 ----
            for (int j = 0; j < drops.Count; j++)
            {
                bool isHeader = drops[j][1] > 0;
                double left = drops[j][2];
                if (pw <= 0) break;
                if (left < 0) continue;
                // Header boxes must sit on the right half and page-number boxes on the left half.
                // With pw=842 and left=30, inLeft is true: a header box fails, and a page-number
                // box passes.
                bool inLeft = left < pw / 2;
                if (isHeader == inLeft)
                { Line(report, "  FAIL " + dump[j] + " 落在" + (inLeft ? "左" : "右") + "半页，" + (isHeader ? "书眉应贴右缘" : "页码应贴左缘")); fails++; }
            }

            // ---- 同名框 ----
            foreach (KeyValuePair<string, int> kv in names)
                if (kv.Value > 1)
                { Line(report, "  FAIL 同名框叠了 " + kv.Value + " 层：" + kv.Key); fails++; }

            // ---- 横排节逐页核对 ----
            // 逐页核对横排节每页用到的页眉页脚是否已清空、书眉和页码框是否齐全。
            bool docHasNumbers = HasDocumentNumber(doc);
            // If this is still 0 after the loop, it is reported as the insertion not having taken
            // effect.
            int landCount = 0;
            {
                int secN = (int)doc.Sections.Count;
                for (int i = 1; i <= secN; i++)
                {
                    dynamic sst = doc.Sections[i];
                    if (Convert.ToInt32(sst.PageSetup.Orientation) != OrientLandscape) continue;
                    landCount++;
                    bool firstDiff = false;
                    try { firstDiff = Convert.ToBoolean(sst.PageSetup.DifferentFirstPageHeaderFooter); }
                    catch (Exception ex) { Diag.Log("LandscapeLab：读首页不同失败：" + ex.Message); }

                    List<int> pages = PagesOf(doc, i);
                    for (int j = 0; j < pages.Count; j++)
                    {
                        int pg = pages[j];
                        // Chooses which header/footer copy the page shows. If the section has a
                        // different first page, its first page uses copy 2. Otherwise even page
                        // numbers use copy 3 and odd ones use copy 1. For example, page 6 that is
                        // not first gives 3.
                        int hIdx = (firstDiff && j == 0) ? HfFirstPage : (pg % 2 == 0 ? HfEvenPages : HfPrimary);
                        try
                        {
                            dynamic hdr = sst.Headers[hIdx];
                            // Any text left after Clean counts as leftover content that would
                            // print alongside the plugin boxes.
                            string t = Clean(Convert.ToString(hdr.Range.Text));
                            if (t.Length > 0)
                            { Line(report, "  FAIL 横排节 " + i + " 第 " + pg + " 页用的是第 " + hIdx + " 份页眉，里面还有内容「" + Shorten(t, 24) + "」—— 纸上会出现两个标准号"); fails++; }
                            dynamic ftr = sst.Footers[hIdx];
                            string c = Clean(Convert.ToString(ftr.Range.Text));
                            if (c.Length > 0)
                            { Line(report, "  FAIL 横排节 " + i + " 第 " + pg + " 页用的是第 " + hIdx + " 份页脚，里面还有内容「" + Shorten(c, 24) + "」—— 纸上会出现两套页码"); fails++; }
                        }
                        catch (Exception ex) { Line(report, "  横排节 " + i + " 第 " + pg + " 页页眉页脚读不到：" + ex.Message); }
                    }

                    // Lists the section's pages again, to build the report line and to drive the
                    // per-page box checks.
                    List<int> endPages = PagesOf(doc, i);
                    List<string> evtPages = new List<string>();
                    for (int k = 0; k < endPages.Count; k++)
                    {
                        evtPages.Add(endPages[k].ToString());
                    }
                    Line(report, "  横排节 " + i + "：第 " + string.Join("、", evtPages.ToArray()) + " 页");

                    // 逐页数
                    for (int j = 0; j < endPages.Count; j++)
                    {
                        int pg = endPages[j];
                        // Pages with no content need no boxes, so they are not checked.
                        if (!PageHasContent(doc, pg))
                        {
                            Line(report, "    第 " + pg + " 页是空白页，按 GB/T 1.1 不排书眉页码（跳过）");
                            continue;
                        }
                        // A header box is required only when the document has a document number,
                        // while a page-number box is always required. The expected name is built
                        // from the section index and page number; for example, section 3, page 7
                        // expects the name ending 脚3p7.
                        if (docHasNumbers)
                            fails += RequireBox(report, names, anchorPages, "GBTHelper横排书眉页码眉" + i + "p" + pg, pg, "书眉");
                        fails += RequireBox(report, names, anchorPages, "GBTHelper横排书眉页码脚" + i + "p" + pg, pg, "页码");
                        // CheckParityPlacement adds its own failure count for this page.
                        fails += CheckParityPlacement(doc, report, i, pg);
                    }
                }
            }
            if (landCount == 0)
            {
                Line(report, "  FAIL 文档里一个横排节都没有（插入没生效）");
                fails++;
            }

            // ---- 锚点页必须属于横排节 ----
            foreach (KeyValuePair<string, int> kv in anchorPages)
            {
                int page = kv.Value;
                if (page > 0)
                {
                    // Finds the section that holds the page. The check only fails when a section
                    // is found and its orientation is not landscape.
                    int zone = SectionOfPage(doc, page);
                    if (zone > 0 && Convert.ToInt32(doc.Sections[zone].PageSetup.Orientation) != OrientLandscape)
                    {
                        Line(report, "  FAIL 框落在纵排页上：" + kv.Key + "（第 " + page + " 页，属节 " + zone + "）");
                        fails++;
                    }
                }
            }

            // The summary line is written only when no check in this stage failed.
            if (fails == 0) Line(report, "  本阶段全部通过");
            return fails;
        }
    }
}
