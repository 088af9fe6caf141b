/*
 * Helpers for a Word package: deleting a temporary file without throwing, finding the style ID
 * whose display name is the fixed body-name style in word/styles.xml, and rewriting document XML
 * so front matter is numbered in upper Roman and the body in decimal from 1.
 * TryApplySkeletonPageNumbers finds the name paragraph and the sectPr elements around it, collects
 * replacements built by WithPgNumType, and applies them from the end of the string backwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        private static void TryDeleteFile(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged, so cleanup never throws to the caller.
                Diag.Log("WordBridge：清理临时文件失败（可忽略）：" + ex.Message);
            }
        }

        private static string ResolveBodyNameStyleId(System.IO.Compression.ZipArchive archive)
        {
            try
            {
                System.IO.Compression.ZipArchiveEntry stylesEntry = archive.GetEntry("word/styles.xml");
                if (stylesEntry == null)
                {
                    return null;
                }
                string stylesXml = ReadArchiveEntry(stylesEntry);
                // Captures the styleId of a w:style opening tag, then scans lazily without
                // crossing another "<w:style" start, so the matched w:name belongs to that same
                // style; Singleline lets the dot span line breaks.
                string pattern =
                    "<w:style\\b[^>]*\\bw:styleId=\"([^\"]+)\"[^>]*>" +
                    "(?:(?!<w:style\\b).)*?" +
                    "<w:name\\b[^>]*\\bw:val=\"" + Regex.Escape("GBalritro_正文标准名称") + "\"";
                // Yields null when styles.xml is absent, no style matches, or reading or matching
                // throws.
                Match m = Regex.Match(stylesXml, pattern, RegexOptions.Singleline);
                return m.Success ? m.Groups[1].Value : null;
            }
            catch (Exception ex)
            {
                Diag.Log("WordBridge：解析正文名样式 ID 失败：" + ex.Message);
                return null;
            }
        }

        private static bool TryApplySkeletonPageNumbers(
            string xml,
            string styleId,
            out string updated,
            out string error)
        {
            updated = xml;
            error = null;

            MatchCollection paragraphs = ParagraphBlockRegex.Matches(xml);
            int nameParaIndex = -1;
            int nameParaLength = 0;
            string nameSourceParaXml = null;

            // Walks backwards so the last paragraph containing w:val="styleId" (in any attribute)
            // wins; paragraphs whose stripped text is empty are skipped.
            for (int i = paragraphs.Count - 1; i >= 0; i--)
            {
                string paraXml = paragraphs[i].Value;
                if (paraXml.IndexOf("w:val=\"" + styleId + "\"", StringComparison.Ordinal) < 0)
                {
                    continue;
                }
                if (StripXmlText(paraXml).Length == 0)
                {
                    continue;
                }
                nameParaIndex = paragraphs[i].Index;
                nameParaLength = paragraphs[i].Length;
                nameSourceParaXml = paraXml;
                break;
            }

            if (nameParaIndex < 0)
            {
                error = "找不到「GBalritro_正文标准名称」正文名段落。";
                return false;
            }

            MatchCollection sectPrs = SectPrRegex.Matches(xml);
            int frontSectPrIndex = -1;
            int bodySectPrIndex = -1;
            // The sectPr list is in document order, so frontSectPrIndex ends as the last one
            // before the name paragraph and bodySectPrIndex as the first at or after it. Example:
            // sectPrs at offsets 100, 500 and 900 with the name paragraph at 600 give front = 1
            // and body = 2.
            for (int i = 0; i < sectPrs.Count; i++)
            {
                if (sectPrs[i].Index < nameParaIndex)
                {
                    frontSectPrIndex = i;
                }
                else
                {
                    bodySectPrIndex = i;
                    break;
                }
            }
            if (bodySectPrIndex < 0)
            {
                error = "找不到正文节的 sectPr。";
                return false;
            }

            // Uses > 0, so a single preceding sectPr at index 0 does not count as front matter and
            // the inserted section below is used instead.
            bool hasFrontMatter = frontSectPrIndex > 0;

            // The copy that replaces the name paragraph has its pageBreakBefore tags removed.
            string nameXml = PageBreakBeforeTagRegex.Replace(nameSourceParaXml, string.Empty);

            if (!hasFrontMatter)
            {
                // With no front matter, an empty paragraph holding a copy of the body sectPr set
                // to upperRoman from 1 is placed before the name paragraph, ending a new section
                // there.
                string frontSectPr = WithPgNumType(
                    sectPrs[bodySectPrIndex].Value,
                    "upperRoman",
                    1);
                string pagebreakPara = "<w:p><w:pPr>" + frontSectPr + "</w:pPr></w:p>";
                nameXml = pagebreakPara + nameXml;
            }

            var edits = new List<PageNumberEdit>();
            edits.Add(new PageNumberEdit
            {
                Start = nameParaIndex,
                Length = nameParaLength,
                Text = nameXml
            });
            edits.Add(new PageNumberEdit
            {
                Start = sectPrs[bodySectPrIndex].Index,
                Length = sectPrs[bodySectPrIndex].Length,
                Text = WithPgNumType(
                    sectPrs[bodySectPrIndex].Value,
                    "decimal",
                    1)
            });

            if (hasFrontMatter)
            {
                edits.Add(new PageNumberEdit
                {
                    Start = sectPrs[frontSectPrIndex].Index,
                    Length = sectPrs[frontSectPrIndex].Length,
                    Text = WithPgNumType(
                        sectPrs[frontSectPrIndex].Value,
                        "upperRoman",
                        1)
                });
            }

            // Sorting by descending Start lets each Remove and Insert change only text after the
            // offsets still to be edited, so the recorded offsets stay valid.
            edits.Sort(delegate(PageNumberEdit a, PageNumberEdit b)
            {
                return b.Start.CompareTo(a.Start);
            });

            var sb = new StringBuilder(xml);
            foreach (PageNumberEdit edit in edits)
            {
                sb.Remove(edit.Start, edit.Length);
                sb.Insert(edit.Start, edit.Text);
            }
            updated = sb.ToString();
            return true;
        }

        /// <summary>
        /// 在 sectPr 中写入页码格式（先删旧 pgNumType，再插在 pgMar 或 sectPr 开标签之后）。
        /// </summary>
        private static string WithPgNumType(string sectPrXml, string format, int start)
        {
            // Any existing pgNumType is dropped first so only one remains; if neither pgMar nor
            // the sectPr opening tag is found, the cleared XML is returned without the new tag.
            string cleared = PgNumTypeTagRegex.Replace(sectPrXml, string.Empty);
            string newTag = "<w:pgNumType w:fmt=\"" + format + "\" w:start=\"" + start + "\"/>";
            Match pgMar = PgMarTagRegex.Match(cleared);
            if (pgMar.Success)
            {
                return cleared.Insert(pgMar.Index + pgMar.Length, newTag);
            }
            Match openTag = SectPrOpenTagRegex.Match(cleared);
            if (openTag.Success)
            {
                return cleared.Insert(openTag.Index + openTag.Length, newTag);
            }
            return cleared;
        }
    }
}
