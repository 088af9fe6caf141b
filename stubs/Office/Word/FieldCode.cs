// Stand-in for Word's object model (Microsoft.Office.Interop.Word): what a field shows when it is updated
// (PAGE, NUMPAGES, SECTIONPAGES, STYLEREF, SEQ, REF, TOC, DATE). Not Word itself. EQ and unknown fields keep
// their result.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// Word evaluates every field type it knows; this stub computes only the names in the switch of
    /// Evaluate. PAGEREF, HYPERLINK and = come back null here, so their old result stays. In Word,
    /// PAGEREF shows the bookmark's page and = computes its expression.
    /// </summary>
    internal static class FieldCode
    {
        private static readonly Dictionary<int, string> Names = new Dictionary<int, string>
        {
            { 3, "REF" }, { 12, "SEQ" }, { 13, "TOC" }, { 26, "NUMPAGES" }, { 33, "PAGE" }, { 34, "=" }, { 66, "STYLEREF" },
            { 31, "DATE" }, { 49, "EQ" }, { 47, "SECTIONPAGES" }, { 37, "PAGEREF" }, { 88, "HYPERLINK" },
        };

        public static string NameOf(int type) { string n; return Names.TryGetValue(type, out n) ? n : string.Empty; }

        public static string Name(string code)
        {
            var m = Regex.Match(code ?? string.Empty, @"^\s*(\S+)");
            return m.Success ? m.Groups[1].Value.ToUpperInvariant() : string.Empty;
        }

        public static int TypeOf(string code)
        {
            string name = Name(code);
            foreach (var kv in Names) if (kv.Value == name) return kv.Key;
            return -1;
        }

        private static List<string> Args(string code)
        {
            var list = new List<string>();
            foreach (Match m in Regex.Matches(code ?? string.Empty, "\"([^\"]*)\"|(\\S+)"))
                list.Add(m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value);
            return list;
        }

        private static string Switch(List<string> args, string name)
        {
            int i = args.FindIndex(a => string.Equals(a, name, StringComparison.OrdinalIgnoreCase));
            return i >= 0 && i + 1 < args.Count ? args[i + 1] : null;
        }

        private static string Formatted(int value, List<string> args, int sectionStyle)
        {
            string fmt = Switch(args, "\\*");
            if (fmt == null) return Document.FormatNumber(value, sectionStyle);
            switch (fmt)
            {
                case "ROMAN": return Document.FormatNumber(value, 1);
                case "roman": return Document.FormatNumber(value, 2);
                case "ALPHABETIC": return Document.FormatNumber(value, 3);
                case "alphabetic": return Document.FormatNumber(value, 4);
                case "ARABIC": return value.ToString();
                // Only these exact spellings are read. Word's other \* formats, such as CardText,
                // OrdText or Ordinal, and a mixed-case \* Arabic fall to the section's page-number
                // style here. A \# numeric picture is never applied.
                default: return Document.FormatNumber(value, sectionStyle);
            }
        }

        /// <summary>The new result text of a field, or null to keep the old one.</summary>
        public static string Evaluate(Field f)
        {
            Document doc = f.Story.Doc;
            var args = Args(f.CodeText);
            if (args.Count == 0) return null;
            string name = args[0].ToUpperInvariant();
            Story story = f.Story;
            int pos = f.AnchorStart;
            switch (name)
            {
                case "PAGE":
                    {
                        int section = doc.SectionIndexAt(story, pos);
                        return Formatted(doc.DisplayedPageAt(story, pos), args, doc.SectSettings(section).PageNumberStyle);
                    }
                case "NUMPAGES":
                    return Formatted(doc.PageCount, args, 0);
                case "SECTIONPAGES":
                    {
                        int section = doc.SectionIndexAt(story, pos);
                        var span = doc.SectionSpans()[section - 1];
                        return Formatted(doc.PageAt(doc.Main, Math.Max(span[0], span[1] - 1)) - doc.PageAt(doc.Main, span[0]) + 1, args, 0);
                    }
                case "STYLEREF":
                    return StyleRef(doc, story, pos, args.Count > 1 ? args[1] : string.Empty);
                case "SEQ":
                    return Seq(doc, f, args);
                case "REF":
                    {
                        string bm = args.Count > 1 ? args[1] : string.Empty;
                        Bookmark b = doc.Main.Bookmarks.FirstOrDefault(x => string.Equals(x.BookmarkName, bm, StringComparison.OrdinalIgnoreCase));
                        // Only the bookmark's text is returned and every switch after the name is
                        // ignored. In Word, \p gives "above" or "below", \n gives the paragraph
                        // number and \* formats the result.
                        return b == null ? "错误!未定义书签。" : b.Range.Text.TrimEnd('\r');
                    }
                case "DATE":
                    // The \@ picture goes straight to .NET's DateTime formatting, so Word picture
                    // items such as AM/PM are not read as Word reads them. DateTime.Today carries
                    // no time, so hours and minutes show as zero. Without \@, the stub writes
                    // yyyy-MM-dd rather than Word's regional default.
                    return DateTime.Today.ToString(Switch(args, "\\@") ?? "yyyy-MM-dd");
                case "TOC":
                    return Toc(doc, f, args);
                default:
                    return null;
            }
        }

        private static string StyleRef(Document doc, Story story, int pos, string styleName)
        {
            Style style = doc.StyleList.Find(styleName);
            if (style == null) return "错误!文档中没有指定样式的文字。";
            Story main = doc.Main;
            int from = story == main ? pos : doc.SectionSpans()[doc.SectionIndexAt(story, pos) - 1][0];
            var ends = main.ParagraphEnds;
            Func<int, string> textOf = n =>
            {
                int s = n == 1 ? 0 : ends[n - 2] + 1;
                return main.Text(s, ends[n - 1]).Trim();
            };
            int here = main.ParagraphIndexAt(Math.Min(from, main.Length - 1));
            for (int n = here; n >= 1; n--)
                if (doc.ParagraphStyle(main.Chars[ends[n - 1]]) == style) return textOf(n);
            for (int n = here + 1; n <= ends.Count; n++)
                if (doc.ParagraphStyle(main.Chars[ends[n - 1]]) == style) return textOf(n);
            return "错误!文档中没有指定样式的文字。";
        }

        private static string Seq(Document doc, Field f, List<string> args)
        {
            string id = args.Count > 1 ? args[1] : string.Empty;
            if (args.Any(a => a.Equals("\\h", StringComparison.OrdinalIgnoreCase))) return string.Empty;
            int value = 0;
            string level = Switch(args, "\\s");
            var ends = doc.Main.ParagraphEnds;
            int headingScan = 0;
            foreach (Field other in doc.Main.Fields.OrderBy(x => x.AnchorStart))
            {
                // Headings of the \s level between two SEQ fields start the count again.
                if (level != null)
                {
                    int lv = int.Parse(level);
                    for (; headingScan < ends.Count && ends[headingScan] < other.AnchorStart; headingScan++)
                    {
                        Ch t = doc.Main.Chars[ends[headingScan]];
                        if (Com.I(doc.ParaValue(t, "OutlineLevel")) == lv) value = 0;
                    }
                }
                var oargs = Args(other.CodeText);
                if (oargs.Count < 2 || !oargs[0].Equals("SEQ", StringComparison.OrdinalIgnoreCase) || oargs[1] != id) continue;
                string reset = Switch(oargs, "\\r");
                if (reset != null) value = int.Parse(reset);
                else if (!oargs.Any(a => a.Equals("\\c", StringComparison.OrdinalIgnoreCase))) value++;
                if (other == f) return Formatted(value, args, 0);
            }
            return Formatted(Math.Max(1, value), args, 0);
        }

        private static string Toc(Document doc, Field f, List<string> args)
        {
            int low = 1, high = 3;
            string o = Switch(args, "\\o");
            if (o != null)
            {
                var m = Regex.Match(o, @"(\d)\s*-\s*(\d)");
                if (m.Success) { low = int.Parse(m.Groups[1].Value); high = int.Parse(m.Groups[2].Value); }
            }
            var styleLevels = new Dictionary<string, int>(StringComparer.Ordinal);
            string t = Switch(args, "\\t");
            if (t != null)
            {
                var parts = t.Split(',');
                for (int i = 0; i + 1 < parts.Length; i += 2) styleLevels[parts[i].Trim()] = int.Parse(parts[i + 1].Trim());
            }
            Story main = doc.Main;
            var lines = new List<KeyValuePair<int, string>>();
            var ends = main.ParagraphEnds;
            for (int n = 1; n <= ends.Count; n++)
            {
                int s = n == 1 ? 0 : ends[n - 2] + 1;
                if (s >= f.AnchorStart && s < f.AnchorEnd) continue;   // not the TOC's own lines
                Ch mark = main.Chars[ends[n - 1]];
                Style st = doc.ParagraphStyle(mark);
                int level;
                if (!styleLevels.TryGetValue(st.LocalName, out level))
                {
                    level = Com.I(doc.ParaValue(mark, "OutlineLevel"));
                    if (level < low || level > high) continue;
                }
                string text = main.Text(s, ends[n - 1]).Replace("\f", string.Empty).Trim();
                if (text.Length == 0) continue;
                string number = doc.ListString(main, mark);
                if (number.Length > 0) text = number + "　" + text;
                int section = doc.SectionIndexAt(main, s);
                // Each entry always gets a tab and a page number. Word's \n switch, which leaves
                // page numbers out, and its \p separator switch are not read here.
                lines.Add(new KeyValuePair<int, string>(level, text + "\t" + Document.FormatNumber(doc.DisplayedPageAt(main, s), doc.SectSettings(section).PageNumberStyle)));
            }
            if (lines.Count == 0) return "未找到目录项。";
            f.PendingTocLevels = lines.Select(l => l.Key).ToList();
            return string.Join("\r", lines.Select(l => l.Value).ToArray());
        }

        /// <summary>After a TOC result is written, each line takes the TOC style of its level.</summary>
        public static void StyleTocLines(Field f)
        {
            if (f.PendingTocLevels == null) return;
            Story story = f.Story;
            int n = story.ParagraphIndexAt(f.AnchorStart);
            foreach (int level in f.PendingTocLevels)
            {
                if (n > story.ParagraphCount) break;
                Ch mark = story.Chars[story.ParagraphEnds[n - 1]];
                mark.Para["Style"] = "目录 " + Math.Max(1, Math.Min(9, level));
                n++;
            }
            f.PendingTocLevels = null;
        }
    }
}
