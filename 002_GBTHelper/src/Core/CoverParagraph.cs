/*
 * Reads the line spacing, space before/after and alignment set directly on the paragraph under the
 * cursor in the running Word instance into a CoverParagraphSpec, and writes such a spec back. The
 * write goes either to the selection or, when WholeCover is set, to the first section as a whole.
 * Read range-checks each value against MaxPt and keeps the spec's own value for anything out of
 * range. Apply pushes values through Clamp. Failures are logged through Diag and turned into a
 * default spec or a false result with a message, not thrown.
 */
using System;

namespace GBTHelper.Core
{
    /// <summary>
    /// 封面段落格式：把光标所在段落本身的行距和段前段后（不是样式）读成一份小记录，
    /// 并能把它一次性设到当前段落上。
    /// </summary>
    internal static class CoverParagraph
    {
        /// <summary>
        /// Upper bound in points shared by Read, which discards larger values, and Clamp, which
        /// caps them on write.
        /// </summary>
        public const float MaxPt = 500f;

        /// <summary>读光标所在段落的行距规则/行距点数/段前/段后/对齐；读不到给保守默认。</summary>
        internal static CoverParagraphSpec Read()
        {
            // Returned as-is when Word is unavailable; each field below is overwritten only when
            // its read value passes its range check.
            var spec = new CoverParagraphSpec();
            try
            {
                dynamic app = WordBridge.Application;
                if (app == null) return spec;
                dynamic para = app.Selection.ParagraphFormat;

                // All five values are converted before any spec field is set, so a failure in any
                // conversion leaves the spec exactly as constructed.
                int rule = Convert.ToInt32(para.LineSpacingRule, System.Globalization.CultureInfo.InvariantCulture);
                float lineSpacing = Convert.ToSingle(para.LineSpacing, System.Globalization.CultureInfo.InvariantCulture);
                float before = Convert.ToSingle(para.SpaceBefore, System.Globalization.CultureInfo.InvariantCulture);
                float after = Convert.ToSingle(para.SpaceAfter, System.Globalization.CultureInfo.InvariantCulture);
                int alignment = Convert.ToInt32(para.Alignment, System.Globalization.CultureInfo.InvariantCulture);

                // 规则 3/4/5 配行距点数一起读，其余规则的点数不用。
                if (rule == 4 || rule == 3 || rule == 5)
                {
                    // A zero, negative or over-500 spacing is ignored, so the spec keeps its
                    // initial point value.
                    if (lineSpacing > 0f && lineSpacing <= MaxPt) spec.LineSpacingPt = lineSpacing;
                }
                // An out-of-range rule falls back to 4, keeping whatever LineSpacingPt the spec
                // already held, since the point value is only taken for rules 3 to 5.
                spec.LineSpacingRule = (rule >= 0 && rule <= 5) ? rule : 4;

                // Before and after accept 0 itself, unlike line spacing.
                if (before >= 0f && before <= MaxPt) spec.SpaceBeforePt = before;
                if (after >= 0f && after <= MaxPt) spec.SpaceAfterPt = after;
                // An alignment outside 0 to 3 leaves the spec's alignment unchanged.
                if (alignment >= 0 && alignment <= 3) spec.Alignment = alignment;
            }
            catch (Exception ex)
            {
                Diag.Log("CoverParagraph：读取段落格式失败（用默认值）：" + ex.Message);
            }
            return spec;
        }

        /// <summary>
        /// 选区是否在文档第 1 节（wdActiveEndSectionNumber = 2）。
        /// 任何读不到（无文档/无选区/API 异常）都当成"第 1 节"。
        /// </summary>
        internal static bool SelectionInFirstSection()
        {
            try
            {
                dynamic app = WordBridge.Application;
                if (app == null) return true;
                int sectionNo = Convert.ToInt32(
                    app.Selection.Information(2),             // WdInformation.wdActiveEndSectionNumber
                    System.Globalization.CultureInfo.InvariantCulture);
                // Any section number of 1 or less, including 0, counts as the first section.
                return sectionNo <= 1;
            }
            catch
            {
                return true;
            }
        }

        /// <summary>把 spec 一次性设到当前段落上。成功/失败都返回一段人话放进 message。</summary>
        internal static bool Apply(CoverParagraphSpec spec, out string message)
        {
            message = null;
            if (spec == null) { message = "没有可应用的设置。"; return false; }

            try
            {
                dynamic app = WordBridge.Application;
                if (app == null) { message = "当前没有打开的文档。"; return false; }

                dynamic para;
                if (spec.WholeCover)
                {
                    dynamic doc = app.ActiveDocument;
                    if (doc == null) { message = "当前没有打开的文档。"; return false; }
                    // Setting the format on the whole first-section range applies the same values
                    // to every paragraph in it.
                    para = doc.Sections[1].Range.ParagraphFormat;
                }
                else
                {
                    dynamic selection = app.Selection;
                    if (selection == null) { message = "请先把光标放到要设置的段落里。"; return false; }
                    para = selection.ParagraphFormat;
                }

                // 先设行距规则，再设点数；段前段后与对齐与规则无关。
                para.LineSpacingRule = spec.LineSpacingRule;
                // The point value is written only for rules outside 0 to 2, matching Read, which
                // takes points only for rules 3 to 5.
                if (spec.LineSpacingRule < 0 || spec.LineSpacingRule > 2)
                    para.LineSpacing = Clamp(spec.LineSpacingPt);

                // Clamp keeps the written values within 0 to MaxPt, so 620 is written as 500 and
                // -3 as 0.
                para.SpaceBefore = Clamp(spec.SpaceBeforePt);
                para.SpaceAfter = Clamp(spec.SpaceAfterPt);

                // A negative alignment leaves the paragraph's current alignment untouched.
                if (spec.Alignment >= 0)
                    para.Alignment = spec.Alignment;

                message = "已设置：" + spec.Describe();
                Diag.Log("CoverParagraph：" + message);
                return true;
            }
            catch (Exception ex)
            {
                message = "设置失败：" + ex.Message;
                Diag.Log("CoverParagraph：设置失败 " + ex);
                return false;
            }
        }

        /// <summary>
        /// Bounds a point value to 0 to MaxPt; a NaN input fails both comparisons and is returned
        /// unchanged.
        /// </summary>
        private static float Clamp(float pt)
        {
            if (pt < 0f) return 0f;
            if (pt > MaxPt) return MaxPt;
            return pt;
        }
    }
}
