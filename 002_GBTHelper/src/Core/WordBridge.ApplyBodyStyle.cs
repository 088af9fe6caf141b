using System;

namespace GBTHelper.Core
{
    /// <summary>
    /// Bridge between managed code and the Word object model.
    /// Implementation uses dynamic dispatch to avoid hard-referencing Word COM Interop.
    /// </summary>
    internal static partial class WordBridge
    {
        /// <summary>给段落套标准正文样式：按候选顺序逐个尝试，成功即返回；
        /// 全部候选都不可用时记日志。</summary>
        private static void ApplyBodyStyle(object paragraph)
        {
            // 候选正文样式名（按优先级）：
            string[] styles = new[] { "GBalritro_标准正文", "GBalritro_标准正文", "正文", "Normal" };
            foreach (var s in styles)
            {
                // Assigning a style name that does not exist throws, so the next candidate is
                // tried.
                try { ((dynamic)paragraph).Style = s; return; } catch { /* 尝试下一个 */ }
            }
            Diag.Log("WordBridge：段落套标准正文样式失败（四个候选都不可用）");
        }

        /// <summary>横排节开头补一个「正文」空段（见 PrepareLandscapeSections 注释）。幂等：已为空则复用。</summary>
        private static void EnsureLandscapeTypingLine(object section)
        {
            // Any failure is only logged, so section preparation goes on.
            try
            {
                dynamic r = ((dynamic)section).Range;
                // Only a section holding a single paragraph gets a new line; once one is inserted
                // the count is at least two, so a rerun inserts nothing.
                if (((int)r.Paragraphs.Count) >= 2) return;          // 已为空段 —— 幂等复跑不反复插
                r.Paragraphs[1].Range.InsertParagraphBefore();
                // After InsertParagraphBefore, the new empty paragraph is now the first paragraph
                // of the section range.
                dynamic newP = r.Paragraphs[1];
                ApplyBodyStyle(newP);                                 // 空段套「正文」（非致命）
                Diag.Log("WordBridge：横排页首已补一个空正文段（插入点可见）");
            }
            catch (Exception ex) { Diag.Log("WordBridge：横排页首补空段失败（不影响分节）：" + ex.Message); }
        }
    }
}
