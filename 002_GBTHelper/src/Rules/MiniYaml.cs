/*
 * Parses a small YAML subset into nested Dictionary<string, object> and List<object> trees whose
 * leaves are strings or null. Numbers and booleans stay strings, and block scalars are not
 * recognised. Text is first reduced to trimmed lines that keep their leading-space indent, with
 * comments and blank lines removed. ParseBlock then picks list or map from the first line of a
 * block and recurses into deeper-indented lines. All the block parsers advance one shared ref
 * index. Scalars and the inline [..] and {..} forms go through ParseScalarOrInline, which also
 * strips one pair of outer quotes.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace GBTHelper.Rules
{
    /// <summary>
    /// MiniYaml ― 纯 .NET 小 yaml 解析器（规则层内部版）
    ///
    /// 公开只暴露 Parse：返回 Dictionary/List，只含标量与映射/数组。
    /// </summary>
    internal static class MiniYaml
    {
        /// <summary>把 yaml 解析成通用值树；顶层不是映射时返回空表。</summary>
        public static Dictionary<string, object> Parse(string text)
        {
            // ToLines drops blank and comment-only lines, so lines[0] is the first line with
            // content and its indent defines the top level.
            var lines = ToLines(text);
            int idx = 0;
            // Empty or whitespace-only input ends here with an empty map.
            if (lines.Count == 0) return new Dictionary<string, object>();
            // Only the first block at that indent is read. Parsing stops at the first line whose
            // indent does not fit the level being read, and any later lines are not looked at.
            var node = ParseBlock(lines, ref idx, lines[0].Indent);
            // A top-level list, meaning the first line starts with a dash, parses to a List and is
            // replaced here by an empty map.
            return node as Dictionary<string, object> ?? new Dictionary<string, object>();
        }

        /// <summary>
        /// Indent counts leading spaces only. Text is the content with the comment removed and both
        /// ends trimmed.
        /// </summary>
        private sealed class Line
        {
            public int Indent;
            public string Text;
        }

        private static List<Line> ToLines(string text)
        {
            var result = new List<Line>();
            // Normalises CRLF and lone CR to LF so every line ending splits the same way.
            string[] raw = text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
            foreach (string r in raw)
            {
                string s = StripComment(r);
                if (string.IsNullOrWhiteSpace(s)) continue;
                // Only spaces are counted. A tab stops the count, so a line starting with a tab
                // gets indent 0 even if spaces follow.
                int indent = 0;
                while (indent < s.Length && s[indent] == ' ') indent++;
                result.Add(new Line { Indent = indent, Text = s.Trim() });
            }
            return result;
        }

        /// <summary>
        /// A # starts a comment only outside quotes, and only at column 0 or right after a space or
        /// tab. So "a: b#c" keeps "#c", while "a: b # c" becomes "a: b ". Each quote toggles its
        /// own state only while outside the other kind; backslash escapes are not recognised.
        /// </summary>
        private static string StripComment(string raw)
        {
            bool inSingle = false, inDouble = false;
            for (int i = 0; i < raw.Length; i++)
            {
                char c = raw[i];
                if (c == '\'' && !inDouble) { inSingle = !inSingle; continue; }
                if (c == '"' && !inSingle) { inDouble = !inDouble; continue; }
                if (c == '#' && !inSingle && !inDouble)
                {
                    if (i == 0 || raw[i - 1] == ' ' || raw[i - 1] == '\t') return raw.Substring(0, i);
                }
            }
            return raw;
        }

        /// <summary>
        /// Only a bare dash or a "- " prefix counts. Text such as "-5" or "--x" stays plain, so a
        /// negative number is not taken for a list item.
        /// </summary>
        private static bool IsListItem(Line line)
        {
            return line.Text == "-" || line.Text.StartsWith("- ", StringComparison.Ordinal);
        }

        /// <summary>
        /// Decides the kind of block from its first line only. It returns null when the index is
        /// already past the last line.
        /// </summary>
        private static object ParseBlock(List<Line> lines, ref int index, int indent)
        {
            if (index >= lines.Count) return null;
            if (IsListItem(lines[index]))
                return ParseList(lines, ref index, indent);
            return ParseMap(lines, ref index, indent);
        }

        /// <summary>
        /// Consumes consecutive non-list lines at exactly this indent. The loop ends at a dedent,
        /// at a deeper line no key claimed, or at a list item. A later duplicate key overwrites the
        /// earlier value.
        /// </summary>
        private static Dictionary<string, object> ParseMap(List<Line> lines, ref int index, int indent)
        {
            var map = new Dictionary<string, object>(StringComparer.Ordinal);
            while (index < lines.Count && lines[index].Indent == indent && !IsListItem(lines[index]))
            {
                string text = lines[index].Text;
                int colon = FindColon(text);
                // A line without a key colon, or one whose colon is its first character, is
                // skipped rather than ending the map.
                if (colon <= 0) { index++; continue; }   // 容错：坏行跳过
                string key = text.Substring(0, colon).Trim();
                string rest = text.Substring(colon + 1).Trim();
                index++;
                // An empty value opens a child block only when the next line is deeper, and the
                // child uses that line's own indent. Otherwise the key maps to null, so "a:"
                // followed by "b: 1" at the same indent gives a = null and b = "1".
                if (rest.Length == 0)
                {
                    // 嵌套块
                    if (index < lines.Count && lines[index].Indent > indent)
                        map[key] = ParseBlock(lines, ref index, lines[index].Indent);
                    else
                        map[key] = null;
                }
                else
                {
                    map[key] = ParseScalarOrInline(rest);
                }
            }
            return map;
        }

        /// <summary>
        /// Each dash line at this indent becomes one item. Three shapes are handled: a bare dash
        /// with a deeper child block, "- key: value" starting a map, and "- scalar".
        /// </summary>
        private static List<object> ParseList(List<Line> lines, ref int index, int indent)
        {
            var list = new List<object>();
            while (index < lines.Count && lines[index].Indent == indent && IsListItem(lines[index]))
            {
                // Drops the leading dash and trims. A bare "-" leaves an empty rest.
                string rest = lines[index].Text.Length > 1 ? lines[index].Text.Substring(1).Trim() : string.Empty;
                index++;
                if (rest.Length == 0)
                {
                    if (index < lines.Count && lines[index].Indent > indent)
                        list.Add(ParseBlock(lines, ref index, lines[index].Indent));
                    else
                        list.Add(null);
                    continue;
                }
                int colon = FindColon(rest);
                // A dash line carrying a key colon starts a map item. Its first key comes from the
                // dash line itself, and an empty value may open a deeper block.
                if (colon > 0)
                {
                    var node = new Dictionary<string, object>(StringComparer.Ordinal);
                    string key = rest.Substring(0, colon).Trim();
                    string val = rest.Substring(colon + 1).Trim();
                    if (val.Length == 0)
                    {
                        if (index < lines.Count && lines[index].Indent > indent)
                            node[key] = ParseBlock(lines, ref index, lines[index].Indent);
                        else node[key] = null;
                    }
                    else
                    {
                        node[key] = ParseScalarOrInline(val);
                    }
                    // Following deeper non-list lines add keys to the same map, so "- id: a" then
                    // "  check: x" gives {id: a, check: x}. These lines need not share one indent.
                    // The loop stops at a line without a key colon, and that line then also ends
                    // the list.
                    while (index < lines.Count && lines[index].Indent > indent && !IsListItem(lines[index]))
                    {
                        int nested = lines[index].Indent;
                        string t = lines[index].Text;
                        int c2 = FindColon(t);
                        if (c2 <= 0) break;
                        string k2 = t.Substring(0, c2).Trim();
                        string v2 = t.Substring(c2 + 1).Trim();
                        index++;
                        if (v2.Length == 0)
                        {
                            // A child block for a continuation key is detected relative to that
                            // key's own indent, not the list's.
                            if (index < lines.Count && lines[index].Indent > nested)
                                node[k2] = ParseBlock(lines, ref index, lines[index].Indent);
                            else node[k2] = null;
                        }
                        else
                        {
                            node[k2] = ParseScalarOrInline(v2);
                        }
                    }
                    list.Add(node);
                }
                else
                {
                    list.Add(ParseScalarOrInline(rest));
                }
            }
            return list;
        }

        private static int FindColon(string line)
        {
            bool inSingle = false, inDouble = false;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (c == '\'' && !inDouble) { inSingle = !inSingle; continue; }
                if (c == '"' && !inSingle) { inDouble = !inDouble; continue; }
                if (c == ':' && !inSingle && !inDouble)
                {
                    if (i + 1 >= line.Length || line[i + 1] == ' ')
                        return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// A value wrapped in brackets becomes an inline list and one wrapped in braces an inline
        /// map. Anything else is a string with one outer quote pair removed.
        /// </summary>
        private static object ParseScalarOrInline(string value)
        {
            string v = value.Trim();
            if (v.StartsWith("[", StringComparison.Ordinal) && v.EndsWith("]", StringComparison.Ordinal))
                return SplitInline(v.Substring(1, v.Length - 2));
            if (v.StartsWith("{", StringComparison.Ordinal) && v.EndsWith("}", StringComparison.Ordinal))
            {
                var map = new Dictionary<string, object>(StringComparer.Ordinal);
                List<object> pairs = SplitInline(v.Substring(1, v.Length - 2));
                foreach (object p in pairs)
                {
                    string pair = Convert.ToString(p);
                    // Each piece splits at its first colon, without looking at quotes. Pieces with
                    // no colon, or with one first, are dropped, and keys are trimmed but not
                    // unquoted.
                    int c = pair.IndexOf(':');
                    if (c > 0) map[pair.Substring(0, c).Trim()] = Unquote(pair.Substring(c + 1).Trim());
                }
                return map;
            }
            return Unquote(v);
        }

        /// <summary>
        /// Splits on commas outside quotes, keeping the quotes in each piece until Unquote runs.
        /// Brackets are not tracked. For example, "a, 'b,c'" gives the items a and b,c. A blank
        /// body gives an empty list, while a trailing comma adds an empty-string item.
        /// </summary>
        private static List<object> SplitInline(string body)
        {
            var result = new List<object>();
            if (body.Trim().Length == 0) return result;
            var cur = new StringBuilder();
            bool inSingle = false, inDouble = false;
            foreach (char c in body)
            {
                if (c == '\'' && !inDouble) { inSingle = !inSingle; cur.Append(c); continue; }
                if (c == '"' && !inSingle) { inDouble = !inDouble; cur.Append(c); continue; }
                if (c == ',' && !inSingle && !inDouble)
                {
                    result.Add(Unquote(cur.ToString().Trim()));
                    cur.Clear();
                    continue;
                }
                cur.Append(c);
            }
            result.Add(Unquote(cur.ToString().Trim()));
            return result;
        }

        /// <summary>
        /// Removes exactly one matching pair of outer quotes. Escapes are kept as written, and
        /// mismatched ends such as 'a" are left untouched.
        /// </summary>
        private static string Unquote(string value)
        {
            if (value.Length >= 2)
            {
                char a = value[0], b = value[value.Length - 1];
                if ((a == '"' && b == '"') || (a == '\'' && b == '\''))
                    return value.Substring(1, value.Length - 2);
            }
            return value;
        }
    }
}
