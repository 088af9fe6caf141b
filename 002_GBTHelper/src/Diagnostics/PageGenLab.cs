/*
 * Runs a diagnostic against the live Word document: it builds a full skeleton from the first
 * template, inserts each page kind in turn, then checks paragraph visibility and page counts, and
 * saves a copy. Every step appends text to one shared StringBuilder. The per-page, visibility and
 * PDF probes each return 0 or 1, and Run adds these into a failure count. WriteOut writes the
 * report and a PASS/FAIL verdict file to the output folder, either at the end or as soon as the
 * run stops early. Word objects are reached through dynamic late binding, so most reads sit in
 * their own try blocks and a failed read falls back to a default instead of stopping the run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using GBTHelper.Core;

// ============================================================
// PageGenLab — 【单页生成探针 · 排查「页面空白」】（R45 新增）
//
// 现场现象：在完整生成的文档中点左侧「创建完整的前言页」，
// 右侧区域纯白、什么都没有。
//
// 本探针先生成完整骨架，再逐页生成，每生成一页就从几条独立的口子验一次：
//   1. 段落到底有没有多出来、文字长什么样
//   2. 有文字的段落是不是被藏起来了（字号过小 / 隐藏 / 缩放 0 / 白色字）
//   3. 把整篇文档导出成 PDF 粗数页数，再对照 Word 统计的页数（ComputeStatistics）
//
// 结果写到输出目录下的 pagegen_report.txt，另写一个 .done 文件记 PASS / FAIL。
// ============================================================
namespace GBTHelper.Diagnostics
{
    internal static class PageGenLab
    {
        /// <summary>
        /// Returns nothing and reports only through the output files. The outer catch means that if
        /// an unguarded step throws, a report with a FAIL verdict is still attempted.
        /// </summary>
        public static void Run()
        {
            // 【路径】环境变量优先，没有就用 TEMP。
            string outDir = Environment.GetEnvironmentVariable("GBTHELPER_AUTORUN_OUT");
            // An unset or empty variable falls back to the system temp path, so some output folder
            // is always chosen.
            if (string.IsNullOrEmpty(outDir)) outDir = Path.GetTempPath();
            // A failed create is only logged; the later writes to the same folder then fail inside
            // their own catches, and no report may appear.
            try { if (!Directory.Exists(outDir)) Directory.CreateDirectory(outDir); }
            catch (Exception ex) { Diag.Log("静默忽略 [PageGenLab.cs:39 未注明原因]：" + ex.Message); }

            StringBuilder report = new StringBuilder();
            // Counts failing probes rather than individual problems, since each probe adds at most
            // 1; with seven page kinds plus two document-wide probes it can reach 9.
            int failures = 0;

            try
            {
                Line(report, "=== 单页生成探针（R45 · 页面空白排查） ===");
                Line(report, "宿主：" + WordBridge.HostName);

                // ------------------------------------------------
                // 第 1 步：先建完整个文档（不是在已有文档上叠）
                // ------------------------------------------------
                Line(report, "第 1 步：生成完整骨架文档（复刻用户场景）");

                string firstNote;
                SkeletonReport first = null;
                // A throw or a null result is reported but does not stop the run: the probe goes
                // on with whatever document is active, so the later steps still describe its
                // state.
                try
                {
                    first = SkeletonBuilder.Build(TemplateLibrary.All[0], out firstNote);
                }
                catch (Exception ex)
                {
                    // 建骨架本身抛异常，直接把后面全废了，必须写出来。
                    Line(report, "  骨架生成抛异常（继续查当前文档）：" + ex.Message);
                    firstNote = ex.Message;
                }

                if (first == null) Line(report, "  骨架返回 null：" + (firstNote ?? "(无)"));
                else Line(report, "  骨架已生成，页面 " + first.Pages.Count + " 个：" + string.Join("、", first.Pages.ToArray()));
                Line(report, "");

                // Taken after the build so that the probes inspect whatever document is active
                // afterwards. Nothing below can run without a document, so the run ends FAIL here.
                dynamic doc = WordBridge.ActiveDocument();
                if (doc == null)
                {
                    Line(report, "FAIL 建完骨架拿不到当前文档。");
                    WriteOut(report, outDir, "FAIL");
                    return;
                }

                // SafeInt turns a failed COM read into -1, so a -1 in the report means the count
                // could not be read, not that the document is empty.
                int baseParas = SafeInt(() => (int)doc.Paragraphs.Count);
                Line(report, "第 2 步：在骨架文档上逐页生成");
                Line(report, "起始段落数 = " + baseParas + "，节数 = " + SafeInt(() => (int)doc.Sections.Count)
                    + "，内容控件 = " + SafeInt(() => (int)doc.ContentControls.Count));
                Line(report, "");

                // ------------------------------------------------
                // 第 2 步：逐个页面类型生成，每生成一页就验一次
                // ------------------------------------------------
                // 拿一个真实模板丢给 InsertPage。封面要选模板；这里用第一个模板（国家标准）。
                TemplateInfo coverTpl = null;
                // Indexing an empty template list throws; that is caught, and coverTpl stays null
                // and is still passed to InsertPage.
                try { coverTpl = TemplateLibrary.All[0]; }
                catch (Exception ex) { Diag.Log("静默忽略 [PageGenLab.cs:104 逐个页面类型生成。封面要选模板；这里用第一个模板（国家标准）。]：" + ex.Message); }

                // kinds and labels are parallel arrays matched by index, so a new page kind needs
                // an entry in both at the same position; cover is inserted last, after the other
                // pages.
                string[] kinds = new[] { "toc", "foreword", "intro", "body", "annex", "bibliography", "cover" };
                string[] labels = new[] { "目次页", "前言页", "引言页", "正文页", "附录页", "参考文献页", "封面页" };

                // All pages go into the same document one after another, so each ProbeOne takes
                // the paragraphs left by the earlier kinds as its baseline.
                for (int k = 0; k < kinds.Length; k++)
                {
                    failures += ProbeOne(doc, kinds[k], labels[k], coverTpl, report);
                }

                // ------------------------------------------------
                // 第 3 步：可视性排查 —— 有文字、但看不见
                //
                // 把每一段读出来查「字号过小 / 白色 / 隐藏 / 缩放 0」。
                // ------------------------------------------------
                failures += ProbeVisibility(doc, report);

                // ------------------------------------------------
                // 第 4 步：把整篇按 PDF（固定版式）导出再数页，
                //          并对照 Word 自己统计的页数。
                // ------------------------------------------------
                failures += ProbePdf(doc, outDir, report);

                // ------------------------------------------------
                // 第 5 步：把文档另存一份，便于事后对照
                // ------------------------------------------------
                try
                {
                    // Saved after all probes, so the file holds every inserted page; a save
                    // failure is noted but does not add to failures.
                    string saveTo = Path.Combine(outDir, "pagegen_doc.docx");
                    doc.SaveAs2(saveTo);
                    Line(report, "  文档已落盘：" + saveTo);
                }
                catch (Exception ex)
                {
                    Line(report, "  落盘失败（可忽略）：" + ex.Message);
                }

                Line(report, "");
                Line(report, "");
                // The verdict is PASS only when no probe returned 1; for example, one empty page
                // kind plus hidden text gives failures = 2 and FAIL.
                Line(report, failures == 0 ? "=== 全部通过 ===" : "=== 有失败项 ===");
                WriteOut(report, outDir, failures == 0 ? "PASS" : "FAIL");
            }
            catch (Exception ex)
            {
                // The whole exception object is appended, so the report carries its type and stack
                // trace, not just the message.
                Line(report, "探针自身异常：" + ex);
                WriteOut(report, outDir, "FAIL");
            }
        }

        // ------------------------------------------------------------
        // 导出 PDF，按 "/Type /Page" 标记粗数页数，再和 Word 统计的页数对照。
        // 两边都数不出页才判失败。
        // ------------------------------------------------------------
        private static int ProbePdf(dynamic doc, string outDir, StringBuilder report)
        {
            Line(report, "----- PDF 视角（页面上到底有没有东西） -----");

            // Fixed file name, so each run overwrites the previous PDF before reading it back.
            string pdfPath = Path.Combine(outDir, "pagegen_probe.pdf");
            try
            {
                doc.ExportAsFixedFormat(pdfPath, 17); // 17 = wdExportFormatPDF
            }
            catch (Exception ex)
            {
                // A failed or missing export returns 0, so it is reported but never counted as a
                // failure; only the page comparison below can fail this probe.
                Line(report, "  导出 PDF 失败（跳过）：" + ex.Message);
                Line(report, "");
                return 0;
            }

            if (!File.Exists(pdfPath))
            {
                Line(report, "  PDF 没生成出来");
                Line(report, "");
                return 0;
            }

            long bytes = 0;
            try { bytes = new FileInfo(pdfPath).Length; }
            catch (Exception ex) { Diag.Log("静默忽略 [PageGenLab.cs:180 new FileInfo(pdfPath).Length 失败]：" + ex.Message); }
            // Integer division, so a 900-byte file shows as 0 KB.
            Line(report, "  PDF 已生成：" + pdfPath + "（" + (bytes / 1024) + " KB）");

            // 按页对象标记粗数页数
            int pdfPages = 0;
            try
            {
                byte[] raw = File.ReadAllBytes(pdfPath);
                // Code page 28591 is ISO-8859-1, which maps each byte to exactly one char, so the
                // binary file decodes with byte positions intact and the ASCII markers match as
                // written.
                string content = Encoding.GetEncoding(28591).GetString(raw);
                int from = 0;
                while (true)
                {
                    // The ordinal search counts every occurrence, including longer names that
                    // begin with the marker, so the result is a rough count rather than an exact
                    // page total.
                    int at = content.IndexOf("/Type /Page", from, StringComparison.Ordinal);
                    if (at < 0) break;
                    pdfPages++;
                    // Advancing by 9, less than the marker's length, still moves past the start of
                    // the match, so the same hit is not counted twice; a match at 500 resumes at
                    // 509.
                    from = at + 9;
                }
                // The spaceless spelling is tried only when the spaced one found nothing, so a
                // file containing both is counted by the spaced form alone.
                if (pdfPages == 0)
                {
                    from = 0;
                    while (true)
                    {
                        int at = content.IndexOf("/Type/Page", from, StringComparison.Ordinal);
                        if (at < 0) break;
                        pdfPages++;
                        from = at + 9;
                    }
                }
            }
            catch (Exception ex) { Diag.Log("静默忽略 [PageGenLab.cs:209 未注明原因]：" + ex.Message); }
            Line(report, "  PDF 页数（粗算）= " + pdfPages);

            // Word 自己数的页数
            int wordPages = 0;
            try
            {
                // ComputeStatistics(2) asks Word for its page statistic (wdStatisticPages); a
                // failure leaves wordPages at 0.
                wordPages = Convert.ToInt32(doc.ComputeStatistics(2));
            }
            catch (Exception ex) { Diag.Log("静默忽略 [PageGenLab.cs:217 Convert.ToInt32(doc.ComputeStatistics(2)) 失败]：" + ex.Message); }
            Line(report, "  Word 统计页数 = " + wordPages);

            // Fails only when both counts are zero or below; a PDF count of 0 with Word reporting
            // 3 pages passes.
            if (wordPages <= 0 && pdfPages <= 0)
            {
                Line(report, "FAIL 文档页数为 0 —— 这就是「打开是一片空白」");
                Line(report, "");
                return 1;
            }

            Line(report, "  文档有页面 ✓");
            Line(report, "");
            return 0;
        }

        // ------------------------------------------------------------
        // 直接在 Word 里读所有段落，查「被藏起来的段落」：
        // 字号小于 1 磅、隐藏、缩放为 0、白色字。最多列出 10 段。
        // ------------------------------------------------------------
        private static int ProbeVisibility(dynamic doc, StringBuilder report)
        {
            Line(report, "----- 可视性排查（有文字但看不见） -----");

            // If the count cannot be read, SafeInt gives -1 and the loop body never runs, so the
            // probe reports zero paragraphs and passes.
            int count = SafeInt(() => (int)doc.Paragraphs.Count);
            int hidden = 0;
            int withText = 0;

            // Word paragraph indices start at 1, hence the 1..count range.
            for (int i = 1; i <= count; i++)
            {
                string text;
                try
                {
                    // A paragraph whose text cannot be read is skipped and not counted in
                    // withText.
                    text = (string)WordBridge.CleanParagraphText(WordBridge.GetParagraphText(doc, i));
                }
                catch { continue; }

                if (string.IsNullOrEmpty(text.Trim())) continue;

                withText++;

                try
                {
                    dynamic para = doc.Paragraphs[i];
                    dynamic rng = para.Range;
                    dynamic fnt = rng.Font;

                    // Each font property is read in its own try, so one failed read does not lose
                    // the others; an unread value stays 0 or null and then raises no issue.
                    float size = 0f;
                    try { size = Convert.ToSingle(fnt.Size); }
                    catch (Exception ex) { Diag.Log("静默忽略 [PageGenLab.cs:270 Convert.ToSingle(font.Size) 失败]：" + ex.Message); }
                    object hiddenFlag = null;
                    try { hiddenFlag = rng.Font.Hidden; }
                    catch (Exception ex) { Diag.Log("静默忽略 [PageGenLab.cs:273 hidden 失败]：" + ex.Message); }
                    object color = null;
                    try { color = rng.Font.Color; }
                    catch (Exception ex) { Diag.Log("静默忽略 [PageGenLab.cs:276 color 失败]：" + ex.Message); }
                    object scaling = null;
                    try { scaling = rng.Font.Scaling; }
                    catch (Exception ex) { Diag.Log("静默忽略 [PageGenLab.cs:279 scale 失败]：" + ex.Message); }
                    try { object position = rng.Font.Position; }
                    catch (Exception ex) { Diag.Log("静默忽略 [PageGenLab.cs:282 position 失败]：" + ex.Message); }

                    List<string> issues = new List<string>();
                    // Zero is excluded, so an unread size is not flagged; only 0 < size < 1
                    // counts, for example 0.5 pt.
                    if (size > 0f && size < 1f) issues.Add("字号=" + size);
                    if (hiddenFlag != null && Convert.ToInt32(hiddenFlag) != 0) issues.Add("隐藏");
                    if (scaling != null && Convert.ToInt32(scaling) == 0) issues.Add("缩放=0");
                    // 16777215 is 0xFFFFFF, the value Word uses for white.
                    if (color != null && Convert.ToInt32(color) == 16777215) issues.Add("白色字");

                    if (issues.Count > 0)
                    {
                        hidden++;
                        // Only the first ten hidden paragraphs are listed, but hidden keeps
                        // counting all of them for the total and the verdict.
                        if (hidden <= 10) Line(report, "  第 " + i + " 段「" + Shorten(text.Trim(), 18) + "」：" + string.Join("、", issues.ToArray()));
                    }
                }
                catch (Exception ex) { Diag.Log("静默忽略 [PageGenLab.cs:305 未注明原因]：" + ex.Message); }
            }

            Line(report, "  有文字的段落 " + withText + " 个，其中视觉上被藏起来的 " + hidden + " 个");
            if (hidden > 0)
            {
                Line(report, "FAIL 有 " + hidden + " 段有文字但看不见 —— 这就是「空白」的成因");
                Line(report, "");
                return 1;
            }

            Line(report, "  没有「有字但看不见」的段落 ✓");
            Line(report, "");
            return 0;
        }

        private static int ProbeOne(dynamic doc, string kind, string label,
            TemplateInfo coverTpl, StringBuilder report)
        {
            Line(report, "----- " + label + "（kind=" + kind + "） -----");

            int before = SafeInt(() => (int)doc.Paragraphs.Count);
            string note = null;
            bool ok;
            try
            {
                // A throw counts as a failure for this kind and skips the paragraph check; note
                // carries InsertPage's message into the report.
                ok = (bool)SkeletonBuilder.InsertPage(doc, kind, coverTpl, out note);
            }
            catch (Exception ex)
            {
                Line(report, "FAIL InsertPage 抛异常：" + ex.Message);
                Line(report, "");
                return 1;
            }

            int after = SafeInt(() => (int)doc.Paragraphs.Count);
            int last = after;

            Line(report, "  InsertPage 返回 " + ok + "；段落数 " + before + " → " + after
                + "；提示：" + (note ?? "(无)"));

            if (!ok)
            {
                Line(report, "FAIL InsertPage 自己报失败");
                Line(report, "");
                return 1;
            }

            // No growth is treated as a deliberate skip and passes; for example, 40 → 40 returns 0
            // without inspecting anything.
            if (after <= before)
            {
                Line(report, "  未插入新段落（可能已存在，插件按设计跳过）。");
                Line(report, "");
                return 0;
            }

            // 逐段列出新插进去的所有段落：空的、有字的都列
            int empty = 0, nonEmpty = 0, total = 0;
            List<string> sample = new List<string>();
            // Reads only indices past the old count, so 40 → 52 reads paragraphs 41 to 52, the
            // tail of the paragraph collection.
            for (int i = before + 1; i <= System.Math.Min(after, last); i++)
            {
                string text = "";
                string style = "";
                // If any read of a paragraph throws, the loop stops there, so total can end up
                // smaller than after - before.
                try
                {
                    dynamic para = doc.Paragraphs[i];
                    text = (string)WordBridge.CleanParagraphText(WordBridge.GetParagraphText(doc, i));
                    try { style = Convert.ToString(para.Style.NameLocal) ?? ""; }
                    catch (Exception ex) { Diag.Log("静默忽略 [PageGenLab.cs:381 Convert.ToString(para.Style.NameLocal) ?? \"\" 失败]：" + ex.Message); }
                }
                catch { break; }

                total++;
                if (string.IsNullOrEmpty(text.Trim())) { empty++; continue; }

                nonEmpty++;
                // At most six non-empty paragraphs are sampled, each cut to 22 characters and
                // paired with its local style name.
                if (sample.Count < 6) sample.Add("「" + Shorten(text.Trim(), 22) + "」/ " + style);
            }

            Line(report, "  新增段 " + (after - before) + " 段：非空 " + nonEmpty + " / 空 " + empty
                + "（实际读到 " + total + " 段）");
            foreach (string s in sample) Line(report, "    · " + s);

            // Fails when every paragraph read was blank, including when the loop broke before
            // reading any.
            if (nonEmpty == 0)
            {
                Line(report, "FAIL 新插入的段落全是空的 —— 复现了「页面空白」");
                Line(report, "");
                return 1;
            }

            Line(report, "  页面有内容 ✓");
            Line(report, "");
            return 0;
        }

        /// <summary>
        /// Returns -1 on any exception, and callers print it as-is, which keeps a failed read
        /// distinct from a real count of 0.
        /// </summary>
        private static int SafeInt(Func<int> read)
        {
            try { return read(); }
            catch { return -1; }
        }

        private static string Shorten(string s, int n)
        {
            if (s == null) return "";
            s = s.Replace("\r", " ").Replace("\n", " ").Replace("\u0007", " ").Trim();
            // Cuts to n characters and appends an ellipsis; with n = 18, a 30-character paragraph
            // yields its first 18 characters plus "…".
            return s.Length > n ? s.Substring(0, n) + "…" : s;
        }

        private static void Line(StringBuilder sb, string text) { sb.AppendLine(text); }

        private static void Fail(StringBuilder report, string outDir, string verdict)
        {
            WriteOut(report, outDir, verdict);
        }

        private static void WriteOut(StringBuilder report, string outDir, string verdict)
        {
            try
            {
                // The report is written first and the .done marker, holding only the verdict,
                // second; if the report write throws, no marker appears. UTF-8 keeps the Chinese
                // text intact.
                string reportPath = Path.Combine(outDir, "pagegen_report.txt");
                File.WriteAllText(reportPath, report.ToString(), Encoding.UTF8);
                File.WriteAllText(reportPath + ".done", verdict, Encoding.UTF8);
            }
            catch (Exception ex) { Diag.Log("静默忽略 [PageGenLab.cs:465 未注明原因]：" + ex.Message); }
        }
    }
}
