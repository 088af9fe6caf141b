/*
 * Logs an outline of a Word document under the given title: one line per paragraph with its index,
 * style, list number and a short text preview.
 */
using System;
using GBTHelper.Core;

namespace GBTHelper.Diagnostics
{
    internal static partial class AnnexRenumberLab
    {
        private static void DumpOutline(dynamic doc, string title)
        {
            Log(title + "：共 " + ((int)doc.Paragraphs.Count).ToString() + " 段");
            try
            {
                // Word paragraphs are indexed from 1, so the loop runs from 1 to the count read
                // once at the start.
                for (int count = (int)doc.Paragraphs.Count, i = 1; i <= count; i++)
                {
                    string style = WordBridge.GetParagraphStyle(doc, i) ?? string.Empty;
                    style = style.Replace("GBalritro_", string.Empty);
                    string text = WordBridge.CleanParagraphText(WordBridge.GetParagraphText(doc, i)).Trim();
                    // A 20-character text keeps its first 12 characters plus an ellipsis.
                    if (text.Length > 12) text = text.Substring(0, 12) + "…";
                    string list = Convert.ToString(doc.Paragraphs[i].Range.ListFormat.ListString);
                    Log("  " + i + " [" + style + "] " + list.Trim() + " " + text);
                }
            }
            catch (Exception ex) { Log("列结构失败：" + ex.Message); }
        }
    }
}
