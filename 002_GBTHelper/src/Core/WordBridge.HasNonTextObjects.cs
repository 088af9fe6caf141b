/*
 * Decides whether a Word range holds anything beyond plain text, and exposes a public entry for
 * paragraph text replacement. The check reads five collection counts and returns true at the first
 * non-empty one, so a plain-text range costs exactly five reads. The replacement method forwards
 * to a five-parameter overload.
 */
using System;
using Microsoft.Office.Interop.Word;
using Word = Microsoft.Office.Interop.Word;
using Microsoft.Office.Tools.Word;
using Microsoft.Office.Tools;
using Microsoft.Office.Core;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        /// <summary>
        /// 性能关键：段落只含文本时跳过非文本对象枚举（域/内容控件/超链接/
        /// 内嵌图形/公式）。任一集合无法读取时视为没有该类对象。
        /// </summary>
        private static bool HasNonTextObjects(dynamic range)
        {
            if (range == null) return false;
            try
            {
                // Each probe has its own try, so one unreadable collection is logged and counted
                // as empty without skipping the probes after it.
                try { if ((int)range.Fields.Count > 0) return true; } catch (Exception __softEx) { Diag.Log("静默忽略 [WordBridge.cs:3299 宿主不支持]：" + __softEx.Message); }
                try { if ((int)range.ContentControls.Count > 0) return true; } catch (Exception __softEx) { Diag.Log("静默忽略 [WordBridge.cs:3300 未注明原因]：" + __softEx.Message); }
                try { if ((int)range.Hyperlinks.Count > 0) return true; } catch (Exception __softEx) { Diag.Log("静默忽略 [WordBridge.cs:3301 未注明原因]：" + __softEx.Message); }
                try { if ((int)range.InlineShapes.Count > 0) return true; } catch (Exception __softEx) { Diag.Log("静默忽略 [WordBridge.cs:3302 未注明原因]：" + __softEx.Message); }
                try { if ((int)range.OMaths.Count > 0) return true; } catch (Exception __softEx) { Diag.Log("静默忽略 [WordBridge.cs:3303 未注明原因]：" + __softEx.Message); }
                return false;
            }
            catch
            {
                // Anything escaping the inner handlers, such as a failure inside Diag.Log, also
                // yields false.
                return false;
            }
        }

        public static bool ReplaceInParagraph(object doc, int paragraphNumber, string oldText, string newText)
        {
            // The dynamic cast makes overload selection happen at run time against the document's
            // actual type.
            return ReplaceInParagraph((dynamic)doc, paragraphNumber, oldText, newText, false);
        }

    }
}
