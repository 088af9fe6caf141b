/*
 * Restores one header of the section after a landscape break in a Word document driven through
 * late-bound COM, trying sources in turn until the header is no longer blank. It unlinks the
 * header from the previous section, then falls back to the captured copy, then to a non-blank
 * header from up to seven earlier sections, and finally writes a standard header. Failures are
 * logged, not thrown.
 */
using System;

namespace GBTHelper.Core
{
    internal static partial class WordBridge
    {
        /// <summary>
        /// 横页之后每节页眉：恢复到对应【标准原文】页眉。
        /// 规则：先断开本节页眉与上一节的链接；断开后仍有内容就保留。
        /// 若发空，依次用切节前副本、前面节真实页眉、按标准重建补回。
        /// </summary>
        private static void RestoreOneHeader(dynamic doc, int afterIndex, int which, dynamic captured, bool evenPage)
        {
            try
            {
                dynamic header = doc.Sections[afterIndex].Headers[which];
                header.LinkToPrevious = false;

                // The header is read again after unlinking, so the blank check sees the story as
                // it stands once the link is broken.
                header = doc.Sections[afterIndex].Headers[which];
                if (!IsBlankStory(header)) { return; }

                if (captured != null)
                {
                    try
                    {
                        header.Range.FormattedText = captured;
                        if (!IsBlankStory(header)) { return; }
                    }
                    catch (Exception ex)
                    {
                        Diag.Log("WordBridge：横页后页眉按切节前副本还原失败（改走现场取源）：" + ex.Message);
                    }
                }

                // 搬前面节（最多往前找 7 节）
                for (int sib = afterIndex - 1; sib >= 1 && sib > afterIndex - 8; sib--)
                {
                    try
                    {
                        // With afterIndex 10, the loop tries sections 9 down to 3. Section indexes
                        // start at 1.
                        dynamic src = doc.Sections[sib].Headers[which];
                        if (IsBlankStory(src)) continue;

                        header.Range.FormattedText = src.Range.FormattedText;
                        if (!IsBlankStory(header)) { Diag.Log("WordBridge：横页后页眉已从第 " + sib + " 节搬回"); return; }
                    }
                    catch (Exception ex) { Diag.Log("WordBridge：从第 " + sib + " 节搬页眉失败：" + ex.Message); }
                }

                // 还是空：直接补一段标准页眉
                WriteStandardHeader(header, evenPage);
                Diag.Log("WordBridge：横页后页眉改为按标准重建（STYLEREF 文件编号）");
            }
            catch (Exception ex)
            {
                // Any failure outside the inner catches ends the restore here, and the header is
                // left as far as it got.
                Diag.Log("WordBridge：还原横页后第 " + which + " 份页眉失败：" + ex.Message);
            }
        }
    }
}
