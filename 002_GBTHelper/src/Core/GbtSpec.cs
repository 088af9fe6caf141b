/*
 * Holds the formatting rules for page geometry, fonts, body style, landscape pages and the end
 * line, with compiled-in defaults. FromYaml builds a fresh instance from a nested dictionary of
 * groups and keys. It reads each value through Num or Text, which fall back to the current default
 * and add "group.key" to a caller's missing list. The helper properties and LineRuleValue turn the
 * text settings into the booleans and integers that callers use.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace GBTHelper.Core
{
    // 国标格式规则：默认值编译进程序集，可由 YAML 配置覆盖。
    internal sealed class GbtSpec
    {
        /// <summary>
        /// This is a shared, process-wide instance. FromYaml returns a new object and does not
        /// assign it here.
        /// </summary>
        internal static GbtSpec Current = new GbtSpec();

        // ---- 页面几何 ----
        public double PageWidthMm = 210;
        public double PageHeightMm = 297;
        public double MarginTopMm = 32.8;
        public double MarginBottomMm = 20;
        public double MarginLeftMm = 25;
        public double MarginRightMm = 20;
        public double GutterMm = 5;
        public double HeaderDistanceMm = 24.5;
        public double FooterDistanceMm = 20;

        // ---- 字体 ----
        public double BodySizePt = 10.5;   // 五号
        public string BodyFamily = "宋体";
        public string HeadingFamily = "黑体";
        public int HeaderSizeHalfPt = 21;   // 页眉字号（半磅单位）

        // ---- 正文样式 ----
        public string BodyStyle = "GBalritro_标准正文";
        public string BodyLineRule = "single";
        public double CoverPublishLinePt = 20;

        // ---- 横版（横表）----
        public double LandscapeHeaderFromRightMm = 24.6;
        public double LandscapeFooterFromLeftMm = 20;
        public string LandscapeTextDirection = "vert";
        public string LandscapeOddEdge = "bottom";
        public string LandscapeEvenEdge = "top";

        // ---- 篇末线 ----
        public double EndLineWidthRatio = 0.25;
        public double EndLineThicknessMm = 0.5;

        /// <summary>
        /// The result has one entry, or none when BodyStyle is null or empty.
        /// </summary>
        public List<string> BodyStyleList()
        {
            List<string> ll = new List<string>();
            if (!string.IsNullOrEmpty(BodyStyle)) { ll.Add(BodyStyle); }
            return ll;
        }

        /// <summary>
        /// The rule is trimmed and lowercased first, so " Double " becomes "double" and maps to 2.
        /// "oneandhalf", "1.5" and "15" give 1, and null or any unrecognised rule gives 0.
        /// </summary>
        public static int LineRuleValue(string rule)
        {
            string ll = (rule ?? string.Empty).Trim().ToLowerInvariant();
            switch (ll)
            {
                case "oneandhalf":
                case "1.5":
                case "15":
                    return 1;
                case "double":
                case "2":
                case "20":
                    return 2;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// A null root returns all defaults without adding anything to missing.
        /// </summary>
        internal static GbtSpec FromYaml(Dictionary<string, object> root, List<string> missing)
        {
            GbtSpec spec = new GbtSpec();
            if (root == null) { return spec; }

            spec.PageWidthMm = Num(root, "page", "width_mm", spec.PageWidthMm, missing);
            spec.PageHeightMm = Num(root, "page", "height_mm", spec.PageHeightMm, missing);
            spec.MarginTopMm = Num(root, "page", "margin_top_mm", spec.MarginTopMm, missing);
            spec.MarginBottomMm = Num(root, "page", "margin_bottom_mm", spec.MarginBottomMm, missing);
            spec.MarginLeftMm = Num(root, "page", "margin_left_mm", spec.MarginLeftMm, missing);
            spec.MarginRightMm = Num(root, "page", "margin_right_mm", spec.MarginRightMm, missing);
            spec.GutterMm = Num(root, "page", "gutter_mm", spec.GutterMm, missing);
            spec.HeaderDistanceMm = Num(root, "page", "header_distance_mm", spec.HeaderDistanceMm, missing);
            spec.FooterDistanceMm = Num(root, "page", "footer_distance_mm", spec.FooterDistanceMm, missing);

            spec.BodySizePt = Num(root, "font", "body_size_pt", spec.BodySizePt, missing);
            spec.BodyFamily = Text(root, "font", "body_family", spec.BodyFamily, missing);
            spec.HeadingFamily = Text(root, "font", "heading_family", spec.HeadingFamily, missing);
            // The cast truncates, so a configured 21.7 becomes 21.
            spec.HeaderSizeHalfPt = (int)Num(root, "font", "header_size_half_pt", spec.HeaderSizeHalfPt, missing);

            spec.BodyStyle = Text(root, "body", "style", spec.BodyStyle, missing);
            // This read passes null for missing, so an absent body.line_rule is not recorded. Only
            // the fallback lookup under spacing.body_line_rule adds an entry.
            string lineRule = Text(root, "body", "line_rule", null, null);
            if (!string.IsNullOrEmpty(lineRule)) { spec.BodyLineRule = lineRule; }
            else
            {
                spec.BodyLineRule = Text(root, "spacing", "body_line_rule", spec.BodyLineRule, missing);
            }
            spec.CoverPublishLinePt = Num(root, "spacing", "cover_publish_line_pt", spec.CoverPublishLinePt, missing);

            spec.LandscapeHeaderFromRightMm = Num(root, "landscape", "header_from_right_mm", spec.LandscapeHeaderFromRightMm, missing);
            spec.LandscapeFooterFromLeftMm = Num(root, "landscape", "footer_from_left_mm", spec.LandscapeFooterFromLeftMm, missing);
            spec.LandscapeTextDirection = Text(root, "landscape", "text_direction", spec.LandscapeTextDirection, missing);
            spec.LandscapeOddEdge = Text(root, "landscape", "odd_page_edge", spec.LandscapeOddEdge, missing);
            spec.LandscapeEvenEdge = Text(root, "landscape", "even_page_edge", spec.LandscapeEvenEdge, missing);

            spec.EndLineWidthRatio = Num(root, "end_line", "width_ratio", spec.EndLineWidthRatio, missing);
            spec.EndLineThicknessMm = Num(root, "end_line", "thickness_mm", spec.EndLineThicknessMm, missing);

            return spec;
        }

        /// <summary>
        /// The two checks are not symmetric. Any odd-edge value other than "top" counts as bottom,
        /// but only an even-edge value of exactly "bottom" does, so unrecognised text puts odd
        /// pages at the bottom and even pages at the top.
        /// </summary>
        internal bool OddAtBottom { get { return !string.Equals(LandscapeOddEdge, "top", StringComparison.OrdinalIgnoreCase); } }
        internal bool EvenAtBottom { get { return string.Equals(LandscapeEvenEdge, "bottom", StringComparison.OrdinalIgnoreCase); } }
        /// <summary>
        /// Only "vert270", ignoring case, yields 2. Every other direction yields 3.
        /// </summary>
        internal int LandscapeOrientationValue { get { return string.Equals(LandscapeTextDirection, "vert270", StringComparison.OrdinalIgnoreCase) ? 2 : 3; } }

        /// <summary>
        /// An absent group, or a group whose value is not a dictionary, yields an empty dictionary.
        /// "group.*" is recorded only when a list is passed, and Num and Text pass null, so only
        /// their own key-level entries appear.
        /// </summary>
        private static Dictionary<string, object> Child(Dictionary<string, object> root, string group, List<string> missing)
        {
            object ll = null;
            if (root != null && root.TryGetValue(group, out ll))
            {
                Dictionary<string, object> lp = ll as Dictionary<string, object>;
                if (lp != null) { return lp; }
            }
            if (missing != null) { missing.Add(group + ".*"); }
            return new Dictionary<string, object>();
        }

        /// <summary>
        /// The value is turned into an invariant-culture string and parsed with NumberStyles.Float.
        /// A "32.8" becomes 32.8, while "abc" or a null value returns the fallback and records the
        /// key.
        /// </summary>
        private static double Num(Dictionary<string, object> root, string group, string key, double fallback, List<string> missing)
        {
            Dictionary<string, object> lg = Child(root, group, null);
            object lv;
            double ll;
            if (lg.TryGetValue(key, out lv) && lv != null
                && double.TryParse(Convert.ToString(lv, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out ll))
            { return ll; }
            if (missing != null) { missing.Add(group + "." + key); }
            return fallback;
        }

        /// <summary>
        /// Null and empty values fall back and are recorded. A value of only spaces is not empty,
        /// so it is returned trimmed as an empty string rather than falling back.
        /// </summary>
        private static string Text(Dictionary<string, object> root, string group, string key, string fallback, List<string> missing)
        {
            Dictionary<string, object> lg = Child(root, group, null);
            object lv;
            if (lg.TryGetValue(key, out lv) && lv != null)
            {
                string ls = Convert.ToString(lv, CultureInfo.InvariantCulture);
                if (!string.IsNullOrEmpty(ls)) { return ls.Trim(); }
            }
            if (missing != null) { missing.Add(group + "." + key); }
            return fallback;
        }
    }
}
