using System;
using GBTHelper.Core;

namespace GBTHelper.Rules
{
    internal static partial class FixEngine
    {
        // ================================================================
        //     a) 取 issue.Excerpt 前 12 字做 IndexOf 匹配；找不到退回
        //        issue.ParagraphNumber 原始值；
        //     b) 返回 FixOutcome.Ok(msg) 时补 Kind = FormatOnly +
        //        ParagraphNumber；
        //     c) 编号段落直接返回 Fail，让 UI 提示用户手动套用列项样式。
        // ================================================================
        internal static FixOutcome ApplyBodyStyle(dynamic doc, Issue issue)
        {
            var payload = issue.Payload as CheckEngine.StylePayload;
            // An absent payload or empty suggestion falls back to the default body style.
            string style = (payload != null && !string.IsNullOrEmpty(payload.SuggestedStyle))
                ? payload.SuggestedStyle
                : "GBalritro_标准正文";

            int pn = issue.ParagraphNumber;
            // 用 Excerpt 前 12 字匹配段落
            string key = issue.Excerpt ?? string.Empty;
            // Only the first 12 characters are matched, so a long excerpt still finds its
            // paragraph.
            if (key.Length > 12) key = key.Substring(0, 12);

            if (key.Length > 0)
            {
                int found = ResolveNumber((object)doc, issue, delegate(string t)
                {
                    return t.IndexOf(key, StringComparison.Ordinal) >= 0;
                });
                // ResolveNumber results of zero or below keep the issue's stored ParagraphNumber
                // as the target.
                if (found > 0) pn = found;
            }

            // 编号段落保护 —— 若目标段是带编号的列项（ListFormat.ListType != 0），
            // 改 ParagraphStyle 会破坏编号继承。直接拒绝自动修复。
            try
            {
                dynamic para = doc.Paragraphs[pn];
                dynamic lf = para.Range.ListFormat;
                int listType = Convert.ToInt32(lf.ListType);
                if (listType != 0)  //  wdListNoNumbering = 0
                {
                    return FixOutcome.Fail(
                        "这一段是列项（带自动编号），自动改样式会把它前面的符号弄丢；" +
                        "请手动套用对应的「列项」样式。");
                }
            }
            catch (Exception ex)
            {
                // A failed list-type read is logged and the fix goes ahead as if the paragraph
                // were unnumbered.
                Diag.Log("FixEngine：读取段落编号类型失败（继续按原逻辑）：" + ex.Message);
            }

            if (!WordBridge.ApplyStyleToParagraph(doc, pn, style))
                return FixOutcome.Fail("套用样式失败。");

            // Runs only after the style has applied; if styling fails, direct formatting is left
            // as it was.
            ClearParagraphDirectFormat(doc, pn);

            FixOutcome ok = FixOutcome.Ok("已套用「" + style + "」");
            ok.Kind = MarkKind.FormatOnly;
            ok.ParagraphNumber = pn;
            // Captured after the style is applied and direct formatting cleared, so it records the
            // repaired paragraph.
            ok.BeforeText = Snapshot(doc, pn);
            return ok;
        }
    }
}
