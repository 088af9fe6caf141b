/*
 * Appends numbered filler paragraphs to a late-bound document, applies a named style to each, and
 * returns how many were added.
 */
using System;

namespace GBTHelper.Diagnostics
{
    internal static partial class LandscapeLab
    {
        private const string BodyStyle = "GBalritro_标准正文";

        /// <summary>逐段追加普通正文，让文档长到 2+ 页。</summary>
        private static int AppendBodyParagraphs(dynamic doc, int count)
        {
            int added = 0;
            for (int i = 0; i < count; i++)
            {
                try
                {
                    dynamic paras = doc.Paragraphs;
                    dynamic para = paras.Add();
                    para.Range.Text = "第 " + (i + 1) + " 行测试正文，用于把文档撑到多页，便于验证横向页面在两页纵排之间时的书眉与页码。";
                    // A style failure is only logged, and the paragraph still counts as added.
                    try { para.Range.Style = BodyStyle; } catch (Exception ex) { Diag.Log("LandscapeLab：正文样式套用失败：" + ex.Message); }
                    added++;
                }
                catch (Exception ex)
                {
                    Diag.Log("LandscapeLab：追加正文失败（第 " + i + " 段）：" + ex.Message);
                    // Stops at the first failed add, so a failure at i = 3 returns 3.
                    break;
                }
            }
            return added;
        }
    }
}
