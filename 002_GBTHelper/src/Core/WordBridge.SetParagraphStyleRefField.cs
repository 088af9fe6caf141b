/*
 * Replaces the text of one Word paragraph with a STYLEREF field that shows the nearest text in a
 * given style, and can overwrite the field's displayed result with fallback text when Word returns
 * nothing or StyleRefErrorText. A failure of the insertion itself is logged and reported as false,
 * while a failed update or fallback write is only logged.
 */
using System;
using Microsoft.Win32;
using WinTask = System.Threading.Tasks.Task;

namespace GBTHelper.Core
{
    /// <summary>
    /// 页眉/页脚相关的 Word 互操作桥接层。
    /// </summary>
    internal static partial class WordBridge
    {
        /// <summary>
        /// 在指定段落位置插入一个 STYLEREF 域，显示该样式最近一段的文字。
        /// 域结果为空或为 Word 的"没有指定样式的文字"报错时，改写为 fallbackText。
        /// </summary>
        public static bool SetParagraphStyleRefField(dynamic doc, int paragraphNumber, string styleName,
                                                     string fallbackText = null)
        {
            // Word's Paragraphs collection is 1-based, so zero or a negative number is rejected
            // before the document is touched.
            if (paragraphNumber <= 0 || string.IsNullOrEmpty(styleName))
            {
                return false;
            }
            try
            {
                UnwrapParagraphControls(doc, paragraphNumber);

                dynamic targetRange = doc.Paragraphs[paragraphNumber].Range;
                try
                {
                    // Unit 1 is a character and the count is -1, so the range ends before the
                    // paragraph mark; clearing the text then keeps the paragraph and its
                    // formatting.
                    targetRange.MoveEnd(1, -1);
                }
                catch (Exception ex) { Diag.Log("静默忽略 [WordBridge.cs:6915 空段落时无法前移，直接用整段范围]：" + ex.Message); }
                targetRange.Text = string.Empty;

                // Type -1 makes the string the raw field code, and false turns off preserved
                // formatting.
                dynamic field = doc.Fields.Add(targetRange, -1,
                                               "STYLEREF \"" + styleName + "\" \\* MERGEFORMAT",
                                               false);
                if (field == null)
                {
                    return false;
                }

                try { field.Update(); }
                catch (Exception ex) { Diag.Log("WordBridge：STYLEREF 域已插入但未自动更新：" + ex.Message); }

                if (!string.IsNullOrEmpty(fallbackText))
                {
                    try
                    {
                        string cached = Convert.ToString(field.Result.Text) ?? string.Empty;
                        if (cached.Length == 0
                            || cached.IndexOf(StyleRefErrorText, StringComparison.Ordinal) >= 0)
                        {
                            // Only the cached result text changes, so a later field update
                            // recomputes it.
                            field.Result.Text = fallbackText;
                        }
                    }
                    catch (Exception ex)
                    {
                        Diag.Log("WordBridge：STYLEREF 域缓存结果写入失败（不影响域本身）：" + ex.Message);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Diag.Log("WordBridge：插入 STYLEREF 域失败（第 " + paragraphNumber + " 段）：" + ex.Message);
                return false;
            }
        }
    }
}
