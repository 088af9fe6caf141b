/*
 * Adds a placeholder paragraph to the active document, numbers a figure caption, then rewrites the
 * paragraph at the earlier selection, logging failures instead of throwing.
 */
using System;
using GBTHelper.Core;

namespace GBTHelper.Diagnostics {
    internal static partial class AnnexRenumberLab
    {
        private static void AddFigure(dynamic app)
        {
            try
            {
                dynamic doc = app.ActiveDocument;
                Prose(app, "图片占位", "GBalritro_标准正文");
                // Counting paragraphs from the document start to the selection gives that
                // paragraph's index, taken before captioning.
                int c = (int)doc.Range(0, (int)app.Selection.Range.Start).Paragraphs.Count;
                string cap;
                if (!WordBridge.NumberFigureCaption(out cap))
                {
                    // On failure, cap holds the error text.
                    Log("图编号失败：" + cap);
                    return;
                }
                WordBridge.SetParagraphText(doc, c, "装置示意");
            }
            catch (Exception e)
            {
                Log("插图失败：" + e.Message);
            }
        }
    }
}
