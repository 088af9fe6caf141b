/*
 * Keeps the body page's name paragraph, found by its paragraph index, in step with the cover name
 * in one of three ways: refreshing its STYLEREF fields, turning it into a STYLEREF field that
 * points at the cover style, or writing it as plain text. Each method logs its failures through
 * Diag.Log instead of throwing, and returns a bool that reports success.
 */
using System;

namespace GBTHelper.Core
{
    internal static partial class SkeletonBuilder
    {
        /// <summary>
        /// 刷新正文页名称段内的 STYLEREF 域，
        /// 返回 true 表示至少刷新了一个这样的域。
        /// </summary>
        private static bool UpdateBodyNameStyleRef(dynamic doc, int body)
        {
            bool hasField = false;
            try
            {
                dynamic fields = doc.Paragraphs[body].Range.Fields;
                // Word collections are 1-based, so the loop runs from 1 to the count read once
                // here.
                int n = (int)fields.Count;
                for (int i = 1; i <= n; i++)
                {
                    // The match is case-insensitive and anywhere in the field code, so any field
                    // whose code contains STYLEREF is updated.
                    if (((string)WordBridge.FieldCodeText(fields[i])).IndexOf(
                        "STYLEREF", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        // Each update has its own try, so one failing field does not stop the
                        // rest; only successful updates set hasField.
                        try
                        {
                            fields[i].Update();
                            hasField = true;
                        }
                        catch (Exception exLoop)
                        {
                            Diag.Log("SkeletonBuilder：正文名称 STYLEREF 域刷新延迟（按 F9 生效）：" + exLoop.Message);
                        }
                    }
                }
            }
            catch (Exception ex) { Diag.Log("SkeletonBuilder：刷新正文名称域失败：" + ex.Message); }

            // The screen is redrawn only when at least one field actually updated.
            if (hasField)
            {
                try { doc.Application.ScreenRefresh(); } catch (Exception ex) { Diag.Log("静默忽略 [SkeletonBuilder.cs:1604 doc.Application.ScreenRefresh() 失败]：" + ex.Message); }
            }
            return hasField;
        }

        /// <summary>
        /// 把正文页名称行改为 STYLEREF 域：{ STYLEREF "GBalritro_文件名称" }，
        /// 成功时再套用正文名称格式。
        /// </summary>
        private static bool ConvertBodyNameToStyleRef(dynamic doc, int body, string fallback)
        {
            bool ok = WordBridge.SetParagraphStyleRefField(doc, body,
                "GBalritro_文件名称", fallback);
            // The name format is applied only when the helper reports that the field was set.
            if (ok)
            {
                ApplyBodyNameFormat(doc);
                Diag.Log("SkeletonBuilder：正文页名称行已转为 STYLEREF 引用（跟随封面「GBalritro_文件名称」）");
            }
            return ok;
        }

        /// <summary>
        /// 把正文页名称行写成纯文本：先解开段内控件，再替换段落文字（不含段末回车）。
        /// </summary>
        private static bool WriteBodyNameText(dynamic doc, int body, string name)
        {
            try
            {
                WordBridge.UnwrapParagraphControls(doc, body);
                dynamic r = doc.Paragraphs[body].Range;
                // MoveEnd 失败时直接用整段
                try { r.MoveEnd(1, -1); } catch (Exception ex) { Diag.Log("静默忽略 [SkeletonBuilder.cs:1643 空段时无法前移，直接用整段范围]：" + ex.Message); }
                r.Text = name;
                return true;
            }
            catch (Exception ex) { Diag.Log("SkeletonBuilder：写正文页名称失败（" + ex.Message + "）——文档可能受保护，请先自行停止保护（审阅 → 限制编辑 → 停止保护）"); return false; }
        }

    }
}
