/*
 * Helpers that work on a single Word paragraph through late-bound calls: one moves the caret to a
 * formula paragraph's body, one decides whether a paragraph is a formula line, and one reads the
 * number text at its end. The caret and number helpers catch their own exceptions, so a failure
 * there does not stop the caller.
 */
using System;
using System.Text.RegularExpressions;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        // 把光标定位到当前公式段落的主体位置（段首为制表符时跳过该制表符）
        private static void PlaceCaretInFormulaSlot(dynamic app, dynamic doc, int paragraphNumber)
        {
            try
            {
                dynamic range = doc.Paragraphs[paragraphNumber].Range;
                int pStart = Convert.ToInt32(range.Start);
                string pText = Convert.ToString(range.Text) ?? string.Empty;
                // A leading tab adds one, so a paragraph starting at 120 with text "\tx=1" puts
                // the caret at 121.
                int target = pStart + (pText.StartsWith("\t") ? 1 : 0);
                app.Selection.SetRange(target, target);
            }
            catch (Exception ex)
            {
                // A failure is only logged and the selection stays unchanged.
                Diag.Log("WordBridge：公式位光标定位失败（不影响编号）：" + ex.Message);
            }
        }

        // 公式行识别：样式名含前缀与“公式”且不含“破折号”，或区域内含公式
        private static bool IsFormulaParagraph(string styleName, dynamic range)
        {
            // A null style name skips the name test and leaves HasFormula to decide.
            return ((styleName != null
                     && styleName.IndexOf(Prefix, StringComparison.Ordinal) >= 0
                     && styleName.IndexOf("公式", StringComparison.Ordinal) >= 0
                     && styleName.IndexOf("破折号", StringComparison.Ordinal) < 0)
                    || HasFormula(range));
        }

        // 读取公式段落末尾的编号文本（读取失败或无编号时返回空串）
        private static string ReadFormulaNumber(dynamic doc, int paragraphNumber)
        {
            try
            {
                string text = ((string)Convert.ToString(doc.Paragraphs[paragraphNumber].Range.Text)) ?? string.Empty;
                // This strips Word's paragraph mark and end-of-cell mark, so the tail pattern sees
                // the number at the true end.
                text = text.TrimEnd('\r', '\u0007');
                Match m = Patterns.FormulaNumberTail.Match(text);
                return m.Success ? m.Value.Trim() : string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}
