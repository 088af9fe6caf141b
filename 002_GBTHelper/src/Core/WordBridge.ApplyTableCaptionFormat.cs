/*
 * Formats one Word paragraph as a table caption through late-bound COM calls: it picks a caption
 * style, optionally strips list numbering and rewrites the text, then sets font, spacing and
 * indents directly on the range. Each setter sits in its own try, so one failure is logged and the
 * rest still run.
 */
using System;
using Microsoft.Office.Tools.Word;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        private static bool ApplyTableCaptionFormat(dynamic doc, int paragraphIndex, string text, bool continuation, bool annex, bool keepExistingNumbering, out string error) {
            error = null;
            try {
                dynamic para = doc.Paragraphs[paragraphIndex];
                // Continuation takes precedence over annex when both flags are set.
                string styleName = continuation ? "GBalritro_表格续" : (annex ? "GBalritro_附录表标题" : "GBalritro_正文表标题");
                // A style failure only records error and carries on, so the method can return true
                // with error non-null.
                try { para.Style = styleName; } catch (Exception ex) { error = "表题样式：" + ex.Message; }
                // With keepExistingNumbering true, text is ignored and the paragraph keeps both
                // its numbering and its current wording.
                if (!keepExistingNumbering) {
                    try { para.Range.ListFormat.RemoveNumbers(); } catch (Exception ex) { Diag.Log("静默忽略 [WordBridge.cs:2412 para.Range.ListFormat.RemoveNumbers() 失败]：" + ex.Message); }
                    if (!SetParagraphText(doc, paragraphIndex, text)) { error = "表题文字写入失败"; return false; }
                }
                dynamic range = para.Range;
                // Continuation captions get a different fallback font from body and annex
                // captions; it is written to both the Latin and East Asian font names.
                string fallback = (continuation ? "宋体" : "黑体");
                try { range.Font.Name = fallback; } catch (Exception ex) { Diag.Log("静默忽略 [WordBridge.cs:2422 range.Font.Name 失败]：" + ex.Message); }
                try { range.Font.NameFarEast = fallback; } catch (Exception ex) { Diag.Log("静默忽略 [WordBridge.cs:2423 range.Font.NameFarEast 失败]：" + ex.Message); }
                try { range.Font.Size = 10.5f; } catch (Exception ex) { Diag.Log("静默忽略 [WordBridge.cs:2424 range.Font.Size 失败]：" + ex.Message); }
                try { range.Font.Bold = 0; } catch (Exception ex) { Diag.Log("静默忽略 [WordBridge.cs:2425 range.Font.Bold 失败]：" + ex.Message); }
                dynamic pf = range.ParagraphFormat;
                // In Word, alignment 1 is centred, and KeepWithNext of -1 is COM true.
                try { pf.Alignment = 1; } catch (Exception ex) { Diag.Log("静默忽略 [WordBridge.cs:2428 pf.Alignment 失败]：" + ex.Message); }
                try { pf.SpaceBefore = 6f; } catch (Exception ex) { Diag.Log("静默忽略 [WordBridge.cs:2429 pf.SpaceBefore 失败]：" + ex.Message); }
                try { pf.SpaceAfter = 6f; } catch (Exception ex) { Diag.Log("静默忽略 [WordBridge.cs:2430 pf.SpaceAfter 失败]：" + ex.Message); }
                try { pf.KeepWithNext = -1; } catch (Exception ex) { Diag.Log("静默忽略 [WordBridge.cs:2431 pf.KeepWithNext 失败]：" + ex.Message); }
                // Indents are zeroed in points and character units so neither setting leaves an
                // indent.
                try { pf.LeftIndent = 0; } catch (Exception ex) { Diag.Log("静默忽略 [WordBridge.cs:2432 pf.LeftIndent 失败]：" + ex.Message); }
                try { pf.FirstLineIndent = 0; } catch (Exception ex) { Diag.Log("静默忽略 [WordBridge.cs:2433 pf.FirstLineIndent 失败]：" + ex.Message); }
                try { pf.CharacterUnitFirstLineIndent = 0; } catch (Exception ex) { Diag.Log("静默忽略 [WordBridge.cs:2434 pf.CharacterUnitFirstLineIndent 失败]：" + ex.Message); }
                // Reached even if some setters failed; those failures are only logged.
                return true;
            } catch (Exception ex) { error = ex.Message; return false; }
        }
    }
}
