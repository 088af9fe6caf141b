/*
 * Reads Word paragraph text, counts and XML through late-bound calls that return empty text or -1
 * on error, closes documents without saving, and adds pass/fail results to shared counters and a
 * log buffer.
 */
using System;
using System.IO.Compression;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using GBTHelper;

namespace GBTHelper.Diagnostics
{
    internal static partial class TableFormulaLab
    {
        private static string ParaText(dynamic doc, int index)
        {
            try { return Convert.ToString(doc.Paragraphs[index].Range.Text) ?? string.Empty; }
            catch { return string.Empty; }
        }

        private static int ParaCount(dynamic doc)
        {
            // The -1 lets callers tell a failed read from an empty document.
            try { return Convert.ToInt32(doc.Paragraphs.Count); }
            catch { return -1; }
        }

        private static string ParagraphXml(dynamic doc, int index)
        {
            try
            {
                string xml = Convert.ToString(doc.Paragraphs[index].Range.WordOpenXML) ?? string.Empty;
                // The range XML is a whole package; the lazy match keeps the first w:p element
                // only, skipping tags such as w:pPr, and falls back to the full XML.
                Match m = Regex.Match(xml, "<w:p[ >].*?</w:p>", RegexOptions.Singleline);
                return m.Success ? m.Value : xml;
            }
            catch { return string.Empty; }
        }

        private static void CloseDoc(dynamic doc)
        {
            if (doc == null) return;
            // A close failure is logged, not thrown.
            try { doc.Close(false); }
            catch (Exception ex) { Diag.Log("静默忽略 [TableFormulaLab.cs:969 doc.Close(false) 失败]：" + ex.Message); }
        }

        private static string Escape(string text)
        {
            text = text ?? string.Empty;
            // Makes tabs and carriage returns visible on one log line, so "a", tab, "b", CR logs
            // as a\tb\r.
            return text.Replace("\t", "\\t").Replace("\r", "\\r");
        }

        private static void Check(string tag, bool ok, string detail)
        {
            // Each check increments exactly one counter.
            if (ok) _pass++; else _fail++;
            Log((ok ? "  [PASS] " : "  [FAIL] ") + tag + " : " + detail);
        }

        private static void Fail(string tag, string detail)
        {
            _fail++;
            Log("  [FAIL] " + tag + " : " + detail);
        }

        private static void Log(string line)
        {
            _log.AppendLine(line);
        }
    }
}
