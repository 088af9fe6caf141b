/*
 * Exposes internal formula and table helpers to tests through thin wrappers, and adds a public
 * command that refreshes formula cross-references in the active document. The command checks the
 * host application and open document first, then runs the update inside an undo scope and turns
 * any exception into a logged failure message.
 */
using System;
using System.Drawing.Imaging;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        internal static bool NormalizeFormulaForTest(object doc, int paragraphNumber, string number, out string message)
        {
            // The number is cut down to its prefix before normalizing.
            return NormalizeFormulaParagraph(doc, paragraphNumber, PrefixOfFormulaNumber(number), out message);
        }

        public static bool UpdateFormulaReferences(out string message)
        {
            message = null;
            try
            {
                var app = Application;
                if (app == null) { message = "无法访问 " + HostName + "。"; return false; }
                dynamic doc = ActiveDocument();
                if (doc == null) { message = "当前没有打开的文档，请先新建或打开一个文件。"; return false; }

                // The scope is disposed on every exit, including the early false return.
                using (UndoScope.Begin("更新公式引用"))
                {
                    if (!UpdateFormulaCrossReferences(doc, out message)) return false;
                    // Success with no message means nothing matched, so the expected reference
                    // forms are reported.
                    if (string.IsNullOrEmpty(message)) message = "没有发现可更新的公式引用。引用写法应为“式(1)”或“式(A.1)”。";
                    return true;
                }
            }
            catch (Exception ex)
            {
                message = "更新公式引用失败：" + ex.Message;
                Diag.Log("WordBridge：" + message);
                return false;
            }
        }

        internal static bool RenumberFormulasForTest(object doc, int startParagraph, out string message)
        {
            return RenumberFormulasFrom(doc, startParagraph, out message);
        }

        internal static void FixFormulaTabsForTest(object doc, int paragraphNumber)
        {
            FixFormulaTabs(doc, paragraphNumber);
        }

        internal static bool FixTableFormatForTest(object doc, int tableOrdinal)
        {
            // A non-null message counts as success; its text is discarded.
            return FixTableFormatWithMessageForTest(doc, tableOrdinal) != null;
        }
    }
}
