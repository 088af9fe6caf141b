/*
 * Drives a Word document through late-bound COM calls for a user-simulation diagnostic: it moves
 * the selection to the document's end, replaces found text match by match, and writes a check
 * report's issues into a log. COM failures are written to Diag.Log rather than thrown.
 */
using System;
using System.Linq;
using System.Text;

namespace GBTHelper.Diagnostics
{
    /// <summary>
    /// 模拟用户操作的诊断器：在当前打开的文档上自动执行操作，并把每一步的结果写入日志。
    /// </summary>
    internal static partial class UserSimulator
    {
        /// <summary>
        /// 把光标移到文档最后一段的末尾并选中该位置；移动失败则保留当前选择。
        /// </summary>
        private static void MoveToEnd(dynamic doc)
        {
            try
            {
                int count = (int)doc.Paragraphs.Count;
                // Word collections are 1-based, so indexing by the count gives the last paragraph.
                dynamic r = doc.Paragraphs[count].Range;
                // Collapsing to the end turns the paragraph range into a zero-length insertion
                // point.
                r.Collapse(0);   // wdCollapseEnd
                r.Select();
            }
            catch (Exception ex) { Diag.Log("静默忽略 [UserSimulator.cs:831 忽略：移动失败就用当前选择]：" + ex.Message); }
        }

        private static void FindReplace(dynamic doc, string find, string replace)
        {
            try
            {
                dynamic body = doc.Content;
                dynamic f = body.Find;
                f.ClearFormatting();
                f.Forward = true;
                f.Wrap = 1;   // wdFindContinue
                f.Text = find;
                // A successful Execute narrows the searched range to the hit, which Parent then
                // exposes.
                while ((bool)f.Execute())
                {
                    try
                    {
                        dynamic par = f.Parent;   // 命中后 Find.Parent 即命中的区域
                        par.Text = replace;
                        // After each replacement, Find is rebuilt on a fresh whole-document range,
                        // so every pass searches the full text again.
                        body = doc.Content;
                        f = body.Find;
                        f.ClearFormatting();
                        f.Forward = true;
                        f.Wrap = 1;
                        f.Text = find;
                    }
                    catch { break; }
                }
            }
            catch (Exception ex)
            {
                Diag.Log("UserSimulator：占位替换失败：" + ex.Message);
            }
        }

        private static void DumpIssues(GBTHelper.Rules.CheckReport report, StringBuilder log)
        {
            // A null report is logged the same way as an empty one.
            if (report == null || report.Issues.Count == 0) { log.AppendLine("   无问题。"); return; }
            int n = 0;
            foreach (var i in report.Issues)
            {
                n++;
                // Only the first 40 issues are written; the 41st adds the ellipsis line and stops
                // the loop.
                if (n > 40) { log.AppendLine("   …（其余略）"); break; }
                log.AppendLine("   " + n + ". [" + i.SeverityLabel + "] " + i.RuleId + " 第" + i.ParagraphNumber + "段：" + i.Message);
            }
        }
    }
}
