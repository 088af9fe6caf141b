/*
 * Turns one paragraph of a late-bound Word or WPS document into an annex heading. It applies the
 * annex style when GetParagraphStyle reports a different one, then empties the paragraph through
 * SetParagraphText. It then builds the lines to write: a literal "附录 A" label, only when the
 * paragraph shows no list numbering, followed by any non-empty preamble and title. These lines are
 * inserted at a running character position, separated by manual line breaks, and the paragraph
 * spacing is set last. Style and format failures are only logged, while any other exception makes
 * the method return false.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices; 

namespace GBTHelper.Core
{
    /// <summary>
    /// Office 互操作的集中化包装，通过 C# dynamic 晚绑定访问文档对象。
    /// </summary>
    internal static partial class WordBridge
    {
        // 在指定段落生成附录头：套用附录标识样式，清空原文，
        // 依次写入【附录 A】（段落自带编号时省略）、preamble、title，行间用手动换行符分隔。
        // 返回是否生成成功。
        public static bool BuildAnnexHeading(Object doc, int paragraphNumber, String preamble, String title)
        {
            try
            {
                dynamic wpsDoc = doc;
                if (wpsDoc == null)
                {
                    return false;
                }
                // Paragraph indexes are 1-based, so zero or negative numbers are rejected before
                // the document is touched.
                if (paragraphNumber < 1)
                {
                    return false;
                }
                // 段落尚未使用附录标识样式时套用该样式
                if (GetParagraphStyle(wpsDoc, paragraphNumber) != "GBalritro_附录标识")
                {
                    try
                    {
                        wpsDoc.Paragraphs[paragraphNumber].Style = "GBalritro_附录标识";
                    }
                    catch (Exception ex)
                    {
                        Diag.Log("WordBridge：附录标识样式套用失败：" + ex.Message);
                    }
                }
                SetParagraphText(wpsDoc, paragraphNumber, String.Empty);
                List<string> text = new List<string>();
                if (!String.IsNullOrEmpty(preamble))
                {
                    text.Add(preamble);
                }
                if (!String.IsNullOrEmpty(title))
                {
                    text.Add(title);
                }
                // 是否已带有 "附录 A" 之类的自动编号；带编号就不自己写入
                bool hasNumbering = false;
                try
                {
                    // A null ListString becomes empty, so only a number string that is not blank
                    // counts as numbering.
                    hasNumbering = (Convert.ToString(wpsDoc.Paragraphs[paragraphNumber].Range.ListFormat.ListString) ?? String.Empty).Trim().Length > 0;
                }
                catch (Exception ex)
                {
                    Diag.Log("静默忽略 [WordBridge.cs:3880 宿主不提供 ListFormat（WPS）时按\"没有编号\"处理]：" + ex.Message);
                }
                if (!hasNumbering)
                {
                    text.Insert(0, "附录 A");
                }
                // After clearing, the paragraph start is where writing begins, and startPosition
                // then tracks the end of the inserted content.
                int startPosition = (int)wpsDoc.Paragraphs[paragraphNumber].Range.Start;
                // 带自动编号时先插入一个手动换行符，使文本从编号下一行开始
                if (hasNumbering)
                {
                    dynamic firstRange = wpsDoc.Range(startPosition, startPosition);
                    firstRange.InsertBreak(6); // wdLineBreak
                    // A line break occupies one character, so the position moves on by one.
                    startPosition = startPosition + 1;
                }
                // 逐行写入文本，行与行之间插入手动换行符（换行符数 = 行数 - 1）
                for (int i = 0; i < text.Count; i++)
                {
                    if (i > 0)
                    {
                        dynamic breakRange = wpsDoc.Range(startPosition, startPosition);
                        breakRange.InsertBreak(6); // wdLineBreak
                        startPosition = startPosition + 1;
                    }
                    dynamic txtRange = wpsDoc.Range(startPosition, startPosition);
                    txtRange.Text = text[i];
                    // Example with no numbering, preamble "P" and title "TT" from start s: the
                    // label ends at s+4, the break at s+5, "P" at s+6, the break at s+7 and "TT"
                    // at s+9.
                    startPosition = startPosition + text[i].Length;
                }
                // 插入后取第 paragraphNumber 段，设置段前段后间距及单倍行距
                try
                {
                    // Manual line breaks do not split the paragraph, so the same index still
                    // addresses the heading.
                    dynamic para = wpsDoc.Paragraphs[paragraphNumber].Format;
                    para.SpaceBefore = (float)28.35;
                    para.SpaceAfter = (float)14.15;
                    para.LineSpacingRule = 0; // wdLineSpaceSingle
                }
                catch (Exception ex)
                {
                    Diag.Log("WordBridge：附录头段落版式设置失败：" + ex.Message);
                }
                return true;
            }
            catch (Exception ex)
            {
                // Edits made before the failure, such as the new style or the cleared text, stay
                // in the document.
                Diag.Log("WordBridge：生成附录头失败：" + ex.Message);
                return false;
            }
        }
    }
}
