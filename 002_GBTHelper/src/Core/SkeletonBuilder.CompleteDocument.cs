/*
 * Fills in a Word document's standard elements in a fixed order: writability check, date inputs
 * over every paragraph, cover publisher marking and then table normalizing, cover inputs, a
 * contents field refresh, and hiding paragraph marks last. A report collects writability, date
 * groups and the contents result, and any exception gives null with the reason in error.
 */
namespace GBTHelper.Core
{
    using System;

    /// <summary>
    /// 骨架框架 —— 补齐标准要素。
    ///
    /// 补的要素：
    ///   · EnsureWritable                    （先确认文档可写，不可写时记入日志）
    ///   · BuildDateInputs                   （日期输入框）
    ///   · MarkCoverPublisher                （封面发布/印发段落打标记）
    ///   · NormalizeCoverPublisherTable      （统一封面发布表格）
    ///   · CoverInputs.Ensure                （封面输入框）
    ///   · UpdateTocField                    （目录域重算）
    ///   · HideParagraphMarks                （最后隐藏段落标记）
    /// </summary>
    internal static partial class SkeletonBuilder
    {
        /// <summary>整文要素补齐（兜底）。若文档不可写会记入日志。</summary>
        public static SkeletonReport CompleteDocument(dynamic doc, TemplateInfo info, out string error)
        {
            // Cleared first so that a null error means success to the caller.
            error = null;
            if (doc == null) { error = "没有打开的文档。"; return null; }

            var rpt = new SkeletonReport();
            try
            {
                LogEnvironment(doc);

                // 文档被保护/只读时，请求撤销和骨架插入都没用 —— 先检查并明确报出来
                rpt.Unprotected = WordBridge.EnsureWritable(doc, out string wrmsg);
                // A document that cannot be written is only logged, and the remaining steps still
                // run.
                if (!rpt.Unprotected) Diag.Log("SkeletonBuilder：文档不可写 —— " + wrmsg);

                // 1 日期输入框
                rpt.DateGroups = BuildDateInputs(doc, 1, (int)doc.Paragraphs.Count);

                // 2 封面发布段落打标记，再统一发布表格
                MarkCoverPublisher(doc);
                WordBridge.NormalizeCoverPublisherTable(doc);

                // 3 封面输入框
                CoverInputs.Ensure(doc);

                // 4 刷新目录
                rpt.TocUpdated = UpdateTocField(doc);

                // 5 最后隐藏段落标记
                WordBridge.HideParagraphMarks();

                // The report comes back even when Unprotected is false, so callers should check
                // that flag.
                return rpt;
            }
            catch (Exception ex) { error = "补齐要素失败：" + ex.Message; Diag.Log("SkeletonBuilder：" + error); return null; }
        }

        /// <summary>插入封面/附录（用户点对应按钮触发）。返回 true=成功；false 时 message 给原因。</summary>
        public static bool InsertPage(dynamic doc, string kind, out string message)
        {
            // Hands off to the overload with an extra argument, passing null for it.
            return InsertPage(doc, kind, null, out message);
        }
    }
}
