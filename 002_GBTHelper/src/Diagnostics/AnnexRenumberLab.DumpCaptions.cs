/*
 * Builds diagnostic text for the annex renumbering lab and writes styled paragraphs into a Word
 * document through late-bound COM. DumpCaptions walks every paragraph and keeps only table and
 * figure caption styles, recording each one's index, displayed list number and cleaned text.
 * DumpLetters joins annex mark letters in list order. Prose types at the current selection.
 * Failures become returned text or log entries instead of exceptions.
 */
using System;
using System.Collections.Generic;
using System.Text;
using GBTHelper.Core;

namespace GBTHelper.Diagnostics
{
    /// <summary>
    /// 附录重排序的自动化自检实验室。
    /// </summary>
    internal static partial class AnnexRenumberLab
    {
        /// <summary>列出每个表题、图题段落的编号和文本。</summary>
        private static string DumpCaptions(dynamic doc)
        {
            var sb = new StringBuilder();
            try
            {
                int pc = (int)doc.Paragraphs.Count;
                // Word paragraph collections are 1-based, so the loop runs from 1 through Count
                // inclusive.
                for (int i = 1; i <= pc; i++)
                {
                    string sty = WordBridge.GetParagraphStyle(doc, i) ?? string.Empty;
                    // A null style is read as empty and skipped like any style other than these
                    // five.
                    if (sty != "GBalritro_正文表标题" && sty != "GBalritro_附录表标题"
                        && sty != "GBalritro_表格续" && sty != "GBalritro_正文图标题"
                        && sty != "GBalritro_附录图标题")
                        continue;
                    // ListString is the number Word shows from list numbering, not typed text; an
                    // empty value prints as "(无编号)".
                    string numText = Convert.ToString(doc.Paragraphs[i].Range.ListFormat.ListString);
                    string txt = WordBridge.CleanParagraphText(WordBridge.GetParagraphText(doc, i)).Trim();
                    if (sb.Length > 0)
                        sb.Append("；");
                    // Each entry reads "[index]number|text", and entries are joined by a
                    // full-width semicolon.
                    sb.Append("[").Append(i).Append("]")
                      .Append(string.IsNullOrEmpty(numText) ? "(无编号)" : numText.Trim())
                      .Append("|").Append(txt);
                }
            }
            catch (Exception e)
            {
                // Any COM error discards the partial output and returns only the message.
                return "读取失败：" + e.Message;
            }
            return sb.Length > 0 ? sb.ToString() : "(没有表题)";
        }

        /// <summary>标记字母按文档顺序拼接。</summary>
        private static string DumpLetters(List<SkeletonBuilder.AnnexMarkInfo> marks)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < marks.Count; i++)
            {
                // The separator goes only between letters, so marks A, B, C give "A、B、C" and an
                // empty list gives "".
                if (i > 0)
                    sb.Append("、");
                sb.Append(marks[i].Letter);
            }
            return sb.ToString();
        }

        /// <summary>正文段落：套样式 + 输入正文。</summary>
        private static void Prose(dynamic app, string text, string styleName)
        {
            try
            {
                dynamic r = app.Selection;
                // The style is set before typing so the text takes it, and TypeParagraph starts a
                // new paragraph for the next call.
                r.Style = styleName;
                if (!string.IsNullOrEmpty(text))
                    r.TypeText(text);
                r.TypeParagraph();
            }
            catch (Exception e)
            {
                // Errors are logged rather than thrown, so a lab run keeps going.
                Log("写段落失败（" + text + "）：" + e.Message);
            }
        }
    }
}
