/*
 * Builds, for one header or footer of a landscape section, a borderless, unfilled textbox that
 * holds a Word field. The box lies along the page's long side, in the side margin: headers go near
 * the right edge and footers near the left. Its length comes from the field's measured text. If
 * building the box throws, the same field code is instead inserted into the section body, so the
 * content is still written.
 */
using System;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        // 横排页的页眉页脚竖排文本框。
        private static void AddRotatedFieldBox(
            dynamic doc,
            dynamic section,
            bool inHeader,
            bool odd,
            int sectionIndex,
            string fieldCode,
            dynamic anchorRange = null,
            int pageNo = 0)
        {
            // The label is used only in the log messages of the outer catch.
            string kind = inHeader ? "页眉（文件编号）" : "页脚（页码）";
            try
            {
                GbtSpec spec = GbtSpec.Current;
                double pageW = Convert.ToDouble(section.PageSetup.PageWidth);
                double pageH = Convert.ToDouble(section.PageSetup.PageHeight);
                double topM = Convert.ToDouble(section.PageSetup.TopMargin);
                double botM = Convert.ToDouble(section.PageSetup.BottomMargin);
                double hdrGap = Convert.ToDouble(section.PageSetup.HeaderDistance);
                double ftGap = Convert.ToDouble(section.PageSetup.FooterDistance);
                // A header or footer distance under 8 points is replaced by the spec value,
                // converted from millimetres to points; for example, 10 mm becomes 10 × 72 / 25.4
                // ≈ 28.35 pt.
                if (hdrGap < 8) hdrGap = spec.HeaderDistanceMm * 72.0 / 25.4;
                if (ftGap < 8) ftGap = spec.FooterDistanceMm * 72.0 / 25.4;
                double frameLeft = topM;
                // The frame spans the page height between the top and bottom margins; for example,
                // 595 − 72 − 72 = 451 pt. If that leaves under 80 pt, it instead spans pageH − 80,
                // starting 40 pt from the edge.
                double frameW = pageH - topM - botM;
                if (frameW < 80)
                {
                    frameLeft = 40;
                    frameW = pageH - 80;
                }

                // When no anchor range is passed, the box is anchored to the whole section.
                dynamic anchor = anchorRange ?? section.Range;
                dynamic shape = doc.Shapes.AddTextbox(
                    spec.LandscapeOrientationValue,
                    0f, 0f, 20f, 120f,
                    anchor);
                // The name combines the side, the section index and, when pageNo is positive, the
                // page number, so boxes for different pages get distinct names.
                try { shape.Name = RotatedBoxPrefix + (inHeader ? "眉" : "脚") + sectionIndex.ToString() + (pageNo > 0 ? "p" + pageNo.ToString() : string.Empty); } catch (Exception __ex) { Diag.Log("静默忽略 [WordBridge.cs:4747 命名失败不影响功能，只是这一份重排前拆不掉、下次可能多叠一层]：" + __ex.Message); }
                shape.RelativeHorizontalPosition = 1;
                shape.RelativeVerticalPosition = 1;
                try { shape.WrapFormat.Type = 3; }
                catch (Exception __ex) { Diag.Log("静默忽略 [WordBridge.cs:横排框绕排设置失败]：" + __ex.Message); }
                shape.Fill.Visible = 0;
                shape.Line.Visible = 0;

                dynamic box = shape.TextFrame;
                box.MarginLeft = 0f;
                box.MarginRight = 0f;
                box.MarginTop = 0f;
                box.MarginBottom = 0f;
                try { box.WordWrap = 0; } catch (Exception __ex) { Diag.Log("静默忽略 [WordBridge.cs:4765 宿主不支持时忽略]：" + __ex.Message); }

                // 字号先定下来，后面才能从字符数量量出它大概有多长。
                double looksId = 12, textLen = 0d, textCy = 26d;
                // The time is taken before the field is added and measured at the end, so the
                // slow-box warning covers the field work and the layout.
                DateTime frameStart = DateTime.Now;
                dynamic rng = box.TextRange;
                rng.Fields.Add(rng, -1, fieldCode, false);
                try { rng.Fields.Update(); }
                catch (Exception __ex) { Diag.Log("静默忽略 [WordBridge.cs:横排框 STYLEREF 刷新失败]：" + __ex.Message); }
                try
                {
                    string frameText = Convert.ToString(rng.Text) ?? string.Empty;
                    // If the refreshed field shows a STYLEREF error, its text is overwritten with
                    // the paragraph in the named style, or with the fixed GB/T text when that
                    // paragraph is empty.
                    if (IsStyleRefError(frameText))
                    {
                        string styleTitle = ReadStyleParagraphText(doc, "GBalritro_文件编号");
                        rng.Text = string.IsNullOrEmpty(styleTitle) ? "GB/T ×××××—××××" : styleTitle;
                    }
                }
                catch (Exception __ex) { Diag.Log("静默忽略 [WordBridge.cs:横排框 STYLEREF 兜底失败]：" + __ex.Message); }
                dynamic pf = rng.ParagraphFormat;
                pf.Alignment = 1;
                try
                {
                    pf.CharacterUnitFirstLineIndent = 0;
                    pf.FirstLineIndent = 0f;
                }
                catch (Exception __ex) { Diag.Log("静默忽略 [WordBridge.cs:4782 取不到段落格式只影响首行缩进，不影响方向与位置]：" + __ex.Message); }
                try
                {
                    textLen = EstimateRotatedTextLength(rng, out looksId);
                    // The box width is 1.6 times looksId; a result outside 16–48 pt resets it to
                    // 26. For example, 12 gives 19.2.
                    textCy = looksId * 1.6;
                    if (textCy < 16 || textCy > 48) textCy = 26;
                }
                catch { textLen = 0d; }
                // If measuring failed or returned zero, the box fills the whole frame length.
                if (textLen <= 0) textLen = frameW;
                // Adds 15% plus 8 pt to the text length, capped at the frame length; for example,
                // 100 gives 123.
                double cy = Math.Min(frameW, textLen * 1.15 + 8d);
                double left = inHeader
                    ? pageW - hdrGap - textCy
                    : ftGap;
                // The spec flag for this page parity decides whether the box ends at the frame's
                // far end or starts at its near end.
                double top = (odd ? spec.OddAtBottom : spec.EvenAtBottom)
                    ? frameLeft + frameW - cy
                    : frameLeft;
                shape.Left = (float)left;
                shape.Top = (float)top;
                shape.Width = (float)textCy;
                shape.Height = (float)cy;
                // A box taking over a second is logged, so slow layouts can be traced.
                int frameMs = (int)(DateTime.Now - frameStart).TotalMilliseconds;
                if (frameMs > 1000) Diag.Log("WordBridge：单个横排框耗时 " + frameMs.ToString() + "ms（偏慢，检查自动分页是否已关闭）");
            }
            catch (Exception ex)
            {
                Diag.Log("WordBridge：横排页" + kind + "竖排文本框建立失败，退化为本节正文普通域：" + ex.Message);
                try
                {
                    // Works on a collapsed copy of the section range, so the field is inserted at
                    // a single point rather than replacing the section text.
                    dynamic footer = section.Range.Duplicate;
                    footer.Collapse(1);
                    footer.Fields.Add(footer, -1, fieldCode, false);
                }
                catch (Exception ex2)
                {
                    Diag.Log("WordBridge：横排页" + kind + "兜底写入也失败：" + ex2.Message);
                }
            }
        }
    }
}
