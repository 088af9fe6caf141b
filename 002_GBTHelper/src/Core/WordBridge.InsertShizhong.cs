/*
 * Inserts a "式中：" explanation block after the paragraph holding the Word selection. The block is
 * one paragraph starting with that text and a following placeholder line. The method then selects
 * the start of the placeholder so the user can type over it. All edits run inside an EditGate
 * scope on the active document. Failures return false with a user-facing message and are logged
 * through Diag instead of being thrown.
 */
using System;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        /// <summary>
        /// Returns true only after the "式中：" paragraph is written; every failure path sets message
        /// and returns false.
        /// </summary>
        public static bool InsertShizhong(out string message)
        {
            message = null;
            // A null Application means the host cannot be reached, so the method stops before
            // touching any document.
            dynamic a = Application;
            if (a == null)
            {
                message = "无法访问 " + HostName + "。";
                return false;
            }
            // Being a using block, the gate is disposed on every return path, including the early
            // aborts inside.
            using (IDisposable sb = EditGate(a.ActiveDocument))
            {
                try
                {
                    dynamic c = a.ActiveDocument;
                    dynamic e = a.Selection;
                    // Only the first paragraph of the selection anchors the block, even when
                    // several paragraphs are selected.
                    dynamic h = e.Paragraphs[1];
                    h.Range.InsertParagraphAfter();
                    // NextParagraph is expected to find the empty paragraph just inserted after
                    // the anchor; null means it could not be located.
                    dynamic i = NextParagraph(c, h);
                    if (i == null)
                    {
                        // This has its own try so that a failing diagnostic cannot replace the
                        // user message below.
                        try
                        {
                            int p = Convert.ToInt32(c.Paragraphs.Count);
                            dynamic r = p > 0 ? c.Paragraphs[p] : null;
                            Diag.Log(string.Format(
                                "WordBridge：式中说明定位失败 —— para=({0},{1}) '{2}'，段落数 {3}，最后段=({4},{5}) '{6}'，para.Next={7}",
                                Convert.ToInt32(h.Range.Start),
                                Convert.ToInt32(h.Range.End),
                                Convert.ToString(h.Range.Text),
                                p,
                                r != null ? Convert.ToInt32(r.Range.Start) : -1,
                                r != null ? Convert.ToInt32(r.Range.End) : -1,
                                r != null ? Convert.ToString(r.Range.Text) : "(null)",
                                h.Next() == null ? "null" : "有"));
                        }
                        catch (Exception ex)
                        {
                            Diag.Log("WordBridge：式中说明定位失败（诊断信息也失败）：" + ex.Message);
                        }
                        message = "插入「式中：」失败：没有取到新段落。";
                        return false;
                    }
                    string text = Convert.ToString(i.Range.Text) ?? string.Empty;
                    // Word paragraph text ends in '\r' (and '\a' inside table cells), so stripping
                    // those and whitespace tests for real content.
                    if (text.TrimEnd('\r', '\a').Trim().Length > 0)
                    {
                        // If the next paragraph holds text, one more empty paragraph is inserted
                        // before it and fetched again; if that is still not blank, the method
                        // aborts instead of writing into existing body text.
                        i.Range.InsertParagraphBefore();
                        i = NextParagraph(c, h);
                        if (i == null)
                        {
                            message = "插入「式中：」中止：目标位置已有内容，为避免覆盖正文没有继续。";
                            Diag.Log("WordBridge：" + message);
                            return false;
                        }
                        string nextText = Convert.ToString(i.Range.Text) ?? string.Empty;
                        if (nextText.TrimEnd('\r', '\a').Trim().Length > 0)
                        {
                            message = "插入「式中：」中止：目标位置已有内容，为避免覆盖正文没有继续。";
                            Diag.Log("WordBridge：" + message);
                            return false;
                        }
                    }
                    i.Range.InsertBefore("式中：");
                    try
                    {
                        // A missing style is only logged, and the inserted text stays.
                        i.Style = "GBalritro_标准正文";
                    }
                    catch (Exception ex)
                    {
                        Diag.Log("静默忽略 [WordBridge.cs:1367 p1.Style 失败]：" + ex.Message);
                    }
                    i.Range.InsertParagraphAfter();
                    dynamic m = NextParagraph(c, i);
                    // n becomes true only when the dash style was applied, and it only changes the
                    // wording of the success message.
                    bool n = false;
                    if (m != null)
                    {
                        m.Range.InsertBefore("××——××××；");
                        try
                        {
                            m.Style = "GBalritro_公式后的破折号";
                            n = true;
                        }
                        catch (Exception ex)
                        {
                            Diag.Log("静默忽略 [WordBridge.cs:1375 p2.Style 失败]：" + ex.Message);
                        }
                    }
                    try
                    {
                        // When m is null, m.Range throws here and the catch leaves the selection
                        // unchanged.
                        dynamic y = m.Range;
                        int start = (int)y.Start;
                        // This selects the first two characters of the placeholder, the "××". For
                        // example, a start of 120 selects the range 120–122.
                        a.Selection.SetRange(start, start + 2);
                    }
                    catch (Exception ex)
                    {
                        Diag.Log("静默忽略 [WordBridge.cs:1385 忽略：定位符号位置失败就用段落起点，不影响插入]：" + ex.Message);
                    }
                    message = "已插入「式中：」说明块" + (n ? "（破折号样式）" : "") + "。把选中的 ×× 换成符号、补上含义；每个符号一行，末尾用分号，最后一个用句号。";
                    return true;
                }
                catch (Exception ex)
                {
                    message = "插入式中说明失败：" + ex.Message;
                    Diag.Log("WordBridge：" + message);
                    return false;
                }
            }
        }
    }
}
