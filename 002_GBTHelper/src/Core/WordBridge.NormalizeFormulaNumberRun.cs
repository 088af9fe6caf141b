/*
 * Restyles the trailing bracketed number of one Word paragraph, found by a tail pattern on its
 * text, to a fixed font at 10.5 points with no bold or italic. Each font property is set in its
 * own try, so one failure is logged without skipping the rest, and any other failure is logged by
 * the outer catch.
 */
using System;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        private static void NormalizeFormulaNumberRun(dynamic doc, int paragraphNumber)
        {
            try
            {
                dynamic paragraph = doc.Paragraphs[paragraphNumber];
                string raw = Convert.ToString(paragraph.Range.Text) ?? string.Empty;
                if (!Patterns.FormulaNumberTail.Match(raw).Success) return;

                // Drops the trailing paragraph mark and cell-end characters, so "E=mc2 (3)\r" of
                // length 10 gives visible 9.
                int visible = raw.TrimEnd('\r', '\u0007').Length;
                // Searches backwards from the last visible character; in the example this finds
                // '(' at index 6.
                int numberStart = raw.LastIndexOf('(', Math.Min(raw.Length, visible) - 1);
                int fullNumberStart = raw.LastIndexOf('（', Math.Min(raw.Length, visible) - 1);
                // Whichever of the ASCII or full-width opening bracket lies later wins; -1 means
                // neither was found.
                if (fullNumberStart > numberStart) numberStart = fullNumberStart;
                if (numberStart < 0) return;

                int relativeStart = numberStart;
                if (relativeStart < 0 || visible <= relativeStart) return;

                dynamic paragraphRange = paragraph.Range;
                dynamic document = paragraphRange.Document;
                // Text offsets become document positions by adding the paragraph's start, and the
                // range stops before the trimmed end marks.
                int absoluteStart = (int)paragraphRange.Start + relativeStart;
                dynamic numRange = document.Range(absoluteStart, (int)paragraphRange.Start + visible);
                try { numRange.Font.Name = "宋体"; }
                catch (Exception ex) { Diag.Log("静默忽略 [WordBridge.cs:1017 numRange.Font.Name 失败]：" + ex.Message); }
                try { numRange.Font.NameFarEast = "宋体"; }
                catch (Exception ex) { Diag.Log("静默忽略 [WordBridge.cs:1018 numRange.Font.NameFarEast 失败]：" + ex.Message); }
                try { numRange.Font.Size = 10.5f; }
                catch (Exception ex) { Diag.Log("静默忽略 [WordBridge.cs:1019 numRange.Font.Size 失败]：" + ex.Message); }
                // Zero switches the property off.
                try { numRange.Font.Bold = 0; }
                catch (Exception ex) { Diag.Log("静默忽略 [WordBridge.cs:1020 numRange.Font.Bold 失败]：" + ex.Message); }
                try { numRange.Font.Italic = 0; }
                catch (Exception ex) { Diag.Log("静默忽略 [WordBridge.cs:1021 numRange.Font.Italic 失败]：" + ex.Message); }
            }
            catch (Exception ex) { Diag.Log("WordBridge：公式编号字号规范化失败：" + ex.Message); }
        }
    }
}
