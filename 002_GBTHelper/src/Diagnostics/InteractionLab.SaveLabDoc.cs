/*
 * Runs a fixed sequence of diagnostic experiments against the active Word document through
 * late-bound COM calls and writes each outcome into one text report. Run wraps each experiment in
 * Exp or in its own try/catch, so a failure becomes a ✗ line and the later experiments still run.
 * The steps run in this order: single page insertions, anchor probes, a first snapshot, the full
 * skeleton pass, a second snapshot, and then checks for the ghost anchor paragraph. The skelP
 * buffer collects trace entries throughout. The finished report goes to WriteDump and then to
 * Reload and FlushSidecar.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace GBTHelper.Diagnostics
{
    /// <summary>
    /// InteractionLab：把 Word 对象模型调用逐条做成小粒度交互实验，
    /// 一次性定位"强类型报错"究竟出在哪条调用。
    ///
    /// 怎么用：在编辑器里打开一个含内容的 gbt-skeleton 文档，然后运行实验室。
    /// 每条实验捕获成功/失败，并保存两份修改后产物：
    ///   - gbt_lab_after_comones.docx  跑完 comones 之后的文档
    ///   - gbt_lab_after_skeleton.docx 跑完 skeleton（整轮）之后的文档
    /// </summary>
    internal static partial class InteractionLab
    {
        /// <summary>
        /// Flattens text to one line and caps it at 150 characters. Replacing "\r\n" before "\n"
        /// turns a CRLF into one space instead of leaving a stray "\r". Null becomes empty, and a
        /// 200-character input returns its first 150 characters plus "…".
        /// </summary>
        private static string Short(string text)
        {
            string singleLine = (text ?? string.Empty).Replace("\r\n", " ").Replace("\n", " ").Trim();
            return singleLine.Length <= 150 ? singleLine : singleLine.Substring(0, 150) + "…";
        }

        /// <summary>
        /// Tries SaveAs2 first and falls back to SaveAs if it throws. The first exception is
        /// discarded, and only a failure of the fallback reaches the report, so this method reports
        /// errors instead of throwing them.
        /// </summary>
        private static void SaveLabDoc(dynamic doc, string path, StringBuilder report)
        {
            try
            {
                doc.SaveAs2(path);
                report.AppendLine("  已存: " + path);
            }
            catch (Exception)
            {
                try
                {
                    doc.SaveAs(path);
                    report.AppendLine("  已存(旧接口): " + path);
                }
                catch (Exception dex)
                {
                    report.AppendLine("  保存失败: " + dex.Message);
                }
            }
        }

        internal static void Run(dynamic app)
        {
            // Trace buffer that every UiTextSplice.Log call in Run receives, including those
            // inside Exp and the final error handler.
            StringBuilder skelP = new StringBuilder();
            UiTextSplice.Log(skelP, "run-skeleton-enter");
            var report = new StringBuilder();
            report.AppendLine("==== 交互测试室 " + DateTime.Now + " ====");

            // 跑一个实验并捕获异常：实验里的动态调用会直接抛 RuntimeBinderException，
            // 所以必须在这里兜底捕获 → 这条实验记成 ✗，实验室继续跑，不回滚整轮。
            string Exp(Func<string> experiment)
            {
                try
                {
                    return experiment();
                }
                catch (Exception ex)
                {
                    // Every experiment wrapped by Exp logs under this same label, whichever page
                    // it was inserting.
                    UiTextSplice.Log(skelP, "InteractionLab/InsertPage crash: " + ex.GetType().Name + ": " + ex.Message);
                    return "✗ " + ex.GetType().Name + ": " + ex.Message;
                }
            }

            // Outer guard: an exception not caught inside, such as reading ActiveDocument with no
            // document open, records an entry failure and skips straight to the dump below.
            try
            {
                dynamic doc = app.ActiveDocument;

                // Both counts are re-read from the live document on each call, so a before/after
                // pair reflects what the call in between changed.
                int ParaCount() => Convert.ToInt32(doc.Paragraphs.Count);
                int SectionCount() => Convert.ToInt32(doc.Sections.Count);

                // 实验 1：批注功能已删除，改为"是否靠近 intro 锚点"的纯诊断实验。
                report.AppendLine("（批注功能已删除，不再写入 cmt_comments.xml）");
                report.AppendLine("-- 1) 插入'封面' YZWB/{COVER_TEMPLATE}");
                report.AppendLine("   -> " + Exp(() =>
                {
                    int before = ParaCount();
                    string msg;
                    GBTHelper.Core.SkeletonBuilder.InsertPage(doc, "cover", null, out msg);
                    // For pages 1–4 and the repeated intro, the expected result is an unchanged
                    // paragraph count. For example, 40 before and 40 after yields "✔ 段数未变（40）："
                    // followed by msg, whatever InsertPage returned.
                    return (ParaCount() == before ? "✔ 段数未变（" + before + "）：" : "✗ 段数变了：") + msg;
                }));
                report.AppendLine("-- 2) 插入'目次' YZWB/1-5TOC");
                report.AppendLine("   -> " + Exp(() =>
                {
                    int before = ParaCount();
                    string msg;
                    GBTHelper.Core.SkeletonBuilder.InsertPage(doc, "toc", null, out msg);
                    return (ParaCount() == before ? "✔ 段数未变（" + before + "）：" : "✗ 段数变了：") + msg;
                }));
                report.AppendLine("-- 3) 插入'前言' YZWB/{FOREWORD_TEMPLATE}");
                report.AppendLine("   -> " + Exp(() =>
                {
                    int before = ParaCount();
                    string msg;
                    GBTHelper.Core.SkeletonBuilder.InsertPage(doc, "foreword", null, out msg);
                    return (ParaCount() == before ? "✔ 段数未变（" + before + "）：" : "✗ 段数变了：") + msg;
                }));
                report.AppendLine("-- 4) 插入'主体开始' titleMarker");
                report.AppendLine("   -> " + Exp(() =>
                {
                    int before = ParaCount();
                    string msg;
                    GBTHelper.Core.SkeletonBuilder.InsertPage(doc, "body", null, out msg);
                    return (ParaCount() == before ? "✔ 段数未变（" + before + "）：" : "✗ 段数变了：") + msg;
                }));
                report.AppendLine("-- 5) 插入'引言'");
                report.AppendLine("   -> " + Exp(() =>
                {
                    int before = ParaCount();
                    string msg;
                    // Unlike the count-based experiments, this one judges by InsertPage's bool
                    // result and only reports the count change, e.g. "✔ 段数 40→45".
                    bool ok = GBTHelper.Core.SkeletonBuilder.InsertPage(doc, "intro", null, out msg);
                    int after = ParaCount();
                    if (!ok)
                    {
                        return "✗ " + msg;
                    }
                    return "✔ 段数 " + before + "→" + after;
                }));
                report.AppendLine("-- 6) 重复插入'引言'");
                report.AppendLine("   -> " + Exp(() =>
                {
                    int before = ParaCount();
                    string msg;
                    // A second intro insertion passes only if it leaves the paragraph count
                    // unchanged.
                    GBTHelper.Core.SkeletonBuilder.InsertPage(doc, "intro", null, out msg);
                    return (ParaCount() == before ? "✔ 段数未变（" + before + "）：" : "✗ 段数变了：") + msg;
                }));
                report.AppendLine("-- 7) 插入'参考文献' [1]");
                report.AppendLine("   -> " + Exp(() =>
                {
                    int before = ParaCount();
                    string msg;
                    // Same bool-based check as the first intro insertion, applied to the
                    // bibliography page.
                    if (!GBTHelper.Core.SkeletonBuilder.InsertPage(doc, "bibliography", null, out msg))
                    {
                        return "✗ " + msg;
                    }
                    return "✔ 段数 " + before + "→" + ParaCount();
                }));
                report.AppendLine("-- 0b) 纯样式段往返探针（只测\"样式 + 文本\"这一条件）");
                UiTextSplice.Log(skelP, "probe0b/before-resolve");
                UiTextSplice.Log(skelP, "probe0b/before-SaveOutCome");
                UiTextSplice.Log(skelP, "probe0b/after-SaveOutCome");
                // Casting to object makes this call bind at compile time instead of through the
                // dynamic binder.
                report.AppendLine("   -> " + " embedded story=" + VerifyHooks.AB_ParagraphHasEmbeddedStory(doc as object));
                UiTextSplice.Log(skelP, "probe0b/done");

                report.AppendLine("-- 8) 纯诊断：引言正文句首锚点是否病态靠近 intro…");
                string introProbe;
                try
                {
                    // Experiments 8 and 9 use their own try/catch instead of Exp, so their
                    // failures appear in the report but not in skelP.
                    GBTHelper.Core.SkeletonBuilder.Apply("intro", doc, "", null, out introProbe);
                    // Both counts are taken after Apply, so they bracket only the AB_FindParagraph
                    // call.
                    int at = PairInvariantVerifier.CountTopParagraphs(doc);
                    string label = VerifyHooks.AB_FindParagraph(doc, "用于规定船舶原理和系统" ?? string.Empty);
                    int after = PairInvariantVerifier.CountTopParagraphs(doc);
                    report.AppendLine("   -> " + label + "；插入前后段数 " + at + "→" + after + " " + introProbe);
                }
                catch (Exception ex)
                {
                    report.AppendLine("   -> ✗ " + ex.GetType().Name + ": " + ex.Message);
                }
                report.AppendLine("-- 9) 纯诊断：正文参考文献锚点是否病态靠近 intro…");
                string bibliographyProbe;
                try
                {
                    GBTHelper.Core.SkeletonBuilder.Apply("bibliography", doc, "", null, out bibliographyProbe);
                    report.AppendLine("   -> " + VerifyHooks.AB_FindParagraph(doc, @"L[1]、[2]、" ?? string.Empty) + "；" + bibliographyProbe);
                }
                catch (Exception ex)
                {
                    report.AppendLine("   -> ✗ " + ex.GetType().Name + ": " + ex.Message);
                }

                // The first snapshot is taken before the full skeleton pass so it can be compared
                // with the second file.
                SaveLabDoc(doc, Path.Combine(Path.GetTempPath(), "gbt_lab_after_comones.docx"), report);
                report.AppendLine("-- 跑 skeleton 整轮…");
                try
                {
                    GBTHelper.Core.SkeletonBuilder.Apply(doc);
                    report.AppendLine("   skeleton 返回。保底清理批注残部…");
                    GBTHelper.Core.SkeletonBuilder.GbtDiagnosticEnter(string.Empty, "run-skeleton-return");
                    GBTHelper.Core.SkeletonBuilder.GbtDiagnosticEnter(string.Empty, "comment-apply-post-guard");
                    GBTHelper.Core.SkeletonBuilder.GbtDiagnosticEnter(string.Empty, "skeleton-final-comment-guard");
                    // Reached only if Apply and all three diagnostic calls return normally.
                    // SaveLabDoc swallows its own errors, so the success line below prints even
                    // when saving failed.
                    SaveLabDoc(doc, Path.Combine(Path.GetTempPath(), "gbt_lab_after_skeleton.docx"), report);
                    report.AppendLine("   ✔ skeleton 成功");
                    UiTextSplice.Log(skelP, "run-skeleton-return after GbtDiagnosticEnter");
                }
                catch (Exception skelEx)
                {
                    UiTextSplice.Log(skelP, "run-skeleton-catch " + skelEx.GetType().Name + ": " + skelEx.Message);
                    report.AppendLine("   ✗ skeleton 仍抛: " + skelEx.GetType().Name + ": " + skelEx.Message);
                }

                // 实验②由 skeleton 试 1～2 次自然覆盖，实验室不再重复派发（避免双重 InsertPage）。
                report.AppendLine("-- 10) 定位靠近 intro 的持久幽灵段，并记录状态…");
                // The checks from here on run whether or not the skeleton pass threw, because the
                // catch above does not leave the method.
                report.AppendLine("   -> " + VerifyHooks.AB_FindParagraph(doc, "用于规定船舶原理和系统" ?? string.Empty));
                report.AppendLine("-- 11) 查看最近断点记录…");
                report.AppendLine(VerifyHooks.AB_BreakState());
                report.AppendLine("-- 12) Undo 总数：" + VerifyHooks.AB_UndoCount(doc));
                report.AppendLine("-- 13) 对幽灵锚点执行一次删除性诊断…");
                // The delete attempt runs before the re-check at step 16, so that step shows the
                // anchor's state after deletion.
                report.AppendLine(VerifyHooks.AB_DeleteParaTry(doc, "用于规定船舶原理和系统" ?? string.Empty));
                report.AppendLine("-- 16) 当前幽灵锚点状态…");
                report.AppendLine("   -> " + VerifyHooks.AB_FindParagraph(doc, "用于规定船舶原理和系统" ?? string.Empty));
                report.AppendLine("-- 17) 清空后段数为 " + PairInvariantVerifier.CountTopParagraphs(doc));
            }
            catch (Exception ex)
            {
                report.AppendLine("实验室入口失败：" + ex.GetType().Name + ": " + ex.Message);
            }

            // Runs after the outer try/catch, so a report is dumped even when the entry itself
            // failed.
            GBTHelper.Core.SkeletonBuilder.WriteDump(report.ToString());

            try
            {
                // Errors here are only logged to skelP, and the message is flattened to one line
                // the same way Short flattens text.
                GBTHelper.Core.SkeletonBuilder.Reload("", "BUILTIN:INTERACTION-REPORT", report.ToString());
                UiTextSplice.Log(skelP, "wrote BUILTIN:INTERACTION-REPORT bytes=" + report.Length);
                GBTHelper.Core.SkeletonBuilder.FlushSidecar();
                UiTextSplice.Log(skelP, "run-skeleton-end after FlushSidecar");
            }
            catch (Exception rEx)
            {
                UiTextSplice.Log(skelP, "BUILTIN:INTERACTION-REPORT ERROR " + rEx.GetType().Name
                                 + ": " + (rEx.Message ?? string.Empty).Replace("\r\n", " ").Replace("\n", " ").Trim());
            }
        }
    }
}
