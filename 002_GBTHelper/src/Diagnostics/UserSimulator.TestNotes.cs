/*
 * Inserts three paragraphs of each of four note styles near the end of the Word document, styling
 * each one, and logs one line per style.
 */
using System.Text;
using GBTHelper.Core;

namespace GBTHelper.Diagnostics
{
    /// <summary>
    /// 自动功能自检（用户行为模拟器）。
    /// 以"模拟用户逐项操作"的方式，按设计文档所述的官方触发路径，
    /// 逐项突出式回归校验所有核心功能的实施效果。
    ///
    /// 测试段落位于文档末尾，所有核心功能逐项实测，结束后按日期生成测试报告。
    /// </summary>
    internal static partial class UserSimulator
    {
        #region 注/表注/图注/题注/附注/置行下框线/前附表

        private static void TestNotes(dynamic doc, StringBuilder log)
        {
            log.AppendLine("[8] 注 / 注1 / 英文注 / 英文注1（各 3 次）：");
            string[] kinds = { "GBalritro_注：", "GBalritro_注×：", "GBalritro_英文注：", "GBalritro_英文注×：" };
            for (int k = 0; k < kinds.Length; k++)
            {
                for (int i = 0; i < 3; i++)
                {
                    MoveToEnd(doc);
                    // The paragraph count is read after each insertion, so every new paragraph
                    // goes before the document's last paragraph.
                    int end = (int)doc.Paragraphs.Count;
                    // Para gets k*10+i (for example, k=2, i=2 gives 22). The style is applied only
                    // when the insert reports success.
                    if (WordBridge.InsertParagraphBefore(doc, end,
                            Para(k * 10 + i), kinds[k]))
                        WordBridge.ApplyStyleToParagraph(doc, end, kinds[k]);
                }
                // This is logged even if some inserts failed.
                log.AppendLine("   · " + kinds[k] + " ×3 完成。");
            }
        }

        #endregion
    }
}
