/*
 * Sets up a blank Word document with the required styles and two annexes written as plain text,
 * each paragraph then styled according to its text. It lists the annex marks, previews a page
 * deletion for the second annex and for a table-of-contents page that does not exist, deletes the
 * first annex, and checks that exactly one annex remains with letter "A". Each result goes through
 * Log into the static Lines list and the debug log. The finally block closes the document without
 * saving and then calls Flush. Flush writes the report to the path in an environment variable,
 * followed by a ".done" marker.
 */
using System;
using System.Collections.Generic;
using GBTHelper.Core;

namespace GBTHelper.Diagnostics
{
    /// <summary>
    /// 删页功能实验台。
    ///
    /// 新建一个空文档，在里面造两个附录，先预览再删掉第一个附录，
    /// 然后检查剩下的附录是否自动变成「附录 A」。跑完关掉文档，把报告写盘。
    /// </summary>
    internal static class DeletePageLab
    {
        // 报告除了写调试日志以外，还在内存里留一份，最后由 Flush 统一写盘。
        private static readonly List<string> Lines = new List<string>();

        /// <summary>先搭一个合规的附录环境，再删页。</summary>
        public static void Run()
        {
            dynamic app = WordBridge.Application;
            // Starting at null lets the finally block skip Close when Documents.Add threw.
            dynamic doc = null;
            try
            {
                // ---- 0. 搭环境：新建空文档，建好规定样式，再造两个附录 ----
                doc = app.Documents.Add();

                // 先把规定样式建好，否则造出来的附录没有样式，底层认不出哪是附录。
                int applied;
                string styleError;
                WordBridge.EnsureStandardStyles(doc, true, out applied, out styleError);

                BuildTwoAnnexes(doc);

                // ---- 1. 列出附录 ----
                List<SkeletonBuilder.AnnexMarkInfo> marks = SkeletonBuilder.ListAnnexMarks(doc);
                Log("附录清单：" + marks.Count + " 个");
                for (int i = 0; i < marks.Count; i++)
                    Log("  [" + i + "] 段 " + marks[i].Index + "  字母=" + marks[i].Letter
                        + "  名称=" + marks[i].Name + "  显示=" + marks[i].Display);

                // Returning here still runs the finally block, so the document is closed and the
                // partial report is written.
                if (marks.Count < 2)
                {
                    Log("用例前提不成立：没造出两个附录");
                    return;
                }

                // ---- 2. 先只「看」：第二个附录，预计要删几页 ----
                string title, detail;
                // Only the second annex is previewed, while the first is the one deleted below, so
                // the two calls exercise different annexes.
                bool preview = SkeletonBuilder.DescribePageDeletion(doc, "annex", marks[1].Index,
                    out title, out detail);
                Log("预览（第二个附录）：ok=" + preview + "  标题=" + title + "  范围=" + detail);

                // 预览一个不存在的目次页——应该返回 False
                string tocTitle, tocDetail;
                bool preview0 = SkeletonBuilder.DescribePageDeletion(doc, "toc", 0, out tocTitle, out tocDetail);
                Log("预览（不存在的目次页）：ok=" + preview0 + "（应为 False）");

                // ---- 3. 删「第一个附录」 ----
                int before = (int)doc.Paragraphs.Count;
                string detail2;
                // marks[0].Index is the paragraph index reported by ListAnnexMarks before any
                // change, and before is captured so the log shows the paragraph count change.
                bool deleted = SkeletonBuilder.DeleteAnnexPage(doc, marks[0].Index, out detail2);
                Log("删第一个附录：ok=" + deleted + "  " + detail2 + "  段数 "
                    + before + " → " + (int)doc.Paragraphs.Count);

                // ---- 4. 验收：剩下的附录还是 A 吗 ----
                List<SkeletonBuilder.AnnexMarkInfo> after = SkeletonBuilder.ListAnnexMarks(doc);
                Log("删除后剩余附录：" + after.Count + " 个");
                for (int i = 0; i < after.Count; i++)
                    Log("  [" + i + "] 字母=" + after[i].Letter + "  名称=" + after[i].Name);

                // Passing needs both conditions: if two annexes remain, or the one left reports
                // "B", the check fails.
                Log(after.Count == 1 && after[0].Letter == "A"
                    ? "判据：剩下的附录自动变成「附录 A」 —— 通过"
                    : "判据：剩下的附录没有变成「附录 A」 —— 不通过");
            }
            catch (Exception ex)
            {
                Log("实验异常：" + ex.Message);
            }
            finally
            {
                // The close has its own try so that a failing Close still lets Flush write the
                // report.
                try
                {
                    // Word's Close with 0 discards changes, so the throwaway document is never
                    // saved.
                    if (doc != null)
                        doc.Close(0);
                }
                catch (Exception ex)
                {
                    Log("关文档失败：" + ex.Message);
                }
                Flush();
            }
        }

