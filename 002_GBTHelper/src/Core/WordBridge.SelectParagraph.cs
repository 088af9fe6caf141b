/*
 * Selects a paragraph of a late-bound Word document, compares the Information(3) value before and
 * after selecting, and scrolls the window to the range when they differ; it also reads a
 * paragraph's local style name.
 */
using System;

namespace GBTHelper.Core
{
    /// <summary>
    /// 跨版本 Word COM 桥接：编译期解析整型参数，避开后期绑定
    /// "disp_id=85 interface=_Global flags=Method|MethodInvoke" 方法服务器无响应故障。
    /// </summary>
    internal static partial class WordBridge
    {

        /// <summary>选中指定段落（编译期整型参数）。</summary>
        public static bool SelectParagraph(dynamic doc, int paragraphNumber)
        {
            try
            {
                dynamic target = doc.Paragraphs[paragraphNumber].Range;
                // -1 marks an unread value, so a failed read leaves it non-positive and skips the
                // scroll fallback below.
                int beforePage = -1;
                try { beforePage = (int)target.Information(3); }
                catch (Exception ex) { Diag.Log("静默忽略 [SelectParagraph 读目标页码失败]：" + ex.Message); }

                target.Select();

                int afterPage = -1;
                try { afterPage = (int)Application.Selection.Information(3); }
                catch (Exception ex) { Diag.Log("静默忽略 [SelectParagraph 读实际页码失败]：" + ex.Message); }

                // Example: before 4, after 7 means the selection landed elsewhere, so the view
                // scrolls to the range; the method still returns true.
                if (beforePage > 0 && afterPage > 0 && beforePage != afterPage)
                {
                    Diag.Log("WordBridge：定位第 " + paragraphNumber
                        + " 段时插入点被 Word 弹走（第 " + beforePage + " 页 → 第 " + afterPage
                        + " 页，该位置在锁定区），改为滚动视图。");
                    try { Application.ActiveWindow.ScrollIntoView(target); }
                    catch (Exception ex) { Diag.Log("WordBridge：滚动到目标段落失败：" + ex.Message); }
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any other failure, such as a bad paragraph index, returns false.
                Diag.Log("WordBridge：定位段落失败：" + ex.Message);
                return false;
            }
        }

        /// <summary>获取指定段落的样式名。</summary>
        public static string GetParagraphStyle(dynamic doc, int paragraphNumber)
        {
            try
            {
                dynamic style   = doc.Paragraphs[paragraphNumber].Style;
                // A null name and any exception both give an empty string.
                return Convert.ToString(style.NameLocal) ?? string.Empty;
            }
            catch { return string.Empty; }
        }
    }
}
