/*
 * Writes a tagged check of one Word paragraph into the report: formula counts for the paragraph
 * and the whole document, the first formula's text and end position, whether a "(n)" number lies
 * after or inside the formula markup, and the paragraph text. The position and markup probes catch
 * their own errors, so a failure there is only logged.
 */
using System;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using Word = Microsoft.Office.Interop.Word;

namespace GBTHelper.Diagnostics {
    internal static partial class InteractionLab {
        private static void VerifyFormulaPara(StringBuilder report, dynamic doc, int paraNo, string tag) {
            try {
                dynamic p = doc.Paragraphs[paraNo];
                int o = (int)p.Range.OMaths.Count;
                report.AppendLine("  [验" + tag + "] 段" + paraNo + " OMaths=" + o + " 全文OMaths=" + ((int)doc.OMaths.Count));
                if (o > 0) {
                    // Only the first formula is inspected, because Word collections are 1-based.
                    dynamic omath = p.Range.OMaths.Item(1);
                    string ft = Convert.ToString(omath.Range.Text) ?? string.Empty;
                    report.AppendLine("  [验" + tag + "] 公式文本=[" + ft.Replace("\r", string.Empty) + "]");
                    try {
                        // A zero-length range at the formula's end gives the value that
                        // Information(5) returns and the report labels as x.
                        dynamic endRange = doc.Range((int)omath.Range.End, (int)omath.Range.End);
                        double fx = Convert.ToDouble(endRange.Information(5));
                        report.AppendLine("  [验" + tag + "] 公式尾水平坐标 x=" + fx.ToString("F1"));
                    } catch (Exception xe) { Diag.Log("静默忽略 [InteractionLab.cs:375 量不到坐标不影响存亡判定]：" + xe.Message); }
                }
                try {
                    string px = Convert.ToString(p.Range.WordOpenXML) ?? string.Empty;
                    Match mEnd = Regex.Match(px, "</m:oMath>", RegexOptions.None);
                    // Only first matches are compared: "(12)" in a w:t after the first </m:oMath>
                    // counts as after the formula, and a missing match makes both flags false.
                    Match mNum = Regex.Match(px, "<w:t[^>]*>\\s*\\(\\d+\\)\\s*</w:t>", RegexOptions.None);
                    report.AppendLine("  [验" + tag + "] 编号在域后=" + (mEnd.Success && mNum.Success && mNum.Index > mEnd.Index) + " 编号在域内=" + (mEnd.Success && mNum.Success && mNum.Index < mEnd.Index));
                } catch (Exception xe) { Diag.Log("静默忽略 [InteractionLab.cs:386 XML 取不到不影响主判定]：" + xe.Message); }
                string txt = Convert.ToString(p.Range.Text) ?? string.Empty;
                // Tabs are shown as arrows so they stay visible in the report.
                report.AppendLine("  [验" + tag + "] 段文本=[" + txt.Replace("\r", string.Empty).Replace("\t", "→") + "]");
            } catch (Exception ex) {
                report.AppendLine("  [验" + tag + "] 验证异常: " + ex.Message);
            }
        }
    }
}
