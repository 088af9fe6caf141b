/*
 * Tries one of several named ways to put a tab at the start of the document's first paragraph;
 * plans A, B and E also need that paragraph to hold at least one equation. The plan string picks a
 * case, which edits the document through late-bound Word objects and reports a short status in
 * msg. The inline plans return true, plans C and H return whatever their helper returns, and an
 * unknown plan returns false. An exception from any step is caught and turned into false with its
 * message, so a plan that fails midway may leave a partial edit.
 */
using System;

namespace GBTHelper.Diagnostics
{
    internal static partial class InteractionLab
    {
        private static bool TryLeadingTab(dynamic app, dynamic doc, string plan, out string msg)
        {
            msg = null;
            dynamic p1 = doc.Paragraphs[1];
            dynamic pRange = p1.Range;
            // Character offset where paragraph one begins, read once before any edit; plans D and
            // G insert there.
            int pStart = Convert.ToInt32(pRange.Start);

            try
            {
                switch (plan)
                {
                    case "A-CutPaste":
                        {
                            dynamic om = pRange.OMaths[1];
                            // The equation's start is saved before Cut so the position survives
                            // its removal. The tab goes in at rs and the clipboard is pasted at rs
                            // + 1, just past the one-character tab; for an equation at 0, the tab
                            // lands at 0 and the paste at 1.
                            int rs = Convert.ToInt32(om.Range.Start);
                            om.Range.Cut();
                            doc.Range(rs, rs).InsertAfter("\t");
                            doc.Range(rs + 1, rs + 1).Paste();
                            msg = "Cut/Paste 执行完毕";
                            return true;
                        }
                    case "B-FormattedText":
                        {
                            dynamic om = pRange.OMaths[1];
                            int idx = Convert.ToInt32(om.Range.Start);
                            // The formatted content is captured before Delete so it can be
                            // assigned back after the tab without using the clipboard.
                            dynamic saved = om.Range.FormattedText;
                            om.Range.Delete();
                            doc.Range(idx, idx).InsertAfter("\t");
                            doc.Range(idx + 1, idx + 1).FormattedText = saved;
                            msg = "FormattedText 复制回填完毕";
                            return true;
                        }
                    case "C-InsertXML":
                        return TryLeadingTabXml(doc, out msg);
                    case "H-XmlReplaceBody":
                        return TryReplaceBodyXml(doc, out msg);
                    case "I-SplitMerge":
                        {
                            dynamic first = doc.Paragraphs[1];
                            // After this insert, Paragraphs[1] is the new empty paragraph, and the
                            // tab goes into it. Deleting the last character of the merged range
                            // removes that paragraph's mark, joining it to the old first
                            // paragraph. For a new paragraph at 0, adding the tab gives the range
                            // 0..2, and deleting 1..2 leaves the tab in front of the original
                            // text.
                            first.Range.InsertParagraphBefore();
                            dynamic newPara = doc.Paragraphs[1];
                            int ns = Convert.ToInt32(newPara.Range.Start);
                            doc.Range(ns, ns).InsertAfter("\t");
                            dynamic merged = doc.Paragraphs[1];
                            int ne = Convert.ToInt32(merged.Range.End);
                            doc.Range(ne - 1, ne).Delete();
                            msg = "拆段放 Tab 后合并";
                            return true;
                        }
                    case "D-SelTypeText":
                        // This plan types through the Selection, so it also moves the user's
                        // cursor to pStart.
                        app.Selection.SetRange(pStart, pStart);
                        app.Selection.TypeText("\t");
                        msg = "Selection 段首 TypeText(Tab)";
                        return true;
                    case "E-OmInsertBefore":
                        {
                            dynamic om = pRange.OMaths[1];
                            om.Range.InsertBefore("\t");
                            msg = "OMath.Range.InsertBefore(Tab)";
                            return true;
                        }
                    case "F-ParaInsertBefore":
                        pRange.InsertBefore("\t");
                        msg = "Paragraph.Range.InsertBefore(Tab)";
                        return true;
                    case "G-RangeInsertBefore":
                        // Unlike plan F, this inserts into an empty range at pStart instead of
                        // into the whole paragraph range.
                        doc.Range(pStart, pStart).InsertBefore("\t");
                        msg = "Doc.Range(pStart).InsertBefore(Tab)";
                        return true;
                    default:
                        msg = "未知方案";
                        return false;
                }
            }
            catch (Exception ex)
            {
                msg = "抛异常：" + ex.Message;
                return false;
            }
        }
    }
}
