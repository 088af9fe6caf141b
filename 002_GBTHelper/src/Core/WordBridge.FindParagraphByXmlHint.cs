/*
 * Finds the 1-based index of a Word paragraph whose style name contains a token, through
 * late-bound COM. FindParagraphByXmlHint first asks LocateInXml for a position guess from the
 * document's WordOpenXML: the token is mapped to a styleId through the style table, then body
 * paragraph elements are counted until one carries that pStyle. The guess is checked against live
 * paragraph styles, working outward from it. If nothing nearby matches or the XML step fails,
 * FindParagraph scans every paragraph.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace GBTHelper.Core {
    /// <summary>
    /// 段落定位。对 Word 的访问全靠 COM（dynamic），不引用 Word PIA。
    /// </summary>
    internal static partial class WordBridge {
        /// <summary>
        /// 用文档内部 WordOpenXML 反查样式 id，再在 &lt;w:body&gt; 段落序列中按 pStyle 粗定位；
        /// 在邻域内核对段落样式，未命中时回退到逐段扫描。
        /// </summary>
        public static int FindParagraphByXmlHint(dynamic doc, string styleToken, int tolerance = 12) {
            // A null document or an empty token returns -1 before any COM access.
            if (doc == null || string.IsNullOrEmpty(styleToken)) return -1;
            int hit = -1;
            try {
                hit = LocateInXml(doc, styleToken);
            } catch (Exception ex) { Diag.Log("WordBridge：XML 粗定位失败（改走逐段扫描）：" + ex.Message); }
            // LocateInXml returns -1 on a miss, so only positive hints enter the neighbourhood
            // search.
            if (hit > 0) {
                // 邻域 ±tolerance 内首个样式匹配的段落
                for (int d = 0; d <= tolerance; d++)
                    foreach (int i in d == 0 ? new[] { hit } : new[] { hit - d, hit + d }) {
                        // Word's paragraph collection is 1-based, so indices below 1 are skipped.
                        if (i <= 0) continue;
                        try {
                            string sEn = GetParagraphStyle(doc, i) ?? string.Empty;
                            if (sEn.IndexOf(styleToken, StringComparison.Ordinal) >= 0) return i;
                        } catch { }
                    }
            }
            // Passing null text makes the scan match on style alone.
            return FindParagraph(doc, styleToken, null);
        }

        private static int LocateInXml(dynamic doc, string styleToken) {
            string xml = Convert.ToString(doc.WordOpenXML) ?? string.Empty;
            if (xml.Length == 0) return -1;
            // 1) 样式表：styleId → name
            string styleId = null;
            foreach (Match m in Regex.Matches(xml,
                @"<w:style [^>]*?w:styleId=""([^""]+)""[^>]*?>\s*<w:name w:val=""([^""]+)""")) {
                // The first style whose display name contains the token wins, compared ordinally
                // and case-sensitively.
                if (m.Groups[2].Value.IndexOf(styleToken, StringComparison.Ordinal) >= 0) { styleId = m.Groups[1].Value; break; }
            }
            if (styleId == null) return -1;
            // 2) body 内段落序列：每个 <w:p …> … 截止到下一个 <w:p 或 </w:body>
            int bodyStart = xml.IndexOf("<w:body", StringComparison.Ordinal);
            if (bodyStart < 0) return -1;
            // Counting starts at the first <w:body so paragraphs earlier in the package are not
            // counted.
            string body = xml.Substring(bodyStart);
            var starts = new List<int>();
            // The space-or-> requirement keeps <w:pPr and <w:pStyle from being taken as paragraph
            // starts.
            foreach (Match m in Regex.Matches(body, @"<w:p[ >]")) starts.Add(m.Index);
            for (int p = 0; p < starts.Count; p++) {
                int end = (p + 1 < starts.Count) ? starts[p + 1] : body.Length;
                var hint = Regex.Match(body.Substring(starts[p], end - starts[p]), @"<w:pStyle w:val=""([^""]+)""");
                if (hint.Success && string.Equals(hint.Groups[1].Value, styleId, StringComparison.Ordinal))
                    return p + 1; // COM collection 是 1-based
            }
            return -1;
        }

        /// <summary>
        /// 逐段扫描：按样式名片段及（可选）去掉回车与首尾空白后的段落文本查找段落，
        /// 返回 1-based 段落索引，找不到或出错时返回 -1。
        /// </summary>
        public static int FindParagraph(dynamic doc, string styleToken, string text) {
            try {
                int n = (int)(dynamic)doc.Paragraphs.Count;
                for (int i = 1; i <= n; i++) {
                    string s = GetParagraphStyle(doc, i);
                    // An empty token turns off the style filter.
                    if (!string.IsNullOrEmpty(styleToken) && s.IndexOf(styleToken, StringComparison.Ordinal) < 0) continue;
                    if (!string.IsNullOrEmpty(text)) {
                        // Carriage returns and outer whitespace are removed before the exact
                        // ordinal comparison, and the first paragraph passing both filters is
                        // returned.
                        string t = GetParagraphText(doc, i).Replace("\r", string.Empty).Trim();
                        if (!string.Equals(t, text, StringComparison.Ordinal)) continue;
                    }
                    return i;
                }
            } catch (Exception ex) { Diag.Log("WordBridge：查找段落失败：" + ex.Message); }
            return -1;
        }
    }
}
