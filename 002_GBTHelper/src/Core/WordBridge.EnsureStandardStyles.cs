/*
 * Makes sure a Word document has the standard styles, copying them from a baseline template file
 * when the check fails or a copy is forced. It reports the style count, and returns failures as
 * error text rather than throwing them. The copy and the numbering-indent pass run inside the
 * disposable EditGate scope. The check is then repeated to confirm the copy took effect.
 */
using System;
using System.IO;
using Word = Microsoft.Office.Interop.Word;

namespace GBTHelper.Core
{
    /// <summary>
    /// Word 侧辅助：通过 COM late-binding 操作 Document/Range/Style。
    /// </summary>
    internal static partial class WordBridge
    {
        public static bool EnsureStandardStyles(dynamic doc, bool force, out int styleCount, out string error)
        {
            error = null;
            styleCount = 0;
            // Without force, a passing check skips the template copy and only runs the indent pass
            // and the count.
            if (!force && HasStandardStyles(doc))
            {
                NormalizeStandardNumberingIndent(doc);
                styleCount = CountStandardStyles(doc);
                return true;
            }

            try
            {
                string baseline = TemplateLibrary.Ensure(TemplateLibrary.StyleBaseline);
                // A missing template file fails with its path in the error.
                if (!File.Exists(baseline))
                {
                    error = "样式库模板未就绪：" + baseline;
                    return false;
                }

                var sw = System.Diagnostics.Stopwatch.StartNew();
                // The cast is needed because EditGate's result is dynamic here, and the using
                // statement disposes it even if the copy throws.
                using ((IDisposable)EditGate(doc))
                {
                    doc.CopyStylesFromTemplate(baseline);
                    NormalizeStandardNumberingIndent(doc);
                }
                if (!HasStandardStyles(doc))
                {
                    error = "样式复制似乎未生效：当前未发现标准样式。";
                    return false;
                }
                NormalizeStandardNumberingIndent(doc);
                styleCount = CountStandardStyles(doc);
                Diag.Log("WordBridge：已复制标准样式（耗时 " + (int)sw.Elapsed.TotalMilliseconds + " ms）");
                return true;
            }
            catch (Exception ex)
            {
                // Any exception, from template preparation or from COM, becomes a false result
                // with its message logged.
                error = "复制样式失败：" + ex.Message;
                Diag.Log("WordBridge：" + error);
                return false;
            }
        }


        public static bool ApplyStyleToSelection(string styleName, out string error)
        {
            string ignored;
            // The overload's third output is discarded.
            return ApplyStyleToSelection(styleName, out error, out ignored);
        }
    }
}
