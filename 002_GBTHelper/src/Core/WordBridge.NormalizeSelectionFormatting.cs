/*
 * Removes direct character and paragraph formatting from the current Word selection but keeps
 * eight character attributes: it reads them first, clears both layers, then writes each back
 * through RestoreIfDefined. Failures are logged through Diag.Log rather than thrown.
 */
using System;
using System.Windows.Forms;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        // 先记录选区的字符属性，清除字符/段落直接格式后，再逐项恢复。
        public static void NormalizeSelectionFormatting()
        {
            dynamic app = Application;
            // Without a Word application there is nothing to normalize, so it returns quietly.
            if (app == null) return;
            try
            {
                dynamic sel = app.Selection;
                // These reads must come before the clears below, which would reset them.
                dynamic bold = sel.Font.Bold;
                dynamic italic = sel.Font.Italic;
                dynamic underline = sel.Font.Underline;
                dynamic strike = sel.Font.StrikeThrough;
                dynamic color = sel.Font.Color;
                dynamic highlight = sel.Range.HighlightColorIndex;
                dynamic superscript = sel.Font.Superscript;
                dynamic subscript = sel.Font.Subscript;
                // Each clear has its own try, so if one fails the other clear and all restores
                // still run.
                try { sel.ClearCharacterDirectFormatting(); }
                catch (Exception ex) { Diag.Log("WordBridge：清除字符直接格式失败：" + ex.Message); }
                try { sel.ClearParagraphDirectFormatting(); }
                catch (Exception ex) { Diag.Log("WordBridge：清除段落直接格式失败：" + ex.Message); }
                // The cast to Action is required because a dynamic argument makes the call
                // dynamically bound, and a lambda can't be passed to such a call uncast.
                RestoreIfDefined((Action)(() => { sel.Font.Bold = bold; }), bold, "Bold");
                RestoreIfDefined((Action)(() => { sel.Font.Italic = italic; }), italic, "Italic");
                RestoreIfDefined((Action)(() => { sel.Font.Underline = underline; }), underline, "Underline");
                RestoreIfDefined((Action)(() => { sel.Font.StrikeThrough = strike; }), strike, "StrikeThrough");
                RestoreIfDefined((Action)(() => { sel.Font.Color = color; }), color, "Color");
                RestoreIfDefined((Action)(() => { sel.Range.HighlightColorIndex = highlight; }), highlight, "Highlight");
                RestoreIfDefined((Action)(() => { sel.Font.Superscript = superscript; }), superscript, "Superscript");
                RestoreIfDefined((Action)(() => { sel.Font.Subscript = subscript; }), subscript, "Subscript");
            }
            catch (Exception ex)
            {
                // Reached when reading the selection or its attributes throws.
                Diag.Log("WordBridge：套样式后清理直接格式失败（不影响样式已套上）：" + ex.Message);
            }
        }
    }
}
