/*
 * Helpers for a partial diagnostic class that reads a document object through dynamic calls and
 * writes a text report. The two document checks log any failure and return a fallback value. The
 * string helpers tidy text for the report, and WriteOut saves the report before a separate verdict
 * file.
 */
using System;
using System.IO;
using System.Text;

namespace GBTHelper.Diagnostics
{
    internal static partial class LandscapeLab
    {
        // 文档里占主流的编号样式名
        private const string DocumentNumberStyle = "GBalritro_文件编号";

        // 最后一个“横排”的节是几号；没有则返回 0
        private static int LastLandscapeSection(dynamic doc)
        {
            int last = 0;
            try
            {
                int n = (int)doc.Sections.Count;
                // Sections are indexed from 1, and later matches overwrite earlier ones: if
                // sections 2 and 4 are landscape, the result is 4.
                for (int i = 1; i <= n; i++)
                {
                    if (Convert.ToInt32(doc.Sections[i].PageSetup.Orientation) == 1) last = i;
                }
            }
            catch (Exception ex) { Diag.Log("LandscapeLab：查最后一个横排节失败：" + ex.Message); }
            // If a call fails partway, the last match found so far is still returned.
            return last;
        }

        private static bool HasDocumentNumber(dynamic doc)
        {
            try
            {
                // A style missing from the document throws here, which is logged and reported as
                // false.
                return Convert.ToBoolean(doc.Styles[DocumentNumberStyle].InUse);
            }
            catch (Exception ex) { Diag.Log("LandscapeLab：查文件编号样式失败：" + ex.Message); return false; }
        }

        private static string Clean(string s)
        {
            if (s == null) return string.Empty;
            // Zero-width spaces and line, \a and \f characters are removed, and non-breaking
            // spaces become plain spaces before trimming.
            return s.Replace("\u200B", string.Empty).Replace("\u00A0", " ")
                    .Replace("\r", string.Empty).Replace("\n", string.Empty)
                    .Replace("\a", string.Empty).Replace("\f", string.Empty)
                    .Trim();
        }

        private static string Shorten(string s, int n)
        {
            if (s == null) return string.Empty;
            s = s.Replace("\r", " ").Replace("\n", " ").Replace("\a", " ").Trim();
            // With n = 5, "abcdefg" becomes "abcde…", so the result can be n + 1 characters long.
            return s.Length > n ? s.Substring(0, n) + "…" : s;
        }

        private static void Line(StringBuilder sb, string text)
        {
            sb.AppendLine(text);
        }

        private static void WriteOut(StringBuilder report, string outDir, string verdict)
        {
            try
            {
                string outPath = Path.Combine(outDir, "landscape_report.txt");
                File.WriteAllText(outPath, report.ToString(), Encoding.UTF8);
                // The .done file is written only after the report write succeeds, because a throw
                // in the first write skips this line.
                File.WriteAllText(outPath + ".done", verdict, Encoding.UTF8);
            }
            catch (Exception ex) { Diag.Log("LandscapeLab：写报告失败：" + ex.Message); }
        }
    }
}
