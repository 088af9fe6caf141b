/*
 * Part of the static class that funnels Word COM calls. It logs, but never lifts, document
 * protection before writes, gives callers a batch scope object, and sets a paragraph's
 * page-break-before flag. It also detects Word's field-error text for unresolved style references
 * and rewrites it, and reads the trimmed text of the paragraph that FindParagraph locates for a
 * style. The COM-touching methods catch exceptions, log them through Diag.Log and return null,
 * false or an empty string instead of throwing.
 */
using System;

namespace GBTHelper.Core
{
    /// <summary>
    /// Word COM 调用的集中出口。
    /// </summary>
    internal static partial class WordBridge
    {
        /// <summary>Word 在域更新失败（如引用的样式在文档里不存在）时把"错误!文档中没有指定样式的文字。"写到落地文本。
        /// 本工具据此识别残留落地文本，并替换成标准化文案。</summary>

        /// <summary>
        /// 写入闸门占位（静默模式）。只检测保护状态并记日志，
        /// 不弹提示、不自动解除，始终返回 null。
        /// 由调用方包 using。
        /// </summary>
        public static IDisposable EditGate(dynamic doc)
        {
            // Any COM exception raised while probing protection is only logged, so callers always
            // get a gate.
            try
            {
                if (doc != null && IsProtected(doc))
                {
                    Diag.Log("WordBridge：文档受保护（" + DescribeProtection(doc) + "），本版本不再代解密码，写操作可能被 Word 拒绝");
                }
            }
            catch (Exception ex)
            {
                Diag.Log("WordBridge：EditGate 检测保护状态失败：" + ex.Message);
            }
            // A using statement on a null resource skips Dispose, so callers can wrap this safely.
            return null;
        }

        /// <summary>批量读写文档的作用域；由调用方包 using。</summary>
        public static IDisposable BatchWriteScope(dynamic doc)
        {
            return new BatchWriteScopeImpl(doc);
        }

        /// <summary>设置段落"段前分页"语义开关（paragraph.PageBreakBefore），返回是否成功。</summary>
        public static bool SetPageBreakBefore(dynamic doc, int paragraphNumber, bool value)
        {
            try
            {
                // Word's Paragraphs collection is 1-based; an out-of-range number throws and ends
                // in the catch, returning false.
                doc.Paragraphs[paragraphNumber].PageBreakBefore = value;
                return true;
            }
            catch (Exception ex)
            {
                Diag.Log("WordBridge：设置段前分页失败（第 " + paragraphNumber + " 段）：" + ex.Message);
                return false;
            }
        }

        /// <summary>判断一段落地文本是否含未解析的域错误结果（引用的样式在文档里不存在）。</summary>
        public static bool IsStyleRefError(string text)
        {
            // Ordinal substring match; null or empty text yields false.
            return !string.IsNullOrEmpty(text)
                && text.IndexOf(StyleRefErrorText, StringComparison.Ordinal) >= 0;
        }

        /// <summary>把残留的域错误落地文本替换为能看得懂的标准化文案。无匹配时原样返回。</summary>
        public static string SanitizeStyleRefError(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            if (text.IndexOf(StyleRefErrorText, StringComparison.Ordinal) < 0) return text;
            return text.Replace(StyleRefErrorText, "（引用样式未解析，请检查封面是否填写）");
        }

        public static string ReadStyleParagraphText(dynamic doc, string styleName)
        {
            try
            {
                int paragraphNumber = FindParagraph(doc, styleName, null);
                // A zero or negative result from FindParagraph is treated as not found.
                if (paragraphNumber <= 0)
                {
                    return string.Empty;
                }

                string text = GetParagraphText(doc, paragraphNumber);
                // A null paragraph text also becomes empty; otherwise surrounding whitespace is
                // trimmed, e.g. "  Title " becomes "Title".
                return string.IsNullOrEmpty(text) ? string.Empty : text.Trim();
            }
            catch (Exception ex)
            {
                Diag.Log("静默忽略 [WordBridge.cs ReadStyleParagraphText 失败]：" + ex.Message);
                return string.Empty;
            }
        }
    }
}
