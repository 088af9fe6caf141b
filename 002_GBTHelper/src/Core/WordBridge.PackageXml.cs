/*
 * Gathers headers, footers and page setup for each section of a Word document by pulling the
 * package's XML parts as text and scanning them with regular expressions. ReadSectionFurniture
 * drives everything: it maps relationship ids to part targets, loads style blocks and the
 * mirror-margin setting, then walks each section's properties. For each section it records a
 * PageSetupInfo, and for each header or footer reference it builds a FurnitureInfo whose
 * formatting comes from the part and its style chain. A fallback pass then may mark section 1 as a
 * cover. Two small helpers also read field codes from live Word field objects.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        // Read section furniture (headers/footers/page setup) straight from the .docx package.
        public static SectionFurniture ReadSectionFurniture(dynamic doc)
        {
            // The result starts empty, so an unreadable package or one without document.xml yields
            // an empty SectionFurniture with Read left false.
            var result = new SectionFurniture();
            try
            {
                string body = ReadPackage(doc);
                if (string.IsNullOrEmpty(body))
                    return result;
                var parts = PackageParts(body);
                var docXml = GetPart(parts, "word/document.xml");
                if (string.IsNullOrEmpty(docXml))
                    return result;
                // Read is set before any section is parsed, so a later exception still returns
                // Read true with whatever sections were collected.
                result.Read = true;

                var rels = new Dictionary<string, string>(StringComparer.Ordinal);
                var relsXml = GetPart(parts, "word/_rels/document.xml.rels");
                if (!string.IsNullOrEmpty(relsXml))
                {
                    // This pattern only picks up Relationship elements whose Id attribute comes
                    // before Target. Duplicate ids keep the last target.
                    foreach (Match m in Regex.Matches(relsXml, @"<Relationship\b[^>]*\bId=""([^""]+)""[^>]*\bTarget=""([^""]+)"""))
                        rels[m.Groups[1].Value] = m.Groups[2].Value;
                }

                var styleBlocks = ReadStyleBlocks(GetPart(parts, "word/styles.xml"));
                var settingsXml = GetPart(parts, "word/settings.xml");
                // Mirror margins is a document-wide setting, so the same flag is copied into every
                // section's PageSetupInfo.
                bool mirrorMargins = !string.IsNullOrEmpty(settingsXml) && Regex.IsMatch(settingsXml, @"<w:mirrorMargins\b");

                int sectIndex = 0;
                foreach (Match sectMatch in SectPrRegex.Matches(docXml))
                {
                    // Sections are numbered from 1 in the order they appear in document.xml;
                    // PromoteCoverFirstSection relies on index 1 being the first.
                    sectIndex++;
                    bool isCover = CoverPgMarMarker.IsMatch(sectMatch.Value);
                    result.PageSetups.Add(ParsePageSetup(sectMatch.Value, sectIndex, isCover, mirrorMargins));
                    foreach (Match refMatch in Regex.Matches(sectMatch.Value, @"<w:(headerReference|footerReference)\b[^>]*\br:id=""([^""]+)"""))
                    {
                        bool isHeader = string.Equals(refMatch.Groups[1].Value, "headerReference", StringComparison.Ordinal);
                        string rid = refMatch.Groups[2].Value;
                        string target;
                        if (!rels.TryGetValue(rid, out target) || string.IsNullOrEmpty(target))
                            continue;
                        // Absolute targets drop the leading slash, and relative ones are resolved
                        // under word/. For example, "/word/header1.xml" and "header1.xml" both
                        // become "word/header1.xml".
                        string partName = target.StartsWith("/") ? target.TrimStart('/') : "word/" + target.TrimStart('/');
                        string partXml = GetPart(parts, partName);
                        // A reference whose part is missing is skipped, so it adds no
                        // FurnitureInfo.
                        if (partXml == null)
                            continue;
                        var info = new FurnitureInfo
                        {
                            SectionIndex = sectIndex,
                            Cover = isCover,
                            IsHeader = isHeader,
                            PartName = partName,
                            Text = StripXmlText(partXml).Trim()
                        };
                        // w:type is the standard default/first/even kind; when absent, Type keeps
                        // its initial value.
                        var typeMatch = Regex.Match(refMatch.Value, @"w:type=""([^""]+)""");
                        if (typeMatch.Success)
                            info.Type = typeMatch.Groups[1].Value;
                        DescribeFurniture(partXml, styleBlocks, info);
                        result.Infos.Add(info);
                        // Only non-empty texts go into the four lists, and a text repeated across
                        // sections is stored once, compared with exact case.
                        if (!string.IsNullOrEmpty(info.Text))
                        {
                            var bucket = isCover ? (isHeader ? result.CoverHeaders : result.CoverFooters)
                                                 : (isHeader ? result.BodyHeaders : result.BodyFooters);
                            if (!bucket.Contains(info.Text))
                                bucket.Add(info.Text);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Diag.Log("WordBridge：读取页眉页脚文字失败：" + ex.Message);
            }
            // This runs outside the try, so it also applies to results cut short by an exception.
            PromoteCoverFirstSection(result);
            return result;
        }
        // 第 1 节左右边距都为 0、且页眉页脚既无文字也无页码时，按封面处理（备选判定）。
        private static void PromoteCoverFirstSection(SectionFurniture furn)
        {
            if (furn == null || furn.PageSetups.Count == 0) return;
            PageSetupInfo first = null;
            foreach (var p in furn.PageSetups)
            {
                if (p.SectionIndex == 1) { first = p; break; }
            }
            if (first == null || first.Cover) return;
            // Margins up to 0.6 mm either way count as zero; for example left 0 and right 0.5
            // still qualify, while right 0.7 does not.
            if (Math.Abs(first.Left) > 0.6f || Math.Abs(first.Right) > 0.6f) return;
            foreach (var info in furn.Infos)
            {
                // Any text or PAGE field in a section-1 header or footer keeps the section as body
                // content.
                if (info.SectionIndex == 1 && (!string.IsNullOrEmpty(info.Text) || info.HasPageField))
                    return;
            }
            first.Cover = true;
            foreach (var info in furn.Infos)
                if (info.SectionIndex == 1) info.Cover = true;
            Diag.Log("WordBridge：第 1 节左右边距为 0、且页眉页脚都没有内容，按封面处理（备选判定）");
        }

        private static Dictionary<string, string> ReadStyleBlocks(string stylesXml)
        {
            var byId = new Dictionary<string, string>(StringComparer.Ordinal);
            if (string.IsNullOrEmpty(stylesXml))
                return byId;
            // Blocks are keyed by the first capture of StyleBlockRegex; a repeated key keeps the
            // last block.
            foreach (Match m in StyleBlockRegex.Matches(stylesXml))
                byId[m.Groups[1].Value] = m.Value;
            return byId;
        }
        internal static string FieldCodeText(dynamic field)
        {
            if (field == null)
                return string.Empty;
            try
            {
                // Any failure reading the COM field's code, such as a deleted field, is logged and
                // treated as an empty code.
                return Convert.ToString(field.Code.Text) ?? string.Empty;
            }
            catch (Exception ex)
            {
                Diag.Log("WordBridge：读取域代码失败：" + ex.Message);
                return string.Empty;
            }
        }
        internal static bool FieldCodeStartsWith(dynamic field, string keyword)
        {
            // Leading spaces are ignored and case does not matter, so a code of " page \* Arabic"
            // starts with "PAGE".
            return FieldCodeText(field).TrimStart().StartsWith(keyword, StringComparison.OrdinalIgnoreCase);
        }
        internal static string ConcatInstrText(string partXml)
        {
            if (string.IsNullOrEmpty(partXml))
                return string.Empty;
            var sb = new StringBuilder();
            // Word may split one field code over several instrText runs; joining them rebuilds it,
            // so "PA" and "GE" become "PAGE".
            foreach (Match m in Regex.Matches(partXml, @"<w:instrText\b[^>]*>(.*?)</w:instrText>", RegexOptions.Singleline | RegexOptions.IgnoreCase))
            {
                sb.Append(m.Groups[1].Value);
            }
            return sb.ToString();
        }
        private static void DescribeFurniture(string partXml, Dictionary<string, string> styleBlocks, FurnitureInfo info)
        {
            // Only the first paragraph style in the part is used to describe the whole header or
            // footer.
            var styleMatch = Regex.Match(partXml, @"<w:pStyle\b[^>]*\bw:val=""([^""]+)""");
            string styleId = styleMatch.Success ? styleMatch.Groups[1].Value : string.Empty;
            info.StyleId = styleId;
            string resolved = ResolveStyleChain(styleId, styleBlocks);
            info.HasBottomBorder = HasBottomBorder(partXml) || HasBottomBorder(resolved);
            string instr = ConcatInstrText(partXml);
            // The word-boundary test catches " PAGE \* MERGEFORMAT " in complex fields or
            // fldSimple, but not NUMPAGES or SECTIONPAGES.
            info.HasPageField = Regex.IsMatch(instr, @"\bPAGE\b", RegexOptions.IgnoreCase)
                              || Regex.IsMatch(partXml, @"<w:fldSimple\b[^>]*\bw:instr=""[^""]*\bPAGE\b", RegexOptions.IgnoreCase);
            // Formatting written directly in the part wins; the style chain is only the fallback,
            // and an empty name or size of 0 means nothing was found.
            info.FontName = FindFontName(partXml);
            if (string.IsNullOrEmpty(info.FontName))
                info.FontName = FindFontName(resolved);
            info.FontSize = FindFontSize(partXml);
            if (info.FontSize <= 0)
                info.FontSize = FindFontSize(resolved);
            info.Bold = HasBoldTag(partXml) || HasBoldTag(resolved);
        }

        private static bool HasBoldTag(string xml)
        {
            if (string.IsNullOrEmpty(xml))
                return false;
            // Matches both <w:b> and <w:bCs>; \b keeps tags such as <w:bdr> out. An explicit off
            // value like w:val="0" does not count as bold.
            foreach (Match m in Regex.Matches(xml, @"<w:b(?:Cs)?\b[^>]*/?>"))
            {
                if (!Regex.IsMatch(m.Value, @"w:val=""(?:0|false|off)""", RegexOptions.IgnoreCase))
                    return true;
            }
            return false;
        }

        private static string ResolveStyleChain(string styleId, Dictionary<string, string> styleBlocks)
        {
            if (string.IsNullOrEmpty(styleId) || styleBlocks == null)
                return string.Empty;
            var sb = new StringBuilder();
            var seen = new HashSet<string>(StringComparer.Ordinal);
            string current = styleId;
            // The seen set stops a cyclic basedOn chain, and an id missing from styles.xml ends
            // the walk.
            while (!string.IsNullOrEmpty(current) && seen.Add(current))
            {
                string block;
                if (!styleBlocks.TryGetValue(current, out block))
                    break;
                // Blocks are appended from the named style up to its base styles, so first-match
                // lookups such as FindFontName prefer the nearest style.
                sb.Append(block);
                var basedOn = Regex.Match(block, @"<w:basedOn\b[^>]*\bw:val=""([^""]+)""");
                current = basedOn.Success ? basedOn.Groups[1].Value : string.Empty;
            }
            return sb.ToString();
        }

        private static bool HasBottomBorder(string xml)
        {
            if (string.IsNullOrEmpty(xml))
                return false;
            // A bottom border in any paragraph border block counts, whether in the part or
            // anywhere along the style chain.
            foreach (Match pBdr in Regex.Matches(xml, @"<w:pBdr\b.*?</w:pBdr>", RegexOptions.Singleline))
            {
                var b = Regex.Match(pBdr.Value, @"<w:bottom\b[^>]*>");
                if (b.Success && !Regex.IsMatch(b.Value, @"w:val=""(?:none|nil)""", RegexOptions.IgnoreCase))
                    return true;
            }
            return false;
        }

        private static string FindFontName(string xml)
        {
            if (string.IsNullOrEmpty(xml))
                return string.Empty;
            // The East Asian font is preferred because header text is looked up for CJK first; the
            // ASCII font is used only when no eastAsia attribute appears.
            var m = Regex.Match(xml, @"<w:rFonts\b[^>]*\bw:eastAsia=""([^""]+)""");
            if (!m.Success)
                m = Regex.Match(xml, @"<w:rFonts\b[^>]*\bw:ascii=""([^""]+)""");
            return m.Success ? m.Groups[1].Value : string.Empty;
        }

        private static float FindFontSize(string xml)
        {
            if (string.IsNullOrEmpty(xml))
                return 0;
            var m = Regex.Match(xml, @"<w:sz\b[^>]*\bw:val=""(\d+)""");
            // w:sz is in half-points, so w:val="21" gives 10.5 pt.
            return m.Success ? int.Parse(m.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture) / 2f : 0;
        }

        private static PageSetupInfo ParsePageSetup(string sectXml, int sectionIndex, bool isCover, bool mirrorMargins)
        {
            var info = new PageSetupInfo { SectionIndex = sectionIndex, Cover = isCover, MirrorMargins = mirrorMargins };
            var pgSz = Regex.Match(sectXml, @"<w:pgSz\b[^>]*>");
            var pgMar = Regex.Match(sectXml, @"<w:pgMar\b[^>]*>");
            if (pgSz.Success)
            {
                info.PageWidth = TwipsToMm(ReadIntAttribute(pgSz.Value, "w:w"));
                info.PageHeight = TwipsToMm(ReadIntAttribute(pgSz.Value, "w:h"));
                // A square page has equal sides and is reported as portrait.
                info.Landscape = info.PageWidth > info.PageHeight;
            }
            if (pgMar.Success)
            {
                info.Top = TwipsToMm(ReadIntAttribute(pgMar.Value, "w:top"));
                info.Right = TwipsToMm(ReadIntAttribute(pgMar.Value, "w:right"));
                info.Bottom = TwipsToMm(ReadIntAttribute(pgMar.Value, "w:bottom"));
                info.Left = TwipsToMm(ReadIntAttribute(pgMar.Value, "w:left"));
                info.Header = TwipsToMm(ReadIntAttribute(pgMar.Value, "w:header"));
                info.Footer = TwipsToMm(ReadIntAttribute(pgMar.Value, "w:footer"));
                info.Gutter = TwipsToMm(ReadIntAttribute(pgMar.Value, "w:gutter"));
            }
            return info;
        }

        private static int ReadIntAttribute(string tag, string name)
        {
            // A missing attribute reads as 0. Negative values are kept, since page margins such as
            // w:top can be negative. The quote after = keeps "w:h" from matching "w:header".
            var m = Regex.Match(tag, @"\b" + Regex.Escape(name) + @"=""(-?\d+)""");
            return m.Success ? int.Parse(m.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture) : 0;
        }

        private static float TwipsToMm(int twips)
        {
            // There are 1440 twips to the inch and 25.4 mm to the inch, so an A4 width of 11906
            // twips gives about 210.0 mm.
            return twips * 25.4f / 1440f;
        }

        private static string NormalizePartName(string name)
        {
            return name.Replace('\\', '/').TrimStart('/');
        }

        private static string StripXmlText(string xml)
        {
            if (string.IsNullOrEmpty(xml))
                return string.Empty;
            // Each tag becomes a space, so text split across runs can come out with extra spaces,
            // for example "Ab" and "c" giving "Ab c". The final collapse squeezes whitespace to
            // single spaces.
            string noTags = Regex.Replace(xml, @"<[^>]+>", " ");
            string decoded = noTags.Replace("&amp;", "&").Replace("&lt;", "<").Replace("&gt;", ">")
                                   .Replace("&quot;", "\"").Replace("&apos;", "'");
            return Regex.Replace(decoded, @"\s+", " ").Trim();
        }
    }
}
