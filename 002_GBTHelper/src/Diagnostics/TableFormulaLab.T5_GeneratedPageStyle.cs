/*
 * Builds a blank temporary document from the passed application object, installs styles and
 * inserts the intro and bibliography pages through the real generation code. It then logs the
 * style of each non-empty paragraph and checks the two heading styles. The document is closed in
 * the finally block whether the steps succeed or throw.
 */
using System;
using GBTHelper.Core;

namespace GBTHelper.Diagnostics {
    /// <summary>
    /// 诊断只在新建临时文档中写入并自行关闭。
    /// </summary>
    internal static partial class TableFormulaLab {
        // =====================================================================
        // T5 生成页样式口径：实际生成骨架后，核验生成页的段落样式
        // =====================================================================
        private static void T5_GeneratedPageStyle(dynamic app) {
            Log("==== T5 生成页样式口径 ====");
            dynamic doc = null;
            string introPrompt, biblioPrompt;

            try {
                // The document is created inside the try block, so if Add throws, doc is still
                // null when CloseDoc runs.
                doc = app.Documents.Add();
                // 直接调用被测的生成页入口：InstallStyles + InsertPage(中文页)，不复刻任何样式口径
                TableFormulaLab.InstallStyles(doc);
                SkeletonBuilder.InsertPage(doc, "intro", out introPrompt);
                Log("     引言页提示 = " + introPrompt);
                SkeletonBuilder.InsertPage(doc, "bibliography", out biblioPrompt);
                Log("     参考文献页提示 = " + biblioPrompt);

                // 逐段输出非空段落的样式名，这是生成页的真实产出，不是模拟结果
                int scanEnd = (int)ParaCount(doc);
                // Paragraph indices run from 1 to the count, which is read once before the loop.
                for (int i = 1; i <= scanEnd; i++) {
                    // Removes the trailing paragraph mark and the cell-end marker before trimming,
                    // so empty paragraphs and empty table cells are skipped.
                    string txt = (string)ParaText(doc, i).TrimEnd('\r', '\a').Trim();
                    if (txt.Length == 0) continue;
                    Log("     第 " + i.ToString() + " 段：[" + StyleOf(doc, i) + "] " + Escape(txt));
                }
                string introStyle = (string)FindParagraphStyleByText(doc, "引言");
                Log("     引言标题段样式 = " + introStyle);
                // The intro heading must match this style name exactly.
                Check("T5 引言标题样式为 GBalritro_引言标题", introStyle == "GBalritro_引言标题", "实际=" + introStyle);
                string biblioStyle = (string)FindParagraphStyleByText(doc, "参考文献");
                Log("     参考文献标题段样式 = " + biblioStyle);
                // The bibliography check passes for any style whose name contains the bibliography
                // word, and fails when no style is found (null).
                Check("T5 参考文献标题样式正确", biblioStyle != null && (!(biblioStyle.IndexOf("参考文献", StringComparison.Ordinal) < 0)), "实际=" + biblioStyle);
            } catch (Exception ex) {
                // An exception is recorded as a failure rather than passed up to the caller.
                Fail("T5 异常", ex.Message);
            } finally {
                CloseDoc(doc);
            }
        }
    }
}
