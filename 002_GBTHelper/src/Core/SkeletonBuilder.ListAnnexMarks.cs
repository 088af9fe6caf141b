/*
 * Lists the annex-mark paragraphs of a Word document so a UI list can be filled. ListAnnexMarks
 * walks every paragraph, keeps those whose style exactly matches the annex-mark style, and records
 * each one's position, letter and name. ReadAnnexLetter takes the letter from the paragraph's list
 * numbering first and falls back to the paragraph text. Errors are logged, not thrown, so the
 * caller gets an empty or partial list instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace GBTHelper.Core
{
    internal static partial class SkeletonBuilder
    {
        /// <summary>
        /// 扫描文档中样式为附录标识的段落。
        /// 返回每个附录的段落序号 + 字母 + 名称，用于 UI 列表填充。
        /// </summary>
        public static System.Collections.Generic.List<AnnexMarkInfo> ListAnnexMarks(dynamic doc)
        {
            var list = new System.Collections.Generic.List<AnnexMarkInfo>();
            if (doc == null) return list;
            try
            {
                int paraCount = (int)doc.Paragraphs.Count;
                // Word paragraph collections are 1-based, so the loop runs from 1 to Count
                // inclusive.
                for (int i = 1; i <= paraCount; i++)
                {
                    string style = WordBridge.GetParagraphStyle(doc, i) ?? string.Empty;
                    // Ordinal comparison is case- and culture-sensitive, and a null style becomes
                    // empty and is skipped.
                    if (!string.Equals(style, "GBalritro_附录标识", StringComparison.Ordinal)) continue;
                    var info = new AnnexMarkInfo();
                    info.Index = i;
                    info.Letter = ReadAnnexLetter(doc, i);
                    info.Name = ReadAnnexName(doc, i);
                    list.Add(info);
                }
            }
            catch (Exception ex) { Diag.Log($"SkeletonBuilder：列出附录标识失败：{ex.Message}"); }
            return list;
        }

        /// <summary>从附录编号（列表编号 / 段落文本）提取字母；非法返回空。</summary>
        private static string ReadAnnexLetter(dynamic doc, int index)
        {
            // 优先：段落自身编号（ListString = "附录A"）
            try
            {
                string ls = Convert.ToString(doc.Paragraphs[index].Range.ListFormat.ListString) ?? string.Empty;
                // Takes the first ASCII letter anywhere in the numbering, so "附录a" gives "A".
                var m = System.Text.RegularExpressions.Regex.Match(ls, "[A-Za-z]");
                if (m.Success) return m.Value.ToUpperInvariant();
            }
            catch (Exception ex) { Diag.Log($"SkeletonBuilder：读附录字母（列表编号）失败：{ex.Message}"); }
            // 退化：段落文本正则
            try
            {
                string txt = (WordBridge.GetParagraphText(doc, index) ?? string.Empty).Trim();
                // Requires the letter right after 附录 with optional whitespace, so "附录 b 标题" gives
                // "B".
                var m2 = System.Text.RegularExpressions.Regex.Match(txt, @"附录\s*([A-Za-z])");
                if (m2.Success) return m2.Groups[1].Value.ToUpperInvariant();
            }
            catch (Exception ex) { Diag.Log($"SkeletonBuilder：读附录字母（段落文本）失败：{ex.Message}"); }
            return string.Empty;
        }
    }
}
