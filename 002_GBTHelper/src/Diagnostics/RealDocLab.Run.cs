/*
 * Runs a full rehearsal against a live Word instance through dynamic COM calls. It creates a
 * document from the baseline template, empties its body, and builds a body and two annexes. It
 * then numbers captions and runs two check-and-fix passes. If more than one annex exists, it
 * deletes the first one, then saves. Errors in these steps are only logged. Closing the document
 * and flushing output happen in the finally block, so they run even after a failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GBTHelper.Core;

namespace GBTHelper.Diagnostics
{
    /// <summary>
    /// 真实 docx 演练：用模板新建文档，搭骨架、编号、校验，最后保存。
    /// </summary>
    internal static partial class RealDocLab
    {
        public static void Run()
        {
            dynamic app = WordBridge.Application;
            dynamic doc = null;
            string outDir = Environment.GetEnvironmentVariable("GBTHELPER_AUTORUN_OUT");
            if (string.IsNullOrEmpty(outDir))
                outDir = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GBTHelper", "export");
            else
            {
                // When the variable holds a file path such as C:\out\run.log, only C:\out is kept.
                // A bare name with no directory part gives an empty result and is used unchanged.
                var d = System.IO.Path.GetDirectoryName(outDir);
                if (!string.IsNullOrEmpty(d)) outDir = d;   // 只取目录部分，日志和输出都放这里
            }

            try
            {
                Directory.CreateDirectory(outDir);

                string template = TemplateLibrary.Ensure(TemplateLibrary.StyleBaseline);
                doc = app.Documents.Add(template);

                // 搭骨架前先清空模板正文，至少留一个空段落
                try
                {
                    doc.Content.Text = string.Empty;
                    // Clearing the text can leave no paragraphs, and the skeleton steps need at
                    // least one to write into.
                    if ((int)doc.Paragraphs.Count == 0)
                        doc.Content.InsertParagraphAfter();
                }
                catch (Exception ex) { Log("清空模板正文失败：" + ex.Message); }

                Log("样式库：模板 " + Path.GetFileName(template)
                    + "，清空后 " + ((int)doc.Paragraphs.Count) + " 段");

                // ── 搭骨架 ──
                app.Selection.EndKey(6);   // wdStory

                // Building starts after the selection has been moved to the end of the story.
                BuildBody(app, doc);
                BuildAnnex(app, doc, "规范性", "附录甲的测定细则");
                BuildAnnex(app, doc, "资料性", "附录乙的编制说明");
                Log("搭建完成：" + ((int)doc.Paragraphs.Count) + " 段、" + ((int)doc.Tables.Count) + " 张表");

                // ── 批量编号 ──
                NumberAllCaptions(doc, app);
                DumpCaptions(doc, "编号结果");
                GuardChecks(doc);
                RunCheckAndFix(doc, "第一轮");
                // The second pass re-checks the document after the first pass has applied its
                // fixes.
                RunCheckAndFix(doc, "第二轮（修完再查）");

                // ── 删第一个附录 ──
                List<SkeletonBuilder.AnnexMarkInfo> annexes = GBTHelper.Core.SkeletonBuilder.ListAnnexMarks(doc);
                Log("附录清单：" + annexes.Count + " 个（" + string.Join("、", Letters(annexes)) + "）");
                // With only one annex, nothing is deleted, so at least one annex always remains.
                if (annexes.Count > 1)
                {
                    string reason = null;
                    bool ok = SkeletonBuilder.DeleteAnnexPage(doc, annexes[0].Index, out reason);
                    Log("删第一个附录：ok=" + ok + " " + reason);
                    DumpCaptions(doc, "删附录 A 之后");
                }

                // ── 完成：保存 ──
                Save(doc, outDir, "realdoc");
            }
            catch (Exception ex)
            {
                Log("演练异常：" + ex.Message);
            }
            finally
            {
                // ── 关文档 ──
                try { if (doc != null) doc.Close(0); }
                catch (Exception ex) { Log("关文档失败：" + ex.Message); }
                // Runs on every exit path, using the output directory that was already resolved.
                Flush(outDir);
            }
        }
    }
}
