/*
 * Turns the paragraph under the Word cursor into a date-picker group by resolving its 1-based
 * index and passing it to BuildDateGroup, reporting the outcome through an out message instead of
 * throwing. The build runs inside an EditGate scope taken on the active document. A separate
 * helper reads a range's localized style name and yields null when that fails.
 */
using System;

namespace GBTHelper.Core
{
    /// <summary>
    /// 对 Word 应用/文档/段落的访问，全部走后期绑定（dynamic），不依赖任何 Office 互操作程序集版本。
    /// </summary>
    internal static partial class WordBridge
    {
        /// <summary>
        /// 把光标所在段落做成「日期选择器」日期组（点控件右侧的箭头即可选日期）。
        /// </summary>
        public static bool BuildDateGroupAtCursor(string suffix, out string message)
        {
            message = null;
            dynamic app = Application;
            if (app == null)
            {
                message = "无法访问 " + HostName + "。";
                return false;
            }

            // ActiveDocument is read first, so a failure at this point is turned into a message.
            dynamic activeDoc;
            try
            {
                activeDoc = app.ActiveDocument;
            }
            catch (Exception ex)
            {
                message = "安装日期选择器失败：" + ex.Message;
                Diag.Log("WordBridge：" + message);
                return false;
            }

            // The using block disposes the gate on every exit path, including the early returns
            // and the caught exceptions.
            using (EditGate(activeDoc))
            {
                try
                {
                    dynamic doc = app.ActiveDocument;
                    dynamic sel = app.Selection;
                    int paraIndex;
                    try
                    {
                        dynamic para = sel.Paragraphs[1];  // 光标所在段
                        // The index counts paragraphs from the document start to the end of the
                        // cursor's paragraph, e.g. a cursor in the third paragraph gives a range
                        // holding 3 paragraphs, so index 3.
                        paraIndex = (int)doc.Range(0, (int)para.Range.End).Paragraphs.Count;
                    }
                    catch
                    {
                        // If the selection has no readable paragraph, the last paragraph of the
                        // document is used instead.
                        paraIndex = (int)doc.Paragraphs.Count;
                    }

                    if (BuildDateGroup(doc, paraIndex, suffix))
                    {
                        message = "已把当前段做成「" + suffix + "」日期选择器（点控件右侧的箭头即可选日期，显示 2026-10-25 " + suffix + "）。";
                        return true;
                    }
                    message = "日期选择器安装失败，详见日志。";
                    return false;
                }
                catch (Exception ex)
                {
                    message = "安装日期选择器失败：" + ex.Message;
                    Diag.Log("WordBridge：" + message);
                    return false;
                }
            }
        }

        private static string ParagraphStyleName(object range)
        {
            // 一些老版本/换皮环境里 Range.Style 可能报错，直接吞掉返回 null
            try
            {
                dynamic s = ((dynamic)range).Style;
                try
                {
                    // NameLocal gives the style's display name; if it cannot be read, the Style
                    // value itself is converted to text.
                    return Convert.ToString(s.NameLocal);
                }
                catch
                {
                    return Convert.ToString(s);
                }
            }
            catch
            {
                return null;
            }
        }
    }
}
