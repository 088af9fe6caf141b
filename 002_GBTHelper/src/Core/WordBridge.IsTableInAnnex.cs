/*
 * Decides whether a Word table lies in an annex by scanning, through late-bound Word automation,
 * every paragraph before the table and checking whether an annex-styled heading came after the
 * last chapter-title heading.
 */
using System;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        private static bool IsTableInAnnex(dynamic doc, dynamic table)
        {
            int lastAnnexIdx = 0;
            int lastChapterTitleIdx = 0;
            try
            {
                // The range runs from the document start to the table start, and paragraph indices
                // are 1-based.
                int paraCount = (int)doc.Range(0, table.Range.Start).Paragraphs.Count;
                for (int i = 1; i <= paraCount; i++)
                {
                    string styleName = (string)GetParagraphStyleName(doc, i);
                    if (string.IsNullOrEmpty(styleName)) continue;
                    
                    // Table, figure, formula and footnote styles are excluded so that
                    // annex-prefixed caption styles never count as headings.
                    bool isTableOrCaption = (styleName.IndexOf("表", StringComparison.Ordinal) >= 0 || 
                                             styleName.IndexOf("图", StringComparison.Ordinal) >= 0 || 
                                             styleName.IndexOf("公式", StringComparison.Ordinal) >= 0 || 
                                             styleName.IndexOf("脚注", StringComparison.Ordinal) >= 0);
                                             
                    if (styleName.StartsWith("GBalritro_附录", StringComparison.Ordinal) && !isTableOrCaption)
                        lastAnnexIdx = i;
                    else if (((styleName == "GBalritro_章标题") || (styleName.IndexOf("章标题", StringComparison.Ordinal) >= 0)) && !isTableOrCaption)
                        lastChapterTitleIdx = i;
                }
            }
            catch { return false; }
            // Annex at paragraph 40 and chapter title at 12 gives true; neither found (0 > 0) or
            // any exception gives false.
            return lastAnnexIdx > lastChapterTitleIdx;
        }
    }
}
