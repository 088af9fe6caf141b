/*
 * Removes a single space just before or after a normative or informative annex marker in annex
 * entries of every Word table of contents, and returns how many entries were handled. For each
 * table of contents it reads the range bounds, then scans all document paragraphs from last to
 * first. It keeps only paragraphs wholly inside that range whose text matches AnnexTocEntryRegex,
 * and applies eight literal replacements through ReplaceInParagraph.
 */
using System;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        /// <summary>
        /// Returns 0 for a null document or one without tables of contents. If an unexpected error
        /// occurs, it returns the count reached before the error.
        /// </summary>
        public static int CompactAnnexTocEntries(dynamic doc)
        {
            int repaired = 0;
            try
            {
                if (doc == null) return 0;
                dynamic tables = doc.TablesOfContents;
                int tocCount = (int)tables.Count;
                if (tocCount <= 0) return 0;

                // Word collections are 1-based, so indices run from 1 to Count inclusive.
                for (int i = 1; i <= tocCount; i++)
                {
                    dynamic toc;
                    int tocStart;
                    int tocEnd;
                    try
                    {
                        toc = tables[i];
                        dynamic r = toc.Range;
                        tocStart = (int)r.Start;
                        tocEnd = (int)r.End;
                    }
                    catch (Exception ex)
                    {
                        Diag.Log("WordBridge：读取目次范围失败：" + ex.Message);
                        continue;
                    }

                    dynamic paragraphs = doc.Paragraphs;
                    // Scanning backwards means edits only shift text after the current paragraph,
                    // so paragraphs still to be visited keep their original positions.
                    for (int pi = (int)paragraphs.Count; pi >= 1; pi--)
                    {
                        try
                        {
                            dynamic para = doc.Paragraphs[pi];
                            int pStart = (int)para.Range.Start;
                            int pEnd = (int)para.Range.End;
                            // A paragraph must lie fully inside the contents range, otherwise it
                            // is skipped.
                            if (pStart < tocStart || pEnd > tocEnd) continue;

                            string txt = Convert.ToString(para.Range.Text) ?? string.Empty;
                            if (!AnnexTocEntryRegex.IsMatch(txt)) continue;

                            // These four calls cover full-width and ASCII parentheses with a space
                            // before the marker. The next four cover a space after the marker.
                            // Each call removes only a single space.
                            WordBridge.ReplaceInParagraph(doc, pi, " （规范性）", "（规范性）", true);
                            WordBridge.ReplaceInParagraph(doc, pi, " （资料性）", "（资料性）", true);
                            WordBridge.ReplaceInParagraph(doc, pi, " (规范性)", "(规范性)", true);
                            WordBridge.ReplaceInParagraph(doc, pi, " (资料性)", "(资料性)", true);
                            WordBridge.ReplaceInParagraph(doc, pi, "（规范性） ", "（规范性）", true);
                            WordBridge.ReplaceInParagraph(doc, pi, "（资料性） ", "（资料性）", true);
                            WordBridge.ReplaceInParagraph(doc, pi, "(规范性) ", "(规范性)", true);
                            WordBridge.ReplaceInParagraph(doc, pi, "(资料性) ", "(资料性)", true);
                            // Counts every matching entry, even when none of the replacements
                            // changed anything.
                            repaired++;
                        }
                        catch (Exception ex)
                        {
                            Diag.Log("WordBridge：目次附录条目整理失败（段 " + pi + "）：" + ex.Message);
                        }
                    }
                }
                if (repaired > 0) Diag.Log("WordBridge：目次附录条目已紧排 " + repaired + " 条");
            }
            catch (Exception ex)
            {
                Diag.Log("WordBridge：整理目次附录条目失败：" + ex.Message);
            }
            return repaired;
        }
    }
}
