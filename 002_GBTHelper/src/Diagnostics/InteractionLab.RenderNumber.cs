/*
 * Reads paragraph data from a Word document through late-bound COM calls for diagnostic probing:
 * the rendered list number, the cleaned paragraph text, and a dump of the whole WordOpenXML to
 * disk. Each helper catches its own exceptions and logs or reports them, returning empty text
 * instead, so one failing paragraph does not stop a probe run.
 */
using System;
using System.IO;
using System.Windows.Forms;

using GBTHelper.Core;
using GBTHelper.Diagnostics;

namespace GBTHelper.Diagnostics
{
    /// <summary>选区/段落探针：分析「带编号段落取不到编号」到底发生在哪一层</summary>
    internal static partial class InteractionLab
    {
        /// <summary>Range.ListFormat.ListString（renderNumber 的取法）</summary>
        private static string RenderNumber(dynamic doc, int paragraphNumber)
        {
            // Word's Paragraphs collection is 1-based; ListString is the number text Word renders,
            // read from the paragraph's range.
            try { return Convert.ToString(doc.Paragraphs[paragraphNumber].Range.ListFormat.ListString) ?? string.Empty; }
            catch (Exception ex) { Diag.Log("静默忽略 [InteractionLab.cs RenderNumber]：" + ex.Message); return string.Empty; }
        }

        private static string SafeText(dynamic doc, int paragraphNumber)
        {
            try
            {
                // Removes the paragraph mark and Word's end-of-cell marker so table-cell text
                // compares like plain text.
                return (GBTHelper.Core.WordBridge.GetParagraphText(doc, paragraphNumber) ?? string.Empty)
                    .Replace("\r", string.Empty)
                    .Replace("\a", string.Empty)
                    .Trim();
            }
            catch (Exception ex) { Diag.Log("静默忽略 [InteractionLab.cs SafeText]：" + ex.Message); return string.Empty; }
        }

        // 把文档的 WordOpenXML 整体写成文件，供脱离宿主做离线审计。
        private static void DumpOpenXml(dynamic doc, string path, System.Text.StringBuilder report)
        {
            try
            {
                string xml = Convert.ToString(doc.WordOpenXML) ?? string.Empty;
                // UTF8Encoding(false) writes the file without a byte-order mark.
                File.WriteAllText(path, xml, new System.Text.UTF8Encoding(false));
                // The reported length counts string characters, not bytes on disk.
                report.AppendLine("  XML: " + path + "（" + xml.Length + " 字符）");
            }
            catch (Exception ex) { report.AppendLine("  XML 落盘失败: " + ex.Message); }
        }
    }
}