        /// <summary>
        /// 造两个附录：「@A 规范性附录甲…」「@A 资料性附录乙…」。
        ///
        /// 正文先整体写成纯文本，再逐段决定套什么样式。
        /// </summary>
        private static void BuildTwoAnnexes(dynamic doc)
        {
            // The final empty entry adds a trailing empty paragraph, which the styling loop leaves
            // unstyled because its trimmed length is 0.
            string[] lines = new[]
            {
                "本文件规定了×××的试验方法。",

                "@A", "规范性", "附录甲的试验方法",
                "附录甲第 1 段内容。" + new string('补', 30),
                "附录甲第 2 段内容。" + new string('补', 30),
                "附录甲第 3 段内容。" + new string('补', 30),

                "@A", "资料性", "附录乙的试验方法",
                "附录乙第 1 段内容。" + new string('补', 30),
                "附录乙第 2 段内容。" + new string('补', 30),
                "附录乙第 3 段内容。" + new string('补', 30),

                string.Empty,
            };

            // 每段后面都跟一个 \r，否则相邻的段会粘成一段。
            var sb = new System.Text.StringBuilder();
            // The 14 entries become 14 paragraphs once each gets its own \r.
            for (int i = 0; i < lines.Length; i++) { sb.Append(lines[i]); sb.Append('\r'); }
            doc.Content.Text = sb.ToString();

            int total = (int)doc.Paragraphs.Count;
            // Word's Paragraphs collection is 1-based, hence 1 through total inclusive.
            for (int para = 1; para <= total; para++)
            {
                string text = WordBridge.CleanParagraphText(WordBridge.GetParagraphText(doc, para)).Trim();
                string style = null;
                // Order matters. "本文件规定了×××的试验方法。" ends with "。", so it misses the title test and
                // gets the body style. "附录甲第 1 段内容。…" also gets the body style.
                if (text == "@A") style = "GBalritro_附录标识";
                else if (text == "规范性" || text == "资料性") style = "GBalritro_附录前";
                else if (text.EndsWith("的试验方法", StringComparison.Ordinal)) style = "GBalritro_附录标题";
                // 附录里的正文段也要套规定样式
                else if (text.Length > 0) style = "GBalritro_标准正文";

                if (style != null)
                {
                    // A failed style is logged and the loop moves on to the next paragraph.
                    try { doc.Paragraphs[para].Style = style; }
                    catch (Exception ex) { Log("套样式失败（第 " + para + " 段 / " + style + "）：" + ex.Message); }
                }
            }

            Log("用例已搭好：段数 " + (int)doc.Paragraphs.Count);
        }

        /// <summary>把一行记到报告里，同时写一行调试日志。</summary>
        private static void Log(string line)
        {
            // Lines is never cleared, so repeated Run calls in one process add to the same report.
            Lines.Add(line);
            Diag.Log("DIAG delpage：" + line);
        }


        /// <summary>把内存里的报告立刻写盘。</summary>
        private static void Flush()
        {
            // Every failure is caught and logged, so Flush never throws out of the finally block.
            try
            {
                // 写到环境变量指定的位置；没设就不写
                string path = Environment.GetEnvironmentVariable("GBTHELPER_AUTORUN_OUT");
                // With the variable unset or empty, no file is written and the report exists only
                // in the debug log.
                if (string.IsNullOrEmpty(path)) return;
                System.IO.File.WriteAllText(
                    path, string.Join("\r\n", Lines.ToArray()), System.Text.Encoding.UTF8);
                // 报告落稳之后再写 .done 标记
                System.IO.File.WriteAllText(
                    path + ".done", "ok", System.Text.Encoding.UTF8);
            }
            catch (Exception ex)
            {
                Diag.Log("DeletePageLab：写报告失败：" + ex.Message);
            }
        }
    }
}
