/*
 * Turns a Word document into a FixOutcome for each automatic fix. Three methods hand the work to
 * WordBridge and map its success flag and summary text to Ok or Fail; the line-spacing fix edits
 * the document's styles directly. On success, every method except the header refresh also sets the
 * outcome's Kind.
 */
using System;
using GBTHelper.Core;
using Microsoft.Office.Tools.Ribbon;

namespace GBTHelper.Rules
{
    /// <summary>
    /// 修正引擎：把体检报告里可以自动修好的问题一键修正。
    /// </summary>
    internal static partial class FixEngine
    {
        internal static FixOutcome RefreshLandscapeFurniture(dynamic doc)
        {
            // A null summary from the bridge falls back to the built-in message, for both success
            // and failure.
            if (WordBridge.RefreshLandscapeHeaders(doc, out string sum)) return FixOutcome.Ok(sum ?? "已重排横向页的书眉与页码。");
            return FixOutcome.Fail(sum ?? "横向页书眉页码刷新失败。");
        }
        internal static FixOutcome ClearCoverFurniture(dynamic doc)
        {
            if (WordBridge.CollapseCoverFurniture(doc, out string sum, out object newDoc))
            {
                var ok = FixOutcome.Ok(sum ?? "已清理封面节（第 1 节）的页眉页脚");
                // The bridge's new document object is returned on the outcome so the caller gets
                // it along with the result.
                ok.Document = newDoc;
                ok.Kind = MarkKind.None;
                return ok;
            }
            return FixOutcome.Fail(sum ?? "清空封面页眉页脚失败。");
        }
        /// <summary>
        /// 把 GBalritro 样式库一键装进当前文档（由 WordBridge.EnsureStandardStyles 完成）。
        /// </summary>
        internal static FixOutcome InstallStyles(dynamic doc)
        {
            if (WordBridge.EnsureStandardStyles(doc, out int added, out string sum))
            {
                // On success the bridge's summary is dropped, and the message is built from the
                // added count instead.
                var ok = FixOutcome.Ok("已安装 " + added + " 个「GBalritro_*」样式");
                ok.Kind = MarkKind.None;
                return ok;
            }
            return FixOutcome.Fail(sum ?? "安装样式库失败。");
        }
        /// <summary>
        /// 「正文行距」修正：按当前模板的「基线」把正文样式的行距规则改对。
        /// 只改与基线不同的样式；某个样式修改失败时记日志并跳过。
        /// </summary>
        internal static FixOutcome FixBodyLineSpacing(dynamic doc)
        {
            if (doc == null) return FixOutcome.Fail("当前没有打开的文档。");
            var spec = GbtSpec.Current;
            int rule = GbtSpec.LineRuleValue(spec.BodyLineRule); // 0 单倍 / 1 1.5 倍 / 其他 双倍
            var names = spec.BodyStyleList();
            int n = 0;
            for (int i = 0; i < names.Count; i++)
            {
                try
                {
                    dynamic style = doc.Styles[names[i]];
                    // The rule is read as an int before comparing, so only styles that differ are
                    // written and n counts real changes; with rule 1 and styles at 0, 1 and 2, n
                    // ends at 2.
                    if (Convert.ToInt32(style.ParagraphFormat.LineSpacingRule) != rule)
                    {
                        style.ParagraphFormat.LineSpacingRule = rule;
                        n++;
                    }
                }
                catch (Exception ex) { Diag.Log("FixEngine：修正「" + names[i] + "」行距失败：" + ex.Message); }
            }
            // The label follows rule: 1 gives 1.5, 0 gives single, and any other value gives
            // double.
            var fin = FixOutcome.Ok("已把 " + n + " 个正文样式的行距改为" + (rule == 1 ? "1.5 倍" : rule == 0 ? "单倍" : "双倍"));
            fin.Kind = MarkKind.FormatOnly;
            return fin;
        }
    }
}
