/*
 * Scans a Word document's paragraphs, picks out table and figure captions by exact style name, and
 * logs one summary line for each kind. Each caption is written as its list number, or a
 * placeholder, joined to its cleaned text.
 */
using System;
using System.Text;
using GBTHelper.Core;

namespace GBTHelper.Diagnostics
{
    internal static partial class RealDocLab
    {
        private static void DumpCaptions(dynamic doc, string title)
        {
            StringBuilder tables = new StringBuilder();
            StringBuilder figures = new StringBuilder();
            int n = (int)doc.Paragraphs.Count;
            // Word paragraph indexes are 1-based, so the loop runs from 1 to Count inclusive.
            for (int i = 1; i <= n; i++)
            {
                string s;
                // A paragraph whose style cannot be read is skipped rather than ending the scan.
                try { s = (string)WordBridge.GetParagraphStyle(doc, i) ?? string.Empty; } catch { continue; }
                bool isTable = s == "GBalritro_正文表标题" || s == "GBalritro_附录表标题" || s == "GBalritro_表格续";
                bool isFigure = s == "GBalritro_正文图标题" || s == "GBalritro_附录图标题";
                if (isTable || isFigure)
                {
                    // ListString is the numbering Word renders for the paragraph, and is empty
                    // when it has none.
                    string label = Convert.ToString(doc.Paragraphs[i].Range.ListFormat.ListString) ?? string.Empty;
                    string clean = (string)WordBridge.CleanParagraphText(WordBridge.GetParagraphText(doc, i)).Trim();
                    string item = (label.Trim().Length == 0 ? "(无编号)" : label.Trim()) + "｜" + clean;
                    // The separator is added only before the second and later items.
                    if (isTable) tables.Append(tables.Length == 0 ? string.Empty : "；").Append(item);
                    else figures.Append(figures.Length == 0 ? string.Empty : "；").Append(item);
                }
            }
            Log(title + " 表题：" + (tables.Length == 0 ? "(无)" : tables.ToString()));
            Log(title + " 图题：" + (figures.Length == 0 ? "(无)" : figures.ToString()));
        }
    }
}
