using System;
using Word = Microsoft.Office.Interop.Word;

namespace GBTHelper.Core
{
    /// <summary>
    /// VSTO COM 类型绕过：很多窗体/Ribbon/事件参数只能拿到弱类型（dynamic / 非强类型 COM 接口）。
    /// 这里集中处理，避免项目大量出现 (Word.xxx) dynamic 强转编译报错。
    /// 这是 VSTO 工程的已知坑，用中间桥形成"一次兼容，全工程可用"。
    /// </summary>
    internal static partial class WordBridge
    {
        /// <summary>
        /// 取段落的下一段。
        /// 弱类型 dynamic：别用 is 尝试转型（必然失败），直接用 dynamic 的 Next() 调用；
        /// 末尾没有下一段时，Next() 返回 null，此时走下面的兜底。
        /// </summary>
        private static object NextParagraph(object doc, object para)
        {
            // Three stages run in order, each in its own try so a COM failure in one still lets
            // the next run: Next(), then the blank-paragraph check, then the last-paragraph
            // fallback.
            try
            {
                dynamic r = para;
                dynamic n = r.Next();             // 下一段（末尾时返回 null）
                if (n != null) return n;
            }
            catch (Exception ex) { Diag.Log("静默忽略 [WordBridge.cs:1416 继续走兜底]：" + ex.Message); }   // null 或取不到时回退到兜底
            try
            {
                dynamic r  = para;
                // Cell and paragraph marks are cut before the blank test, so a paragraph holding
                // only its mark counts as empty and is returned itself.
                string  tx = (Convert.ToString(r.Range.Text) ?? string.Empty).TrimEnd('\r', '\a').Trim();
                if (tx.Length == 0)
                    return para; // 空行：不存在"下一段"，任何兜底都会扯到上下文，返回原段
            }
            catch (Exception ex) { Diag.Log("静默忽略 [WordBridge.cs:1432 继续走兜底]：" + ex.Message); }
            // 兜底：取文档最后一段，若它的起点在当前段之后则返回它（弱类型动态属性访问）
            try
            {
                dynamic d = doc;
                // Word's Paragraphs collection is 1-based, so index n is the last paragraph.
                int n = Convert.ToInt32(d.Paragraphs.Count);
                if (n > 0)
                {
                    dynamic cur = d.Paragraphs[n];
                    dynamic p   = para;
                    // The last paragraph is returned only when it starts after this one; otherwise
                    // the result is null.
                    if (Convert.ToInt32(cur.Range.Start) > Convert.ToInt32(p.Range.Start))
                        return cur;
                }
            }
            catch (Exception ex) { Diag.Log("静默忽略 [WordBridge.cs:1449 取不到就返回 null，由调用方决定是否中止]：" + ex.Message); }
            return null;
        }
    }
}
