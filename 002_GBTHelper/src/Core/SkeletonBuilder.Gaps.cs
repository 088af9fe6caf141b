/*
 * Holds the fixed texts that skeleton generation writes into pages: fill marks, the template
 * placeholder prefix, the table-of-contents token and hint, and the GB/T 1.1—2020 lead-in
 * sentences. It also provides progress reporting and the rule for where a page of a given rank
 * goes. AnchorForRank walks the paragraphs once by rank, then falls back to page and section
 * boundaries. The second part gives InteractionLab its entry points, which forward to InsertPage
 * or CompleteDocument and write report files under the export folder. Steps recorded through
 * GbtDiagnosticEnter gather in one shared static buffer until FlushSidecar appends them to a file
 * and empties it.
 */
using System;

namespace GBTHelper.Core
{
    internal static partial class SkeletonBuilder
    {
        /// <summary>待填位置的标记。</summary>
        internal const string FillMark = "×××";

        /// <summary>模板占位段落的开头（体检由 placeholder_left 规则报出）。</summary>
        internal const string PlaceholderPrefix = "[请按实际情况修改";

        /// <summary>目次页上等着换成目录域的占位段落。</summary>
        internal const string TocToken = "__GBTHELPER_TOC__";

        /// <summary>目录域暂无条目时写进域结果的说明。</summary>
        internal const string TocHint = "（目次暂无条目：录入章条标题后，在本行右键「更新域」即可生成目次。）";

        /// <summary>GB/T 1.1—2020 规范性引用文件章的固定引导语。</summary>
        internal const string NormativeIntro =
            "下列文件中的内容通过文中的规范性引用而构成本文件必不可少的条款。其中，注日期的引用文件，"
            + "仅该日期对应的版本适用于本文件；不注日期的引用文件，其最新版本（包括所有的修改单）适用于本文件。";

        /// <summary>GB/T 1.1—2020 术语和定义章的固定引导语。</summary>
        internal const string TermsIntro = "下列术语和定义适用于本文件。";

        /// <summary>封面名称还没填时正文名称行的占位文字。</summary>
        internal const string BodyNameHint = FillMark + "（标准名称，填好封面「文件名称」后自动同步）";

        /// <summary>报告生成进度（有回调时）。</summary>
        private static void Stage(Action<string> stage, string text)
        {
            // Every stage goes to the log first, so the log holds it even when there is no
            // callback or the callback fails; a throwing callback is logged and swallowed, and
            // generation continues.
            Diag.Log("SkeletonBuilder：" + text);
            if (stage == null) return;
            try { stage(text); }
            catch (Exception ex) { Diag.Log("静默忽略 [SkeletonBuilder 进度回调失败]：" + ex.Message); }
        }

        /// <summary>
        /// 层号为 rank 的页面（目次 1 / 前言 2 / 引言 3 / 正文 4）应插在哪一段之前：
        /// 第一个层号更靠后的段落（是正文时，跨过它前面只带分节符的空段，留在前置部分的节里）；
        /// 都没有时插在最后一个层号不靠后的段落所在那页之后（到分节符或段前分页为止，否则最后一段之前），再没有就插在第 1 段之前。
        /// </summary>
        private static int AnchorForRank(dynamic doc, int rank)
        {
            // If the paragraph count can't be read, the page is inserted before paragraph 1.
            int count;
            try { count = (int)doc.Paragraphs.Count; } catch { return 1; }
            // after holds the last paragraph whose rank is known (r >= 0) and not later than rank;
            // paragraphs with a negative rank are passed over without moving it.
            int after = 0;
            for (int i = 1; i <= count; i++)
            {
                int r = RankOf(doc, i);
                if (r <= rank) { if (r >= 0) after = i; continue; }
                // Example: rank 2 with paragraph ranks 1, 1, -1, 4. Paragraphs 1 and 2 set after
                // to 2, paragraph 3 is skipped, and paragraph 4 (body) is later. If paragraph 3 is
                // a bare section break the result is 3, so the page goes before that break and
                // stays in the front-matter section; otherwise the result is 4.
                if (r == 4 && i > 1 && IsBareSectionBreak(doc, i - 1)) return i - 1;
                return i;
            }
            // With no ranked paragraph at all, the page goes before paragraph 1.
            if (after == 0) return 1;
            // Starting after the last ranked paragraph, the first paragraph that follows a section
            // end or itself starts a new page marks the end of that page. The loop stops short of
            // the last paragraph, so when no such boundary exists the anchor is count.
            for (int i = after + 1; i < count; i++)
            {
                if (WordBridge.EndsSection(doc, i - 1) || WordBridge.StartsNewPage(doc, i)) return i;
            }
            return count;
        }
    }
}

