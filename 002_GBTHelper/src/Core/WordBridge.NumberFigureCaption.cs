/*
 * Numbers the caption paragraph at the cursor in the active Word document. It checks that the host
 * and an open document exist, then works inside an undo scope and edit gate and confirms the
 * document is writable. It finds the cursor paragraph's index and, unless that paragraph already
 * has a figure-caption style, requires a figure directly above before calling
 * ApplyCaptionNumbering. Failures return false with a user-facing message, and exceptions are also
 * logged.
 */
using System;
using Microsoft.Office.Tools.Word;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        /// <summary>
        /// 给光标所在段落（图题）编号；图应位于光标上方那一段。
        /// </summary>
        public static bool NumberFigureCaption(out string message)
        {
            message = null;
            dynamic app = Application;
            if (app == null) { message = "无法访问 " + HostName + "。"; return false; }
            if ((int)app.Documents.Count == 0) { message = "请先打开一个文档。"; return false; }

            using (UndoScope.Begin("图编号"))
            using (EditGate(app.ActiveDocument))
            {
                try
                {
                    dynamic doc = app.ActiveDocument;
                    string work;
                    if (!EnsureWritable(doc, out work)) { message = work; return false; }

                    dynamic sel = app.Selection;
                    // Counting paragraphs from the document start to the end of the selection's
                    // first paragraph gives its 1-based index; a cursor in the third paragraph
                    // yields 3.
                    int midx = (int)doc.Range(0, (int)sel.Paragraphs[1].Range.End).Paragraphs.Count;
                    if (midx < 1) { message = "请把光标放到图下面的那一行（图题所在位置）再点。"; return false; }
                    string caption = CleanParagraphText(GetParagraphText(doc, midx)).Trim();

                    string sup = GetParagraphStyleName(doc, midx);
                    bool supCaption = string.Equals(sup, "GBalritro_正文图标题", StringComparison.Ordinal)
                                    || string.Equals(sup, "GBalritro_附录图标题", StringComparison.Ordinal);
                    // A paragraph already styled as a body or appendix figure caption skips the
                    // figure check.
                    if (!supCaption && !HasFigureAbove(doc, midx))
                    {
                        message = "光标上方没有找到图。\r\n\r\n请把光标放到图片下面的那一行（也就是图题要写的位置）再点；\r\n如果图是「嵌入型」以外的浮动图，请先把它改成「嵌入型」，或直接在图下方空一行。";
                        return false;
                    }
                    if (!ApplyCaptionNumbering(doc, midx, true, caption, out message)) return false;

                    return true;
                }
                catch (Exception ex) { message = "图编号失败：" + ex.Message; Diag.Log("WordBridge：" + message); return false; }
            }
        }
    }
}
