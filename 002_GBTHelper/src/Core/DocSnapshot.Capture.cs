/*
 * Turns a live Word document, reached through late-bound COM calls, into a DocSnapshot of plain
 * paragraph records. A single loop reads each paragraph's style, text, range start and indents,
 * and reports progress that can cancel the capture. Later passes then work on the collected list:
 * they add table ranges, compare standard-style paragraphs against each style's measured format,
 * derive heading levels, and finally build contexts and document furniture. Most COM failures are
 * logged and leave that field unset, so a partly readable document still yields a snapshot.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace GBTHelper.Core
{
    /// <summary>
    /// 把 Word Document COM 对象转换成可测试的纯数据快照。
    /// </summary>
    internal sealed partial class DocSnapshot
    {
        /// <summary>
        /// Returns an empty snapshot when the document is null or its paragraph collection can't be
        /// read. Returns null only when the reporter cancels, so callers must treat null as
        /// "aborted", not as "empty".
        /// </summary>
        public static DocSnapshot Capture(dynamic document, GBTHelper.Rules.IProgressReporter reporter = null)
        {
            var snapshot = new DocSnapshot();
            if (document == null) return snapshot;

            try { snapshot.FileName = Convert.ToString(document.Name); }
            catch { snapshot.FileName = "（未知文档）"; }

            dynamic paragraphs;
            int total;
            try
            {
                paragraphs = document.Paragraphs;
                total = (int)paragraphs.Count;
            }
            catch (Exception ex)
            {
                Diag.Log("DocSnapshot：读取段落集合失败：" + ex.Message);
                return snapshot;
            }
            snapshot.TotalParagraphs = total;

            // The cache is keyed by style name. Each name costs at most one style-level COM
            // lookup, and a failed lookup stays cached as -1.
            var styleOutlineCache = new Dictionary<string, int>(StringComparer.Ordinal);
            int styleLookups = 0;

            // Word collections are 1-based, so i runs from 1 to Count and doubles as the paragraph
            // number.
            for (int i = 1; i <= total; i++)
            {
                if (reporter != null)
                {
                    // Reports on paragraphs 1, 33, 65, … and on the last one, so COM-heavy loops
                    // aren't slowed by constant UI updates.
                    if (i % 32 == 1 || i == total)
                    {
                        // Maps progress into the 2–18 band; the long multiply keeps i*16 from
                        // overflowing. With total=100 and i=33, this gives 2 + 528/100 = 7; at
                        // i=total it gives 18.
                        int percent = 2 + (int)(i * 16L / total);
                        if (!reporter.Report(percent, "正在读取段落与格式…… " + i + " / " + total))
                        { Diag.Log("DocSnapshot：用户中止采集，已完成 " + (i - 1) + " / " + total + " 段。"); return null; }
                    }
                }
                dynamic paragraph;
                try
                {
                    paragraph = paragraphs[i];
                }
                catch (Exception ex)
                {
                    Diag.Log("DocSnapshot：读取第 " + i + " 段失败：" + ex.Message);
                    // A paragraph that can't be fetched is left out entirely, so Number values in
                    // the list can have gaps.
                    continue;
                }

                int index = i;
                var item = new DocParagraph { Number = index, Native = paragraph };

                dynamic range = null;
                try { range = paragraph.Range; }
                catch { range = null; }

                try
                {
                    dynamic style = paragraph.Style;
                    item.StyleName = Convert.ToString(style.NameLocal) ?? string.Empty;
                }
                catch (Exception ex)
                {
                    Diag.Log("DocSnapshot：读取第 " + index + " 段样式失败：" + ex.Message);
                }

                // Alignment is read only for styles whose name contains 文件编号; other paragraphs
                // keep the default alignment.
                if (item.StyleName.IndexOf("文件编号", StringComparison.Ordinal) >= 0)
                {
                    try
                    {
                        item.Alignment = MapAlignment(Convert.ToInt32(paragraph.Alignment));
                    }
                    catch (Exception ex)
                    {
                        Diag.Log("DocSnapshot：读取第 " + index + " 段对齐方式失败：" + ex.Message);
                    }
                }

                // Outline level is captured only for non-standard styles.
                if (!IsStandardStyle(item.StyleName))
                {
                    try
                    {
                        item.OutlineLevel = (int)paragraph.OutlineLevel;
                    }
                    catch (Exception ex)
                    {
                        // If the paragraph-level read throws, the code falls back to the style's
                        // own ParagraphFormat.OutlineLevel.
                        styleLookups++;
                        string key = item.StyleName ?? string.Empty;
                        int level;
                        if (!styleOutlineCache.TryGetValue(key, out level))
                        {
                            level = -1;
                            if (key.Length > 0)
                            {
                                try
                                {
                                    dynamic namedStyle = document.Styles[key];
                                    level = (int)namedStyle.ParagraphFormat.OutlineLevel;
                                }
                                catch (Exception je) { Diag.Log("静默忽略 [DocSnapshot 样式级大纲级别也读不到：" + key + " ]：" + je.Message); }
                            }
                            styleOutlineCache[key] = level;
                        }
                        // Only a positive style level is copied; 0 or the cached -1 leaves
                        // OutlineLevel untouched.
                        if (level > 0) item.OutlineLevel = level;
                        else
                        {
                            Diag.Log("DocSnapshot：第 " + index + " 段大纲级别读不到（样式 " + key + "）：" + ex.Message);
                        }
                    }
                }

                if (range != null)
                {
                    try
                    {
                        // HasEdgeSpace is tested on the cleaned but untrimmed text, because
                        // trimming first would erase the very whitespace it looks for.
                        string text = CleanText(Convert.ToString(range.Text) ?? string.Empty);
                        item.Text = text.Trim();
                        item.HasEdgeSpace = HasEdgeWhitespace(text);
                    }
                    catch (Exception ex)
                    {
                        Diag.Log("DocSnapshot：读取第 " + index + " 段文本失败：" + ex.Message);
                    }

                    try
                    {
                        item.RangeStart = (int)range.Start;
                    }
                    catch (Exception ex) { Diag.Log("静默忽略 [DocSnapshot.cs:445 RangeStart 拿不到不影响检查，只损失表格归属精度]：" + ex.Message); }

                    try
                    {
                        // ParagraphFormat is stored before the numeric reads. If one of those
                        // reads throws, the fields after it keep their prior values.
                        dynamic pf = range.ParagraphFormat;
                        item.ParagraphFormat = pf;
                        item.LeftIndent = (float)Convert.ToDouble(pf.LeftIndent);
                        item.FirstLineIndent = (float)Convert.ToDouble(pf.FirstLineIndent);
                        item.RightIndent = (float)Convert.ToDouble(pf.RightIndent);
                        item.SpaceBefore = (float)Convert.ToDouble(pf.SpaceBefore);
                        item.SpaceAfter = (float)Convert.ToDouble(pf.SpaceAfter);
                    }
                    catch (Exception ex) { Diag.Log("静默忽略 [DocSnapshot.cs:463 表格内或特殊视图取不到时保持 -1，规则会跳过该段]：" + ex.Message); }
                }

                snapshot.Paragraphs.Add(item);
            }

            if (styleLookups > 0)
                Diag.Log("DocSnapshot：" + styleLookups + " 段的大纲级别由段落级读取被拒（文档受保护），已改用样式级取值，涉及 " + styleOutlineCache.Count + " 个样式。");

            // Runs after the loop, once every paragraph and its RangeStart is in the list.
            CaptureTableRanges(document, snapshot);
            var standardStyleNames = new HashSet<string>(StringComparer.Ordinal);
            foreach (DocParagraph p in snapshot.Paragraphs)
                if (IsStandardStyle(p.StyleName)) standardStyleNames.Add(p.StyleName);
            // Measures each distinct standard style once, rather than once per paragraph.
            Dictionary<string, StyleFormat> styleFormats = MeasureStyleFormats(document, standardStyleNames);
            foreach (DocParagraph p in snapshot.Paragraphs)
            {
                StyleFormat styleFormat;
                if (IsStandardStyle(p.StyleName) && styleFormats.TryGetValue(p.StyleName, out styleFormat))
                {
                    // Direct formatting is judged only when the paragraph's style was measured; a
                    // comparison error counts as no direct format.
                    try { p.HasDirectFormat = HasDirectFormat(p, p.Native, styleFormat, p.StyleName); }
                    catch { p.HasDirectFormat = false; }
                }
            }
            foreach (DocParagraph p in snapshot.Paragraphs)
            {
                // IsCaptionOrFront is assigned before EffectiveHeadingLevel runs on the same
                // paragraph. List numbering is read only for level-1 headings.
                p.IsCaptionOrFront = IsCaptionOrFrontStyle(p.StyleName);
                p.HeadingLevel = EffectiveHeadingLevel(p);
                if (p.HeadingLevel == 1) p.ListNumber = SafeListString(p.Native);
            }

            // Runs last, after all per-paragraph fields, including heading levels, are filled in.
            snapshot.BuildContexts();
            snapshot.CaptureFurniture(document);
            return snapshot;
        }
    }
}
