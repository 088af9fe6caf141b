/*
 * Strips content-control wrappers from one Word paragraph while keeping its text, taking the first
 * control in the paragraph's range on each pass. It stops at a control tagged StdName, a control
 * reaching outside the paragraph, or any interop failure, logs through Diag, and returns how many
 * layers it removed.
 */
using System;

namespace GBTHelper.Core
{
    /// <summary>
    /// 把所有 Office.Interop.Word 调用收在一处。
    /// </summary>
    internal static partial class WordBridge
    {
        public static int UnwrapParagraphControls(object doc, int paragraphNumber)
        {
            // Word paragraph numbers start at 1, so zero or a negative number returns 0 without
            // touching the document.
            if (paragraphNumber <= 0) return 0;
            int removed = 0;
            try
            {
                // Each pass removes at most one control, capping the work at four layers per call.
                for (int pass = 0; pass < 4; pass++)
                {
                    dynamic para;
                    int count;
                    try
                    {
                        // The range and count are read again each pass so they reflect the
                        // previous deletion.
                        para = ((dynamic)doc).Paragraphs[paragraphNumber].Range;
                        count = (int)para.ContentControls.Count;
                    }
                    catch
                    {
                        return removed;
                    }
                    if (count <= 0) return removed;

                    dynamic cc = para.ContentControls[1];
                    string tag = string.Empty;
                    try { tag = (Convert.ToString(cc.Tag) ?? string.Empty).Trim(); }
                    catch (Exception ex) { Diag.Log("静默忽略 [WordBridge.cs:7016 取不到 tag 按\"非本插件控件\"处理]：" + ex.Message); }
                    // A StdName-tagged control is kept and ends the loop.
                    if (string.Equals(tag, "StdName", StringComparison.OrdinalIgnoreCase)) return removed;

                    int cs, ce, ps, pe;
                    try { cs = (int)cc.Range.Start; ce = (int)cc.Range.End; ps = (int)para.Start; pe = (int)para.End; }
                    catch { return removed; }
                    // For example, a control spanning 10–50 inside a paragraph spanning 20–40 is
                    // left in place.
                    if (cs < ps || ce > pe)
                    {
                        Diag.Log("WordBridge：第 " + paragraphNumber + " 段的内容控件跨段落，未拆壳");
                        return removed;
                    }
                    // Passing false to Delete removes only the control shell and leaves its text.
                    try { cc.Delete(false); removed++; }
                    catch (Exception ex) { Diag.Log("WordBridge：拆内容控件外壳失败（第 " + paragraphNumber + " 段）：" + ex.Message); return removed; }
                }
            }
            catch (Exception ex) { Diag.Log("WordBridge：拆内容控件外壳异常：" + ex.Message); }
            if (removed > 0) Diag.Log("WordBridge：第 " + paragraphNumber + " 段已拆掉 " + removed + " 层内容控件外壳（文字保留）");
            return removed;
        }
    }
}
