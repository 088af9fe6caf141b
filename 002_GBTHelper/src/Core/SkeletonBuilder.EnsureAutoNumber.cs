/*
 * Probes a Word paragraph through COM for an automatic list number or attached shapes, and treats
 * a host that lacks these members as having none.
 */
using System;
using System.IO.Compression;

namespace GBTHelper.Core
{
    /// <summary>
    /// 纲要骨架
    /// </summary>
    internal static partial class SkeletonBuilder
    {
        private static void EnsureAutoNumber(dynamic doc, int paragraphNumber, string literalFallback)
        {
            bool hasNumber = false;
            try
            {
                // A list string that is null or only whitespace counts as no automatic number.
                hasNumber = ((string)Convert.ToString(doc.Paragraphs[paragraphNumber].Range.ListFormat.ListString) ?? string.Empty).Trim().Length > 0;
            }
            catch (Exception ex)
            {
                Diag.Log("静默忽略 [SkeletonBuilder.cs:602 宿主不提供 ListFormat（WPS）时按\"没有编号\"处理]：" + ex.Message);
            } // WPS 不提供 ListFormat：视为没有编号
            // The literal fallback text is written only when no number was found, and a null or
            // empty fallback leaves the paragraph unchanged.
            if (!hasNumber && !string.IsNullOrEmpty(literalFallback))
                WordBridge.SetParagraphText(doc, paragraphNumber, literalFallback);
        }

        private static bool HasShape(dynamic doc, int paragraphNumber)
        {
            try
            {
                if ((int)doc.Paragraphs[paragraphNumber].Range.InlineShapes.Count > 0) return true;
            }
            catch (Exception ex)
            {
                Diag.Log("静默忽略 [SkeletonBuilder.cs:624 InlineShapes 不可用时再看浮动形状]：" + ex.Message);
            }
            // With no inline shapes, floating shapes on the range are checked, and any failure
            // returns false.
            try
            {
                return (int)doc.Paragraphs[paragraphNumber].Range.ShapeRange.Count > 0;
            }
            catch
            {
                return false;
            }
        }
    }
}
