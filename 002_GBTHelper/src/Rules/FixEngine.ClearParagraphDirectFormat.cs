/*
 * Resets one Word paragraph's direct paragraph formatting to its style through late-bound COM
 * calls while keeping the user's selection. It records the selection, selects the paragraph, tries
 * the built-in clear command, and falls back to copying style values. Errors are logged, not
 * thrown.
 */
using System;
using System.Data;
using System.Windows.Forms;

namespace GBTHelper.Rules
{
    internal static partial class FixEngine
    {
        internal static void ClearParagraphDirectFormat(dynamic doc, int paragraphNumber)
        {
            // Paragraph numbers are 1-based, so zero or negative values return at once.
            if (doc == null || paragraphNumber <= 0) return;

            dynamic app = null;
            // A value of -1 means no selection was recorded, and the finally block then skips
            // restoring it.
            int savedStart = -1;
            int savedEnd = -1;
            try
            {
                app = doc.Application;
                dynamic sel = app.Selection;
                savedStart = (int)sel.Start;
                savedEnd = (int)sel.End;
            }
            catch (Exception ex)
            {
                Diag.Log("FixEngine：记录选区失败（继续清理直接格式）：" + ex.Message);
            }

            try
            {
                dynamic paragraphs = doc.Paragraphs;
                dynamic p = paragraphs[paragraphNumber];
                dynamic range = p.Range;
                // The clear command acts on the selection, which is why the original selection is
                // saved first.
                range.Select();

                try
                {
                    app.Selection.ClearParagraphDirectFormatting();
                }
                catch
                {
                    // The fallback copies only indents, spacing, line spacing rule and alignment
                    // from the style, so other direct properties remain.
                    dynamic pf = p.ParagraphFormat;
                    dynamic style = p.Style.ParagraphFormat;
                    pf.LeftIndent = style.LeftIndent;
                    pf.RightIndent = style.RightIndent;
                    pf.FirstLineIndent = style.FirstLineIndent;
                    pf.SpaceBefore = style.SpaceBefore;
                    pf.SpaceAfter = style.SpaceAfter;
                    pf.LineSpacingRule = style.LineSpacingRule;
                    pf.Alignment = style.Alignment;
                }
            }
            catch (Exception ex)
            {
                Diag.Log("FixEngine：清除段落直接格式失败（不影响套样式）：" + ex.Message);
            }
            finally
            {
                // Restoring only when the selection was captured keeps a null app from being
                // dereferenced here.
                if (savedStart >= 0 && savedEnd >= savedStart)
                {
                    try
                    {
                        dynamic sel = app.Selection;
                        sel.SetRange(savedStart, savedEnd);
                    }
                    catch { }
                }
            }
        }
    }
}
