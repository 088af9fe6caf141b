using System;
using System.Threading;

namespace GBTHelper.Core
{
    /// <summary>
    /// 透明的 Word 会话抽象。
    /// 
    /// 宿主程序虽被压成隐藏，但仍可能是“上一个用户活动窗口”，会抢走活动文档。
    /// 这样一来，后续写入可能落进宿主文档。EnsureActive 用于防止宿主抢焦点。
    /// 
    /// 约束：绝不弹窗打断（导出/切换过程必须透明）；失败路径只记日志、静默继续。
    /// </summary>
    internal static partial class WordBridge
    {
        /// <summary>
        /// 将刚新建的文档固化为 Word 的“真实操作文档”。
        /// 对 doc 调用 <c>Activate()</c>，再复核 app 的 <c>ActiveDocument</c>：
        /// 其段落数、节数须与 doc 一致。不一致或出错时等待 150 毫秒后重试，
        /// 最多 5 次；仍未成功则只记日志。
        /// </summary>
        private static void EnsureActive(object app, object doc)
        {
            // Five attempts with a 150 ms pause each block the calling thread for at most about
            // 750 ms plus the COM calls.
            for (int attempt = 0; attempt < 5; attempt++)
            {
                try
                {
                    // Activate 让 Word 真正聚焦被操作文档，抢回被宿主窗口夺走的焦点。
                    ((dynamic)doc).Activate();
                }
                catch (Exception exIgnore)
                {
                    // Checking still runs after a failed Activate, because the document may
                    // already be active.
                    Diag.Log("静默忽略 [WordBridge.cs EnsureActive Activate]：" + exIgnore.Message);
                }

                try
                {
                    // 复核：ActiveDocument 的段落数与节数应与传入 doc 一致；
                    // 宿主抢回焦点后会不一致，此时稍候重试。
                    dynamic active = ((dynamic)app).ActiveDocument;
                    // Success is judged only by equal paragraph and section counts, not by
                    // document identity; a null ActiveDocument counts as a mismatch.
                    if (active != null
                        && Convert.ToInt32(active.Paragraphs.Count) == Convert.ToInt32(((dynamic)doc).Paragraphs.Count)
                        && Convert.ToInt32(active.Sections.Count) == Convert.ToInt32(((dynamic)doc).Sections.Count))
                    {
                        return;
                    }
                }
                catch (Exception exCheck)
                {
                    Diag.Log("静默忽略 [WordBridge.cs EnsureActive 复核]：" + exCheck.Message);
                }
                // The pause also runs after the last attempt, before the final log.
                Thread.Sleep(150);
            }
            // This only logs; the caller continues with whatever document is active.
            Diag.Log("WordBridge：重建后的骨架未能成为活动文档（宿主抢焦点），请人工确认当前文档");
        }
    }
}
