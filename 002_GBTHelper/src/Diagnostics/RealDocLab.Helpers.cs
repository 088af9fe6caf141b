/*
 * Helpers for an end-to-end lab that drives a live Word document through late-bound calls and
 * records what happened. Every step reports through Log, which appends to the shared Lines buffer
 * and also forwards the line to Diag. Flush later writes that buffer out, so only lines logged
 * before it is called reach the report. GuardChecks and RunCheckAndFix exercise caption numbering,
 * checking and fixing on the open document, while Para and Save build sample text and persist the
 * result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GBTHelper.Core;
using GBTHelper.Rules;

namespace GBTHelper.Diagnostics
{
    /// <summary>
    /// 端到端实验室：在真实文档上演练，逐项记日志，最后汇总成一份报告。
    /// </summary>
    internal static partial class RealDocLab
    {
        /// <summary>
        /// Shared, static buffer of report lines for the partial class: Log appends to it and Flush
        /// joins it into the report file.
        /// </summary>
        private static readonly List<string> Lines = new List<string>();

        /// <summary>拼段落用的几句正文。</summary>
        private static readonly string[] Sentences =
        {
            "本文件规定了饲料添加剂中相关成分的术语和定义、技术要求及试验方法。",
            "本文件适用于配合饲料、浓缩饲料和添加剂预混合饲料中该成分的质量控制。",
            "样品经前处理后采用高效液相色谱法测定其有效成分的含量，结果以质量分数计。",
            "试验所用试剂均为分析纯，水应符合 GB/T 6682 中三级水的要求，仪器应经计量检定合格。",
            "称取适量试样置于容量瓶中，用流动相定容至刻度，经微孔滤膜过滤后供色谱分析使用。",
            "在规定的色谱条件下，待测组分与其他组分应能达到基线分离，方法的回收率应满足要求。",
        };

        private static string Para(int seed)
        {
            // The double modulo keeps the index in range for negative seeds, e.g. seed -1 gives
            // (-1 % 6 + 6) % 6 = 5, the last sentence.
            string a = Sentences[((seed % Sentences.Length) + Sentences.Length) % Sentences.Length];
            // The second sentence is two positions ahead of the first, wrapping around, so seed 5
            // pairs sentence 5 with sentence 1.
            string b = Sentences[(((seed + 2) % Sentences.Length) + Sentences.Length) % Sentences.Length];
            return a + b;
        }

        private static void Save(dynamic doc, string outDir, string name)
        {
            try
            {
                // The stamp has only hour, minute and second, so two saves of the same name within
                // one second target the same path.
                string stamp = DateTime.Now.ToString("HHmmss");
                string path = Path.Combine(outDir, name + "_" + stamp + ".docx");
                // 16 is Word's default document format, which matches the .docx extension.
                doc.SaveAs2(path, 16);
                Log("成品已存：" + path);
            }
            catch (Exception ex)
            {
                // A failed save is only logged and never rethrown, so the lab run continues.
                Log("存盘失败：" + ex.Message);
            }
        }

        private static List<string> Letters(List<SkeletonBuilder.AnnexMarkInfo> marks)
        {
            var list = new List<string>();
            for (int i = 0; i < marks.Count; i++)
            {
                // Letters keep the order of the marks list.
                list.Add(marks[i].Letter);
            }
            return list;
        }

        private static void Log(string line)
        {
            Lines.Add(line);
            Diag.Log("DIAG realdoc：" + line);
        }

        private static void Flush(string outDir)
        {
            try
            {
                string path = Path.Combine(outDir, "realdoc_report.txt");
                // Lines are joined with CRLF and written as UTF-8, replacing any earlier report in
                // the same folder.
                File.WriteAllText(path, string.Join("\r\n", Lines.ToArray()), System.Text.Encoding.UTF8);
                // The ".done" marker is written second, so it exists only if the report write
                // before it succeeded.
                File.WriteAllText(path + ".done", "ok", System.Text.Encoding.UTF8);
            }
            catch (Exception ex)
            {
                // This goes to Diag directly rather than through Log, because the buffer has
                // already been written.
                Diag.Log("RealDocLab：写报告失败：" + ex.Message);
            }
        }

        /// <summary>
        /// 守卫用例：选中一段普通正文（前一段是章标题），随后点一下「图编号」和「表编号」
        /// 两个按钮，两处都应拒绝——只要哪个返回成功，就说明光标判定太松。
        /// </summary>
        private static void GuardChecks(dynamic doc)
        {
            try
            {
                int total = (int)doc.Paragraphs.Count;
                int target = 0;
                // Word paragraphs are 1-based, so starting at 2 guarantees that i - 1 is a valid
                // preceding paragraph.
                for (int i = 2; i < total; i++)
                {
                    string style = WordBridge.GetParagraphStyle(doc, i) ?? string.Empty;
                    string prev = WordBridge.GetParagraphStyle(doc, i - 1) ?? string.Empty;
                    if (style == "GBalritro_标准正文" && prev == "GBalritro_章标题")
                    {
                        target = i;
                        break;
                    }
                }
                // A target of 0 means no body paragraph directly follows a chapter heading.
                if (target <= 0)
                {
                    Log("守卫用例：没找到合适的正文段，跳过");
                    return;
                }
                doc.Paragraphs[target].Range.Select();
                string head = WordBridge.CleanParagraphText(WordBridge.GetParagraphText(doc, target)).Trim();
                Log("守卫用例：光标放在第 " + target + " 段「" + Shorten(head, 20) + "」（普通正文）");

                string reply1;
                bool ok1 = WordBridge.NumberFigureCaption(out reply1);
                Log("  点「图编号」：ok=" + ok1 + "（应为 False）｜" + Shorten(reply1, 60));
                string reply2;
                bool ok2 = WordBridge.NumberTableCaption(out reply2);
                Log("  点「表编号」：ok=" + ok2 + "（应为 False）｜" + Shorten(reply2, 60));
                // The check passes only when both buttons return false.
                Log((!ok1 && !ok2) ? "  守卫判据：两处都拒绝了 —— 通过" : "  守卫判据：有按钮仍然改了文档 —— 不通过");
            }
            catch (Exception ex)
            {
                Log("守卫用例异常：" + ex.Message);
            }
        }

        /// <summary>对文档跑一遍体检；标题以“第一轮”开头时再跑自动修复。
        /// 输出按规则汇总计数，并给每条规则留至多两条例句。</summary>
        private static void RunCheckAndFix(dynamic doc, string title)
        {
            try
            {
                RuleSet rules = RuleSet.Load();
                CheckReport report = CheckEngine.Run(doc, rules);
                Log(title + " 体检：" + report.Issues.Count + " 条问题" + (report.Cancelled ? "（被取消）" : string.Empty));
                var byRule = new Dictionary<string, int>();
                foreach (Issue one in report.Issues)
                {
                    // Issues without a rule id are grouped under one placeholder key.
                    string key = one.RuleId ?? "(无规则号)";
                    if (!byRule.ContainsKey(key))
                    {
                        byRule[key] = 0;
                    }
                    byRule[key]++;
                }
                foreach (KeyValuePair<string, int> kv in byRule)
                {
                    Log("   " + kv.Key + " × " + kv.Value);
                }
                var sampled = new Dictionary<string, int>();
                foreach (Issue one in report.Issues)
                {
                    string key = one.RuleId ?? "(无规则号)";
                    int seen;
                    // When the key is absent, TryGetValue leaves seen at 0, so the first two
                    // issues of each rule are printed and later ones are skipped.
                    sampled.TryGetValue(key, out seen);
                    if (seen >= 2)
                    {
                        continue;
                    }
                    sampled[key] = seen + 1;
                    Log("   例·" + key + " 段" + one.ParagraphNumber + "「" + Shorten(one.Message, 70) + "」");
                }
                // Titles that do not start with "第一轮" stop after the check, so later rounds only
                // re-check the document.
                if (!title.StartsWith("第一轮", StringComparison.Ordinal))
                {
                    return;
                }
                int fixedCount = 0;
                int failCount = 0;
                foreach (Issue one in report.Issues)
                {
                    // Only issues whose decision is Report are passed to FixEngine, and skipped
                    // issues count as neither fixed nor failed.
                    if (one.Decision != RuleDecision.Report)
                    {
                        continue;
                    }
                    FixOutcome outcome = FixEngine.Apply(doc, one, rules);
                    if (outcome != null && outcome.Applied)
                    {
                        fixedCount++;
                    }
                    else
                    {
                        failCount++;
                        // Every failure is counted, but only the first 12 are logged in detail,
                        // which keeps the report short.
                        if (failCount <= 12)
                        {
                            Log("   修复失败：" + one.RuleId + " 段" + one.ParagraphNumber + " —— " + (outcome == null ? "返回 null" : outcome.Note));
                        }
                    }
                }
                Log("自动修复：" + fixedCount + " 条成功，" + (failCount > 0 ? failCount + " 条失败" : "无失败"));
            }
            catch (Exception ex)
            {
                Log(title + " 体检异常：" + ex.Message);
            }
        }

        private static string Shorten(string text, int max)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }
            // Line breaks become spaces so the text stays on one report line, e.g. with max 20, a
            // 25-character text keeps its first 20 characters plus "…".
            string flat = text.Replace("\r", " ").Replace("\n", " ").Trim();
            if (flat.Length <= max)
            {
                return flat;
            }
            return flat.Substring(0, max) + "…";
        }
    }
}
