/*
 * Shared reporting helpers for the partial class: closing a document without saving, escaping
 * text, and tallying checks into the shared _pass and _fail counters while appending lines to
 * _log.
 */
using System;

namespace GBTHelper.Diagnostics
{
    internal static partial class FormulaLab
    {
        private static void CloseDoc(dynamic doc)
        {
            if (doc == null)
            {
                return;
            }

            try
            {
                // Passing false closes without saving; any exception is logged and swallowed, so
                // cleanup does not throw.
                doc.Close(false);
            }
            catch (Exception e)
            {
                Diag.Log("静默忽略 [FormulaLab.cs:329 doc.Close(false) 失败]：" + e.Message);
            }
        }

        private static string Escape(string text)
        {
            // Null becomes empty, and a tab becomes the two characters backslash and t.
            return (text ?? string.Empty).Replace("\t", "\\t").Replace("\r", "\\r");
        }

        private static void Check(string tag, bool ok, string detail)
        {
            if (ok)
            {
                _pass++;
            }
            else
            {
                _fail++;
            }
            Log((ok ? "  [PASS] " : "  [FAIL] ") + tag + " : " + detail);
        }

        private static void Fail(string tag, string detail)
        {
            // Counts a failure unconditionally, unlike Check, which chooses the counter from ok.
            _fail++;
            Log("  [FAIL] " + tag + " : " + detail);
        }

        private static void Log(string line)
        {
            _log.AppendLine(line);
        }
    }
}
