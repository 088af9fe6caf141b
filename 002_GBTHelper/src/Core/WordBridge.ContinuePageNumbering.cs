/*
 * Turns off page-number restarting on a section's footers so numbering carries on from the
 * previous section, and logs failures with the caller's tag instead of throwing.
 */
using System;
using System.IO.Compression;
#nullable disable
namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        private static void ContinuePageNumbering(object section, string tag)
        {
            try
            {
                // Visits footer indices 1 and 3 only, leaving footer 2 unchanged.
                for (int i = 1; i <= 3; i += 2)
                {
                    // A failure on one footer is logged without skipping the other.
                    try
                    {
                        dynamic pageNumbers = ((dynamic)section).Footers[i].PageNumbers;
                        pageNumbers.RestartNumberingAtSection = false;
                    }
                    catch (Exception ex)
                    {
                        Diag.Log($"WordBridge：横页页码续编设置失败（{tag}，第 {i} 份页脚）：{ex.Message}");
                    }
                }
            }
            catch (Exception ex)
            {
                Diag.Log($"WordBridge：横页页码续编设置失败（{tag}）：{ex.Message}");
            }
        }
    }
}
