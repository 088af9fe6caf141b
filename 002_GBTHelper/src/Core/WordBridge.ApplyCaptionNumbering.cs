/*
 * Turns one Word paragraph into a numbered figure or table caption. It picks a caption style based
 * on whether an annex letter is found above the paragraph, applies that style and replaces the
 * text with the bare title. It then attaches a caption list template so Word generates the number.
 * A failing step sets the message and returns false, and earlier steps are not undone.
 */
using System;
using System.IO.Compression;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        private static bool ApplyCaptionNumbering(dynamic doc, int slot, bool figure, string rawText, out string message)
        {
            message = null;
            string kind = figure ? "图" : "表";
            string appendixLetter = FindAnnexLetterAbove(doc);
            bool appendix = !string.IsNullOrEmpty(appendixLetter);
            string styleName = figure ? (appendix ? "GBalritro_附录图标题" : "GBalritro_正文图标题")
                                      : (appendix ? "GBalritro_附录表标题" : "GBalritro_正文表标题");
            try { doc.Paragraphs[slot].Style = styleName; }
            catch (Exception ex) { message = kind + "题样式套用失败：" + ex.Message; return false; }

            string bareTitle = figure ? ExtractFigureTitle(rawText) : ExtractTableTitle(rawText);
            if (!SetParagraphText(doc, slot, bareTitle))
            {
                message = kind + "题文字写入失败。";
                return false;
            }
            dynamic listTemplate = EnsureCaptionListTemplate(doc, figure ? "GBFigure" : "GBTable", kind, appendixLetter);
            // Style and title are already written at this point, so the message asks the user to
            // add the number by hand.
            if (listTemplate == null) { message = kind + "编号列表创建失败：已套好题注样式，请手工补编号。"; return false; }
            try
            {
                dynamic range = doc.Paragraphs[slot].Range;
                // Any old numbering is stripped first; failure is only logged, and the new
                // template is still applied.
                try { range.ListFormat.RemoveNumbers(); }
                catch (Exception ex) { Diag.Log("WordBridge：摘" + kind + "题旧编号失败（继续）：" + ex.Message); }
                // Passing true continues the previous list, so captions keep counting in sequence
                // at level 1.
                range.ListFormat.ApplyListTemplateWithLevel(
                    listTemplate,
                    true,
                    0,
                    0,
                    1);
            }
            catch (Exception ex) { message = kind + "编号写入失败：" + ex.Message; return false; }
            ApplyTableCaptionLook(doc, slot);
            // The text is read back after numbering so the message shows the number Word actually
            // generated.
            string outText = GetParagraphDisplayText(doc, slot).Trim();
            message = "已编号为「" + outText + "」" + (appendix ? "（附录 " + appendixLetter + "）" : "（正文）");
            Diag.Log("WordBridge：" + message);
            return true;
        }
    }
}
