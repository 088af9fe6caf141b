/*
 * Applies the GBalritro_标准正文 style to body paragraphs of a Word document reached through
 * late-bound COM. It walks the paragraphs and restyles only those that meet four conditions: their
 * localized style is 正文 or Normal, they hold visible text, they lie outside tables and they are
 * beyond section 1. Errors are logged through Diag.Log and never thrown, so the caller's
 * generation continues.
 */
using System;

namespace GBTHelper.Core
{
    internal static partial class SkeletonBuilder
    {
        private static void NormalizeBodyParagraphs(dynamic doc)
        {
            if (doc == null) return;
            int normalized = 0;
            try
            {
                int total = (int)doc.Paragraphs.Count;
                // Word's Paragraphs collection is 1-based, and total is read once, since restyling
                // adds or removes no paragraphs.
                for (int i = 1; i <= total; i++)
                {
                    dynamic paragraph;
                    string styleName;
                    try
                    {
                        paragraph = doc.Paragraphs[i];
                        styleName = (string)Convert.ToString(paragraph.Style.NameLocal);
                    }
                    catch
                    {
                        // A paragraph whose style cannot be read is skipped instead of ending the
                        // loop.
                        continue;
                    }

                    if (!string.Equals(styleName, "正文", StringComparison.Ordinal) &&
                        !string.Equals(styleName, "Normal", StringComparison.Ordinal))
                    {
                        continue;
                    }

                    // Paragraph marks, cell marks and page breaks are stripped, so a paragraph
                    // holding only "\r" gives "" and is skipped.
                    var snippet = ((string)Convert.ToString(paragraph.Range.Text) ?? string.Empty).Replace("\r", string.Empty)
                        .Replace("\a", string.Empty).Replace("\f", string.Empty).Trim();
                    if (snippet.Length == 0)
                    {
                        continue;
                    }

                    try
                    {
                        // 12 = wdWithInTable, 2 = wdActiveEndSectionNumber
                        if (Convert.ToInt32(paragraph.Range.Information(12)) != 0)
                        {
                            continue;
                        }

                        // Paragraphs in section 1 keep their style.
                        if (Convert.ToInt32(paragraph.Range.Information(2)) == 1)
                        {
                            continue;
                        }
                    }
                    catch
                    {
                    }

                    // If the table or section check throws, the paragraph is still restyled.
                    try
                    {
                        paragraph.Style = "GBalritro_标准正文";
                        normalized++;
                    }
                    catch (Exception ex)
                    {
                        Diag.Log("SkeletonBuilder：第 " + i + " 段补套标准正文失败：" + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure outside a single paragraph, such as reading Paragraphs.Count, ends the
                // pass but is only logged.
                Diag.Log("SkeletonBuilder：正文补套样式失败（不影响生成）：" + ex.Message);
            }

            if (normalized > 0)
            {
                Diag.Log("SkeletonBuilder：正文区补套「标准正文」" + normalized + " 段");
            }
        }
    }
}
