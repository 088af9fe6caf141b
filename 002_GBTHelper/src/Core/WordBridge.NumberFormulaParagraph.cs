/*
 * Numbers one formula paragraph by running normalization, tab fixing and numbering validation in
 * that order, returning false with the failing step's message, then refreshes formula fields
 * across the whole document before updating cross-references.
 */
using System;
using Word = Microsoft.Office.Interop.Word;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        private static bool NumberFormulaParagraph(dynamic doc, int paragraphNumber, string annexPrefix, out string message)
        {
            message = null;
            dynamic paragraphRange = doc.Paragraphs[paragraphNumber].Range;
            // A blank paragraph with no formula counts as success and the document is left
            // untouched.
            if (!HasFormula(paragraphRange) && IsBlankParagraph(paragraphRange))
            {
                return true;
            }

            string normalizeMessage = null;
            if (!NormalizeFormulaParagraph(doc, paragraphNumber, annexPrefix, out normalizeMessage))
            {
                message = normalizeMessage;
                return false;
            }

            FixFormulaTabs(doc, paragraphNumber);

            string validateMessage = null;
            if (!ValidateFormulaNumbering(doc, paragraphNumber, annexPrefix, out validateMessage))
            {
                message = validateMessage;
                return false;
            }

            // 先批量刷新组合域引出的公式编号，使全文交叉引用可定位新编号。
            UpdateFormulaFields(doc);

            string updateMessage = null;
            // A failure is logged only when it comes with a non-empty message; otherwise it passes
            // silently.
            if (!UpdateFormulaCrossReferences(doc, out updateMessage) && !string.IsNullOrEmpty(updateMessage))
            {
                // 编号与标识已写入；交叉引用整理失败不应阻断全部编号过程。
                Diag.Log("WordBridge：更新公式交叉引用失败（不影响编号）：" + updateMessage);
            }

            // Returns true even when cross-reference updating failed.
            return true;
        }
    }
}