namespace GBTHelper.Core
{
    /// <summary>实验室（Diagnostics/InteractionLab）驱动骨架生成用的入口。</summary>
    internal static partial class SkeletonBuilder
    {
        /// <summary>
        /// Shared by all lab calls: GbtDiagnosticEnter appends to it, and only FlushSidecar writes
        /// it out and clears it.
        /// </summary>
        private static readonly System.Text.StringBuilder Sidecar = new System.Text.StringBuilder();

        /// <summary>按页面种类生成一页（同「整页生成」）。</summary>
        internal static bool Apply(string kind, dynamic doc, string text, TemplateInfo template, out string message)
        {
            // Returns InsertPage's success flag and passes its message back unchanged.
            return InsertPage(doc, kind, template, out message);
        }

        /// <summary>对已有文档跑一遍要素补齐（同「补齐要素」）。</summary>
        internal static void Apply(dynamic doc)
        {
            string error;
            // CompleteDocument signals failure by returning null; the lab receives that as an
            // exception carrying the error text.
            if (CompleteDocument(doc, null, out error) == null) throw new InvalidOperationException(error);
        }

        /// <summary>记下实验室走到了哪一步。</summary>
        internal static void GbtDiagnosticEnter(string scope, string point)
        {
            // Each line is a millisecond time stamp followed by scope/point, and a null or empty
            // scope leaves just the point. For example, scope "publish" with point "a.txt" gives
            // "12:00:00.123 publish/a.txt".
            Sidecar.AppendLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + (string.IsNullOrEmpty(scope) ? string.Empty : scope + "/") + point);
        }

        /// <summary>把实验报告写到导出目录的 interaction_dump.txt。</summary>
        internal static void WriteDump(string report)
        {
            // Overwrites any earlier dump; a null report writes an empty file.
            System.IO.File.WriteAllText(System.IO.Path.Combine(AppPaths.ExportDir, "interaction_dump.txt"), report ?? string.Empty, System.Text.Encoding.UTF8);
        }

        /// <summary>以 key 为名发布一份报告（导出目录下，key 里的冒号换成下划线）。</summary>
        internal static void Reload(string folder, string key, string content)
        {
            // An empty folder argument means the export folder.
            string dir = string.IsNullOrEmpty(folder) ? AppPaths.ExportDir : folder;
            // Both ':' and '/' become '_', so a key like "run:a/b" gives run_a_b.txt in the folder
            // rather than a subfolder path.
            string name = key.Replace(':', '_').Replace('/', '_') + ".txt";
            System.IO.File.WriteAllText(System.IO.Path.Combine(dir, name), content ?? string.Empty, System.Text.Encoding.UTF8);
            // Records the published file name among the lab steps.
            GbtDiagnosticEnter("publish", name);
        }

        /// <summary>把记下的步骤落到 interaction_steps.txt 并清空。</summary>
        internal static void FlushSidecar()
        {
            // Appends rather than overwrites, so steps from successive flushes accumulate in one
            // file; the buffer is cleared only after the write returns.
            System.IO.File.AppendAllText(System.IO.Path.Combine(AppPaths.ExportDir, "interaction_steps.txt"), Sidecar.ToString(), System.Text.Encoding.UTF8);
            Sidecar.Clear();
        }
    }
}
