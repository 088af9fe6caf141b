/*
 * Walks the paragraphs in order, remembering the letter read from the latest annex-marker
 * paragraph, and maps each annex table or figure caption's list template name to that letter. It
 * then goes through every list template in the document and rewrites level 1 of each mapped one as
 * 表/图 + letter + ".%1" + ideographic space. Finally it calls RewriteContinuationCaptions. Errors
 * are logged through Diag.Log, and the method returns the number of templates actually changed.
 */
using System;
using System.Collections.Generic;

namespace GBTHelper.Core
{
    internal static partial class SkeletonBuilder
    {
        /// <summary>
        /// 按附录顺序，把附录表/图标题所用列表模板的一级编号格式改为「表X.%1」/「图X.%1」(X 为附录字母)，
        /// 随后改写续表标题。返回改动的列表模板数。
        /// </summary>
        internal static int RenumberAnnexTableNumbers(dynamic doc)
        {
            // A null document returns 0 without logging anything.
            if (doc == null) return 0;
            int fixedCount = 0;
            try
            {
                // 列表模板名 -> 附录字母
                var map = new Dictionary<string, string>();
                // Stays null until the first annex marker, so captions before any marker are
                // skipped.
                string curLetter = null;
                // Word collections are 1-based, so the loop runs from 1 to Count inclusive.
                int n = (int)doc.Paragraphs.Count;
                for (int i = 1; i <= n; i++)
                {
                    string style = (string)WordBridge.GetParagraphStyle(doc, i) ?? string.Empty;
                    if (string.Equals(style, "GBalritro_附录标识", StringComparison.Ordinal))
                    {
                        curLetter = (string)ReadAnnexLetter(doc, i);
                        continue;
                    }
                    if (!(string.Equals(style, "GBalritro_附录表标题", StringComparison.Ordinal) ||
                          string.Equals(style, "GBalritro_附录图标题", StringComparison.Ordinal)))
                        continue;
                    if (string.IsNullOrEmpty(curLetter)) continue;

                    string tplName;
                    try
                    { tplName = (string)Convert.ToString(doc.Paragraphs[i].Range.ListFormat.ListTemplate.Name) ?? string.Empty; }
                    catch (Exception ex)
                    { Diag.Log("SkeletonBuilder：读表题列表模板名失败：" + ex.Message); tplName = string.Empty; }
                    // The first annex wins: a template used by captions in both annex A and annex
                    // B stays mapped to A. Empty names are never mapped.
                    if (tplName.Length > 0 && !map.ContainsKey(tplName)) map[tplName] = curLetter;
                }
                // With no mapped templates, continuation captions are not rewritten either.
                if (map.Count == 0) return 0;

                int listCt = (int)doc.ListTemplates.Count;
                for (int t = 1; t <= listCt; t++)
                {
                    dynamic tpl = doc.ListTemplates[t];
                    string name;
                    try
                    { name = (string)Convert.ToString(tpl.Name) ?? string.Empty; }
                    catch
                    { continue; }
                    if (!map.ContainsKey(name)) continue;
                    string letter = map[name];
                    // 「图」 / 「表」 依列表模板名前缀
                    string pref = (name.StartsWith("GBFigure", StringComparison.Ordinal) ? "图" : "表") + letter + ".%1" + "\u3000";
                    try
                    {
                        // Writing only on a mismatch keeps fixedCount equal to real changes, so a
                        // second run returns 0.
                        if (!string.Equals(Convert.ToString(tpl.ListLevels[1].NumberFormat), pref, StringComparison.Ordinal))
                        {
                            tpl.ListLevels[1].NumberFormat = pref;
                            fixedCount++;
                            Diag.Log("SkeletonBuilder：表编号列表「" + name + "」改为 " + pref);
                        }
                    }
                    catch (Exception ex)
                    { Diag.Log("SkeletonBuilder：改表编号列表「" + name + "」失败：" + ex.Message); }
                }

                RewriteContinuationCaptions(doc);
            }
            catch (Exception ex)
            {
                // Any later failure still returns the count reached so far.
                Diag.Log("SkeletonBuilder：重排附录表编号失败：" + ex.Message);
            }
            return fixedCount;
        }
    }
}
