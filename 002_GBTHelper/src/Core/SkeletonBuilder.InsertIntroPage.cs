/*
 * Inserts an intro page (a heading plus one body paragraph per IntroductionLines entry) before the
 * rank-3 anchor, unless AlreadyExists reports one, in which case it returns true with that
 * message.
 */
using System.Collections.Generic;

namespace GBTHelper.Core
{
    internal static partial class SkeletonBuilder
    {
        private static bool InsertIntroPage(dynamic doc, out string message)
        {
            if ((bool)AlreadyExists(doc, "GBalritro_引言标题", "引言页", out message))
            {
                return true;
            }

            var seeds = new List<ParagraphSeed>();
            seeds.Add(new ParagraphSeed("引言", "GBalritro_引言标题"));
            foreach (var line in IntroductionLines)
            {
                seeds.Add(new ParagraphSeed(line, "GBalritro_标准正文"));
            }

            int anchor = (int)AnchorForRank(doc, 3);
            // A non-positive count means nothing was inserted and is treated as failure.
            int inserted = (int)WordBridge.InsertBlockBefore(doc, anchor, seeds);
            if (inserted <= 0)
            {
                message = "引言页插入失败。";
                return false;
            }
            BreakBeforeIfNeeded(doc, anchor);
            // Breaks both before the new block and at anchor + inserted, where the paragraph that
            // preceded the insertion now sits; for example, anchor 10 with 4 seeds gives 14.
            BreakBeforeIfNeeded(doc, anchor + inserted);

            message = "已在正文之前生成引言页。引言不写要求型条款，只作背景说明；不需要时可整页删除。";
            return true;
        }
    }
}
