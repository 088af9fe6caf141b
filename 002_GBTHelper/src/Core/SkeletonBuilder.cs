/*
 * Creates a new Word document from a template and fills in its skeleton through WordBridge,
 * reporting what it did in a SkeletonReport. If the template already carries a full body, the code
 * only prefills dates and refreshes the table of contents. Otherwise it builds the date inputs,
 * body page, front matter, table of contents, back matter and page numbering itself. All of this
 * runs inside one batch-write scope. Once a document exists, a later failure is logged and stored
 * in error, but a report is still returned. The numbering rebuild can replace the document object,
 * so every later step uses the replacement.
 */
using System;
using System.Diagnostics;

namespace GBTHelper.Core
{
    //------------------------------------------------------------------------
    // SkeletonBuilder
    // Creates a brand-new document from one of the templates and builds its
    // skeleton: cover date inputs, front matter, table of contents, body
    // page, back matter and page numbering.
    //------------------------------------------------------------------------
    internal static partial class SkeletonBuilder
    {
        /// <summary>
        /// Build the skeleton for the selected template into a new document.
        /// Returns null when no document could be created; error then says why.
        /// </summary>
        public static SkeletonReport Build(TemplateInfo info, out string error, Action<string> stage = null)
        {
            // error is cleared here, but EnsureWritable also writes to it, so a later exception
            // message is stored only when that call left it null.
            error = null;
            Stopwatch sw = Stopwatch.StartNew();
            // Stays null unless the numbering rebuild runs, so full-body templates log 0 ms for
            // that phase.
            Stopwatch pg = null;
            if (info == null)
            {
                error = "未指定模板。";
                return null;
            }

            Stage(stage, "正在释放模板…");
            dynamic document;
            try
            {
                // The path returned here is opened as a new document, which is then read back as
                // the active document, so these calls must run in this order.
                string path = TemplateLibrary.Ensure(info);
                if (!WordBridge.NewDocument(path, out error))
                {
                    return null;
                }
                document = WordBridge.ActiveDocument();
                if (document == null)
                {
                    error = "新建后无法获取文档对象。";
                    return null;
                }
            }
            catch (Exception newEx)
            {
                // Any exception while creating the document ends the build with a null result,
                // just like a failed NewDocument call.
                error = "新建文档失败：" + newEx.Message;
                Diag.Log("SkeletonBuilder：" + error);
                return null;
            }

            SkeletonReport report = new SkeletonReport();
            report.Template = info.DisplayName;

            // Filled by InsertBodyPage and logged whatever the outcome, so the log line may end in
            // an empty message.
            string bodyError = null;
            // A warning text from RebuildPatchedSkeleton; it can be set even when that call
            // returns a document, which counts as a partial success.
            string rf = null;
            try
            {
                // Disposing the scope ends batch writing even on an exception, before the
                // normalizing and finishing steps that run outside it.
                using (WordBridge.BatchWriteScope(document))
                {
                    LogEnvironment(document);

                    // Drop protection up front so every write below runs
                    // against a writable document.
                    report.Unprotected = WordBridge.EnsureWritable(document, out error);
                    if (!report.Unprotected)
                    {
                        Diag.Log("SkeletonBuilder：文档不可写 —— " + error);
                    }
                    // Checked separately from the EnsureWritable result; a still-blocked document
                    // only produces a warning, and generation goes on.
                    if (IsStillBlocked(document))
                    {
                        Diag.Log("SkeletonBuilder：警告 —— 文档仍处于不可写状态，封面字段可能保持模板原话");
                    }

                    report.TrimmedBlanks = TrimTrailingFiller(document);

                    // Templates that ship a full skeleton skip the per-page generation.
                    bool fullBody = TemplateHasFullBody(document);
                    if (fullBody)
                    {
                        Diag.Log("SkeletonBuilder：模板自带完整正文骨架，跳过逐页生成");
                    }

                    Stage(stage, "正在整理封面与日期输入…");
                    if (fullBody)
                    {
                        report.DateGroups = PrefillTemplateDates(document);
                    }
                    else
                    {
                        // Paragraphs.Count comes back dynamic, so it is cast to give the range
                        // from the first paragraph to the last.
                        report.DateGroups = BuildDateInputs(document, 1, (int)document.Paragraphs.Count);
                        MarkCoverPublisher(document);
                        CoverInputs.Ensure(document);
                    }

                    if (!fullBody)
                    {
                        Stage(stage, "正在生成正文页…");
                        // The body page is added to report.Pages only after InsertFrontMatter and
                        // InsertTocField have run, so it follows any entries those calls add.
                        bool bodyOk = InsertBodyPage(document, out bodyError);
                        Diag.Log("SkeletonBuilder：正文页 —— " + bodyError);

                        Stage(stage, "正在生成前置部分…");
                        InsertFrontMatter(document, report);
                        WordBridge.NormalizeFrontTitles(document);
                        Stage(stage, "正在生成目次页…");
                        InsertTocField(document, report);
                        if (bodyOk)
                        {
                            report.Pages.Add("正文页");
                        }
                        Stage(stage, "正在生成附录…");
                        InsertBackMatter(document, report);
                        WordBridge.TrimBodyEndingLine(document);
                        try
                        {
                            // A failure here is logged and skipped, so the page number layout and
                            // the rebuild below still run.
                            WordBridge.MergeAnnexHeadings(document);
                        }
                        catch (Exception headEx)
                        {
                            Diag.Log("SkeletonBuilder：合并附录头失败：" + headEx.Message);
                        }
                        WordBridge.ApplyPageNumberLayout(document);

                        // Final numbering rebuild on the patched skeleton. Runs
                        // before MakeActive.
                        Stage(stage, "正在写入页码体系…");
                        pg = Stopwatch.StartNew();
                        // When a document comes back, it replaces the old reference so that
                        // normalizing, finishing and MakeActive work on the rebuilt document.
                        object rebuilt = WordBridge.RebuildPatchedSkeleton(document, out rf);
                        if (rebuilt != null)
                        {
                            document = rebuilt;
                            if (!string.IsNullOrEmpty(rf))
                            {
                                report.PageNumberWarning = rf;
                                Diag.Log("SkeletonBuilder：页码体系未写入 —— " + rf);
                            }
                            // TocUpdated is copied from whether a TOC field was inserted; no
                            // separate update call is made on this path.
                            report.TocUpdated = report.TocFieldInserted;
                        }
                        else
                        {
                            // With no document returned, the old reference is kept and a fallback
                            // warning is used if rf is null.
                            report.PageNumberWarning = rf ?? "文档未能恢复。";
                            Diag.Log("SkeletonBuilder：页码重建失败，文档未恢复 —— " + report.PageNumberWarning);
                        }
                        if (pg != null) { pg.Stop(); Diag.Log("SkeletonBuilder：页码重建(RebuildPatchedSkeleton) 耗时 " + pg.ElapsedMilliseconds + " ms"); }
                    }
                    else
                    {
                        Stage(stage, "正在更新目次…");
                        // Full-body templates keep their own pages, so only the existing table of
                        // contents is refreshed here.
                        report.TocUpdated = UpdateTocQuietly(document);
                    }
                    WordBridge.HideParagraphMarks();
                }
            }
            catch (Exception buildEx)
            {
                // The log gets the full exception text, while the caller sees only its Message.
                Diag.Log("SkeletonBuilder：生成过程出错：" + buildEx);
                if (error == null)
                {
                    error = "生成骨架时出错：" + buildEx.Message;
                }
            }

            // Last chance to normalize any body text that escaped the above steps.
            NormalizeBodyParagraphs(document);

            try
            {
                // Runs even after a build error; Locked is read back from the document rather than
                // taken from the returned note.
                report.LockNote = WordBridge.FinishGeneratedDocument(document);
                report.Locked = WordBridge.IsProtected(document);
            }
            catch (Exception lockEx)
            {
                report.LockNote = "生成收尾失败：" + lockEx.Message;
                Diag.Log("SkeletonBuilder：" + report.LockNote);
            }

            Diag.Log(string.Format("SkeletonBuilder：已按「{0}」生成骨架，日期选择器 {1} 个，页面：{2}", info.DisplayName, report.DateGroups, string.Join(" / ", report.Pages.ToArray())));
            // The document object can be replaced above — activate the
            // returned live document, never a stale reference.
            WordBridge.MakeActive(document);
            sw.Stop();
            long pgMs = pg != null ? pg.ElapsedMilliseconds : 0;
            Diag.Log("SkeletonBuilder：Build 总耗时 " + sw.ElapsedMilliseconds + " ms（其中页码重建 " + pgMs + " ms）");
            // A report can come back with error set, so callers need to check error as well as the
            // null result.
            return report;
        }
    }
}
