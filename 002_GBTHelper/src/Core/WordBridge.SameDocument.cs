/*
 * Late-bound helpers that reach a Word document only through dynamic calls: checking that an open
 * document is the expected report, overwriting a paragraph's text, and inserting a new paragraph
 * before a given one. Paragraph numbers are passed straight to Word's Paragraphs collection.
 * Failures are logged through Diag.Log and returned as false instead of being thrown.
 */
using System;

namespace GBTHelper.Core
{
    /// <summary>
    /// Word 操作微内核 —— 文档对象统一通过 <c>dynamic</c> 晚绑定调用，
    /// 不在编译期绑定到 Word 互操作类型。
    /// </summary>
    internal static partial class WordBridge
    {
        // ===== 文档身份核对 =====
        // 判「是不是同一份文档」：reportPath 有值走精确路径比较（最准，连同一份报告被打开两份也能分清），
        // 否则退回「路径为空 + Name 相同」（未保存的全新文档没有路径）。
        public static bool SameDocument(dynamic doc, string reportPath, string reportName)
        {
            if (doc == null) return false;
            string fullName;
            string name;
            // If reading FullName or Name throws, the document is treated as not matching.
            try
            {
                fullName = Convert.ToString(doc.FullName) ?? string.Empty;
                name = Convert.ToString(doc.Name) ?? string.Empty;
            }
            catch { return false; }
            // Paths match case-insensitively, but the unsaved fallback compares Name
            // case-sensitively, so "Doc1" does not match "doc1".
            if (!string.IsNullOrEmpty(reportPath))
                return string.Equals(fullName, reportPath, StringComparison.OrdinalIgnoreCase);
            return string.IsNullOrEmpty(fullName) && string.Equals(name, reportName ?? string.Empty, StringComparison.Ordinal);
        }

        // ===== 段落文本回写 =====
        public static bool SetParagraphText(dynamic doc, int paragraphNumber, string text)
        {
            try
            {
                dynamic para = doc.Paragraphs[paragraphNumber].Range;
                // Unit 1 is a character, so this pulls the range end back by one and leaves the
                // paragraph mark out of the text being replaced.
                try { para.MoveEnd(1, -1); }          // 不吞段落标记（空段落时范围无法前移，直接赋值）
                catch (Exception ex) { Diag.Log("静默忽略 [WordBridge.cs:3422 空段落时范围无法前移，直接赋值]：" + ex.Message); }
                para.Text = CleanParagraphText(text);
                return true;
            }
            catch (Exception ex)
            {
                Diag.Log("WordBridge：写段落 " + paragraphNumber + " 失败：" + ex.Message);
                return false;
            }
        }

        // ===== 在第 N 段之前插入一段文字并可选指定段落样式 =====
        public static bool InsertParagraphBefore(dynamic doc, int paragraphNumber, string text, string styleName)
        {
            try
            {
                dynamic anchor = doc.Paragraphs[paragraphNumber];
                dynamic target = anchor.Range;
                // The trailing "\r" makes the text its own paragraph, which now holds index
                // paragraphNumber while the anchor moves to paragraphNumber + 1. That is why the
                // same index is styled below.
                target.InsertBefore((text ?? string.Empty) + "\r");
            }
            catch (Exception ex) { Diag.Log("WordBridge：插入段落失败：" + ex.Message); return false; }

            if (!string.IsNullOrEmpty(styleName))
            {
                try
                {
                    doc.Paragraphs[paragraphNumber].Style = styleName;
                    try { doc.Paragraphs[paragraphNumber].Range.ParagraphFormat.Reset(); }      // 交给样式定义，避免继承前段的手动格式
                    catch (Exception ex) { Diag.Log("静默忽略 [WordBridge.cs:3461 个别宿主无 ParagraphFormat.Reset 也不影响，样式已设置]：" + ex.Message); }
                }
                catch (Exception ex)
                {
                    Diag.Log("WordBridge：段落样式 " + styleName + " 不可用（文字已插入）：" + ex.Message);
                }
            }
            // A failed style still returns true, because the text is already in the document.
            return true;
        }
    }
}
