/*
 * Applies a template's page layout to the cover section of a Word document through late-bound
 * calls, and checks whether a skeleton styled paragraph is already present so it is not built
 * twice. The page-setup routine walks backward from the cover's last paragraph and stops at the
 * first one whose settings can be written. Failures are logged or returned as a message rather
 * than thrown.
 */
using System;

namespace GBTHelper.Core
{
    /// <summary>立起论文骨架。</summary>
    internal static partial class SkeletonBuilder
    {
        /// <summary>把模板的封面页面设置套到封面节。
        /// page 依次为：纸宽、纸高、上边距、下边距、左边距、右边距、页眉距、页脚距、方向。
        /// 图文框里的段取不到页面设置，所以从封面末段往前逐段试，套上一次就停。</summary>
        private static void ApplyCoverPageSetup(dynamic doc, float[] page, int coverEnd)
        {
            // All nine values are needed; a null or short array leaves the cover layout unchanged.
            if (page == null || page.Length < 9)
            {
                return;
            }

            // Paragraphs are 1-based, so coverEnd 5 tries 5, 4, 3, 2, 1.
            for (int at = coverEnd; at >= 1; at--)
            {
                try
                {
                    dynamic setup = doc.Paragraphs[at].Range.PageSetup;
                    // Orientation is written first, so the width and height written after it are
                    // the final values.
                    setup.Orientation = (int)page[8];
                    setup.PageWidth = page[0];
                    setup.PageHeight = page[1];
                    setup.TopMargin = page[2];
                    setup.BottomMargin = page[3];
                    setup.LeftMargin = page[4];
                    setup.RightMargin = page[5];
                    setup.HeaderDistance = page[6];
                    setup.FooterDistance = page[7];
                    Diag.Log(string.Format("SkeletonBuilder：封面节页面设置已按模板套用（用第 {0}段落应用，纸张 {1:0.#}×{2:0.#} 磅）", at, page[0], page[1]));
                    return;
                }
                catch (Exception err)
                {
                    // Any failure moves on to the previous paragraph.
                    Diag.Log("静默忽略 [SkeletonBuilder.cs:1161 这一段在图文框里，换上一段再试]：" + err.Message);
                }
            }

            Diag.Log("SkeletonBuilder：应用封面页面设置失败（封面各段都在图文框里，沿用当前设置）");
        }

        /// <summary>摆骨架前先看文档里是不是已经有过一道——骨架只往同一份文档摆一次。
        /// 重复时提示而不是静默多摆一份。</summary>
        private static bool AlreadyExists(dynamic doc, string styleName, string label, out string message)
        {
            message = null;
            // An index above zero is treated as found.
            int at = WordBridge.FindParagraph(doc, styleName, null);
            if (at > 0)
            {
                message = "文档里已经有" + label + "（第 " + at + " 段），没有重复生成。要重做请先点「删除" + label + "」。";
                return true;
            }
            return false;
        }
    }
}
