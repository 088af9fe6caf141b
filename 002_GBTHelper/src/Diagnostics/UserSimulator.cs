/*
 * Replays a full user session against the live Word host in code. It resolves a template, builds
 * the document skeleton, installs standard styles and fills the cover and header/footer
 * placeholders. It then inserts body text at an anchor paragraph, runs the feature tests in a
 * fixed order and runs the whole-document check. Finally it saves a copy and closes its documents.
 * Every step appends to one StringBuilder that Flush writes to the export folder, tagged with the
 * iteration number; early failures flush the partial log and stop.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using GBTHelper.Core;
using GBTHelper.Rules;

namespace GBTHelper.Diagnostics
{
    /// <summary>
    /// 自检：以代码方式重放一次“新建标准文件 → 生成骨架 → 普通正文 → 插图/表格/公式 →
    /// 标题级别 → 重复点击 → 全文体检（样式/域/样表）→ 保存”的全流程，不依赖截图自动化。
    /// </summary>
    internal static partial class UserSimulator
    {
        public static void Run()
        {
            // 可由环境变量 GBTHELPER_AUTORUN_ITER 指定轮次（默认 1），便于重复自检
            int iter = 1;
            string e = Environment.GetEnvironmentVariable("GBTHELPER_AUTORUN_ITER");
            // A missing, non-numeric, zero or negative value keeps the count at 1; for example "3"
            // gives 3, while "0" or "abc" gives 1.
            if (!string.IsNullOrEmpty(e) && int.TryParse(e, out int q) && q > 0) iter = q;

            string outDir = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "GBTHelper", "export");
            // A failure here is only logged, and the run carries on.
            try { Directory.CreateDirectory(outDir); } catch (Exception ex) { Diag.Log("静默忽略 [UserSimulator.cs:77 Directory.CreateDirectory(outDir) 失败]：" + ex.Message); }

            var sb = new StringBuilder();
            sb.AppendLine("════════════════════════════════════════════════════════════");
            sb.AppendLine("模拟用户全流程（第 " + iter + " 次）  " + DateTime.Now.ToString("HH:mm:ss"));
            sb.AppendLine("════════════════════════════════════════════════════════════");

            dynamic app = WordBridge.Application;
            // Flush runs before each early return, so even an aborted run leaves a report.
            if (app == null) { sb.AppendLine("✗ 无法访问宿主 Application，终止。"); Flush(outDir, iter, sb); return; }

            // —— 1. 新建 ——
            var tpl = ResolveTemplate();
            sb.AppendLine("[1] 新建标准文件 —— 模板：" + tpl.DisplayName);

            // —— 2. 生成骨架 ——
            string schemeError;
            var report = SkeletonBuilder.Build(tpl, out schemeError);
            if (report == null) { sb.AppendLine("   ✗ 生成骨架失败：" + schemeError); Flush(outDir, iter, sb); return; }

            // The skeleton is not returned as a document, so the code takes whichever document is
            // active once Build finishes.
            dynamic doc = WordBridge.ActiveDocument();
            if (doc == null) { sb.AppendLine("   ✗ 无法取得生成的文档。"); Flush(outDir, iter, sb); return; }

            {
                int started = 0; string skipped = null;
                WordBridge.EnsureStandardStyles(doc, out started, out skipped);
                sb.AppendLine("   生成成功；安装标准样式 " + started + " 个；页面："
                              + string.Join("/", report.Pages));
            }

            // —— 3. 封面 ——
            FillCover(doc, sb);

            // —— 3.5 页眉页脚占位符 ——
            FillPlaceholders(doc, sb);

            // —— 4. 正文锚点 ——
            int anchor = FindBodyAnchor(doc);
            // The anchor is found before insertion, so the logged index is the anchor's original
            // paragraph position.
            int inserted = BuildBody(doc, anchor, sb);
            sb.AppendLine("[4] 插入正文 " + inserted + " 段，锚点原在第 " + anchor + " 段。");

            // —— 5~9. 各级能力点击 ——
            TestApplyStyle(doc, sb);
            TestFormula(doc, sb);
            TestTables(doc, sb);
            TestNotes(doc, sb);
            TestFootnotes(doc, sb);
            TestLandscape(doc, sb);
            TestEndLine(doc, sb);
            TestDateGroup(doc, sb);

            // —— 13. 全文体检 ——
            try
            {
                // The try block turns a check failure into a report line, so saving and closing
                // still happen.
                CheckReport rep = CheckEngine.Run(doc, AppState.Rules);
                sb.AppendLine("[13] 全文体检：段落 " + rep.ParagraphCount + " 段；问题 " + rep.Issues.Count
                              + " 个（严重 " + rep.CountOf(Severity.Error)
                              + " / 警告 " + rep.CountOf(Severity.Warning)
                              + " / 提示 " + rep.CountOf(Severity.Info) + "）");
                DumpIssues(rep, sb);
            }
            catch (Exception ex) { sb.AppendLine("[13] 全文体检异常：" + ex.Message); }

            // —— 保存副本 + 关闭 ——
            Save(doc, outDir, iter, sb);
            // Closing comes after Save, so the copy is written before the documents go away.
            CloseOwnDocuments(app, outDir);

            // Flush comes last, so the written report includes the save and close steps.
            Flush(outDir, iter, sb);
            Diag.Log("UserSimulator：第 " + iter + " 次模拟完成");
        }
    }
}
