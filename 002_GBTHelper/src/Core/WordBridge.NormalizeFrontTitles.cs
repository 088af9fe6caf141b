/*
 * Finds Word paragraphs that serve as front-matter titles, strips their leading tab characters and
 * removes their list numbering, then returns how many it handled. Paragraphs are read by 1-based
 * index through GetParagraphStyle and GetParagraphText. Tabs are deleted through a separate range,
 * and then RemoveNumbers runs on the paragraph range. Failures go to Diag.Log instead of
 * propagating.
 */
using System;

using System.Windows.Forms;


namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
/// <summary>规范「前言、引言」标题段落：去掉段首的制表符，并静默移除编号格式。返回被规范化的段落数。</summary>
        public static int NormalizeFrontTitles(dynamic doc)
        {
            if (doc == null) return 0;
            int converted = 0;
            try
            {
                // The count is read once; deleting tabs removes characters, not paragraphs, so
                // later indices stay valid.
                int pc = doc.Paragraphs.Count;
                for (int i = 1; i <= pc; i++)
                {
                    string style = GetParagraphStyle(doc, i);
                    bool isFront = style.IndexOf("前言、引言标题", StringComparison.Ordinal) >= 0;
                    if (!isFront)
                    {
                        string t = GetParagraphText(doc, i).Replace("\r", string.Empty).Trim();
                        // Exact text "前言" or "引言" only qualifies outside TOC or 目次 styles, so
                        // table-of-contents entries with that text are skipped.
                        if (!(style.IndexOf("TOC", StringComparison.OrdinalIgnoreCase) >= 0 || style.IndexOf("目次", StringComparison.Ordinal) >= 0))
                        {
                            isFront = string.Equals(t, "前言", StringComparison.Ordinal) || string.Equals(t, "引言", StringComparison.Ordinal);
                        }
                    }
                    if (!isFront) continue;

                    dynamic range = doc.Paragraphs[i].Range;
                    string raw = Convert.ToString(range.Text) ?? string.Empty;

                    int leadTabs = 0;
                    while (leadTabs < raw.Length && raw[leadTabs] == '\t') leadTabs++;

                    if (leadTabs > 0)
                    {
                        // A fresh range is narrowed to the tab prefix (e.g. "\t\t前言\r" gives Start
                        // to Start+2), leaving `range` spanning the paragraph for RemoveNumbers.
                        dynamic prefix = doc.Paragraphs[i].Range;
                        prefix.SetRange(prefix.Start, prefix.Start + leadTabs);
                        prefix.Delete();
                    }

                    try
                    {
                        range.ListFormat.RemoveNumbers();
                    }
                    catch (Exception ex) { Diag.Log("静默忽略 [WordBridge.cs:7938 本来就没有编号（正常情况）——忽略]：" + ex.Message); }
                    // Counted even when there were no tabs or RemoveNumbers threw.
                    converted++;
                }
            }
            catch (System.Exception ex)
            {
                // An outer failure still returns the count reached so far.
                Diag.Log("WordBridge：规范化前言/引言标题失败：" + ex.Message);
            }
            if (converted > 0)
            {
                Diag.Log("WordBridge：已规范化前言/引言标题 " + converted + " 段（去前导制表符与编号）");
            }
            return converted;
        }
    }

}
