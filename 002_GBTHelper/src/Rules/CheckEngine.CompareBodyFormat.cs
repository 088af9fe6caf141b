/*
 * Compares one Word paragraph's formatting with a body-text target through late-bound COM calls
 * and collects a Chinese message for each mismatch. It checks indents, spacing, line spacing,
 * alignment, font size and East Asian font name in that order, and skips paragraphs inside tables.
 * If any COM call throws, it logs the error and returns the messages gathered so far.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using GBTHelper.Core;
using GBTHelper.Rules;
using Microsoft.Office.Interop.Word;
using Word = Microsoft.Office.Interop.Word;

namespace GBTHelper.Rules
{
    internal sealed partial class CheckEngine
    {
        /// <summary>正文段与目标格式比对，返回差异说明列表（空 = 合格）。</summary>
        private List<string> CompareBodyFormat(DocParagraph p, BodyTarget t)
        {
            var diffs = new List<string>();
            try
            {
                dynamic range = ((dynamic)p.Native).Range;
                // 表格内的段落不参与正文格式比对
                try { if ((int)System.Convert.ToInt32(range.Information(12)) != 0) return diffs; } catch { }
                dynamic fmt = range.ParagraphFormat;
                // AddDiffPt receives each measured value in points along with its target and
                // label.
                AddDiffPt(diffs, (float)System.Convert.ToSingle(fmt.LeftIndent), t.LeftIndent, "左缩进");
                AddDiffPt(diffs, (float)System.Convert.ToSingle(fmt.FirstLineIndent), t.FirstLineIndent, "首行缩进");
                AddDiffPt(diffs, (float)System.Convert.ToSingle(fmt.SpaceBefore), t.SpaceBefore, "段前");
                AddDiffPt(diffs, (float)System.Convert.ToSingle(fmt.SpaceAfter), t.SpaceAfter, "段后");
                // A negative target rule turns the rule check off. When the rules differ, only the
                // rule mismatch is reported and the spacing value is not compared.
                int rule = System.Convert.ToInt32(fmt.LineSpacingRule);
                if (t.LineSpacingRule >= 0 && rule != t.LineSpacingRule)
                    diffs.Add("行距为" + LineRuleName(rule) + "，应为" + LineRuleName(t.LineSpacingRule));
                else if (rule == 4 || rule == 3)
                    AddDiffPt(diffs, (float)System.Convert.ToSingle(fmt.LineSpacing), t.LineSpacing, "行距值");
                // A negative target alignment skips this check.
                if (t.Alignment >= 0 && (int)System.Convert.ToInt32(fmt.Alignment) != t.Alignment)
                    diffs.Add("对齐方式与标准正文不同");
                if (t.FontSize > 0f)
                {
                    float fs = System.Convert.ToSingle(range.Font.Size);
                    // Sizes of 0.4 pt or less are skipped, as is the wdUndefined value that
                    // mixed-size ranges report. Differences up to 0.5 pt are tolerated, so 10.5
                    // against 11 passes.
                    if (fs > 0.4f && fs != (float)Word.WdConstants.wdUndefined && System.Math.Abs(fs - t.FontSize) > 0.5f)
                        diffs.Add(string.Format("字号 {0:0.#} 磅，应为 {1:0.#} 磅", fs, t.FontSize));
                }
                if (!string.IsNullOrEmpty(t.FontName))
                {
                    // When NameFarEast is empty, Name is used instead. If both are empty, no font
                    // message is added. The comparison is ordinal, so it is case-sensitive.
                    string cn = System.Convert.ToString(range.Font.NameFarEast);
                    if (string.IsNullOrEmpty(cn)) cn = (string)System.Convert.ToString(range.Font.Name);
                    if (!string.IsNullOrEmpty(cn) && !string.Equals(cn, t.FontName, StringComparison.Ordinal))
                        diffs.Add("中文字体为" + cn + "，应为" + t.FontName);
                }
            }
            catch (Exception ex) { Diag.Log("CheckEngine：比对正文格式失败（该段跳过）：" + ex.Message); }
            // An exception partway through still returns the messages already added.
            return diffs;
        }
    }
}
