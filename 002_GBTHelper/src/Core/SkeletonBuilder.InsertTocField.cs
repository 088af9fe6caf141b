/*
 * Puts a table-of-contents field at the paragraph holding TocToken and records success on the
 * report. When the field shows nothing or Word's "no entries" message (Chinese or English), its
 * result is overwritten with TocHint; when insertion fails, the token paragraph gets hint text
 * instead.
 */
using System;
using System.IO.Compression;

namespace GBTHelper.Core
{
    internal static partial class SkeletonBuilder
    {
        // 目次位置插入 TOC 域；插入失败时把提示文字写回 token 段落。
        private static void InsertTocField(dynamic doc, SkeletonReport report)
        {
            int index = WordBridge.FindParagraphByText(doc, TocToken);
            // Word paragraph indexes start at 1, so zero or below means the token was not found.
            if (index <= 0) return; // 找不到 token 就保持原样
            const string tocHint =
                "（目录域未生成：请在「引用 — 目录」里插入目录，或录入章条标题后把光标放在本行按 F9）";
            if (WordBridge.InsertTocField(doc, index))
            {
                report.TocFieldInserted = true;
                // 无条目时域结果为「未找到目录项」之类的提示；若如此，改写为说明文字。
                EnsureTocHasHint(doc, index);
            }
            else
            {
                // 兜底：域插入失败时 token 段落仍在——至少把文字写回去，别留 token
                WordBridge.SetParagraphText(doc, index, tocHint);
            }
        }

        private static void EnsureTocHasHint(dynamic doc, int index)
        {
            try
            {
                string newText = SafeText(doc, index);
                // Empty text counts as no entries too.
                if (newText.Length == 0
                    || newText.IndexOf("未找到目录项", StringComparison.Ordinal) >= 0
                    || newText.IndexOf("No table of contents entries found",
                        StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    var para = doc.Paragraphs[index];
                    var pr = para.Range;
                    // Fields[1] is 1-based, so a positive count is needed first.
                    if ((int)pr.Fields.Count > 0)
                    {
                        pr.Fields[1].Result.Text = TocHint;
                        Diag.Log("SkeletonBuilder：目次暂无条目，已在域结果里写入说明文字");
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged; the inserted field and TocFieldInserted stay as set.
                Diag.Log("SkeletonBuilder：写入目次说明失败：" + ex.Message);
            }
        }
    }
}
